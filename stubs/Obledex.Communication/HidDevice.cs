// Stand-in for the maker's Obledex.Communication library, which cannot be had here (see README).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Obledex.Communication
{
    /// <summary>
    /// One USB HID device of the machine: a simulated scanner on USB HID.
    /// </summary>
    public sealed class HidDevice : IDisposable
    {
        private static readonly HashSet<string> Opened = new HashSet<string>();

        private bool isOpen;

        internal HidDevice(string devicePath)
        {
            DevicePath = devicePath;
        }

        public short ProductId { get; } = 273;

        public short VenderId { get; } = 273;

        public short Usage { get; } = 4;

        public string DevicePath { get; }

        public bool TryOpen()
        {
            lock (Dfs131Simulator.Sync)
            {
                if (!Dfs131Simulator.DevicePaths().Contains(DevicePath) || !Opened.Add(DevicePath))
                {
                    return false;
                }

                return isOpen = true;
            }
        }

        public void Dispose()
        {
            lock (Dfs131Simulator.Sync)
            {
                if (isOpen)
                {
                    Opened.Remove(DevicePath);
                    isOpen = false;
                }
            }
        }
    }
}
