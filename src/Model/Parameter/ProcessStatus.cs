/*
 * Holds progress for an ongoing operation. Each setter stores the value and then raises
 * PropertyChanged, even when the value is unchanged.
 */
namespace Obledex.CodeScanner.Model
{
    /// <summary>
    /// 程序進度狀態
    /// </summary>
    public class ProcessStatus : ObservableObject, IProcessStatus
    {
        /// <summary>
        /// 處理進度
        /// </summary>
        private double processedPercentage;
        /// <summary>
        /// 處理中項目
        /// </summary>
        private string processingItem;
        /// <summary>
        /// 處理進度
        /// </summary>
        public double ProcessedPercentage
        {
            get => processedPercentage;
            set
            {
                processedPercentage = value;
                // The event name must match the property name exactly, or bound progress views
                // will not refresh.
                RaisePropertyChangedEvent("ProcessedPercentage");
            }
        }
        /// <summary>
        /// 處理中項目
        /// </summary>
        public string ProcessingItem
        {
            get => processingItem;
            set
            {
                processingItem = value;
                RaisePropertyChangedEvent("ProcessingItem");
            }
        }
    }
}
