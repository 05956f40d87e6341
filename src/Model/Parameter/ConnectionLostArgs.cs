using System;

namespace Obledex.CodeScanner.Model
{
    /// <summary>
    /// 連線中斷回傳引數
    /// </summary>
    public class ConnectionLostArgs : EventArgs
    {
        /// <summary>
        /// 建構子
        /// </summary>
        public ConnectionLostArgs()
        {
            // Records the local clock time at the moment these arguments are created.
            LostTime = DateTime.Now;
        }
        /// <summary>
        /// 中斷時間
        /// </summary>
        public DateTime LostTime { get; }
    }
}
