using System;
using Obledex.CodeScanner.Model;

namespace Obledex.CodeScanner.ViewModel
{
    /// <summary>
    /// 掃描條碼資料
    /// </summary>
    public class ScannedCodeData
    {
        /// <summary>
        /// 建構子
        /// </summary>
        /// <param name="device">掃描器</param>
        /// <param name="code">掃描到的條碼</param>
        public ScannedCodeData(Device device, string code)
        {
            Device = device;
            // 移除字尾換行
            Code = code.TrimEnd('\r', '\n');
            // The time is taken from the local clock when the record is built. Only trailing CR
            // and LF are removed: "ABC\r\n" is stored as "ABC". A null code throws at TrimEnd.
            ReceivedTime = DateTime.Now;
        }
        /// <summary>
        /// 掃描器
        /// </summary>
        public Device Device { get; }

        public DateTime ReceivedTime { get; }
        /// <summary>
        /// 掃描到的條碼
        /// </summary>
        public string Code { get; }
    }
}
