/*
 * Drives the static User facade and a SqlUserProvider read from the site's userProvider section,
 * inside the shared site. Each job runs through Site.Run and joins its results into one string for
 * a single Assert.Equal. Member carries custom properties saved by AddThis or Save and restored
 * when a Member is built from an ID. City keeps its own name, Years is stored as Age, and Home is
 * a nested object. Test IDs carry prefixes such as u1. and u7. so tests sharing one database keep
 * apart.
 */
using System;
using System.Configuration;
using System.Linq;
using BelvaLix.Membership.Configuration;
using Xunit;

namespace BelvaLix.Membership.Tests
{
    /// <summary>A user of an application, with two properties kept in the profile XML.</summary>
    public class Member : User
    {
        public Member() { }
        /// <summary>
        /// Loads the stored user with that ID, filling the custom properties from what was saved.
        /// </summary>
        public Member(string userID) : base(userID) { }
        [CustomProperty]
        public string City { get; set; }
        [CustomProperty(Name = "Age")]
        public int Years { get; set; }
        /// <summary>
        /// Address is a class, not a simple value, and its Street field is expected to survive Save
        /// and a reload.
        /// </summary>
        [CustomProperty]
        public Address Home { get; set; }
    }

    public class Address
    {
        public string Street;
    }

    [Collection("site")]
    public class UserTests
    {
        private readonly Site site;
        public UserTests(Site site) { this.site = site; }

        /// <summary>The site's own SqlUserProvider, for what only the provider offers.</summary>
        private static SqlUserProvider Provider()
        {
            SqlUserProvider provider = new SqlUserProvider();
            // Takes the settings named SqlUserProvider from the site's configuration, so the
            // provider works on the same database as the facade.
            provider.Settings = ((UserProviderSection)ConfigurationManager.GetSection("userProvider")).Providers["SqlUserProvider"];
            return provider;
        }

        [Fact]
        public void CreateUserInEveryFormAndRepeatedIdGivesUserRepeat()
        {
            string results = (string)site.Run(() =>
            {
                Member member = new Member { UserID = "u1.member", UserName = "Member", City = "Xi'an", Years = 3 };
                member.AddThis("pw");
                // A Member saved with no City is expected to come back with City null, not an
                // empty string.
                new Member { UserID = "u1.blank", UserName = "Blank" }.AddThis("pw");
                // CreateUser with profile XML is expected to feed City through a <City> element.
                // The second CreateUser for u1.a returns UserRepeat, and the stored name stays
                // "A".
                return string.Join(",", new Member("u1.blank").City == null, User.CreateUser("u1.a", "A", "pw", true), User.CreateUser("u1.b", "B", false, "<Profile><City>Paris</City></Profile>", "pw"),
                    User.Add(new UserInfo { UserID = "u1.c", Name = "C", Profile = "" }, "pw"), User.CreateUser("u1.a", "Again", "pw", false),
                    User.GetUserInfo("u1.a").Name, new Member("u1.b").City, new Member("u1.member").City);
            });
            Assert.Equal("True,Succeed,Succeed,Succeed,UserRepeat,A,Paris,Xi'an", results);
        }

        [Fact]
        public void ReadKnownAndUnknownUsers()
        {
            string results = (string)site.Run(() =>
            {
                User.CreateUser("u2.a", "Reader", "pw", true);
                User user = new User("u2.a");
                UserInfo info = User.GetUserInfo("u2.a");
                // A created user is expected to read back as not empty, with Sex True, Status
                // Normal and a registration date of today. An unknown ID yields an empty User, and
                // GetUserInfo returns null for it.
                return string.Join(",", user.IsEmpty, user.UserName, user.Sex, user.Status, user.RegisterTime.Date == DateTime.Today, info.UserID,
                    new User("u2.nobody").IsEmpty, User.GetUserInfo("u2.nobody") == null);
            });
            Assert.Equal("False,Reader,True,Normal,True,u2.a,True,True", results);
        }

        [Fact]
        public void SaveWritesNameSexAndCustomProperties()
        {
            string results = (string)site.Run(() =>
            {
                User.CreateUser("u3.a", "Before", "pw", true);
                // Building from an ID and then setting properties lets Save overwrite the stored
                // name, sex and custom properties. Save is also expected to set LastUpdateTime to
                // today.
                Member member = new Member("u3.a") { UserName = "After", Sex = false, City = "Lyon", Years = 41, Home = new Address { Street = "长安街" } };
                member.Save();
                Member again = new Member("u3.a");
                return string.Join(",", again.UserName, again.Sex, again.City, again.Years, again.Home.Street, again.LastUpdateTime.Date == DateTime.Today);
            });
            Assert.Equal("After,False,Lyon,41,长安街,True", results);
        }

        [Fact]
        public void DeleteUserRemovesIt()
        {
            bool gone = (bool)site.Run(() =>
            {
                User.CreateUser("u4.a", "Gone", "pw", true);
                User.DeleteUser("u4.a");
                return User.GetUserInfo("u4.a") == null;
            });
            Assert.True(gone);
        }

        [Fact]
        public void ListUsersByStatusTimePropertyAndCommand()
        {
            string results = (string)site.Run(() =>
            {
                new Member { UserID = "u5.a", UserName = "Listed", City = "Turin", Years = 1 }.AddThis("pw");
                // The window from yesterday to today includes today's registration, and eight to
                // nine days ago excludes it. The City search expects exactly u5.a, so no other
                // test may store City Turin.
                return string.Join(",", User.GetUsers().Any(u => u.UserID == "u5.a"), User.GetUsers(UserStatus.Normal).Any(u => u.UserID == "u5.a"),
                    User.GetUsers(TimeType.RegisterTime, DateTime.Today.AddDays(-1), DateTime.Today).Any(u => u.UserID == "u5.a"),
                    User.GetUsers(TimeType.RegisterTime, DateTime.Today.AddDays(-9), DateTime.Today.AddDays(-8)).Any(u => u.UserID == "u5.a"),
                    string.Join("/", User.GetUsers("City", "Turin")),
                    Provider().GetUsers("SELECT Name FROM [User] WHERE UserID = 'u5.a'").Tables[0].Rows[0][0]);
            });
            Assert.Equal("True,True,True,False,u5.a,Listed", results);
        }

        [Fact]
        public void ChangePasswordNeedsTheOldOneAndForceChangeDoesNot()
        {
            string results = (string)site.Run(() =>
            {
                User.CreateUser("u7.a", "Keys", "old", true);
                User user = new User("u7.a");
                // A wrong old password must leave the stored one unchanged, so both later logins
                // show "old" still works.
                user.ChangePassword("wrong", "stolen");
                bool kept = User.Login("u7.a", "old") && !User.Login("u7.a", "stolen");
                user.ChangePassword("old", "new");
                bool changed = User.Login("u7.a", "new") && !User.Login("u7.a", "old");
                // ForceChangePassword needs no old password, and the previous one stops working.
                User.ForceChangePassword("u7.a", "forced");
                return string.Join(",", kept, changed, User.Login("u7.a", "forced"), User.Login("u7.a", "new"));
            });
            Assert.Equal("True,True,True,False", results);
        }

        [Fact]
        public void PasswordsAreStoredAsTheSettingsSay()
        {
            string results = (string)site.Run(() =>
            {
                User.CreateUser("u7.md5", "Hashed", "secret", true);
                User.CreateUser("u7.cn", "Chinese", "密码", true);
                SqlUserProvider plain = Provider();
                // A copy of the site settings with PasswordEncrypt.None. Logins through it compare
                // the stored text as given, so they cannot match users created under the site's
                // settings, and the site cannot match users created this way.
                plain.Settings = new UserProviderSettings { Name = "plain", Provider = plain.Settings.Provider, ConnectionString = plain.Settings.ConnectionString, PasswordEncrypt = PasswordEncrypt.None };
                plain.CreateUser("u7.plain", "Plain", "secret", true);
                return string.Join(",", User.Login("u7.md5", "secret"), plain.Login("u7.md5", "secret"), plain.Login("u7.plain", "secret"), User.Login("u7.plain", "secret"),
                    User.Login("u7.cn", "密码"), User.Login("u7.cn", "口令"));
            });
            Assert.Equal("True,False,True,False,True,False", results);
        }
    }
}
