/*
 * Base view-model for menu entries. It holds a display name and tool tip chosen by language, plus
 * enabled and checkable flags, an icon, sub-items and a command. The constructor subscribes to
 * LanguageSwitched and runs the same handler once, so names are filled before first use and follow
 * each later language switch.
 */
using System;
using System.Collections.Generic;
using Obledex.CodeScanner.Model;
using System.Windows.Input;
using System.Linq;

namespace Obledex.CodeScanner.ViewModel
{
    /// <summary>
    /// 選單項目
    /// </summary>
    internal class MenuItem : ObservableObject, IMenuItem
    {
        /// <summary>
        /// 顯示名稱
        /// </summary>
        private string displayName;
        /// <summary>
        /// 工具提示
        /// </summary>
        private string toolTip;
        /// <summary>
        /// 是否可以被勾選
        /// </summary>
        private bool isCheckable;
        /// <summary>
        /// 是否啟用
        /// </summary>
        private bool isEnabled;
        /// <summary>
        /// 名稱集合
        /// </summary>
        private IReadOnlyDictionary<string, string> displayNames;
        /// <summary>
        /// 提示集合
        /// </summary>
        private IReadOnlyDictionary<string, string> toolTips;

        /// <summary>
        /// 建構子
        /// </summary>
        /// <param name="displayNames"></param>
        public MenuItem(
            IReadOnlyDictionary<string, string> displayNames,
            IReadOnlyDictionary<string, string> toolTips,
            IReadOnlyDictionary<string, IMenuItem> subItems,
            IParameterSetting parameterSetting,
            string imageSource = null,
            bool isEnabled = true
        )
        {
            // 語言對應的名稱不存在
            if(displayNames == null)
            {
                // Rejected up front because the handler below indexes displayNames straight away.
                throw new ArgumentNullException();
            }
            // 設定語言列表
            this.displayNames = displayNames;
            // toolTips may be null. In that case ToolTip is never set and stays null.
            this.toolTips = toolTips;
            // 是否啟用
            this.isEnabled = isEnabled;
            // 子項目
            SubItems = subItems;
            // 圖標
            ImageSource = imageSource;
            // Picks the language in two steps. The current setting is used if it is a key;
            // otherwise the first key in the dictionary's enumeration order is used. Example: with
            // keys English and TraditionalChinese and a setting of SimplifiedChinese, the first
            // key supplies the name. An empty dictionary leads to indexing with a null key, which
            // a Dictionary rejects with ArgumentNullException.
            EventHandler parameterSettingChanged = (s, e) =>
            {
                // 語言選后
                string lang = displayNames.ContainsKey(parameterSetting.Language) ? // 優先使用設定語言
                    parameterSetting.Language :
                    (displayNames.Count > 0 ? displayNames.First().Key : null); // 其次則是語言列表的第一筆值
                DisplayName = displayNames[lang];
                if(toolTips != null)
                {
                    lang = toolTips.ContainsKey(parameterSetting.Language) ? // 優先使用設定語言
                        parameterSetting.Language :
                        (toolTips.Count > 0 ? toolTips.First().Key : null); // 其次則是語言列表的第一筆值
                    // Tool tips fall back on their own, so the tool tip language can differ from
                    // the name language when the two dictionaries have different keys.
                    ToolTip = toolTips[lang];
                }
            };
            // 加入語言切換觸發
            parameterSetting.LanguageSwitched += parameterSettingChanged;
            // 觸發切換一次
            parameterSettingChanged.Invoke(this, EventArgs.Empty);
        }
        /// <summary>
        /// 顯示名稱
        /// </summary>
        public string DisplayName
        {
            get => displayName;
            // Private, so only the language handler changes the name and raises DisplayName.
            private set
            {
                displayName = value;
                RaisePropertyChangedEvent("DisplayName");
            }
        }
        /// <summary>
        /// 工具提示
        /// </summary>
        public string ToolTip
        {
            get => toolTip;
            private set
            {
                toolTip = value;
                RaisePropertyChangedEvent("ToolTip");
            }
        }
        /// <summary>
        /// 指令
        /// </summary>
        public ICommand Command { get; protected set; }
        /// <summary>
        /// 圖示連結
        /// </summary>
        public string ImageSource { get; }
        /// <summary>
        /// 被勾選
        /// </summary>
        public virtual bool IsChecked { get; set; }
        /// <summary>
        /// 是否可以被勾選
        /// </summary>
        public bool IsCheckable 
        {   
            get => isCheckable;
            // Protected, so only subclasses such as the exclusive checker manage it, and each
            // change notifies bindings.
            protected set
            {
                isCheckable = value;
                RaisePropertyChangedEvent("IsCheckable");
            }
        }
        /// <summary>
        /// 是否啟用
        /// </summary>
        public bool IsEnabled
        {
            get => isEnabled;
            // Notifies bindings on every assignment, even when the value is unchanged.
            set
            {
                isEnabled = value;
                RaisePropertyChangedEvent("IsEnabled");
            }
        }
        /// <summary>
        /// 子項目
        /// </summary>
        public IReadOnlyDictionary<string, IMenuItem> SubItems { get; }
    }
}
