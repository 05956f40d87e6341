/*
 * An enumeration option built from an XML node. Its integer Value is parsed from the first "Value"
 * child.
 */
using System;
using System.Xml;

namespace Obledex.CodeScanner.Model
{
    /// <summary>
    /// 列舉項目
    /// </summary>
    internal class EnumEntry : Node, IEnumEntry
    {
        /// <summary>
        /// 建構子
        /// </summary>
        public EnumEntry(INode parent, XmlNode node, XmlNode groupNode, IParameterSetting parameterSetting)
            : base(parent, node, groupNode, parameterSetting)
        {
            foreach(XmlNode childNode in node.ChildNodes)
            {
                if(childNode.Name == "Value")
                {
                    // Only the first Value child counts. With none, Value stays 0, and text that
                    // is not an integer makes Int32.Parse throw.
                    Value = Int32.Parse(childNode.InnerText);
                    break;
                }
            }
        }
        /// <summary>
        /// 數值
        /// </summary>
        public int Value { get; }
    }
}
