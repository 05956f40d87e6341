/*
 * Exercises discovery: DFS131.Enumerate returns devices for scanners on serial ports and USB HID,
 * named and versioned from the scanner, while DFS131.Search probes one already open port or HID
 * handle and reports whether a scanner answers there.
 */
using System.Linq;
using Obledex.CodeScanner.Model;
using Obledex.Communication;
using Xunit;

namespace Obledex.CodeScanner.Tests
{
    public class DeviceSearchTests
    {
        [Fact]
        public void EnumerateFindsScannersOnComPortsAndUsbHid()
        {
            int comPort = Scanner.NewComPort();
            var serialScanner = new Dfs131Simulator(comPort);
            var usbScanner = new Dfs131Simulator(Scanner.NewComPort(), usb: true);

            var devices = DFS131.Enumerate(new ParameterSetting());

            // Single fails if a simulated scanner is found twice or not at all; serial devices
            // carry their COMn name as Interface, HID ones an Interface starting with HID.
            var serial = devices.Single(device => device.Interface == $"COM{comPort}");
            var usb = devices.Single(device => device.Interface.StartsWith("HID"));
            Assert.Equal("DFS131-232", serial.Name);
            Assert.Equal("DFS131-USB", usb.Name);
            Assert.Equal("SM3-h-2.00.F1", usb.Version);
            Assert.Contains(devices, device => device.Interface == "COM1");
            foreach (var device in devices)
            {
                device.Dispose();
            }

            serialScanner.Unplug();
            usbScanner.Unplug();
        }

        [Fact]
        public void SearchRefusesPortsWhereNothingAnswers()
        {
            int comPort = Scanner.NewComPort();
            var scanner = new Dfs131Simulator(comPort);
            using (var port = new SerialPort(comPort))
            {
                port.Open();
                // Search uses the port's current rate: nothing answers at 19200, while the same
                // open port finds the scanner at 9600.
                port.Baudrate = 19200;
                Assert.False(DFS131.Search(port));
                port.Baudrate = 9600;
                Assert.True(DFS131.Search(port));
            }

            var usbScanner = new Dfs131Simulator(Scanner.NewComPort(), usb: true);
            using (var hid = new Hid(Hid.Enumerate().Last()))
            {
                hid.Open();
                Assert.True(DFS131.Search(hid));
                // Unplugging the simulator makes Search on the still open handle return false.
                usbScanner.Unplug();
                Assert.False(DFS131.Search(hid));
            }

            scanner.Unplug();
        }
    }
}
