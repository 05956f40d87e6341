/*
 * An enumeration parameter that maps register integers to option display names. The constructor
 * creates an EnumEntry for each EnumEntry child. Value parses the register text and returns the
 * name of the first available entry with that number, and its setter does the reverse lookup
 * before writing. Entries re-checks IsAvailable on every read, so hidden options are neither shown
 * nor matched.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Linq;

namespace Obledex.CodeScanner.Model
{
    /// <summary>
    /// 列舉型態參數
    /// </summary>
    internal class EnumParameter : Parameter, IEnumParameter
    {
        /// <summary>
        /// 選項列表
        /// </summary>
        private List<IEnumEntry> entries = new List<IEnumEntry>();
        /// <summary>
        /// 選項名稱列表
        /// </summary>
        private Dictionary<string, List<string>> entryNames = new Dictionary<string, List<string>>();

        /// <summary>
        /// 建構子
        /// </summary>
        /// <param name="node">XML節點</param>
        /// <param name="parameterSetting">參數設定檔</param>
        public EnumParameter(INode parent, XmlNode node, XmlNode groupNode, IParameterSetting parameterSetting)
            : base(parent, node, groupNode, parameterSetting)
        {
            // 儲存列舉選項
            foreach(XmlNode child in node.ChildNodes)
            {
                // Only children named EnumEntry become options. Any other child of the parameter
                // node is skipped.
                if(child.Name == "EnumEntry")
                {
                    // Options are created with a null parent, so they do not link back to this
                    // parameter.
                    entries.Add(new EnumEntry(null, child, groupNode, parameterSetting));
                }
            }
        }
        /// <summary>
        /// 選項集合
        /// </summary>
        public IEnumerable<IEnumEntry> Entries => entries.Where((entry) => entry.IsAvailable);
        /// <summary>
        /// 選項名稱集合
        /// </summary>
        public IEnumerable<string> EntryNames => 
            Entries.Select((entry) => entry.DisplayName);
        /// <summary>
        /// 物件值
        /// </summary>
        public new string Value 
        {
            // 回傳對應到的列舉值
            get
            {
                // 找出第一個對應到的項目(預期應為唯一項目)
                var entryValue = Int32.Parse(valueString);
                // Example: a register text of "2" returns the DisplayName of the available entry
                // whose Value is 2. If no available entry has that value, the result is null.
                // Register text that is not an integer makes Int32.Parse throw.
                return Entries.Where((entry) => entry.Value == entryValue).FirstOrDefault()?.DisplayName;
            }
            set
            {
                // A null value writes nothing and raises no error.
                if(value != null)
                {
                    // 和名稱值相同的數值
                    string valueForWrite = Entries.Where((entry) => entry.DisplayName == value)?.FirstOrDefault()?.Value.ToString();
                    try
                    {
                        register.SetValue(valueId, valueForWrite);
                    }
                    catch(Exception)
                    {
                        // As in the boolean parameter, a rejected write is not thrown to the
                        // caller. It is raised later on the UI dispatcher, with the message
                        // language chosen from parameterSetting.Language.
                        App.Current.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            Exception ex = null;
                            switch (parameterSetting.Language)
                            {
                                case "TraditionalChinese":
                                    ex = new ArgumentException("寫入數值錯誤，裝置拒絕存取");
                                    ex.Data.Add("Title", "寫入錯誤");
                                    ex.Data.Add("Warn", null);
                                    break;
                                case "English":
                                default:
                                    ex = new ArgumentException("value is rejected by device");
                                    ex.Data.Add("Title", "Write Device Error");
                                    ex.Data.Add("Warn", null);
                                    break;
                            }
                            throw ex;
                        }));
                    }
                }
            }
        }
        /// <summary>
        /// 附加暫存器
        /// </summary>
        /// <param name="registerGroups">暫存器群</param>
        public override void AttachRegister(IReadOnlyDictionary<string, RegisterGroup> registerGroups)
        {
            // The parameter's own register is attached first. Then each entry available at this
            // moment is attached, so entries hidden now are skipped. The as-cast passes over any
            // entry that is not an EnumEntry.
            base.AttachRegister(registerGroups);
            foreach (var item in Entries)
            {
                (item as EnumEntry)?.AttachRegister(registerGroups);
            }
        }
    }
}
