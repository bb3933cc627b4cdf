namespace BelvaLix.Membership {
    /// <summary>
    /// Static facade over the default privilege provider; every call is forwarded unchanged.
    /// </summary>
    public class Privilege{

        //提供者
        private static PrivilegeProvider _provider;
        private static PrivilegeProvider Provider {
            get {
                // Lazy initialisation without a lock; concurrent first calls may each fetch the
                // provider, and whichever assignment lands last is kept.
                if (_provider == null) {
                    _provider = PrivilegeProviderHelper.GetDefaultProvider();
                }
                return _provider;
            }
        }

        /// <summary>
        /// 指定权限之容许的用户
        /// </summary>
        /// <param name="privelegeCode">权限编码</param>
        /// <returns>string[]类型 权限所容许的用户编号列表</returns>
        public static string[] AllowUsers(string privelegeCode) {
            return Provider.AllowUsers(privelegeCode);
        }
        /// <summary>
        /// 指定权限之容许的角色
        /// </summary>
        /// <param name="privelegeCode">权限编码</param>
        /// <returns>指定权限的容许的角色列表</returns>
        public static string[] AllowRoles(string privelegeCode)
        {
            return Provider.AllowRoles(privelegeCode);
        }
        /// <summary>
        /// 指定权限回绝的用户
        /// </summary>
        /// <param name="privelegeCode">权限编码</param>
        /// <returns>权限回绝的用户列表</returns>
        public static string[] DenyUsers(string privelegeCode)
        {
            return Provider.DenyUsers(privelegeCode);
        }
        /// <summary>
        /// 指定权限回绝的角色
        /// </summary>
        /// <param name="privelegeCode">权限编码</param>
        /// <returns>权限回绝的角色</returns>
        public static string[] DenyRoles(string privelegeCode)
        {
            return Provider.DenyRoles(privelegeCode);
        }
        /// <summary>
        /// 检测用户是否拥有当前权限
        /// </summary>
        /// <param name="privilegeCode">权限编码</param>
        /// <param name="userID">用户编号</param>
        /// <returns>true表示可以；false表示不可以</returns>
        public static ValidateResult IsUserCanPass(string privilegeCode, string userID) {
            return Provider.IsUserCanPass(privilegeCode, userID);
        }
        /// <summary>
        /// 检测角色是否拥有当前权限
        /// </summary>
        /// <param name="privilegeCode">权限编码</param>
        /// <param name="roleID">角色ID</param>
        /// <returns></returns>
        public static ValidateResult IsRoleCanPass(string privilegeCode, string roleID)
        {
            return Provider.IsRoleCanPass(privilegeCode, roleID);
        }
        /// <summary>
        /// 检测用户是否拥有当前权限
        /// </summary>
        /// <param name="privilegeCode">权限编码</param>
        /// <param name="userID">用户编号</param>
        /// <param name="deep">检查的继承深度</param>
        /// <returns>true表示可以；false表示不可以</returns>
        public static ValidateResult IsUserCanPass(string privilegeCode, string userID, int deep) {
            return Provider.IsUserCanPass(privilegeCode, userID, deep);
        }
        /// <summary>
        /// 检测角色是否拥有当前权限
        /// </summary>
        /// <param name="privilegeCode">权限编码</param>
        /// <param name="roleID">角色ID</param>
        /// <param name="deep">继承深度，为0表示只检查根节点，建议将此设置为足够大的整数（这样可以获得直系继承链）</param>
        /// <returns></returns>
        public static ValidateResult IsRoleCanPass(string privilegeCode, string roleID, int deep)
        {
            return Provider.IsRoleCanPass(privilegeCode, roleID, deep);
        }
        /// <summary>
        /// 给用户加权限
        /// </summary>
        /// <param name="privilegeCode">权限编码</param>
        /// <param name="userID">用户编号</param>
        /// <param name="isAllow"></param>
        public static void AddUserToPrivilege(string privilegeCode, string userID,bool isAllow) {
            Provider.AddUserToPrivilege(privilegeCode, userID, isAllow);
        }
        /// <summary>
        /// 给角色加权限
        /// </summary>
        /// <param name="privilegeCode">权限编码</param>
        /// <param name="roleID">角色编号</param>
        /// <param name="isAllow"></param>
        public static void AddRoleToPrivilege(string privilegeCode, string roleID, bool isAllow)
        {
            Provider.AddRoleToPrivilege(privilegeCode, roleID,isAllow);
        }
        /// <summary>
        /// 移除用户的某个权限
        /// </summary>
        /// <param name="privilegeCode">权限编码</param>
        /// <param name="userID">用户编号</param>
        public static void RemoveUserInPrivilege(string privilegeCode, string userID,bool isAllow)
        {
            Provider.RemoveUserInPrivilege(privilegeCode, userID, isAllow);
        }
        /// <summary>
        /// 移除角色的某个权限
        /// </summary>
        /// <param name="privilegeCode">权限编码</param>
        /// <param name="roleID">角色编号</param>
        public static void RemoveRoleInPrivilege(string privilegeCode, string roleID, bool isAllow)
        {
            // Forwards to the provider member spelled RemoveRoleInPrivelege.
            Provider.RemoveRoleInPrivelege(privilegeCode, roleID, isAllow);
        }

        /// <summary>
        /// 获得所有可用的权限
        /// </summary>
        /// <returns>权限编号列表</returns>
        public static string[] GetAllPrivileges() {
            return Provider.GetAllPrivileges();
        }

    }


}
