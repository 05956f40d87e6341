using System.Collections.Generic;

namespace Obledex.CodeScanner.Model
{
    /// <summary>
    /// 列舉型態參數
    /// </summary>
    public interface IEnumParameter : IParameter
    {
        /// <summary>
        /// 選項名稱集合
        /// </summary>
        IEnumerable<string> EntryNames { get; }

        /// <summary>
        /// 所選項目的名稱
        /// </summary>
        string Value { get; set; }
    }
}
