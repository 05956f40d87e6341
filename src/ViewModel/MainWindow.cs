/*
 * Acts as the view model behind the scanner configuration window. It finds connected scanners over
 * serial ports and HID and exposes them along with the current device, category and item
 * selection. It also turns menu and toolbar actions into device calls. The constructor must set
 * the language, then run ConstructMenu, ConstructTool and Enumerate in that order, because the
 * selection setters touch toolbar entries that exist only after the menus are built. Language,
 * parameter visibility and write-through are saved to application settings and read back at start.
 * Device work runs on pool tasks, while changes to bound collections and error reports are
 * marshalled to the WPF dispatcher, where errors are thrown as exceptions whose Data holds a Title
 * and a Warn entry.
 */
using System;
using System.Reflection;
using System.Windows.Input;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Threading;
using System.Threading.Tasks;
using Obledex.CodeScanner.Model;
using Visibility = Obledex.CodeScanner.Model.Visibility;
using SerialPort = Obledex.Communication.SerialPort;
using Hid = Obledex.Communication.Hid;

namespace Obledex.CodeScanner.ViewModel
{
    /// <summary>
    /// Passes itself as the owner argument to every menu item and to each device it constructs, so
    /// those objects hold a reference back to this instance.
    /// </summary>
    public class MainWindow : ObservableObject, IParameterSetting
    {
        /// <summary>
        /// Localized text keyed first by control identifier and then by language identifier. Every
        /// lookup indexes with Language, so Language must be "English", "TraditionalChinese" or
        /// "SimplifiedChinese", or a KeyNotFoundException follows. For one action, the d entry is
        /// passed as a menu command's first text argument and the t entry as its second.
        /// </summary>
        private static readonly Dictionary<string, IReadOnlyDictionary<string, string>> ControlIdentifier = new Dictionary<string, IReadOnlyDictionary<string, string>>()
        {
            { "dLoadParameter",         new Dictionary<string, string> { { "English" , "Load Parameter File"       }, { "TraditionalChinese", "開啟參數檔"            }, { "SimplifiedChinese", "打开参数档"     } } },
            { "tLoadParameter",         new Dictionary<string, string> { { "English" , "Load scanner parameters from file"  }, { "TraditionalChinese", "載入條碼機參數檔"            }, { "SimplifiedChinese", "载入条码机参数档"      } } },
            { "dSaveParameter",         new Dictionary<string, string> { { "English" , "Save Parameter File"       }, { "TraditionalChinese", "儲存參數檔"            }, { "SimplifiedChinese", "保存参数档"     } } },
            { "tSaveParameter",         new Dictionary<string, string> { { "English" , "Save scanner parameters to file"  }, { "TraditionalChinese", "儲存條碼機參數檔"            }, { "SimplifiedChinese", "保存条码机参数档"      } } },
            { "dEnumerateDevice",       new Dictionary<string, string> { { "English" , "Rescan Devices"               }, { "TraditionalChinese", "重新搜尋裝置"          }, { "SimplifiedChinese", "重新搜寻装置"    } } },
            { "tEnumerateDevice",       new Dictionary<string, string> { { "English" , "Rescan the connected devices" }, { "TraditionalChinese", "重新搜尋連接的裝置"        }, { "SimplifiedChinese", "重新搜寻连接的装置"  } } },
            { "dUploadParameter",       new Dictionary<string, string> { { "English" , "Upload Parameter"             }, { "TraditionalChinese", "更新參數"              }, { "SimplifiedChinese", "更新参数"       } } },
            { "tUploadParameter",       new Dictionary<string, string> { { "English" , "Upload scanner parameters"    }, { "TraditionalChinese", "更新條碼機參數"            }, { "SimplifiedChinese", "更新条码机参数"      } } },
            { "dDownloadParameter",     new Dictionary<string, string> { { "English" , "Download Parameter"           }, { "TraditionalChinese", "讀取參數"              }, { "SimplifiedChinese", "读取参数"       } } },
            { "tDownloadParameter",     new Dictionary<string, string> { { "English" , "Download scanner parameters"  }, { "TraditionalChinese", "讀取條碼機參數"            }, { "SimplifiedChinese", "读取条码机参数"      } } },
            { "dUploadAndSaveParameter",new Dictionary<string, string> { { "English" , "Save Parameter"           }, { "TraditionalChinese", "更新並保存參數"              }, { "SimplifiedChinese", "更新并保存参数"       } } },
            { "tUploadAndSaveParameter",new Dictionary<string, string> { { "English" , "Save current scanner parameters" }, { "TraditionalChinese", "更新並保存條碼機參數"            }, { "SimplifiedChinese", "更新并保存条码机参数"      } } },
            { "dWriteThrough",          new Dictionary<string, string> { { "English" , "Directly write into device"   }, { "TraditionalChinese", "直接寫入裝置"           }, { "SimplifiedChinese", "直接写入装置"     } } },
            { "tWriteThrough",          new Dictionary<string, string> { { "English" , "Directly write any modification into device" }, { "TraditionalChinese", "修改參數時，直接寫入裝置"}, { "SimplifiedChinese", "修改参数时，直接写入装置"  } } },
            { "dAbortChanges",          new Dictionary<string, string> { { "English" , "Abort Parameter Changes"      }, { "TraditionalChinese", "捨棄參數變更"          }, { "SimplifiedChinese", "放弃参数变更"      } } },
            { "tAbortChanges",          new Dictionary<string, string> { { "English" , "Abort all unsaved parameter changes"}, { "TraditionalChinese", "捨棄所有未儲存參數變更"        }, { "SimplifiedChinese", "放弃所有未储存参数变更"} } },
            { "dResetToInitial",        new Dictionary<string, string> { { "English" , "Reset to Initial Status"      }, { "TraditionalChinese", "回復啟動狀態"          }, { "SimplifiedChinese", "恢复启动状态"      } } },
            { "tResetToInitial",        new Dictionary<string, string> { { "English" , "Reset the scanner parameters to initial status" }, { "TraditionalChinese", "重設條碼機參數至程式啟動狀態" }, { "SimplifiedChinese", "恢复条码机参数至程式启动状态" } } },
            { "dResetToDefault",        new Dictionary<string, string> { { "English" , "Reset to Factory Settings"    }, { "TraditionalChinese", "回復原廠設定"          }, { "SimplifiedChinese", "恢复默认设定"    } } },
            { "tResetToDefault",        new Dictionary<string, string> { { "English" , "Reset the scanner parameters to factory settings" }, { "TraditionalChinese", "重設條碼機參數至原廠設定" }, { "SimplifiedChinese", "恢复条码机参数至默认设定" } } },
            { "dFile",                  new Dictionary<string, string> { { "English" , "File"                         }, { "TraditionalChinese", "檔案"                  }, { "SimplifiedChinese", "文件"           } } },
            { "dExit",                  new Dictionary<string, string> { { "English" , "Exit"                         }, { "TraditionalChinese", "結束"                  }, { "SimplifiedChinese", "退出"           } } },
            { "dOperation",             new Dictionary<string, string> { { "English" , "Operation"                    }, { "TraditionalChinese", "執行"                  }, { "SimplifiedChinese", "運行"           } } },
            { "dView",                  new Dictionary<string, string> { { "English" , "View"                         }, { "TraditionalChinese", "檢視"                  }, { "SimplifiedChinese", "视图"           } } },
            { "dSettings",              new Dictionary<string, string> { { "English" , "Settings"                     }, { "TraditionalChinese", "設定"                  }, { "SimplifiedChinese", "设置"           } } },
            { "dHelp",                  new Dictionary<string, string> { { "English" , "Help"                         }, { "TraditionalChinese", "說明"                  }, { "SimplifiedChinese", "说明"           } } },
            { "dDisplayScannedCodes",   new Dictionary<string, string> { { "English" , "Scanned Codes"                },{ "TraditionalChinese", "條碼紀錄"              }, { "SimplifiedChinese", "条码纪录"       } } },
            { "dDisplayDescription",    new Dictionary<string, string> { { "English" , "Description"                },  { "TraditionalChinese", "說明欄"              }, { "SimplifiedChinese", "说明栏"         } } },
            { "dDisplayStatusBar",      new Dictionary<string, string> { { "English" , "Status Bar"                  }, { "TraditionalChinese", "狀態列"                }, { "SimplifiedChinese", "状态列"         } } },
            { "dDisplayToolBar",        new Dictionary<string, string> { { "English" , "Tool Bar"                    }, { "TraditionalChinese", "工具列"                }, { "SimplifiedChinese", "工具列"         } } },
            { "dLanguage",              new Dictionary<string, string> { { "English" , "Language"                     }, { "TraditionalChinese", "語言"                  }, { "SimplifiedChinese", "语言"           } } },
            { "EnumerateDevice",        new Dictionary<string, string> { { "English" , "Searching devices"              }, { "TraditionalChinese", "搜尋裝置中"              }, { "SimplifiedChinese", "搜寻装置中"       } } },
            { "CreateDevice",           new Dictionary<string, string> { { "English" , "Loading devices"                }, { "TraditionalChinese", "讀取裝置資訊中"             }, { "SimplifiedChinese", "读取装置资讯中"      } } },
            { "Beginner",               new Dictionary<string, string> { { "English" , "Beginner"                       }, { "TraditionalChinese", "常用"                  }, { "SimplifiedChinese", "常用"           } } },
            { "Expert",                 new Dictionary<string, string> { { "English" , "Expert"                         }, { "TraditionalChinese", "進階"                  }, { "SimplifiedChinese", "进阶"           } } },
            { "Guru",                   new Dictionary<string, string> { { "English" , "Guru"                         }, { "TraditionalChinese", "專家"                  }, { "SimplifiedChinese", "专家"           } } },
        };

        public string MachineName { get; } = Environment.MachineName;

        /// <summary>
        /// Maps each language's display name to the identifier used in ControlIdentifier and saved
        /// in settings. ConstructMenu builds one language menu entry from each pair.
        /// </summary>
        public IReadOnlyDictionary<string, string> AvailableLanguages { get; } = new Dictionary<string, string>()
        {
            { "English", "English" },
            { "繁體中文", "TraditionalChinese" },
            { "简体中文", "SimplifiedChinese" }
        };

        /// <summary>
        /// Holds a language identifier such as "TraditionalChinese", not a display name.
        /// </summary>
        private string language;
        private Device selectingDevice;
        private ICategory selectingCategory;
        private IDescriptable selectingItem;
        /// <summary>
        /// Initial value only. The constructor overwrites it from the saved Visibility setting.
        /// </summary>
        private Visibility parameterVisibility = Visibility.Beginner;

        private ObservableCollection<Device> devices;
        /// <summary>
        /// Menu and tool entries keyed by action name. The toolItems values are the same objects as
        /// the matching menu entries.
        /// </summary>
        private Dictionary<string, IMenuItem> menuItems;
        private Dictionary<string, IToolItem> toolItems;
        /// <summary>
        /// Tool entries enabled only while a device is selected. UploadParameter is left out
        /// because its state also depends on WriteThrough.
        /// </summary>
        private List<IToolItem> deviceDependentItems;
        /// <summary>
        /// Counter behind DummyKey. It is static, so keys stay unique across instances.
        /// </summary>
        private static int dummyKeyId = 0;

        /// <summary>
        /// Codes received from any device. Entries are added only on the dispatcher thread, through
        /// CodeReceived.
        /// </summary>
        public ObservableCollection<ScannedCodeData> ScannedCodes { get; } = new ObservableCollection<ScannedCodeData>();
        /// <summary>
        /// View panel flags, all shown at start. Only the View menu checkers change them.
        /// </summary>
        private bool displayScannedCodes = true;
        private bool displayDescription = true;
        private bool displayToolBar = true;
        private bool displayStatusBar = true;

        public MainWindow(ProcessStatus processStatus)
        {
            // Set first because the visibility setter and all later text lookups index
            // ControlIdentifier by Language.
            Language = Properties.Settings.Default["Language"] as string;
            // Enum.Parse throws if the saved text is not a Visibility name.
            this.ParameterVisibility = (Visibility) Enum.Parse(typeof(Visibility), Properties.Settings.Default["Visibility"] as string);
            // ConstructTool reads menuItems, and Enumerate's selection setters use toolItems and
            // deviceDependentItems, so this order is required. BusyAction cannot be set yet, so
            // this first scan shows no busy window. Enumerate blocks until every port and HID has
            // been probed.
            ConstructMenu();
            ConstructTool();
            Enumerate(processStatus);
        }

        /// <summary>
        /// Hooks the view sets after construction. BusyAction receives a BusyWindow and
        /// ConfirmAction a dialog. The file name delegates get a proposed name by ref, and a null
        /// name afterwards makes the caller stop.
        /// </summary>
        internal BusyAction BusyAction { get; set; }
        public ConfirmAction ConfirmAction { get; set; }
        public GetFileName GetOpenFileName { get; set; }
        public GetFileName GetSaveFileName { get; set; }
        /// <summary>
        /// Raised last in the Language setter, after the value is saved and its property changes
        /// are raised.
        /// </summary>
        public event EventHandler LanguageSwitched;

        /// <summary>
        /// Setting saves the value at once and raises changes for every property whose text depends
        /// on the language, so bound localized text is re-read. It does not check whether the value
        /// changed or is a known identifier.
        /// </summary>
        public string Language
        {
            get
            {
                return language;
            }
            set
            {
                language = value;
                Properties.Settings.Default["Language"] = language;
                Properties.Settings.Default.Save();
                RaisePropertyChangedEvent("Language");
                RaisePropertyChangedEvent(nameof(SelectingItem));
                RaisePropertyChangedEvent(nameof(SelectingCategory));
                RaisePropertyChangedEvent(nameof(ParameterVisibilityString));
                RaisePropertyChangedEvent(nameof(Visibilities));
                LanguageSwitched?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// The getter uses the enum name as a ControlIdentifier key, so Expert with
        /// TraditionalChinese yields "進階". The setter compares against the three localized names.
        /// Text matching none of them leaves ParameterVisibility unchanged, but still raises the
        /// change so a bound control re-reads the current value.
        /// </summary>
        public string ParameterVisibilityString
        {
            get => ControlIdentifier[ParameterVisibility.ToString()][Language];
            set
            {
                if (value == ControlIdentifier["Beginner"][Language])
                {
                    ParameterVisibility = Visibility.Beginner;
                }
                else if (value == ControlIdentifier["Expert"][Language])
                {
                    ParameterVisibility = Visibility.Expert;
                }
                else if (value == ControlIdentifier["Guru"][Language])
                {
                    ParameterVisibility = Visibility.Guru;
                }
                RaisePropertyChangedEvent(nameof(ParameterVisibilityString));
            }
        }

        public Visibility ParameterVisibility
        {
            get => parameterVisibility;
            // Saves the enum name so the constructor can parse it back. It also raises
            // SelectingCategory so the bound category view refreshes at the new level.
            set
            {
                parameterVisibility = value;
                Properties.Settings.Default["Visibility"] = parameterVisibility.ToString();
                Properties.Settings.Default.Save();
                RaisePropertyChangedEvent(nameof(ParameterVisibility));
                RaisePropertyChangedEvent(nameof(SelectingCategory));
            }
        }

        public ICategory SelectingCategory
        {
            get => selectingCategory;
            set
            {
                selectingCategory = value;
                RaisePropertyChangedEvent(nameof(SelectingCategory));
            }
        }

        public Device SelectingDevice
        {
            get => selectingDevice;
            // Setting also resets the category to the device's first one. A null device disables
            // every device-dependent tool and UploadParameter. Because of this, toolItems must
            // already be built before any assignment.
            set
            {
                selectingDevice = value;
                RaisePropertyChangedEvent(nameof(SelectingDevice));
                this.SelectingCategory = this.SelectingDevice?.ParameterCategories[0];

                if (value != null)
                {
                    foreach (var item in deviceDependentItems)
                    {
                        item.IsEnabled = true;
                    }

                    // UploadParameter stays disabled while write-through is on, the same rule the
                    // WriteThrough menu handler applies when it is toggled.
                    toolItems["UploadParameter"].IsEnabled = !this.WriteThrough;
                }
                else
                {
                    foreach (var item in deviceDependentItems)
                    {
                        item.IsEnabled = false;
                    }

                    toolItems["UploadParameter"].IsEnabled = false;
                }
            }
        }

        /// <summary>
        /// May hold a Device, since Enumerate and OnConnectionLost assign one, or any other
        /// IDescriptable the view selects.
        /// </summary>
        public IDescriptable SelectingItem
        {
            get => selectingItem;
            set
            {
                selectingItem = value;
                RaisePropertyChangedEvent(nameof(SelectingItem));
            }
        }

        public ObservableCollection<Device> Devices
        {
            get => devices;
            // Only Enumerate replaces the whole collection. Later additions and removals go
            // through the dispatcher on the existing collection.
            private set
            {
                devices = value;
                RaisePropertyChangedEvent(nameof(Devices));
            }
        }

        /// <summary>
        /// Rebuilt in the current language on every read, in the order Beginner, Expert, Guru. The
        /// Language setter raises its change so bound lists rebuild after a switch.
        /// </summary>
        public IEnumerable<string> Visibilities { get => new List<string>() { ControlIdentifier["Beginner"][Language], ControlIdentifier["Expert"][Language], ControlIdentifier["Guru"][Language]}; }

        /// <summary>
        /// Task.Run returns the click at once and leaves the UI thread free to serve the
        /// Dispatcher.Invoke calls the scan tasks make. Each read creates a new command object.
        /// </summary>
        public ICommand EnumerateDevice => new DelegateCommand(() => Task.Run(() => Enumerate()));

        /// <summary>
        /// Replaces the device list with a fresh scan and blocks until every probe task has
        /// finished. When processStatus is null, a local one is used so the same progress code
        /// runs.
        /// </summary>
        public void Enumerate(ProcessStatus processStatus = null)
        {
            // Clearing the selection first disables the device-dependent tools before the old
            // devices are disposed.
            this.SelectingItem = null;
            this.SelectingDevice = null;
            this.SelectingCategory = null;

            if (this.Devices != null)
            {
                foreach (var eachDevice in this.Devices)
                {
                    eachDevice.Dispose();
                }
            }

            this.Devices = new ObservableCollection<Device>();

            // Both lists are materialized, so the opened handles and their counts stay fixed for
            // the rest of the method.
            var ports = this.GetPorts();
            var hids = this.GetHids();

            // Progress counts one step per HID and two steps per serial baud rate, one for each of
            // up to two parities. For example, 2 HIDs and one port with 4 baud rates give 2 + 8 =
            // 10 steps.
            int doneSteps = 0;
            int totalSteps = hids.Count();
            foreach (var port in ports)
            {
                totalSteps += port.Port.SupportedBaudrate.Count * 2;
            }
            var tasks = new List<Task>(ports.Count() + hids.Count());

            if (processStatus == null)
            {
                processStatus = new ProcessStatus();
            }
            // With no BusyAction there is no busy window to show the wait message, so it is
            // appended here. In English this gives "Searching devices, please wait . . .".
            processStatus.ProcessingItem = $"{ControlIdentifier["EnumerateDevice"][Language]}{ (BusyAction == null ? $", {BusyMessage.ToLower()}" : null) }";
            
            // Probe tasks call this after each step. It reads doneSteps once, so the check and the
            // percentage use the same value. Scaling to 95 keeps the bar short of full until the
            // 100 set after all tasks end; with 10 steps and 5 done it shows 47.5. With no ports
            // and no HIDs no task runs, so the zero total is never divided by.
            Action updateStatus = () =>
            {
                var done = doneSteps;
                if (done == totalSteps)
                {
                    processStatus.ProcessingItem = $"{ControlIdentifier["CreateDevice"][Language]}{ (BusyAction == null ? $", {BusyMessage.ToLower()}" : null) }";
                }
                processStatus.ProcessedPercentage = 95.0 * done / totalSteps;
            };

            // The busy window shares the processStatus that the tasks update, and is given
            // EndProcess after the value reaches 100.
            BusyWindow busyWindow = null;
            if (BusyAction != null)
            {
                busyWindow = new BusyWindow(BusyMessage, processStatus);
                BusyAction(busyWindow);
            }

            // One task per port. doneSteps is a captured local, so passing it by ref lets every
            // task update the one shared counter with Interlocked.
            foreach (var port in ports)
            {
                tasks.Add(Task.Run(() => 
                    {
                        var device = this.ScanOnSerialPort(port, ref doneSteps, updateStatus);
                        if (device != null)
                        {
                            // The bound ObservableCollection must change on its owning thread.
                            // Invoke waits, so the device is in Devices before the task completes,
                            // and device order follows which probe finished first.
                            Application.Current.Dispatcher.Invoke(() => Devices.Add(device));
                        }
                        else
                        {
                            // A port with no device found is disposed here. A port where a device
                            // was found stays open for that device.
                            port.Dispose();
                        }
                    }
                ));
            }

            foreach (var hid in hids)
            {
                tasks.Add(Task.Run(() =>
                    {
                        var device = this.ScanOnHid(hid, ref doneSteps, updateStatus);
                        if (device != null)
                        {
                            Application.Current.Dispatcher.Invoke(() => Devices.Add(device));
                        }
                        else
                        {
                            hid.Dispose();
                        }
                    }
                ));
            }

            // If a task lambda throws, Wait rethrows it here wrapped in an AggregateException.
            foreach (var task in tasks)
            {
                task.Wait();
            }

            processStatus.ProcessedPercentage = 100.0;
            busyWindow?.EndProcess();

            // Handlers are attached only after all probes end, so events a device raises earlier
            // reach no handler here.
            foreach (var device in this.Devices)
            {
                device.ConnectionLost += this.OnConnectionLost;
                device.CodeReceived += this.CodeReceived;
                // The foreach variable is fresh on each iteration, so each ProcessBegin handler
                // passes its own device to the BusyWindow.
                device.ProcessBegin += (object sender, ProcessWaitingArgs e) =>
                {
                    this.BusyAction?.Invoke(new BusyWindow(this.BusyMessage, e.ProcessStatus, device));
                };

                // Applies the saved write-through setting to each new device.
                device.WriteThrough = this.WriteThrough;
            }

            // FirstOrDefault yields null for an empty list, which leaves the device tools
            // disabled. Setting SelectingDevice already picks category [0], and the next line
            // picks it again with FirstOrDefault.
            this.SelectingItem = this.Devices.FirstOrDefault();
            this.SelectingDevice = this.Devices.FirstOrDefault();
            this.SelectingCategory = this.SelectingDevice?.ParameterCategories.FirstOrDefault();
        }

        public ICommand ClearScannedCodes => new DelegateCommand(() => this.ScannedCodes?.Clear());

        /// <summary>
        /// The setters are private. Only the View menu checkers, which capture this, write these
        /// panel flags.
        /// </summary>
        public bool DisplayScannedCodes
        {
            get => displayScannedCodes;
            private set
            {
                displayScannedCodes = value;
                RaisePropertyChangedEvent(nameof(DisplayScannedCodes));
            }
        }

        public bool DisplayDescription
        {
            get => displayDescription;
            private set
            {
                displayDescription = value;
                RaisePropertyChangedEvent(nameof(DisplayDescription));
            }
        }

        public bool DisplayToolBar
        {
            get => displayToolBar;
            private set
            {
                displayToolBar = value;
                RaisePropertyChangedEvent(nameof(DisplayToolBar));
            }
        }

        public bool DisplayStatusBar
        {
            get => displayStatusBar;
            private set
            {
                displayStatusBar = value;
                RaisePropertyChangedEvent(nameof(DisplayStatusBar));
            }
        }

        public IEnumerable<IToolItem> ToolItems { get; private set; }
        public IEnumerable<IMenuItem> MenuItems { get; private set; }

        /// <summary>
        /// Opens each enumerated port as a filter, disposes and drops any that fail, and wraps the
        /// rest in a new SerialPort. ToList makes the filter run once; left lazy, each Count and
        /// foreach in Enumerate would repeat TryOpen and create new wrappers.
        /// </summary>
        private IEnumerable<SerialPort> GetPorts()
        {
            return 
                Obledex.Communication.SerialPort
                    .Enumerate()
                    .Where(port =>
                    {
                        var result = port.TryOpen();
                        if (!result)
                        {
                            port.Dispose();
                        }

                        return result;
                    })
                    .Select(port => new SerialPort(port))
                    .ToList();
        }

        /// <summary>
        /// Same filter as GetPorts, applied to HID devices: failed opens are disposed and dropped,
        /// and the list is materialized once.
        /// </summary>
        private IEnumerable<Hid> GetHids()
        {
            return 
                Obledex.Communication.Hid
                    .Enumerate()
                    .Where(hid =>
                    {
                        var result = hid.TryOpen();
                        if (!result)
                        {
                            hid.Dispose();
                        }

                        return result;
                    })
                    .Select(hid => new Hid(hid))
                    .ToList();
        }

        /// <summary>
        /// Tries each baud rate in reverse list order and, for each, up to the first two supported
        /// parities, with 8 data bits and one stop bit, until Search answers. triedSteps counts the
        /// steps this port still owes to progress: each miss adds one and lowers it, and a hit adds
        /// what is left. With 3 baud rates that is 6; a hit on the third try adds 1, 1, then 4, the
        /// same total as six misses. The port keeps the matching settings for the new device.
        /// </summary>
        private Device ScanOnSerialPort(SerialPort port, ref int doneSteps, Action updateStatus)
        {
            var triedSteps = port.Port.SupportedBaudrate.Count * 2;
            port.Port.DataBits = 8;
            port.Port.StopBits = Obledex.Communication.StopBits.One;
            var availableParities = port.Port.SupportedParity.Take(2);
            foreach (var baudrate in port.Port.SupportedBaudrate.Reverse())
            {
                port.Baudrate = baudrate;
                foreach (var parity in availableParities)
                {
                    port.Port.Parity = parity;
                    if (Model.DFS131.Search(port))
                    {
                        Interlocked.Add(ref doneSteps, triedSteps);
                        updateStatus();
                        try
                        {
                            // If the constructor fails after a successful Search, null is returned
                            // and Enumerate disposes the port. The port's progress steps are
                            // already counted by then.
                            return new Model.DFS131(port, this);
                        }
                        catch (Exception)
                        {
                            return null;
                        }
                    }
                    else
                    {
                        Interlocked.Increment(ref doneSteps);
                        updateStatus();
                        triedSteps--;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Any exception from Search or the constructor is swallowed and treated as finding no
        /// device on this HID.
        /// </summary>
        private Device ScanOnHid(Hid hid, ref int doneSteps, Action updateStatus)
        {
            try
            {
                if (Model.DFS131.Search(hid))
                {
                    Interlocked.Increment(ref doneSteps);
                    updateStatus();
                    return new Model.DFS131(hid, this);
                }
            }
            catch (Exception)
            { }

            Interlocked.Increment(ref doneSteps);
            updateStatus();
            return null;
        }

        /// <summary>
        /// Runs on whatever thread the device raises the event from. BeginInvoke queues the add on
        /// the UI thread without blocking the caller, and the null-conditionals skip it when there
        /// is no application or dispatcher. A sender that is not a Device is passed on as null.
        /// </summary>
        private void CodeReceived(object sender, InputReceivedArgs e)
        {
            Application.Current?.Dispatcher?.BeginInvoke(new Action(() => this.ScannedCodes?.Add(new ScannedCodeData(sender as Device, e.Text))));
        }

        /// <summary>
        /// Builds the five top-level menus from each action's localized texts, command and icon
        /// path. DummyKey entries with null values mark group breaks. The last argument is true on
        /// Exit, EnumerateDevice, WriteThrough and the View, Settings and Help entries, and false
        /// on the device actions that SelectingDevice later enables.
        /// </summary>
        private void ConstructMenu()
        {
            var languageMenu = new Dictionary<string, IMenuItem>(this.AvailableLanguages.Count);
            var languageCheckers = new List<MenuExclusiveChecker>(this.AvailableLanguages.Count);
            // Each language gets an exclusive checker: its getter compares Language with the
            // identifier and its setter assigns it. All checkers share languageCheckers, which is
            // filled as they are built.
            foreach (var lang in this.AvailableLanguages)
            {
                // The label dictionary holds only one entry, from the identifier to its own
                // display name, such as "SimplifiedChinese" to "简体中文".
                var menuItem = new MenuExclusiveChecker(
                    new Dictionary<string, string>() { { lang.Value, lang.Key } },
                    null,
                    this,
                    () => this.Language == lang.Value,
                    (bool value) => this.Language = lang.Value,
                    languageCheckers,
                    true
                );
                languageCheckers.Add(menuItem);

                languageMenu.Add(lang.Key, menuItem);
            }

            var fileMenu = new MenuItem(ControlIdentifier["dFile"], null, new Dictionary<string, IMenuItem>()
            {
                { "LoadParameter", new MenuCommand(ControlIdentifier["dLoadParameter"], ControlIdentifier["tLoadParameter"], new DelegateCommand(LoadParameter), this, ImagePath("Resource/open.png"), null, false) },
                { "SaveParameter", new MenuCommand(ControlIdentifier["dSaveParameter"], ControlIdentifier["tSaveParameter"], new DelegateCommand(SaveParameter), this, ImagePath("Resource/save.png"), null, false) },
                { DummyKey, null },
                { "Exit", new MenuCommand(ControlIdentifier["dExit"], null, new DelegateCommand(Application.Current.Shutdown), this, null, null, true) },
            }, this, null, true);

            var operationMenu = new MenuItem(ControlIdentifier["dOperation"], null, new Dictionary<string, IMenuItem>()
            {
                { "EnumerateDevice", new MenuCommand(ControlIdentifier["dEnumerateDevice"], ControlIdentifier["tEnumerateDevice"], this.EnumerateDevice, this, ImagePath("Resource/refresh2.png"), null, true) },
                { DummyKey, null },
                { "DownloadParameter", new MenuCommand(ControlIdentifier["dDownloadParameter"], ControlIdentifier["tDownloadParameter"], new DelegateCommand(DownloadParameter), this, ImagePath("Resource/download.png"), null, false) },
                { "UploadParameter", new MenuCommand(ControlIdentifier["dUploadParameter"], ControlIdentifier["tUploadParameter"], new DelegateCommand(UploadParameter), this, ImagePath("Resource/upload.png"), null, false) },
                { "UploadAndSaveParameter", new MenuCommand(ControlIdentifier["dUploadAndSaveParameter"], ControlIdentifier["tUploadAndSaveParameter"], new DelegateCommand(UploadAndSaveParameter), this, ImagePath("Resource/write_flash.png"), null, false) },
                { DummyKey, null },
                { "AbortChanges", new MenuCommand(ControlIdentifier["dAbortChanges"], ControlIdentifier["tAbortChanges"], new DelegateCommand(AbortChanges), this, ImagePath("Resource/abort_changes.png"), null, false) },
                { "ResetToInitial", new MenuCommand(ControlIdentifier["dResetToInitial"], ControlIdentifier["tResetToInitial"], new DelegateCommand(ResetToInitial), this, ImagePath("Resource/reset_initial.png"), null, false) },
                { "ResetToDefault", new MenuCommand(ControlIdentifier["dResetToDefault"], ControlIdentifier["tResetToDefault"], new DelegateCommand(ResetToDefault), this, ImagePath("Resource/reset_factory.png"), null, false) },
                { DummyKey, null },
                { "WriteThrough", new MenuChecker(ControlIdentifier["dWriteThrough"], ControlIdentifier["tWriteThrough"], this, () => this.WriteThrough, (bool value) => {
                        // Turning write-through on disables UploadParameter. Turning it off
                        // enables UploadParameter only while a device is selected, the same rule
                        // SelectingDevice applies.
                        this.WriteThrough = value;
                        if (value)
                        {
                            this.toolItems["UploadParameter"].IsEnabled = false;
                        }
                        else
                        {
                            this.toolItems["UploadParameter"].IsEnabled = this.SelectingDevice != null;
                        }
                    }, ImagePath("Resource/write_through.png"), true) },
            }, this, null, true);

            var viewMenu = new MenuItem(ControlIdentifier["dView"], null, new Dictionary<string, IMenuItem>() 
            {
                { "DisplayScannedCodes", new MenuChecker(ControlIdentifier["dDisplayScannedCodes"], null, this, () => this.DisplayScannedCodes, (bool value) => this.DisplayScannedCodes = value, null, true) },
                { "DisplayDescription", new MenuChecker(ControlIdentifier["dDisplayDescription"], null, this, () => this.DisplayDescription, (bool value) => this.DisplayDescription = value, null, true) },
                { "DisplayStatusBar", new MenuChecker(ControlIdentifier["dDisplayStatusBar"], null, this, () => this.DisplayStatusBar, (bool value) => this.DisplayStatusBar = value, null, true) },
                { "DisplayToolBar", new MenuChecker(ControlIdentifier["dDisplayToolBar"], null, this, () => this.DisplayToolBar, (bool value) => this.DisplayToolBar = value, null, true) },
            }, this, null, true);

            var settingsMenu = new MenuItem(ControlIdentifier["dSettings"], null, new Dictionary<string, IMenuItem>()
            {
                { "Language", new MenuItem(ControlIdentifier["dLanguage"], null, languageMenu, this, null, true) }
            }, this, null, true);

            // The Help menu is created with no sub-items.
            var helpMenu = new MenuItem(ControlIdentifier["dHelp"], null, new Dictionary<string, IMenuItem>(), this, null, true);

            this.menuItems = new Dictionary<string, IMenuItem>()
            {
                { "File", fileMenu },
                { "Operation", operationMenu },
                { "View", viewMenu },
                { "Settings", settingsMenu },
                { "Help", helpMenu },
            };

            // Values is a live view of menuItems, not a copy.
            this.MenuItems = menuItems.Values;
        }

        /// <summary>
        /// Must run after ConstructMenu, because it looks up menuItems by key. Tool entries are the
        /// same objects as the menu commands, so enabling one enables the other. Group breaks come
        /// from fresh DummyKey keys with null values.
        /// </summary>
        private void ConstructTool()
        {
            this.toolItems = new Dictionary<string, IToolItem>
            {
                { "LoadParameter", menuItems["File"].SubItems["LoadParameter"] },
                { "SaveParameter", menuItems["File"].SubItems["SaveParameter"] },
                { DummyKey, null },
                { "DownloadParameter", menuItems["Operation"].SubItems["DownloadParameter"] },
                { "UploadParameter", menuItems["Operation"].SubItems["UploadParameter"] },
                { "UploadAndSaveParameter", menuItems["Operation"].SubItems["UploadAndSaveParameter"] },
                { DummyKey, null },
                { "AbortChanges", menuItems["Operation"].SubItems["AbortChanges"] },
                { "ResetToInitial", menuItems["Operation"].SubItems["ResetToInitial"] },
                { "ResetToDefault", menuItems["Operation"].SubItems["ResetToDefault"] },
                { DummyKey, null },
                { "WriteThrough", menuItems["Operation"].SubItems["WriteThrough"] },
            };

            this.ToolItems = toolItems.Values;
            this.deviceDependentItems = new List<IToolItem>()
            {
                toolItems["LoadParameter"],
                toolItems["SaveParameter"],
                toolItems["DownloadParameter"],
                toolItems["UploadAndSaveParameter"],
                toolItems["AbortChanges"],
                toolItems["ResetToDefault"],
                toolItems["ResetToInitial"],
            };
        }

        /// <summary>
        /// The value lives only in settings, and the getter casts the stored object to bool. The
        /// setter first updates every device in Devices, then saves.
        /// </summary>
        private bool WriteThrough
        {
            get =>  (bool) Properties.Settings.Default["WriteThrough"];
            set
            {
                foreach (var device in Devices)
                {
                    device.WriteThrough = value;
                }
                Properties.Settings.Default["WriteThrough"] = value;
                Properties.Settings.Default.Save();
            }
        }

        /// <summary>
        /// Proposes a name of the form device name, underscore and yyyy_MM_dd, and stops if the
        /// dialog leaves it null. It then loads on a pool task with the device's WriteThrough
        /// forced true for LoadParameters and WriteToFlash. The previous value is restored in
        /// finally while a device is still selected.
        /// </summary>
        private void LoadParameter()
        {
            if (SelectingDevice == null)
            {
                return;
            }

            // Reads the backing field directly; it holds the same device as SelectingDevice.
            string filename = $"{selectingDevice.Name}_{DateTime.Now.ToString("yyyy_MM_dd")}";
            this.GetOpenFileName(ref filename);
            if (filename == null)
            {
                return;
            }
            
            Task.Run(() => 
            {
                var backup = SelectingDevice.WriteThrough;
                SelectingDevice.WriteThrough = true;
                try
                {
                    this.SelectingDevice.LoadParameters(filename);
                    this.SelectingDevice.WriteToFlash();
                }
                catch (Exception)
                {
                    if (this.SelectingDevice != null)
                    {
                        // Throwing inside a dispatcher callback raises the error on the UI thread
                        // instead of leaving it in the task. It is reported only while a device is
                        // still selected.
                        Application.Current.Dispatcher.BeginInvoke(new Action(() => throw this.LoadException()));
                    }
                }
                finally
                {
                    if (SelectingDevice != null)
                    {
                        SelectingDevice.WriteThrough = backup;
                    }
                }
            });
        }

        /// <summary>
        /// Runs on the calling thread. Any exception from SaveParameters is reported as a localized
        /// save error through the dispatcher.
        /// </summary>
        private void SaveParameter()
        {
            if (SelectingDevice == null)
            {
                return;
            }

            string filename = $"{selectingDevice.Name}_{DateTime.Now.ToString("yyyy_MM_dd")}";
            this.GetSaveFileName(ref filename);
            if (filename == null)
            {
                return;
            }

            try
            {
                this.SelectingDevice.SaveParameters(filename);
            }
            catch (Exception)
            {
                Application.Current.Dispatcher.BeginInvoke(new Action(() => throw this.SaveException()));
            }
        }

        /// <summary>
        /// Shows a confirmation dialog in the current language through ConfirmAction. Only when it
        /// is confirmed does the download run on a pool task, and any failure is reported as a read
        /// error.
        /// </summary>
        private void DownloadParameter()
        {
            if (this.SelectingDevice == null)
            {
                return;
            }

            DownloadConfirmWindow dialog = new DownloadConfirmWindow(this.Language);
            this.ConfirmAction?.Invoke(dialog);
            if (dialog.Confirmed)
            {
                Task.Run(() =>
                {
                    try
                    {
                        this.SelectingDevice.DownloadParameters();
                    }
                    catch (Exception)
                    {
                        var currentDevice = this.SelectingDevice;
                        if (currentDevice != null)
                        {
                            Application.Current.Dispatcher.BeginInvoke(new Action(() => throw DownloadException()));
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Same confirm-then-task pattern as DownloadParameter, calling UploadParameters and
        /// reporting failures as a write error.
        /// </summary>
        private void UploadParameter()
        {
            if (this.SelectingDevice == null)
            {
                return;
            }

            UploadConfirmWindow dialog = new UploadConfirmWindow(this.Language);
            this.ConfirmAction?.Invoke(dialog);
            if (dialog.Confirmed)
            {
                Task.Run(() =>
                {
                    try
                    {
                        this.SelectingDevice.UploadParameters();
                    }
                    catch (Exception)
                    {
                        var currentDevice = this.SelectingDevice;
                        if (currentDevice != null)
                        {
                            Application.Current.Dispatcher.BeginInvoke(new Action(() => throw this.UploadException()));
                        }
                    }
                });
            }
        }

        /// <summary>
        /// No up-front device check is made. The null-conditional calls make it do nothing when no
        /// device is selected. The upload runs before the flash write, and a failure in either is
        /// reported as a write error.
        /// </summary>
        private void UploadAndSaveParameter()
        {
            WriteToFlashConfirmWindow dialog = new WriteToFlashConfirmWindow(this.Language);
            this.ConfirmAction?.Invoke(dialog);
            if (dialog.Confirmed)
            {
                Task.Run(() =>
                {
                    try
                    {
                        this.SelectingDevice?.UploadParameters();
                        this.SelectingDevice?.WriteToFlash();
                    }
                    catch (Exception)
                    {
                        var currentDevice = this.SelectingDevice;
                        if (currentDevice != null)
                        {
                            Application.Current.Dispatcher.BeginInvoke(new Action(() => throw this.UploadException()));
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Runs AbortChanges on the calling thread once the dialog is confirmed.
        /// </summary>
        private void AbortChanges()
        {
            AbortChangesConfirmWindow dialog = new AbortChangesConfirmWindow(this.Language);
            this.ConfirmAction?.Invoke(dialog);
            if (dialog.Confirmed)
            {
                this.SelectingDevice.AbortChanges();
            }
        }

        /// <summary>
        /// Uses the same write-through bracket as LoadParameter around ResetToDefault and
        /// WriteToFlash. Failures are reported with the write error text.
        /// </summary>
        private void ResetToDefault()
        {
            if (this.SelectingDevice == null)
            {
                return;
            }

            ResetToDefaultConfirmWindow dialog = new ResetToDefaultConfirmWindow(this.Language);
            this.ConfirmAction?.Invoke(dialog);
            if (dialog.Confirmed)
            {
                Task.Run(() =>
                {
                    var backup = this.SelectingDevice.WriteThrough;
                    this.SelectingDevice.WriteThrough = true;
                    try
                    {
                        this.SelectingDevice.ResetToDefault();
                        this.SelectingDevice.WriteToFlash();
                    }
                    catch (Exception)
                    {
                        var currentDevice = this.SelectingDevice;
                        if (currentDevice != null)
                        {
                            Application.Current.Dispatcher.BeginInvoke(new Action(() => throw this.UploadException()));
                        }
                    }
                    finally
                    {
                        if (this.SelectingDevice != null)
                        {
                            this.SelectingDevice.WriteThrough = backup;
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Same as ResetToDefault, but calls the device's ResetToInitial.
        /// </summary>
        private void ResetToInitial()
        {
            if (this.SelectingDevice == null)
            {
                return;
            }

            ResetToInitialConfirmWindow dialog = new ResetToInitialConfirmWindow(this.Language);
            this.ConfirmAction?.Invoke(dialog);
            if (dialog.Confirmed)
            {
                Task.Run(() =>
                {
                    var backup = this.SelectingDevice.WriteThrough;
                    this.SelectingDevice.WriteThrough = true;
                    try
                    {
                        this.SelectingDevice.ResetToInitial();
                        this.SelectingDevice.WriteToFlash();
                    }
                    catch (Exception)
                    {
                        var currentDevice = this.SelectingDevice;
                        if (currentDevice != null)
                        {
                            Application.Current.Dispatcher.BeginInvoke(new Action(() => throw this.UploadException()));
                        }
                    }
                    finally
                    {
                        if (this.SelectingDevice != null)
                        {
                            this.SelectingDevice.WriteThrough = backup;
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Marshals to the UI thread, then removes the lost device. If it was selected, selection
        /// moves to the first remaining device, or is cleared when none remain. A localized error
        /// naming the device is then thrown inside the callback. Wait blocks the raising thread
        /// until that callback has run.
        /// </summary>
        private void OnConnectionLost(object sender, EventArgs e)
        {
            var lostDevice = sender as Device;
            Application.Current?.Dispatcher?.BeginInvoke(new Action(() =>
            {
                this.Devices.Remove(lostDevice);
                if (this.SelectingDevice == lostDevice)
                {
                    if (this.Devices.Count > 0)
                    {
                        this.SelectingItem = this.Devices[0];
                        this.SelectingDevice = this.Devices[0];
                        this.SelectingCategory = this.SelectingDevice.ParameterCategories.FirstOrDefault();
                    }
                    else
                    {
                        this.SelectingItem = null;
                        this.SelectingDevice = null;
                        this.SelectingCategory = null;
                    }
                }

                Exception exception;
                // An unknown language identifier falls through to the English text here, unlike
                // the ControlIdentifier lookups.
                switch (Language)
                {
                    case "TraditionalChinese":
                        exception = new Exception($"無法與裝置 {lostDevice.Name} 通訊");
                        exception.Data.Add("Title", "連線中斷");
                        exception.Data.Add("Warn", null);
                        break;

                    case "SimplifiedChinese":
                        exception = new Exception($"无法与装置 {lostDevice.Name} 通信");
                        exception.Data.Add("Title", "连线中断");
                        exception.Data.Add("Warn", null);
                        break;

                    default:
                    case "English":
                        exception = new Exception($"Failed to communicate with {lostDevice.Name}");
                        exception.Data.Add("Title", "Connection Lost");
                        exception.Data.Add("Warn", null);
                        break;
                }
                throw exception;
            })).Wait();
        }

        /// <summary>
        /// Builds a WPF resource path into the executing assembly. For an assembly named App and
        /// "Resource/open.png", it yields "/App;component/Resource/open.png".
        /// </summary>
        private static string ImagePath(string name)
        {
            return $"/{Assembly.GetExecutingAssembly().GetName().Name};component/{name}";
        }

        /// <summary>
        /// Only builds the error and does not throw it; callers throw it inside a dispatcher
        /// callback. The message and Title follow the current language, English is used for unknown
        /// identifiers, and Warn is added with a null value.
        /// </summary>
        private Exception DownloadException()
        {
            Exception exception;
            switch (Language)
            {
                case "TraditionalChinese":
                    exception = new ArgumentException("讀取數值錯誤");
                    exception.Data.Add("Title", "讀取錯誤");
                    exception.Data.Add("Warn", null);
                    break;

                case "SimplifiedChinese":
                    exception = new ArgumentException("读取数值错误");
                    exception.Data.Add("Title", "读取错误");
                    exception.Data.Add("Warn", null);
                    break;

                default:
                case "English":
                    exception = new ArgumentException("values cannot be read");
                    exception.Data.Add("Title", "Read Device Error");
                    exception.Data.Add("Warn", null);
                    break;
            }

            return exception;
        }

        /// <summary>
        /// Shared by upload, upload-and-save and both resets. It is built the same way as
        /// DownloadException, with write error text.
        /// </summary>
        private Exception UploadException()
        {
            Exception exception;
            switch (Language)
            {
                case "TraditionalChinese":
                    exception = new ArgumentException("寫入數值錯誤");
                    exception.Data.Add("Title", "寫入錯誤");
                    exception.Data.Add("Warn", null);                    
                    break;

                case "SimplifiedChinese":
                    exception = new ArgumentException("写入数值错误");
                    exception.Data.Add("Title", "写入错误");
                    exception.Data.Add("Warn", null);
                    break;

                default:
                case "English":
                    exception = new ArgumentException("Write values error,\r\neither the device was unplugged\r\nor values are rejected by device");
                    exception.Data.Add("Title", "Write Device Error");
                    exception.Data.Add("Warn", null);
                    break;
            }

            return exception;
        }

        /// <summary>
        /// Error for a failed parameter file load. It is built like DownloadException and thrown on
        /// the UI thread by LoadParameter.
        /// </summary>
        private Exception LoadException()
        {
            Exception exception;
            switch (Language)
            {
                case "TraditionalChinese":
                    exception = new ArgumentException("讀檔錯誤，參數無法載入");
                    exception.Data.Add("Title", "讀檔錯誤");
                    exception.Data.Add("Warn", null);
                    break;

                case "SimplifiedChinese":
                    exception = new ArgumentException("读档错误，参数无法载入");
                    exception.Data.Add("Title", "读档错误");
                    exception.Data.Add("Warn", null);
                    break;

                default:
                case "English":
                    exception = new ArgumentException("The specified file could not be loaded");
                    exception.Data.Add("Title", "Load File Error");
                    exception.Data.Add("Warn", null);
                    break;
            }

            return exception;
        }

        /// <summary>
        /// Error for a failed parameter file save, thrown on the UI thread by SaveParameter.
        /// </summary>
        private Exception SaveException()
        {
            Exception exception;
            switch (Language)
            {
                case "TraditionalChinese":
                    exception = new ArgumentException("無法儲存參數檔，請確認硬碟空間/儲存路徑");
                    exception.Data.Add("Title", "存檔錯誤");
                    exception.Data.Add("Warn", null);
                    break;

                case "SimplifiedChinese":
                    exception = new ArgumentException("无法储存参数档，请确认硬碟空间/储存路径");
                    exception.Data.Add("Title", "存档错误");
                    exception.Data.Add("Warn", null);
                    break;

                default:
                case "English":
                    exception = new ArgumentException("Could not save parameter file");
                    exception.Data.Add("Title", "Save File Error");
                    exception.Data.Add("Warn", null);
                    break;
            }

            return exception;
        }

        /// <summary>
        /// Wait text for busy windows. Enumerate lowercases it when it appends it to the status
        /// text, and unknown identifiers get the English text.
        /// </summary>
        private string BusyMessage
        {
            get
            {
                switch (Language)
                {
                    case "TraditionalChinese":
                        return "請稍候 . . .";

                    case "SimplifiedChinese":
                        return "请稍候 . . .";

                    default:
                    case "English":
                        return "Please Wait . . .";
                }
            }
        }

        /// <summary>
        /// Each read increments the static counter, yielding "_1", "_2" and so on, so several null
        /// separators fit in one dictionary without a duplicate-key exception.
        /// </summary>
        private static string DummyKey => $"_{++dummyKeyId}";
    }
}
