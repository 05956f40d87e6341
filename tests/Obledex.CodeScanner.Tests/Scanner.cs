/*
 * Gives each test its own simulated DFS131 scanner on a fresh COM port, connects to it after
 * probing the port with DFS131.Search, looks parameters up by name, and writes parameter files in
 * the layout the device loads.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading;
using Obledex.CodeScanner.Model;
using Obledex.Communication;
using Xunit;

namespace Obledex.CodeScanner.Tests
{
    /// <summary>
    /// Simulated scanners on COM ports of their own, connected as ViewModel.MainWindow connects them.
    /// </summary>
    internal static class Scanner
    {
        /// <summary>
        /// Incremented before use, so the first port handed out is COM11; Interlocked keeps numbers
        /// unique across threads.
        /// </summary>
        private static int nextComPort = 10;

        public static int NewComPort() => Interlocked.Increment(ref nextComPort);

        public static DFS131 Connect(int comPort, IParameterSetting setting = null)
        {
            var port = new SerialPort(comPort);
            port.Open();
            // The test fails here if no scanner answers on the port.
            Assert.True(DFS131.Search(port));
            return new DFS131(port, setting ?? new ParameterSetting());
        }

        public static DFS131 Plug(out Dfs131Simulator scanner, IParameterSetting setting = null)
        {
            int comPort = NewComPort();
            scanner = new Dfs131Simulator(comPort);
            return Connect(comPort, setting);
        }

        public static T Parameter<T>(Device device, string name)
        {
            // Single fails on a missing or duplicated name, and Cast throws if the node is not a
            // T.
            return device.Parameters.OfType<Node>().Where(node => node.Name == name).Cast<T>().Single();
        }

        public static int Timeout(Device device) => Parameter<IIntegerParameter>(device, "GoodReadTimeout").Value;

        /// <summary>
        /// A parameter file as DFS131.SaveParameters writes it; groups like "G0102,20;}{".
        /// </summary>
        public static string File(string groups, string model = "DFS131-232", int version = 1, int extraLength = 0)
        {
            var path = Path.GetTempFileName();
            // Layout, all in one gzip stream: model-name length, name, version, body length and
            // body, integers as BitConverter bytes; extraLength declares more body than is
            // written.
            using (var gzip = new GZipStream(System.IO.File.Create(path), CompressionMode.Compress))
            {
                var name = Encoding.ASCII.GetBytes(model);
                var body = Encoding.ASCII.GetBytes(groups);
                gzip.Write(BitConverter.GetBytes(name.Length));
                gzip.Write(name);
                gzip.Write(BitConverter.GetBytes(version));
                gzip.Write(BitConverter.GetBytes(body.Length + extraLength));
                gzip.Write(body);
            }

            return path;
        }
    }
}
