/*
 * Checks that CHCNetCamera writes a JPEG only between a successful Start and Stop, and that a
 * failed login leaves it unable to capture.
 */
using SCADA.NetCamera.HCNetSDKCom;
using System.IO;
using Xunit;

namespace SCADA.NetCamera.Tests
{
    public class CHCNetCameraTests
    {
        [Fact]
        public void GrabImageWritesAJpegOnlyWhileStarted()
        {
            string path = Path.GetTempFileName();
            var config = new NetCameraConfig { IpAddress = "127.0.0.1", Password = CHCNetSDK.DevicePassword, Channel = 1 };
            using (var camera = new CHCNetCamera())
            {
                camera.Start(config);
                Assert.True(camera.GrabImage(path));
                byte[] jpeg = File.ReadAllBytes(path);
                // A JPEG file opens with the bytes FF D8.
                Assert.Equal(new byte[] { 0xFF, 0xD8 }, new[] { jpeg[0], jpeg[1] });

                camera.Stop();
                Assert.False(camera.GrabImage(path));

                config.Password = "wrong";
                // The login fails, so no preview handle is set and GrabImage returns false.
                camera.Start(config);
                Assert.False(camera.GrabImage(path));
            }
        }
    }
}
