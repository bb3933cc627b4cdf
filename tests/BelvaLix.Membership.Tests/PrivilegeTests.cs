/*
 * Exercises the Privilege helpers of the site and, through Provider, XmlPrivilegeProvider
 * instances over other files, all inside site.Run. Each test keeps to privilege codes and App_Data
 * files of its own prefix, p1, p2 or p3, and returns one string or array for the asserts.
 */
using System;
using System.IO;
using System.Linq;
using System.Web;
using BelvaLix.Membership.Configuration;
using Xunit;

namespace BelvaLix.Membership.Tests
{
    [Collection("site")]
    public class PrivilegeTests
    {
        private readonly Site site;
        public PrivilegeTests(Site site) { this.site = site; }

        /// <summary>An XmlPrivilegeProvider of the site over another privileges file.</summary>
        private static XmlPrivilegeProvider Provider(string configFile)
        {
            // Settings is assigned directly, not read from the configuration, so the provider
            // works on the given configFile.
            return new XmlPrivilegeProvider { Settings = new PrivilegeProviderSettings { Name = "other", Provider = "BelvaLix.Membership.XmlPrivilegeProvider", ConfigFile = configFile } };
        }

        [Fact]
        public void GrantAndRevokeListEachIdOnce()
        {
            string lists = (string)site.Run(() =>
            {
                Privilege.AddUserToPrivilege("p1.edit", "u1", true);
                Privilege.AddUserToPrivilege("p1.edit", "xu1", true);
                Privilege.AddUserToPrivilege("p1.edit", "u1", true);
                Privilege.AddUserToPrivilege("p1.edit", "u2", false);
                Privilege.AddRoleToPrivilege("p1.edit", "r1", true);
                Privilege.AddRoleToPrivilege("p1.edit", "r1", true);
                Privilege.AddRoleToPrivilege("p1.edit", "r2", false);
                string before = string.Join(",", Privilege.AllowUsers("p1.edit")) + "|" + string.Join(",", Privilege.DenyUsers("p1.edit"))
                    + "|" + string.Join(",", Privilege.AllowRoles("p1.edit")) + "|" + string.Join(",", Privilege.DenyRoles("p1.edit"));
                // Removing u1 must leave xu1, whose id contains u1, in the allow list.
                Privilege.RemoveUserInPrivilege("p1.edit", "u1", true);
                Privilege.RemoveUserInPrivilege("p1.edit", "u2", false);
                Privilege.RemoveRoleInPrivilege("p1.edit", "r1", true);
                Privilege.RemoveRoleInPrivilege("p1.edit", "r2", false);
                XmlPrivilegeProvider fresh = Provider("~/App_Data/p1-privileges.xml");
                fresh.AddUserToPrivilege("p1.new", "u1", true);
                return before + "/" + string.Join(",", Privilege.AllowUsers("p1.edit")) + "|" + Privilege.DenyUsers("p1.edit").Length
                    + "|" + Privilege.AllowRoles("p1.edit").Length + "|" + Privilege.DenyRoles("p1.edit").Length + "/" + string.Join(",", fresh.AllowUsers("p1.new"));
            });
            // Before the removals: allow users xu1,u1 with u1 listed once despite two grants, deny
            // users u2, allow roles r1 once, deny roles r2; after them xu1 and three zero lengths;
            // last, u1 read back through the fresh provider's p1.new.
            Assert.Equal("xu1,u1|u2|r1|r2/xu1|0|0|0/u1", lists);
        }

        [Fact]
        public void GetAllPrivilegesListsEachCode()
        {
            string[] codes = (string[])site.Run(() =>
            {
                Privilege.AddUserToPrivilege("p2.read", "u1", true);
                Privilege.AddRoleToPrivilege("p2.write", "r1", false);
                // The XML comment sits before the privilege element, so p2.old must still be
                // listed when a comment node comes first.
                File.WriteAllText(HttpContext.Current.Server.MapPath("~/App_Data/p2-privileges.xml"),
                    "<membership><privileges><!-- kept --><privilege code=\"p2.old\" /></privileges></membership>");
                // An unclosed document; the asserts below are reached only if reading it through a
                // provider does not throw out of Run.
                File.WriteAllText(HttpContext.Current.Server.MapPath("~/App_Data/p2-broken.xml"), "<membership><privileges>");
                return Privilege.GetAllPrivileges().Concat(Provider("~/App_Data/p2-privileges.xml").GetAllPrivileges())
                    .Concat(Provider("~/App_Data/p2-broken.xml").GetAllPrivileges()).ToArray();
            });
            // Contains rather than Equal, so other codes in the lists do not fail the test.
            Assert.Contains("p2.read", codes);
            Assert.Contains("p2.write", codes);
            Assert.Contains("p2.old", codes);
        }

        [Fact]
        public void UserAndRoleRulesDecideByPrecedence()
        {
            string results = (string)site.Run(() =>
            {
                Privilege.AddUserToPrivilege("p3.user", "u1", true);
                Privilege.AddUserToPrivilege("p3.user", "u2", true);
                Privilege.AddUserToPrivilege("p3.user", "u2", false);
                Privilege.AddRoleToPrivilege("p3.role", "r1", true);
                Privilege.AddRoleToPrivilege("p3.role", "r2", true);
                Privilege.AddRoleToPrivilege("p3.role", "r2", false);
                // u2 and r2 are both allowed and denied and come out Deny; r3 has no rule at all,
                // so Undefined.
                return string.Join(",", Privilege.IsUserCanPass("p3.user", "u1"), Privilege.IsUserCanPass("p3.user", "u2"),
                    Privilege.IsRoleCanPass("p3.role", "r1"), Privilege.IsRoleCanPass("p3.role", "r2"), Privilege.IsRoleCanPass("p3.role", "r3"));
            });
            Assert.Equal("Allow,Deny,Allow,Deny,Undefined", results);
        }
    }
}
