using System.ComponentModel;

namespace Obledex.CodeScanner.Model
{
    /// <summary>
    /// 程序進度狀態
    /// </summary>
    public interface IProcessStatus : INotifyPropertyChanged
    {
        /// <summary>
        /// 處理進度
        /// </summary>
        double ProcessedPercentage { get; }

        /// <summary>
        /// 處理中項目
        /// </summary>
        string ProcessingItem { get; }
    }
}
