namespace Obledex.CodeScanner.ViewModel
{
    /// <summary>
    /// 切換按鈕工具列項目
    /// </summary>
    public interface IToggleToolItem : IToolItem
    {
        /// <summary>
        /// 選取狀態
        /// </summary>
        bool IsChecked { get; set; }
    }
}
