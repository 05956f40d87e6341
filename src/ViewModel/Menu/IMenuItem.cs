using System.Collections.Generic;

namespace Obledex.CodeScanner.ViewModel
{
    /// <summary>
    /// 選單項目，亦可放在工具列
    /// </summary>
    public interface IMenuItem : IToolItem
    {
        /// <summary>
        /// 子項目
        /// </summary>
        IReadOnlyDictionary<string, IMenuItem> SubItems { get; }
    }
}
