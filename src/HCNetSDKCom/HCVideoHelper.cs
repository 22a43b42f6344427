/*
 * Wraps the native camera SDK to log in to one configured device, work out the SDK channel number
 * for its configured channel, and download recorded video for a time range to a file. The
 * constructor initialises the SDK and creates a one-second timer. Login must succeed before
 * DownVedioByTime, because the download uses the user ID and channel number that Login stores.
 * DownVedioByTime starts the transfer and enables the timer, whose handler polls progress, raises
 * ProgressReport and, at completion or failure, stops the transfer, clears the download handle and
 * stops itself.
 */
using log4net;
using SCADA.CommonLib.LoggerHelper;
using System;
using System.Runtime.InteropServices;
using System.Timers;
using static SCADA.NetCamera.HCNetSDKCom.CHCNetSDK;

namespace SCADA.NetCamera.HCNetSDKCom
{
    public class HCVideoHelper
    {
        private ILog _log;

        public ILog Log
        {
            // Creates the "Video" logger on first read and reuses it afterwards, unless a logger
            // was assigned through the setter.
            get { return _log ?? (_log = Logger.CreateLogger("Video")); }
            set { _log = value; }
        }
        private bool m_bInitSDK = false;
        /// <summary>
        /// Holds the SDK error code from the most recent failed login or logout.
        /// </summary>
        private uint iLastErr;

        private NetCameraConfig CameraConfig { get; set; }

        /// <summary>
        /// Raised once per timer tick with the raw value from NET_DVR_GetDownloadPos, including the
        /// 100 and 200 end values.
        /// </summary>
        public event EventHandler<ProgressReportEventArgs> ProgressReport;

        /// <summary>
        /// Holds the IP channel configuration that InfoIPChannel last read from the device.
        /// </summary>
        public CHCNetSDK.NET_DVR_IPPARACFG_V40 m_struIpParaCfgV40;

        public HCVideoHelper(NetCameraConfig cameraConfig)
        {
            try
            {
                this.CameraConfig = cameraConfig;
                // The SDK is only initialised on a 64-bit OS; otherwise m_bInitSDK stays false and
                // only a warning is logged.
                if (Environment.Is64BitOperatingSystem)
                {
                    m_bInitSDK = CHCNetSDK.NET_DVR_Init();
                    CHCNetSDK.NET_DVR_SetLogToFile(3, "C:\\HCVedioSdkLog\\", true);
                }
                else
                {
                    Log.Warn("非64位系统无法启动摄像头");
                }
                // A 32-bit process only logs a warning here and does not stop construction.
                if (!Environment.Is64BitProcess)
                {
                    Log.Warn("当前应用不是64位软件无法使用摄像头");
                }
                // The timer starts disabled; only DownVedioByTime enables it.
                timerDownload = new Timer(1000);
                timerDownload.Elapsed += TimerDownload_Elapsed;
            }
            catch (Exception)
            {

            }

        }
        /// <summary>
        /// -1 means no download in progress; DownVedioByTime refuses to start while this is 0 or
        /// more.
        /// </summary>
        private int m_lDownHandle = -1;
        /// <summary>
        /// -1 means not logged in; Login only calls the SDK while it is negative and returns false
        /// otherwise.
        /// </summary>
        private int m_lUserID = -1;
        public bool Login()
        {
            if (m_lUserID < 0)
            {
                string DVRIPAddress = CameraConfig.IpAddress; //设备IP地址
                short DVRPortNumber = (short)CameraConfig.Port; //设备服务端口号  
                string DVRUserName = CameraConfig.UserName;//设备登录用户名
                string DVRPassword = CameraConfig.Password;//设备登录密码

                CHCNetSDK.NET_DVR_DEVICEINFO_V30 DeviceInfo = new CHCNetSDK.NET_DVR_DEVICEINFO_V30();
                m_lUserID = CHCNetSDK.NET_DVR_Login_V30(DVRIPAddress, DVRPortNumber, DVRUserName, DVRPassword, ref DeviceInfo);
                if (m_lUserID < 0)
                {
                    iLastErr = CHCNetSDK.NET_DVR_GetLastError();
                    string strErr = "NET_DVR_Login_V30 failed, error code= " + iLastErr + "  " + HCHelper.GetErrorDesc(iLastErr);
                    Log?.Error(strErr);
                    return false;
                }
                else
                {
                    Log?.Debug(string.Format("{0}:{1} 登录成功", CameraConfig.IpAddress, CameraConfig.Port));
                    uint dwAChanTotalNum = DeviceInfo.byChanNum;
                    // The digital channel count is split over a low and a high byte; for example
                    // byIPChanNum 8 and byHighDChanNum 1 give 8 + 256 = 264.
                    uint dwDChanTotalNum = (uint)DeviceInfo.byIPChanNum + 256 * (uint)DeviceInfo.byHighDChanNum;
                    if (dwDChanTotalNum > 0 && CameraConfig.Channel >= 1)
                    {
                        int[] chanNoList = InfoIPChannel(DeviceInfo, dwAChanTotalNum, dwDChanTotalNum);
                        // Channel is a 1-based index into the combined list, analog channels
                        // first. With no analog channels, dwStartDChan 33 and Channel 2, the list
                        // entry [1] is 34. If the device has no digital channels or Channel is
                        // below 1, channel keeps its previous value, 0 by default.
                        channel = (uint)chanNoList[CameraConfig.Channel - 1];
                    }
                    return true;
                }
            }
            return false;
        }

        public void Logout()
        {
            // If logout fails, m_lUserID keeps its value, so Login will not log in again until a
            // later Logout succeeds.
            if (!CHCNetSDK.NET_DVR_Logout(m_lUserID))
            {
                iLastErr = CHCNetSDK.NET_DVR_GetLastError();
                string str = "NET_DVR_Logout failed, error code= " + HCHelper.GetErrorDesc(iLastErr);
                Log.Error(str);
                return;
            }
            m_lUserID = -1;
        }

        public int[] InfoIPChannel(NET_DVR_DEVICEINFO_V30 DeviceInfo, uint dwAChanTotalNum, uint dwDChanTotalNum)//IP通道对应设备显示的起始通道
        {
            // Fixed 96 slots: analog channel numbers first, then at most 64 digital ones. Slots
            // not filled stay 0, and all stay 0 if the SDK call fails.
            int[] chanNoList = new int[96];
            uint dwSize = (uint)Marshal.SizeOf(m_struIpParaCfgV40);
            IntPtr ptrA = Marshal.AllocHGlobal((Int32)dwSize);
            // The current struct is copied into the unmanaged buffer so the SDK has a correctly
            // sized block to fill.
            Marshal.StructureToPtr(m_struIpParaCfgV40, ptrA, false);

            uint dwReturn = 0;
            int iGroupNo = 0;    //该Demo仅获取第一组64个通道，如果设备IP通道大于64路，需要按组号0~i多次调用NET_DVR_GET_IPPARACFG_V40获取
            uint i;

            if (!CHCNetSDK.NET_DVR_GetDVRConfig(m_lUserID, CHCNetSDK.NET_DVR_GET_IPPARACFG_V40, iGroupNo, ptrA, dwSize, ref dwReturn))
            {
                uint iErr = CHCNetSDK.NET_DVR_GetLastError();
                string str = "NET_DVR_GET_IPPARACFG_V40 failed, error code= " + iErr;
                Log.Error(str);
            }
            else
            {
                //数组转换
                m_struIpParaCfgV40 = (CHCNetSDK.NET_DVR_IPPARACFG_V40)Marshal.PtrToStructure(ptrA, typeof(CHCNetSDK.NET_DVR_IPPARACFG_V40));
                //列出模拟通道对应的信息
                for (i = 0; i < dwAChanTotalNum; i++)
                {
                    // Analog numbers count up from byStartChan; for example, 4 analog channels
                    // starting at 1 give 1, 2, 3, 4.
                    chanNoList[i] = (int)i + DeviceInfo.byStartChan;
                }
                byte byStreamType;

                uint dwMaxDChanNum = 64;
                if (dwDChanTotalNum < 64)
                {
                    dwMaxDChanNum = dwDChanTotalNum;   //class 3上传的数字通道个数不一定为64，以实际为准
                }

                //列出IP通道对应的信息
                for (i = 0; i < dwMaxDChanNum; i++)
                {
                    // Digital entries follow the analog ones and count up from dwStartDChan.
                    chanNoList[i + dwAChanTotalNum] = (int)(i + m_struIpParaCfgV40.dwStartDChan);
                    byStreamType = m_struIpParaCfgV40.struStreamMode[i].byGetStreamType;
                    dwSize = (uint)Marshal.SizeOf(m_struIpParaCfgV40.struStreamMode[i].uGetStream);

                    // Each case copies the union bytes through a temporary unmanaged buffer of the
                    // union's size, then reads them back as the struct type that matches the
                    // stream type.
                    switch (byStreamType)
                    {
                        case 0:
                            IntPtr ptrChanInfo = Marshal.AllocHGlobal((Int32)dwSize);
                            Marshal.StructureToPtr(m_struIpParaCfgV40.struStreamMode[i].uGetStream, ptrChanInfo, false);
                            CHCNetSDK.NET_DVR_IPCHANINFO struChanInfo = (CHCNetSDK.NET_DVR_IPCHANINFO)Marshal.PtrToStructure(ptrChanInfo, typeof(CHCNetSDK.NET_DVR_IPCHANINFO));
                            Marshal.FreeHGlobal(ptrChanInfo);
                            break;
                        case 4:      //RTSP取流
                            IntPtr ptrPuURLInfo = Marshal.AllocHGlobal((Int32)dwSize);
                            Marshal.StructureToPtr(m_struIpParaCfgV40.struStreamMode[i].uGetStream, ptrPuURLInfo, false);
                            CHCNetSDK.NET_DVR_PU_STREAM_URL struPuURLInfo = (CHCNetSDK.NET_DVR_PU_STREAM_URL)Marshal.PtrToStructure(ptrPuURLInfo, typeof(CHCNetSDK.NET_DVR_PU_STREAM_URL));
                            Marshal.FreeHGlobal(ptrPuURLInfo);
                            break;
                        case 6:    //ehome 取流
                            IntPtr ptrEhomeInfo = Marshal.AllocHGlobal((Int32)dwSize);
                            Marshal.StructureToPtr(m_struIpParaCfgV40.struStreamMode[i].uGetStream, ptrEhomeInfo, false);
                            CHCNetSDK.NET_DVR_IPCHANINFO_V40 struEhomeInfo = (CHCNetSDK.NET_DVR_IPCHANINFO_V40)Marshal.PtrToStructure(ptrEhomeInfo, typeof(CHCNetSDK.NET_DVR_IPCHANINFO_V40));
                            Marshal.FreeHGlobal(ptrEhomeInfo);
                            break;
                    }
                }
            }

            // Frees the buffer on both the success path and the failure path.
            Marshal.FreeHGlobal(ptrA);

            return chanNoList;
        }
        /// <summary>
        /// SDK channel number set by Login and passed to the download request.
        /// </summary>
        uint channel;
        public void DownVedioByTime(DateTime startDate, DateTime endDate, string savePath)
        {
            //按时间下载
            if (m_lDownHandle >= 0)
            {
                Log.Warn("Downloading, please stop firstly!");
                return;
            }

            CHCNetSDK.NET_DVR_PLAYCOND struDownPara = new CHCNetSDK.NET_DVR_PLAYCOND();

            // The time fields are copied from the DateTime components as they are, with no time
            // zone conversion.
            struDownPara.struStartTime.dwYear = (uint)startDate.Year;
            struDownPara.struStartTime.dwMonth = (uint)startDate.Month;
            struDownPara.struStartTime.dwDay = (uint)startDate.Day;
            struDownPara.struStartTime.dwHour = (uint)startDate.Hour;
            struDownPara.struStartTime.dwMinute = (uint)startDate.Minute;
            struDownPara.struStartTime.dwSecond = (uint)startDate.Second;

            struDownPara.struStopTime.dwYear = (uint)endDate.Year;
            struDownPara.struStopTime.dwMonth = (uint)endDate.Month;
            struDownPara.struStopTime.dwDay = (uint)endDate.Day;
            struDownPara.struStopTime.dwHour = (uint)endDate.Hour;
            struDownPara.struStopTime.dwMinute = (uint)endDate.Minute;
            struDownPara.struStopTime.dwSecond = (uint)endDate.Second;

            struDownPara.dwChannel = channel; //通道号

            // A negative handle means the SDK refused the request; the next line logs the start
            // message before this is checked.
            m_lDownHandle = CHCNetSDK.NET_DVR_GetFileByTime_V40(m_lUserID, savePath, ref struDownPara);
            Log.Info("开始下载视屏,开始时间:" + startDate.ToString("yyyy-MM-dd HH:mm:ss") + "," + endDate.ToString("yyyy-MM-dd HH:mm:ss") + ",位置:" + savePath);
            if (m_lDownHandle < 0)
            {
                uint iErrCode = CHCNetSDK.NET_DVR_GetLastError();
                string strErr = "NET_DVR_GetFileByTime_V40 failed, error code= " + iErrCode;
                Log.Error(strErr);
                return;
            }

            //启动下载
            uint dwProgress = 0;
            // The transfer only begins after PLAYSTART. If that fails, the file request is stopped
            // and the handle reset, so the guard above does not block later calls.
            if (!CHCNetSDK.NET_DVR_PlayBackControl_V40(m_lDownHandle, CHCNetSDK.NET_DVR_PLAYSTART, IntPtr.Zero, 0, IntPtr.Zero, ref dwProgress))
            {
                uint iErrCode = CHCNetSDK.NET_DVR_GetLastError();
                string strErr = "NET_DVR_PLAYSTART failed, error code= " + iErrCode;
                Log.Error(strErr);
                CHCNetSDK.NET_DVR_StopGetFile(m_lDownHandle);
                m_lDownHandle = -1;
                return;
            }
            // Polling begins here, once per second, and TimerDownload_Elapsed handles it from then
            // on.
            this.timerDownload.Interval = 1000;
            timerDownload.Enabled = true;
        }
        private Timer timerDownload;
        /// <summary>
        /// Runs on a thread-pool thread, so ProgressReport handlers run there too. A value of 100
        /// ends the download and frees the handle. A value of 200 stops polling, ends the download
        /// and frees the handle. If StopGetFile fails at 100, the method returns before reporting,
        /// keeping the handle and timer, so the next tick tries again.
        /// </summary>
        private void TimerDownload_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Other values are reported as they come and leave the handle and timer running.
            int pro = CHCNetSDK.NET_DVR_GetDownloadPos(m_lDownHandle);
            if (pro == 100)                     //the progressbar value is 100 while the file download finished
            {
                if (!CHCNetSDK.NET_DVR_StopGetFile(m_lDownHandle))
                {
                    uint iErrCode = CHCNetSDK.NET_DVR_GetLastError();
                    string strErr = "NET_DVR_StopGetFile failed, error code= " + iErrCode;
                    Log.Error(strErr);
                    return;
                }
                m_lDownHandle = -1;
                timerDownload.Stop();
            }
            if (pro == 200)                     //the progressbar value is 200 while the network is abnormal
            {
                Log.Error("The downloading is abnormal for the abnormal network!");
                CHCNetSDK.NET_DVR_StopGetFile(m_lDownHandle);
                m_lDownHandle = -1;
                timerDownload.Stop();
            }
            ProgressReport?.Invoke(this, new ProgressReportEventArgs() { Progress = pro });
        }
    }
}
