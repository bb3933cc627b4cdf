using System.Collections.Generic;

using System.Web.Security;
using System.Configuration.Provider;
using BelvaLix.Membership.Configuration;

namespace BelvaLix.Membership
{
    /// <summary>
    /// Base class for role stores. The configuration settings are attached by RoleProviderHelper
    /// after the instance is created.
    /// </summary>
    public abstract class RoleProvider : ProviderBase
    {
        private RoleProviderSettings settings;

        public RoleProviderSettings Settings
        {
            get { return settings; }
            set { settings = value; }
        }

        /// <summary>
        /// 向数据库中添加角色，字段中的属性可以被到序列化为XML
        /// </summary>
        public abstract void Add(RoleInfo info, string parentID);
        /// <summary>
        /// 最便捷的方法添加自定义角色
        /// </summary>  
        public abstract void Add<T>(T info, string parentID) where T : RoleInfo;
        /// <summary>
        /// 更新数据库中的角色
        /// </summary>
        public abstract void Update(RoleInfo info);
        /// <summary>
        /// 最便捷的方法更新自定义角色
        /// </summary>
        public abstract void Update<T>(T info) where T : RoleInfo;
        /// <summary>
        /// 根据角色ID得到角色对象
        /// </summary>
        public abstract RoleInfo GetRole(string roleID);
        /// <summary>
        /// 根据角色ID得到自定义角色对象
        /// </summary>
        public abstract T GetRole<T>(string roleID) where T : RoleInfo;
        /// <summary>
        /// 删除角色
        /// </summary>
        public abstract void Delete(string roleID);
        /// <summary>
        /// 得到角色的集合
        /// </summary>
        public abstract List<RoleInfo> GetRoles();
        /// <summary>
        /// 得到子角色集合
        /// </summary>
        public abstract List<RoleInfo> GetChildRoles(string parentRoleID);
        /// <summary>
        /// 得到用户的角色集合
        /// </summary>
        public abstract List<RoleInfo> GetUserRoles(string userID);
        /// <summary>
        /// 得到管理角色的集合
        /// </summary>
        public abstract List<RoleInfo> GetManagerRoles(string userID);
        /// <summary>
        /// 得到角色中的用户集合
        /// </summary>
        /// <param name="roleID">角色ID</param>
        public abstract List<UserInfo> GetRoleUsers(string roleID);
        /// <summary>
        /// 得到具有特定属性的角色的编号
        /// </summary>
        /// <param name="propertyName">属性名称</param>
        /// <param name="value">属性值得范围是一个用','分隔值，如"property1,property2,property3"</param>
        public abstract List<string> GetRoles(string propertyName, string value);
        /// <summary>
        /// 添加用户到角色
        /// </summary>
        public abstract void AddUserToRole(string userID, string roleID);
        /// <summary>
        /// 移除用户的角色
        /// </summary>
        public abstract void RemoveRoleInUser(string userID, string roleID);
        /// <summary>
        /// 移除角色的子角色
        /// </summary>
        public abstract void RemoveChildRole(string parentRoleID, string childRoleID);
        /// <summary>
        /// 添加角色的子角色
        /// </summary>
        public abstract void AddChildRole(string parentRoleID, string childRoleID);
        /// <summary>
        /// 清除角色的子角色
        /// </summary>
        public abstract void ClearChildRoles(string parentRoleID);
        /// <summary>
        /// 得到角色和其子角色的集合
        /// </summary>
        public abstract string[] GetChildRoles(string parentRoleID, int deep);
        /// <summary>
        /// 得到用户和用户角色及角色的子角色的集合
        /// </summary>
        /// <param name="deep">角色深度</param>
        public abstract string[] GetUserRoles(string userID, int deep);

        /// <summary>
        /// Hierarchy checks, used to keep moves from creating cycles wherever implementations
        /// support that.
        /// </summary>
        public abstract bool IsChild(string parentID, string nodeID);

        public abstract void Move(string newParentID, string nodeID);
    }
}
