namespace Obledex.CodeScanner.ViewModel
{
    /// <summary>
    /// 重置為初始值確認視窗
    /// </summary>
    internal class ResetToInitialConfirmWindow : ConfirmWindow
    {
        /// <summary>
        /// 建構子
        /// </summary>
        public ResetToInitialConfirmWindow(string language)
            : base(
                  language == "English" ?
                  "Reset to Initial Values" :
                  language == "TraditionalChinese" ?
                  "重設條碼機至初始狀態" :
                  language == "SimplifiedChinese" ?
                  "恢复条码机参数至程序启动状态" : null,
                  language == "English" ?
                  "Reset the scanner parameters to the initial values when application launched?\r\n" +
                  "(Any unsaved modifies would be lost)" :
                  language == "TraditionalChinese" ?
                  "將條碼機參數全部重設為程式啟動時的狀態?\r\n" +
                  "(未儲存的參數變更將會遺失)" :
                  language == "SimplifiedChinese" ?
                  "将条码机参数全部恢复为程序启动时的状态?\r\n" +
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
