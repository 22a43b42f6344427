/*
 * Drives HCVideoHelper against the device that CHCNetSDK runs in process. A download's progress
 * reaches ProgressReport, which feeds a BlockingCollection, and ReportsUntilDone drains that
 * collection until a final value arrives. The tests cover the lines written, recovery after a
 * broken stream link, and the cases where Login and DownVedioByTime refuse. StreamLinkDown is
 * static, so the test that sets it clears it again.
 */
using SCADA.NetCamera.HCNetSDKCom;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace SCADA.NetCamera.Tests
{
    public class HCVideoHelperTests
    {
        static NetCameraConfig Config(string password = CHCNetSDK.DevicePassword, int channel = 1)
        {
            return new NetCameraConfig { IpAddress = "127.0.0.1", Password = password, Channel = channel };
        }

        [Fact]
        public void DownloadsTheRangeOfTheResolvedChannel()
        {
            string path = Path.GetTempFileName();
            var start = new DateTime(2026, 12, 1, 8, 0, 0);
            var progress = new BlockingCollection<int>();
            // Channel 5 is past the four analog channels, and the lines are expected under 33, the
            // first IP channel the device reports.
            var helper = new HCVideoHelper(Config(channel: 5));
            helper.ProgressReport += (s, e) => progress.Add(e.Progress);

            Assert.True(helper.Login());
            helper.DownVedioByTime(start, start.AddSeconds(20), path);
            var reported = ReportsUntilDone(progress);
            helper.Logout();

            // Each poll of the download position writes another quarter of the range: 20 seconds
            // give 5 lines per report, so the reports are 25, 50, 75 and 100.
            Assert.Equal(new[] { 25, 50, 75, 100 }, reported);
            string[] lines = File.ReadAllLines(path);
            Assert.Equal(20, lines.Length);
            Assert.All(lines, l => Assert.StartsWith("channel 33 ", l));
            Assert.EndsWith("2026-12-01 08:00:00", lines.First());
            Assert.EndsWith("2026-12-01 08:00:19", lines.Last());
        }

        /// <summary>
        /// Stops after 100 or 200, or when no report comes within ten seconds, and returns what
        /// arrived, including the final value.
        /// </summary>
        static List<int> ReportsUntilDone(BlockingCollection<int> progress)
        {
            var reported = new List<int>();
            while (!reported.Contains(100) && !reported.Contains(200) && progress.TryTake(out int value, 10000))
            {
                reported.Add(value);
            }
            return reported;
        }

        [Fact]
        public void AFailedTransferLetsTheNextDownloadRun()
        {
            string path = Path.GetTempFileName();
            var start = new DateTime(2026, 12, 1, 8, 0, 0);
            var progress = new BlockingCollection<int>();
            var helper = new HCVideoHelper(Config());
            helper.ProgressReport += (s, e) => progress.Add(e.Progress);
            Assert.True(helper.Login());

            // The stream link is down when the transfer starts, then drops while it runs.
            CHCNetSDK.StreamLinkDown = true;
            helper.DownVedioByTime(start, start.AddSeconds(20), path);
            CHCNetSDK.StreamLinkDown = false;
            helper.DownVedioByTime(start, start.AddSeconds(20), path);
            // Starting a transfer with the link down fails, so the first report taken is expected
            // to come from the second download.
            progress.TryTake(out int first, 10000);
            // Cutting the link mid-transfer makes the next poll return 200, which ends this list
            // of reports.
            CHCNetSDK.StreamLinkDown = true;
            var broken = ReportsUntilDone(progress);
            CHCNetSDK.StreamLinkDown = false;
            helper.DownVedioByTime(start, start.AddSeconds(20), path);
            var again = ReportsUntilDone(progress);
            helper.Logout();

            Assert.Equal(25, first);
            Assert.Equal(new[] { 200 }, broken);
            Assert.Equal(new[] { 25, 50, 75, 100 }, again);
        }

        [Fact]
        public void LoginAndDownloadRules()
        {
            // The device login refuses a wrong password.
            Assert.False(new HCVideoHelper(Config("wrong")).Login());

            var helper = new HCVideoHelper(Config());
            Assert.True(helper.Login());
            // A second Login on a helper that is already logged in is expected to fail.
            Assert.False(helper.Login());
            helper.Logout();
            Assert.True(helper.Login());

            string first = Path.GetTempFileName(), second = first + ".second";
            helper.DownVedioByTime(DateTime.Now.AddMinutes(-1), DateTime.Now, first);
            helper.DownVedioByTime(DateTime.Now.AddMinutes(-1), DateTime.Now, second);
            // The device creates the file when it opens a download, so a missing file shows that
            // the second request was refused while the first one runs.
            Assert.False(File.Exists(second));

            string notLoggedIn = first + ".none";
            int reports = 0;
            var idle = new HCVideoHelper(Config());
            idle.ProgressReport += (s, e) => Interlocked.Increment(ref reports);
            idle.DownVedioByTime(DateTime.Now.AddMinutes(-1), DateTime.Now, notLoggedIn);
            // Gives the helper 1.5 seconds to act, then checks that without a login no file was
            // opened and nothing was reported.
            Thread.Sleep(1500);
            Assert.False(File.Exists(notLoggedIn));
            Assert.Equal(0, reports);
        }
    }
}
