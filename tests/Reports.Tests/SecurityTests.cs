/*
 * Exercises the admin screens for users, roles, user IPs and the error and login logs, plus
 * profile and password changes, through real sessions against the running site. Each test creates
 * its users and roles with unique names, either through Db or through the admin screens. It looks
 * up their ids with direct queries, then checks the HTML responses and, in places, the database
 * rows. The tests that change passwords or end a session act as a freshly created admin from
 * Site.NewUser rather than the seeded admin.
 */
using Xunit;

namespace Reports.Tests
{
    public class SecurityTests
    {
        /// <summary>
        /// Returns the Id as a string, ready to post as a form value; it is null when no role has
        /// that name.
        /// </summary>
        private static string RoleId(string name) => Db.Scalar<string>("SELECT Id FROM Role WHERE Name = @name", new { name });

        [Fact]
        public void UsersAreListedAddedUpdatedAndDeleted()
        {
            var site = Site.Admin();
            var a = Db.Unique("ua") + "@test.local";
            var b = Db.Unique("ub") + "@test.local";
            Assert.Contains(a, site.Post("/User/UserAdd", ("UserCaption", "A"), ("Email", a)));
            Assert.Contains(b, site.Post("/User/UserAdd", ("UserCaption", "B"), ("Email", b), ("IsAdmin", "true")));
            // A second add with the same email must surface the database's duplicate-key message
            // in the response.
            Assert.Contains("Duplicate entry", site.Post("/User/UserAdd", ("Email", a)));
            var id = Db.Scalar<int>("SELECT Id FROM `User` WHERE Email = @a", new { a });
            // User a is updated to carry b's caption with an "x" suffix, keeps its email and gets
            // an expire date. The next line reads the stored date back.
            Assert.Contains("value=\"" + b + "x\"", site.Post("/User/UserUpdate", ("Id", id.ToString()), ("UserCaption", b + "x"), ("Email", a), ("ExpireDate", "2040-01-02")));
            Assert.Equal("2040-01-02", Db.Scalar<System.DateTime>("SELECT ExpireDate FROM `User` WHERE Id = " + id).ToString("yyyy-MM-dd"));
            Assert.DoesNotContain(a, site.Post("/User/UserDelete", ("Id", id.ToString())));
            // The second user is removed without an assertion here; the following list check
            // confirms it is gone.
            site.Post("/User/UserDelete", ("Id", Db.Scalar<int>("SELECT Id FROM `User` WHERE Email = @b", new { b }).ToString()));
            Assert.DoesNotContain(b, site.Get("/User/Index"));
        }

        [Fact]
        public void ChosenUserGetsRolesAndIPsAndAnIPLimitsSignIn()
        {
            var site = Site.Admin();
            var email = Db.Unique("chosen") + "@test.local";
            // The user is inserted directly with an encrypted password, so the admin screens are
            // not needed to create it.
            var id = Db.NewUser(email, "Secret1!");
            var role = Db.Unique("role");
            site.Post("/Role/Add", ("Name", role));
            // This call chooses the user for the following role and IP actions, which post no
            // UserId of their own.
            site.Post("/User/CacheUserEdited", ("Id", id.ToString()));
            Assert.Contains("<td>" + role + "</td>", site.Post("/User/UserRoleAdd", ("RoleId", RoleId(role))));
            Assert.Contains("Duplicate entry", site.Post("/User/UserRoleAdd", ("RoleId", RoleId(role))));
            Assert.Contains("<td>192.0.2.7</td>", site.Post("/User/UserIPAdd", ("IP", "192.0.2.7")));
            // The user's only allowed IP is not the address the test connects from, and the test
            // expects the sign-in to be refused with the password message.
            Assert.Contains("password is incorrect", new Site().SignIn(email, "Secret1!"));
            Assert.Contains("<td>127.0.0.1</td>", site.Post("/User/UserIPAdd", ("IP", "127.0.0.1")));
            // Once the loopback address is allowed as well, the same credentials reach the home
            // page.
            Assert.Contains("<h2>Home</h2>", new Site().SignIn(email, "Secret1!"));
            Assert.DoesNotContain("<td>" + role, site.Post("/User/UserRoleDelete", ("Id", Db.Scalar<string>("SELECT Id FROM UserRole WHERE UserId = " + id))));
            Assert.DoesNotContain("127.0.0.1", site.Post("/User/UserIPDelete", ("Id", Db.Scalar<string>("SELECT MAX(Id) FROM UserIP WHERE UserId = " + id))));
        }

        [Fact]
        public void UserIPsScreenAddsListsAndDeletes()
        {
            var site = Site.Admin();
            var id = Db.NewUser(Db.Unique("ips") + "@test.local", "Secret1!").ToString();
            // These IPs are unique strings, not addresses; the test expects them to be stored and
            // listed as given.
            string ip1 = Db.Unique("ip"), ip2 = Db.Unique("ip");
            site.Post("/UserIP/UserIPAdd", ("UserId", id), ("IP", ip1));
            Assert.Contains(ip2, site.Post("/UserIP/UserIPAdd", ("UserId", id), ("IP", ip2)));
            Assert.Contains(ip1, site.Get("/UserIP/Index"));
            Assert.DoesNotContain(ip2, site.Post("/UserIP/UserIPDelete", ("Id", Db.Scalar<string>("SELECT MAX(Id) FROM UserIP WHERE UserId = " + id))));
        }

        [Fact]
        public void UserRolesScreenAddsRefusesDuplicateAndDeletes()
        {
            var site = Site.Admin();
            var email = Db.Unique("roles") + "@test.local";
            var id = Db.NewUser(email, "Secret1!").ToString();
            var role = Db.Unique("role");
            site.Post("/Role/Add", ("Name", role));
            // This screen takes UserId in the form, unlike User/UserRoleAdd, which uses the user
            // chosen for the session.
            Assert.Contains(email, site.Post("/UserRole/UserRoleGridPartialViewAdd", ("UserId", id), ("RoleId", RoleId(role))));
            Assert.Contains("Duplicate entry", site.Post("/UserRole/UserRoleGridPartialViewAdd", ("UserId", id), ("RoleId", RoleId(role))));
            Assert.Contains(email, site.Get("/UserRole/Index"));
            Assert.DoesNotContain(email, site.Post("/UserRole/UserRoleGridPartialViewDelete", ("Id", Db.Scalar<string>("SELECT Id FROM UserRole WHERE UserId = " + id))));
        }

        [Fact]
        public void RolesAreAddedRenamedAndDeleted()
        {
            var site = Site.Admin();
            var role = Db.Unique("role");
            Assert.Contains("value=\"" + role + "\"", site.Post("/Role/Add", ("Name", role)));
            Assert.Contains("Duplicate entry", site.Post("/Role/Add", ("Name", role)));
            var id = RoleId(role);
            // The rename keeps the Id, and the response must show the new name.
            Assert.Contains("value=\"" + role + "x\"", site.Post("/Role/Update", ("Id", id), ("Name", role + "x")));
            Assert.DoesNotContain(role, site.Post("/Role/Delete", ("Id", id)));
        }

        [Fact]
        public void MyProfileShowsItsPartsAndChangesPasswordWithChecks()
        {
            // A fresh admin is used, so the seeded admin's password and theme stay unchanged.
            var site = Site.NewUser(out var id, isAdmin: true);
            var email = Db.Scalar<string>("SELECT Email FROM `User` WHERE Id = " + id);
            var page = site.Get("/MyProfile/Index");
            Assert.Contains("Change password of " + email, page);
            // The profile page must show a success cell; the only sign-in this user has made is
            // the one in NewUser.
            Assert.Contains("<td>success</td>", page);
            Assert.Contains("true", site.Post("/MyProfile/ChangeTheme", ("Theme", "Moderno"), ("Style", "Dark")));
            Assert.Contains("Theme: Moderno, style: Dark", site.Get("/MyProfile/UserThemeGridPartialView"));
            // Posting with no fields must reset the theme and style to their defaults.
            site.Post("/MyProfile/ChangeTheme");
            Assert.Contains("Theme: default, style: default", site.Get("/MyProfile/UserThemeGridPartialView"));
            // The new password is always "New1!"; only the old password and the confirmation vary.
            string Change(string old, string confirm) => site.Post("/MyProfile/ChangePassword", ("OldPassword", old), ("NewPassword", "New1!"), ("ConfirmPassword", confirm));
            Assert.Contains("Please confirm your password", Change("Secret1!", "New2!"));
            Assert.Contains("The old password is not correct", Change("wrong", "New1!"));
            Assert.Contains("True", Change("Secret1!", "New1!"));
            // This action takes the current password in ConfirmPassword. "Secret1!" stopped being
            // current after the change above, so the request is refused. The next call passes
            // "New1!" and sets "New2!".
            Assert.Contains("The old password is not correct", site.Post("/User/ChangePassword", ("ConfirmPassword", "Secret1!"), ("NewPassword", "New2!")));
            Assert.Contains("True", site.Post("/User/ChangePassword", ("ConfirmPassword", "New1!"), ("NewPassword", "New2!")));
            Assert.Contains("<h2>Home</h2>", new Site().SignIn(email, "New2!"));
        }

        [Fact]
        public void AnotherUsersPasswordNeedsYourPasswordAndTheFifthChangeSignsOut()
        {
            // Uses a fresh admin because the fifth change is expected to end the session.
            var site = Site.NewUser(out _, isAdmin: true);
            var email = Db.Unique("target") + "@test.local";
            var target = Db.NewUser(email, "Secret1!").ToString();
            string Change(string pw, string confirm, string yours) => site.Post("/User/UserPasswordUpdate", ("Id", target), ("NewPassword", pw), ("ConfirmPassword", confirm), ("YourPassword", yours));
            Assert.Contains("Your password is not correct", Change("P1", "P1", "wrong"));
            Assert.Contains("do not match", Change("P1", "P2", "Secret1!"));
            // Changes one through five to P1 to P5 must each succeed while the Users screen is
            // still reachable before each change.
            for (var i = 1; i <= 5; i++)
            {
                Assert.Contains("<h2>Users</h2>", site.Get("/User/Index"));
                Assert.Contains(email, Change("P" + i, "P" + i, "Secret1!"));
            }
            // After the fifth change the session no longer opens the Users screen and shows the
            // sign-in page.
            Assert.Contains("Sign in", site.Get("/User/Index"));
            // The target signs in with the last password, P5, and must land on a warning page.
            Assert.Contains("<h2>Warning</h2>", new Site().SignIn(email, "P5"));
        }

        [Fact]
        public void ErrorLogAndLoginLogListDeleteAndDeleteAll()
        {
            var site = Site.Admin();
            var role = Db.Unique("role");
            // The first add succeeds, and the two repeats fail on the duplicate name. The test
            // expects those failures to appear in the error log with the role name.
            for (var i = 0; i < 3; i++)
                site.Post("/Role/Add", ("Name", role));
            Assert.Contains(role, site.Get("/ErrorLog/Index"));
            var m = new { m = "%" + role + "%" };
            var error = Db.Scalar<int>("SELECT MAX(Id) FROM ErrorLog WHERE Message LIKE @m", m);
            // Deleting one entry must drop it from the returned grid.
            Assert.DoesNotContain("value=\"" + error + "\"", site.Post("/ErrorLog/Delete", ("Id", error.ToString())));
            // A GET to DeleteAll must not delete anything, and only the POST below clears the
            // entries.
            site.Get("/ErrorLog/DeleteAll");
            Assert.Contains(role, site.Get("/ErrorLog/Index"));
            site.Post("/ErrorLog/DeleteAll");
            Assert.Equal(0, Db.Scalar<int>("SELECT COUNT(*) FROM ErrorLog WHERE Message LIKE @m", m));

            var email = Db.Unique("log") + "@test.local";
            var id = Db.NewUser(email, "Secret1!");
            // One failed and one successful sign-in give the login log entries for this user.
            new Site().SignIn(email, "wrong");
            new Site().SignIn(email, "Secret1!");
            Assert.Contains(email, site.Get("/LoginLog/Index"));
            var log = Db.Scalar<int>("SELECT MAX(Id) FROM UserLoginLog WHERE UserId = " + id);
            Assert.DoesNotContain("value=\"" + log + "\"", site.Post("/LoginLog/Delete", ("Id", log.ToString())));
            // The same rule holds here: a GET leaves the log intact and the POST empties it for
            // this user.
            site.Get("/LoginLog/DeleteAll");
            Assert.Contains(email, site.Get("/LoginLog/Index"));
            site.Post("/LoginLog/DeleteAll");
            Assert.Equal(0, Db.Scalar<int>("SELECT COUNT(*) FROM UserLoginLog WHERE UserId = " + id));
        }

        [Fact]
        public void NonAdminGetsReportErrorOnAdminScreens()
        {
            var site = Site.NewUser(out var userId);
            foreach (var screen in new[] { "User", "UserIP", "UserRole", "Role", "ErrorLog", "LoginLog" })
                Assert.Contains("User not allowed to view this screen", site.Get("/" + screen + "/Index"));
            Assert.Contains("<h2>My profile</h2>", site.Get("/MyProfile/Index"));
            var role = Db.Unique("role");
            // Every admin action receives the same generic fields. The role name goes in as both
            // Name and IP, so any action that did run would leave a visible trace.
            foreach (var action in new[] { "ErrorLog/ErrorLogGridPartialView", "ErrorLog/Delete", "ErrorLog/DeleteAll", "LoginLog/LoginLogGridPartialView", "LoginLog/Delete", "LoginLog/DeleteAll",
                "DashboardApiToken/DashboardAPITokenGridPartialView", "DashboardApiToken/DashboardAPITokenGridPartialViewAdd", "DashboardApiToken/DashboardAPITokenGridPartialViewUpdate", "DashboardApiToken/DashboardAPITokenGridPartialViewDelete",
                "UserRole/UserRoleGridPartialViewAdd", "UserRole/UserRoleGridPartialViewDelete", "Role/Add", "Role/Update", "Role/Delete", "UserIP/UserIPAdd", "UserIP/UserIPDelete",
                "User/UserAdd", "User/UserRoleAdd", "User/UserRoleDelete", "DashboardSetup/DashboardGridPartialViewAdd", "DashboardSetup/DashboardRoleGridPartialViewDelete",
                "ReportSetup/ReportAdd", "ReportSetup/ReportDelete", "SubReportSetup/SubReportUpdate", "SubReportSetup/SubReportDelete", "SubReportSetup/ColumnRenameAdd",
                "VerticalReportSetup/VerticalReportAdd", "VerticalReportSetup/VerticalReportDelete", "VerticalReportSetup/VerticalReportRoleAdd" })
                Assert.Contains("User not allowed to view this screen", site.Post("/" + action, ("Id", "0"), ("Name", role), ("UserId", userId.ToString()), ("RoleId", "0"), ("IP", role)));
            // No role with that name exists, which shows that Role/Add was refused and not merely
            // answered with a message.
            Assert.Equal(0, Db.Scalar<int>("SELECT COUNT(*) FROM Role WHERE Name = @role", new { role }));
            // A session that never signed in must get the same refusal.
            Assert.Contains("User not allowed to view this screen", new Site().Post("/LoginLog/DeleteAll"));
        }
    }
}
