using System.Collections.Generic;

namespace Obledex.CodeScanner.Model
{
    /// <summary>
    /// 參數分類
    /// </summary>
    public interface ICategory : INode
    {
        /// <summary>
        /// 完整名稱
        /// </summary>
        string FullName { get; }

        /// <summary>
        /// 指定顯示等級以下(含)的節點
        /// </summary>
        IEnumerable<INode> GetNodes(Visibility imposedVisibility);

        /// <summary>
        /// 目前顯示等級下的節點
        /// </summary>
        IEnumerable<INode> Nodes { get; }

        /// <summary>
        /// 所有子參數與含參數的子分類
        /// </summary>
        IEnumerable<INode> ChildNodes { get; }

        /// <summary>
        /// 所有含參數的子分類
        /// </summary>
        IEnumerable<ICategory> ChildCategories { get; }

        /// <summary>
        /// 目前顯示等級下的參數
        /// </summary>
        IEnumerable<INode> Parameters { get; }
    }
}
