/*
 * Tests how values move between a DFS131 and its scanner: LoadParameters changes local values,
 * UploadParameters sends them, DownloadParameters replaces local values with the scanner's, and
 * WriteToFlash makes them survive a power cycle. WriteThrough sends each local change at once.
 */
using System.Threading;
using Obledex.CodeScanner.Model;
using Obledex.Communication;
using Xunit;

namespace Obledex.CodeScanner.Tests
{
    public class ParameterTransferTests
    {
        [Fact]
        public void UploadChangesTheScannerOnlyWhenAskedOrWritingThrough()
        {
            var device = Scanner.Plug(out var scanner);
            device.LoadParameters(Scanner.File("G0102,20;}{"));
            Assert.Equal(2000, Scanner.Timeout(device));
            // Loaded values are local only, so the download brings back the scanner's unchanged
            // 3000.
            device.DownloadParameters();
            Assert.Equal(3000, Scanner.Timeout(device));

            device.LoadParameters(Scanner.File("G0102,20;}{"));
            device.UploadParameters();
            device.DownloadParameters();
            Assert.Equal(2000, Scanner.Timeout(device));

            // With WriteThrough set, loading alone reaches the scanner and the download reads Beep
            // back as off.
            device.WriteThrough = true;
            device.LoadParameters(Scanner.File("G0101,0;}{"));
            device.DownloadParameters();
            Assert.False(Scanner.Parameter<IBooleanParameter>(device, "Beep").Value);

            device.Dispose();
            scanner.Unplug();
        }

        [Fact]
        public void DownloadReplacesLocalChanges()
        {
            var device = Scanner.Plug(out var scanner);
            device.LoadParameters(Scanner.File("G0104,2,AB;05,#41#42;}{"));
            Assert.Equal("AB", Scanner.Parameter<IStringParameter>(device, "Prefix").Value);

            // Downloading discards both loaded values and restores the scanner's empty Prefix and
            // its Terminator.
            device.DownloadParameters();

            Assert.Equal("", Scanner.Parameter<IStringParameter>(device, "Prefix").Value);
            Assert.Equal("#0D #0A", Scanner.Parameter<IWCharParameter>(device, "Terminator").HumanReadableValue);
            device.Dispose();
            scanner.Unplug();
        }

        [Fact]
        public void StoredValuesOutlastAPowerCycle()
        {
            var device = Scanner.Plug(out var scanner);
            var done = new AutoResetEvent(false);
            device.ProcessEnd += (sender, e) => done.Set();
            device.LoadParameters(Scanner.File("G0102,20;}{"));
            device.UploadParameters();
            // Reset clears any signal left by the upload, so WaitOne only succeeds on the
            // ProcessEnd after WriteToFlash.
            done.Reset();

            device.WriteToFlash();
            Assert.True(done.WaitOne(15000));
            device.LoadParameters(Scanner.File("G0102,10;}{"));
            device.UploadParameters();
            // The 1000 ms value was uploaded but not stored, so after the power cycle the download
            // reads the stored 2000.
            scanner.PowerCycle();
            device.DownloadParameters();

            Assert.Equal(2000, Scanner.Timeout(device));
            device.Dispose();
            scanner.Unplug();
        }

        [Fact]
        public void AbortChangesRestoresTheScannersValues()
        {
            var device = Scanner.Plug(out var scanner);
            device.LoadParameters(Scanner.File("G0102,20;03,1;}{"));

            // AbortChanges puts the timeout and PrefixEnable back to the scanner's values without
            // an explicit download.
            device.AbortChanges();

            Assert.Equal(3000, Scanner.Timeout(device));
            Assert.False(Scanner.Parameter<IBooleanParameter>(device, "PrefixEnable").Value);
            device.Dispose();
            scanner.Unplug();
        }

        [Fact]
        public void ResetToFactoryDefaultsAndToInitialValues()
        {
            int comPort = Scanner.NewComPort();
            var scanner = new Dfs131Simulator(comPort);
            var device = Scanner.Connect(comPort);
            device.WriteThrough = true;
            device.LoadParameters(Scanner.File("G0102,20;}{"));
            device.Dispose();
            device = Scanner.Connect(comPort);
            device.WriteThrough = true;

            // The scanner now holds 2000 from the first connection; ResetToDefault brings the
            // factory 3000 and ResetToInitial the 2000 the scanner held when this device
            // connected.
            device.ResetToDefault();
            device.DownloadParameters();
            Assert.Equal(3000, Scanner.Timeout(device));

            device.ResetToInitial();
            device.DownloadParameters();
            Assert.Equal(2000, Scanner.Timeout(device));
            device.Dispose();
            scanner.Unplug();
        }
    }
}
