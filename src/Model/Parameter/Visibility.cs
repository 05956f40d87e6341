namespace Obledex.CodeScanner.Model
{
    /// <summary>
    /// 顯示等級
    /// </summary>
    public enum Visibility
    {
        /// <summary>
        /// 未設定
        /// </summary>
        Undefined,
        /// <summary>
        /// 常用
        /// </summary>
        Beginner,
        /// <summary>
        /// 進階
        /// </summary>
        Expert,
        /// <summary>
        /// 專家
        /// </summary>
        Guru,
        /// <summary>
        /// 不顯示
        /// </summary>
        Invisible
    }
}
