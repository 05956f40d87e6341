using System;

namespace Obledex.CodeScanner.Model
{
    /// <summary>
    /// 可等待其程序結束的物件
    /// </summary>
    public interface IWaitable
    {
        /// <summary>
        /// 程序結束事件
        /// </summary>
        event EventHandler ProcessEnd;
    }
}
