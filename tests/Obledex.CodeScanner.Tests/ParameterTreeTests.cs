/*
 * Checks the parameter tree of a DFS131: which parameters its single root shows at each visibility
 * level of the IParameterSetting, how display names follow the setting's language, how
 * availability follows another register or the HID interface, and what value, range and unit each
 * parameter type exposes.
 */
using System.Collections.Generic;
using System.Linq;
using Obledex.CodeScanner.Model;
using Obledex.Communication;
using Xunit;

namespace Obledex.CodeScanner.Tests
{
    public class ParameterTreeTests
    {
        /// <summary>
        /// The asserts show ChildNodes of the root as one flat sequence of categories followed by
        /// their parameters.
        /// </summary>
        private static IEnumerable<string> Names(ICategory category) => category.ChildNodes.Cast<Node>().Select(node => node.Name);

        [Fact]
        public void TreeFollowsVisibilityLevelAndLanguage()
        {
            var setting = new ParameterSetting();
            var device = Scanner.Plug(out var scanner, setting);
            var root = device.ParameterCategories.Single();

            // Beginner is the setting's default; raising the level on the same setting object
            // changes the root's list without rebuilding the device.
            Assert.Equal(new[] { "Communication", "CommunicationInterface", "Baudrate", "Scanning", "Beep", "GoodReadTimeout" }, Names(root));
            setting.ParameterVisibility = Visibility.Expert;
            Assert.Equal(new[] { "Communication", "CommunicationInterface", "Baudrate", "Parity",
                "Scanning", "Beep", "GoodReadTimeout", "PrefixEnable", "Prefix", "Terminator" }, Names(root));
            setting.ParameterVisibility = Visibility.Guru;
            // At Guru eleven parameters show besides the two categories, and ChildCategories still
            // holds only those two.
            Assert.Equal(11, Names(root).Count(name => name != "Communication" && name != "Scanning"));
            Assert.Equal(new[] { "Communication", "Scanning" }, root.ChildCategories.Select(category => category.DisplayName));

            var communication = (Category)root.ChildCategories.First();
            var raised = new List<string>();
            communication.PropertyChanged += (sender, e) => raised.Add(e.PropertyName);
            // A language switch raises PropertyChanged for DisplayName on existing categories, and
            // FullName joins the device name and the translated category name with a slash.
            setting.Language = "TraditionalChinese";
            Assert.Contains("DisplayName", raised);
            Assert.Equal("DFS131/通訊", communication.FullName);
            Assert.Equal("鮑率", Scanner.Parameter<INode>(device, "Baudrate").DisplayName);
            setting.Language = "SimplifiedChinese";
            Assert.Equal("波特率", Scanner.Parameter<INode>(device, "Baudrate").DisplayName);

            device.Dispose();
            scanner.Unplug();
        }

        [Fact]
        public void AvailabilityFollowsItsRegister()
        {
            var device = Scanner.Plug(out var scanner);
            var prefix = Scanner.Parameter<StringParameter>(device, "Prefix");
            // Register 03 of group G01 is PrefixEnable, off in the scanner, so Prefix starts
            // unavailable; loading 1 into it makes Prefix available and raises PropertyChanged for
            // IsAvailable.
            Assert.False(prefix.IsAvailable);
            Assert.True(Scanner.Parameter<INode>(device, "Baudrate").IsAvailable);

            var raised = new List<string>();
            prefix.PropertyChanged += (sender, e) => raised.Add(e.PropertyName);
            device.LoadParameters(Scanner.File("G0103,1;}{"));
            Assert.True(prefix.IsAvailable);
            Assert.Contains("IsAvailable", raised);

            int comPort = Scanner.NewComPort();
            var usbScanner = new Dfs131Simulator(comPort, usb: true);
            var hid = new Hid(Hid.Enumerate().Last());
            hid.Open();
            // On a HID handle the serial line parameters are unavailable while the others stay
            // available.
            var usb = new DFS131(hid, new ParameterSetting());
            Assert.False(Scanner.Parameter<INode>(usb, "Baudrate").IsAvailable);
            Assert.False(Scanner.Parameter<INode>(usb, "Parity").IsAvailable);
            Assert.True(Scanner.Parameter<INode>(usb, "Beep").IsAvailable);

            usb.Dispose();
            device.Dispose();
            usbScanner.Unplug();
            scanner.Unplug();
        }

        [Fact]
        public void ValuesAreTheScannersPerType()
        {
            var device = Scanner.Plug(out var scanner);
            Assert.True(Scanner.Parameter<IBooleanParameter>(device, "Beep").Value);
            Assert.Equal("RS-232", Scanner.Parameter<IEnumParameter>(device, "CommunicationInterface").Value);
            Assert.Equal("9600", Scanner.Parameter<IEnumParameter>(device, "Baudrate").Value);
            Assert.Equal(new[] { "7", "8" }, Scanner.Parameter<IEnumParameter>(device, "DataBits").EntryNames);
            var timeout = Scanner.Parameter<IIntegerParameter>(device, "GoodReadTimeout");
            // GoodReadTimeout is an integer in ms from 100 to 5000 in steps of 100.
            Assert.Equal((3000, 100, 5000, 100, "ms"), (timeout.Value, timeout.Min, timeout.Max, timeout.Increment, timeout.Unit));
            Assert.Equal("", Scanner.Parameter<IStringParameter>(device, "Prefix").Value);
            var terminator = Scanner.Parameter<IWCharParameter>(device, "Terminator");
            // Value keeps both characters as #hh codes; HumanReadableValue separates them with a
            // space and shows printable ones in braces, as #41 becoming {A} below.
            Assert.Equal(("#0D#0A", "#0D #0A"), (terminator.Value, terminator.HumanReadableValue));

            // Each register from the file is read back through its own parameter type; register 02
            // at 7 becomes a 700 ms timeout.
            device.LoadParameters(Scanner.File("G0101,0;02,7;04,3,ABC;05,#41#0A;06,2;}{"));
            Assert.False(Scanner.Parameter<IBooleanParameter>(device, "Beep").Value);
            Assert.Equal(700, timeout.Value);
            Assert.Equal("ABC", Scanner.Parameter<IStringParameter>(device, "Prefix").Value);
            Assert.Equal(("#41#0A", "{A} #0A"), (terminator.Value, terminator.HumanReadableValue));
            Assert.Equal("Suffix", Scanner.Parameter<IEnumParameter>(device, "CodeId").Value);

            device.Dispose();
            scanner.Unplug();
        }
    }
}
