// Stand-in: a simulated DFS131 (SM3) scanner. No scanner, COM port or HID device can be had here, so
// ComPort, SerialPort, HidDevice and Hid talk to these simulated scanners (see README).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Obledex.Communication
{
    /// <summary>
    /// A simulated DFS131 scanner plugged into a COM port (RS-232) or into USB (HID).
    /// It answers the scanner's frames from its own register table.
    /// </summary>
    public sealed class Dfs131Simulator
    {
        internal static readonly object Sync = new object();

        // Group, register, ranges, factory value
        private static readonly string[,] Table =
        {
            { "G00", "01", "1:4:5", "1" },
            { "G00", "02", "1:2:3:4:5:6:7:8:9:10:11/0:1:2:3:4:5/1:2/1:2", "6,0,2,1" },
            { "G01", "01", "0:1", "1" },
            { "G01", "02", "1~50", "30" },
            { "G01", "03", "0:1", "0" },
            { "G01", "04", "0,#20~20,#7E", "0," },
            { "G01", "05", "#00~#7F", "#0D#0A" },
            { "G01", "06", "0:1:2", "0" },
        };

        // Line settings of register G00-02, as the scanner's manual lists them
        private static readonly int[] BaudTable = { 0, 300, 600, 1200, 2400, 4800, 9600, 19200, 38400, 57600, 76800, 115200 };
        private static readonly Parity[] ParityTable = { Parity.None, Parity.Even, Parity.Odd, Parity.Space, Parity.Mark, Parity.None };
        private static readonly int[] DataBitsTable = { 0, 7, 8 };
        private static readonly StopBits[] StopBitsTable = { StopBits.None, StopBits.One, StopBits.OnePointFive };

        private static readonly List<Dfs131Simulator> Plugged = new List<Dfs131Simulator>();
        private static int hidCount;

        private readonly int comPort;
        private Dictionary<string, string> values = new Dictionary<string, string>();
        private Dictionary<string, string> stored;

        // Device path while the scanner is on USB HID, else null
        private string devicePath;

        static Dfs131Simulator()
        {
            new Dfs131Simulator(1);
        }

        /// <summary>
        /// Plugs in a scanner with factory settings on RS-232 at COM<paramref name="comPort"/>, or on USB HID.
        /// </summary>
        public Dfs131Simulator(int comPort, bool usb = false)
        {
            this.comPort = comPort;
            for (int i = 0; i < Table.GetLength(0); i++)
            {
                values[Table[i, 0] + Table[i, 1]] = Table[i, 3];
            }

            if (usb)
            {
                values["G0001"] = "5";
            }

            stored = new Dictionary<string, string>(values);
            lock (Sync)
            {
                TakeInterface();
                Plugged.Add(this);
            }
        }

        /// <summary>
        /// Reads a code: sends it to the serial port open on the scanner's COM port.
        /// </summary>
        public void Scan(string code)
        {
            SerialPort port = null;
            lock (Sync)
            {
                if (Plugged.Contains(this) && devicePath == null)
                {
                    port = ComPort.FindOpen(comPort)?.Owner;
                }
            }

            port?.Receive(code + "\r\n");
        }

        /// <summary>
        /// Restarts from the stored values.
        /// </summary>
        public void PowerCycle()
        {
            lock (Sync)
            {
                values = new Dictionary<string, string>(stored);
                TakeInterface();
            }
        }

        public void Unplug()
        {
            lock (Sync)
            {
                Plugged.Remove(this);
            }
        }

        internal static IReadOnlyList<int> ComPortNumbers()
        {
            return Plugged.Where(scanner => scanner.devicePath == null).Select(scanner => scanner.comPort).Distinct().ToList();
        }

        internal static IReadOnlyList<string> DevicePaths()
        {
            return Plugged.Where(scanner => scanner.devicePath != null).Select(scanner => scanner.devicePath).ToList();
        }

        internal static string Send(SerialPort port, string command)
        {
            lock (Sync)
            {
                var scanner = Plugged.FirstOrDefault(item => item.devicePath == null && item.comPort == port.Port.Number);
                if (scanner == null || !scanner.Hears(port))
                {
                    throw new TimeoutException($"no answer on {port.Name}");
                }

                return scanner.Reply(command);
            }
        }

        internal static string Send(HidDevice device, string command)
        {
            lock (Sync)
            {
                var scanner = Plugged.FirstOrDefault(item => item.devicePath == device.DevicePath);
                if (scanner == null)
                {
                    throw new IOException($"{device.DevicePath} is gone");
                }

                return scanner.Reply(command);
            }
        }

        // Whether the port's line settings are the scanner's
        private bool Hears(SerialPort port)
        {
            var line = values["G0002"].Split(',').Select(int.Parse).ToArray();
            return port.Baudrate == BaudTable[line[0]] && port.Port.Parity == ParityTable[line[1]] &&
                port.Port.DataBits == DataBitsTable[line[2]] && port.Port.StopBits == StopBitsTable[line[3]];
        }

        // Answers first; a new interface or new line settings apply afterwards
        private string Reply(string command)
        {
            var answer = Answer(command);
            TakeInterface();
            return answer;
        }

        // Moves to USB HID (a new device path) or back to the COM port when G00-01 asks for it
        private void TakeInterface()
        {
            if (values["G0001"] != "5")
            {
                devicePath = null;
            }
            else if (devicePath == null)
            {
                devicePath = $@"\\?\hid#vid_0111&pid_0111#{++hidCount}";
            }
        }

        private string Answer(string command)
        {
            switch (command)
            {
                case "{M VERR}":
                    return "{M VERRSM3-h-2.00.F1}";
                case "{M CMDW}":
                    stored = new Dictionary<string, string>(values);
                    return command;
                case "{M ALL?}":
                case "{M ALL*}":
                case "{M ALLR}":
                    return command + AllRegisters(command[6]) + "{M END}";
            }

            // {M<code><group><n><op><data>}, n without leading zeros
            int end = 5;
            while (end < command.Length && char.IsDigit(command[end]))
            {
                end++;
            }

            if (!command.StartsWith("{M") || !command.EndsWith("}") || end == 5 || end == command.Length - 1)
            {
                return "{M ERR}";
            }

            var key = command.Substring(2, 3) + int.Parse(command.Substring(5, end - 5)).ToString("D2");
            var data = command.Substring(end + 1, command.Length - end - 2);
            if (!values.ContainsKey(key))
            {
                return "{M ERR}";
            }

            if (command[end] == 'R' && data == "")
            {
                return command.TrimEnd('}') + values[key] + "}";
            }

            if (command[end] == 'W' && data.Split(',').Length == FieldCount(key))
            {
                values[key] = data;
                return command;
            }

            return "{M ERR}";
        }

        // One frame a group: ranges (?), factory values (*) or current values (R)
        private string AllRegisters(char op)
        {
            var answer = new StringBuilder();
            string group = null;
            for (int i = 0; i < Table.GetLength(0); i++)
            {
                if (Table[i, 0] != group)
                {
                    answer.Append(group == null ? "" : "}").Append($"{{M{Table[i, 0][0]} {Table[i, 0].Substring(1)}{op}");
                    group = Table[i, 0];
                }

                var body = op == '?' ? Table[i, 2] : op == '*' ? Table[i, 3] : values[group + Table[i, 1]];
                answer.Append($"{Table[i, 1]},{body};");
            }

            return answer.Append('}').ToString();
        }

        // Comma fields of a register's values: a string range (length,text) takes two
        private static int FieldCount(string key)
        {
            for (int i = 0; i < Table.GetLength(0); i++)
            {
                if (Table[i, 0] + Table[i, 1] == key)
                {
                    return Table[i, 2].Split('/').Sum(range => range.Contains('~') && range.Contains(',') ? 2 : 1);
                }
            }

            return 0;
        }
    }
}
