/*
 * Tests how a DFS131 follows its scanner when the link changes: uploading a new interface or new
 * serial settings makes the device reconnect and raise InterfaceSwitched or
 * SerialParameterSwitched, a scanner lost during WriteToFlash raises ConnectionLost and clears
 * Interface, and a download or upload to an unplugged scanner throws TimeoutException without
 * ConnectionLost and leaves IsBusy false.
 */
using System;
using System.Linq;
using System.Threading;
using Obledex.CodeScanner.Model;
using Obledex.Communication;
using Xunit;

namespace Obledex.CodeScanner.Tests
{
    public class ReconnectTests
    {
        [Fact]
        public void InterfaceSwitchToUsbHidReconnects()
        {
            int comPort = Scanner.NewComPort();
            var scanner = new Dfs131Simulator(comPort);
            var device = Scanner.Connect(comPort);
            InterfaceSwitchedArgs switched = null;
            device.InterfaceSwitched += (sender, e) => switched = e;
            // Interface value 5 in register 01 of group G00 selects USB HID; the upload performs
            // the switch, so the event has fired before UploadParameters returns.
            device.LoadParameters(Scanner.File("G0001,5;}{"));

            device.UploadParameters();

            Assert.Equal($"COM{comPort}", switched.OriginalInterface);
            Assert.StartsWith("HID", switched.CurrentInterface);
            Assert.Equal(switched.CurrentInterface, device.Interface);
            device.DownloadParameters();
            Assert.Equal("USB HID", Scanner.Parameter<IEnumParameter>(device, "CommunicationInterface").Value);
            // On HID the Baudrate parameter is unavailable, as for a device opened on HID
            // directly.
            Assert.False(Scanner.Parameter<INode>(device, "Baudrate").IsAvailable);
            device.Dispose();
            scanner.Unplug();
        }

        [Fact]
        public void SerialSettingsChangeReconnectsAndIsFoundAgain()
        {
            int comPort = Scanner.NewComPort();
            var scanner = new Dfs131Simulator(comPort);
            var device = Scanner.Connect(comPort);
            var switched = new ManualResetEventSlim();
            device.SerialParameterSwitched += (sender, e) => switched.Set();
            // After uploading new serial settings the device reconnects on the same COM port and
            // reads back 38400, and a fresh Enumerate finds the scanner again at its new settings.
            device.LoadParameters(Scanner.File("G0002,8,1,2,1;}{"));

            device.UploadParameters();

            Assert.True(switched.IsSet);
            device.DownloadParameters();
            Assert.Equal("38400", Scanner.Parameter<IEnumParameter>(device, "Baudrate").Value);
            device.Dispose();
            var devices = DFS131.Enumerate(new ParameterSetting());
            var found = devices.Single(item => item.Interface == $"COM{comPort}");
            Assert.Equal("Even", Scanner.Parameter<IEnumParameter>(found, "Parity").Value);
            foreach (var item in devices)
            {
                item.Dispose();
            }

            scanner.Unplug();
        }

        [Fact]
        public void ConnectionLostWhenTheScannerStopsAnsweringAfterStoring()
        {
            var device = Scanner.Plug(out var scanner);
            var lost = new ManualResetEventSlim();
            device.ConnectionLost += (sender, e) => lost.Set();
            // Unplugging on the first progress report loses the scanner mid-store; WriteToFlash
            // returns normally and the loss arrives through ConnectionLost.
            device.ProcessBegin += (sender, e) => e.ProcessStatus.PropertyChanged += (s, a) =>
            {
                if (a.PropertyName == nameof(IProcessStatus.ProcessedPercentage))
                {
                    scanner.Unplug();
                }
            };

            device.WriteToFlash();

            Assert.True(lost.Wait(15000));
            // A lost connection leaves Interface null.
            Assert.Null(device.Interface);
        }

        [Fact]
        public void SendThatFailsBeforeStoringThrowsToTheCaller()
        {
            var device = Scanner.Plug(out var scanner);
            var lost = false;
            device.ConnectionLost += (sender, e) => lost = true;
            scanner.Unplug();

            Assert.Throws<TimeoutException>(() => device.DownloadParameters());
            device.LoadParameters(Scanner.File("G0102,20;}{"));
            Assert.Throws<TimeoutException>(() => device.UploadParameters());
            Assert.False(lost);
            Assert.False(device.IsBusy);
            device.Dispose();
        }
    }
}
