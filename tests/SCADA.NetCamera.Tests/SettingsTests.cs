/*
 * Checks that NetCameraConfig and VedioDownParameter raise PropertyChanged only when a setter gets
 * a value that differs from the current one, collecting event names from both objects in one list.
 */
using SCADA.NetCamera.HCNetSDKCom;
using System;
using System.Collections.Generic;
using Xunit;

namespace SCADA.NetCamera.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void SettersNotifyOnlyForANewValue()
        {
            var config = new NetCameraConfig();
            var parameter = new VedioDownParameter();
            var changed = new List<string>();
            config.PropertyChanged += (s, e) => changed.Add(e.PropertyName);
            parameter.PropertyChanged += (s, e) => changed.Add(e.PropertyName);

            Assert.Equal(8000, config.Port);
            Assert.Equal("admin", config.UserName);
            config.Password = "secret";
            config.Password = "secret";
            // Port already holds 8000, so no event is expected here.
            config.Port = 8000;
            parameter.StartDate = new DateTime(2026, 1, 1);
            parameter.StartDate = new DateTime(2026, 1, 1);

            // Each repeated assignment counts once, in assignment order.
            Assert.Equal(new[] { "Password", "StartDate" }, changed);
        }
    }
}
