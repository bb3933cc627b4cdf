/*
 * A plain data holder for one user account, filled by the provider's readers and passed to its
 * write methods.
 */
using System;

namespace BelvaLix.Membership
{
    public class UserInfo
    {
		/// <summary>
		/// Stays -1 until a provider sets it from a row's ID column.
		/// </summary>
		private int id = -1;
		public int ID
		{
			get { return id; }
			set { id = value; }
		}
		
		private string userID;
		public string UserID
		{
			get { return userID; }
			set { userID = value; }
		}
		private string name;
		public string Name
		{
			get { return name; }
			set { name = value; }
		}
		
		private bool sex;
		public bool Sex
		{
			get { return sex; }
			set { sex = value; }
		}
		
		/// <summary>
		/// Only code in this assembly can set the time stamps; each stays DateTime.MinValue when
		/// the provider reads NULL for it.
		/// </summary>
		private DateTime lastLoginTime;
		public DateTime LastLoginTime
		{
			get { return lastLoginTime; }
			internal set { lastLoginTime = value; }
		}
		
		private DateTime registerTime;
		public DateTime RegisterTime
		{
			get { return registerTime; }
			internal set { registerTime = value; }
		}

		private DateTime lastUpdateTime;

		public DateTime LastUpdateTime
		{
			get { return lastUpdateTime; }
			internal set { lastUpdateTime = value; }
		}

		
		private string profile;
		/// <summary>
		/// 用户详细信息
		/// 此属性是Xml格式的字符串
		/// </summary>
		public string Profile
		{
			get { return profile; }
			set { profile = value; }
		}
		
		/// <summary>
		/// Kept as an int and cast on every read, so any integer round-trips even if UserStatus
		/// defines no member for it.
		/// </summary>
		private int status;
		public UserStatus Status
		{
			get { return (UserStatus)status; }
			set { status = (int)value; }
		}
    }
}
