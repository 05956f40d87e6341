/*
 * Exposes a six-character device setting together with a readable rendering of it. The setter
 * formats the input through the register's value range, requires exactly six characters and writes
 * them. Check and write failures become localized exceptions rethrown on the UI dispatcher.
 * AttachRegister computes HumanReadableValue from the current Value and recomputes it on every
 * cached register update, treating the text as two three-character codes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;

using Application = System.Windows.Application;

namespace Obledex.CodeScanner.Model
{
    class WCharParameter : Parameter, IWCharParameter
    {
        /// <summary>
        /// Derived from Value and never parsed back; its setter raises PropertyChanged so bindings
        /// refresh.
        /// </summary>
        private string humanReadableValue;

        public WCharParameter(INode parent, XmlNode node, XmlNode groupNode, IParameterSetting parameterSetting)
            : base(parent, node, groupNode, parameterSetting)
        {
        }

        /// <summary>
        /// Help text
        /// </summary>
        public string HumanReadableValue
        {
            get { return humanReadableValue; }
            set
            {
                humanReadableValue = value;
                RaisePropertyChangedEvent(nameof(HumanReadableValue));
            }
        }

        public string Value
        {
            get { return valueString; }
            set
            {
                // Formatting runs outside the try, so its exceptions reach the caller instead of
                // the dispatcher.
                string formattedValue = register.ValueRanges[valueId].Formatting(value);
                try
                {
                    // only 6-character string is able to be set
                    if (formattedValue.Length != 6) throw LengthException();
                    try
                    {
                        // The formatted text is written unchanged, with no length prefix.
                        register.SetValue(valueId, formattedValue);
                    }
                    catch (ArgumentException)
                    {
                        // An ArgumentException from the write becomes a format error and an
                        // InvalidOperationException a device rejection. Both, and the length
                        // error, are rethrown on the UI dispatcher, so the setter returns
                        // normally.
                        throw FormatException();
                    }
                    catch (InvalidOperationException)
                    {
                        throw WriteFaultException();
                    }
                }
                catch (Exception error)
                {
                    Application.Current.Dispatcher.BeginInvoke(
                        new Action(() => { throw error; }));
                }
            }
        }


        public override void AttachRegister(IReadOnlyDictionary<string, RegisterGroup> registerGroups)
        {
            // After the base attach, the first computation and the handler below read Value; both
            // need at least three characters in it, or Substring throws.
            base.AttachRegister(registerGroups);

            // Splits Value after the third character and translates each half separately.
            register.CachedValueUpdated += (s, e) => 
            HumanReadableValue = $"{Translate(Value.Substring(0, 3))} {Translate(Value.Substring(3))}";

            HumanReadableValue = $"{Translate(Value.Substring(0, 3))} {Translate(Value.Substring(3))}";
        }

        // exceptions//////////////////////////////////////////////////////////////////////////
        private Exception LengthException()
        {
            // TraditionalChinese gets its own text and every other language gets English, with a
            // Title and a null Warn entry in Data.
            Exception error = null;
            switch (parameterSetting.Language)
            {
                case "TraditionalChinese":
                    error = new ArgumentException($"輸入須為2個字元");
                    error.Data.Add("Title", "字串長度錯誤");
                    error.Data.Add("Warn", null);
                    break;

                case "English":
                default:
                    error = new ArgumentException("String length must be 2");
                    error.Data.Add("Title", "String length Error");
                    error.Data.Add("Warn", null);
                    break;
            }
            return error;
        }

        private Exception FormatException()
        {
            Exception error = null;
            switch (parameterSetting.Language)
            {
                case "TraditionalChinese":
                    error = new ArgumentException("輸入格式錯誤");
                    error.Data.Add("Title", "輸入錯誤");
                    error.Data.Add("Warn", null);
                    break;

                case "English":
                default:
                    error = new ArgumentException($"String format error");
                    error.Data.Add("Title", "Value Error");
                    error.Data.Add("Warn", null);
                    break;
            }
            return error;
        }

        private Exception WriteFaultException()
        {
            Exception error = null;
            switch (parameterSetting.Language)
            {
                case "TraditionalChinese":
                    error = new ArgumentException("寫入數值錯誤，裝置拒絕存取");
                    error.Data.Add("Title", "寫入錯誤");
                    error.Data.Add("Warn", null);
                    break;

                case "English":
                default:
                    error = new ArgumentException("value is rejected by device");
                    error.Data.Add("Title", "Write Device Error");
                    error.Data.Add("Warn", null);
                    break;
            }
            return error;
        }

        /// <summary>
        /// Skips the first character and parses the rest as hex. A printable ASCII code from 0x20
        /// to 0x7E is shown as that character in braces, so a chunk ending in 41 gives "{A}". Any
        /// other code returns the chunk unchanged, and non-hex text makes int.Parse throw.
        /// </summary>
        private string Translate(string input)
        {
            int code = int.Parse(input.Substring(1), NumberStyles.HexNumber);
            if (code < 0x7F && code > 0x1F)
                return $"{{{(char)code}}}";
            return input;
        }
    }
}
