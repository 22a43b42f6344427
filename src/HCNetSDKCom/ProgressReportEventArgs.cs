using System;

namespace SCADA.NetCamera.HCNetSDKCom
{
    /// <summary>
    /// Carries the download progress value given to ProgressReport handlers.
    /// </summary>
    public class ProgressReportEventArgs : EventArgs
    {
        public int Progress { get; set; }
    }
}
