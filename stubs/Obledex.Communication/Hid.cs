// Stand-in for the maker's Obledex.Communication library, which cannot be had here (see README).
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Obledex.Communication
{
    /// <summary>
    /// USB HID connection to a simulated scanner.
    /// </summary>
    public sealed class Hid : IPort
    {
        public Hid(string devicePath) : this(new HidDevice(devicePath))
        {
        }

        public Hid(HidDevice device)
        {
            Device = device;
            Name = "HID" + device.DevicePath.Substring(device.DevicePath.LastIndexOf('#') + 1);
        }

        public HidDevice Device { get; }

        public string Name { get; }

        /// <summary>
        /// The HID devices present now, not opened.
        /// </summary>
        public static IReadOnlyList<HidDevice> Enumerate()
        {
            lock (Dfs131Simulator.Sync)
            {
                return Dfs131Simulator.DevicePaths().Select(path => new HidDevice(path)).ToList();
            }
        }

        public void Open()
        {
            if (!Device.TryOpen())
            {
                throw new IOException($"{Device.DevicePath} is absent or busy");
            }
        }

        /// <summary>
        /// Sends a frame; IOException when the scanner has left this device.
        /// </summary>
        public string Send(string command)
        {
            return Dfs131Simulator.Send(Device, command);
        }

        public void Dispose()
        {
            Device.Dispose();
        }
    }
}
