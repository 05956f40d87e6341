namespace Obledex.CodeScanner.ViewModel
{
    /// <summary>
    /// 重置為原廠預設值確認視窗
    /// </summary>
    internal class ResetToDefaultConfirmWindow : ConfirmWindow
    {
        /// <summary>
        /// 建構子
        /// </summary>
        public ResetToDefaultConfirmWindow(string language)
            : base(
                  language == "English" ?
                  "Reset to Default Values" :
                  language == "TraditionalChinese" ?
                  "重設條碼機至預設狀態" :
                  language == "SimplifiedChinese" ?
                  "恢复条码机至默认状态" : null,
                  language == "English" ?
                  "Reset the scanner parameters to the factory default values?\r\n" +
                  "(Any unsaved modifies would be lost)" :
                  language == "TraditionalChinese" ?
                  "將條碼機參數全部重設為出廠時的預設值?\r\n" +
                  "(未儲存的參數變更將會遺失)" :
                  language == "SimplifiedChinese" ?
                  "将条码机参数全部恢复为出厂时的默认值?\r\n" +
                  "(未保存的参数变更将会遗失)" : null,
                  language == "English" ? "OK" :
                  language == "TraditionalChinese" ? "確定" :
                  language == "SimplifiedChinese" ? "是" : null,
                  language == "English" ? "Cancel" :
                  language == "TraditionalChinese" ? "取消" :
                  language == "SimplifiedChinese" ? "否" : null
            )
        { }
    }
}
