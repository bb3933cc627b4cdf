/*
 * Plain role record whose manager field is kept as a comma-delimited string, read either as
 * trimmed text or as a list of names.
 */
using System;
using System.Text;
namespace BelvaLix.Membership
{
    public class RoleInfo
    {
        public RoleInfo(int id, string roleID,string name,string manager)
        {
            this.id = id;
            this.RoleID = roleID;
            this.RoleName = name;
            // The constructor stores manager as given, without the surrounding commas the Manager
            // setter adds; Manager and ManagerList read it the same way either way.
            this.manager = manager;
        }
        public RoleInfo()
        { }
        private int id;
        private string roleID;
        private string name;
        private string manager;
        public int ID
        {
            get { return id; }
            set { id = value; }
        }
        public string RoleID
        {
            get { return roleID; }
            set { roleID = value; }

        }
        /// <summary>
        /// 角色名
        /// </summary>
        public string RoleName
        {
            get { return name; }
            set { name = value; }
        }
        /// <summary>
        /// 管理人（如果是多人，就逗号来表示）
        /// </summary>
        public string Manager
        {
            get { return manager.Trim(','); }
            // Example: setting "a,b" stores ",a,b,", and the getter trims the outer commas back to
            // "a,b".
            set { this.manager = "," + value + ","; }
        }
        /// <summary>
        /// 返回管理员列表
        /// </summary>
        public string[] ManagerList
        {
            get
            {
                char[] sep = { ',', '，' };
                // Splits on both the ASCII comma and the full-width comma and drops empty pieces,
                // so ",a，b," gives ["a","b"].
                return manager.Split(sep, StringSplitOptions.RemoveEmptyEntries);
            }
            set
            {
                // Builds the same comma-wrapped form as the Manager setter: ["a","b"] becomes
                // ",a,b,".
                StringBuilder sb = new StringBuilder(",");
                for (int i = 0; i < value.Length; i++)
                {
                    sb.Append(value[i] + ",");
                }
                manager = sb.ToString();
            }
        }
    }
}
