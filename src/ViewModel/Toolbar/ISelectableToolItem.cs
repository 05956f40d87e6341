namespace Obledex.CodeScanner.ViewModel
{
    /// <summary>
    /// 可選擇工具列項目
    /// </summary>
    public interface ISelectableToolItem : IToolItem
    {
    }
}
