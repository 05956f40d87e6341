using System;

namespace Obledex.CodeScanner.Model
{
    /// <summary>
    /// 參數設定：語系與顯示等級
    /// </summary>
    public interface IParameterSetting
    {
        /// <summary>
        /// 語系
        /// </summary>
        string Language { get; }

        /// <summary>
        /// 顯示等級
        /// </summary>
        Visibility ParameterVisibility { get; }

        /// <summary>
        /// 語系切換事件
        /// </summary>
        event EventHandler LanguageSwitched;
    }
}
