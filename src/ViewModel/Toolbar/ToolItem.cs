/*
 * Base view-model for toolbar items. It holds a display name and tool tip chosen by language, an
 * enabled flag and an icon. The constructor subscribes to LanguageSwitched and runs the same
 * handler once, so names are set at once and update on each switch.
 */
using System.Collections.Generic;
using System.Linq;
using Obledex.CodeScanner.Model;

namespace Obledex.CodeScanner.ViewModel
{
    /// <summary>
    /// 工具欄項目
    /// </summary>
    internal class ToolItem : ObservableObject, IToolItem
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
        /// <param name="displayNames">顯示名稱</param>
        /// <param name="parameterSetting">參數設定</param>
        /// <param name="imageSource">图标位置</param>
        public ToolItem(
            IReadOnlyDictionary<string, string> displayNames,
            IReadOnlyDictionary<string, string> toolTips,
            IParameterSetting parameterSetting,
            string imageSource = null,
            bool isEnabled = true
        )
        {
            // Stored in a get-only virtual property. SelectableToolItem overrides the property, so
            // this value is ignored there.
            ImageSource = imageSource;
            // 設定語言列表
            this.displayNames = displayNames;
            // There is no null check on displayNames here, so a null dictionary fails at the first
            // handler call below. A null toolTips leaves ToolTip null.
            this.toolTips = toolTips;
            this.isEnabled = isEnabled;
            // 啟用事件處理器
            System.EventHandler parameterSettingChanged = (s, e) =>
            {
                // 語言選后
                string lang = displayNames.ContainsKey(parameterSetting.Language) ? // 優先使用設定語言
                    parameterSetting.Language :
                    (displayNames.Count > 0 ? displayNames.First().Key : null); // 其次則是語言列表的第一筆值
                // Uses the current language if it is a key, otherwise the first key. An empty
                // dictionary yields a null key, which a Dictionary rejects with
                // ArgumentNullException.
                DisplayName = displayNames[lang];
                if(toolTips != null)
                {
                    // Tool tips fall back separately, so with different keys the tool tip language
                    // can differ from the name language.
                    lang = toolTips.ContainsKey(parameterSetting.Language) ? // 優先使用設定語言
                        parameterSetting.Language :
                        (toolTips.Count > 0 ? toolTips.First().Key : null); // 其次則是語言列表的第一筆值
                    ToolTip = toolTips[lang];
                }
            };
            // 加入語言切換觸發
            parameterSetting.LanguageSwitched += parameterSettingChanged;
            // 觸發切換一次
            parameterSettingChanged.Invoke(this, System.EventArgs.Empty);
        }
        /// <summary>
        /// 顯示名稱
        /// </summary>
        public string DisplayName
        {
            get => displayName;
            // Private, so only the language handler sets the name, and each change notifies
            // bindings.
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
        /// 圖片來源
        /// </summary>
        public virtual string ImageSource { get; }
        /// <summary>
        /// 是否被啟用
        /// </summary>
        public bool IsEnabled
        {
            get => isEnabled; 
            // Raises IsEnabled on every assignment, even when the value is unchanged.
            set
            {
                isEnabled = value;
                RaisePropertyChangedEvent("IsEnabled");
            }
        }
    }
}
