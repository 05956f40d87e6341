using System;

namespace Obledex.CodeScanner.Model
{
    /// <summary>
    /// 程序等待事件回傳引數
    /// </summary>
    public class ProcessWaitingArgs : EventArgs
    {
        /// <summary>
        /// 建構子
        /// </summary>
        /// <param name="status">程序狀態</param>
        public ProcessWaitingArgs(IProcessStatus status)
        {
            // Holds the shared status object, so handlers see later updates made to it.
            ProcessStatus = status;
        }
        /// <summary>
        /// 程序狀態
        /// </summary>
        public IProcessStatus ProcessStatus { get; }
    }
}
