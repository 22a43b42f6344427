/*
 * Stores the connection settings for one network camera (name, IP address, port, stream type,
 * blocking flag, user name, password and channel) as observable properties. Each setter stores the
 * new value and raises a change notification for that property only when the value differs, so
 * assigning the same value again is silent. Each property carries an AutoViewProperty attribute
 * with a label, and all but Channel also name an icon.
 */
using SCADA.CommonLib;

namespace SCADA.NetCamera
{
    /// <summary>
    /// 摄像头信息
    /// </summary>
    public class NetCameraConfig : ObservableObject
    {
        private string _CameraName;
        /// <summary>
        /// 监控名称
        /// </summary>
        [AutoViewProperty("相机名称", Icon = "Cctv")]
        public string CameraName
        {
            get => _CameraName;
            set
            {
                // String inequality compares by value, so assigning equal text does not notify,
                // while null and an empty string are treated as different values.
                if (value != _CameraName)
                {
                    _CameraName = value;
                    OnPropertyChanged(nameof(CameraName));
                }
            }
        }
        private string _IpAddress;
        /// <summary>
        /// IP地址
        /// </summary>
        [AutoViewProperty("IP地址", Icon = "MapMarkerOutline")]
        public string IpAddress
        {
            get => _IpAddress;
            set
            {
                if (value != _IpAddress)
                {
                    _IpAddress = value;
                    OnPropertyChanged(nameof(IpAddress));
                }
            }
        }

        /// <summary>
        /// Defaults to 8000 until assigned; the setter accepts any int, including zero and negative
        /// values.
        /// </summary>
        private int _Port = 8000;

        /// <summary>
        /// 端口
        /// </summary>
        [AutoViewProperty("端口", Icon = "Ethernet")]
        public int Port
        {
            get => _Port;
            set
            {
                if (value != _Port)
                {
                    _Port = value;
                    OnPropertyChanged(nameof(Port));
                }
            }
        }

        /// <summary>
        /// Stored as a plain int defaulting to 0; the setter places no limit on its value.
        /// </summary>
        private int _StreamType;
        /// <summary>
        /// 码流
        /// </summary>
        [AutoViewProperty("码流", Icon = "ViewStreamOutline")]
        public int StreamType
        {
            get => _StreamType;
            set
            {
                if (value != _StreamType)
                {
                    _StreamType = value;
                    OnPropertyChanged(nameof(StreamType));
                }
            }
        }

        private bool _IsBlocked;
        /// <summary>
        /// 是否阻塞模式
        /// </summary>
        [AutoViewProperty("阻塞模式", Icon = "LinkLock")]
        public bool IsBlocked
        {
            get => _IsBlocked;
            set
            {
                if (value != _IsBlocked)
                {
                    _IsBlocked = value;
                    OnPropertyChanged(nameof(IsBlocked));
                }
            }
        }

        private string _UserName = "admin";

        /// <summary>
        /// 用户名
        /// </summary>
        [AutoViewProperty("用户名", Icon = "FormTextbox")]
        public string UserName
        {
            get => _UserName;
            set
            {
                if (value != _UserName)
                {
                    _UserName = value;
                    OnPropertyChanged(nameof(UserName));
                }
            }
        }

        /// <summary>
        /// Starts null; the attribute below sets IsPassWord to true alongside its label and icon.
        /// </summary>
        private string _Password;

        /// <summary>
        /// 密码
        /// </summary>
        [AutoViewProperty("密码", IsPassWord = true, Icon = "LockOutline")]
        public string Password
        {
            get => _Password;
            set
            {
                if (value != _Password)
                {
                    _Password = value;
                    OnPropertyChanged(nameof(Password));
                }
            }
        }
        /// <summary>
        /// Defaults to 0, and unlike the other properties its attribute names no icon.
        /// </summary>
        private int _Channel ;
        /// <summary>
        /// 视频流通道
        /// </summary>
        [AutoViewProperty("视屏流通道")]
        public int Channel
        {
            get => _Channel;
            set
            {
                // As in the other setters, the notification fires only after the field is updated,
                // so handlers that read Channel see the new value.
                if (value != _Channel)
                {
                    _Channel = value;
                    OnPropertyChanged(nameof(Channel));
                }
            }
        }
    }
}
