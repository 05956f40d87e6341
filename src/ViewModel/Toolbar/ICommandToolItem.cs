using System.Windows.Input;

namespace Obledex.CodeScanner.ViewModel
{
    /// <summary>
    /// 指令工具列項目
    /// </summary>
    public interface ICommandToolItem : IToolItem
    {
        /// <summary>
        /// 指令
        /// </summary>
        ICommand Command { get; }

        /// <summary>
        /// 圖片來源
        /// </summary>
        string ImageSource { get; }
    }
}
