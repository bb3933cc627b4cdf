/*
 * Checks login, roles and privileges through two paths: full page requests via SiteHost.Request,
 * and facade jobs via Site.Run. Login state travels only in the cookie that Request passes in and
 * updates by ref. Requests that share one cookie variable therefore act as one browser session,
 * and a fresh variable starts another. Privilege answers are ValidateResult values (Allow, Deny,
 * Undefined).
 */
using System;
using System.Linq;
using Xunit;

namespace BelvaLix.Membership.Tests
{
    [Collection("site")]
    public class WebTests
    {
        private readonly Site site;
        public WebTests(Site site) { this.site = site; }

        [Fact]
        public void LoginMakesTheSessionsLaterRequestsAuthenticated()
        {
            site.Run(() =>
            {
                User.CreateUser("w2.user", "Web", "pw", true);
                Role.Add(new RoleInfo { RoleID = "w2.role", RoleName = "Web", Manager = "m" }, "");
                Role.AddUserToRole("w2.user", "w2.role");
                return null;
            });
            // Null means the first request carries no cookie; Request stores the cookie the
            // response sets back into it.
            string cookie = null;
            Assert.Contains("Login: True", site.Host.Request("login=1&user=w2.user&password=pw", ref cookie));
            // Sent with the cookie from the successful login, so the page is expected to show the
            // user as authenticated and in w2.role.
            string later = site.Host.Request("role=w2.role", ref cookie);
            Assert.Contains("Name: w2.user", later);
            Assert.Contains("IsAuthenticated: True", later);
            Assert.Contains("IsInRole(w2.role): True", later);
            Assert.Contains("IsInRole(w2.other): False", site.Host.Request("role=w2.other", ref cookie));

            string stranger = null;
            // A failed login leaves the second session anonymous, so its later page shows an empty
            // name and no roles.
            Assert.Contains("Login: False", site.Host.Request("login=1&user=w2.user&password=wrong", ref stranger));
            string anonymous = site.Host.Request("role=w2.role", ref stranger);
            Assert.Contains("Name: </p>", anonymous);
            Assert.Contains("IsAuthenticated: False", anonymous);
            Assert.Contains("IsInRole(w2.role): False", anonymous);
            Assert.Contains("set -euo pipefail", site.Host.Request("", ref cookie, "run.sh"));
        }

        [Fact]
        public void CookiesTheClientSetsAuthenticateNobody()
        {
            // Builds a separate host whose configuration denies anonymous users. The shared site
            // stays unchanged for the other tests.
            SiteHost host = SiteHost.Create(config => config.Replace("<system.web>", "<system.web><authorization><deny users=\"?\" /></authorization>"));
            string cookie = "BelvaLix_IsAuthenticated=true; BelvaLix_UserName=w2.user";
            // The page's own text is expected to be absent, because cookies the client writes
            // itself do not count as a login.
            Assert.DoesNotContain("IsAuthenticated:", host.Request("", ref cookie));
        }

        [Fact]
        public void UsersRolesAndPrivilegesThroughTheUser()
        {
            string results = (string)site.Run(() =>
            {
                User.CreateUser("u8.user", "Roles", "pw", true);
                Role.Add(new RoleInfo { RoleID = "u8.parent", RoleName = "Parent", Manager = "m" }, "");
                Role.Add(new RoleInfo { RoleID = "u8.child", RoleName = "Child", Manager = "m" }, "u8.parent");
                Role.Add(new RoleInfo { RoleID = "u8.other", RoleName = "Other", Manager = "m" }, "");
                Privilege.AddRoleToPrivilege("u8.code", "u8.child", true);
                User user = new User("u8.user");
                user.AppendRole("u8.parent");
                user.AppendRole("u8.other");
                user.RemoveRole("u8.other");
                // Only u8.parent remains after removing u8.other, and the facade agrees with a
                // count of 1.
                string roles = string.Join("/", user.GetRoles().Select(r => r.RoleID)) + "," + User.GetUserRoles("u8.user").Count;
                // With false, only roles held directly count. With true, u8.child also counts
                // because it sits under the held u8.parent.
                string inRole = string.Join(",", user.IsInRole("u8.parent", false), user.IsInRole("u8.child", false), user.IsInRole("u8.child", true),
                    user.IsInRole("u8.other", true));
                // The privilege is granted to u8.child only, so it is Undefined when inherited
                // roles are ignored and Allow when they are included.
                string roleRules = user.IsCanPass("u8.code", false) + "," + user.IsCanPass("u8.code", true);
                // A user-level rule that forbids is expected to override the Allow the user gets
                // through roles.
                user.AppendPrivilege("u8.code", false);
                string denied = user.IsCanPass("u8.code", true).ToString();
                // Removing the user rule returns the answer to the role-based Allow.
                user.RemovePrivilege("u8.code", false);
                return string.Join(",", roles, inRole, roleRules, denied, user.IsCanPass("u8.code", true));
            });
            Assert.Equal("u8.parent,1,True,False,True,False,Undefined,Allow,Deny,Allow", results);
        }

        [Fact]
        public void RolesDecideWhereNoUserRuleDoes()
        {
            string results = (string)site.Run(() =>
            {
                User.CreateUser("p3.user", "Roles", "pw", true);
                Role.Add(new RoleInfo { RoleID = "p3.allowed", RoleName = "A", Manager = "m" }, "");
                Role.Add(new RoleInfo { RoleID = "p3.denied", RoleName = "D", Manager = "m" }, "");
                Role.AddUserToRole("p3.user", "p3.allowed");
                Privilege.AddRoleToPrivilege("p3.code", "p3.allowed", true);
                Privilege.AddRoleToPrivilege("p3.code", "p3.denied", false);
                ValidateResult allowed = Privilege.IsUserCanPass("p3.code", "p3.user");
                // Once the user also holds a role that denies the code, the Deny is expected to
                // win over the other role's Allow.
                Role.AddUserToRole("p3.user", "p3.denied");
                // A code with no rules gives Undefined, and searching 100 levels does not change
                // that.
                return string.Join(",", allowed, Privilege.IsUserCanPass("p3.code", "p3.user"), Privilege.IsUserCanPass("p3.none", "p3.user"),
                    Privilege.IsUserCanPass("p3.none", "p3.user", 100));
            });
            Assert.Equal("Allow,Deny,Undefined,Undefined", results);
        }
    }
}
