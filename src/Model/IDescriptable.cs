namespace Obledex.CodeScanner.Model
{
    /// <summary>
    /// 可描述的項目
    /// </summary>
    public interface IDescriptable
    {
        /// <summary>
        /// 顯示名稱
        /// </summary>
        string DisplayName { get; }

        /// <summary>
        /// 工具提示
        /// </summary>
        string ToolTip { get; }

        /// <summary>
        /// 說明
        /// </summary>
        string Description { get; }
    }
}
