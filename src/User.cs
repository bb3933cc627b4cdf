/*
 * Wraps a UserInfo record from the default UserProvider. Each property marked with
 * CustomPropertyAttribute, on this type or a subclass, is stored as an element of an XML profile
 * kept in UserInfo.Profile. The userID constructor loads the record, parses the profile through
 * the Profile property and converts each matching element back into its property. Save and AddThis
 * first rebuild the profile from those properties through SaveProfile, then hand _Info to the
 * provider. Role and privilege methods pass UserID to the Role and Privilege classes, and one
 * lazily created provider serves all instances.
 */
using System;
using System.Xml;
using System.IO;
using System.Xml.Serialization;
using System.Reflection;
using System.Collections.Generic;
using System.Security.Principal;

namespace BelvaLix.Membership {
    /// <summary>
    /// 用户类
    /// </summary>
    public class User {
        /// <summary>
        /// Not null after construction: both constructors leave a UserInfo here, a blank one when
        /// the provider finds no user.
        /// </summary>
        private UserInfo _Info;

        public User() {
            _Info = new UserInfo();
        }
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="userID">用户编号</param>
        public User(string userID) {
            // A null from the provider leaves IsEmpty true and a blank record, and the profile
            // step below still runs, on an empty profile.
            _Info = Provider.GetUser(userID);
            if (_Info != null) {
                _isEmpty = false;
            }
            else {
                _Info = new UserInfo();
            }
            XmlDocument xDoc = Profile;
            XmlElement root = xDoc.DocumentElement;
            // GetType gives the runtime type, so marked properties declared on subclasses are
            // loaded too.
            Type type = this.GetType();
            //将有标记的属性反序列化
            PropertyInfo[] propertyInfos = type.GetProperties();
            foreach (PropertyInfo p in propertyInfos) {
                if (Attribute.IsDefined(p, typeof(CustomPropertyAttribute))) {
                    CustomPropertyAttribute attr = (CustomPropertyAttribute)Attribute.GetCustomAttribute(p, typeof(CustomPropertyAttribute));
                    string pattern = string.Empty;
                    if (string.IsNullOrEmpty(attr.Name)) {
                        pattern = p.Name;
                    } else {
                        pattern = attr.Name;
                    }
                    // The element name is evaluated as an XPath expression relative to the profile
                    // root. A plain name matches the first direct child with that name, and the
                    // name must be valid XPath.
                    XmlNode n = root.SelectSingleNode(pattern);
                    if (n != null) {
                        try {
                            //判断属性类型
                            if (p.PropertyType.IsEnum) {
                                // Enum.Parse accepts the member name that SaveProfile writes, and
                                // numeric text as well; case must match.
                                p.SetValue(this, Enum.Parse(p.PropertyType, n.InnerText), null);
                            } else if (p.PropertyType.IsValueType || p.PropertyType.Name == TypeCode.String.ToString()) {
                                // Values are written with ToString when saving and read back here
                                // with Convert.ChangeType, both using the current culture.
                                p.SetValue(this, Convert.ChangeType(n.InnerText, p.PropertyType), null);
                            } else if (p.PropertyType.IsClass) {
                                XmlSerializer serializer = new XmlSerializer(p.PropertyType);
                                // The saved children go back under the root element that the
                                // serializer expects for the type.
                                XmlTypeMapping mapping = new XmlReflectionImporter().ImportTypeMapping(p.PropertyType);
                                // Example: a property of type Address saved as
                                // <Home><City>X</City></Home> is rebuilt here as <Address
                                // xmlns=""><City>X</City></Address>; a null namespace from the
                                // mapping formats as empty text.
                                string xml = string.Format("<{0} xmlns=\"{1}\">{2}</{0}>", mapping.ElementName, mapping.Namespace, n.InnerXml);
                                //为创建的对象赋值，从字符串中构造对象
                                byte[] loObject = System.Text.Encoding.UTF8.GetBytes(xml);
                                System.IO.MemoryStream mem = new System.IO.MemoryStream(loObject);
                                mem.Position = 0;
                                XmlReader xreader = XmlReader.Create(mem);
                                object value = serializer.Deserialize(xreader);
                                p.SetValue(this, value, null);
                                mem.Dispose();
                            }
                        } catch (Exception ex) {
                            // Any parse, conversion or deserialization failure ends the
                            // constructor with that exception, so one unreadable element stops the
                            // user from loading.
                            throw ex;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// True until the provider returns a record; while it is true, UserID can still be
        /// assigned.
        /// </summary>
        bool _isEmpty = true;
        public bool IsEmpty {
            get { return _isEmpty; }
            set { _isEmpty = value; }
        }
        public virtual int ID {
            get { return _Info.ID; }
        }
        public virtual string UserID {
            get { return _Info.UserID; }
            set {
                // Once the user was loaded from the provider, assignments to UserID are ignored
                // without error.
                if (IsEmpty) {
                    _Info.UserID = value;
                }
            }
        }
        /// <summary>
        /// 用户的显示名称
        /// </summary>
        public virtual string UserName {
            get { return _Info.Name; }
            set { _Info.Name = value; }
        }
        /// <summary>
        /// 性别（女 为0；男为1）
        /// </summary>
        public virtual bool Sex {
            get { return _Info.Sex; }
            set { _Info.Sex = value; }
        }
        /// <summary>
        /// 最后登录时间
        /// </summary>
        public DateTime LastLoginTime {
            get { return _Info.LastLoginTime; }
        }
        /// <summary>
        /// 注册时间
        /// </summary>
        public DateTime RegisterTime {
            get { return _Info.RegisterTime; }
        }
        /// <summary>
        /// 最后一次修改时间
        /// </summary>
        public DateTime LastUpdateTime {
            get { return _Info.LastUpdateTime; }
        }
        /// <summary>
        /// Profile，其他信息保存为xml
        /// </summary>
        public XmlDocument Profile {
            get {
                // Parsed once from _Info.Profile and then cached; SaveProfile writes back into
                // this same document.
                if (_Profile == null) {
                    _Profile = new XmlDocument();
                    // With no resolver, LoadXml does not fetch external DTDs or entities
                    // referenced by the profile text.
                    _Profile.XmlResolver = null;
                    try {
                        _Profile.LoadXml(_Info.Profile);
                    } catch {
                        // Null, empty or malformed profile text lands here and yields a document
                        // with only an empty Profile root.
                        XmlNode root = _Profile.CreateElement("Profile");
                        _Profile.AppendChild(root);
                    }
                }
                return _Profile;
            }
            // Setting null makes the next read parse _Info.Profile again.
            set { _Profile = value; }
        }
        XmlDocument _Profile;
        public UserStatus Status {
            get { return _Info.Status; }
            set { _Info.Status = value; }
        }
        #region 用户操作

        /// <summary>
        /// 获得用户是否在某个角色中
        /// </summary>
        /// <param name="roleID">角色编号</param>
        /// <param name="searchChildren">表示是否搜索子角色</param>
        /// <returns>将判断是否在某角色中（包括子角色）</returns>
        public virtual bool IsInRole(string roleID, bool searchChildren) {
            // Direct roles come from the provider first. Only when none matches and searchChildren
            // is true are the roles below them fetched, to depth 100. Example: a user in A with
            // A>B gets false for IsInRole("B", false) and true for IsInRole("B", true).
            foreach (RoleInfo role in Role.GetUserRoles(UserID)) {
                if (role.RoleID == roleID) { return true; }
            }
            return searchChildren && Array.IndexOf(Role.GetUserRoles(UserID, 100), roleID) >= 0;
        }

        /// <summary>
        /// 检测当前用户当前权限
        /// </summary>
        /// <param name="privilegeCode">权限编码</param>
        /// <param name="isIncludeChild">是否包含子角色</param>
        /// <returns>true表示可以；false表示不可以</returns>
        public virtual ValidateResult IsCanPass(string privilegeCode, bool isIncludeChild) {
            // 100 is the depth handed to the privilege provider for the inherited check.
            if (isIncludeChild) {
                return Privilege.IsUserCanPass(privilegeCode, UserID, 100);
            }
            return Privilege.IsUserCanPass(privilegeCode, UserID);
        }

        /// <summary>
        /// 给用户添加角色
        /// </summary>
        /// <param name="roleID">角色编号</param>
        public virtual void AppendRole(string roleID) {
            Role.AddUserToRole(UserID, roleID);
        }
        /// <summary>
        /// 将用户脱离当前角色
        /// </summary>
        /// <param name="roleId">角色编号</param>
        public virtual void RemoveRole(string roleId) {
            Role.RemoveUserInRole(UserID, roleId);
        }
        /// <summary>
        /// 给用户添加权限
        /// </summary>
        /// <param name="privilegeCode">权限编码</param>
        /// <param name="isAllow"></param>
        public virtual void AppendPrivilege(string privilegeCode,bool isAllow) {
            Privilege.AddUserToPrivilege(privilegeCode, UserID,isAllow);
        }
        /// <summary>
        /// 移除权限
        /// </summary>
        /// <param name="privilegeCode">权限编码</param>
        public virtual void RemovePrivilege(string privilegeCode,bool isAllow) {
            Privilege.RemoveUserInPrivilege(privilegeCode, UserID, isAllow);
        }
        /// <summary>
        /// 获得用户的角色列表
        /// </summary>
        /// <returns>list&lt;RoleInfo&gt;类型，角色列表</returns>
        public virtual List<RoleInfo> GetRoles() {
            // Goes through the user provider's GetUserRoles, not through Role.
            return GetUserRoles(this.UserID);
        }
        #endregion

        #region 方法
        /// <summary>
        /// 操作保存
        /// </summary>
        public void Save() {
            // The profile is rebuilt first, so _Info.Profile carries the current marked property
            // values when the provider stores it.
            SaveProfile();
            Provider.Update(_Info);
        }
        /// <summary>
        /// 更改密码
        /// </summary>
        /// <param name="oldpassword">原密码</param>
        /// <param name="newpassword">新密码</param>
        public void ChangePassword(string oldpassword, string newpassword) {
            Provider.ChangePassword(UserID, oldpassword, newpassword);
        }
        /// <summary>
        /// 将当前添加入库
        /// </summary>
        public void AddThis(string password) {
            // Same order as Save; the CreateUserStatus that Add returns is not passed on to the
            // caller.
            SaveProfile();
            Add(_Info, password);
        }
        /// <summary>
        /// 增加一个用户
        /// </summary>
        /// <param name="info">UserInfo包含用户基础信息</param>
        /// <param name="password">加密类型，加密后的用户密码</param>
        /// <returns></returns>
        public static CreateUserStatus Add(UserInfo info, string password) {
            return Provider.Add(info, password);
        }

        /// <summary>
        /// 增加一个用户
        /// </summary>
        /// <param name="userID">用户编号</param>
        /// <param name="userName">显示名称</param>
        /// <param name="sex">性别(0女 1男)</param>
        /// <param name="profile">profile 属性</param>
        /// <param name="password">密码</param>
        /// <returns></returns>
        public static CreateUserStatus CreateUser(string userID, string userName, bool sex, string profile, string password) {
            // The provider takes password before sex and profile, unlike this method's parameter
            // order.
            return Provider.CreateUser(userID, userName, password, sex, profile);
        }
        /// <summary>
        /// 增加一个用户
        /// </summary>
        /// <param name="userID">用户编号</param>
        /// <param name="userName">显示名称</param>
        /// <param name="password">密码</param>
        /// <param name="sex">性别(0女 1男)</param>
        /// <returns></returns>
        public static CreateUserStatus CreateUser(string userID, string userName, string password, bool sex) {
            return Provider.CreateUser(userID, userName, password, sex);
        }
        /// <summary>
        /// 获得一个用户的角色列表
        /// </summary>
        /// <param name="userID">用户编号</param>
        /// <returns>List&lt;RoleInfo&gt;类型,用户的角色列表</returns>
        public static List<RoleInfo> GetUserRoles(string userID) {
            return Provider.GetUserRoles(userID);
        }
        /// <summary>
        /// 删除一个用户
        /// </summary>
        /// <param name="userID">用户编号</param>
        public static void DeleteUser(string userID) {
            Provider.Delete(userID);
        }
        /// <summary>
        /// 获得当前用户信息
        /// </summary>
        /// <param name="userID">用户编号</param>
        /// <returns>UserInfo类型,用户信息基础类</returns>
        public static UserInfo GetUserInfo(string userID) {
            return Provider.GetUser(userID);
        }
        /// <summary>
        /// 获得所有用户
        /// </summary>
        /// <returns>List&lt;UserInfo&gt;类型,所有用户列表信息</returns>
        public static List<UserInfo> GetUsers() {
            return Provider.GetUsers();
        }
        /// <summary>
        /// 获得所有指定登入类型用户
        /// </summary>
        /// <param name="status">登入状态</param>
        /// <returns>List&lt;UserInfo&gt;类型,所有指定输入类型用户的列表信息</returns>
        public static List<UserInfo> GetUsers(UserStatus status) {
            return Provider.GetUsers(status);
        }
        /// <summary>
        /// 获得指定期间注册用户
        /// </summary>
        /// <param name="type">期间类型</param>
        /// <returns>List&lt;UserInfo&gt;类型,指定期间注册用户</returns>
        public static List<UserInfo> GetUsers(TimeType type, DateTime begin, DateTime end)
        {
            // The provider takes the range first and the type last.
            return Provider.GetUsers(begin, end, type);
        }
        /// <summary>
        /// 查找用户列表
        /// </summary>
        /// <param name="propertyName">属性名</param>
        /// <param name="value">属性值</param>
        /// <returns>List&lt;string&gt;类型,用户编号列表</returns>
        public static List<string> GetUsers(string propertyName, string value) {
            return Provider.GetUsers(propertyName, value);
        }
        /// <summary>
        /// 忘记用户密码时，管理员先自动更改一次，然后用户输入
        /// </summary>
        /// <param name="userID">用户编号</param>
        /// <param name="password">新密码</param>
        public static void ForceChangePassword(string userID, string password) {
            // The password returned by CreateNewPassword is passed as the old password, so the
            // caller needs no knowledge of the current one; it is not returned to the caller.
            string resetPassword = Provider.CreateNewPassword(userID);
            Provider.ChangePassword(userID, resetPassword, password);
        }

        /// <summary>
        /// 登入
        /// </summary>
        /// <param name="userName">用户名</param>
        /// <param name="password">用户密码</param>
        /// <returns>true表示成功；false表示失败</returns>
        public static bool Login(string userName, string password) {
            // On failure nothing else happens; on success the request needs an HttpContext with
            // session state.
            bool result = Provider.Login(userName, password);
            if (result) {
                // The session entries persist across requests of the same session, while
                // HttpContext.Current.User set below lasts only for the current request.
                System.Web.HttpContext.Current.Session["BelvaLix_IsAuthenticated"] = "true";
                System.Web.HttpContext.Current.Session["BelvaLix_UserName"] = userName;
                Module.RaldazaMembershipIdentity identity = new Module.RaldazaMembershipIdentity();
                identity.IsAuthenticated = true;
                identity.Name = userName;
                System.Web.HttpContext.Current.User = new Module.RaldazaMembershipPrincipal(identity);
            }
            return result;
        }

        //保存Profile
        private void SaveProfile() {
            XmlDocument xDoc = Profile;
            XmlElement root = xDoc.DocumentElement;
            // RemoveAll clears every child and attribute of the root, so any profile element not
            // rebuilt from a marked property is dropped on save.
            root.RemoveAll();
            Type type = this.GetType();
            //将有标记的属性序列化
            PropertyInfo[] propertyInfos = type.GetProperties();
            foreach (PropertyInfo p in propertyInfos) {
                if (Attribute.IsDefined(p, typeof(CustomPropertyAttribute))) {
                    CustomPropertyAttribute attr = (CustomPropertyAttribute)Attribute.GetCustomAttribute(p, typeof(CustomPropertyAttribute));
                    XmlElement x;
                    if (string.IsNullOrEmpty(attr.Name)) {
                        x = xDoc.CreateElement(p.Name);
                    } else {
                        x = xDoc.CreateElement(attr.Name);
                    }
                    // A marked property that is null is left out, and stays null when loaded.
                    object v = p.GetValue(this, null);
                    if (v == null) continue;
                    //判断属性类型
                    if (v.GetType().Name == TypeCode.String.ToString() || v.GetType().IsValueType || v.GetType().IsEnum) {
                        // Enums write their member name, which Enum.Parse reads back; bool writes
                        // True or False, which Convert.ChangeType accepts.
                        x.InnerText = v.ToString();
                    } else if (v.GetType().IsClass) {
                        XmlSerializer xmlSer = new XmlSerializer(v.GetType());
                        MemoryStream loMemory = new MemoryStream();
                        xmlSer.Serialize(loMemory, v);
                        loMemory.Position = 0;
                        XmlDocument readerdoc = new XmlDocument();
                        readerdoc.Load(loMemory);
                        loMemory.Dispose();
                        // Only the inner XML of the serialized root is kept, placed under the
                        // element named for the property; loading puts it back under the type's
                        // root element.
                        x.InnerXml = readerdoc.DocumentElement.InnerXml;
                    }
                    // Each marked property with a non-null value becomes one child of the root,
                    // named by the attribute's Name or else the property name.
                    root.AppendChild(x);
                }
            }
            // The whole profile document becomes the text the provider stores with the record.
            _Info.Profile = Profile.InnerXml;
        }


        #endregion

        #region 提供者
        /// <summary>
        /// Shared by every User and created on first use.
        /// </summary>
        private static UserProvider provider;
        private static readonly object Locker = new object();
        /// <summary>
        /// 获得默认提供者
        /// </summary>
        private static UserProvider Provider {
            get {
                // Double-checked lock: the outer test skips locking once the provider exists, and
                // the inner one stops two threads from creating it at once.
                if (provider == null) {
                    lock (Locker) {
                        if (provider == null) {
                            provider = UserProviderHelper.GetDefaultProvider();
                        }
                    }
                }
                return provider;
            }
        }
        #endregion
    }
}
