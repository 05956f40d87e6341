/*
 * Covers parameter files: Scanner.File builds them in the saved layout, a file saved from one
 * device loads into another, and LoadParameters refuses files with another model, an unknown
 * version, a short body or values outside a register's range.
 */
using System;
using System.IO;
using Obledex.CodeScanner.Model;
using Obledex.Communication;
using Xunit;

namespace Obledex.CodeScanner.Tests
{
    public class ParameterFileTests
    {
        [Fact]
        public void SavedFileLoadsIntoAnotherScanner()
        {
            var first = Scanner.Plug(out var firstScanner);
            var second = Scanner.Plug(out var secondScanner);
            // The asserts read register 02 of group G01 back as GoodReadTimeout times 100, so 15
            // gives 1500.
            first.LoadParameters(Scanner.File("G0102,15;04,3,ABC;}{"));
            var path = Path.GetTempFileName();

            first.SaveParameters(path);
            second.LoadParameters(path);

            Assert.Equal(1500, Scanner.Timeout(second));
            Assert.Equal("ABC", Scanner.Parameter<IStringParameter>(second, "Prefix").Value);
            Assert.Equal("9600", Scanner.Parameter<IEnumParameter>(second, "Baudrate").Value);
            first.Dispose();
            second.Dispose();
            firstScanner.Unplug();
            secondScanner.Unplug();
        }

        [Fact]
        public void UsbFileKeepsTheSerialInterface()
        {
            int comPort = Scanner.NewComPort();
            var scanner = new Dfs131Simulator(comPort);
            var device = Scanner.Connect(comPort);
            // WriteThrough sends the loaded value straight to the scanner, so the second
            // connection meets a scanner already holding it.
            device.WriteThrough = true;
            device.LoadParameters(Scanner.File("G0001,4;}{"));
            device.Dispose();
            device = Scanner.Connect(comPort);
            device.WriteThrough = true;

            // A file saved by the USB model that also carries interface value 5 leaves this device
            // on its COM port under the serial model name, yet the timeout from the same file
            // still reaches the scanner.
            device.LoadParameters(Scanner.File("G0001,5;02,6,0,2,1;}{G0102,20;}{", model: "DFS131-USB"));
            device.DownloadParameters();

            Assert.Equal(($"COM{comPort}", "DFS131-232"), (device.Interface, device.Name));
            Assert.Equal(2000, Scanner.Timeout(device));
            device.Dispose();
            scanner.Unplug();
        }

        [Fact]
        public void WrongFilesAreRefused()
        {
            var device = Scanner.Plug(out var scanner);

            Assert.Throws<NotSupportedException>(() => device.LoadParameters(Scanner.File("G0102,15;}{", model: "DFS132-232")));
            Assert.Throws<FileLoadException>(() => device.LoadParameters(Scanner.File("G0102,15;}{", version: 2)));
            Assert.Throws<EndOfStreamException>(() => device.LoadParameters(Scanner.File("G0102,15;}{", extraLength: 10)));
            Assert.Throws<ArgumentException>(() => device.LoadParameters(Scanner.File("G0102,51;}{")));
            Assert.Throws<ArgumentException>(() => device.LoadParameters(Scanner.File("G0102,15,1;}{")));
            // The timeout still reads the scanner's 3000, so none of the refused files changed it.
            Assert.Equal(3000, Scanner.Timeout(device));

            device.Dispose();
            scanner.Unplug();
        }
    }
}
