/*
 * Checks that a code scanned while idle reaches CodeReceived with \r\n appended, while one scanned
 * from a ProcessBegin handler during DownloadParameters is not among the codes collected once the
 * download returns.
 */
using System.Collections.Generic;
using Xunit;

namespace Obledex.CodeScanner.Tests
{
    public class CodeReceivedTests
    {
        [Fact]
        public void ScannedCodesReachCodeReceivedExceptWhileBusy()
        {
            var device = Scanner.Plug(out var scanner);
            var codes = new List<string>();
            device.CodeReceived += (sender, e) => codes.Add(e.Text);
            device.ProcessBegin += (sender, e) => scanner.Scan("while busy");

            scanner.Scan("4006381333931");
            device.DownloadParameters();

            Assert.Equal(new[] { "4006381333931\r\n" }, codes);
            device.Dispose();
            scanner.Unplug();
        }
    }
}
