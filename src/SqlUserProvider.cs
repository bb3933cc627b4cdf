/*
 * Stores user accounts in SQL Server. Each operation binds its arguments to SqlParameters and runs
 * them through SqlHelper against the connection string named in Settings, mostly as a stored
 * procedure and as a text query for the date-range, profile-property and raw-command lookups. The
 * readers turn rows into UserInfo objects and leave the last-login and last-update times at their
 * defaults when those columns are NULL. Every password that is stored, checked or changed first
 * passes through Encrypt. Stored values and login checks therefore agree only while
 * Settings.PasswordEncrypt keeps the same choice.
 */
using System.Collections.Generic;
using System;
using System.Data;
using System.Configuration.Provider;
using System.Web.Security;
using System.Security.Cryptography;
using System.Text;
using System.Data.SqlClient;
using System.Configuration;

namespace BelvaLix.Membership
{
    public class SqlUserProvider : UserProvider
    {
        /// <summary>
        /// Looks up the entry named by Settings.ConnectionString in the application's connection
        /// strings on every access, so Settings must be assigned before any query runs.
        /// </summary>
        private string ConnectionString
        {
            get
            {
                return ConfigurationManager.ConnectionStrings[Settings.ConnectionString].ConnectionString;
            }
        }

        public override string Name
        {
            get
            {
                // A fixed name, returned whatever the configuration says.
                return "SqlServer2000Provider";
            }
        }

        public override void Update(UserInfo info)
        {
            // Writes only the editable fields through ChangeUser; the password, ID and time stamps
            // are not sent, so this call cannot change them.
            SqlParameter[] paras ={ 
                                   new SqlParameter("@UserID", info.UserID),
                                   new SqlParameter("@Name",info.Name),
                                   new SqlParameter("@Sex",info.Sex),
                                   new SqlParameter("@Profile",info.Profile),
                                   new SqlParameter("@Status",info.Status)
                               };
            SqlHelper.ExecuteNonQuery(this.ConnectionString, CommandType.StoredProcedure, "ChangeUser", paras);
        }

        public override void Delete(string userID)
        {
            SqlParameter para = new SqlParameter("@UserID", userID);
            SqlHelper.ExecuteNonQuery(this.ConnectionString, CommandType.StoredProcedure, "DeleteUser", para);
        }

        public override CreateUserStatus Add(UserInfo info, string password)
        {
            // Only UserID, Name, Sex and Profile are taken from info; its ID, Status and times are
            // ignored, because CreateUser always starts the account as Normal.
            return CreateUser(info.UserID, info.Name, password, info.Sex, info.Profile);
        }

        public override CreateUserStatus CreateUser(string userID, string userName, string password, bool sex)
        {
            // Passes an empty profile rather than null.
            return CreateUser(userID, userName, password, sex, "");
        }

        public override CreateUserStatus CreateUser(string userID, string userName, string password,
                                                    bool sex, string profile)
        {
            // The (object) cast makes SqlParameter take the status as a value; if Normal's value
            // were 0, the constant would otherwise bind to the SqlParameter(string, SqlDbType)
            // overload. The password is sent already passed through Encrypt.
            SqlParameter[] paras = 
                               {
                                   new SqlParameter("@UserID", userID),
                                   new SqlParameter("@Name",userName),
                                   new SqlParameter("@Sex",sex),
                                   new SqlParameter("@Profile",profile),
                                   new SqlParameter("@Status",(object)(int)UserStatus.Normal),
                                   new SqlParameter("@Password",Encrypt(password))
                               };
            CreateUserStatus status;

            // A duplicate-key error from AddUser comes back as the UserRepeat status instead of an
            // exception, so callers must check the returned value.
            try
            {
                SqlHelper.ExecuteNonQuery(this.ConnectionString, CommandType.StoredProcedure, "AddUser", paras);
                status = CreateUserStatus.Succeed;
            }
            catch (SqlException ex)
            {
                // 2627 and 2601 are a repeated key; any other error is the caller's to see.
                if (ex.Number != 2627 && ex.Number != 2601) throw;
                status = CreateUserStatus.UserRepeat;
            }
            return status;
        }

        public override UserInfo GetUser(string userID)
        {
            using (SqlDataReader reader = SqlHelper.ExecuteReader(this.ConnectionString,
                CommandType.StoredProcedure, "GetUser", new SqlParameter("@UserID", userID)))
            {
                // Only the first row is read; with no row the method leaves the using block and
                // returns null.
                if (reader.Read())
                {
                    UserInfo info = new UserInfo();
                    info.ID = Convert.ToInt32(reader["ID"]);
                    info.UserID = reader["UserID"].ToString();
                    info.Name = reader["Name"].ToString();
                    info.Sex = Convert.ToBoolean(reader["Sex"]);
                    info.Profile = reader["Profile"].ToString();
                    info.Status = (UserStatus)(Convert.ToInt32(reader["Status"]));
                    info.RegisterTime = Convert.ToDateTime(reader["RegisterTime"]);
                    // A NULL time column leaves the property at DateTime's default value.
                    if (reader["LastLoginTime"] != DBNull.Value)
                    {
                        info.LastLoginTime = Convert.ToDateTime(reader["LastLoginTime"]);
                    }
                    if (reader["LastUpdateTime"] != DBNull.Value)
                    {
                        info.LastUpdateTime = Convert.ToDateTime(reader["LastUpdateTime"]);
                    }
                    return info;
                }
            }
            return null;
        }

        public override List<UserInfo> GetUsers()
        {
            List<UserInfo> userInfos = new List<UserInfo>();
            
            // Profile is not read here, so each item's Profile stays null; GetUser is the reader
            // that fills it.
            using (SqlDataReader reader = SqlHelper.ExecuteReader(this.ConnectionString,
                CommandType.StoredProcedure, "GetUsers",null))
            {
                while (reader.Read())
                {
                    UserInfo info = new UserInfo();
                    info.ID = Convert.ToInt32(reader["ID"]);
                    info.UserID = reader["UserID"].ToString();
                    info.Name = reader["Name"].ToString();
                    info.Sex = Convert.ToBoolean(reader["Sex"]);
                    info.Status = (UserStatus)(Convert.ToInt32(reader["Status"]));
                    info.RegisterTime = Convert.ToDateTime(reader["RegisterTime"]);
                    if (reader["LastLoginTime"] != DBNull.Value)
                    {
                        info.LastLoginTime = Convert.ToDateTime(reader["LastLoginTime"]);
                    }
                    if (reader["LastUpdateTime"] != DBNull.Value)
                    {
                        info.LastUpdateTime = Convert.ToDateTime(reader["LastUpdateTime"]);
                    }
                    userInfos.Add(info);
                }
            }
            return userInfos;
        }

        public override List<UserInfo> GetUsers(UserStatus status)
        {
            List<UserInfo> users = new List<UserInfo>();
            // The status is sent to GetUsersbyStatus as its integer value.
            using (SqlDataReader reader = SqlHelper.ExecuteReader(this.ConnectionString,
                CommandType.StoredProcedure, "GetUsersbyStatus",
                new SqlParameter("@status", (int)status)))
            {
                while (reader.Read())
                {
                    UserInfo info = new UserInfo();
                    info.ID = Convert.ToInt32(reader["ID"]);
                    info.UserID = reader["UserID"].ToString();
                    info.Name = reader["Name"].ToString();
                    info.Sex = Convert.ToBoolean(reader["Sex"]);
                    info.Status = (UserStatus)(Convert.ToInt32(reader["Status"]));
                    info.RegisterTime = Convert.ToDateTime(reader["RegisterTime"]);
                    if (reader["LastLoginTime"] != DBNull.Value)
                    {
                        info.LastLoginTime = Convert.ToDateTime(reader["LastLoginTime"]);
                    }
                    if (reader["LastUpdateTime"] != DBNull.Value)
                    {
                        info.LastUpdateTime = Convert.ToDateTime(reader["LastUpdateTime"]);
                    }
                    users.Add(info);
                }
            }
            return users;
        }

        public override List<UserInfo> GetUsers(DateTime beginTime, DateTime endTime, TimeType timeType)
        {
            // The ToString text of timeType is placed into the WHERE clause as the column to
            // compare, so it has to name a time column of [User], such as RegisterTime or
            // LastLoginTime.
            string sql = "SELECT  [ID],UserID,[Name],Sex,status,RegisterTime,LastLoginTime,LastUpdateTime " +
               " FROM [User] WHERE ({0} BETWEEN @beginTime AND @endTime)";
            sql = string.Format(sql, timeType);
            // Both bounds are widened to whole days. The start is midnight of beginTime, and the
            // end is 3 ms before the next midnight, the last value a SQL Server datetime holds in
            // a day because it stores time in steps of about 3.33 ms. For an endTime at 08:15, the
            // upper bound becomes 23:59:59.997 of that same day.
            SqlParameter[] paras ={
                                   new SqlParameter("@beginTime",beginTime.Date),
                                   new SqlParameter("@endTime",endTime.Date.AddDays(1).AddMilliseconds(-3))};
            List<UserInfo> userInfos = new List<UserInfo>();
            
            using (SqlDataReader reader = SqlHelper.ExecuteReader(this.ConnectionString,
                CommandType.Text, sql, paras))
            {
                while (reader.Read())
                {
                    UserInfo info = new UserInfo();
                    info.ID = Convert.ToInt32(reader["ID"]);
                    info.UserID = reader["UserID"].ToString();
                    info.Name = reader["Name"].ToString();
                    info.Sex = Convert.ToBoolean(reader["Sex"]);
                    info.Status = (UserStatus)(Convert.ToInt32(reader["Status"]));
                    info.RegisterTime = Convert.ToDateTime(reader["RegisterTime"]);
                    if (reader["LastLoginTime"] != DBNull.Value)
                    {
                        info.LastLoginTime = Convert.ToDateTime(reader["LastLoginTime"]);
                    }
                    if (reader["LastUpdateTime"] != DBNull.Value)
                    {
                        info.LastUpdateTime = Convert.ToDateTime(reader["LastUpdateTime"]);
                    }
                    userInfos.Add(info);
                }
            }
            return userInfos;
        }

        /// <summary>
        /// Matches users whose Profile XML text contains an element with exactly this text. For
        /// example, propertyName City and value X give the pattern %&lt;City&gt;X&lt;/City&gt;%,
        /// and an element with attributes or extra whitespace does not match. A % or _ inside value
        /// acts as a LIKE wildcard.
        /// </summary>
        public override List<string> GetUsers(string propertyName, string value)
        {
            List<string> userIDs = new List<string>();
            string sql = "select userID from [user] where profile like @pattern";
            SqlParameter para = new SqlParameter("@pattern",
                string.Format("%<{0}>{1}</{0}>%", propertyName, value));
            
            using (SqlDataReader reader = SqlHelper.ExecuteReader(this.ConnectionString,
                CommandType.Text, sql, para))
            {
                while (reader.Read())
                {
                    // GetString(0) needs a non-NULL userID in every row.
                    userIDs.Add(reader.GetString(0));
                }
            }
            return userIDs;
        }

        /// <summary>
        /// Runs commandString as given, as a text command, and returns its result sets in a
        /// DataSet.
        /// </summary>
        public override DataSet GetUsers(string commandString)
        {
            return SqlHelper.ExecuteDataSet(this.ConnectionString,
                CommandType.Text, commandString, null);
        }

        public override bool Login(string userName, string password)
        {
            // CheckLogin reports the match through the @result bit output parameter. The answer is
            // read from that parameter after the call, not from a row.
            SqlParameter[] paras = {
                                   new SqlParameter("@UserID",userName),
                                   new SqlParameter("@password",Encrypt(password)),
                                   new SqlParameter("@result",SqlDbType.Bit)};
            paras[2].Direction = ParameterDirection.Output;
            SqlHelper.ExecuteNonQuery(this.ConnectionString, CommandType.StoredProcedure, "CheckLogin", paras);
            return Convert.ToBoolean(paras[2].Value);
        }

        public override void ChangePassword(string userID, string oldpassword, string newpassword)
        {
            SqlParameter[] paras ={
                                   new SqlParameter("@UserID",userID),
                                   new SqlParameter("@oldpassword",Encrypt(oldpassword)),
                                   new SqlParameter("@newpassword",Encrypt(newpassword))};
            SqlHelper.ExecuteNonQuery(this.ConnectionString, CommandType.StoredProcedure, "ChangePassword", paras);
        }

        /// <summary>
        /// Draws 4 random bytes and takes their unsigned value modulo 999999, so the password is a
        /// number from 0 to 999998 of 1 to 6 digits with no leading zeros. For example, a value of
        /// 1000000 gives 1000000 % 999999 = 1, so the password is "1".
        /// </summary>
        public override string CreateNewPassword(string userID)
        {
            byte[] bytes = new byte[4];
            using (RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider())
            {
                rng.GetBytes(bytes);
            }
            int num = (int)(BitConverter.ToUInt32(bytes, 0) % 999999);
            string newPwd = num.ToString();
            SqlParameter[] paras ={
                                   new SqlParameter("@UserID",userID),
                                   new SqlParameter("@password",Encrypt(newPwd))};
            // Unlike ChangePassword, this sends no old password. The plain text is returned to the
            // caller and is not kept here.
            SqlHelper.ExecuteNonQuery(this.ConnectionString, CommandType.StoredProcedure,
                "ChangePassword2", paras);
            return newPwd;
        }

        /// <summary>
        /// When Settings.PasswordEncrypt is MD5, hashes the UTF-8 bytes and returns them as
        /// upper-case hex. Any other setting returns the password unchanged, so it is stored and
        /// compared as plain text.
        /// </summary>
        private string Encrypt(string password)
        {
            if (Settings.PasswordEncrypt == Configuration.PasswordEncrypt.MD5)
            {
                StringBuilder sb = new StringBuilder();
                MD5 md5 = new MD5CryptoServiceProvider();
                byte[] b = Encoding.UTF8.GetBytes(password);
                byte[] h = md5.ComputeHash(b);

                foreach (byte b2 in h)
                {
                    // Each byte is written without a leading zero, so 0x0A adds a single "A" and
                    // the result can be shorter than 32 characters. Stored hashes match only if
                    // this exact form is kept.
                    sb.Append(Convert.ToString(b2, 16));
                }
                return sb.ToString().ToUpper();
            }
            else
            {
                return password;
            }
        }
    }
}
