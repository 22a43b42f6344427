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
            var helper = new HCVideoHelper(Config(channel: 5));
            helper.ProgressReport += (s, e) => progress.Add(e.Progress);

            Assert.True(helper.Login());
            helper.DownVedioByTime(start, start.AddSeconds(20), path);
            var reported = new List<int>();
            while (!reported.Contains(100) && progress.TryTake(out int value, 10000))
            {
                reported.Add(value);
            }
            helper.Logout();

            Assert.Equal(new[] { 25, 50, 75, 100 }, reported);
            string[] lines = File.ReadAllLines(path);
            Assert.Equal(20, lines.Length);
            Assert.All(lines, l => Assert.StartsWith("channel 33 ", l));
            Assert.EndsWith("2026-12-01 08:00:00", lines.First());
            Assert.EndsWith("2026-12-01 08:00:19", lines.Last());
        }

        [Fact]
        public void LoginAndDownloadRules()
        {
            Assert.False(new HCVideoHelper(Config("wrong")).Login());

            var helper = new HCVideoHelper(Config());
            Assert.True(helper.Login());
            Assert.False(helper.Login());
            helper.Logout();
            Assert.True(helper.Login());

            string first = Path.GetTempFileName(), second = first + ".second";
            helper.DownVedioByTime(DateTime.Now.AddMinutes(-1), DateTime.Now, first);
            helper.DownVedioByTime(DateTime.Now.AddMinutes(-1), DateTime.Now, second);
            Assert.False(File.Exists(second));

            string notLoggedIn = first + ".none";
            int reports = 0;
            var idle = new HCVideoHelper(Config());
            idle.ProgressReport += (s, e) => Interlocked.Increment(ref reports);
            idle.DownVedioByTime(DateTime.Now.AddMinutes(-1), DateTime.Now, notLoggedIn);
            Thread.Sleep(1500);
            Assert.False(File.Exists(notLoggedIn));
            Assert.Equal(0, reports);
        }
    }
}
