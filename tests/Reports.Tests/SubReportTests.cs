/*
 * Integration tests drive the sub-report, vertical-report and report-document pages through a Site
 * client, posting forms and checking the returned HTML. Db seeds rows and creates throwaway stored
 * procedures. Every name comes from Db.Unique, so rows from earlier runs cannot satisfy or break
 * the Contains and DoesNotContain checks. Setup tests add, update and delete records, then post
 * invalid forms to read the validation messages. Data tests insert rows directly and read the
 * rendered tables to see that ParentId, RecordId and the signed-in user's id reach the procedure
 * or layout.
 */
using Xunit;

namespace Reports.Tests
{
    public class SubReportTests
    {
        /// <summary>
        /// Route prefixes for the three controllers under test; each action name is appended to one
        /// of them.
        /// </summary>
        private const string S = "/SubReportSetup/", V = "/VerticalReportSetup/", D = "/ReportDocumentData/";

        /// <summary>
        /// Creates a uniquely named procedure and returns its name. The body is interpolated as
        /// given. The default signature matches the ParentId and UserId pair the sub-report pages
        /// pass, and callers override it to trigger the two-parameter rule or to fit vertical
        /// reports, which take only UserId.
        /// </summary>
        private static string Proc(string body, string parameters = "IN ParentId INT, IN UserId INT")
        {
            var name = Db.Unique("t_");
            Db.Execute($"CREATE PROCEDURE {name}({parameters}) {body}");
            return name;
        }

        /// <summary>
        /// Appending SELECT LAST_INSERT_ID() returns the new auto-increment id from the same
        /// command. This works because MySQL keeps that value per connection.
        /// </summary>
        private static int Insert(string sql, object values) => Db.Scalar<int>(sql + "; SELECT LAST_INSERT_ID()", values);

        /// <summary>
        /// Returns the id as a string because the form posts below send only strings. The table
        /// name is concatenated, so callers pass fixed table names.
        /// </summary>
        private static string IdOf(string table, string name) => Db.Scalar<string>("SELECT Id FROM " + table + " WHERE Name = @name", new { name });

        /// <summary>
        /// Builds the add and update form. The id "0" serves adds, and updates pass the real id.
        /// The defaults of 10 rows and 30 seconds pass both the rows and timeout rules checked in
        /// the tests.
        /// </summary>
        private static (string, string)[] Form(string name, string proc, string rows = "10", string timeout = "30", string id = "0") =>
            new[] { ("Id", id), ("Name", name), ("StoredProcedure", proc), ("IsActive", "true"), ("RowsPerPage", rows), ("SQLTimeout", timeout) };

        [Fact]
        public void SubReportSetupAddsUpdatesDeletesAndChecksRules()
        {
            var site = Site.Admin();
            var proc = Proc("SELECT ParentId AS Id, UserId AS Owner");
            string a = Db.Unique("subA"), b = Db.Unique("subB");
            Assert.Contains("<h2>Sub-report setup</h2>", site.Get(S + "Index"));
            // Only the second add's response is checked; it returns the refreshed grid, which must
            // list both names.
            site.Post(S + "SubReportAdd", Form(a, proc));
            Assert.Contains(b, site.Post(S + "SubReportAdd", Form(b, proc)));
            var id = IdOf("SubReport", a);
            // Renames a to a + "x" and changes rows to 7 and timeout to 9. The returned grid shows
            // the new name.
            Assert.Contains(a + "x", site.Post(S + "SubReportUpdate", Form(a + "x", proc, "7", "9", id)));
            var list = site.Post(S + "SubReportDelete", ("Id", IdOf("SubReport", b)));
            Assert.Contains(a + "x", list);
            Assert.DoesNotContain(b, list);

            // The name b is free again after the delete, so each rejection here comes from the
            // field under test. A timeout of 1 falls below the 2-second minimum.
            Assert.Contains("SQL timeout cant be less than 2 seconds", site.Post(S + "SubReportAdd", Form(b, proc, timeout: "1")));
            Assert.Contains("Rows per page cant be less than 1", site.Post(S + "SubReportAdd", Form(b, proc, rows: "-1")));
            // This procedure declares only ParentId, so it fails the two-parameter check.
            Assert.Contains("List proc should have two parameters", site.Post(S + "SubReportAdd", Form(b, Proc("SELECT ParentId", "IN ParentId INT"))));
            // The response HTML-encodes the apostrophes, hence &#39;. The body "DO 1" contains no
            // SELECT.
            Assert.Contains("must contain a &#39;Select statement&#39;", site.Post(S + "SubReportUpdate", Form(b, Proc("DO 1"), id: id)));
        }

        [Fact]
        public void ChosenSubReportsDropDownColumnsAndRenames()
        {
            var site = Site.Admin();
            var name = Db.Unique("sub");
            site.Post(S + "SubReportAdd", Form(name, Proc("SELECT 1 AS Id")));
            var id = IdOf("SubReport", name);
            // Selects the sub-report for the following posts, which carry no sub-report id. The
            // drop-down and rename rows attach to whatever this call chose, so it has to come
            // first.
            Assert.Contains("true", site.Post(S + "CacheSubReportEdited", ("Id", id)));
            site.Post(S + "SubReportSetupColumnToDropDownAdd", ("Column", "ColA"), ("StoredProcedure", "procA"));
            Assert.Contains("procB", site.Post(S + "SubReportSetupColumnToDropDownAdd", ("Column", "ColB"), ("StoredProcedure", "procB")));
            // Auto-increment ids grow, so MIN(Id) is the first row added, ColA with procA.
            var first = Db.Scalar<string>("SELECT MIN(Id) FROM SubReportDropDownColumn WHERE SubReportId = @id", new { id });
            var list = site.Post(S + "SubReportSetupColumnToDropDownGridDelete", ("Id", first));
            Assert.Contains("procB", list);
            Assert.DoesNotContain("procA", list);

            site.Post(S + "ColumnRenameAdd", ("Column", "ColA"), ("RenamedTo", "First name"));
            Assert.Contains("Last name", site.Post(S + "ColumnRenameAdd", ("Column", "ColB"), ("RenamedTo", "Last name")));
            // The same rule applies here: the smallest id is the ColA rename to "First name".
            first = Db.Scalar<string>("SELECT MIN(Id) FROM SubReportColumnRename WHERE SubReportId = @id", new { id });
            list = site.Post(S + "ColumnRenameDelete", ("Id", first));
            Assert.Contains("Last name", list);
            Assert.DoesNotContain("First name", list);
        }

        [Fact]
        public void SubReportDataShowsATabPerLinkedSubReport()
        {
            var site = Site.NewUser(out var userId);
            string a = Db.Unique("tabA"), b = Db.Unique("tabB");
            // Sub-report a echoes ParentId and UserId. Sub-report b returns ParentId times 10.
            Db.Execute("INSERT INTO SubReport (Name, StoredProcedure, IsActive, IsDataExportAllowed, RowsPerPage, SQLTimeout) VALUES (@a, @pa, 1, 0, 10, 30), (@b, @pb, 1, 0, 10, 30)",
                new { a, b, pa = Proc("SELECT ParentId AS Id, UserId AS Owner"), pb = Proc("SELECT ParentId * 10 AS Tenfold") });
            var report = Insert("INSERT INTO Report (Name, StoredProcedure, IsActive, IsDataExportAllowed, RowsPerPage, SQLTimeout, ShowSubReportAsPopup) VALUES (@a, 'none', 1, 0, 10, 30, 0)", new { a });
            Db.Execute("INSERT INTO Report_SubReport (ReportId, SubReportId) SELECT @report, Id FROM SubReport WHERE Name IN (@a, @b) ORDER BY Id", new { report, a, b });
            // Renames a's Owner column, so its header must read "Owner user".
            Db.Execute("INSERT INTO SubReportColumnRename (SubReportId, `Column`, RenamedTo) VALUES (@id, 'Owner', 'Owner user')", new { id = IdOf("SubReport", a) });
            // With ParentId=42, tab b shows 42 × 10 = 420. Tab a shows the signed-in user's id
            // under the renamed header.
            var tabs = site.Get("/SubReportData/SubReportDataCallbackPanel?ParentId=42&ReportId=" + report);
            Assert.Contains("<h3>" + a + "</h3>", tabs);
            Assert.Contains("<h3>" + b + "</h3>", tabs);
            Assert.Contains("<th>Owner user</th>", tabs);
            Assert.Contains("<td>" + userId + "</td>", tabs);
            Assert.Contains("<td>420</td>", tabs);
            // SubReportId=0 matches no row. The page shows the null-reference message in an error
            // paragraph rather than a grid.
            Assert.Contains("<p class=\"error\">Object reference not set", site.Get("/SubReportData/SubReportDataPartialGrid?ParentId=1&SubReportId=0"));
        }

        [Fact]
        public void VerticalReportSetupAndRoles()
        {
            var site = Site.Admin();
            // Vertical report procedures receive only UserId.
            var proc = Proc("SELECT UserId AS Who", "IN UserId INT");
            string a = Db.Unique("vA"), b = Db.Unique("vB"), role = Db.Unique("role");
            int r1 = Insert("INSERT INTO Role (Name) VALUES (@role)", new { role }), r2 = Insert("INSERT INTO Role (Name) VALUES (@n)", new { n = role + "2" });
            Assert.Contains("<h2>Vertical report setup</h2>", site.Get(V + "Index"));
            site.Post(V + "VerticalReportAdd", Form(a, proc));
            Assert.Contains(b, site.Post(V + "VerticalReportAdd", Form(b, proc)));
            var id = IdOf("VerticalReport", a);
            Assert.Contains(a + "x", site.Post(V + "VerticalReportUpdate", Form(a + "x", proc, id: id)));
            Assert.DoesNotContain(b, site.Post(V + "VerticalReportDelete", ("Id", IdOf("VerticalReport", b))));
            // Vertical reports require at least 4 seconds, against 2 for sub-reports, so 3 is
            // rejected here.
            Assert.Contains("timeout value cant be less than 4 seconds", site.Post(V + "VerticalReportAdd", Form(b, proc, timeout: "3")));

            // Picks the report that the role add and delete posts act on.
            site.Post(V + "CacheReportEdited", ("Id", id));
            site.Post(V + "VerticalReportRoleAdd", ("RoleId", r1.ToString()));
            Assert.Contains(role + "2", site.Post(V + "VerticalReportRoleAdd", ("RoleId", r2.ToString())));
            var first = Db.Scalar<string>("SELECT Id FROM VerticalReportRole WHERE RoleId = @r1", new { r1 });
            var list = site.Post(V + "VerticalReportRoleDelete", ("Id", first));
            // The check includes the td tags because role + "2" contains role as a substring. A
            // bare DoesNotContain(role) would always fail.
            Assert.Contains("<td>" + role + "2</td>", list);
            Assert.DoesNotContain("<td>" + role + "</td>", list);
        }

        [Fact]
        public void VerticalReportDataOnlyForAUserWhoseRoleMayOpenIt()
        {
            string name = Db.Unique("v"), role = Db.Unique("role");
            var report = Insert("INSERT INTO VerticalReport (Name, StoredProcedure, IsActive, RowsPerPage, SQLTimeout) VALUES (@name, @proc, 1, 10, 30)",
                new { name, proc = Proc("SELECT UserId AS Who, 'alpha' AS Word", "IN UserId INT") });
            var roleId = Insert("INSERT INTO Role (Name) VALUES (@role)", new { role });
            Db.Execute("INSERT INTO VerticalReportRole (VerticalReportId, RoleId) VALUES (@report, @roleId)", new { report, roleId });
            var allowed = Site.NewUser(out var userId);
            Db.Execute("INSERT INTO UserRole (UserId, RoleId) VALUES (@userId, @roleId)", new { userId, roleId });
            // The user holds the report's role. Each result column renders as its own th/td row.
            var page = allowed.Get("/VerticalReportData/Index/" + report);
            Assert.Contains("<tr><th>Who</th><td>" + userId + "</td></tr>", page);
            Assert.Contains("<tr><th>Word</th><td>alpha</td></tr>", page);
            // A fresh user has no role for this report and gets the null-reference message with no
            // data.
            page = Site.NewUser(out _).Get("/VerticalReportData/Index/" + report);
            Assert.Contains("Object reference not set", page);
            Assert.DoesNotContain("alpha", page);
        }

        [Fact]
        public void ReportDocumentShownExportedAndEmptyOneRefused()
        {
            var site = Site.NewUser(out var userId);
            // The layout is stored as UTF-8 bytes with [ParentId] and [UserId] placeholders.
            // RecordId fills the first and the signed-in user fills the second.
            var doc = Insert("INSERT INTO ReportDocument (Name, Layout) VALUES ('doc', @layout)", new { layout = System.Text.Encoding.UTF8.GetBytes("Invoice for [ParentId]\nby user [UserId]") });
            var empty = Insert("INSERT INTO ReportDocument (Name) VALUES ('empty')", null);
            var report = Insert("INSERT INTO Report (Name, StoredProcedure, IsActive, IsDataExportAllowed, RowsPerPage, SQLTimeout, ShowSubReportAsPopup) VALUES ('docs', 'none', 1, 0, 10, 30, 0)", null);
            var role = Insert("INSERT INTO Role (Name) VALUES (@name)", new { name = Db.Unique("role") });
            // Links both documents to the report, grants the report to a new role and puts the
            // user in it.
            Db.Execute("INSERT INTO Report_ReportDocument (ReportId, ReportDocumentId) VALUES (@report, @doc), (@report, @empty); INSERT INTO ReportRole (ReportId, RoleId) VALUES (@report, @role); INSERT INTO UserRole (UserId, RoleId) VALUES (@userId, @role)", new { report, doc, empty, role, userId });
            var shown = site.Get(D + "ReportDocumentDataCallbackPanel?RecordId=77&ReportDocumentId=" + doc);
            Assert.Contains("<pre>Invoice for 77\nby user " + userId + "</pre>", shown);
            // The export link appears HTML-encoded inside the page, so & is written as &amp;.
            Assert.Contains("ReportDocumentDataDocumentViewPartialExport?RecordId=77&amp;ReportDocumentId=" + doc, shown);
            // Export returns the filled text alone, without the pre wrapper.
            Assert.Equal("Invoice for 77\nby user " + userId, site.Get(D + "ReportDocumentDataDocumentViewPartialExport?RecordId=77&ReportDocumentId=" + doc));
            // A document with no layout shows the empty-report message.
            Assert.Contains("<pre>Report is empty from the database</pre>", site.Get(D + "ReportDocumentDataDocumentViewPartial?RecordId=1&ReportDocumentId=" + empty));
            // A user outside the role gets the same empty message even for a document that has a
            // layout.
            Assert.Contains("<pre>Report is empty from the database</pre>", Site.NewUser(out _).Get(D + "ReportDocumentDataDocumentViewPartial?RecordId=77&ReportDocumentId=" + doc));
        }
    }
}
