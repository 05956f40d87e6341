/*
 * A toolbar toggle whose checked state lives outside the item and is reached through the two
 * delegates.
 */
using System;
using System.Collections.Generic;
using Obledex.CodeScanner.Model;

namespace Obledex.CodeScanner.ViewModel
{
    /// <summary>
    /// 切換按鈕工具列項目
    /// </summary>
    internal class ToggleToolItem : ToolItem, IToggleToolItem
    {
        /// <summary>
        /// 值獲取
        /// </summary>
        private Func<bool> valueGetter;
        /// <summary>
        /// 值設定
        /// </summary>
        private Action<bool> valueSetter;
        /// <summary>
        /// 建構子
        /// </summary>
        /// <param name="displayNames">多國語系</param>
        /// <param name="parameterSetting">參數設定值</param>
        public ToggleToolItem(
            IReadOnlyDictionary<string, string> displayNames,
            IReadOnlyDictionary<string, string> toolTips,
            IParameterSetting parameterSetting,
            Func<bool> valueGetter,
            Action<bool> valueSetter,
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
            // Both delegates are stored without checks and called on every read or write of
            // IsChecked.
            this.valueGetter = valueGetter;
            this.valueSetter = valueSetter;
        }
        /// <summary>
        /// 選取狀態
        /// </summary>
        public bool IsChecked
        {
            // Read fresh on each access. A change made elsewhere shows only when something raises
            // IsChecked.
            get => valueGetter();
            set
            {
                // The notification follows the write, so bindings re-read through valueGetter and
                // show the value actually stored.
                valueSetter(value);
                RaisePropertyChangedEvent("IsChecked");
            }
        }
    }
}
