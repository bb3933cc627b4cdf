/*
 * Keeps role records and user-role links in SQL Server through stored procedures. The role
 * hierarchy lives in an XML file, where each role is a role element with a roleID attribute nested
 * under its parent, beneath /membership/roles. Doc loads that file once per provider instance, and
 * each hierarchy change edits the cached document before SaveXmlDocument writes all of it back, so
 * both need HttpContext.Current. Add and Update run their stored procedure before touching the
 * XML, so a SQL failure leaves the file unchanged. Deleting or detaching a role lifts its children
 * to the top of the roles node instead of removing them.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using System.Configuration;
using System.Web;
using System.Xml;
namespace BelvaLix.Membership
{
    public class SqlXmlRoleProvider:RoleProvider
    {
        #region fields
        /// <summary>
        /// The path of the roles container, the element name of each role, and the attribute
        /// holding its id; the XmlHelper.FindNode lookups below are built from these three.
        /// </summary>
        private const string ConfigPath = "/membership/roles";
        private const string NodeName = "role";
        private const string RoleID = "roleID";
        #endregion
        #region properties
        private string ConnectionString
        {
            // Settings.ConnectionString holds a connection-string name, not the string itself. If
            // that name is not in the connectionStrings section, the indexer returns null and this
            // getter throws NullReferenceException.
            get { return ConfigurationManager.ConnectionStrings[Settings.ConnectionString].ConnectionString; }
        }
        private XmlDocument _doc;
        /// <summary>
        /// roles.xml文档
        /// </summary>
        private XmlDocument Doc
        {
            get
            {
                if (_doc == null)
                {
                    // The document is built once and cached in _doc. Edits made to the file by
                    // anything else after the first read are not seen, and the next save
                    // overwrites them.
                    _doc = new XmlDocument();
                    // A file that is missing or cannot be parsed gives way to the document as loaded
                    // so far, and the finally block adds a membership root and a roles node.
                    try
                    {
                        //加载
                        _doc.Load(HttpContext.Current.Server.MapPath(Settings.ConfigFile));
                    }
                    catch (System.IO.FileNotFoundException) { }
                    catch (XmlException) { }
                    finally
                    {
                        //检查文档是否存在根节点
                        if (_doc.DocumentElement == null || _doc.DocumentElement.Name != "membership")
                        {
                            // When nothing was loaded, this gives the document the membership root
                            // that ConfigPath starts from.
                            _doc.AppendChild(_doc.CreateElement("membership"));
                        }
                        //检查文档是否存在roles节点
                        if (XmlHelper.FindNode(_doc, ConfigPath) == null)
                        {
                            XmlNode node = _doc.CreateElement("roles");
                            // Adds the roles container under the root, so later callers can rely
                            // on FindNode(Doc, ConfigPath) finding it.
                            _doc.DocumentElement.AppendChild(node);
                        }
                    }
                }
                return _doc;
            }
        }
        #endregion
        #region private methods
        /// <summary>
        /// 保存xml文档
        /// </summary>
        private void SaveXmlDocument()
        {
            // Writes the whole cached document back to the same mapped path it was loaded from,
            // replacing the file's contents.
            Doc.Save(HttpContext.Current.Server.MapPath(Settings.ConfigFile));
        }
        /// <summary>
        /// 检查节点的属性值是否与指定值相同
        /// </summary>
        private static bool HasAttributeValue(XmlNode node, string name, string value)
        {
            // Attributes is null for nodes that are not elements, which counts as no match. A null
            // value is compared as empty text, so it matches an attribute that is present and
            // empty, but not a missing one.
            XmlAttribute attr = node.Attributes == null ? null : node.Attributes[name];
            return attr != null && attr.Value == (value ?? string.Empty);
        }
        #endregion
        public override void Add(RoleInfo info, string parentID)
        {
            // Delegates to the generic overload with T fixed to RoleInfo.
            Add<RoleInfo>(info, parentID);
        }
        /// <summary>
        /// 增加一个角色
        /// </summary>
        /// <param name="info">角色信息</param>
        /// <param name="parentID">父节点</param>
        public override void Add<T>(T info, string parentID)
        {
            // The SQL row gets only RoleID, RoleName and Manager. Manager is read through its
            // getter, so the outer commas are trimmed: managers a and b go in as "a,b".
            SqlParameter[] ps = new SqlParameter[3];
            ps[0] = new SqlParameter("@RoleID", info.RoleID);
            ps[1] = new SqlParameter("@RoleName", info.RoleName);
            ps[2] = new SqlParameter("@Manager", info.Manager);
            SqlHelper.ExecuteNonQuery(ConnectionString, CommandType.StoredProcedure, "AddRole", ps);
            //加入角色
            XmlNode node = XmlHelper.FindNode(Doc, NodeName, RoleID,parentID, ConfigPath);
            // A parentID that matches no role element leaves node null, so the new role is
            // appended directly under the roles container. Example: Add(info, "X") with no role X
            // makes a top-level role.
            if(node==null)
            {
                node = XmlHelper.FindNode(Doc, ConfigPath);
            }
            // The new role element goes under the chosen parent, and the file is saved right
            // after; the SQL call has already run by then.
            XmlHelper.AddChildNode<T>(node, info, NodeName);
            SaveXmlDocument();
        }
        public override void Update(RoleInfo info)
        {
            Update<RoleInfo>(info);
        }
        public override void Update<T>(T info)
        {
            // ChangeRole receives only the id and the name; Manager is not passed here.
            SqlParameter[] ps = new SqlParameter[2];
            ps[0] = new SqlParameter("@RoleID", info.RoleID);
            ps[1] = new SqlParameter("@RoleName", info.RoleName);
            SqlHelper.ExecuteNonQuery(ConnectionString, CommandType.StoredProcedure, "ChangeRole", ps);

            // The node is found by info.RoleID, and its contents are refreshed from info before
            // the whole file is saved.
            XmlNode node = XmlHelper.FindNode(Doc, NodeName,RoleID, info.RoleID,ConfigPath);
            XmlHelper.UpdateNode(node, info);
            SaveXmlDocument();
        }

        /// <summary>
        /// 获得一个角色
        /// </summary>
        /// <param name="roleID">角色编号</param>
        /// <returns>RoleInfo角色信息</returns>
        public override RoleInfo GetRole(string roleID)
        {
            // Columns are read by position: 0 is the numeric id, 1 the roleID, 2 the name and 3
            // the manager text. A NULL in any of them makes GetInt32 or GetString throw.
            using (SqlDataReader dr = SqlHelper.ExecuteReader(ConnectionString, CommandType.StoredProcedure, "GetRole", new SqlParameter("@RoleID", roleID)))
            {
                if (dr.Read())
                {
                    return new RoleInfo(dr.GetInt32(0), dr.GetString(1), dr.GetString(2), dr.GetString(3));
                }
            }
            // No row means null; the XML file is not consulted.
            return null;
        } 
        /// <summary>
        /// 获得当前节点的详细信息
        /// </summary>
        /// <typeparam name="T">当前节点类型</typeparam>
        /// <param name="roleID">角色编号</param>
        /// <returns>
        /// 包括Role表 和 xml文件的详细信息的对象
        /// </returns>
        public override T GetRole<T>(string roleID)
        {
            return GetRoleDetail<T>(roleID);
        }
        private T GetRoleDetail<T>(string roleID) where T : RoleInfo
        {
            Type t = typeof(T);
            // T is instantiated by reflection from its own assembly by full name, which needs a
            // public parameterless constructor.
            T result = (T)(t.Assembly.CreateInstance(t.FullName));
            using (SqlDataReader dr = SqlHelper.ExecuteReader(ConnectionString, CommandType.StoredProcedure, "GetRole", new SqlParameter("@RoleID", roleID)))
            {
                if (dr.Read())
                {
                    result.ID = dr.GetInt32(0);
                    result.RoleID = dr.GetString(1);
                    result.RoleName = dr.GetString(2);
                    // Manager goes through the setter, which wraps the text in commas: "a,b" is
                    // stored as ",a,b,".
                    result.Manager= dr.GetString(3);
                }
                else
                {
                    // A role missing from SQL gives null, even if it still has an XML node.
                    return null;
                }
            }
            XmlNode node = XmlHelper.FindNode(Doc,NodeName, RoleID,roleID, ConfigPath);
            // After the SQL columns are set, XmlHelper.InitObject fills result from the role's XML
            // node. That node is null when the role exists only in SQL.
            XmlHelper.InitObject(node, result);
            return result;
        }

        /// <summary>
        /// 删除一个角色
        /// </summary>
        /// <param name="roleID">角色编号</param>
        public override void Delete(string roleID)
        {
            //关联的用户将自动删除
            SqlHelper.ExecuteNonQuery(ConnectionString, CommandType.StoredProcedure, "Deleterole", new SqlParameter("@RoleID", roleID));
            // The SQL delete has already run. If the role has no XML node, the method returns
            // below without saving the file.
            XmlNode node = XmlHelper.FindNode(Doc,NodeName, RoleID, roleID, ConfigPath);
            XmlNode root = XmlHelper.FindNode(Doc, ConfigPath);
            if (node == null) return;
            //将子角色全部归并至根节点
            while (node.FirstChild != null)
            {
                // AppendChild moves an existing node, so each pass takes the first child away, and
                // the loop ends when none is left. Example: deleting B in roles>A>B>(C,D) makes C
                // and D direct children of roles, not of A.
                root.AppendChild(node.FirstChild);
            }
            // Only the now-empty element is removed; the moved children keep their own subtrees
            // under the roles container.
            XmlHelper.DeleteNode(node);
            SaveXmlDocument();
        }
        

        /// <summary>
        /// 获取所有角色列表
        /// </summary>
        /// <returns>List&lt;RoleInfo&gt;类型，所有角色列表</returns>
        public override List<RoleInfo> GetRoles()
        {
            // Reads roles only from SQL, in the procedure's row order; the XML hierarchy plays no
            // part here.
            List<RoleInfo> result = new List<RoleInfo>();
            using (SqlDataReader dr = SqlHelper.ExecuteReader(ConnectionString, CommandType.StoredProcedure, "GetRoles", null))
            {
                while (dr.Read())
                {
                    result.Add(new RoleInfo(dr.GetInt32(0), dr.GetString(1), dr.GetString(2),dr.GetString(3)));
                }
            }
            return result;
        }

        /// <summary>
        /// 获得一个角色的子角色
        /// </summary>
        /// <param name="roleID">角色编号</param>
        /// <returns>List&lt;RoleInfo&gt;类型，角色的子角色</returns>
        public override List<RoleInfo> GetChildRoles(string roleID)
        {
            List<RoleInfo> result = new List<RoleInfo>();
            // Depth 1: the direct children only.
            string[] roleIds = GetChildRoles(roleID,1);
            for (int i = 0; i < roleIds.Length; i++)
            {
                // Each child id costs one more GetRole query. A child present in the XML but
                // missing from SQL adds a null entry to the list.
                result.Add(GetRole(roleIds[i]));
            }
            return result;
        }

        /// <summary>
        /// 获得用户的角色列表
        /// </summary>
        /// <param name="userID">用户编号</param>
        /// <returns>List&lt;RoleInfo&gt;类型，用户角色列表</returns>
        public override List<RoleInfo> GetUserRoles(string userID)
        {
            // GetUserRoles returns no numeric id, so the columns start at roleID (0 roleID, 1
            // name, 2 manager) and ID is set to -1.
            List<RoleInfo> roles = new List<RoleInfo>();
            using (SqlDataReader dr = SqlHelper.ExecuteReader(ConnectionString, CommandType.StoredProcedure, "GetUserRoles", new SqlParameter("@UserID", userID)))
            {
                while (dr.Read())
                {
                    roles.Add(new RoleInfo(-1, dr.GetString(0), dr.GetString(1),dr.GetString(2)));
                }
            }
            return roles;
        }
        /// <summary>
        /// 获得角色中的用户
        /// </summary>
        /// <param name="roleID">角色编号</param>
        /// <returns>List&lt;UserInfo&gt;类型 角色中的用户列表</returns>
        public override List<UserInfo> GetRoleUsers(string roleID)
        {
            // Columns are read by name. A NULL value becomes an empty string, because DBNull
            // converts to empty text.
            List<UserInfo> users = new List<UserInfo>();
            using (SqlDataReader dr = SqlHelper.ExecuteReader(ConnectionString, CommandType.StoredProcedure, "GetRoleUsers", new SqlParameter("@RoleID", roleID)))
            {
                while (dr.Read())
                {
                    UserInfo info = new UserInfo();
                    info.UserID = dr["UserID"].ToString();
                    info.Name = dr["Name"].ToString();
                    users.Add(info);
                }
            }
            return users;
        }

        /// <summary>
        /// 更加属性名查找角色列表
        /// </summary>
        /// <param name="propertyName">节点属性名</param>
        /// <param name="value">节点属性值</param>
        /// <returns>List&lt;string&gt;类型 符合条件的角色的角色编号列表</returns>
        public override List<string> GetRoles(string propertyName, string value)
        {
            List<string> roleIds = new List<string>();
            // Scans every element in the file, including the membership and roles containers, and
            // returns the roleID of each one whose propertyName attribute equals value. Example:
            // ("level","2") returns the ids of all elements with level="2".
            XmlNodeList nodes = Doc.GetElementsByTagName("*");
            foreach (XmlNode node in nodes)
            {
                if (HasAttributeValue(node, propertyName, value) && node.Attributes[RoleID] != null)
                {
                    roleIds.Add(node.Attributes[RoleID].Value);
                }
            }
            return roleIds;
        }

        /// <summary>
        /// 增加一个用户到角色中
        /// </summary>
        /// <param name="userID">用户编号</param>
        /// <param name="roleID">角色编号</param>
        public override void AddUserToRole(string userID, string roleID)
        {
            // Only the SQL link is written; the XML hierarchy is unchanged.
            SqlParameter[] ps = new SqlParameter[2];
            ps[0] = new SqlParameter("@UserID", userID);
            ps[1] = new SqlParameter("@RoleID", roleID);
            SqlHelper.ExecuteNonQuery(ConnectionString, CommandType.StoredProcedure, "AddUserToRole", ps);
        }

        /// <summary>
        /// 从角色中移除用户
        /// </summary>
        /// <param name="userID">用户编号</param>
        /// <param name="roleID">角色编号</param>
        public override void RemoveRoleInUser(string userID, string roleID)
        {
            // Only the SQL link is removed; the role and its XML node stay.
            SqlParameter[] ps = new SqlParameter[2];
            ps[0] = new SqlParameter("@UserID", userID);
            ps[1] = new SqlParameter("@RoleID", roleID);
            SqlHelper.ExecuteNonQuery(ConnectionString, CommandType.StoredProcedure, "RemoveUserInRole", ps);
        }
        /// <summary>
        /// 获得指定角色的所有子角色
        /// </summary>
        /// <param name="parentRoleID">角色编号</param>
        /// <param name="deep">层次，为0表示只获得一层，建议将此设置为足够大的整数</param>
        /// <returns>string[]类型，子角色的编号列表</returns>
        public override string[] GetChildRoles(string parentRoleID, int deep)
        {
            XmlNode n;
            // A null or empty parent means the roles container itself, so the result lists roles
            // counted from the top of the hierarchy.
            if (string.IsNullOrEmpty(parentRoleID))
            {
                n = XmlHelper.FindNode(Doc, ConfigPath);
            }
            else
            {
                n = XmlHelper.FindNode(Doc, NodeName, RoleID, parentRoleID, ConfigPath);
            }
            // An unknown parent id gives an empty array, not an error.
            if (n == null)
            {
                return new string[0];
            }
            // XmlHelper.GetChildNode decides from deep how far below n the search goes.
            XmlNodeList childs = XmlHelper.GetChildNode(n, deep);
            List<string> ids = new List<string>();

            if (childs == null) return new string[0];
            for (int i = 0; i < childs.Count; i++)
            {
                // Every node GetChildNode returns must carry a roleID attribute; otherwise this
                // line throws NullReferenceException.
                ids.Add(childs[i].Attributes[RoleID].Value);
            }
            return ids.ToArray();
        }

        /// <summary>
        /// 获得用户的所有子角色
        /// </summary>
        /// <param name="userID">用户编号</param>
        /// <param name="deep">层次，为0表示只获得一层，建议将此设置为足够大的整数</param>
        /// <returns>string[]类型，指定用户所属角色的所有子角色编号列表</returns>
        public override string[] GetUserRoles(string userID, int deep)
        {
            // Starts from the user's direct roles in SQL and collects only the roles below them in
            // the XML, not the direct roles themselves.
            List<RoleInfo> roles = GetUserRoles(userID);
            //找到roles中每个角色的子角色
            List<string> listRoleID = new List<string>();
            foreach (RoleInfo info in roles)
            {
                // A role that exists in SQL but has no XML node has no child roles.
                XmlNode node = XmlHelper.FindNode(Doc, NodeName,RoleID, info.RoleID, ConfigPath);
                if (node == null) continue;
                XmlNodeList childs = XmlHelper.GetChildNode(node, deep);
                if (childs == null) continue;
                List<string> ids = new List<string>();
                for (int k = 0; k < childs.Count; k++)
                {
                    ids.Add(childs[k].Attributes[RoleID].Value);
                }
                // Ids are appended without removing repeats. Example: a user in both A and its
                // child B, with A>B>C and a deep enough search, gets C twice.
                listRoleID.AddRange(ids);
            }
            return listRoleID.ToArray();
        }
        /// <summary>
        /// 移除指定子角色
        /// </summary>
        /// <param name="parentRoleID">父角色编号</param>
        /// <param name="childRoleID">子角色编号</param>
        public override void RemoveChildRole(string parentRoleID, string childRoleID)
        {
            // Only direct children of the parent are checked, so a deeper descendant with
            // childRoleID is left where it is.
            XmlNode node = XmlHelper.FindNode(Doc,NodeName, RoleID, parentRoleID, ConfigPath);
            if (node == null) return;
            XmlNode n = null;
            foreach (XmlNode child in node.ChildNodes)
            {
                if (child.NodeType == XmlNodeType.Element && child.Name == NodeName && HasAttributeValue(child, RoleID, childRoleID))
                {
                    n = child;
                    break;
                }
            }
            // Nothing is saved when the parent or the direct child is not found.
            if (n == null) return;
            XmlNode nroot = XmlHelper.FindNode(Doc, ConfigPath);
            // The child moves to the top of the roles container together with its own subtree.
            nroot.AppendChild(n);
            SaveXmlDocument();
        }
        /// <summary>
        /// 增加一个子节点
        /// </summary>
        /// <param name="parentRoleID">父角色编号</param>
        /// <param name="childRoleID">子角色编号</param>
        public override void AddChildRole(string parentRoleID, string childRoleID)
        {
            // Both roles must already have XML nodes; otherwise nothing changes and nothing is
            // saved.
            XmlNode node = XmlHelper.FindNode(Doc, NodeName, RoleID, parentRoleID, ConfigPath);
            if (node == null) return;
            XmlNode n = XmlHelper.FindNode(Doc, NodeName, RoleID, childRoleID, ConfigPath);
            if (n == null) return;
            // Moves the child, with its whole subtree, under the parent. If the child is the
            // parent itself or one of its ancestors, XmlNode.AppendChild throws
            // InvalidOperationException.
            node.AppendChild(n);
            SaveXmlDocument();
        }

        /// <summary>
        /// 清空指定角色的子角色
        /// </summary>
        /// <param name="parentRoleID">父角色编号</param>
        public override void ClearChildRoles(string parentRoleID)
        {
            XmlNode node = XmlHelper.FindNode(Doc, NodeName, RoleID, parentRoleID, ConfigPath);
            XmlNode nodeRoot = XmlHelper.FindNode(Doc,ConfigPath);
            if (node == null) return;
            // The children move to the root; the parent role keeps its place.
            while (node.FirstChild != null)
            {
                nodeRoot.AppendChild(node.FirstChild);
            }
            SaveXmlDocument();
        }

        /// <summary>
        /// 获得指定的管理员的（可管理角色）角色列表
        /// </summary>
        /// <param name="userID">用户编号</param>
        /// <returns></returns>
        public override List<RoleInfo> GetManagerRoles(string userID)
        {
            List<RoleInfo> roles = new List<RoleInfo>();
            using (SqlDataReader dr = SqlHelper.ExecuteReader(ConnectionString, CommandType.StoredProcedure, "GetManagerRoles", new SqlParameter("@UserID", userID)))
            {
                while (dr.Read())
                {
                    // Column 0 is skipped and ID is set to -1; roleID, name and manager are read
                    // from columns 1 to 3.
                    roles.Add(new RoleInfo(-1, dr.GetString(1), dr.GetString(2), dr.GetString(3)));
                }
            }
            return roles;
        }
        /// <summary>
        /// 检测当前节点是否是子节点
        /// </summary>
        /// <param name="parentID">父节点</param>
        /// <param name="nodeID">子节点</param>
        /// <returns></returns>
        public override bool IsChild(string parentID, string nodeID)
        {
            // Checks every role element whose roleID equals parentID, so elements sharing that id
            // are each searched.
            foreach (XmlNode parent in Doc.GetElementsByTagName(NodeName))
            {
                if (!HasAttributeValue(parent, RoleID, parentID)) continue;
                // GetElementsByTagName on an element searches all its descendants, so
                // grandchildren count. With A>B>C, IsChild("A","C") is true, while
                // IsChild("A","A") is false unless A sits inside another A.
                foreach (XmlNode node in ((XmlElement)parent).GetElementsByTagName(NodeName))
                {
                    if (HasAttributeValue(node, RoleID, nodeID)) return true;
                }
            }
            return false;
        }
        /// <summary>
        /// 移动节点
        /// </summary>
        /// <param name="newParentID">新的父节点</param>
        /// <param name="nodeID">被移动节点</param>
        public override void Move(string newParentID, string nodeID)
        {
            // Same node move as AddChildRole, with the arguments in the other order. A missing new
            // parent or node makes it a no-op without saving.
            XmlNode parent = XmlHelper.FindNode(Doc, NodeName, RoleID, newParentID, ConfigPath);
            if (parent == null) return;
            XmlNode n = XmlHelper.FindNode(Doc, NodeName,RoleID, nodeID, ConfigPath);
            if (n == null) return;
            parent.AppendChild(n);
            SaveXmlDocument();
        }
    }
}
