namespace Obledex.CodeScanner.Model
{
    /// <summary>
    /// Register 數值的範圍
    /// </summary>
    interface IRegisterRange
    {
        /// <summary>
        /// 數值佔用的逗號欄位數
        /// </summary>
        int ValueSegmentCount { get; }

        /// <summary>
        /// 判斷是否是有效值
        /// </summary>
        bool IsValid(string value);

        /// <summary>
        /// 格式化輸入值
        /// </summary>
        string Formatting(string value);

        /// <summary>
        /// 最大值
        /// </summary>
        string Max { get; }

        /// <summary>
        /// 最小值
        /// </summary>
        string Min { get; }
    }
}
