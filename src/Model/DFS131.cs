/*
 * Drives one scanner model over either a serial port or a USB HID link. It finds attached units,
 * keeps the device's register groups in memory, and moves them between the device, a gzip
 * parameter file and the parameter tree shown to the user. The constructor reads the firmware
 * reply and loads the current, default and initial register text while an embedded XML description
 * is parsed on a parallel task. It then binds each Parameter node to the groups, which are keyed
 * by a symbol character plus a two-digit group number. Updates to register G00/01 (interface) or
 * G00/02 (serial settings) start background work that reopens or retunes the link, then polls the
 * firmware until it answers. If the device stays silent, the reconnect and flash-save loops end in
 * ConnectionLostHandler, which drops the port and every register group.
 */
using Obledex.Communication;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.IO.Compression;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;

namespace Obledex.CodeScanner.Model
{
    /// <summary>
    /// One instance per connected unit; Enumerate is the usual way to get instances, since it
    /// probes each port before calling the constructor.
    /// </summary>
    internal sealed class DFS131 : Device, ITransportLayerSetting
    {
        /// <summary>
        /// Fills the shared lookup tables and IDs once per process. ControlIdentifier maps a status
        /// key to a language name and then to text, so a lookup with a Language value other than
        /// the three listed throws KeyNotFoundException.
        /// </summary>
        static DFS131()
        {
            // 序列埠通訊參數對照表
            dfs131BaudTable = new[] { 0, 300, 600, 1200, 2400, 4800, 9600, 19200, 38400, 57600, 76800, 115200 };
            // The serial tables are indexed by the digits the device reports in register G00/02.
            // For example, fields "6,0,2,1" map to 9600 baud, Parity.None, 8 data bits and
            // StopBits.One.
            dfs131ParityTable = new[] { Parity.None, Parity.Even, Parity.Odd, Parity.Space, Parity.Mark, Parity.None };
            dfs131DataBitsTable = new[] { 0, 7, 8 };
            dfs131StopBitsTable = new[] { StopBits.None, StopBits.One, StopBits.OnePointFive };

            // 裝置識別
            VID = 273;
            // VID, PID and USAGE are the values a HID entry must match in Search, GetDevicePaths
            // and EnumerateHid.
            PID = 273;
            USAGE = 4;

            // 參數檔版本與等待間隔
            CurrentFileVersion = 1;
            // Poll period, in milliseconds, for the sleep loops in WriteToFlash and the two
            // reconnect handlers.
            WaitInterval = 200;
            // Polls per second: 1000 / 200 = 5.
            WaitFrequency = 1000 / WaitInterval;

            // 定義與應用程式溝通的內容
            ControlIdentifier = new Dictionary<string, IReadOnlyDictionary<string, string>>
            {
                // 下載參數
                {
                    "preDownloadParameters", new Dictionary<string, string>
                    {
                        ["SimplifiedChinese"] = "载入参数类别 ",
                        ["TraditionalChinese"] = "載入參數類別 ",
                        ["English"] = "Downloading parameter categories"
                    }
                },

                // 上傳參數
                {
                    "preUploadParameters", new Dictionary<string, string>
                    {
                        ["SimplifiedChinese"] = "写入参数类别 ",
                        ["TraditionalChinese"] = "寫入參數類別 ",
                        ["English"] = "Uploading parameter categories"
                    }
                },

                // 通訊參數改變
                {
                    "preSerialPortParamChanged", new Dictionary<string, string>
                    {
                        ["SimplifiedChinese"] = "重新连接装置...",
                        ["TraditionalChinese"] = "重新連接裝置...",
                        ["English"] = "Reconnecting to the device..."
                    }
                },

                // 參數保存至 Flash 中
                {
                    "preWriteToFlash", new Dictionary<string, string>
                    {
                        ["SimplifiedChinese"] = "保存参数中...",
                        ["TraditionalChinese"] = "保存參數中...",
                        ["English"] = "Storing the parameters..."
                    }
                },

                // 還原至出場參數
                {
                    "preResetToInitial", new Dictionary<string, string>
                    {
                        ["SimplifiedChinese"] = "恢复参数类别 ",
                        ["TraditionalChinese"] = "重設參數類別 ",
                        ["English"] = "Resetting parameter categories"
                    }
                },

                // 還原至預設參數
                {
                    "preResetToDefault", new Dictionary<string, string>
                    {
                        ["SimplifiedChinese"] = "恢复参数类别 ",
                        ["TraditionalChinese"] = "重設參數類別 ",
                        ["English"] = "Resetting parameter categories"
                    }
                },
            };
        }

        // 表示裝置型號
        public override string Name { get; } = "DFS131";

        // 不可變屬性，儲存參數
        private List<INode> parameters = new List<INode>();

        // 不可變屬性，儲存參數類型
        private List<ICategory> categories = new List<ICategory>();

        // 映射：半形符號&羣組編號
        // E.g.: { "M00", <G00-Group> } 處理模式 
        private Dictionary<string, RegisterGroup> registerGroups = new Dictionary<string, RegisterGroup>();

        // 構造函數：生成class物件時，讀入參數資訊(XML、Register)
        public DFS131(IPort port, IParameterSetting parameterSetting)
        {
            // 根據不同介面操作
            Port = port;

            // 初始化韌體版本
            versionString = Port.Send("{M VERR}");
            // The reply starts with the 7 characters "{M VERR", so Substring(7) keeps the rest and
            // TrimEnd drops the closing brace. The full reply is kept in versionString so
            // OnMessageReceived can filter out later version probes.
            Version = versionString.Substring(7).TrimEnd('}');

            // 處理序列埠
            if (Port is SerialPort)
            {
                (Port as SerialPort).MessageReceived += OnMessageReceived;
            }

            // 初始化語系
            this.parameterSetting = parameterSetting;
            // Localized text is computed by the getters, so a language change only needs to raise
            // change notifications for the three display properties.
            parameterSetting.LanguageSwitched += (s, e) =>
            {
                RaisePropertyChangedEvent("DisplayName");
                RaisePropertyChangedEvent("ToolTip");
                RaisePropertyChangedEvent("Description");
            };

            // These wrappers are views over the lists, not copies, so they already show what
            // LoadXml adds afterwards.
            readOnlyParameters = parameters.AsReadOnly();
            readOnlyCategories = categories.AsReadOnly();

            // 執行緒，異步讀入XML參數描述
            Task loadXmlTask = new Task(LoadXml);
            // LoadXml fills parameters and categories while LoadRegisters runs on this thread over
            // the port. The two touch different collections, so they can overlap.
            loadXmlTask.Start();

            // 讀入連線裝置registers參數
            LoadRegisters();
            // Both parts must finish before AttachRegister below, which needs the XML nodes and
            // the registerGroups dictionary. A failure inside LoadXml surfaces here wrapped in an
            // AggregateException.
            loadXmlTask.Wait();

            // 共用參數註冊
            foreach (var node in parameters)
            {
                // Only Parameter nodes are bound to registers; category nodes stay in the
                // parameters list unbound.
                if (node is Parameter)
                {
                    (node as Parameter).AttachRegister(registerGroups);
                }
            }

            // 通訊介面與序列埠通訊參數
            var communicationInterfaceRegister = registerGroups["G00"].Registers["01"];
            // Assumes group G00 with registers 01 and 02 exist in the device reply; otherwise the
            // indexer throws and construction fails.
            var serialParameterRegister = registerGroups["G00"].Registers["02"];

            // A snapshot is taken before the interface value changes.
            // CommunicationInterfaceSwitched then finds the reappearing device as the one port
            // name or HID path that was not present here.
            communicationInterfaceRegister.ValueUpdating += (sender, e) =>
            {
                recordPortNames = GetSerialPortNames();
                recordDevicePaths = GetDevicePaths();
            };
            // Listeners can prepare for the link to drop before the new serial settings take
            // effect.
            serialParameterRegister.ValueUpdating += (sender, e) => SerialParameterSwitching?.Invoke(this, EventArgs.Empty);
            // After the new values are set, these handlers reconfigure or replace Port.
            communicationInterfaceRegister.ValueUpdated += CommunicationInterfaceSwitched;
            serialParameterRegister.ValueUpdated += SerialPortParamChanged;

            // 傳輸設備 (1, 4-RS232, 5-USB)
            Name += communicationInterfaceRegister.GetValue(0) != "5" ? "-232" : "-USB";

            // 初始化序列埠通訊參數 
            baudrate = dfs131BaudTable[int.Parse(serialParameterRegister.GetValue(0))];
            // With the line above and the two below, this turns the G00/02 fields into real
            // settings kept in fields. They serve as the starting values for a later switch to a
            // serial link. Interface value "5" gives the "-USB" suffix on Name, and any other
            // value gives "-232".
            parity = dfs131ParityTable[int.Parse(serialParameterRegister.GetValue(1))];
            dataBits = dfs131DataBitsTable[int.Parse(serialParameterRegister.GetValue(2))];
            stopBits = dfs131StopBitsTable[int.Parse(serialParameterRegister.GetValue(3))];
        }

        // 傳回USB、RS-232裝置的集合
        public static IReadOnlyList<DFS131> Enumerate(IParameterSetting parameterSetting)
        {
            // 初始化
            var hidDevicesTask = Task.Run(() => EnumerateHid(parameterSetting));
            // HID discovery runs on a pool thread while serial discovery runs here. Serial devices
            // therefore come first in the result and HID devices are appended after.
            var serialDevices = EnumerateSerialPort(parameterSetting);
            hidDevicesTask.Wait();
            // 準備連線

            serialDevices.AddRange(hidDevicesTask.Result);
            // The returned list is a read-only view over the combined list.
            return serialDevices.AsReadOnly();
        }

        //確定穩定連線
        internal static bool Search(Hid hid)
        {
            // 產品編號吻合
            if (hid.Device.ProductId != PID)
            {
                // A mismatch on any of the three IDs rejects the device before anything is sent to
                // it.
                return false;
            }

            // 製造商
            if (hid.Device.VenderId != VID)
            { 
                return false;
            }

            // 用途
            if (hid.Device.Usage != USAGE)
            {
                return false;
            }

            // A send failure counts as "not this device" instead of an error, so a probe never
            // throws past this method.
            try
            { 
                // 若韌體版本正確，則穩定連線
                if (hid.Send("{M VERR}") == "{M VERRSM3-h-2.00.F1}")
                {
                    return true;
                }
            }
            catch (Exception)
            {
            }

            // Reached on a send failure or on any firmware reply other than the one exact expected
            // string.
            return false;
        }

        // 確定穩定連線
        internal static bool Search(SerialPort port)
        {
            // 如果取得不到正常資訊(傳輸設備ID、韌體版本、...)
            string response = null;

            // The G00/02 query reply carries the device's own serial settings. The port must
            // already be set to parameters the device understands for the reply to arrive.
            try
            {
                response = port.Send("{MG002R}");
                if (!response.StartsWith("{MG002R"))
                {
                    // A reply with a different prefix means something other than this model
                    // answered.
                    return false;
                }

                // Drops the 7-character "{MG002R" prefix, so "{MG002R6,0,2,1}" becomes "6,0,2,1}".
                response = response.Substring(7);
            }
            catch (Exception)
            {
                return false;
            }

            // Cuts the closing brace and splits on commas. "6,0,2,1}" gives four fields, and any
            // other count rejects the port.
            string[] serialParameters = response.Substring(0, response.Length - 1).Split(',');
            // The int.Parse and table lookups below run outside the try block, so a non-numeric or
            // out-of-range field throws to the caller instead of returning false.
            if (serialParameters.Length != 4)
            {
                return false;
            }

            // 初始 通訊參數
            port.Baudrate = dfs131BaudTable[int.Parse(serialParameters[0])];
            // The port switches to the settings the device reports, which may differ from the ones
            // used to probe it.
            port.Port.Parity = dfs131ParityTable[int.Parse(serialParameters[1])];
            port.Port.DataBits = dfs131DataBitsTable[int.Parse(serialParameters[2])];
            port.Port.StopBits = dfs131StopBitsTable[int.Parse(serialParameters[3])];

            return true;
        }

        /// <summary>
        /// No value is assigned anywhere in this class.
        /// </summary>
        public override string DisplayName { get; }

        /// <summary>
        /// No value is assigned anywhere in this class.
        /// </summary>
        public override string ToolTip { get; }

        // Introduce device model, interface and version
        public override string Description => $"Model: {Name}\r\nInterface: {Interface}\r\nVersion: {Version}";

        // 韌體版本
        public override string Version { get; }

        // 通訊介面名稱
        public override string Interface => Port?.Name;

        // 取得 序列埠 or USB 的Port
        public IPort Port { get; private set; }

        // 讀入指定參數檔，並轉換至register上
        public override void LoadParameters(string filename)
        {
            // Kept outside the using so the finally block can close the file even when the
            // GZipStream constructor throws.
            Stream inputStream = null;

            try
            {
                // Opening an existing file throws FileNotFoundException when it is absent, and
                // nothing in the register groups has changed at that point.
                inputStream = File.Open(filename, FileMode.Open);
                // The file layout is: 4-byte length plus ASCII model name, 4-byte file version,
                // then 4-byte length plus ASCII register text. SaveParameters writes it in the
                // same order.
                using (var gzipStream = new GZipStream(inputStream, CompressionMode.Decompress))
                {
                    string modelName;

                    // 設備名稱
                    {
                        byte[] buffer = new byte[4];
                        // Lengths use BitConverter, so they are in the machine's byte order,
                        // matching how SaveParameters wrote them.
                        gzipStream.Read(buffer, 0, 4);
                        // ReadBytes throws for a negative length or a truncated stream, so a
                        // damaged header fails here instead of producing a short name.
                        buffer = ReadBytes(gzipStream, BitConverter.ToInt32(buffer, 0));
                        modelName = new string(Encoding.ASCII.GetChars(buffer));

                        // 裝置名稱需吻合 DFS131-232 || DFS131-USB
                        if (modelName != "DFS131-232" && modelName != "DFS131-USB")
                        {
                            // Either interface variant is accepted, so a file saved from a serial
                            // unit can be loaded onto a USB unit and the other way round.
                            throw new NotSupportedException("file model name error");
                        }
                    }

                    // 參數檔版本 == 軟體目前版本
                    {
                        byte[] buffer = new byte[4];
                        gzipStream.Read(buffer, 0, 4);
                        // Files of any other version are rejected below, before any register is
                        // touched.
                        int version = BitConverter.ToInt32(buffer, 0);

                        // 目前參數檔版本等於1
                        if (version == CurrentFileVersion)
                        {
                            // Reuses the 4-byte buffer for the length of the register text block.
                            gzipStream.Read(buffer, 0, 4);
                            buffer = ReadBytes(gzipStream, BitConverter.ToInt32(buffer, 0));
                            string allParameter = new string(Encoding.ASCII.GetChars(buffer));

                            // 每個群組
                            var registerGroupsString = allParameter.Split(new[] { "}{" }, StringSplitOptions.RemoveEmptyEntries);
                            // The text is a run of "KEY…}{" entries, and the split on "}{" with
                            // empty entries removed recovers each one. For example, "G00a}{M01b}{"
                            // yields "G00a" and "M01b". The first 3 characters are the
                            // registerGroups key and the rest is that group's value text.
                            foreach (var registerGroupString in registerGroupsString)
                            {
                                // 從檔案讀入的內容
                                var key = registerGroupString.Substring(0, 3);
                                // A key not found in registerGroups throws KeyNotFoundException.
                                // Groups applied before that point keep their new values.
                                var value = registerGroupString.Substring(3);

                                // 判斷是否為 不同傳輸介面 串接 及 讀取必須資訊

                                // 本次初始 與 上次初始 為不同傳輸介面 串接，傳輸類型以初始的載入為主
                                if (key == "G00" && modelName != Name)
                                {
                                    // When the file came from the other interface variant, the G00
                                    // entry that starts with "01," is rewritten to this unit's
                                    // current interface value, up to the next semicolon. For
                                    // example, "01,4;02,…" becomes "01,5;02,…" on a USB unit.
                                    // Loading therefore never switches the link.
                                    value = Regex.Replace(value, "(?<=^|;)01,[^;]*;", $"01,{registerGroups["G00"].Registers["01"].GetValue(0)};");
                                }

                                // 將字串指派至Register Value
                                registerGroups[key].SetValues(value);
                            }
                        }
                        else
                        {
                            throw new FileLoadException("file version error");
                        }
                    }

                    // 根據寫通模式 (WriteThough)，判斷是否對硬體進行寫。
                    if (WriteThrough)
                    {
                        // The loaded values are pushed to the hardware only in write-through mode;
                        // otherwise they stay as in-memory changes until UploadParameters or
                        // AbortChanges.
                        UploadParameters();
                    }
                }
            }
            finally
            {
                if (inputStream != null)
                {
                    // Closes the file if the GZipStream was never created; once it was, the using
                    // block has already closed the file and a second Dispose has no effect.
                    inputStream.Dispose();
                }
            }
        }

        // 依長度讀出區塊內容，內容不足時擲出例外
        private static byte[] ReadBytes(Stream stream, int count)
        {
            // Guards against a corrupt length prefix before any memory is allocated.
            if (count < 0)
            {
                throw new InvalidDataException("invalid block length");
            }

            // Reads in 4096-byte chunks until exactly count bytes are collected, because one Read
            // on a GZipStream may return fewer bytes than asked.
            using (var memory = new MemoryStream())
            {
                byte[] chunk = new byte[4096];
                // A count of 0 skips the loop and returns an empty array.
                while (memory.Length < count)
                {
                    // Never asks for more than remains, so bytes of the next block are not
                    // consumed. For example, with count 5000 and 4096 already read, it asks for
                    // 904.
                    int read = stream.Read(chunk, 0, (int)Math.Min(chunk.Length, count - memory.Length));
                    // A zero read means the stream ended before the block was complete.
                    if (read <= 0)
                    {
                        throw new EndOfStreamException();
                    }

                    memory.Write(chunk, 0, read);
                }

                // Returns exactly count bytes.
                return memory.ToArray();
            }
        }

        // 輸出register參數至電腦
        public override void SaveParameters(string filename)
        {
            // 所有群組的參數
            string allParameter = null;
            // Builds "KEY" + group text + "}{" for each group, the form that LoadParameters splits
            // on "}{". Group order follows the dictionary's enumeration order.
            foreach (var registerGroup in registerGroups)
            {
                // The doubled braces in the interpolated string produce a literal "}{" after each
                // group.
                allParameter += $"{registerGroup.Key}{registerGroup.Value.ToString()}}}{{";
            }

            // Null means the stream is owned by GZipStream and must not be closed here a second
            // time.
            Stream outputStream = null;
            try
            {
                // 寫出至電腦檔案
                outputStream = File.Open(filename, FileMode.Create);

                // GZipStream closes the file stream when it is disposed, since leaveOpen is not
                // set.
                using (var gzipStream = new GZipStream(outputStream, CompressionMode.Compress))
                {
                    // From here the GZipStream owns the file, so the finally block skips its own
                    // Dispose.
                    outputStream = null;

                    {
                        // 寫出至電腦檔案內容
                        // 寫入內容有：裝置名稱 + 檔案版本 + 參數內容
                        // 裝置名稱
                        gzipStream.Write(BitConverter.GetBytes(Name.Length), 0, 4);
                        // Name.Length is used as the byte count, which holds because ASCII
                        // encoding gives one byte per character.
                        gzipStream.Write(Encoding.ASCII.GetBytes(Name.ToCharArray()), 0, Name.Length);

                        // 檔案版本
                        gzipStream.Write(BitConverter.GetBytes(CurrentFileVersion), 0, 4);

                        // 參數內容
                        gzipStream.Write(BitConverter.GetBytes(allParameter.Length), 0, 4);
                        // The length prefix is the character count, equal to the byte count under
                        // ASCII encoding.
                        gzipStream.Write(Encoding.ASCII.GetBytes(allParameter.ToCharArray()), 0, allParameter.Length);
                    }
                    // Closing flushes the last compressed block before the using statement
                    // disposes the stream.
                    gzipStream.Close();
                }
            }
            finally
            {
                if (outputStream != null)
                {
                    outputStream.Dispose();
                }
            }
        }

        // 下載：register參數至軟體
        public override void DownloadParameters()
        {
            // Marks the device busy, so OnMessageReceived holds back scanned codes while registers
            // are read.
            BeginProcess();

            // 狀態列 載入參數類別
            var preDownloadIdentifier = ControlIdentifier["preDownloadParameters"][parameterSetting.Language];
            // Throws KeyNotFoundException if the current language has no text in
            // ControlIdentifier.
            try
            {
                // Register按照Group pull進來
                int n = 0;
                foreach (var registerGroup in registerGroups.Values)
                {
                    // Shows a running count, for example "(3/12)" for the third of twelve groups.
                    ProcessStatus.ProcessingItem = $"{preDownloadIdentifier} ({++n}/{registerGroups.Count})";
                    // Example: the third of twelve groups gives 100 * 3 / 12 = 25 percent.
                    ProcessStatus.ProcessedPercentage = 100.0 * n / registerGroups.Count;
                    // Refreshes every register in the group from the device.
                    registerGroup.PullAll();
                }
            }
            finally
            {
                // Runs even if a pull fails, so the busy state is always cleared.
                EndProcess();
            }
        }

        // 上傳：參數至硬體
        public override void UploadParameters()
        {
            // Marks the device busy for the whole push.
            BeginProcess();

            // 狀態列 寫入參數類別 
            var preUploadIdentifier = ControlIdentifier["preUploadParameters"][parameterSetting.Language];

            // 檢查更新佔比
            var hidInfoChanged = registerGroups["G00"].Registers["01"].IsDirty ||
                (registerGroups["G00"].Registers["01"].GetValue(0) != "5" &&
                    registerGroups["G00"].Registers["02"].IsDirty);
            // The ratio is 0.5 when the interface will change, or when a serial unit's settings
            // will change, and 1 otherwise. With 0.5, this loop fills only half the bar.
            // CommunicationInterfaceSwitched and SerialPortParamChanged, running while busy, scale
            // their own progress by the same half, starting from the percentage reached here.
            var taskRatio = 1.0 / (1.0 + (hidInfoChanged ? 1 : 0));

            try
            {
                int n = 0;
                // Register按照Group pull出去
                foreach (var registerGroup in registerGroups.Values)
                {
                    // 刷新狀態列
                    ProcessStatus.ProcessingItem = $"{preUploadIdentifier} ({++n}/{registerGroups.Count})";
                    // Example: with a ratio of 0.5 and 4 groups, each group adds 12.5, so the loop
                    // ends at 50 percent.
                    ProcessStatus.ProcessedPercentage = 100 * taskRatio * n / registerGroups.Count;
                    // Writes the group's registers to the hardware.
                    registerGroup.PushAll();
                }
            }
            finally
            {
                // Clears the busy state even when a push throws.
                EndProcess();
            }
        }

        // 軟體Register參數 還原至 硬體Register參數
        public override void AbortChanges()
        {
            // Puts every group's in-memory values back to what was last read from or written to
            // the device.
            foreach (var registerGroup in registerGroups.Values)
            {
                registerGroup.AbortChanges();
            }
        }

        // 還原至預設參數
        public override void ResetToDefault()
        {
            // Marks the device busy while each group returns to its default values.
            BeginProcess();

            var preResetToDefaultTag = ControlIdentifier["preResetToDefault"][parameterSetting.Language];
            // Halves the progress share when the reset will change the interface or a serial
            // unit's settings, for the same reason as in UploadParameters.
            var hidInfoChanged = !registerGroups["G00"].Registers["01"].IsDefault ||
                (registerGroups["G00"].Registers["01"].GetValue(0) != "5" &&
                    !registerGroups["G00"].Registers["02"].IsDefault);
            // Gives 0.5 when a reconnect is expected, otherwise 1.
            var taskRatio = 1.0 / (1.0 + (hidInfoChanged ? 1 : 0));

            try
            {
                // 利用計數器，如此計數器可幫助刷新狀態列
                int n = 0;
                foreach (var registerGroup in registerGroups.Values)
                {
                    ProcessStatus.ProcessingItem = $"{preResetToDefaultTag} ({++n}/{registerGroups.Count})";
                    ProcessStatus.ProcessedPercentage = 100 * taskRatio * n / registerGroups.Count;

                    // Applies the device-reported default string set by LoadRegisters.
                    registerGroup.ResetToDefault();
                }
            }
            finally
            {
                EndProcess();
            }
        }

        // 還原至出場參數
        public override void ResetToInitial()
        {
            // Marks the device busy while each group returns to its initial values.
            BeginProcess();

            var preResetToInitialTag = ControlIdentifier["preResetToInitial"][parameterSetting.Language];
            // The same halving rule as ResetToDefault, but compared against the initial values.
            var hidInfoChanged = !registerGroups["G00"].Registers["01"].IsInitial ||
                (registerGroups["G00"].Registers["01"].GetValue(0) != "5" &&
                    !registerGroups["G00"].Registers["02"].IsInitial);
            var taskRatio = 1.0 / (1.0 + (hidInfoChanged ? 1 : 0));

            try
            {
                int n = 0;
                foreach (var registerGroup in registerGroups.Values)
                {
                    ProcessStatus.ProcessingItem = $"{preResetToInitialTag} ({++n}/{registerGroups.Count})";
                    ProcessStatus.ProcessedPercentage = 100 * taskRatio * n / registerGroups.Count;

                    // Applies the initial string captured from the device in LoadRegisters.
                    registerGroup.ResetToInitial();
                }
            }
            finally
            {
                EndProcess();
            }
        }

        // 保存參數至 Flash
        public override void WriteToFlash()
        {
            // Runs on a pool thread, so the call returns at once. Callers follow progress through
            // ProcessStatus and ConnectionLost.
            Task.Run(() =>
            {
                // 開始執行緒
                BeginProcess();

                // 修改狀態列文字
                ProcessStatus.ProcessingItem = ControlIdentifier["preWriteToFlash"][parameterSetting.Language];
                try
                {
                    // Unsubscribes while the device stores its settings, so replies and output
                    // sent in that window are not forwarded as scanned codes.
                    if (Port is SerialPort)
                    {
                        (Port as SerialPort).MessageReceived -= OnMessageReceived;
                    }

                    // Sends the store-to-flash command; the device is then polled until it answers
                    // again.
                    Port.Send("{M CMDW}");

                    // 描述時間
                    double processedPercentage = ProcessStatus.ProcessedPercentage;
                    // Total window is 10 s: the first 7 s only animate progress, and the next 3 s
                    // probe the device every 200 ms.
                    Stopwatch watch = Stopwatch.StartNew();
                    while (watch.ElapsedMilliseconds < 10000)
                    {
                        Thread.Sleep(WaitInterval);
                        // Below 7 s the bar moves in proportion to the elapsed time.
                        if (watch.ElapsedMilliseconds < 7000)
                        {
                            // The arithmetic uses long integers and truncates. Starting at 0, 3500
                            // ms gives 100 * 3500 / 7000 = 50.
                            ProcessStatus.ProcessedPercentage = processedPercentage + 100 * watch.ElapsedMilliseconds / 7000;
                        }
                        else
                        {
                            try
                            {
                                // A reply without an exception means the device is back; a failure
                                // falls into the empty catch and the loop tries again.
                                Port.Send("{M VERR}");
                                ProcessStatus.ProcessedPercentage = 100.0;
                                if (Port is SerialPort)
                                {
                                    (Port as SerialPort).MessageReceived += OnMessageReceived;
                                }
                                // The finally block still runs EndProcess on this early return.
                                return;
                            }
                            catch (Exception)
                            {
                                // nop
                            }
                        }
                    }
                    // The device did not answer within 10 s, so the link is treated as lost.
                    ConnectionLostHandler();
                }
                finally
                {
                    // 結束執行緒
                    EndProcess();
                }
            });
        }

        /// <summary>
        /// Holds only the root category; nested categories appear as nodes inside Parameters.
        /// </summary>
        public override IReadOnlyList<ICategory> ParameterCategories => readOnlyCategories;

        /// <summary>
        /// Every node gathered from the XML tree, categories included, in depth-first order.
        /// </summary>
        public override IReadOnlyList<INode> Parameters => readOnlyParameters;

        /// <summary>
        /// Raised by ConnectionLostHandler after the port has been released.
        /// </summary>
        public override event EventHandler<ConnectionLostArgs> ConnectionLost;
        /// <summary>
        /// Raised from the G00/02 ValueUpdating hook, before the new serial settings apply.
        /// </summary>
        public override event EventHandler SerialParameterSwitching;
        /// <summary>
        /// Raised after a serial unit answers with its new settings.
        /// </summary>
        public override event EventHandler SerialParameterSwitched;
        /// <summary>
        /// Raised before the background search for the reconnected device starts.
        /// </summary>
        public override event EventHandler InterfaceSwitching;
        /// <summary>
        /// Carries the old and new port names after a successful interface switch.
        /// </summary>
        public override event EventHandler<InterfaceSwitchedArgs> InterfaceSwitched;
        /// <summary>
        /// Raised only for serial input that passes the filter in OnMessageReceived.
        /// </summary>
        public override event EventHandler<InputReceivedArgs> CodeReceived;

        // 釋放SerialPort、USB
        protected override void Dispose(bool disposing)
        {
            // The guard makes repeated Dispose calls harmless.
            if (!disposedValue)
            {
                if (disposing)
                {
                    // Port can already be null after a lost connection, hence the null-conditional
                    // call.
                    Port?.Dispose();
                }

                disposedValue = true;
            }
        }

        // 讀入裝置的register參數
        private void LoadRegisters()
        {
            // 初始
            registerGroups.Clear();
            // Replies are split on both brace characters with empty pieces removed, so each piece
            // is one brace-delimited segment.
            var characters = new[] { '}', '{' };

            // 讀取 Register參數基本內容
            var allRegistersQuery = Port.Send("{M ALL?}");
            // Default values, sent with the same split and layout as the current-values query.
            var allRegistersDefault = Port.Send("{M ALL*}");
            // Initial values, sent with the same split and layout as the current-values query.
            var allRegistersInitial = Port.Send("{M ALLR}");
            // Pieces of the three replies are paired by position, which is why their counts must
            // match.
            var queryStrings = allRegistersQuery.Split(characters, StringSplitOptions.RemoveEmptyEntries);
            var defaultStrings = allRegistersDefault.Split(characters, StringSplitOptions.RemoveEmptyEntries);
            var initialStrings = allRegistersInitial.Split(characters, StringSplitOptions.RemoveEmptyEntries);

            // Differing counts mean the replies cannot be aligned, so construction fails instead
            // of mixing groups.
            if (queryStrings.Length != defaultStrings.Length || queryStrings.Length != initialStrings.Length)
            {
                throw new InvalidOperationException("unmatched device registers");
            }

            // 每個Group
            for (int i = 1; i < queryStrings.Length - 1; ++i)
            {
                // 半形符號
                var code = queryStrings[i][1];

                // 兩碼羣組編號
                var groupId = queryStrings[i].Substring(3, 2);

                // 建物件
                var registerGroup = new RegisterGroup(code, groupId, this, queryStrings[i].Substring(6));
                // Within each piece, the loop skips the first and last pieces and reads the symbol
                // at index 1, the group number at 3–4, and the register text from index 6. The
                // default and initial pieces at the same position supply their text from index 6
                // as well.
                registerGroup.SetDefaultString(defaultStrings[i].Substring(6));
                registerGroup.SetInitialString(initialStrings[i].Substring(6));

                // 加入Dictionary：半形符號 + 羣組編號
                registerGroups.Add($"{code}{groupId}", registerGroup);
            }
        }

        // 讀入xml參數
        private void LoadXml()
        {
            // 內嵌資源所在的組件
            var assembly = Assembly.GetExecutingAssembly();
            // Name of the embedded resource holding the parameter tree.
            string xmlFile = "Obledex.CodeScanner.obledex_dfs131.xml";

            // The document is parsed on the task started by the constructor.
            XmlDocument doc = new XmlDocument();
            // GetManifestResourceStream returns null when the name is not found, in which case
            // Load throws.
            using (Stream xmlStream = assembly.GetManifestResourceStream(xmlFile))
            {
                // 讀XML
                doc.Load(xmlStream);

                // 讀Group節點
                var groups = doc.SelectNodes("RegisterDescription/Group");

                // XML檔只有1個Group
                if (groups.Count != 1 || groups[0].Name != "Group" ||
                    groups[0].Attributes["Comment"].Value != "Root")
                {
                    // Exactly one Group under RegisterDescription, with Comment="Root", is
                    // required; anything else stops construction.
                    throw new InvalidOperationException("invalid XML, root group not found");
                }

                // The root category has no parent and builds its children from this XML node.
                var rootCategory = new Category(null, groups[0], parameterSetting);

                // 參數類別集合 加上 根類別
                categories.Add(rootCategory);
                // Flattens the whole tree into parameters; only the root goes into categories.
                GatherCategory(rootCategory);
            }
        }

        //  將所有參數集中在parameters集合裡面
        private void GatherCategory(ICategory category)
        {
            // Reads nodes at the Guru visibility level, so the flat list holds the nodes returned
            // at that level.
            foreach (var item in category.GetNodes(Visibility.Guru))
            {
                // Adds the category node itself before its children, giving a pre-order list.
                parameters.Add(item);
                if (item is ICategory)
                {
                    // Recurses into each nested category so that deeper parameters are also
                    // gathered.
                    GatherCategory(item as ICategory);
                }
            }
        }

        // 切換：USB平台 or RS232平台
        private void CommunicationInterfaceSwitched(object sender, RegisterValueUpdatedArgs e)
        {
            // The interface register carries exactly one value; a different count means the
            // handler is attached to the wrong register.
            if (e.Values.Count != 1)
            {
                throw new InvalidOperationException("internal error: invalid callback argument");
            }

            // 此實體物件名稱 and 型別
            string originName = Port.Name;
            // The type of the current port decides whether a reconnect is needed at all.
            Type originType = Port.GetType();
            // 重設連接埠的委派，成功時回傳true
            Func<bool> resetPort = null;

            // Values 1 and 4 select a serial link and 5 selects HID. Any other value throws.
            switch (e.Values.First())
            {
                // A reconnect is prepared only when the current link is not already serial.
                case "1": // SM3-H/SM3-R -> COMx (RS232, fixed)
                case "4": // SM3-D -> COMx (RS232, dynamic)
                    // 如果 現在裝置的 預設->通訊介面 與 擷取到的結果 不相同
                    if (originType != typeof(SerialPort))
                    {
                        // <1> 定義匿名函式
                        resetPort = () =>
                        {
                            // 新出現的序列埠
                            var ports = GetSerialPortNames().Except(recordPortNames);

                            // 只有1個通訊介面
                            if (ports.Count() != 1)
                            {
                                // 回傳開啟失敗
                                return false;
                            }

                            // 利用通訊介面名稱 = 從第3個字元開始 連結產生SerialPort Class物件
                            var serialPort = new SerialPort(int.Parse(ports.First().Substring(3)));
                            // The number comes from the characters after the first three of the
                            // port name; "COM7" gives 7. The stored serial fields are applied
                            // after the port opens.
                            serialPort.Open();

                            // 開啟序列傳輸的設定
                            serialPort.Baudrate = baudrate;
                            serialPort.Port.Parity = parity;
                            serialPort.Port.DataBits = dataBits;
                            serialPort.Port.StopBits = stopBits;

                            // 區分返回值出處
                            serialPort.MessageReceived += OnMessageReceived;
                            
                            // 釋放
                            Port?.Dispose();

                            // 以新的序列埠取代
                            Port = serialPort;

                            // 開啟成功
                            return true;
                        };
                    }
                    break;
                // A reconnect is prepared only when the current link is not already HID.
                case "5": // SM3-H/SM3-R -> HIDx
                    // 如果 現在裝置的 預設->通訊介面 與 擷取到的結果 不相同
                    if (originType != typeof(Hid))
                    {
                        // <2> 定義匿名函式
                        resetPort = () =>
                        {
                            // 新出現的HID路徑
                            var paths = GetDevicePaths().Except(recordDevicePaths);

                            // 只有1個通訊介面
                            if (paths.Count() != 1)
                            {
                                // 回傳開啟失敗
                                return false;
                            }

                            // 開啟介面 and 產生HID class
                            var hid = new Hid(paths.First());
                            // The old Port is disposed only after the new link has opened.
                            hid.Open();

                            // 釋放
                            Port?.Dispose();

                            // 以新的HID取代
                            Port = hid;

                            // 開啟成功
                            return true;
                        };
                    }
                    break;
                default:
                    throw new InvalidOperationException("internal error: invalid callback argument");
            }

            // Null means the link type already matches the value, so nothing is reopened and no
            // events are raised.
            if (resetPort == null)
            {
                return;
            }

            // Raised on the calling thread, before the search starts.
            InterfaceSwitching?.Invoke(this, EventArgs.Empty);

            // Captured once so the task knows whether it owns BeginProcess and EndProcess, and
            // whether the caller must wait for it.
            var wasBusy = IsBusy;

            // 系統負載比
            var taskRatio = 1.0 / (1.0 + (wasBusy ? 1 : 0));

            // The closing Wait blocks indefinitely when an operation such as UploadParameters is
            // already running, so that operation waits for the reconnect. Otherwise a timeout of 0
            // lets the call return at once.
            Task.Run(() =>
            {
                if (!wasBusy)
                {
                    BeginProcess();
                }

                // 狀態列
                ProcessStatus.ProcessingItem =
                    ControlIdentifier["preSerialPortParamChanged"][parameterSetting.Language];

                // Progress continues from the current value, for example 50 after a halved upload.
                double processedPercentage = ProcessStatus.ProcessedPercentage;
                Stopwatch watch = Stopwatch.StartNew();
                // Gives up after 10 s in total.
                while (watch.ElapsedMilliseconds < 10000)
                {
                    Thread.Sleep(WaitInterval);
                    // The first 6 s only animate the bar. With a ratio of 0.5 starting from 50,
                    // 3000 ms gives 50 + 0.5 * 100 * 3000 / 6000 = 75.
                    if (watch.ElapsedMilliseconds < 6000)
                    {
                        // 狀態列
                        ProcessStatus.ProcessedPercentage = processedPercentage +
                            taskRatio * 100.0 * watch.ElapsedMilliseconds / 6000;
                    }
                    else
                    {
                        // try: 用 試驗切換 方式
                        try
                        {
                            // 尚未找到新介面則繼續等待
                            if (!resetPort())
                            {
                                // Zero new ports, or more than one, keeps the loop polling until
                                // time runs out.
                                continue;
                            }

                            // 硬體服務 重開
                            Port.Send("{M VERR}");

                            // Interface is derived from Port.Name, which has just changed.
                            RaisePropertyChangedEvent("Interface");

                            ProcessStatus.ProcessedPercentage = 100.0;
                            if (!wasBusy)
                            {
                                EndProcess();
                            }

                            // The names captured before the switch let listeners report where the
                            // device moved.
                            InterfaceSwitched?.Invoke(this, new InterfaceSwitchedArgs(originName, Port.Name));
                        }
                        catch (Exception)
                        {
                            // 失敗則重試
                            continue;
                        }

                        // 切換 成功
                        return;
                    }
                }

                // 切換 失敗
                ConnectionLostHandler();
            }).Wait(wasBusy ? -1 : 0);  // 忙碌中則等待工作完成
        }

        // Func：切換RS232波特率 到 確認版本是否為同
        private void SerialPortParamChanged(object sender, RegisterValueUpdatedArgs e)
        {
            // The serial register must carry four values, in the order baud, parity, data bits,
            // stop bits.
            if (e.Values.Count != 4)
            {
                throw new InvalidOperationException("internal error: wrong register attached");
            }

            // 通訊介面不是RS232則略過
            if (!(Port is SerialPort serialPort))
            {
                // A HID link has no serial settings, so the new values are not applied and no
                // probe runs.
                return;
            }

            // 寫入傳輸設備 波特率、同位檢查、資料位元、停止位元
            baudrate = dfs131BaudTable[int.Parse(e.Values[0])];
            // Stored in the fields as well, so a later switch to a serial link reopens with these
            // settings.
            parity = dfs131ParityTable[int.Parse(e.Values[1])];
            dataBits = dfs131DataBitsTable[int.Parse(e.Values[2])];
            stopBits = dfs131StopBitsTable[int.Parse(e.Values[3])];

            // 更新SerialPort
            serialPort.Baudrate = baudrate;
            // Applied at once, since the device answers only at its new settings.
            serialPort.Port.Parity = parity;
            serialPort.Port.DataBits = dataBits;
            serialPort.Port.StopBits = stopBits;

            // Same ownership and wait rule as in CommunicationInterfaceSwitched.
            var wasBusy = IsBusy;
            var taskRatio = 1.0 / (1.0 + (wasBusy ? 1 : 0));

            // After 6 s of animation, the loop probes every 200 ms until the 10 s limit.
            Task.Run(() =>
            {
                if (!wasBusy)
                {
                    BeginProcess();
                }
                ProcessStatus.ProcessingItem =
                    ControlIdentifier["preSerialPortParamChanged"][parameterSetting.Language];

                double processedPercentage = ProcessStatus.ProcessedPercentage;
                Stopwatch watch = Stopwatch.StartNew();
                while (watch.ElapsedMilliseconds < 10000)
                {
                    Thread.Sleep(WaitInterval);
                    if (watch.ElapsedMilliseconds < 6000)
                    {
                        ProcessStatus.ProcessedPercentage = processedPercentage +
                            taskRatio * 100.0 * watch.ElapsedMilliseconds / 6000;
                    }
                    else
                    {
                        try
                        {
                            // A reply at the new settings confirms the change; an exception leads
                            // to another try.
                            Port.Send("{M VERR}");
                            ProcessStatus.ProcessedPercentage = 100.0;
                            if (!wasBusy)
                            {
                                EndProcess();
                            }
                            SerialParameterSwitched?.Invoke(this, EventArgs.Empty);
                        }
                        catch (Exception)
                        {
                            continue;
                        }

                        return;
                    }
                }

                // Silence at the new settings for the whole window counts as a lost connection.
                ConnectionLostHandler();
            }).Wait(wasBusy ? -1 : 0);
        }

        // 取得所有序列埠名稱
        private IEnumerable<string> GetSerialPortNames()
        {
            // 取得所有通訊介面名稱
            var serials = Obledex.Communication.SerialPort.Enumerate();
            // Only names are kept; each enumerated port object is disposed right after.
            var ports = new List<string>(serials.Count);
            foreach (var item in serials)
            {
                ports.Add(item.Name);
                // Releases the enumerated object as soon as its name is read.
                item.Dispose();
            }

            // Compared with recordPortNames to spot a newly appeared port.
            return ports;
        }

        // 搜尋合法的HID路徑
        private IEnumerable<string> GetDevicePaths()
        {
            // 搜尋符合傳輸層型態、製碼商、VID、PID的路徑
            var hids = Obledex.Communication.Hid.Enumerate();
            // Filters on the three IDs used by Search.
            var devices = hids.Where(d => d.ProductId == PID && d.VenderId== VID && d.Usage == USAGE);
            var devicePaths = new List<string>(devices.Count());
            foreach (var item in devices)
            {
                devicePaths.Add(item.DevicePath);
            }

            // 釋放搜尋到的所有HID
            foreach (var item in hids)
            {
                // Disposes every enumerated HID, matching or not, after the paths are copied.
                item.Dispose();
            }

            return devicePaths;
        }

        // 傳回 USB 裝置的集合
        private static List<DFS131> EnumerateHid(IParameterSetting parameterSetting)
        {
            // Holds only the devices that pass the firmware check and construct without error.
            var hidDevices = new List<DFS131>();

            //取得傳輸層可用的所有USB
            var hids = Obledex.Communication.Hid.Enumerate()
                .Where(d => d.ProductId == PID && d.VenderId == VID &&
                            d.Usage == USAGE);

            // Tries each matching HID on its own, so one failure does not stop the others.
            foreach (var item in hids)
            {
                Hid hid = null;
                try
                {
                    // Opens a fresh handle from the path; the enumerated object is disposed
                    // separately below.
                    hid = new Hid(item.DevicePath);

                    // 開啟新的連線埠
                    hid.Open();

                    // 如果韌體版本 != SM3-H-2.00.F1 ，會進入catch失敗模式；否則添加集合
                    if (hid.Send("{M VERR}") != "{M VERRSM3-h-2.00.F1}")
                    {
                        // Routes a firmware mismatch into the same cleanup path as a send failure.
                        throw new Exception();
                    }
                    // The constructor queries registers over this handle. If it throws, the catch
                    // disposes the handle.
                    hidDevices.Add(new DFS131(hid, parameterSetting));
                }
                catch (Exception)
                {
                    // 不合法則釋放hid物件
                    hid?.Dispose();
                }

                // Runs whether or not the probe succeeded.
                item.Dispose();
            }

            return hidDevices;
        }

        // 傳回 RS-232 裝置的集合
        private static List<DFS131> EnumerateSerialPort(IParameterSetting parameterSetting)
        {
            // Tasks add to this list in the order they succeed, so the order is not fixed.
            var devices = new List<DFS131>();
            // 傳輸層可用的所有RS-232
            var serials = Obledex.Communication.SerialPort.Enumerate();

            // 同步加入集合用的鎖
            object lockObject = new object();

            // 每個序列埠各以一個工作測試
            var tasks = new List<Task>(serials.Count);
            // Ports are probed in parallel because each probe may wait through many timeouts.
            foreach (var item in serials)
            {
                // The lambda captures the loop variable item; a C# foreach variable is fresh on
                // each pass, so each task gets its own port.
                tasks.Add(Task.Run(() =>
                {
                    SerialPort serialPort = null;
                    try
                    {
                        // Name = COMx.Port.Name，拆解Port，[傳輸類型, 通訊介面號碼]
                        serialPort = new SerialPort(int.Parse(item.Name.Substring(3)));
                        serialPort.Open();

                        // 裝置與序列埠共同支援的波特率，由高至低
                        var baudrates = dfs131BaudTable.Intersect(serialPort.Port.SupportedBaudrate).Reverse();

                        // 裝置與序列埠共同支援的同位，只取前兩種
                        var parities = dfs131ParityTable.Intersect(serialPort.Port.SupportedParity);
                        // Intersect keeps the table order and drops the repeated None, so the
                        // first two are None and Even when the port supports both.
                        if (parities.Count() > 2)
                        {
                            // Removes everything after the first two entries, leaving at most two
                            // parities to try.
                            parities = parities.Except(parities.Skip(2));
                        }

                        // COMx Port的期望資料為 <8>，固需要改成<8>和<1>
                        serialPort.Port.DataBits = 8;
                        // Data bits and stop bits stay at 8 and One while probing; only baud and
                        // parity vary.
                        serialPort.Port.StopBits = StopBits.One;

                        // 一旦測試成功，物件立即添加至集合
                        foreach (var baudrate in baudrates)
                        {
                            foreach (var parity in parities)
                            {
                                try
                                {
                                    // 測試期望傳輸內容
                                    serialPort.Baudrate = baudrate;
                                    serialPort.Port.Parity = parity;
                                    // The first baud/parity pair that gives a well-formed reply
                                    // wins. Ports that support 9600, 19200 and 115200 are tried at
                                    // 115200 first.
                                    var response = serialPort.Send("{MG002R}");
                                    if (!response.StartsWith("{MG002R"))
                                    {
                                        continue;
                                    }

                                    response = response.Substring(7);
                                    // Same parsing as Search(SerialPort): "{MG002R6,0,2,1}"
                                    // becomes four fields.
                                    string[] serialParameters = response.Substring(0, response.Length - 1).Split(',');
                                    if (serialParameters.Length != 4)
                                    {
                                        continue;
                                    }

                                    // 再次指派傳輸層的結果
                                    serialPort.Baudrate = dfs131BaudTable[int.Parse(serialParameters[0])];
                                    // The port switches to the device's reported settings before
                                    // the constructor talks over it.
                                    serialPort.Port.Parity = dfs131ParityTable[int.Parse(serialParameters[1])];
                                    serialPort.Port.DataBits = dfs131DataBitsTable[int.Parse(serialParameters[2])];
                                    serialPort.Port.StopBits = dfs131StopBitsTable[int.Parse(serialParameters[3])];

                                    // List<T> is not thread-safe, and several probe tasks may
                                    // finish at once.
                                    lock (lockObject)
                                    {
                                        devices.Add(new DFS131(serialPort, parameterSetting));
                                    }

                                    // The new DFS131 now owns serialPort, so it must not be
                                    // disposed here.
                                    return;
                                }
                                catch (TimeoutException)
                                {

                                }
                            }
                        }

                        // No pair worked, so the port is released.
                        serialPort.Dispose();
                    }
                    catch (Exception)
                    {
                        // Any error other than a timeout, including one from the constructor, ends
                        // the probe of this port.
                        serialPort?.Dispose();
                    }
                    finally
                    {
                        // The enumerated object is released in every case.
                        item.Dispose();
                    }
                }));
            }

            // 等待所有工作
            foreach (var task in tasks)
            {
                // Rethrows as an AggregateException if a task faulted with an error not caught
                // inside it.
                task.Wait();
                task.Dispose();
            }
            return devices;
        }

            // 結束背景執行緒、關掉該傳輸設備 and 連線失敗時
            private void ConnectionLostHandler()
        {
            // Clears a busy state left by a reconnect or flash task.
            if (IsBusy)
            {
                EndProcess();
            }

            // 釋放
            Port?.Dispose();
            // Interface becomes null afterwards, and later Send calls through Port will throw.
            Port = null;

            // Parameters stay in place, but their register groups are no longer reachable through
            // this object.
            registerGroups.Clear();

            // Raised last, after every resource is released.
            ConnectionLost?.Invoke(this, new ConnectionLostArgs());
        }

            // 非忙碌時，轉發收到的條碼
            private void OnMessageReceived(object sender, Obledex.Communication.InputReceivedArgs e)
            {
                // Drops all input while an operation runs, and any text containing the saved
                // firmware reply, such as the answers to VERR probes.
                if (!IsBusy && !e.Text.Contains(versionString))
                {
                    CodeReceived?.Invoke(this, new InputReceivedArgs(e));
                }
            }
            /// <summary>
            /// Version number written to and required from parameter files.
            /// </summary>
            private static int CurrentFileVersion { get; }
            /// <summary>
            /// Poll period in milliseconds.
            /// </summary>
            private static int WaitInterval { get; }
            /// <summary>
            /// Polls per second, derived from WaitInterval.
            /// </summary>
            private static int WaitFrequency { get; }

            // 是否已釋放
            private bool disposedValue = false;

            // 切換介面前記錄的序列埠與HID路徑
            private IEnumerable<string> recordPortNames;
            /// <summary>
            /// Snapshots taken in the interface register's ValueUpdating hook; new entries found
            /// later identify the reconnected device.
            /// </summary>
            private IEnumerable<string> recordDevicePaths;

            // 韌體版本回應
            private string versionString;

            // 語系設定
            private IParameterSetting parameterSetting;

            // 序列埠通訊參數
            private int baudrate;
            /// <summary>
            /// Current serial settings, taken from G00/02 and reused whenever a serial port is
            /// opened.
            /// </summary>
            private int dataBits;
            private Parity parity;
            private StopBits stopBits;

            // 不可變類別型態為read-only泛型集合
            private readonly ReadOnlyCollection<INode> readOnlyParameters;
            /// <summary>
            /// Created once in the constructor over the mutable lists.
            /// </summary>
            private readonly ReadOnlyCollection<ICategory> readOnlyCategories;

            // 序列埠通訊參數對照表
            private readonly static int[] dfs131BaudTable;
            /// <summary>
            /// Indexed by the device's parity digit; None appears at both 0 and 5.
            /// </summary>
            private readonly static Parity[] dfs131ParityTable;
            private readonly static int[] dfs131DataBitsTable;
            private readonly static StopBits[] dfs131StopBitsTable;

            // 裝置的VID、PID與用途
            private readonly static short VID;
            /// <summary>
            /// Compared against each HID's product, vendor and usage values.
            /// </summary>
            private readonly static short PID;
            private readonly static short USAGE;

            // 狀態列文字：識別字 -> 語系 -> 文字
            private readonly static Dictionary<string, IReadOnlyDictionary<string, string>> ControlIdentifier;
    }
}
