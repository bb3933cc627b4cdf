using System.Collections.Generic;

namespace BelvaLix.Membership
{
    /// <summary>
    /// Static facade: every call goes to the one shared provider.
    /// </summary>
    public class Role
    {
        #region 静态类生成一个静态实例
        private static RoleProvider _provider;
        
        /// <summary>
        /// The provider is created on first use. No lock is taken, so two concurrent first calls
        /// may each call GetDefaultRoleProvider, and the later assignment is the one kept.
        /// </summary>
        private static RoleProvider Provider
        {
            get
            {
                if (_provider == null)
                {
                    _provider = RoleProviderHelper.GetDefaultRoleProvider();
                }
                return _provider;
            }
        }
        #endregion

        #region 增删改

        /// <summary>
        /// 添加
        /// </summary>
        /// <param name="info">需要添加到数据库中的对象</param>
        /// <param name="parentRoleID">父级角色编号</param>
        public static void Add(RoleInfo info, string parentRoleID)
        {
            Provider.Add(info, parentRoleID);
        }

        /// <summary>
        /// 添加一个角色到指定的父级角色
        /// </summary>
        /// <param name="info">子角色</param>
        /// <param name="parentRoleID">父级角色的编号,如果值为空,添加到老祖层</param>
        public static void Add<T>(T info, string parentRoleID)
            where T : RoleInfo
        {
            Provider.Add<T>(info, parentRoleID);
        }

        /// <summary>
        /// 删除指定的角色
        /// </summary>
        /// <param name="roleID">角色编号</param>
        public static void Delete(string roleID)
        {
            Provider.Delete(roleID);
        }

        /// <summary>
        /// 取得一个角色信息。
        /// </summary>
        /// <param name="roleID">角色编号</param>
        /// <returns>一个角色</returns>
        public static RoleInfo GetRole(string roleID)
        {
            return Provider.GetRole(roleID);
        }

        /// <summary>
        /// 取角色指定编号的角色
        /// </summary>
        /// <typeparam name="T">角色类的类型</typeparam>
        /// <param name="roleID">角色编号，此编号一旦创建不可更改</param>
        /// <returns>返回一个角色</returns>
        public static T GetRole<T>(string roleID) where T : RoleInfo
        {
            return Provider.GetRole<T>(roleID);
        }

        /// <summary>
        /// 更新角色信息
        /// </summary>
        /// <param name="info">需要更新到数据库的对象</param>
        public static void Update(RoleInfo info)
        {
            Provider.Update(info);
        }

        /// <summary>
        /// 更新角色信息
        /// </summary>
        /// <typeparam name="T">角色信息类</typeparam>
        /// <param name="info">要更新所依据的数据</param>
        public static void Update<T>(T info) where T : RoleInfo
        {
            Provider.Update<T>(info);
        }

        #endregion

        #region 角色操作

        /// <summary>
        /// 取所有顶级角色
        /// </summary>
        /// <returns>所有顶级角色</returns>
        public static List<RoleInfo> GetRoles()
        {
            return Provider.GetRoles();
        }

        /// <summary>
        /// 取得某个角色下的所有角色
        /// </summary>
        /// <param name="parentRoleID">父角色编号</param>
        /// <returns>子角色集合</returns>
        public static List<RoleInfo> GetChildRoles(string parentRoleID)
        {
            return Provider.GetChildRoles(parentRoleID);
        }

        /// <summary>
        /// 取得一个用户所拥有的角色
        /// </summary>
        /// <param name="userID">用户编号</param>
        /// <returns>角色集合</returns>
        public static List<RoleInfo> GetUserRoles(string userID)
        {
            return Provider.GetUserRoles(userID);
        }

        /// <summary>
        /// 取用户管理的角色列表
        /// </summary>
        /// <param name="userID">用户编号</param>
        /// <returns>用户管理的角色列表</returns>
        public static List<RoleInfo> GetManagerRoles(string userID)
        {
            return Provider.GetManagerRoles(userID);

            
        }

        /// <summary>
        /// 取一个角色的管理员列表
        /// </summary>
        /// <param name="roleID">角色编号</param>
        /// <returns>管理员列表</returns>
        public static string[] GetRoleManagers(string roleID)
        {
            // roleID must name an existing role, because the result of GetRole is used without a
            // null check.
            RoleInfo role = GetRole(roleID);
            return role.ManagerList;
        }

        /// <summary>
        /// 取一个角色具有的用户
        /// </summary>
        /// <param name="roleID">角色编号</param>
        /// <returns>此角色的所有用户</returns>
        public static List<UserInfo> GetRoleUsers(string roleID)
        {
            return Provider.GetRoleUsers(roleID);
        }

        /// <summary>
        /// 根据角色的指定属性取得角色列表。此方法需要使用XML专有的XPath语言。
        /// </summary>
        /// <param name="propertyName">属性名。
        /// 属性可以是角色的扩展属性，也可以是cName、LV等常规属性</param>
        /// <param name="value">属性值</param>
        /// <returns>角色编号集合</returns>
        public static List<string> GetRoles(string propertyName, string value)
        {
            // This returns role IDs, not RoleInfo objects.
            return Provider.GetRoles(propertyName, value);
        }

        /// <summary>							                        
        /// 将一个用户添加到指定的角色
        /// </summary>
        /// <param name="userID">用户编号</param>
        /// <param name="roleID">角色编号</param>
        public static void AddUserToRole(string userID, string roleID)
        {
            Provider.AddUserToRole(userID, roleID);
        }

        /// <summary>
        /// 将用户从角色中删除
        /// </summary>
        /// <param name="userID">用户编号</param>
        /// <param name="roleID">角色编号</param>
        public static void RemoveUserInRole(string userID, string roleID)
        {
            // The arguments are passed to RemoveRoleInUser in the same order, userID then roleID.
            Provider.RemoveRoleInUser(userID, roleID);
        }

        /// <summary>
        /// 移除一个子角色
        /// </summary>
        /// <param name="parentRoleId">父角色编号</param>
        /// <param name="childRoleID">子角色编号</param>
        public static void RemoveChildRole(string parentRoleId, string childRoleID)
        {
            Provider.RemoveChildRole(parentRoleId, childRoleID);
        }

        /// <summary>
        /// 向一个角色下添加一个子角色
        /// </summary>
        /// <param name="parentRoleID">父角色编号</param>
        /// <param name="childRoleID">子角色编号</param>
        public static void AddChildRole(string parentRoleID, string childRoleID)
        {
            Provider.AddChildRole(parentRoleID, childRoleID);
        }

        /// <summary>
        /// 清除一个角色下的所有子角色
        /// </summary>
        /// <param name="parentRoleID">父角色编号</param>
        public static void ClearChildRoles(string parentRoleID)
        {
            Provider.ClearChildRoles(parentRoleID);
        }

        /// <summary>
        /// 取子角色
        /// </summary>
        /// <param name="parentRoleID">父角色编号</param>
        /// <param name="deep">深度</param>
        public static string[] GetChildRoles(string parentRoleID, int deep)
        {
            // How deep is counted is up to the provider.
            return Provider.GetChildRoles(parentRoleID, deep);
        }

        /// <summary>
        /// 取用户所有者的角色列表
        /// </summary>
        /// <param name="userID">用户编号</param>
        /// <param name="deep">深度</param>
        /// <returns>用户所有者的角色列表</returns>
        public static string[] GetUserRoles(string userID, int deep)
        {
            return Provider.GetUserRoles(userID, deep);
        }

        /// <summary>
        /// 判断一个角色是否是另一个角色的子角色
        /// </summary>
        /// <param name="parentID">父角色编号</param>
        /// <param name="nodeID">子角色编号</param>
        /// <returns>指定的角色判断的结果</returns>
        public static bool IsChild(string parentID, string nodeID)
        {
            return Provider.IsChild(parentID, nodeID);
        }

        /// <summary>
        ///  移动树中的节点到目标新位置
        /// </summary>
        /// <param name="newParentID">新父角色编号</param>
        /// <param name="childNode">要移动的节点</param>
        public static void Move(string newParentID, string childNode)
        {
            // If the intended new parent lies under the node being moved, the move would make the
            // node its own ancestor. The call then returns silently and changes nothing.
            if (IsChild(childNode, newParentID))
            {
                return;
            }
            Provider.Move(newParentID, childNode);
        }
        #endregion
    }
}
