/*
 * Holds no state or behavior; only a parameterless constructor is defined.
 */
using Obledex.CodeScanner.Model;
namespace Obledex.CodeScanner.ViewModel
{
    /// <summary>
    /// 參數編輯器
    /// </summary>
    internal class SettingsEditor
    {
        #region Ignored
        public SettingsEditor()
        {
        }
        #endregion
    }
}
