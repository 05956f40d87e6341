/*
 * Exposes a text device setting whose register stores a length and the text as one comma-separated
 * value. Writes format the input through the register's value range and count its length, taking
 * each '#' plus two hex digits as one character. They check that length against the limits loaded
 * by AttachRegister and then write "length,text". Reads take the part after the comma. Failures
 * after formatting become localized exceptions rethrown on the UI dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;

using Application = System.Windows.Application;


namespace Obledex.CodeScanner.Model
{
    class StringParameter : Parameter, IStringParameter
    {
        /// <summary>
        /// Stay 0 until AttachRegister copies them from a string range; with both at 0, only an
        /// empty formatted value passes the length check.
        /// </summary>
        int maxLength, minLength;

        public StringParameter(INode parent, XmlNode node, XmlNode groupNode, IParameterSetting parameterSetting)
            : base(parent, node, groupNode, parameterSetting)
        {
        }

        /// <summary>
        /// Maximum string length
        /// </summary>
        public int MaxLength => maxLength;

        /// <summary>
        /// Minimum string length
        /// </summary>
        public int MinLength => minLength;

        /// <summary>
        /// Help text
        /// </summary>
        public string HumanReadableValue => null;

        public string Value
        {
            get { return valueString; }
            set
            {
                // Formatting runs outside the try, so an exception from it goes to the caller
                // instead of the dispatcher.
                string formattedValue = register.ValueRanges[valueId].Formatting(value);
                int length = CalculateLength(formattedValue);
                try
                {
                    // Example: limits 1 to 4 accept "AB#41", counted as 3, but reject "ABCDE",
                    // counted as 5.
                    if (length > MaxLength || length < MinLength) throw LengthException();
                    try
                    {
                        // length is validated before write
                        register.SetValue(valueId, $"{length},{formattedValue}");
                    }
                    catch (ArgumentException)
                    {
                        // An ArgumentException from SetValue is shown as a format error listing
                        // the characters the message names as unsupported.
                        throw FormatException();
                    }
                    catch (InvalidOperationException)
                    {
                        throw WriteFaultException();
                    }
                }
                catch (Exception error)
                {
                    // The length, format and write errors are all posted to the UI dispatcher and
                    // rethrown there, so the setter returns normally.
                    Application.Current.Dispatcher.BeginInvoke(
                        new Action(() => { throw error; }));
                }
            }
        }
        
        public override void AttachRegister(IReadOnlyDictionary<string, RegisterGroup> registerGroups)
        {
            base.AttachRegister(registerGroups);
            // A missing register, or a range that is not a StringRegisterRange, leaves both limits
            // at 0.
            var range = register?.ValueRanges[valueId] as StringRegisterRange;
            maxLength = range?.MaxLength ?? 0;
            minLength = range?.MinLength ?? 0;

        }

        protected override string ParseString(string regString)
        {
            // regString is not used; the text is read from the register again. A stored value
            // without exactly one comma, such as text that itself contains a comma, yields
            // "[ErrorValue]".
            var segments = register?.GetValue(valueId)?.Split(',');
            if (segments == null || segments.Length != 2) return "[ErrorValue]";
            return segments[1];
        }


        /// <summary>
        /// calculate length of specific string format
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        private int CalculateLength(string text)
        {
            // Each '#' followed by two hex digits counts as one character, so "A#41B" has length
            // 3; a '#' without two following hex digits counts as itself.
            int length = text.Length;
            for(int i = 0; i < text.Length; i++)
            {
                // The loop's i++ moves the search past each '#' found, so every '#' is examined
                // once; IndexOf returning -1 ends the scan.
                i = text.IndexOf('#', i);
                if (i == -1) break;
                if (i + 2 < text.Length && 
                    int.TryParse(text.Substring(i + 1, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out _))
                    length -= 2;
            }
            return length;
        }

        // exceptions//////////////////////////////////////////////////////////////////////////
        private Exception LengthException()
        {
            // Localized messages include the current MinLength and MaxLength, and every language
            // other than TraditionalChinese gets English; each error carries a Title and a null
            // Warn entry in Data.
            Exception error = null;
            switch (parameterSetting.Language)
            {
                case "TraditionalChinese":
                    error = new ArgumentException($"輸入字串長度需介於 {MinLength} ~ {MaxLength}");
                    error.Data.Add("Title", "字串長度錯誤");
                    error.Data.Add("Warn", null);
                    break;

                case "English":
                default:
                    error = new ArgumentException($"String length must between {MinLength} ~ {MaxLength}");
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
                    error = new ArgumentException("輸入格式錯誤，可能含有不支援字元:\r\n," +
                        "   ;   {   }   #(單獨使用)");
                    error.Data.Add("Title", "輸入錯誤");
                    error.Data.Add("Warn", null);
                    break;

                case "English":
                default:
                    error = new ArgumentException("String format error,\r\ncheck if the string contains the characters which are not supported:\r\n," +
                        "   ;   {   }   #(singular used)");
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
    }
}
