// Stand-in for the camera vendor's HCNetSDK binding, its native library and the camera or recorder
// behind it, which can't be had here. It simulates one device in process: it answers at
// 127.0.0.1 or localhost on port 8000 with the account admin / DevicePassword, has analog
// channels 1-4 and IP channels 33-34, records one text line per second and draws each preview
// frame as a plain picture. Only what HCVideoHelper, UctCHCNetView and CHCNetCamera call is here; a
// real deployment compiles the vendor's binding instead and ships its native library.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;

namespace SCADA.NetCamera.HCNetSDKCom
{
    /// <summary>
    /// The simulated SDK: every call takes one lock, since the download timer polls from another
    /// thread.
    /// </summary>
    public static class CHCNetSDK
    {
        /// <summary>
        /// The password of the device's one account, admin.
        /// </summary>
        public const string DevicePassword = "Camera2026";

        /// <summary>
        /// Set by a test to cut the device's stream link, as a network fault does: starting a
        /// transfer then fails and a running one reports 200.
        /// </summary>
        public static volatile bool StreamLinkDown;

        public const uint NET_DVR_GET_IPPARACFG_V40 = 1062;
        public const uint NET_DVR_PLAYSTART = 1;

        private const int DevicePort = 8000;
        private const byte AnalogChannels = 4;
        private const byte IPChannels = 2;
        private const uint StartDChan = 33;
        private const int MaxIPChannels = 64;
        private const int StreamUnionSize = 256;

        private static readonly object _SyncRoot = new object();
        private static bool _Initialized;
        private static uint _LastError;
        private static int _NextHandle;
        private static readonly HashSet<int> _Sessions = new HashSet<int>();
        private static readonly HashSet<int> _Previews = new HashSet<int>();
        private static readonly Dictionary<int, Download> _Downloads = new Dictionary<int, Download>();

        /// <summary>
        /// One download by time: the seconds of the range, how many lines are written so far, and
        /// the open file.
        /// </summary>
        private class Download
        {
            public uint Channel;
            public DateTime Start;
            public int Seconds;
            public bool Started;
            public int Quarters;
            public int Written;
            public StreamWriter Writer;
        }

        public delegate void REALDATACALLBACK(int lRealHandle, uint dwDataType, IntPtr pBuffer, uint dwBufSize, IntPtr pUser);

        [StructLayout(LayoutKind.Sequential)]
        public struct NET_DVR_DEVICEINFO_V30
        {
            public byte byChanNum;
            public byte byStartChan;
            public byte byIPChanNum;
            public byte byHighDChanNum;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct NET_DVR_IPCHANINFO
        {
            public byte byEnable;
            public byte byIPID;
            public byte byChannel;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct NET_DVR_PU_STREAM_URL
        {
            public byte byEnable;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 240)]
            public byte[] strURL;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct NET_DVR_IPCHANINFO_V40
        {
            public byte byEnable;
            public ushort wIPID;
            public uint dwChannel;
        }

        /// <summary>
        /// Holds one of NET_DVR_IPCHANINFO, NET_DVR_PU_STREAM_URL or NET_DVR_IPCHANINFO_V40, as
        /// byGetStreamType says.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct NET_DVR_GET_STREAM_UNION
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = StreamUnionSize)]
            public byte[] byUnion;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct NET_DVR_STREAM_MODE
        {
            public byte byGetStreamType;
            public NET_DVR_GET_STREAM_UNION uGetStream;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct NET_DVR_IPPARACFG_V40
        {
            public uint dwStartDChan;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = MaxIPChannels)]
            public NET_DVR_STREAM_MODE[] struStreamMode;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct NET_DVR_TIME
        {
            public uint dwYear;
            public uint dwMonth;
            public uint dwDay;
            public uint dwHour;
            public uint dwMinute;
            public uint dwSecond;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct NET_DVR_PLAYCOND
        {
            public uint dwChannel;
            public NET_DVR_TIME struStartTime;
            public NET_DVR_TIME struStopTime;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct NET_DVR_PREVIEWINFO
        {
            public int lChannel;
            public uint dwStreamType;
            public uint dwLinkMode;
            public IntPtr hPlayWnd;
            public bool bBlocked;
            public uint dwDisplayBufNum;
            public byte byProtoType;
            public byte byPreviewMode;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct NET_DVR_JPEGPARA
        {
            public ushort wPicSize;
            public ushort wPicQuality;
        }

        public static bool NET_DVR_Init()
        {
            lock (_SyncRoot)
            {
                _Initialized = true;
                return true;
            }
        }

        public static uint NET_DVR_GetLastError()
        {
            lock (_SyncRoot)
            {
                return _LastError;
            }
        }

        /// <summary>
        /// Accepted and ignored: the stand-in writes no log.
        /// </summary>
        public static bool NET_DVR_SetLogToFile(int nLogLevel, string strLogDir, bool bAutoDel)
        {
            lock (_SyncRoot)
            {
                return Ready();
            }
        }

        /// <summary>
        /// The port is read as the SDK's unsigned 16 bits. Returns the new session id, counting from
        /// 0, or -1.
        /// </summary>
        public static int NET_DVR_Login_V30(string sDVRIP, short wDVRPort, string sUserName, string sPassword, ref NET_DVR_DEVICEINFO_V30 lpDeviceInfo)
        {
            lock (_SyncRoot)
            {
                if (!Ready())
                {
                    return -1;
                }
                if (!(sDVRIP == "127.0.0.1" || string.Equals(sDVRIP, "localhost", StringComparison.OrdinalIgnoreCase)) || (ushort)wDVRPort != DevicePort)
                {
                    Fail(7);
                    return -1;
                }
                if (sUserName != "admin" || sPassword != DevicePassword)
                {
                    Fail(1);
                    return -1;
                }
                lpDeviceInfo.byChanNum = AnalogChannels;
                lpDeviceInfo.byStartChan = 1;
                lpDeviceInfo.byIPChanNum = IPChannels;
                lpDeviceInfo.byHighDChanNum = 0;
                int userId = _NextHandle++;
                _Sessions.Add(userId);
                return userId;
            }
        }

        public static bool NET_DVR_Logout(int lUserID)
        {
            lock (_SyncRoot)
            {
                return Ready() && (_Sessions.Remove(lUserID) || Fail(47));
            }
        }

        /// <summary>
        /// Only NET_DVR_GET_IPPARACFG_V40 is served: the IP-channel table, the first channel taken
        /// over a device's own stream, the second through an RTSP URL.
        /// </summary>
        public static bool NET_DVR_GetDVRConfig(int lUserID, uint dwCommand, int lChannel, IntPtr lpOutBuffer, uint dwOutBufferSize, ref uint lpBytesReturned)
        {
            lock (_SyncRoot)
            {
                if (!Session(lUserID))
                {
                    return false;
                }
                if (dwCommand != NET_DVR_GET_IPPARACFG_V40)
                {
                    return Fail(23);
                }
                var cfg = new NET_DVR_IPPARACFG_V40 { dwStartDChan = StartDChan, struStreamMode = new NET_DVR_STREAM_MODE[MaxIPChannels] };
                for (int i = 0; i < MaxIPChannels; i++)
                {
                    cfg.struStreamMode[i].uGetStream.byUnion = new byte[StreamUnionSize];
                }
                cfg.struStreamMode[0].byGetStreamType = 0;
                cfg.struStreamMode[0].uGetStream.byUnion = ToUnion(new NET_DVR_IPCHANINFO { byEnable = 1, byIPID = 1, byChannel = 1 });
                var url = new byte[240];
                System.Text.Encoding.ASCII.GetBytes("rtsp://127.0.0.1:554/ch34").CopyTo(url, 0);
                cfg.struStreamMode[1].byGetStreamType = 4;
                cfg.struStreamMode[1].uGetStream.byUnion = ToUnion(new NET_DVR_PU_STREAM_URL { byEnable = 1, strURL = url });
                uint size = (uint)Marshal.SizeOf(cfg);
                if (dwOutBufferSize < size)
                {
                    return Fail(43);
                }
                Marshal.StructureToPtr(cfg, lpOutBuffer, false);
                lpBytesReturned = size;
                return true;
            }
        }

        /// <summary>
        /// Opens the file and returns a download handle, or -1. The transfer waits for
        /// NET_DVR_PLAYSTART.
        /// </summary>
        public static int NET_DVR_GetFileByTime_V40(int lUserID, string sSavedFileName, ref NET_DVR_PLAYCOND pDownloadCond)
        {
            lock (_SyncRoot)
            {
                if (!Session(lUserID) || !Channel((int)pDownloadCond.dwChannel))
                {
                    return -1;
                }
                DateTime start, stop;
                try
                {
                    start = ToDateTime(pDownloadCond.struStartTime);
                    stop = ToDateTime(pDownloadCond.struStopTime);
                }
                catch (ArgumentOutOfRangeException)
                {
                    start = stop = DateTime.MinValue;
                }
                if (stop <= start)
                {
                    Fail(32);
                    return -1;
                }
                if (string.IsNullOrEmpty(sSavedFileName))
                {
                    Fail(17);
                    return -1;
                }
                StreamWriter writer;
                try
                {
                    writer = new StreamWriter(sSavedFileName);
                }
                catch (Exception)
                {
                    Fail(34);
                    return -1;
                }
                int handle = _NextHandle++;
                _Downloads[handle] = new Download { Channel = pDownloadCond.dwChannel, Start = start, Seconds = (int)(stop - start).TotalSeconds, Writer = writer };
                return handle;
            }
        }

        public static bool NET_DVR_PlayBackControl_V40(int lPlayHandle, uint dwControlCode, IntPtr lpInBuffer, uint dwInValue, IntPtr lpOutBuffer, ref uint lpOutValue)
        {
            lock (_SyncRoot)
            {
                if (!Ready())
                {
                    return false;
                }
                if (!_Downloads.TryGetValue(lPlayHandle, out Download download))
                {
                    return Fail(12);
                }
                if (dwControlCode != NET_DVR_PLAYSTART)
                {
                    return Fail(23);
                }
                if (StreamLinkDown)
                {
                    return Fail(8);
                }
                download.Started = true;
                return true;
            }
        }

        /// <summary>
        /// Each call after the start writes the next quarter of the recording and returns the
        /// percent written; 0 before the start, 200 while the stream link is down, -1 for an
        /// unknown handle.
        /// </summary>
        public static int NET_DVR_GetDownloadPos(int lFileHandle)
        {
            lock (_SyncRoot)
            {
                if (!Ready())
                {
                    return -1;
                }
                if (!_Downloads.TryGetValue(lFileHandle, out Download download))
                {
                    Fail(12);
                    return -1;
                }
                if (!download.Started)
                {
                    return 0;
                }
                if (StreamLinkDown)
                {
                    return 200;
                }
                download.Quarters = Math.Min(4, download.Quarters + 1);
                for (; download.Written < download.Seconds * download.Quarters / 4; download.Written++)
                {
                    download.Writer.WriteLine($"channel {download.Channel} {download.Start.AddSeconds(download.Written):yyyy-MM-dd HH:mm:ss}");
                }
                download.Writer.Flush();
                return download.Quarters * 25;
            }
        }

        public static bool NET_DVR_StopGetFile(int lFileHandle)
        {
            lock (_SyncRoot)
            {
                if (!Ready())
                {
                    return false;
                }
                if (!_Downloads.TryGetValue(lFileHandle, out Download download))
                {
                    return Fail(12);
                }
                download.Writer.Dispose();
                _Downloads.Remove(lFileHandle);
                return true;
            }
        }

        /// <summary>
        /// Returns a preview handle, or -1. Nothing is drawn into hPlayWnd: the decoder and
        /// renderer are not rebuilt.
        /// </summary>
        public static int NET_DVR_RealPlay_V40(int iUserID, ref NET_DVR_PREVIEWINFO lpPreviewInfo, REALDATACALLBACK fRealDataCallBack_V30, IntPtr pUser)
        {
            lock (_SyncRoot)
            {
                if (!Session(iUserID) || !Channel(lpPreviewInfo.lChannel))
                {
                    return -1;
                }
                int handle = _NextHandle++;
                _Previews.Add(handle);
                return handle;
            }
        }

        public static bool NET_DVR_StopRealPlay(int iRealHandle)
        {
            lock (_SyncRoot)
            {
                return Ready() && (_Previews.Remove(iRealHandle) || Fail(12));
            }
        }

        /// <summary>
        /// Draws the channel's current frame, showing its number and the time, and copies it into
        /// sJpegPicBuffer as JPEG.
        /// </summary>
        public static bool NET_DVR_CaptureJPEGPicture_NEW(int lUserID, int lChannel, ref NET_DVR_JPEGPARA lpJpegPara, byte[] sJpegPicBuffer, uint dwPicSize, ref uint lpSizeReturned)
        {
            lock (_SyncRoot)
            {
                if (!Session(lUserID) || !Channel(lChannel))
                {
                    return false;
                }
                byte[] jpeg;
                using (var frame = new Bitmap(352, 288))
                using (var g = Graphics.FromImage(frame))
                using (var font = new Font(FontFamily.GenericSansSerif, 16))
                using (var stream = new MemoryStream())
                {
                    g.Clear(Color.Black);
                    g.DrawString($"Channel {lChannel}  {DateTime.Now:yyyy-MM-dd HH:mm:ss}", font, Brushes.White, 10, 10);
                    frame.Save(stream, ImageFormat.Jpeg);
                    jpeg = stream.ToArray();
                }
                if (jpeg.Length > dwPicSize)
                {
                    return Fail(43);
                }
                Array.Copy(jpeg, sJpegPicBuffer, jpeg.Length);
                lpSizeReturned = (uint)jpeg.Length;
                return true;
            }
        }

        /// <summary>
        /// Records the error code for NET_DVR_GetLastError and returns false.
        /// </summary>
        private static bool Fail(uint error)
        {
            _LastError = error;
            return false;
        }

        private static bool Ready()
        {
            return _Initialized || Fail(3);
        }

        private static bool Session(int lUserID)
        {
            return Ready() && (_Sessions.Contains(lUserID) || Fail(47));
        }

        private static bool Channel(int lChannel)
        {
            return (lChannel >= 1 && lChannel <= AnalogChannels) || (lChannel >= StartDChan && lChannel < StartDChan + IPChannels) || Fail(4);
        }

        private static DateTime ToDateTime(NET_DVR_TIME time)
        {
            return new DateTime((int)time.dwYear, (int)time.dwMonth, (int)time.dwDay, (int)time.dwHour, (int)time.dwMinute, (int)time.dwSecond);
        }

        /// <summary>
        /// Lays a member of NET_DVR_GET_STREAM_UNION out as the union's bytes.
        /// </summary>
        private static byte[] ToUnion(object member)
        {
            var bytes = new byte[StreamUnionSize];
            IntPtr ptr = Marshal.AllocHGlobal(StreamUnionSize);
            try
            {
                Marshal.StructureToPtr(member, ptr, false);
                Marshal.Copy(ptr, bytes, 0, Marshal.SizeOf(member));
            }
            finally
            {
                Marshal.FreeHGlobal(ptr);
            }
            return bytes;
        }
    }
}
