/*
 * Builds the shared part of a parameter tree entry from an XML node: its Name, per-language
 * display names, descriptions and tooltips, its visibility level and its depth below the parent.
 * An optional pIsImplemented child ties availability to a register value through an equality
 * formula. The constructor resolves that formula to a register group, address and value index.
 * AttachRegister then reads that register once and subscribes to its updates, so IsAvailable and
 * the related notifications follow the device. Text lookups use parameterSetting.Language at read
 * time, so changing the language changes what these properties return.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;

namespace Obledex.CodeScanner.Model
{
    class Node : ObservableObject, INode
    {
        /// <summary>
        /// Keyed by the child element names under DisplayName, Description or ToolTip, which the
        /// getters match against the language setting; empty text is stored as null.
        /// </summary>
        private Dictionary<string, string> displayNames = new Dictionary<string, string>();
        private Dictionary<string, string> descriptions = new Dictionary<string, string>();
        private Dictionary<string, string> toolTips = new Dictionary<string, string>();

        protected IParameterSetting parameterSetting;

        /// <summary>
        /// Availability state: the register location parsed from pIsImplemented and the converted
        /// value. isAvailableValue starts at 1, so a node without pIsImplemented, or one not yet
        /// attached, reports available.
        /// </summary>
        private IIntConverter availableConverter;
        private string isAvailableRegGroup;
        private string isAvailableRegAddress;
        private int isAvailableValueId, isAvailableValue = 1;

        public Node(INode parent, XmlNode node, XmlNode groupNode, IParameterSetting parameterSetting)
        {
            this.parameterSetting = parameterSetting;
            // A node without a parent keeps Depth 1; each child level adds one.
            if (parent != null) Depth = parent.Depth + 1;
            Name = node.Attributes["Name"].Value;
            foreach (XmlNode child in node.ChildNodes)
            {
                var grandChildren = child.ChildNodes;
                switch (child.Name)
                {
                    case "Description":
                        // Dictionary.Add throws on a repeated language element, so each language
                        // may appear once per section.
                        foreach (XmlNode grandChild in grandChildren)
                            descriptions.Add(grandChild.Name,
                                grandChild.InnerText != "" ? grandChild.InnerText : null);
                        break;
                    case "DisplayName":
                        foreach (XmlNode grandChild in grandChildren)
                            displayNames.Add(grandChild.Name,
                                grandChild.InnerText != "" ? grandChild.InnerText : null);
                        break;
                    case "ToolTip":
                        foreach (XmlNode grandChild in grandChildren)
                            toolTips.Add(grandChild.Name,
                                grandChild.InnerText != "" ? grandChild.InnerText : null);
                        break;
                    case "Visibility":
                        switch (child.InnerText)
                        {
                            case "Beginner": Visibility = Visibility.Beginner; break;
                            case "Expert": Visibility = Visibility.Expert; break;
                            case "Guru": Visibility = Visibility.Guru; break;
                            case "Invisible": Visibility = Visibility.Invisible; break;
                            // An unknown visibility keyword fails construction; a node without a
                            // Visibility child keeps Beginner.
                            default: throw new InvalidOperationException("syntax error");
                        }
                        break;
                    case "pIsImplemented":
                        ParseIsImplemented(child, groupNode);
                        break;
                    default:
                        break;
                }
            }

            if (availableConverter == null)
                availableConverter = new TrivialConverter();
        }

        /// <summary>
        /// Parameter description.
        /// </summary>
        public string Description => descriptions.ContainsKey(parameterSetting.Language) ?
            descriptions[parameterSetting.Language] : null;

        /// <summary>
        /// Parameter display name.
        /// </summary>
        public string DisplayName => displayNames.ContainsKey(parameterSetting.Language) ?
            displayNames[parameterSetting.Language] : null;

        /// <summary>
        /// Availability of this parameter.
        /// </summary>
        public bool IsAvailable => isAvailableValue == 1;

        /// <summary>
        /// Shown only when its level does not exceed the configured ParameterVisibility in enum
        /// order, and it is neither Invisible nor the enum's default value.
        /// </summary>
        public bool IsVisible => Visibility <= parameterSetting.ParameterVisibility &&
            Visibility != Visibility.Invisible && Visibility != default(Visibility);

        /// <summary>
        /// Parameter name.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// ToolTip of this parameter.
        /// </summary>
        public string ToolTip
        {
            get
            {
                // A missing language and empty tooltip text both give null.
                if (toolTips.ContainsKey(parameterSetting.Language) && toolTips[parameterSetting.Language] != null)
                    return toolTips[parameterSetting.Language];
                else return null;
            }
        }

        /// <summary>
        /// Visibility of this parameter.
        /// </summary>
        public Visibility Visibility { get; } = Visibility.Beginner;

        /// <summary>
        /// Hierarchical depth of this parameter.
        /// </summary>
        public int Depth { get; } = 1;

        public virtual void AttachRegister(IReadOnlyDictionary<string, RegisterGroup> registerGroups)
        {
            // Does nothing unless pIsImplemented was parsed; otherwise the lookups below expect
            // the group and address to exist in registerGroups.
            if (isAvailableRegAddress != null && isAvailableRegGroup != null)
            {
                var register = registerGroups[isAvailableRegGroup].Registers[isAvailableRegAddress];

                // The handler keeps IsAvailable current after this first read, which parses the
                // register's text at isAvailableValueId.
                register.CachedValueUpdated += AvailableChanged;
                var result = int.Parse(register.GetValue(isAvailableValueId));
                isAvailableValue = (int)availableConverter.Convert(result);
            }
        }

        private void AvailableChanged(object sender, RegisterValueUpdatedArgs e)
        {
            // Update values are indexed by the same value id that was parsed from the Dfs131Reg
            // address.
            int result = int.Parse(e.Values[isAvailableValueId]);
            isAvailableValue = (int)availableConverter.Convert(result);
            RaisePropertyChangedEvent(nameof(IsAvailable));
            // Raised by name because this class does not declare these properties; listeners bound
            // to those names re-read after availability changes.
            RaisePropertyChangedEvent("IsReadable");
            RaisePropertyChangedEvent("IsWritable");
        }

        /// <summary>
        /// Resolves pIsImplemented in two hops: its text names an IntSwissKnife in groupNode, and
        /// that element's pVariable text names a Dfs131Reg holding the register address. Other
        /// element types throw NotSupportedException, and missing references throw
        /// InvalidOperationException.
        /// </summary>
        private void ParseIsImplemented(XmlNode node, XmlNode groupNode)
        {
            string isImplementedNode = node.InnerText;

            XmlNode isImplementedGroupNode = null;
            foreach (XmlNode child in groupNode.ChildNodes)
                if (child.Attributes["Name"]?.Value == isImplementedNode)
                {
                    if (child.Name != "IntSwissKnife")
                        throw new NotSupportedException();
                    isImplementedGroupNode = child;
                    break;
                }
            if (isImplementedGroupNode == null)
                throw new InvalidOperationException("pIsImplemented reference not found");

            List<string> pVariables = new List<string>();
            string formula = null, pValue = null;

            foreach (XmlNode child in isImplementedGroupNode.ChildNodes)
            {
                if (child.Name == "pVariable")
                {
                    // With several pVariable children, the last one's text chooses the register
                    // while the first one's Name is matched in the formula.
                    pValue = child.InnerText;
                    pVariables.Add(child.Attributes["Name"].Value);
                }
                else if (child.Name == "Formula")
                    formula = child.InnerText;
            }
            if (pValue == null)
                throw new InvalidOperationException("pIsImplemented reference not found");

            foreach (XmlNode child in groupNode.ChildNodes)
                if (child.Attributes["Name"]?.Value == pValue)
                {
                    if (child.Name != "Dfs131Reg")
                        throw new NotSupportedException();
                    // The address must have exactly four '-' separated parts: the first two joined
                    // form the group key, the third is the register address and the fourth the
                    // value index. For example, "a-b-c-2" gives group "ab", address "c" and index
                    // 2.
                    string[] addressParts = child.InnerText?.Split('-');
                    if (addressParts == null || addressParts.Length != 4)
                        throw new InvalidOperationException("syntax error");

                    isAvailableRegGroup = addressParts[0] + addressParts[1];
                    isAvailableRegAddress = addressParts[2];
                    isAvailableValueId = int.Parse(addressParts[3]);
                    break;
                }
            if (isAvailableRegGroup == null || isAvailableRegAddress == null)
                throw new InvalidOperationException("pIsImplemented reference not found");

            // Parsed as an OR of equalities, like the '=' branch in IntegerParameter: "V=1||V=2"
            // marks the node available when the register value is 1 or 2.
            formula = formula.Replace(" ", "").Replace("\t", "");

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
            availableConverter = new EqualityConverter(targetedValues);
        }
    }
}
