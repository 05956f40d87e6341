/*
 * Presents a device parameter as a bool over the inherited register text. The getter reads
 * valueString, and the setter writes "1" or "0" through register.SetValue. If the device rejects a
 * write, the error is reported later on the UI dispatcher instead of being thrown to the caller.
 */
using System;
using System.Xml;

namespace Obledex.CodeScanner.Model
{
    /// <summary>
    /// 布林值參數
    /// </summary>
    internal class BooleanParameter : Parameter, IBooleanParameter
    {
        /// <summary>
        /// 建構子
        /// </summary>
        /// <param name="node">XML節點</param>
        /// <param name="parameterSetting">參數設定檔</param>
        public BooleanParameter(INode parent, XmlNode node, XmlNode groupNode, IParameterSetting parameterSetting)
            : base(parent, node, groupNode, parameterSetting) { }
        /// <summary>
        /// 數值
        /// </summary>
        public new bool Value
        {
            // 1為開啟，0為關閉
            get => valueString == "1";
            set
            {
                // True is written as "1" and false as "0". The getter treats only "1" as true, so
                // "0", null or any other text reads back as false.
                string valueForWrite = value ? "1" : "0";
                try
                {
                    register.SetValue(valueId, valueForWrite);
                }
                catch(Exception)
                {
                    // The caller of the setter returns normally even when SetValue throws. The new
                    // exception is queued with BeginInvoke and thrown inside the dispatcher
                    // callback, so it surfaces on the UI thread after the setter has finished.
                    App.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        Exception ex = null;
                        // Only "TraditionalChinese" gets the Chinese text. "English" and every
                        // other language fall through to the English message, and both carry a
                        // Title entry and a null Warn entry in Data.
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
}
