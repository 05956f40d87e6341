/*
 * Builds a device parameter from its XML node. The constructor follows the node's pValue reference
 * inside the group node, and through an IntSwissKnife to its pVariable, until it reaches a
 * Dfs131Reg. That node's text gives the register group, the address and the value index.
 * AttachRegister must run after construction: it binds the register, loads the shown value and
 * keeps that value current.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace Obledex.CodeScanner.Model
{
    /// <summary>
    /// A parameter whose value is one value of a register.
    /// </summary>
    abstract class Parameter : Node, IParameter
    {
        private string regGroup, regAddress;

        protected Register register;
        protected int valueId;
        protected string valueString;

        protected Parameter(INode parent, XmlNode node, XmlNode groupNode, IParameterSetting parameterSetting)
            : base(parent, node, groupNode, parameterSetting)
        {
            // If several pValue children exist, the last one wins; if there is none, reference
            // stays null and the check below throws.
            XmlNode reference = null;
            foreach (XmlNode child in node.ChildNodes)
                if (child.Name == "pValue")
                    reference = FindInGroup(groupNode, child.InnerText);

            // the value of an IntSwissKnife is its pVariable
            if (reference?.Name == "IntSwissKnife")
                foreach (XmlNode child in reference.ChildNodes)
                    if (child.Name == "pVariable")
                    {
                        reference = FindInGroup(groupNode, child.InnerText);
                        break;
                    }

            if (reference?.Name != "Dfs131Reg")
                throw new InvalidOperationException("pValue reference not found");
            // For example, "G-00-02-1" gives group "G00", address "02" and value index 1.
            string[] addressParts = reference.InnerText.Split('-');
            if (addressParts.Length != 4)
                throw new InvalidOperationException("syntax error");

            regGroup = addressParts[0] + addressParts[1];
            regAddress = addressParts[2];
            valueId = int.Parse(addressParts[3]);
        }

        public override void AttachRegister(IReadOnlyDictionary<string, RegisterGroup> registerGroups)
        {
            base.AttachRegister(registerGroups);
            // The dictionary indexers throw KeyNotFoundException when the group or the address is
            // absent.
            register = registerGroups[regGroup].Registers[regAddress];
            valueString = ParseString(register.GetValue(valueId));
            // On each cache update, only the value at valueId is parsed again before Value change
            // is raised.
            register.CachedValueUpdated += (s, e) =>
            {
                valueString = ParseString(e.Values[valueId]);
                RaisePropertyChangedEvent("Value");
            };
        }

        /// <summary>
        /// Converts the register value into the value shown.
        /// </summary>
        protected virtual string ParseString(string regString) => regString;

        private static XmlNode FindInGroup(XmlNode groupNode, string name)
        {
            foreach (XmlNode child in groupNode.ChildNodes)
                if (child.Attributes["Name"]?.Value == name)
                    return child;
            return null;
        }
    }
}
