/*
 * Hosts a camera live view inside a WPF control. The constructor initializes the camera SDK on
 * 64-bit systems. Start records the address, credentials and channel, and ReConnect logs in on a
 * worker task and then has the UI thread open live view into the embedded picture box. m_lUserID
 * and m_lRealHandle are shared by these methods, with -1 meaning closed. Stop stops preview before
 * logging out, because Logoff will not log out while a preview handle is still open.
 */
using SCADA.CommonLib;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;

namespace SCADA.NetCamera.HCNetSDKCom
{
    /// <summary>
    /// UctCHCNetView.xaml 的交互逻辑
    /// </summary>
    [Description("海康网络相机视图")]
    public partial class UctCHCNetView : UserControl, IDisposable, INotifyPropertyChanged
    {
        /// <summary>
        /// Login handle from the SDK, where -1 means no session. It is set on the worker task in
        /// ReConnect and reset only after a successful logout.
        /// </summary>
        int m_lUserID = -1;
        /// <summary>
        /// Live view handle, where -1 means no preview. StartPreview opens one only when this is
        /// negative, and Logoff needs it back at -1 before it logs out.
        /// </summary>
        int m_lRealHandle = -1;
        /// <summary>
        /// Interval of 100 ms. Dispose turns it off.
        /// </summary>
        System.Timers.Timer Tm = new Timer(100);
        /// <summary>
        /// True only when NET_DVR_Init succeeded in the constructor. It stays false on 32-bit
        /// systems or when the constructor throws, and then Login and ReConnect do nothing.
        /// </summary>
        bool m_bInitSDK;
        bool isDisposed;
        /// <summary>
        /// Created per address in Login, so it is null until the first Login. Calls made before
        /// then that use ?. log nothing.
        /// </summary>
        log4net.ILog Log { get; set; }

        /// <summary>
        /// 属性已更改后发生。
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        public UctCHCNetView()
        {
            InitializeComponent();
            try
            {
                MI_ReConnect.Click += MI_ReConnect_Click;
                Camera.MouseDoubleClick += Camera_MouseDoubleClick;
                btn.MouseDoubleClick += Btn_MouseDoubleClick;
                btn.Click += Btn_Click;
                // Camera is a WinForms picture box. It shows the camera resource image, zoomed,
                // until live view draws into its window.
                if (Environment.Is64BitOperatingSystem)
                {
                    Camera.BackColor = System.Drawing.Color.Transparent;
                    Camera.Image = Properties.Resources.camera;
                    Camera.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
                    Camera.Refresh();
                    m_bInitSDK = CHCNetSDK.NET_DVR_Init();
                }
                else
                {
                    Trace.TraceWarning("非64位系统无法启动摄像头");
                }
            }
            catch (Exception ex)
            {
                // Any exception here is traced and swallowed, which leaves m_bInitSDK false.
                Trace.TraceError($"相机初始化失败,{ex}");
            }
        }

        #region 以太网连接设备
        void Login(string ipAddress, int port, string userName, string passWord)
        {
            //登录设备 Login the device
            //m_lUserID>=0表示登录成功 if m_lUserID< 0 ,failed

            Log = CommonLib.LoggerHelper.Logger.CreateLogger($"NetCamera {ipAddress}:{port}");
            // An m_lUserID of 0 or above is an open session. Stop has to run before logging in to
            // another address.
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



            // ReConnect reads these values on its worker task, so they must be stored before it
            // starts. The reconnect menu reuses them.
            IpAddress = ipAddress;
            UserName = userName;
            Port = port;
            Password = passWord;

            ReConnect();

        }

        void ReConnect()
        {
            // Runs on a thread-pool task so the blocking login call does not hold the UI thread.
            // Exceptions are logged inside the task and never reach the caller.
            Task.Factory.StartNew(() =>
            {
                try
                {
                    string ipAddress = IpAddress.Trim();
                    short nPort = (short)Port;
                    string userName = UserName.Trim();
                    string password = Password.Trim();
                    if (m_bInitSDK == true)
                    {
                        this.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            Camera.Refresh();
                        }));

                        CHCNetSDK.NET_DVR_DEVICEINFO_V30 DeviceInfo = new CHCNetSDK.NET_DVR_DEVICEINFO_V30();
                        // With a session already open this call only logs off and returns, so
                        // repeated calls alternate between closing and opening the session.
                        if (m_lUserID >= 0)
                        {


                            Logoff();
                            return;
                        }
                        m_lUserID = CHCNetSDK.NET_DVR_Login_V30(ipAddress, nPort, userName, password, ref DeviceInfo);
                        // A negative result leaves m_lUserID negative, so a later ReConnect tries
                        // the login again.
                        if (m_lUserID < 0)
                        {
                            uint iLastErr = CHCNetSDK.NET_DVR_GetLastError();
                            var str = "NET_DVR_Login_V30 failed, error code= " + iLastErr; //登录失败，输出错误号
                            str += "  " + HCHelper.GetErrorDesc(iLastErr);
                            Log?.Error(str);

                        }
                        else
                        {
                            Log?.Debug($"{IpAddress}:{Port} 登录成功");
                            //登录成功
                            StartPreview();

                        }
                    }
                }
                catch (Exception ex)
                {
                    Log?.Error(ex);

                }


            });
        }



        void Logoff()
        {
            try
            {
                // Preview is stopped first. If stopping fails, m_lRealHandle stays open and the
                // check below ends the logout.
                StopPreView();

                if (m_lRealHandle >= 0)
                {
                    Log.Warn($"{IpAddress}:{Port} Please stop live view firstly");
                    return;
                }

                //注销登录 Logout the device
                if (m_lUserID >= 0)
                {
                    // On logout failure m_lUserID keeps its value, so Login and ReConnect still
                    // treat the session as open.
                    if (!CHCNetSDK.NET_DVR_Logout(m_lUserID))
                    {
                        uint iLastErr = CHCNetSDK.NET_DVR_GetLastError();

                        var str = $"{IpAddress}:{Port} NET_DVR_Logout failed, error code= " + iLastErr; //注销失败，输出错误号
                        str += " " + HCHelper.GetErrorDesc(iLastErr);
                        Log?.Error(str);

                        return;
                    }
                    m_lUserID = -1;
                }
            }
            catch (Exception ex)
            {

                Log?.Error(ex);
            }

        }
        #endregion 以太网连接设备

        public int Channel { get; private set; }

        /// <summary>
        /// Read only when StartPreview builds its parameters, so a change takes effect at the next
        /// preview. The default is 0.
        /// </summary>
        public static readonly DependencyProperty StreamTypeProperty = DependencyProperty.Register(nameof(StreamType), typeof(int), typeof(UctCHCNetView), new PropertyMetadata(0));
        public int StreamType
        {
            get { return (int)GetValue(StreamTypeProperty); }
            set { SetValue(StreamTypeProperty, value); }
        }


        /// <summary>
        /// Defaults to true and is copied into the preview's bBlocked flag when preview starts.
        /// </summary>
        public static readonly DependencyProperty IsBlockedProperty = DependencyProperty.Register(nameof(IsBlocked), typeof(bool), typeof(UctCHCNetView), new PropertyMetadata(true));
        public bool IsBlocked
        {
            get { return (bool)GetValue(IsBlockedProperty); }
            set { SetValue(IsBlockedProperty, value); }
        }

        public Stream ImageStream
        {
            get { return _ImageStream; }
            set
            {
                // Notifies only when the reference changes, so reassigning the same stream raises
                // nothing.
                if (value == _ImageStream) return;

                _ImageStream = value;
                OnPropertyChanged("ImageStream");
            }
        }

        void Tm_Elapsed(object sender, ElapsedEventArgs e)
        {
            CapturePicture();
        }

        Stream _ImageStream;
        /// <summary>
        /// 远程抓取图片
        /// </summary>
        private Stream CapturePicture()
        {
            //抓图参数 Jpeg capture parameter
            CHCNetSDK.NET_DVR_JPEGPARA struJpegPara = new CHCNetSDK.NET_DVR_JPEGPARA();
            struJpegPara.wPicQuality = 0;//图像质量 Image quality
            struJpegPara.wPicSize = 0xff;//抓图分辨率 Picture size: 0xff-Auto(使用当前码流分辨率) 
            uint dwJpegBufSize = 4055040;
            uint nJpegSize = 0;
            byte[] JpegBuffers = new byte[10 * 1024 * 1024];

            if (!CHCNetSDK.NET_DVR_CaptureJPEGPicture_NEW(m_lUserID, 1, ref struJpegPara, JpegBuffers, dwJpegBufSize, ref nJpegSize))
            {
                uint iLastErr = CHCNetSDK.NET_DVR_GetLastError();
                string str = "NET_DVR_CaptureJPEGPicture failed, error code= " + iLastErr; //截图失败，输出错误号
                str += HCHelper.GetErrorDesc(iLastErr);
                Log?.Error(str);//"远程抓图失败";

                // A failed capture returns null rather than an empty stream.
                return null;
            }
            // Copies only the bytes the SDK reported. For an nJpegSize of 150000, the stream holds
            // 150000 bytes, not the whole 10 MB buffer.
            return new MemoryStream(JpegBuffers.Take((int)nJpegSize).ToArray());
        }


        #region 实时预览
        void StartPreview()
        {
            // Without a session there is nothing to preview, so this only warns.
            if (m_lUserID < 0)
            {
                Log.Warn($"{IpAddress}:{Port} Please login the device firstly");

                return;

            }

            if (m_lRealHandle < 0)
            {
                // The parameters are built on the UI thread because Camera.Handle belongs to the
                // WinForms control. The check above runs on the calling thread, so m_lRealHandle
                // is set later, when this queued work runs.
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    //预览参数
                    var lpPreviewInfo = new CHCNetSDK.NET_DVR_PREVIEWINFO();
                    lpPreviewInfo.hPlayWnd = Camera.Handle;//预览窗口 live view window
                    lpPreviewInfo.lChannel = Channel;//预览的设备通道 the device channel number
                    lpPreviewInfo.dwStreamType = (uint)StreamType;
                    lpPreviewInfo.dwLinkMode = 0;// 连接方式：0- TCP方式，1- UDP方式，2- 多播方式，3- RTP方式，4-RTP/RTSP，5-RSTP/HTTP 
                    lpPreviewInfo.bBlocked = IsBlocked;
                    lpPreviewInfo.dwDisplayBufNum = 1;
                    lpPreviewInfo.byProtoType = 0;
                    lpPreviewInfo.byPreviewMode = 0;

                    //预览回调函数设置
                    CHCNetSDK.REALDATACALLBACK RealData = null;

                    m_lRealHandle = CHCNetSDK.NET_DVR_RealPlay_V40(m_lUserID, ref lpPreviewInfo, RealData, new IntPtr());

                    // A failed start leaves m_lRealHandle negative, and the error is logged only
                    // as a warning.
                    if (m_lRealHandle < 0)
                    {
                        uint iLastErr = CHCNetSDK.NET_DVR_GetLastError();
                        var str = $"{IpAddress}:{Port} NET_DVR_RealPlay_V40 failed, error code= " + iLastErr;
                        str += " " + HCHelper.GetErrorDesc(iLastErr);
                        //预览失败，输出错误号
                        Log.Warn(str);

                        return;
                    }
                }));
            }
        }

        void StopPreView()
        {
            // The repaint is queued to the UI thread and does not wait for the stop below.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                Camera.Refresh();
            }));
            //停止预览 Stop live view 
            if (m_lRealHandle >= 0)
            {

                // On failure m_lRealHandle is kept and a message box shows the error code. Logoff
                // then returns before logging out.
                if (!CHCNetSDK.NET_DVR_StopRealPlay(m_lRealHandle))
                {
                    uint iLastErr = CHCNetSDK.NET_DVR_GetLastError();
                    MessageBox.Show("NET_DVR_StopRealPlay failed, error code= " + iLastErr + " " + HCHelper.GetErrorDesc(iLastErr));
                    return;
                }
                m_lRealHandle = -1;
            }

        }
        #endregion 实时预览


        /// <summary>
        /// Channel is stored first because StartPreview reads it when building the preview
        /// parameters.
        /// </summary>
        public void Start(string ipAddress, int port, string userName, string passWord, int channel = 1)
        {
            Channel = channel;
            Login(ipAddress, port, userName, passWord);
        }


        /// <summary>
        /// Closes preview and session on the calling thread, unlike ReConnect, which works on a
        /// task.
        /// </summary>
        public void Stop()
        {
            Logoff();
        }



        public string IpAddress { get; private set; }

        public int Port { get; private set; }

        public string UserName { get; private set; }

        public string Password { get; private set; }





        private void Btn_Click(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Raises the button's double-click as this control's own MouseDoubleClick so parent
        /// elements can handle it.
        /// </summary>
        private void Btn_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            OnMouseDoubleClick(e);
        }

        private void Camera_MouseDoubleClick(object sender, System.Windows.Forms.MouseEventArgs e)
        {

        }

        #region IDisposable 成员

        /// <summary>
        /// Only marks the control disposed and disables the timer. The SDK session and preview stay
        /// open unless Stop was called.
        /// </summary>
        public void Dispose()
        {
            isDisposed = true;

            if (Tm != null)
                Tm.Enabled = false;
        }
        #endregion

        /// <summary>
        /// Reuses the stored address and credentials. As in ReConnect, m_lUserID decides whether
        /// this logs in or logs off.
        /// </summary>
        private void MI_ReConnect_Click(object sender, EventArgs e)
        {
            ReConnect();
        }

        private void ToolStripMenuItem_Click(object sender, System.EventArgs e)
        {

        }
    }


}
