namespace Obledex.CodeScanner.Model
{
    /// <summary>
    /// 參數樹的節點
    /// </summary>
    public interface INode : IDescriptable
    {
        /// <summary>
        /// 階層深度
        /// </summary>
        int Depth { get; }

        /// <summary>
        /// 顯示等級
        /// </summary>
        Visibility Visibility { get; }

        /// <summary>
        /// 在目前顯示等級下是否顯示
        /// </summary>
        bool IsVisible { get; }

        /// <summary>
        /// 是否可用
        /// </summary>
        bool IsAvailable { get; }
    }
}
