/*
 * A toolbar item that stands for whichever command item is currently selected. Its Command and
 * ImageSource are read from the selected item, and the selection setter notifies all three
 * properties. The base is built without an image, so the icon always comes from the selection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Obledex.CodeScanner.Model;

namespace Obledex.CodeScanner.ViewModel
{
    /// <summary>
    /// 可選擇工具列項目
    /// </summary>
    internal class SelectableToolItem : ToolItem, ISelectableToolItem
    {
        /// <summary>
        /// 選擇項目
        /// </summary>
        private ICommandToolItem selectedItem;

        /// <summary>
        /// 建構子
        /// </summary>
        /// <param name="displayNames"></param>
        public SelectableToolItem(
            IReadOnlyDictionary<string, string> displayNames,
            IReadOnlyDictionary<string, string> toolTips,
            IParameterSetting parameterSetting,
            IEnumerable<ICommandToolItem> selectableItems,
            ICommandToolItem defaultItem = null,
            bool isEnabled = true
        ) : base(
            displayNames,
            toolTips,
            parameterSetting,
            isEnabled : isEnabled
        )
        {
            // 選擇清單
            SelectableItems = selectableItems;
            // 選擇項目
            SelectedItem = 
                (defaultItem != null) && SelectableItems.Contains(defaultItem) ?
                defaultItem : // 假如存在預設值則使用預設值
                selectableItems.FirstOrDefault(); // 假如不存在預設值使用清單內的第一個
        }
        /// <summary>
        /// 選擇指令
        /// </summary>
        public ICommandToolItem SelectedItem 
        {
            get => selectedItem;
            set
            {
                // The value is not checked against SelectableItems, so any command item can be set
                // here.
                selectedItem = value;
                RaisePropertyChangedEvent("SelectedItem");
                // Command and ImageSource are computed from the selection. Without these
                // notifications, bound buttons would keep the old command and icon.
                RaisePropertyChangedEvent("Command");
                RaisePropertyChangedEvent("ImageSource");
            }
        }

        /// <summary>
        /// 選取清單
        /// </summary>
        public IEnumerable<ICommandToolItem> SelectableItems { get; }
        /// <summary>
        /// 使用所選指令
        /// </summary>
        public ICommand Command => SelectedItem?.Command;
        /// <summary>
        /// 圖片來源
        /// </summary>
        public override string ImageSource => SelectedItem?.ImageSource;
    }
}
