using SCADA.CommonLib.LoggerHelper;
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace SCADA.NetCamera.HCNetSDKCom
{
    /// <summary>
    /// Windows Forms 网络相机控件: logs in, shows the live preview in its own window and grabs
    /// pictures, as UctCHCNetView does in WPF.
    /// </summary>
    public class CHCNetCamera : PictureBox
    {
        /// <summary>
        /// -1 means not logged in; any value &gt;= 0 is the SDK session.
        /// </summary>
        int m_lUserID = -1;
        /// <summary>
        /// -1 means no preview; any value &gt;= 0 is a handle returned by NET_DVR_RealPlay_V40.
        /// </summary>
        int m_lRealHandle = -1;
        /// <summary>
        /// 设备通道, taken from the config by Start for the preview and the capture.
        /// </summary>
        int channel;
        bool m_bInitSDK;
        log4net.ILog Log { get; set; } = Logger.CreateLogger("NetCamera");

        public CHCNetCamera()
        {
            Image = Properties.Resources.camera;
            SizeMode = PictureBoxSizeMode.Zoom;
            m_bInitSDK = CHCNetSDK.NET_DVR_Init();
        }

        /// <summary>
        /// Logs in and starts the live preview before it returns. A failure is logged and leaves
        /// the control stopped.
        /// </summary>
        public void Start(NetCameraConfig config)
        {
            Log = Logger.CreateLogger($"NetCamera {config.IpAddress}:{config.Port}");
            if (m_lUserID >= 0)
            {
                Log.Warn(" 已登录,请断开后重新登录");
                return;
            }
            if (!m_bInitSDK)
            {
                Log.Warn(" SDK初始化失败");
                return;
            }
            CHCNetSDK.NET_DVR_DEVICEINFO_V30 DeviceInfo = new CHCNetSDK.NET_DVR_DEVICEINFO_V30();
            m_lUserID = CHCNetSDK.NET_DVR_Login_V30(config.IpAddress, (short)config.Port, config.UserName, config.Password, ref DeviceInfo);
            if (m_lUserID < 0)
            {
                LogLastError("NET_DVR_Login_V30");
                return;
            }
            Log.Debug($"{config.IpAddress}:{config.Port} 登录成功");

            channel = config.Channel;
            var lpPreviewInfo = new CHCNetSDK.NET_DVR_PREVIEWINFO();
            lpPreviewInfo.hPlayWnd = Handle;//预览窗口 live view window
            lpPreviewInfo.lChannel = channel;//预览的设备通道 the device channel number
            lpPreviewInfo.dwStreamType = (uint)config.StreamType;
            lpPreviewInfo.dwLinkMode = 0;
            lpPreviewInfo.bBlocked = config.IsBlocked;
            lpPreviewInfo.dwDisplayBufNum = 1;
            m_lRealHandle = CHCNetSDK.NET_DVR_RealPlay_V40(m_lUserID, ref lpPreviewInfo, null, IntPtr.Zero);
            if (m_lRealHandle < 0)
            {
                LogLastError("NET_DVR_RealPlay_V40");
                Stop();
            }
        }

        /// <summary>
        /// Stops the live preview, then logs out.
        /// </summary>
        public void Stop()
        {
            if (m_lRealHandle >= 0)
            {
                if (!CHCNetSDK.NET_DVR_StopRealPlay(m_lRealHandle))
                {
                    LogLastError("NET_DVR_StopRealPlay");
                    return;
                }
                m_lRealHandle = -1;
            }
            if (m_lUserID >= 0)
            {
                if (!CHCNetSDK.NET_DVR_Logout(m_lUserID))
                {
                    LogLastError("NET_DVR_Logout");
                    return;
                }
                m_lUserID = -1;
            }
            Refresh();
        }

        /// <summary>
        /// Captures a JPEG of the previewed channel and writes it to path. Returns false when the
        /// control is not started or the SDK fails.
        /// </summary>
        public bool GrabImage(string path)
        {
            if (m_lRealHandle < 0)
            {
                Log.Warn("Please start the camera firstly");
                return false;
            }
            //抓图参数 Jpeg capture parameter
            CHCNetSDK.NET_DVR_JPEGPARA struJpegPara = new CHCNetSDK.NET_DVR_JPEGPARA();
            struJpegPara.wPicQuality = 0;//图像质量 Image quality
            struJpegPara.wPicSize = 0xff;//抓图分辨率 Picture size: 0xff-Auto(使用当前码流分辨率)
            uint dwJpegBufSize = 4055040;
            uint nJpegSize = 0;
            byte[] JpegBuffers = new byte[dwJpegBufSize];
            if (!CHCNetSDK.NET_DVR_CaptureJPEGPicture_NEW(m_lUserID, channel, ref struJpegPara, JpegBuffers, dwJpegBufSize, ref nJpegSize))
            {
                LogLastError("NET_DVR_CaptureJPEGPicture");
                return false;
            }
            File.WriteAllBytes(path, JpegBuffers.Take((int)nJpegSize).ToArray());
            return true;
        }

        /// <summary>
        /// Logs the SDK's last error code with its description.
        /// </summary>
        void LogLastError(string call)
        {
            uint iLastErr = CHCNetSDK.NET_DVR_GetLastError();
            Log.Error($"{call} failed, error code= {iLastErr}  {HCHelper.GetErrorDesc(iLastErr)}");
        }
    }
}
