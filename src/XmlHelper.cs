/*
 * Maps objects to and from XML element attributes by reflection and runs XPath lookups over an
 * XmlDocument. UpdateNode writes each property marked with CustomPropertyAttribute as a string
 * attribute, named by the attribute's Name or else the property name. InitObject reads the same
 * attributes back through Enum.Parse or Convert.ChangeType, so writing and reading must use the
 * same type T for a round trip. AddChildNode creates an element under a parent, fills it through
 * UpdateNode and then sets its roleID attribute. The FindNode overloads and GetChildNode build
 * their XPath expressions from the arguments by string formatting.
 */
using System;
using System.Xml;
using System.Reflection;

namespace BelvaLix.Membership
{
    class XmlHelper
    {
        #region 节点和属性

        /// <summary>
        /// 添加子结点
        /// </summary>
        /// <typeparam name="T">需要保存到xml数据的类</typeparam>
        /// <param name="parentNode">父结点</param>
        /// <param name="info">需要保存到xml数据的类</param>
        /// <param name="nodeName">新建的结点名称</param>
        public static void AddChildNode<T>(XmlNode parentNode, T info, string nodeName) where T : RoleInfo
        {
            // The element is created in the parent's own document, as XmlNode requires, and is
            // appended before its attributes are filled.
            XmlNode element = parentNode.OwnerDocument.CreateElement(nodeName);
            parentNode.AppendChild(element);
            UpdateNode<T>(element, info);

            // roleID is written after UpdateNode, so it replaces any value a marked property wrote
            // under that same name.
            XmlAttribute attribute = element.Attributes["roleID"];
            if (attribute == null)
            {
                attribute = element.OwnerDocument.CreateAttribute("roleID");
                element.Attributes.Append(attribute);
            }
            attribute.Value = info.RoleID;
        }

        /// <summary>
        /// 更新属性值。它将对象info的属性值全部保存到相应的结点属性中。
        /// </summary>
        /// <typeparam name="T">需要保存到xml数据的类</typeparam>
        /// <param name="node">需要更新属性值的结点</param>
        /// <param name="info">需要保存到xml数据的类</param>
        public static void UpdateNode<T>(XmlNode node, T info)
        {
            // Uses typeof(T) rather than info.GetType(), so when a derived object is passed as its
            // base type, properties declared only on the derived class are skipped.
            Type type = typeof(T);
            PropertyInfo[] properties = type.GetProperties();

            foreach (PropertyInfo item in properties)
            {
                if (Attribute.IsDefined(item, typeof(CustomPropertyAttribute)))
                {
                    CustomPropertyAttribute customProp =
                        (CustomPropertyAttribute)Attribute.GetCustomAttribute(
                        item, typeof(CustomPropertyAttribute));

                    // An empty or null Name on the attribute falls back to the property's own
                    // name.
                    string attrName = string.Empty;
                    if (string.IsNullOrEmpty(customProp.Name))
                    {
                        attrName = item.Name;
                    }
                    else
                    {
                        attrName = customProp.Name;
                    }

                    // Reuses an existing attribute or creates one, so repeated calls update values
                    // in place instead of adding duplicates. A null property value is written as
                    // an empty string.
                    XmlAttribute attribute = node.Attributes[attrName];
                    if (attribute == null)
                    {
                        attribute = node.OwnerDocument.CreateAttribute(attrName);
                        node.Attributes.Append(attribute);
                    }

                    //把对象的值保存到xml数据的当前结点中。
                    attribute.Value = Convert.ToString(item.GetValue(info, null));
                }
            }
        }

        /// <summary>
        /// 初始化对象。在读取xml数据后，创建对象，然后调用此方法。
        /// </summary>
        /// <typeparam name="T">需要初始化的类</typeparam>
        /// <param name="node">存储数据的结点</param>
        /// <param name="info">需要初始化的类</param>
        public static void InitObject<T>(XmlNode node, T info)
        {
            Type type = typeof(T);
            PropertyInfo[] properties = type.GetProperties();

            foreach (PropertyInfo item in properties)
            {
                if (Attribute.IsDefined(item, typeof(CustomPropertyAttribute)))
                {
                    CustomPropertyAttribute customProp =
                        (CustomPropertyAttribute)Attribute.GetCustomAttribute(
                        item, typeof(CustomPropertyAttribute));

                    string attrName = string.Empty;
                    if (string.IsNullOrEmpty(customProp.Name))
                    {
                        attrName = item.Name;
                    }
                    else
                    {
                        attrName = customProp.Name;
                    }
                    // A missing attribute leaves the property at whatever value info already had.
                    XmlAttribute attribute = node.Attributes[attrName];
                    if (attribute != null)
                    {
                        // Enum.Parse accepts either the member name, which is what UpdateNode
                        // writes for an enum, or its number.
                        if (item.PropertyType.IsEnum)
                        {
                            item.SetValue(info, Enum.Parse(item.PropertyType, attribute.Value), null);
                        }
                        else
                        {
                            // Convert.ChangeType throws when the text cannot be converted to the
                            // property's type.
                            item.SetValue(info,
                                Convert.ChangeType(attribute.Value, item.PropertyType), null);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 删除结点
        /// </summary>
        /// <param name="node">需要删除的结点</param>
        public static void DeleteNode(XmlNode node)
        {
            // The node must have a parent to be removed.
            node.ParentNode.RemoveChild(node);
        }
        #endregion

        public static XmlNodeList GetChildNode(XmlNode node, int deep)
        {
            // Zero or a negative depth returns null rather than an empty list.
            if (deep <= 0)
            {
                return null;
            }

            // ChildNodes includes text and comment nodes, while the deeper query below returns
            // elements only.
            if (deep == 1)
            {
                return node.ChildNodes;
            }
            else
            {
                // Down to deep levels: fewer element ancestors than the node's depth plus deep.
                int depth = 0;
                // depth counts the node itself and every ancestor, including the document node.
                // For an element directly under the root element, depth is 2 while the element has
                // 1 element ancestor. With deep 2 the limit is 4, which keeps its children (2
                // element ancestors) and grandchildren (3).
                for (XmlNode p = node; p.ParentNode != null; p = p.ParentNode) depth++;
                //xpath语法在此 http://www.w3school.com.cn/xpath/xpath_functions.asp
                return node.SelectNodes(string.Format("descendant::*[count(ancestor::*) < {0}]", depth + deep));
            }
        }

        /// <summary>
        /// 查找节点
        /// </summary>
        /// <param name="doc">XML文档</param>
        /// <param name="nodeName">节点名称</param>
        /// <param name="xmlPath">查找起点的XPath路径</param>
        /// <returns>返回符合要求的节点</returns>
        public static XmlNodeList FindNode(XmlDocument doc,
            string nodeName, string xmlPath)
        {
            //xpath语法在此 http://www.w3school.com.cn/xpath/xpath_functions.asp
            return doc.SelectNodes(
                string.Format("{1}/descendant::{0}", nodeName, xmlPath));
        }

        public static XmlNode FindNode(XmlDocument doc,
            string attributeName, string value, string xmlPath)
        {
            return doc.SelectSingleNode(
                string.Format("{2}/descendant::*[@{0}='{1}']",
                    attributeName, value, xmlPath));
        }

        /// <summary>
        /// Same as the overload above, but only elements named xmlName are considered.
        /// </summary>
        public static XmlNode FindNode(XmlDocument doc, string xmlName,
            string attributeName, string value, string xmlPath)
        {
            return doc.SelectSingleNode(string.Format("{3}/descendant::{2}[@{0}='{1}']",
                attributeName, value, xmlName, xmlPath));
        }

        /// <summary>
        /// Runs the given XPath unchanged and returns the first match or null.
        /// </summary>
        public static XmlNode FindNode(XmlDocument doc, string xpath)
        {
            return doc.SelectSingleNode(xpath);
        }

        #region 属性

        /// <summary>
        /// 取出属性值。
        /// </summary>
        /// <param name="node">包含属性的结点</param>
        /// <param name="attributeName">属性名</param>
        public static string GetAttributeValue(XmlNode node, string attributeName)
        {
            // A missing attribute returns an empty string, so callers cannot tell it apart from an
            // attribute that is present but empty.
            XmlAttribute attribute = node.Attributes[attributeName];
            if (attribute != null)
            {
                return attribute.Value;
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// 设置属性值。
        /// 如果属性不存在，就自动添加；
        /// 如果属性已经存在，就自动更新。
        /// </summary>
        /// <param name="node">包含属性的结点</param>
        /// <param name="attributeName">属性名</param>
        /// <param name="value">属性值</param>
        public static void SetAttributeValue(XmlNode node, string attributeName, string value)
        {
            //查找属性，如果属性不存在，则自动创建属性
            //如果属性已经存在则自动更新属性值。
            XmlAttribute attribute = node.Attributes[attributeName];
            // Follows the same create-if-missing rule as UpdateNode, so setting an existing name
            // overwrites its value.
            if (attribute == null)
            {
                attribute = node.OwnerDocument.CreateAttribute(attributeName);
                node.Attributes.Append(attribute);
            }
            attribute.Value = value;
        }

        /// <summary>
        /// 删除结点
        /// </summary>
        /// <param name="node">需要删除的结点</param>
        public static void RemoveNode(XmlNode node)
        {
            // Like DeleteNode, this needs the node to have a parent.
            node.ParentNode.RemoveChild(node);
        }
        #endregion
    }
}
