/*
 * Holds no state or behavior; only a parameterless constructor is defined.
 */
namespace Obledex.CodeScanner.ViewModel
{
    /// <summary>
    /// 指令發送器
    /// </summary>
    internal class CommandSender
    {
        #region Ignored
        public CommandSender()
        {
        }
        #endregion
    }
}
