/*
 * A menu item for a one-of-many group whose checked state lives outside the item and is reached
 * through delegates. Setting IsChecked writes through valueSetter and then asks every other group
 * member to re-read its own state with UpdateCheck. IsCheckable is always kept as the opposite of
 * IsChecked, so only unchecked items can be clicked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Obledex.CodeScanner.Model;

namespace Obledex.CodeScanner.ViewModel
{
    /// <summary>
    /// 群組功能選單
    /// </summary>
    internal sealed class MenuExclusiveChecker : MenuItem
    {
        /// <summary>
        /// 值擷取
        /// </summary>
        private Func<bool> valueGetter;
        /// <summary>
        /// 值設定
        /// </summary>
        private Action<bool> valueSetter;
        /// <summary>
        /// 群組選單
        /// </summary>
        private IEnumerable<MenuExclusiveChecker> exclusiveGroup;

        /// <summary>
        /// 建構子
        /// </summary>
        /// <param name="displayNames"></param>
        public MenuExclusiveChecker(
            IReadOnlyDictionary<string, string> displayNames,
            IReadOnlyDictionary<string, string> toolTips,
            IParameterSetting parameterSetting,
            Func<bool> valueGetter,
            Action<bool> valueSetter,
            IEnumerable<MenuExclusiveChecker> exclusiveGroup,
            bool isEnabled = true
        )
            : base(
                displayNames,
                toolTips,
                null,
                parameterSetting,
                isEnabled: isEnabled
            )
        {
            this.valueGetter = valueGetter;
            this.valueSetter = valueSetter;
            this.exclusiveGroup = exclusiveGroup;
            // Calls valueGetter during construction, so the getter must already work at that
            // point.
            IsCheckable = !IsChecked;
        }
        /// <summary>
        /// 是否被勾選
        /// </summary>
        public override bool IsChecked 
        {
            get => valueGetter();
            set
            {
                // 強制多選一
                valueSetter(value);
                RaisePropertyChangedEvent("IsChecked");
                // 位於 Group 的所有項目都允許退選
                IsCheckable = !value;
                // 不是目前物件的群組選單，被選中時須退選
                foreach(var item in exclusiveGroup.Where(i => !ReferenceEquals(i, this)))
                {
                    // The other items write nothing; they only re-read through their getters.
                    // Exclusivity therefore depends on all the getters reading one shared value.
                    // For example, if three items read the same setting and item 2 is set, the
                    // getters of items 1 and 3 then return false.
                    item.UpdateCheck();
                }
            }
        }
        /// <summary>
        /// 更新核取框狀態
        /// </summary>
        public void UpdateCheck()
        {
            IsCheckable = !IsChecked;
            RaisePropertyChangedEvent("IsChecked");
        }
    }
}
