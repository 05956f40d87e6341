using System;
using System.Collections.Generic;
using System.Linq;

namespace Obledex.CodeScanner.Model
{
    /// <summary>
    /// 列舉暫存器設計資料內容
    /// </summary>
    internal class EnumRegisterRange : IRegisterRange
    {
        /// <summary>
        /// 範圍值文字
        /// </summary>
        string rangeText;
        /// <summary>
        /// 建構子
        /// </summary>
        /// <param name="rangeText">欲轉換文字</param>
        public EnumRegisterRange(string rangeText)
        {
            this.rangeText = rangeText;
            // 取得以冒號分隔的有效值
            var valuesList = new List<int>();
            // The range text is a colon-separated list. For example, "0:2:5" gives ValidValues 0,
            // 2 and 5. Any part that is not an integer throws FormatException.
            foreach (string valueText in rangeText.Split(':'))
            {
                valuesList.Add(Int32.Parse(valueText));
            }
            ValidValues = valuesList.AsReadOnly();
        }
        /// <summary>
        /// 有效值列表
        /// </summary>
        public IReadOnlyList<int> ValidValues { get; }
        /// <summary>
        /// 數值分段
        /// </summary>
        public int ValueSegmentCount => 1;
        /// <summary>
        /// 判斷是否是有效值
        /// </summary>
        /// <param name="value">目標數值</param>
        /// <returns>是否在有效值範圍內</returns>
        public bool IsValid(string value)
        {
            // Non-numeric text counts as invalid rather than raising an error. With "0:2:5", "2"
            // is valid and "3" is not.
            if(!Int32.TryParse(value, out int valueInt))
            {
                return false;
            }
            return ValidValues.Where((item) => item == valueInt).Count() > 0;
        }
        /// <summary>
        /// 格式
        /// </summary>
        /// <param name="value">目標數值</param>
        /// <returns>格式化後字串</returns>
        public virtual string Formatting(string value)
        {
            // Enumerated values are shown exactly as given.
            return value;
        }
        /// <summary>
        /// 回傳原始範圍文字
        /// </summary>
        /// <returns>範圍文字</returns>
        public override string ToString()
        {
            return this.rangeText;
        }
        /// <summary>
        /// 最大值
        /// </summary>
        public string Max => ValidValues.Max().ToString();
        /// <summary>
        /// 最小值
        /// </summary>
        public string Min => ValidValues.Min().ToString();
    }
}
