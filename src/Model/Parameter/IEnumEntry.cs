namespace Obledex.CodeScanner.Model
{
    /// <summary>
    /// 列舉項目
    /// </summary>
    public interface IEnumEntry : INode
    {
        /// <summary>
        /// 數值
        /// </summary>
        int Value { get; }
    }
}
