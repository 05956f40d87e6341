namespace Obledex.CodeScanner.ViewModel
{
    /// <summary>
    /// 工具列項目
    /// </summary>
    public interface IToolItem
    {
        /// <summary>
        /// 是否啟用
        /// </summary>
        bool IsEnabled { get; set; }
    }
}
