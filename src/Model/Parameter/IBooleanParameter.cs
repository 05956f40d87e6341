namespace Obledex.CodeScanner.Model
{
    /// <summary>
    /// 布林值參數
    /// </summary>
    public interface IBooleanParameter : IParameter
    {
        /// <summary>
        /// 數值
        /// </summary>
        bool Value { get; set; }
    }
}
