/*
 * A toolbar item that adds a fixed command to the localized name, tool tip and icon handled by
 * ToolItem.
 */
using System.Collections.Generic;
using Obledex.CodeScanner.Model;
using System.Windows.Input;

namespace Obledex.CodeScanner.ViewModel
{
    /// <summary>
    /// 指令工具列項目
    /// </summary>
    internal class CommandToolItem : ToolItem, ICommandToolItem
    {
        /// <summary>
        /// 建構子
        /// </summary>
        /// <param name="displayNames">多國語系</param>
        /// <param name="command">指令</param>
        /// <param name="parameterSetting">參數設定</param>
        /// <param name="image">圖片</param>
        /// <param name="isEnabled">是否啟用</param>
        public CommandToolItem(
            IReadOnlyDictionary<string, string> displayNames,
            IReadOnlyDictionary<string, string> toolTips,
            ICommand command,
            IParameterSetting parameterSetting,
            string image = null,
            bool isEnabled = true
        ) : base(
            displayNames,
            toolTips,
            parameterSetting,
            image,
            isEnabled: isEnabled
        )
        {
            // Set once and never changed, so no change notification is needed.
            Command = command;
        }

        /// <summary>
        /// SelectableToolItem forwards this value as its own Command while this item is selected.
        /// </summary>
        public ICommand Command { get; }
    }
}
