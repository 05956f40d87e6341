namespace Obledex.CodeScanner.ViewModel
{
    /// <summary>
    /// 上傳參數確認視窗
    /// </summary>
    internal class UploadConfirmWindow : ConfirmWindow
    {
        /// <summary>
        /// 建構子
        /// </summary>
        public UploadConfirmWindow(string language)
            : base(
                  language == "English" ?
                  "Upload Parameters" :
                  language == "TraditionalChinese" ?
                  "上傳參數" :
                  language == "SimplifiedChinese" ?
                  "更新参数" : null,
                  language == "English" ?
                  "Upload the parameters to device?" :
                  language == "TraditionalChinese" ?
                  "更新目前參數至條碼機?" :
                  language == "SimplifiedChinese" ?
                  "更新目前参数至条码机?" : null,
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
