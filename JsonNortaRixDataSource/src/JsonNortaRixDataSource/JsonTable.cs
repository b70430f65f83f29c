/*
 * Turns JSON text into a DataTable, with each element of an array in the JSON as one row.
 * JsonReaderWriterFactory reads the JSON into an XmlDocument whose elements carry a type
 * attribute. FindArrayNode then picks the first element typed array. BuildTree merges every row
 * into one shared TreeNode tree, so a key seen in any row becomes a branch, and each leaf collects
 * that key's values in Values, one slot per row. Build takes the leaves as columns, names them
 * with GetPath and fills one DataRow per array element, leaving a cell empty where that row lacked
 * the key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.Runtime.Serialization.Json;
using System.Data;

namespace JsonNortaRixDataSource
{
    public static class JsonTable
    {
        /// <summary>
        /// One element position shared by all rows. Under an object a child is matched by name
        /// alone, with Index left at 0. Under an array it is matched by name and Index, so the
        /// second element of an array is a separate node from the first.
        /// </summary>
        private class TreeNode
        {
            public string Name;
            /// <summary>
            /// Taken from the element's type attribute, such as object, array, string or number. It
            /// is set by the first row that creates the node and is kept even if later rows hold
            /// another type there.
            /// </summary>
            public string Type;
            public TreeNode Parent;

            /// <summary>
            /// Zero-based position among the siblings of an array; it stays 0 under an object.
            /// </summary>
            public int Index;
            /// <summary>
            /// Null on a leaf. GetColumns turns any node without SubNodes into a column, including
            /// an empty object or array, whose Values stay null and give empty cells.
            /// </summary>
            public List<TreeNode> SubNodes;


            //当Type为value型时，才有Values项
            public List<XmlNode> Values;

            public TreeNode()
            {
                Index = 0;
            }
            public string GetDisplayName()
            {
                string result = this.Name;
                // Elements named "item" or "rows", and the text of a plain value, add nothing to
                // the column path, so array elements take their parent's name.
                if (result.CompareTo("item") == 0 || result.CompareTo("rows") == 0 || result.CompareTo("#text") == 0)
                {
                    //如果节点名称为item，使用父节点名称，并只记录所有item的index
                    return "";
                }
                return this.Name;
            }

            /// <summary>
            /// Joins the ancestors' display names with underscores, skipping empty ones, and
            /// numbers array elements from the second on. For a row {"name":..,"tags":["a","b"]}
            /// the columns are name, tags and tags2, and a field id inside that second element
            /// would be tags2_id.
            /// </summary>
            public string GetPath()
            {
                string result = this.GetDisplayName(); ;
                if (this.Parent != null)
                {
                    string prefix = this.Parent.GetPath();
                    if (!string.IsNullOrEmpty(prefix))
                    {
                        if (!string.IsNullOrEmpty(result))
                        {
                            result = prefix + "_" + result;
                        }
                        else
                        {
                            result = prefix;
                        }
                    }
                }

                //如果Index元素存在
                if (Index > 0)
                {
                    result += (Index + 1).ToString();
                }

                return result;
            }

            //查找name指定的子节点，index为元素排位（基数为0）
            public TreeNode GetNode(string name, int index)
            {
                // Returns null when there are no children or none matches, which tells BuildTree
                // to create the node.
                if (SubNodes == null)
                {
                    return null;
                }
                else
                {
                    foreach (TreeNode subNode in SubNodes)
                    {
                        if ((subNode.Name.CompareTo(name) == 0) && (subNode.Index == index))
                        {
                            return (subNode);
                        }
                    }
                    return null;
                }
            }
            //Leaf node, return self
            public TreeNode[] GetColumns()
            {
                // Collects leaves depth-first in the order they were first added across all rows,
                // so column order follows first appearance rather than any single row.
                List<TreeNode> result = new List<TreeNode>();
                if (SubNodes != null)
                {
                    foreach (TreeNode node in SubNodes)
                    {
                        result.AddRange(node.GetColumns());
                    }
                }
                else
                {
                    result.Add(this);
                }

                return result.ToArray();
            }

            public bool IsValueType()
            {
                if (string.IsNullOrEmpty(this.Type))
                    return false;
                else
                {
                    string type = this.Type;
                    if (type == "number" ||
                       type == "string" ||
                       type == "boolean" ||
                       type == "null")
                    {
                        return true;
                    }
                }
                return false;
            }

            public bool IsArrayType()
            {
                // Type is null for nodes without a type attribute; those are no arrays.
                if (JsonTable.ARRAY_TYPE.CompareTo(this.Type) == 0)
                    return true;
                else
                    return false;
            }
        }
        private const string ARRAY_TYPE = "array";
        private const string ROOT_TYPE = "root";

        /// <summary>
        /// The reader maps JSON onto XML. The top level becomes an element named root, object keys
        /// become child elements and array elements become elements named item, each with a type
        /// attribute. Invalid JSON makes Load throw.
        /// </summary>
        private static XmlDocument ConvertToXML(string jsonData)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(jsonData);
            var quotas = new XmlDictionaryReaderQuotas();

            XmlDictionaryReader jsonReader = JsonReaderWriterFactory.CreateJsonReader(bytes, quotas); //把JSON数据转化为XmlReader   
            XmlDocument xml = new XmlDocument();
            xml.Load(jsonReader);
            // .NET throws on input with no root element (empty or unreadable JSON); Mono's loader
            // leaves DocumentElement null instead, so throw as .NET does.
            if (xml.DocumentElement == null)
            {
                throw new XmlException("Root element is missing.");
            }

            return xml;
        }

        /// <summary>
        /// Null input gives a table with no columns, and so does JSON without any array. Text that
        /// starts with a quote is wrapped as an object body, so "a":[1,2] becomes {"a":[1,2]}.
        /// </summary>
        public static DataTable Build(string data)
        {
            DataTable result = new DataTable();
            if (data != null)
            {

                if(data.StartsWith("\""))
                {
                    data = "{" + data + "}";
                }

                // Only this first array becomes rows. An array nested inside a row is spread into
                // numbered columns instead.
                XmlNode refNode = FindArrayNode(ConvertToXML(data).DocumentElement);

                if (refNode != null)
                {
                    TreeNode rootNode = new TreeNode();
                    rootNode.Name = "";
                    rootNode.Type = ROOT_TYPE;
                    rootNode.Parent = null;

                    int rowNum = 0;
                    //rootNode每行转换为新的元素
                    foreach (XmlNode rowNode in refNode.ChildNodes)
                    {
                        BuildTree(rowNode, rootNode, rowNum);
                        rowNum++;
                    }

                    //树状结构转换为table结构
                    TreeNode[] columns = rootNode.GetColumns();

                    //添加列标题
                    foreach (TreeNode column in columns)
                    {
                        // For an array of plain values such as [1,2], the leaf is the text node,
                        // whose path is empty, and DataTable gives a column with an empty name a
                        // default name.
                        result.Columns.Add(column.GetPath());
                    }

                    //添加行 填充值
                    for (int rowIndex = 0; rowIndex <= rowNum - 1; ++rowIndex)
                    {
                        DataRow row = result.NewRow();
                        for (int lastColumnIndex = columns.Length - 1, columnIndex = 0; columnIndex <= lastColumnIndex; ++columnIndex)
                        {
                            TreeNode column = columns[columnIndex];
                            // Values is shorter than the row count when later rows lacked this
                            // key, and it is null for an empty object or array. Such cells, and
                            // the null padding entries, stay DBNull.
                            if (column.Values != null && column.Values.Count > rowIndex)
                            {
                                XmlNode value = column.Values[rowIndex];
                                if (value != null)
                                {
                                    // A JSON null gives an empty string here, not DBNull.
                                    row[columnIndex] = value.InnerText;
                                }
                            }
                        }
                        result.Rows.Add(row);
                    }
                }
            }

            return result;
        }
        //rowNode: 行节点；t树节点；
        private static void BuildTree(XmlNode rowNode, TreeNode t, int rowNum)
        {
            // Finds or creates the TreeNode under t for each child element. Objects and arrays are
            // recursed into, while scalar values are appended to the leaf's Values at position
            // rowNum. siblingIndex only advances when t is an array, so array elements map to
            // separate nodes by position.
            int siblingIndex = 0;
            //当前节点类型
            bool arrayTypeFlag = t.IsArrayType();

            //列节点递归添加值
            foreach (XmlNode columnNode in rowNode.ChildNodes)
            {
                //column节点名称
                string name = columnNode.Name;
                //在树结构中查找行节点名称的子节点  
                TreeNode node = t.GetNode(name, siblingIndex);
                //若column节点不存在，新增一个节点并挂载到t节点下
                if (node == null)
                {
                    node = new TreeNode();
                    node.Name = name;
                    node.Parent = t;
                    node.Index = siblingIndex;
                    node.Type = GetNodeType(columnNode);

                    if (t.SubNodes == null)
                    {
                        t.SubNodes = new List<TreeNode>();
                    }
                    t.SubNodes.Add(node);
                }

                //非值类型递归添加下级值
                if (!node.IsValueType())
                {
                    BuildTree(columnNode, node, rowNum);
                }
                else
                {
                    //存储该元素的值，rowNum为当前行号,每个节点会有一个values
                    if (node.Values == null)
                    {
                        node.Values = new List<XmlNode>();
                    }

                    //若值表长度<当前行号，前面补空，使其每行的元素个数相同
                    while (rowNum > node.Values.Count)
                    {
                        // If a key first appears in row 2, Values gets nulls at 0 and 1, and the
                        // value lands at index 2.
                        node.Values.Add(null);
                    }

                    //添加column节点值
                    node.Values.Add(columnNode);
                }

                //为每个列添加编号 ，表示具体个或者第几列
                if (arrayTypeFlag)
                {
                    siblingIndex++;
                }
            }
        }

        /// <summary>
        /// Returns null for null input and for elements without a type attribute; callers treat
        /// null as neither array nor scalar value.
        /// </summary>
        private static string GetNodeType(XmlNode n)
        {
            //获取节点类型
            // The text of a plain value (an array element such as 1 in [1,2]) takes its element's type.
            if (n is XmlText)
            {
                return GetNodeType(n.ParentNode);
            }
            if ((((n != null) ? n.Attributes : null) != null))
            {
                XmlNode type = n.Attributes.GetNamedItem("type");
                if (type != null)
                {
                    return type.InnerText;
                }
            }
            return null;
        }

        //寻找数组节点
        private static XmlNode FindArrayNode(XmlNode n)
        {
            // Checks the node before its children, so a top-level JSON array is returned at once;
            // otherwise it returns the first array in document order.
            string nodeType = GetNodeType(n);
            if (nodeType != null && nodeType.CompareTo(ARRAY_TYPE) == 0)
            {
                return n;
            }
            else
            {
                if (n != null)
                {
                    //依次查找所有数组节点
                    foreach (XmlNode child in n.ChildNodes)
                    {
                        XmlNode arrayNode = FindArrayNode(child);
                        if (arrayNode != null)
                        {
                            return arrayNode;
                        }
                    }
                }
            }
            return null;
        }
    }
}
