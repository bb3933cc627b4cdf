/*
 * Exercises the static Role facade, plus one SqlXmlRoleProvider built by hand, inside the shared
 * example site. Each test runs its job through Site.Run so that HttpContext and Server.MapPath
 * resolve ~/App_Data/roles.xml. Each job joins what it observes into one comma-separated string,
 * and a single Assert.Equal compares it, so the order of values in the join must match the
 * expected literal. All tests of the collection share one site and its role file, so each test
 * uses its own ID prefix (r1. to r6.). Top-level roles are checked with Contains or Any rather
 * than as exact lists.
 */
using System;
using System.IO;
using System.Linq;
using System.Web;
using BelvaLix.Membership.Configuration;
using Xunit;

namespace BelvaLix.Membership.Tests
{
    /// <summary>A role of an application, with two properties kept as attributes of its XML node.</summary>
    public class Department : RoleInfo
    {
        /// <summary>
        /// With no Name, the value is stored under the property name, which is why
        /// FindRolesByProperty can search by "Code".
        /// </summary>
        [CustomProperty]
        public string Code { get; set; }
        /// <summary>
        /// Stored under "lv" rather than "Level", so lookups by property must use "lv", as
        /// FindRolesByProperty does.
        /// </summary>
        [CustomProperty(Name = "lv")]
        public int Level { get; set; }
    }

    /// <summary>
    /// Joins the xUnit collection whose fixture is Site, so every test class in it shares one
    /// running site and database, and its tests do not run in parallel with each other.
    /// </summary>
    [Collection("site")]
    public class RoleTests
    {
        private readonly Site site;
        public RoleTests(Site site) { this.site = site; }

        /// <summary>
        /// Sorts the IDs before joining so that the string does not depend on the order the facade
        /// returns roles in; children r1.dep and r1.blank always give "r1.blank/r1.dep".
        /// </summary>
        private static string Ids(System.Collections.Generic.IEnumerable<RoleInfo> roles)
        {
            return string.Join("/", roles.Select(r => r.RoleID).OrderBy(id => id));
        }

        [Fact]
        public void AddPlacesRolesAndKeepsCustomProperties()
        {
            string results = (string)site.Run(() =>
            {
                // An empty parent ID places the role at the top level, where GetChildRoles("", 1)
                // finds it.
                Role.Add(new RoleInfo { RoleID = "r1.top", RoleName = "Top", Manager = "m1" }, "");
                Role.Add<Department>(new Department { RoleID = "r1.dep", RoleName = "Dep", Manager = "m1", Code = "D-1", Level = 2 }, "r1.top");
                // The parent ID names no role, and the assertion expects the role to land at the
                // top level instead of being dropped.
                Role.Add(new RoleInfo { RoleID = "r1.orphan", RoleName = "Orphan", Manager = "m1" }, "r1.unknown");
                // Code stays null and Level 0, yet the role is still expected among r1.top's
                // children.
                Role.Add<Department>(new Department { RoleID = "r1.blank", RoleName = "Blank", Manager = "m1" }, "r1.top");
                Department department = Role.GetRole<Department>("r1.dep");
                // Reads the file itself to prove the node was written with a roleID attribute, not
                // just held in memory.
                string xml = File.ReadAllText(HttpContext.Current.Server.MapPath("~/App_Data/roles.xml"));
                // The one-argument GetChildRoles returns RoleInfo objects of direct children,
                // while the form with a depth returns role IDs.
                return string.Join(",", Ids(Role.GetChildRoles("r1.top")), Role.GetChildRoles("", 1).Contains("r1.orphan"),
                    department.RoleName, department.Code, department.Level, xml.Contains("roleID=\"r1.dep\""));
            });
            Assert.Equal("r1.blank/r1.dep,True,Dep,D-1,2,True", results);
        }

        [Fact]
        public void ReadUpdateAndDeleteRoles()
        {
            string results = (string)site.Run(() =>
            {
                Role.Add(new RoleInfo { RoleID = "r2.a", RoleName = "A", Manager = "m2" }, "");
                Role.Add<Department>(new Department { RoleID = "r2.child", RoleName = "Child", Manager = "m2", Code = "C", Level = 1 }, "r2.a");
                User.CreateUser("r2.user", "Member", "pw", true);
                Role.AddUserToRole("r2.user", "r2.a");
                RoleInfo role = Role.GetRole("r2.a");
                role.RoleName = "Renamed";
                Role.Update(role);
                Department child = Role.GetRole<Department>("r2.child");
                child.Code = "C2";
                Role.Update<Department>(child);
                string saved = File.ReadAllText(HttpContext.Current.Server.MapPath("~/App_Data/roles.xml"));
                // Captured before the delete, because the values checked afterwards describe a
                // role that no longer exists.
                string before = Role.GetRole("r2.a").RoleName + "," + Role.GetRoles().Any(r => r.RoleID == "r2.a") + "," + saved.Contains("Code=\"C2\"");
                // The assertion expects the delete to lift r2.child to the top level with its Code
                // kept as C2, and to leave r2.user in no roles.
                Role.Delete("r2.a");
                return string.Join(",", before, Role.GetRole("r2.a") == null, Role.GetChildRoles("", 1).Contains("r2.child"),
                    Role.GetUserRoles("r2.user").Count, Role.GetRole<Department>("r2.child").Code);
            });
            Assert.Equal("Renamed,True,True,True,True,0,C2", results);
        }

        [Fact]
        public void HierarchyChildrenMovesAndClear()
        {
            string results = (string)site.Run(() =>
            {
                foreach (string id in new[] { "r3.a", "r3.b", "r3.c", "r3.d" })
                {
                    Role.Add(new RoleInfo { RoleID = id, RoleName = id, Manager = "m3" }, "");
                }
                Role.AddChildRole("r3.a", "r3.b");
                Role.AddChildRole("r3.b", "r3.c");
                // Direct children of r3.a give only r3.b, while depth 100 also reaches the
                // grandchild r3.c. IsChild takes ancestor then descendant and looks through more
                // than one level.
                string tree = string.Join(",", Ids(Role.GetChildRoles("r3.a")), string.Join("/", Role.GetChildRoles("r3.a", 100).OrderBy(id => id)),
                    Role.IsChild("r3.a", "r3.c"), Role.IsChild("r3.c", "r3.a"));
                // Move takes the new parent first; putting r3.a under its own descendant r3.c is
                // expected to be refused, so r3.a stays above r3.c.
                Role.Move("r3.c", "r3.a");
                bool refused = Role.IsChild("r3.a", "r3.c");
                // Moves r3.c from r3.b to r3.d, so r3.b no longer has it below.
                Role.Move("r3.d", "r3.c");
                bool moved = Role.IsChild("r3.d", "r3.c") && !Role.IsChild("r3.b", "r3.c");
                // A role removed from its parent is expected to reappear at the top level.
                Role.RemoveChildRole("r3.d", "r3.c");
                bool removed = !Role.IsChild("r3.d", "r3.c") && Role.GetChildRoles("", 1).Contains("r3.c");
                // Clearing returns r3.b to the top level, and r3.a can take new children
                // afterwards.
                Role.ClearChildRoles("r3.a");
                Role.AddChildRole("r3.a", "r3.d");
                return string.Join(",", tree, refused, moved, removed, Role.GetChildRoles("", 1).Contains("r3.b"),
                    Role.GetChildRoles("", 1).Contains("r3.a"), Role.IsChild("r3.a", "r3.d"));
            });
            Assert.Equal("r3.b,r3.b/r3.c,True,False,True,True,True,True,True,True", results);
        }

        [Fact]
        public void MembersOfRoles()
        {
            string results = (string)site.Run(() =>
            {
                Role.Add(new RoleInfo { RoleID = "r4.a", RoleName = "A", Manager = "m4" }, "");
                Role.Add(new RoleInfo { RoleID = "r4.b", RoleName = "B", Manager = "m4" }, "r4.a");
                User.CreateUser("r4.user", "Member", "pw", true);
                Role.AddUserToRole("r4.user", "r4.a");
                // The second add of the same user and role is expected to leave a single
                // membership: r4.a lists the user once, and after one removal no link remains.
                Role.AddUserToRole("r4.user", "r4.a");
                // A role whose node is in another roles file, one that does not exist yet.
                SqlXmlRoleProvider other = new SqlXmlRoleProvider { Settings = new RoleProviderSettings { Name = "other", Provider = "BelvaLix.Membership.SqlXmlRoleProvider",
                    ConnectionString = "Membership", ConfigFile = "~/App_Data/r4-roles.xml" } };
                // Writes to a separate roles file that does not yet exist. The Role facade is then
                // expected to link the user to a role held in that file.
                other.Add(new RoleInfo { RoleID = "r4.elsewhere", RoleName = "E", Manager = "m4" }, "");
                Role.AddUserToRole("r4.user", "r4.elsewhere");
                // GetUserRoles with a depth is expected to give only r4.b, the role under r4.a,
                // and not the roles the user holds directly.
                string before = string.Join(",", Ids(Role.GetUserRoles("r4.user")), string.Join("/", Role.GetUserRoles("r4.user", 100)),
                    string.Join("/", Role.GetRoleUsers("r4.a").Select(u => u.UserID + ":" + u.Name)));
                Role.RemoveUserInRole("r4.user", "r4.a");
                return before + "," + Role.GetUserRoles("r4.user").Count + "," + Role.GetRoleUsers("r4.a").Count;
            });
            Assert.Equal("r4.a/r4.elsewhere,r4.b,r4.user:Member,1,0", results);
        }

        [Fact]
        public void ManagerRolesAndRoleManagersAgree()
        {
            string results = (string)site.Run(() =>
            {
                Role.Add(new RoleInfo { RoleID = "r5.a", RoleName = "A", Manager = "boss5" }, "");
                // "xboss5" contains "boss5", and the expected result shows that manager names
                // match whole, not as substrings.
                Role.Add(new RoleInfo { RoleID = "r5.b", RoleName = "B", Manager = "xboss5" }, "");
                // Manager holds a comma-separated list; GetRoleManagers splits it, and
                // GetManagerRoles finds r5.c through either name.
                Role.Add(new RoleInfo { RoleID = "r5.c", RoleName = "C", Manager = "erin5,frank5" }, "");
                return string.Join(",", Ids(Role.GetManagerRoles("boss5")), string.Join("/", Role.GetRoleManagers("r5.a")),
                    Ids(Role.GetManagerRoles("xboss5")), string.Join("/", Role.GetRoleManagers("r5.c")), Ids(Role.GetManagerRoles("frank5")));
            });
            Assert.Equal("r5.a,boss5,r5.b,erin5/frank5,r5.c", results);
        }

        [Fact]
        public void FindRolesByProperty()
        {
            string results = (string)site.Run(() =>
            {
                Role.Add<Department>(new Department { RoleID = "r6.a", RoleName = "A", Manager = "m6", Code = "find-6", Level = 6 }, "");
                Role.Add<Department>(new Department { RoleID = "r6.b", RoleName = "B", Manager = "m6", Code = "other-6", Level = 6 }, "r6.a");
                // Searches by stored name and by text value: "6" matches the int Level of both
                // roles, whether top-level or nested.
                return string.Join(",", string.Join("/", Role.GetRoles("Code", "find-6")), string.Join("/", Role.GetRoles("lv", "6").OrderBy(id => id)));
            });
            Assert.Equal("r6.a,r6.a/r6.b", results);
        }
    }
}
