/*
 * Abstract base for privilege checks. Derived providers supply, per privilege code, lists of
 * allowed and denied user and role IDs, plus methods to add, remove and list them. The base class
 * turns those lists into a ValidateResult. For a user, an explicit user deny wins, then an
 * explicit user allow, then the user's roles, where any denied role outweighs allowed ones.
 * Undefined means no list mentions the user or any of their roles. The depth overloads also let a
 * role pass through descendants taken from Role.GetChildRoles. PrivilegeProviderHelper fills in
 * Settings before handing the instance out.
 */
using System.Web;
using System.Configuration.Provider;
using System.Configuration;
namespace BelvaLix.Membership
{
    public abstract class PrivilegeProvider : ProviderBase
    {
        /// <summary>
        /// Configuration entry this provider was created from. Derived providers read their options
        /// from it, such as the XML provider's ConfigFile.
        /// </summary>
        private BelvaLix.Membership.Configuration.PrivilegeProviderSettings settings;
        public BelvaLix.Membership.Configuration.PrivilegeProviderSettings Settings
        {
            get { return settings; }
            set { settings = value; }
        }

        #region 取操作集合
        /// <summary>
        /// 授权用户操作
        /// </summary>
        public abstract string[] AllowUsers(string privilegeCode);
        /// <summary>
        /// 授权角色操作
        /// </summary>
        public abstract string[] AllowRoles(string privilegeCode);
        /// <summary>
        /// 拒绝用户操作
        /// </summary>
        public abstract string[] DenyUsers(string privilegeCode);
        /// <summary>
        /// 拒绝角色操作
        /// </summary>
        public abstract string[] DenyRoles(string privilegeCode);

        /// <summary>
        /// IDs are compared by exact, case-sensitive string equality. Example: user u1 is in roles
        /// A and B, A is denied and B allowed for the code, and u1 is in neither user list; the
        /// result is Deny.
        /// </summary>
        public virtual ValidateResult IsUserCanPass(string privilegeCode, string userID)
        {
            foreach (string deniedUserID in this.DenyUsers(privilegeCode))
            {
                if (deniedUserID == userID) { return ValidateResult.Deny; }//如果上面的操作不存在，则继续以下的操作
            }

            foreach (string allowedUserID in this.AllowUsers(privilegeCode))
            {
                if (allowedUserID == userID) { return ValidateResult.Allow; }
            }
            //得到用户的角色集合
            RoleInfo[] roles = User.GetUserRoles(userID).ToArray();
            {
                //检查是否存在拒绝的角色
                bool isContainDeny = false;
                //检查是否存在允许的角色
                bool isContainAllow = false;

                // Every role is scanned with no early exit, so a deny on any role outweighs allows
                // on the others whatever the role order.
                for (int i = 0; i < roles.Length; i++)
                {
                    if (this.IsRoleCanPass(privilegeCode, roles[i].RoleID) == ValidateResult.Deny)
                    {
                        isContainDeny = true;
                    }
                    if (this.IsRoleCanPass(privilegeCode, roles[i].RoleID) == ValidateResult.Allow)
                    {
                        isContainAllow = true;
                    }
                }
                if (isContainDeny)
                {
                    return ValidateResult.Deny;
                }
                if (isContainAllow)
                {
                    return ValidateResult.Allow;
                }
                // Also reached when the user has no roles at all.
                return ValidateResult.Undefined;
            }

        }

        /// <summary>
        /// Single-level role check. The deny list is consulted before the allow list, so a role
        /// present in both is denied.
        /// </summary>
        public virtual ValidateResult IsRoleCanPass(string privilegeCode, string roleId)
        {
            foreach (string deniedRoleID in this.DenyRoles(privilegeCode))
            {
                if (deniedRoleID == roleId) { return ValidateResult.Deny; }//如果上面的操作不存在，则继续以下的操作
            }
            string[] arrAllowRoles = this.AllowRoles(privilegeCode);
            for (int i = 0; i < arrAllowRoles.Length; i++)
            {
                if (roleId == arrAllowRoles[i])
                {
                    return ValidateResult.Allow;
                }
            }
            return ValidateResult.Undefined;
        }

        #endregion

        /// <summary>
        /// 检查用户是否拥有特定的操作权限
        /// </summary>
        /// <param name="privilegeCode">操作码</param>
        /// <param name="userID">用户编号</param>
        /// <param name="deep">角色深度，深度为几代就爬几层</param>
        public virtual ValidateResult IsUserCanPass(string privilegeCode, string userID, int deep)
        {
            // A decision from the direct user lists or the user's own roles is final; only
            // Undefined goes on to the depth check.
            ValidateResult result = this.IsUserCanPass(privilegeCode, userID);
            if (result != ValidateResult.Undefined)
            {
                return result;
            }
            //得到用户的角色集合
            RoleInfo[] roles = Role.GetUserRoles(userID).ToArray();
            // Only Allow ends this loop. Roles that come out Deny or Undefined here leave the
            // result Undefined unless another role is allowed.
            for (int i = 0; i < roles.Length; i++)
            {
                if (this.IsRoleCanPass(privilegeCode, roles[i].RoleID, deep) == ValidateResult.Allow)
                {
                    return ValidateResult.Allow;
                }
            }
            return ValidateResult.Undefined;
        }
        /// <summary>
        /// 角色是否可以有特定的操作权限
        /// </summary>
        /// <param name="privilegeCode">权限编码</param>
        /// <param name="roleID">角色编号</param>
        /// <param name="deep">深度</param>
        public virtual ValidateResult IsRoleCanPass(string privilegeCode, string roleID, int deep)
        {

            // Only the role's own ID is compared with the deny list; denials of its descendants
            // are not looked up.
            foreach (string deniedRoleID in this.DenyRoles(privilegeCode))
            {
                if (deniedRoleID == roleID) { return ValidateResult.Deny; }//如果上面的操作不存在，则继续以下的操作
            }

            string[] arrAllowRoles = this.AllowRoles(privilegeCode);
            for (int i = 0; i < arrAllowRoles.Length; i++)
            {
                if (roleID == arrAllowRoles[i])
                {
                    return ValidateResult.Allow;
                }
                // An allowed ID equal to any ID in this child list grants Allow. Example: allow
                // list R2, and role R1 whose children at the given depth include R2, so R1 passes.
                // The list depends only on roleID and deep but is fetched again for each allowed
                // entry.
                string[] arrRoles = Role.GetChildRoles(roleID, deep);
                //先检查角色的子角色集合
                for (int j = 0; j < arrRoles.Length; j++)
                {
                    if (arrAllowRoles[i] == arrRoles[j])
                    {
                        return ValidateResult.Allow;
                    }
                }
            }

            return ValidateResult.Undefined;
        }

        /// <summary>
        /// In each of these add and remove methods, isAllow picks the allow list when true and the
        /// deny list when false.
        /// </summary>
        public abstract void RemoveUserInPrivilege(string privilegeCode, string userID, bool isAllow);

        public abstract void RemoveRoleInPrivelege(string privelegeCode, string roleID, bool isAllow);

        public abstract void AddUserToPrivilege(string privilegeCode, string userID, bool isAllow);

        public abstract void AddRoleToPrivilege(string privilegeCode, string roleID, bool isAllow);

        public abstract string[] GetAllPrivileges();
    }
}
