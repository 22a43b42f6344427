using SCADA.NetCamera.HCNetSDKCom;
using System;
using System.Threading;
using System.Windows.Forms;

namespace SCADA.NetCamera.Example
{
    /// <summary>
    /// Downloads the last minute of recorded video and grabs one picture from a camera.
    /// </summary>
    internal static class Program
    {
        /// <summary>
        /// Arguments: address port user password channel videoPath picturePath.
        /// </summary>
        [STAThread]
        private static int Main(string[] args)
        {
            var config = new NetCameraConfig { IpAddress = args[0], Port = int.Parse(args[1]), UserName = args[2], Password = args[3], Channel = int.Parse(args[4]) };
            var parameter = new VedioDownParameter { SavePath = args[5] };

            var finished = new ManualResetEvent(false);
            var helper = new HCVideoHelper(config);
            helper.ProgressReport += (s, e) =>
            {
                Console.WriteLine($"Progress: {e.Progress}");
                if (e.Progress == 100 || e.Progress == 200)
                {
                    finished.Set();
                }
            };
            if (!helper.Login())
            {
                return 1;
            }
            helper.DownVedioByTime(parameter.StartDate, parameter.EndDate, parameter.SavePath);
            // Gives up after a minute when the download never starts.
            finished.WaitOne(TimeSpan.FromMinutes(1));
            helper.Logout();

            using (var form = new Form())
            {
                var camera = new CHCNetCamera { Dock = DockStyle.Fill };
                form.Controls.Add(camera);
                form.Show();
                camera.Start(config);
                Console.WriteLine($"GrabImage: {camera.GrabImage(args[6])}");
                camera.Stop();
                form.Close();
            }
            return 0;
        }
    }
}
