/*
 * Declares the user storage operations that a concrete provider such as SqlUserProvider must
 * supply, together with the settings those implementations read. It also offers a role lookup that
 * does not depend on the implementation.
 */
using System.Collections.Generic;
using System;
using System.Data;
using System.Configuration.Provider;
using System.Web.Security;
using System.Security.Cryptography;
using System.Data.SqlClient;

namespace BelvaLix.Membership
{
    public abstract class UserProvider : ProviderBase
    {
        /// <summary>
        /// Set by whatever creates the provider. SqlUserProvider reads its connection string name
        /// and password mode from here, so it must be assigned before any call.
        /// </summary>
        private Configuration.UserProviderSettings _Settings;

        public Configuration.UserProviderSettings Settings
        {
            get { return _Settings; }
            set { _Settings = value; }
        }

        public abstract void Update(UserInfo info);

        public abstract void Delete(string userID);

        public abstract CreateUserStatus Add(UserInfo info, string password);

        public abstract CreateUserStatus CreateUser(string userID, string userName, string password, bool sex);

        public abstract CreateUserStatus CreateUser(string userID, string userName, string password,
                                                    bool sex, string profile);

        public abstract UserInfo GetUser(string userID);

        public abstract List<UserInfo> GetUsers();

        public abstract List<UserInfo> GetUsers(UserStatus status);

        public abstract List<UserInfo> GetUsers(DateTime beginTime, DateTime endTime, TimeType timeType);

        public abstract List<string> GetUsers(string propertyName, string value);

        public abstract DataSet GetUsers(string commandString);

        public abstract bool Login(string userName, string password);

        public abstract void ChangePassword(string userID, string oldpassword, string newpassword);

        public abstract string CreateNewPassword(string userID);

        /// <summary>
        /// Goes to the static Role class, which uses the default role provider rather than this
        /// user provider, so the result is the same whichever user provider is in use.
        /// </summary>
        public List<RoleInfo> GetUserRoles(string userID)
        {
            return Role.GetUserRoles(userID);
        }
    }
}
