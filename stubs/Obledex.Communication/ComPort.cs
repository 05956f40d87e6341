// Stand-in for the maker's Obledex.Communication library, which cannot be had here (see README).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Obledex.Communication
{
    /// <summary>
    /// One COM port of the machine: present while a simulated scanner is plugged into it on RS-232.
    /// </summary>
    public sealed class ComPort : IDisposable
    {
        private static readonly Dictionary<int, ComPort> Opened = new Dictionary<int, ComPort>();

        internal ComPort(int number)
        {
            Number = number;
            Name = $"COM{number}";
        }

        public string Name { get; }

        public IReadOnlyList<int> SupportedBaudrate { get; } =
            new[] { 110, 300, 600, 1200, 2400, 4800, 9600, 14400, 19200, 38400, 57600, 115200, 128000, 256000 };

        public IReadOnlyList<Parity> SupportedParity { get; } =
            new[] { Parity.None, Parity.Odd, Parity.Even, Parity.Mark, Parity.Space };

        public int DataBits { get; set; } = 8;

        public Parity Parity { get; set; } = Parity.None;

        public StopBits StopBits { get; set; } = StopBits.One;

        internal int Number { get; }

        // The SerialPort that receives what the scanner sends on its own
        internal SerialPort Owner { get; set; }

        public bool TryOpen()
        {
            lock (Dfs131Simulator.Sync)
            {
                if (!Dfs131Simulator.ComPortNumbers().Contains(Number) || Opened.ContainsKey(Number))
                {
                    return false;
                }

                Opened.Add(Number, this);
                return true;
            }
        }

        public void Dispose()
        {
            lock (Dfs131Simulator.Sync)
            {
                if (Opened.TryGetValue(Number, out var port) && port == this)
                {
                    Opened.Remove(Number);
                }
            }
        }

        internal static ComPort FindOpen(int number)
        {
            return Opened.TryGetValue(number, out var port) ? port : null;
        }
    }
}
