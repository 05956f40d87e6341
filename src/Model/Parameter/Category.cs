/*
 * Builds one level of a parameter tree from an XML group node and serves filtered views of it. The
 * constructor reads the feature names listed as pFeature children of the group's first child. For
 * each name it finds the first sibling whose Name attribute matches, which becomes a typed
 * parameter, or whose Comment attribute matches, which becomes a nested Category built
 * recursively. The nodes list keeps both kinds in pFeature order, while parameters and categories
 * keep each kind apart. Every query property re-filters on visibility each time it is read.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using System.Linq;

namespace Obledex.CodeScanner.Model
{
    /// <summary>
    /// 參數分類
    /// </summary>
    internal class Category : Node, ICategory
    {
        /// <summary>
        /// 父類別
        /// </summary>
        private ICategory parent;
        /// <summary>
        /// 參數群
        /// </summary>
        private List<INode> nodes = new List<INode>();
        /// <summary>
        /// 參數群
        /// </summary>
        private List<INode> parameters = new List<INode>();
        /// <summary>
        /// 分類群
        /// </summary>
        private List<ICategory> categories = new List<ICategory>();

        /// <summary>
        /// 建構子
        /// </summary>
        /// <param name="parameterSetting">參數設定檔</param>
        public Category(ICategory parent, XmlNode groupNode, IParameterSetting parameterSetting)
            : base(parent, groupNode.FirstChild, groupNode, parameterSetting)
        {
            // Kept so FullName can prefix the parent's path. A root category gets null here and
            // has no prefix.
            this.parent = parent;
            // The handler stays attached to parameterSetting. After each language switch it
            // re-raises the four name properties so bound views re-read the text for the new
            // language.
            parameterSetting.LanguageSwitched += delegate
            {
                RaisePropertyChangedEvent("FullName");
                RaisePropertyChangedEvent("DisplayName");
                RaisePropertyChangedEvent("ToolTip");
                RaisePropertyChangedEvent("Description");
            };
            // 功能列表
            var features = new List<string>();
            // 取得設計碼對應的功能名稱
            foreach (XmlNode node in groupNode.FirstChild.ChildNodes)
            {
                // Only pFeature children declare features, and their order becomes the order of
                // nodes. Other children of the descriptor are skipped.
                if (node.Name == "pFeature")
                {
                    features.Add(node.InnerText);
                }
            }
            // 找尋所有描述檔中的群組
            foreach (var feature in features)
            {
                // 找尋所有描述檔中的節點
                foreach (XmlNode node in groupNode.ChildNodes)
                {
                    // 參數列表
                    if (feature == node.Attributes["Name"]?.Value)
                    {
                        // The element name chooses the parameter class. Each new parameter goes
                        // into both parameters and nodes. An unrecognised element throws and
                        // aborts construction of this category and of any category above it that
                        // is still being built.
                        switch (node.Name)
                        {
                            // 型態為布林值
                            case "Boolean":
                                {
                                    var param = new BooleanParameter(this, node, groupNode, parameterSetting);
                                    parameters.Add(param);
                                    nodes.Add(param);
                                    break;
                                }
                            // 型態為列舉
                            case "Enumeration":
                                {
                                    var param = new EnumParameter(this, node, groupNode, parameterSetting);
                                    parameters.Add(param);
                                    nodes.Add(param);
                                    break;
                                }
                            // 型態為整數
                            case "Integer":
                                {
                                    var param = new IntegerParameter(this, node, groupNode, parameterSetting);
                                    parameters.Add(param);
                                    nodes.Add(param);
                                    break;
                                }
                            // 型態為字串
                            case "String":
                                {
                                    var param = new StringParameter(this, node, groupNode, parameterSetting);
                                    parameters.Add(param);
                                    nodes.Add(param);
                                    break;
                                }
                            // 型態為字元
                            case "WChar":
                                {
                                    var param = new WCharParameter(this, node, groupNode, parameterSetting);
                                    parameters.Add(param);
                                    nodes.Add(param);
                                    break;
                                }
                                // 未知的型態
                            default:
                                throw new InvalidOperationException("unknown pFeature type");
                        }
                        // Stops the search at the first match. If two siblings carry the same
                        // Name, only the earlier one is used and the feature produces a single
                        // node.
                        break;
                    }
                    // 分類列表
                    else if (feature == node.Attributes["Comment"]?.Value)
                    {
                        // A nested group is classified by the element name of its first child, and
                        // only "Category" is accepted. The Name test runs first, so a node
                        // matching on both attributes becomes a parameter.
                        string groupName = node.FirstChild.Name;
                        switch(groupName)
                        {
                            // 型態為分類
                            case "Category":
                                {
                                    // Passes this node as the group, so the child's own first
                                    // child is its descriptor. Passing this as parent makes
                                    // FullName chain, for example "A/B".
                                    var category = new Category(this, node, parameterSetting);
                                    nodes.Add(category);
                                    categories.Add(category);
                                    break;
                                }
                                // 未知的型態
                            default:
                                throw new InvalidOperationException("unknown pFeature type");
                        }
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// 完整名稱
        /// </summary>
        public string FullName => (parent?.FullName != null ? parent.FullName + "/" : "") + DisplayName;
        /// <summary>
        /// 參數清單<br/>
        /// 會根據傳入的顯示等級回傳所有該顯示等級以下(含)的參數
        /// </summary>
        /// <param name="imposedVisibility">顯示等級</param>
        /// <returns>參數清單</returns>
        public IEnumerable<INode> GetNodes(Visibility imposedVisibility)
        {
            // Compares against the level that is passed in rather than the stored IsVisible. The
            // query is lazy, so it reflects node visibility when it is enumerated, not when it is
            // called.
            return nodes.Where(
                (node) => node.Visibility <= imposedVisibility
            );
        }
        /// <summary>
        /// 參數清單<br/>
        /// 會根據已設定的顯示等級回傳所有該顯示等級以下(含)的參數
        /// </summary>
        public IEnumerable<INode> Nodes =>
            nodes.Where((node) => node.IsVisible);
        /// <summary>
        /// 所有顯示等級下(含)的子參數集合
        /// </summary>
        public IEnumerable<INode> ChildNodes
        {
            // Own visible parameters come first. Then, for each visible subcategory with at least
            // one visible node, the subcategory is added as a heading only if it has direct
            // visible parameters, followed by its own flattened result. Example: A holds p1 and B,
            // B holds only C, and C holds p2. A's result is p1, C, p2, and B is left out because
            // it has no parameters of its own.
            get
            {
                // 取得所有顯示等級下的參數
                var result = new List<INode>(Nodes.Where((node) => node is IParameter));
                // 將子分類下的分類名稱(若下層尚未有參數就不能最上層)與參數逐一添入
                foreach (var category in Categories.Where((category) => category.Nodes.Count() > 0))
                {
                    // 若是有子參數就添加分類名稱
                    if(category.Parameters.Count() > 0)
                    {
                        // A category that holds only subcategories is not added as a heading, but
                        // its descendants still follow through the AddRange below.
                        result.Add(category);
                    }
                    // 添加所有下層群組的子參數
                    result.AddRange(category.ChildNodes);
                }
                // Returns a snapshot list. Later visibility changes need a fresh read.
                return result;
            }
        }
        /// <summary>
        /// 目前等級下的分類參數集合
        /// </summary>
        public IEnumerable<ICategory> Categories => 
            categories.Where((category) => category.IsVisible);
        /// <summary>
        /// 所有顯示等級下(含)的子分類集合
        /// </summary>
        public IEnumerable<ICategory> ChildCategories
        {
            // First adds the direct visible subcategories that have visible parameters, then the
            // results of all visible subcategories. Example: A holds B and C, both with
            // parameters, and B holds D with parameters. The result is B, C, D, so all direct
            // children come before any grandchildren.
            get
            {
                // 取得所有顯示等級下的分類
                var result = new List<ICategory>();
                // 將子分類下的分類名稱(若下層尚未有參數就不能最上層)與參數逐一添入
                result.AddRange(
                    Categories.Where(
                        (category) => category.Parameters.Count() > 0
                    )
                );
                // Recurses into every visible subcategory, including those filtered out above. A
                // parameterless category therefore still contributes its descendants.
                foreach (var category in Categories)
                {
                    // 添加所有下層群組的子分類
                    result.AddRange(category.ChildCategories);
                }
                return result;
            }
        }
        /// <summary>
        /// 目前等級下的參數集合
        /// </summary>
        public IEnumerable<INode> Parameters =>
            parameters.Where((parameter) => parameter.IsVisible);
    }
}
