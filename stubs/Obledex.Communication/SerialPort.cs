// Stand-in for the maker's Obledex.Communication library, which cannot be had here (see README).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Obledex.Communication
{
    /// <summary>
    /// RS-232 connection to a simulated scanner.
    /// </summary>
    public sealed class SerialPort : IPort
    {
        public SerialPort(int portNumber) : this(new ComPort(portNumber))
        {
        }

        public SerialPort(ComPort port)
        {
            Port = port;
            port.Owner = this;
        }

        public event EventHandler<InputReceivedArgs> MessageReceived;

        public ComPort Port { get; }

        public string Name => Port.Name;

        public int Baudrate { get; set; } = 9600;

        /// <summary>
        /// The COM ports present now, not opened.
        /// </summary>
        public static IReadOnlyList<ComPort> Enumerate()
        {
            lock (Dfs131Simulator.Sync)
            {
                return Dfs131Simulator.ComPortNumbers().Select(number => new ComPort(number)).ToList();
            }
        }

        public void Open()
        {
            if (!Port.TryOpen())
            {
                throw new IOException($"{Name} is absent or busy");
            }
        }

        /// <summary>
        /// Sends a frame; TimeoutException when no scanner answers at this port's line settings.
        /// </summary>
        public string Send(string command)
        {
            return Dfs131Simulator.Send(this, command);
        }

        public void Dispose()
        {
            Port.Dispose();
        }

        internal void Receive(string text)
        {
            MessageReceived?.Invoke(this, new InputReceivedArgs(text));
        }
    }
}
