/*
 * Tests Register.SetValue on a hand-built group G01 whose register 02 is ranged 1~50: an
 * out-of-range value is refused, a change stays dirty and local until WriteThrough is set, and
 * writing a register 09 through to the scanner throws and leaves it dirty.
 */
using System;
using Obledex.CodeScanner.Model;
using Xunit;

namespace Obledex.CodeScanner.Tests
{
    public class RegisterTests
    {
        [Fact]
        public void SetValueRefusesBadValuesAndWritesThrough()
        {
            var device = Scanner.Plug(out var scanner);
            var group = new RegisterGroup('G', "01", device, "02,1~50;");
            group.SetInitialString("02,30;");
            var register = group.Registers["02"];

            Assert.Throws<ArgumentException>(() => register.SetValue(0, "51"));
            Assert.Equal("30", register.GetValue(0));
            register.SetValue(0, "20");
            Assert.True(register.IsDirty);
            device.DownloadParameters();
            Assert.Equal(3000, Scanner.Timeout(device));

            device.WriteThrough = true;
            register.SetValue(0, "10");
            // With WriteThrough the value reaches the scanner at once, so IsDirty is cleared and
            // the download reads 10 back as 1000 ms.
            Assert.False(register.IsDirty);
            device.DownloadParameters();
            Assert.Equal(1000, Scanner.Timeout(device));

            var missingGroup = new RegisterGroup('G', "01", device, "09,1~50;");
            missingGroup.SetInitialString("09,30;");
            var missing = missingGroup.Registers["09"];
            Assert.Throws<InvalidOperationException>(() => missing.SetValue(0, "20"));
            Assert.True(missing.IsDirty);
            device.Dispose();
            scanner.Unplug();
        }
    }
}
