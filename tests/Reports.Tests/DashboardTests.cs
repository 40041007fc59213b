using Xunit;

namespace Reports.Tests
{
    public class DashboardTests
    {
        private const string Grid = "/DashboardSetup/DashboardGridPartialView", Roles = "/DashboardSetup/DashboardRoleGridPartialView", Tokens = "/DashboardApiToken/DashboardAPITokenGridPartialView";

        private static int NewRole() => Db.Scalar<int>("INSERT INTO Role (Name) VALUES (@name); SELECT LAST_INSERT_ID();", new { name = Db.Unique("role") });

        private static int Dashboard(string name) => Db.Scalar<int>("INSERT INTO Dashboard (Name, IsActive) VALUES (@name, 1); SELECT LAST_INSERT_ID();", new { name });

        private static int Role(int userId, params int[] dashboards)
        {
            var roleId = NewRole();
            Db.Execute("INSERT INTO UserRole (UserId, RoleId) VALUES (@userId, @roleId)", new { userId, roleId });
            foreach (var dashboardId in dashboards)
                Db.Execute("INSERT INTO DashboardRole (DashboardId, RoleId, CanEdit) VALUES (@dashboardId, @roleId, 0)", new { dashboardId, roleId });
            return roleId;
        }

        private static int Token(int dashboardId, int days = 30, string ip = null, int? max = null, int current = 0, int? userId = null) =>
            Db.Scalar<int>("INSERT INTO DashboardApiToken (DashboardId, Token, ExpireDateTime, IP, MaximumViewTimes, CurrentViewTimes, ImpersonateUserId) VALUES (@dashboardId, 'right', @expire, @ip, @max, @current, @userId); SELECT LAST_INSERT_ID();",
                new { dashboardId, expire = System.DateTime.Today.AddDays(days), ip, max, current, userId });

        [Fact]
        public void SetupListsAddsUpdatesDeletesDashboardsAndRoles()
        {
            var admin = Site.Admin();
            var name = Db.Unique("dash");
            Assert.Contains(name, admin.Post(Grid + "Add", ("Name", name), ("IsActive", "true")));
            Assert.Contains("Column &#39;Name&#39; cannot be null", admin.Post(Grid + "Add", ("Name", "")));
            var id = Db.Scalar<string>("SELECT Id FROM Dashboard WHERE Name = @name", new { name });
            Assert.Contains("New dashboard", admin.Get("/DashboardDesign/GetReport?Id=" + id));
            admin.Post(Grid + "Update", ("Id", id), ("Name", name + "b"));
            Assert.False(Db.Scalar<bool>("SELECT IsActive FROM Dashboard WHERE Id = @id", new { id }));
            Assert.Contains(name + "b", admin.Get("/DashboardSetup/Index"));

            int viewers = NewRole(), editors = NewRole();
            admin.Post("/DashboardSetup/CacheDashboardEdited", ("Id", id));
            admin.Post(Roles + "Add", ("RoleId", viewers.ToString()));
            var roles = admin.Post(Roles + "Add", ("RoleId", editors.ToString()), ("CanEdit", "true"));
            Assert.Contains("<td>Yes</td>", roles);
            Assert.Contains("<td>No</td>", roles);
            Assert.Contains("Duplicate entry", admin.Post(Roles + "Add", ("RoleId", viewers.ToString())));
            var roleRow = Db.Scalar<string>("SELECT Id FROM DashboardRole WHERE RoleId = @viewers", new { viewers });
            Assert.DoesNotContain("<td>No</td>", admin.Post(Roles + "Delete", ("Id", roleRow)));

            Assert.DoesNotContain(name, admin.Post(Grid + "Delete", ("Id", id)));
        }

        [Fact]
        public void DesignerOpensForAdminOrCanEditRoleButNotWhenLocked()
        {
            var id = Dashboard(Db.Unique("design"));
            var path = "/DashboardDesign/Index/" + id;
            var admin = Site.Admin();
            var user = Site.NewUser(out var userId);
            Assert.Contains("/DashboardDesign/GetReport?Id=" + id, admin.Get(path));
            var roleId = Role(userId, id);
            Assert.Contains("User not allowed to view this screen", user.Get(path));
            Assert.Contains("User not allowed to view this screen", user.Post("/DashboardDesign/SaveReport?Id=" + id, ("layout", "mine")));
            Db.Execute("UPDATE DashboardRole SET CanEdit = 1 WHERE RoleId = @roleId", new { roleId });
            Assert.Contains("/DashboardDesign/SaveReport?Id=" + id, user.Get("/DashboardDesign/Index?Id=" + id));
            Assert.Contains("Report saved", user.Post("/DashboardDesign/SaveReport?Id=" + id, ("layout", "mine")));
            Db.Execute("UPDATE Dashboard SET IsLocked = 1 WHERE Id = @id", new { id });
            Assert.Contains("Dashboard is locked for editing", admin.Get(path));
            Assert.Contains("Dashboard is locked for editing", user.Get(path));
            Assert.Contains("Dashboard is locked for editing", admin.Post("/DashboardDesign/SaveReport?Id=" + id, ("layout", "locked")));
        }

        [Fact]
        public void DesignerLoadsDefaultThenSavedLayoutAndPreviews()
        {
            var admin = Site.Admin();
            var layout = Db.Unique("layout");
            var id = Dashboard(layout);
            Assert.Matches("MyReportName<.*>New dashboard", admin.Get("/DashboardDesign/GetReport?Id=" + id));
            Assert.Contains("Report saved", admin.Post("/DashboardDesign/SaveReport?Id=" + id, ("layout", layout)));
            Assert.Contains(">" + layout + "</textarea>", admin.Get("/DashboardDesign/GetReport?Id=" + id));
            Assert.Contains("<pre>preview me</pre>", admin.Post("/DashboardDesign/PreviewReport", ("layout", "preview me")));
        }

        [Fact]
        public void HomeListsTheUsersDashboardsAndShowsTheChosenOne()
        {
            var user = Site.NewUser(out var userId);
            string first = Db.Unique("home"), second = Db.Unique("home"), other = Db.Unique("home");
            int firstId = Dashboard(first), secondId = Dashboard(second);
            Dashboard(other);
            Site.Admin().Post("/DashboardDesign/SaveReport?Id=" + secondId, ("layout", second + " layout"));
            Role(userId, firstId, secondId);
            var home = user.Get("/Home/Index");
            Assert.Contains(first, home);
            Assert.Contains(second, home);
            Assert.DoesNotContain(other, home);
            user.Post("/Home/CacheHomeDashboardId", ("Id", secondId.ToString()));
            var viewer = user.Get("/Home/GetReport");
            Assert.Contains("<pre>" + second + " layout</pre>", viewer);
            Assert.Contains("<dt>UserId</dt><dd>" + userId + "</dd>", viewer);
        }

        [Fact]
        public void ApiTokensListAddUpdateDelete()
        {
            var admin = Site.Admin();
            var dashboardId = Dashboard(Db.Unique("api")).ToString();
            var token = Db.Unique("token");
            Assert.Contains(token, admin.Post(Tokens + "Add", ("DashboardId", dashboardId), ("Token", token), ("MaximumViewTimes", "2"), ("ExpireDateTime", "2030-01-01")));
            Assert.Contains("Column &#39;Token&#39; cannot be null", admin.Post(Tokens + "Add", ("DashboardId", dashboardId), ("ExpireDateTime", "2030-01-01")));
            var id = Db.Scalar<int>("SELECT Id FROM DashboardApiToken WHERE Token = @token", new { token }).ToString();
            admin.Post(Tokens + "Update", ("Id", id), ("DashboardId", dashboardId), ("Token", token + "b"), ("MaximumViewTimes", "5"), ("ExpireDateTime", "2031-02-03"), ("IP", "192.0.2.1"));
            var page = admin.Get("/DashboardApiToken/Index");
            Assert.Contains(token + "b\" /><input name=\"MaximumViewTimes\" value=\"5\" /><input name=\"ExpireDateTime\" value=\"2031-02-03\"", page);
            Assert.Contains($"<a href=\"/DashboardApi/Index/{id}?token={token}b\">", page);
            Assert.DoesNotContain(token, admin.Post(Tokens + "Delete", ("Id", id)));
        }

        [Fact]
        public void PublicLinkRefusesEachBadRequestWithErrorApiAndLog()
        {
            var d = Dashboard(Db.Unique("public"));
            var ok = Token(d);
            var cases = new[]
            {
                ("", "Id is null"),
                ("/" + ok, "token is null"),
                ("/" + (ok + 1000000) + "?token=right", "cant find dashboard"),
                ("/" + ok + "?token=wrong", "token is not matching"),
                ("/" + Token(d, 0) + "?token=right", "Dashboard api expired"),
                ("/" + Token(d, ip: "192.0.2.1") + "?token=right", "IP not matching"),
                ("?Id=" + Token(d, max: 2, current: 2) + "&token=right", "Exceded maxium view times"),
            };
            foreach (var (query, message) in cases)
            {
                var before = Db.Scalar<int>("SELECT COALESCE(MAX(Id), 0) FROM ErrorLog");
                Assert.Contains("Error processing the request", new Site().Get("/DashboardApi/Index" + query));
                Assert.Equal(message, Db.Scalar<string>("SELECT Message FROM ErrorLog WHERE Id > @before AND ScreenName = 'DashboardApi'", new { before }));
            }
        }

        [Fact]
        public void PublicLinkShowsDashboardAsImpersonatedUserAndCountsView()
        {
            var dashboardId = Dashboard(Db.Unique("public"));
            Site.Admin().Post("/DashboardDesign/SaveReport?Id=" + dashboardId, ("layout", "public layout"));
            var userId = Db.NewUser(Db.Unique("viewer"), "x");
            var id = Token(dashboardId, max: 3, current: 1, userId: userId);
            var visitor = new Site();
            var page = visitor.Get("/DashboardApi/Index/" + id + "?token=right");
            Assert.Contains("data-load=\"/DashboardApi/GetReport\"", page);
            Assert.DoesNotContain("<nav>", page);
            Assert.Contains("<pre>public layout</pre><dl><dt>UserId</dt><dd>" + userId + "</dd>", visitor.Get("/DashboardApi/GetReport"));
            Assert.Contains("Error processing the request", visitor.Get("/DashboardApi/GetReport"));
            Assert.Equal(2, Db.Scalar<int>("SELECT CurrentViewTimes FROM DashboardApiToken WHERE Id = @id", new { id }));
        }
    }
}
