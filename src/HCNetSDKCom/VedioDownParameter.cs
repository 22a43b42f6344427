/*
 * Holds the start time, end time and save location for a video download as observable properties,
 * each raising a change notification only when the assigned value differs from the stored one.
 */
using SCADA.CommonLib;
using System;

namespace SCADA.NetCamera.HCNetSDKCom
{
    /// <summary>
    /// 视屏下载参数
    /// </summary>
    public class VedioDownParameter : ObservableObject
    {
        /// <summary>
        /// 视屏下载参数构造
        /// </summary>
        public VedioDownParameter() { }

        /// <summary>
        /// Evaluated when the instance is created, so by default the range starts one minute before
        /// construction; EndDate reads the clock separately, so the default span is about one
        /// minute.
        /// </summary>
        private DateTime _StartDate = DateTime.Now.AddMinutes(-1);
        /// <summary>
        /// 开始时间
        /// </summary>
        [AutoViewProperty("开始时间")]
        public DateTime StartDate
        {
            get => _StartDate;
            set
            {
                if (value != _StartDate)
                {
                    _StartDate = value;
                    OnPropertyChanged(nameof(StartDate));
                }
            }
        }
        private DateTime _EndDate = DateTime.Now;
        /// <summary>
        /// 结束时间
        /// </summary>
        [AutoViewProperty("结束时间")]
        public DateTime EndDate
        {
            get => _EndDate;
            set
            {
                if (value != _EndDate)
                {
                    _EndDate = value;
                    OnPropertyChanged(nameof(EndDate));
                }
            }
        }
        private string _SavePath;
        /// <summary>
        /// 保存位置
        /// </summary>
        [AutoViewProperty("保存位置")]
        public string SavePath
        {
            get => _SavePath;
            set
            {
                // String inequality compares by value, so assigning equal text raises no
                // notification, while null and an empty string count as different.
                if (value != _SavePath)
                {
                    _SavePath = value;
                    OnPropertyChanged(nameof(SavePath));
                }
            }
        }
    }
}
