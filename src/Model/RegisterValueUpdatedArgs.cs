using System;
using System.Collections.Generic;

namespace Obledex.CodeScanner.Model
{
    /// <summary>
    /// Register 數值更新事件引數
    /// </summary>
    public class RegisterValueUpdatedArgs : EventArgs
    {
        /// <summary>
        /// 建構子
        /// </summary>
        /// <param name="values">Register 的數值</param>
        public RegisterValueUpdatedArgs(IReadOnlyList<string> values)
        {
            Values = values;
        }

        /// <summary>
        /// Register 的數值，每個範圍一個
        /// </summary>
        public IReadOnlyList<string> Values { get; }
    }
}
