/*
 * Exposes an integer device setting described by XML, translating between raw register values and
 * displayed values through an IIntConverter. The constructor reads the Unit and follows the pValue
 * reference into groupNode. It picks an identity converter for a plain Dfs131Reg or parses an
 * IntSwissKnife formula into a multiply or equality converter. AttachRegister must run afterwards
 * to fill Max and Min from the register's integer range. Readings arrive through ParseString,
 * which converts them and publishes Value. Writes go through the Value setter, which converts
 * back, writes the register and reports failures as localized exceptions raised on the UI
 * dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace Obledex.CodeScanner.Model
{
    class IntegerParameter : Parameter, IIntegerParameter
    {
        /// <summary>
        /// Set during construction from the pValue target; Increment, Max, Min, Value and
        /// ParseString all go through it.
        /// </summary>
        IIntConverter converter;

        /// <summary>
        /// value is the last converted reading; max and min stay 0 until AttachRegister converts
        /// the register range.
        /// </summary>
        int value, max, min;

        public IntegerParameter(INode parent, XmlNode node, XmlNode groupNode, IParameterSetting parameterSetting)
            : base(parent, node, groupNode, parameterSetting)
        {
            foreach (XmlNode child in node.ChildNodes)
            {
                // Children other than Unit and pValue are ignored by this constructor.
                if (child.Name == "Unit")
                    Unit = child.InnerText;
                else if (child.Name == "pValue")
                {
                    // pValue holds the Name of a sibling element in groupNode; the first element
                    // with that Name decides the converter and ends the search.
                    foreach (XmlNode grandChild in groupNode.ChildNodes)
                    {
                        if (child.InnerText == grandChild.Attributes["Name"]?.Value)
                        {
                            if (grandChild.Name == "IntSwissKnife")
                            {
                                /* parameter can has swissknife restriction
                                 * supported:
                                 * i.   "*" for multiply a number
                                 * ii.  "=" for equality existance or "||" for or logic
                                 *      this is usually using to validate whether the parameter
                                 *      can be apply as the parameter is not integrated with
                                 *      conditional parameter.
                                 * unsupported:
                                 * iii. "+", "-", "/", "(" or ")"
                                 * 
                                 * only one pVariable is supported, a more complicated
                                 * relationship breaks out the program with an exception
                                 * at constructing.
                                 */
                                ParseIntSwissKnife(grandChild, groupNode);
                                break;
                            }
                            else if (grandChild.Name == "Dfs131Reg")
                            {
                                /* the parameter does not integrated with another setting
                                 * parameter, its value is used as it is
                                 */
                                converter = new TrivialConverter();
                                break;
                            }
                            else
                                throw new InvalidOperationException("unknown pValue type");
                        }
                    }
                }
            }
            // Step size in display units, taken as the converted difference between raw 2 and raw
            // 1; with the identity converter this is 2 - 1 = 1.
            Increment = (int)converter.Convert(2) - (int)converter.Convert(1);
        }

        /// <summary>
        /// Maximum value
        /// </summary>
        public int Max => max;

        /// <summary>
        /// Minimum value
        /// </summary>
        public int Min => min;

        public string Unit { get; }

        public int Value
        {
            get { return value; }
            set
            {
                // Converts the displayed value back to raw and writes it; the backing field is not
                // assigned here, only ParseString changes it.
                try
                {
                    int result;
                    try
                    {
                        result = converter.ConvertBack(value);
                        // maxValue and minValue does not consider at this step
                        // using try-catch to validate the value that can be
                        // accept by device
                        register.SetValue(valueId, result.ToString());
                    }
                    catch (ArgumentException)
                    {
                        // An ArgumentException from conversion or SetValue is reported as
                        // out-of-range input, with the message built from the current Min and Max.
                        throw InputException();
                    }
                    catch (InvalidOperationException)
                    {
                        // An InvalidOperationException from the write is reported as a device
                        // rejection.
                        throw WriteFaultException();
                    }
                }
                catch (Exception error)
                {
                    // Every exception lands here, including ones not translated above such as
                    // NotSupportedException from a converter that cannot convert back. It is
                    // rethrown later on the UI dispatcher, so the setter returns normally and its
                    // caller does not see the failure.
                    System.Windows.Application.Current.Dispatcher.BeginInvoke(
                        new Action(() => { throw error; }));
                }
            }
        }

        public int Increment { get; }

        protected override string ParseString(string regString)
        {
            // Register text is parsed as a raw integer, converted to display units, cached and
            // announced; int.Parse throws on non-numeric text.
            value = (int)converter.Convert(int.Parse(regString));
            RaisePropertyChangedEvent(nameof(Value));
            return value.ToString();
        }

        /// <summary>
        /// Accepts exactly one pVariable and a Formula; with several Formula children the last one
        /// wins. Any formula it cannot parse throws InvalidOperationException, so a bad description
        /// fails at construction.
        /// </summary>
        private void ParseIntSwissKnife(XmlNode node, XmlNode groupNode)
        {
            List<string> pVariables = new List<string>();
            string formula = null;
            foreach (XmlNode child in node.ChildNodes)
            {
                switch (child.Name)
                {
                    case "pVariable":
                        pVariables.Add(child.Attributes["Name"].Value);
                        break;
                    case "Formula":
                        formula = child.InnerText;
                        break;
                    default: break;
                }
            }
            if (formula == null || pVariables.Count != 1) throw new InvalidOperationException("syntax error");
            // Whitespace is removed so that "V * 4" and "V*4" match the variable name the same
            // way; a '.' is rejected because only integer constants are parsed.
            formula = formula.Replace(" ", "").Replace("\t", "");
            if (formula.Contains('.')) throw new InvalidOperationException("syntax error");

            // multiply
            // only mutiply to the same number in the formula
            // otherwise it might end up separated into an irreducible formula
            if (formula.Contains('*'))
            {
                // Checked before '=', so a formula containing both is treated as a product.
                // Exactly one '*' is allowed and the variable may sit on either side: with
                // variable V, "V*4" and "4*V" both give factor 4.
                string[] operands = formula.Split('*');
                if (operands.Length != 2) throw new InvalidOperationException("syntax error");

                if (operands.First() == pVariables.First())
                    converter = new IntMultiplyConverter(int.Parse(operands.Last()));
                else if(operands.Last() == pVariables.First())
                    converter = new IntMultiplyConverter(int.Parse(operands.First()));
                else throw new InvalidOperationException("syntax error");
            }
            // logical tree that is consist of "||" and "="
            else if (formula.Contains('='))
            {
                // Each '||' branch must be a single equality naming the variable: "V=1||3=V"
                // yields targets {1, 3}, so the converter reports 1 when the raw value is 1 or 3.
                string[] orLogics = formula.Split(new string[] { "||" }, StringSplitOptions.None);
                List<int> targetedValues = new List<int>();
                foreach (var orLogic in orLogics)
                {
                    string[] operands = orLogic.Split('=');
                    if (operands.Length != 2) throw new InvalidOperationException("syntax error");

                    if (operands.First() == pVariables.First())
                        targetedValues.Add(int.Parse(operands.Last()));
                    else if (operands.Last() == pVariables.First())
                        targetedValues.Add(int.Parse(operands.First()));
                    else throw new InvalidOperationException("syntax error");

                }
                converter = new EqualityConverter(targetedValues);
            }
            else throw new InvalidOperationException("syntax error");

        }

        /// <summary>
        /// Fills Max and Min in display units from the register's integer range; with no register
        /// or no integer range both become the converted value of 0, and with an equality converter
        /// they can only be 0 or 1.
        /// </summary>
        public override void AttachRegister(IReadOnlyDictionary<string, RegisterGroup> registerGroups)
        {
            base.AttachRegister(registerGroups);
            var range = register?.ValueRanges[valueId] as IntRegisterRange;
            max = (int)converter.Convert(range?.MaxValue ?? 0);
            min = (int)converter.Convert(range?.MinValue ?? 0);
        }

        /// <summary>
        /// Builds a localized ArgumentException carrying a Title entry and a null Warn entry in
        /// Data; any language other than TraditionalChinese falls back to English.
        /// </summary>
        private Exception InputException()
        {
            Exception error = null;
            switch (parameterSetting.Language)
            {
                case "TraditionalChinese":
                    error = new ArgumentException(string.Format("輸入值需介於 {0} ~ {1}", Min, Max));
                    error.Data.Add("Title", "輸入錯誤");
                    error.Data.Add("Warn", null);
                    break;

                case "English":
                default:
                    error = new ArgumentException(string.Format("Value can only between {0} ~ {1}", Min, Max));
                    error.Data.Add("Title", "Value Error");
                    error.Data.Add("Warn", null);
                    break;
            }
            return error;
        }

        /// <summary>
        /// Same shape as InputException, with a device-rejection message instead of the range.
        /// </summary>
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
