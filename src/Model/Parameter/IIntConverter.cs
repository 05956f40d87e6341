namespace Obledex.CodeScanner.Model
{
    /// <summary>
    /// 整數值轉換器
    /// </summary>
    interface IIntConverter
    {
        /// <summary>
        /// 數值轉換
        /// </summary>
        object Convert(int input);

        /// <summary>
        /// 反向數值轉換
        /// </summary>
        int ConvertBack(object input);
    }
}
