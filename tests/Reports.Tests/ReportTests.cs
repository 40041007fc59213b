/*
 * Drives report setup and report data through real HTTP sessions against the running site, while
 * Db creates throwaway tables, stored procedures, reports, roles and users with unique names so
 * runs do not collide. NewProcedures builds a small table with its procedures. NewReport and
 * NewRole register a report and grant it through a role, and NewReportUser combines them into a
 * signed-in user who may see one report with a dropdown column and a renamed column. Each test
 * that calls NewProcedures calls Drop as its last step, so a failed assertion leaves those objects
 * behind. The assertions check both the returned HTML and the rows in the database.
 */
using Xunit;

namespace Reports.Tests
{
    public class ReportTests
    {
        // apple, pear (Kind 1), carrot (Kind 2) and their list, add, edit, delete and dropdown procedures.
        private static string NewProcedures()
        {
            // The table name is the prefix plus ten hex characters, and each procedure name adds a
            // suffix to it. Callers keep that name to reach every object.
            var p = Db.Unique("t_");
            Db.Execute($"CREATE TABLE {p} (Id INT AUTO_INCREMENT PRIMARY KEY, Name VARCHAR(50), Kind INT); INSERT INTO {p} (Name, Kind) VALUES ('apple', 1), ('pear', 1), ('carrot', 2)");
            // IFNULL lets a NULL Search match every name and a NULL Kind match every kind. Big
            // does not change the selection; the data test only checks that the page offers it as
            // a checkbox.
            Db.Execute($"CREATE PROCEDURE {p}_list(IN UserId INT, IN Search VARCHAR(50), IN Kind INT, IN Big BIT) SELECT t.Id, t.Name, t.Kind FROM {p} t WHERE t.Name LIKE CONCAT('%', IFNULL(Search, ''), '%') AND t.Kind = IFNULL(Kind, t.Kind)");
            Db.Execute($"CREATE PROCEDURE {p}_add(IN UserId INT, IN Name VARCHAR(50), IN Kind INT) INSERT INTO {p} (Name, Kind) VALUES (Name, Kind)");
            // The stored name is Name followed by UserId, so user 57 editing a row to "plum"
            // stores "plum57". The update test relies on this to prove that the site passes the
            // signed-in user's id.
            Db.Execute($"CREATE PROCEDURE {p}_edit(IN Id INT, IN Name VARCHAR(50), IN UserId INT) UPDATE {p} t SET t.Name = CONCAT(Name, UserId) WHERE t.Id = Id");
            // Qualifying the column with the table name separates it from the parameter, which is
            // also called Id.
            Db.Execute($"CREATE PROCEDURE {p}_del(IN Id INT, IN UserId INT) DELETE FROM {p} WHERE {p}.Id = Id");
            // Returns two fixed options, 1 Fruit and 2 Vegetable, which become the choices of the
            // Kind dropdown.
            Db.Execute($"CREATE PROCEDURE {p}_dd(IN UserId INT) SELECT 1 AS Id, 'Fruit' AS Name UNION SELECT 2, 'Vegetable'");
            return p;
        }

        /// <summary>
        /// The table and all five procedures are dropped in a single multi-statement batch on one
        /// connection.
        /// </summary>
        private static void Drop(string p) => Db.Execute($"DROP TABLE {p}; DROP PROCEDURE {p}_list; DROP PROCEDURE {p}_add; DROP PROCEDURE {p}_edit; DROP PROCEDURE {p}_del; DROP PROCEDURE {p}_dd");

        /// <summary>
        /// Fixed settings are used: export off, 10 rows per page and a 30 second timeout. The add,
        /// edit and delete procedures are named by suffixing p. When p is null, MySQL's CONCAT
        /// yields NULL, so those three columns stay NULL. LAST_INSERT_ID runs in the same batch and
        /// connection, which is how the new Id is returned.
        /// </summary>
        private static int NewReport(string procedure, string name, bool isActive = true, string p = null) =>
            Db.Scalar<int>("INSERT INTO Report (Name, StoredProcedure, IsActive, IsDataExportAllowed, RowsPerPage, SQLTimeout, ShowSubReportAsPopup, AddStoredProcedure, EditStoredProcedure, DeleteStoredProcedure) " +
                "VALUES (@name, @procedure, @isActive, 0, 10, 30, 0, CONCAT(@p, '_add'), CONCAT(@p, '_edit'), CONCAT(@p, '_del')); SELECT LAST_INSERT_ID();", new { name, procedure, isActive, p });

        /// <summary>
        /// The role gets a unique name and is linked to every given report. It is assigned to a
        /// user only when userId is positive, so NewRole(0) yields a bare role id for tests that
        /// only need to post one.
        /// </summary>
        private static int NewRole(int userId, params int[] reportIds)
        {
            var roleId = Db.Scalar<int>("INSERT INTO Role (Name) VALUES (@name); SELECT LAST_INSERT_ID();", new { name = Db.Unique("role") });
            foreach (var reportId in reportIds)
                Db.Execute("INSERT INTO ReportRole (ReportId, RoleId) VALUES (@reportId, @roleId)", new { reportId, roleId });
            if (userId > 0)
                Db.Execute("INSERT INTO UserRole (UserId, RoleId) VALUES (@userId, @roleId)", new { userId, roleId });
            return roleId;
        }

        /// <summary>
        /// The report lists p_list, shows Kind as a dropdown fed by p_dd and renames the Name
        /// header to "Fruit name". It is granted to a new non-admin user whose session is returned.
        /// </summary>
        private static Site NewReportUser(string p, out int reportId, out int userId)
        {
            reportId = NewReport(p + "_list", Db.Unique("rep"), true, p);
            Db.Execute("INSERT INTO ReportDropDownColumn (ReportId, `Column`, StoredProcedure) VALUES (@reportId, 'Kind', @dd); INSERT INTO ReportColumnRename (ReportId, `Column`, RenamedTo) VALUES (@reportId, 'Name', 'Fruit name')", new { reportId, dd = p + "_dd" });
            var site = Site.NewUser(out userId);
            NewRole(userId, reportId);
            return site;
        }

        /// <summary>
        /// Builds the form fields for report add and update; Id 0 means a new report. Timeout and
        /// rows are strings so the validation theory can pass out-of-range values, and IsActive is
        /// always sent as true.
        /// </summary>
        private static (string, string)[] Report(int id, string name, string procedure, string timeout = "30", string rows = "10") =>
            new[] { ("Id", id.ToString()), ("Name", name), ("StoredProcedure", procedure), ("IsActive", "true"), ("RowsPerPage", rows), ("SQLTimeout", timeout) };

        [Fact]
        public void AdminListsAddsUpdatesAndDeletesReports()
        {
            var p = NewProcedures();
            string first = Db.Unique("rep"), second = Db.Unique("rep");
            var site = Site.Admin();
            Assert.Contains("<h2>Report setup</h2>", site.Get("/ReportSetup/Index"));
            site.Post("/ReportSetup/ReportAdd", Report(0, first, p + "_list"));
            // The add response holds the whole grid, so it must already show the first report as
            // well as this one, which has a 20 second timeout and 5 rows per page.
            var grid = site.Post("/ReportSetup/ReportAdd", Report(0, second, p + "_list", "20", "5"));
            Assert.Contains($"value=\"{first}\"", grid);
            Assert.Contains($"value=\"{second}\"", site.Get("/ReportSetup/ReportGridViewPartial"));
            // The Id is read from the database because the HTML is only searched, never parsed.
            var id = Db.Scalar<int>("SELECT Id FROM Report WHERE Name = @second", new { second });
            // The update renames the second report with an "x" suffix and raises its timeout to
            // 40.
            Assert.Contains($"value=\"{second}x\"", site.Post("/ReportSetup/ReportUpdate", Report(id, second + "x", p + "_list", "40")));
            // The grid returned by the delete must no longer hold the second report but must still
            // hold the first.
            grid = site.Post("/ReportSetup/ReportDelete", ("Id", id.ToString()));
            Assert.DoesNotContain(second, grid);
            Assert.Contains(first, grid);
            Drop(p);
        }

        /// <summary>
        /// Each case breaks a single rule: a timeout of 3 is below the minimum of 4, zero rows per
        /// page, or a list procedure (the _del procedure) that has no SELECT. The apostrophes are
        /// HTML-encoded because the message is matched against rendered HTML.
        /// </summary>
        [Theory]
        [InlineData("3", "10", "_list", "timeout value cant be less than 4 seconds")]
        [InlineData("30", "0", "_list", "rows per page can not be less than 1")]
        [InlineData("30", "10", "_del", "List stored procedure must contain a &#39;Select statement&#39;")]
        public void ReportSetupRefusesAnInvalidReport(string timeout, string rows, string procedure, string message)
        {
            var p = NewProcedures();
            Assert.Contains(message, Site.Admin().Post("/ReportSetup/ReportAdd", Report(0, Db.Unique("rep"), p + procedure, timeout, rows)));
            Drop(p);
        }

        [Fact]
        public void TheChosenReportsLinksAreAddedListedAndDeleted()
        {
            // The procedure "none" is never run here; this report only anchors the link rows.
            var reportId = NewReport("none", Db.Unique("rep"));
            var subReportId = Db.Scalar<int>("INSERT INTO SubReport (Name, StoredProcedure, IsActive, IsDataExportAllowed, RowsPerPage, SQLTimeout) VALUES (@name, 'none', 1, 0, 10, 30); SELECT LAST_INSERT_ID();", new { name = Db.Unique("sub") });
            var documentId = Db.Scalar<int>("INSERT INTO ReportDocument (Name) VALUES (@name); SELECT LAST_INSERT_ID();", new { name = Db.Unique("doc") });
            var site = Site.Admin();
            // This call selects the report for the session, and the add, list and delete actions
            // below act on it, so it must come first.
            site.Post("/ReportSetup/CacheReportEdited", ("Id", reportId.ToString()));
            // Check posts an add, then takes the highest Id for the report in the table as the new
            // row. It expects that row's hidden Id field in the add response and in the list, and
            // not in the response to its delete.
            void Check(string table, string list, string add, string delete, params (string, string)[] form)
            {
                var added = site.Post("/ReportSetup/" + add, form);
                var id = Db.Scalar<string>($"SELECT MAX(Id) FROM {table} WHERE ReportId = @reportId", new { reportId });
                var row = $"name=\"Id\" value=\"{id}\"";
                Assert.Contains(row, added);
                Assert.Contains(row, site.Get("/ReportSetup/" + list));
                Assert.DoesNotContain(row, site.Post("/ReportSetup/" + delete, ("Id", id)));
            }
            Check("ReportRole", "ReportRoleGridPartial", "ReportRoleAdd", "ReportRoleDelete", ("RoleId", NewRole(0).ToString()));
            Check("Report_SubReport", "SubReportGridPartial", "SubReportAdd", "SubReportDelete", ("SubReportId", subReportId.ToString()));
            Check("Report_ReportDocument", "ReportDocumentGridPartial", "ReportDocumentAdd", "ReportDocumentDelete", ("ReportDocumentId", documentId.ToString()));
            Check("ReportColumnRename", "ColumnRenameGridViewList", "ColumnRenameAdd", "ColumnRenameDelete", ("Column", "Name"), ("RenamedTo", "Fruit name"));
            // "x_dd" does not have to exist, because the link row only stores the name.
            Check("ReportDropDownColumn", "ReportSetupColumnToDropDownGridViewList", "ReportSetupColumnToDropDownAdd", "ReportSetupColumnToDropDownGridDelete", ("Column", "Kind"), ("StoredProcedure", "x_dd"));
        }

        [Fact]
        public void AUserSeesTheActiveReportsOfTheirRolesOnly()
        {
            string shown = Db.Unique("rep"), inactive = Db.Unique("rep");
            var reportId = NewReport("none", shown);
            var member = Site.NewUser(out var userId);
            // One role grants both the active report and an inactive one.
            NewRole(userId, reportId, NewReport("none", inactive, false));
            var list = member.Get("/Report/Index");
            Assert.Contains($"href=\"/ReportData/Index/{reportId}\">{shown}</a>", list);
            Assert.DoesNotContain(inactive, list);
            // A second new user has no roles at all, so the report must not appear in their list.
            Assert.DoesNotContain(shown, Site.NewUser(out _).Get("/Report/Index"));
        }

        [Fact]
        public void AUserFiltersAddsEditsAndDeletesReportRows()
        {
            var p = NewProcedures();
            var site = NewReportUser(p, out var reportId, out var userId);
            // The list procedure's parameters become the filter inputs: Search as a text box, Kind
            // as a dropdown from p_dd and the BIT parameter Big as a checkbox. The column rename
            // supplies the header.
            var page = site.Get("/ReportData/Index/" + reportId);
            Assert.Contains("<input name=\"@Search\" />", page);
            Assert.Contains("<option value=\"2\" >Vegetable</option>", page);
            Assert.Contains("type=\"checkbox\" name=\"@Big\"", page);
            Assert.Contains("<th>Fruit name</th>", page);
            // Only Name and Kind are posted; the add procedure's UserId comes from the session.
            var grid = site.Post("/ReportData/ReportDataAdd", ("Name", "cherry"), ("Kind", "1"));
            Assert.Contains("<td>cherry</td>", grid);
            var id = Db.Scalar<int>($"SELECT Id FROM {p} WHERE Name = 'cherry'");
            // The edit procedure appends the user id, so the row reads "plum" followed by that id.
            Assert.Contains("<td>plum" + userId + "</td>", site.Post("/ReportData/ReportDataUpdate", ("Id", id.ToString()), ("Name", "plum")));
            Assert.DoesNotContain("<td>plum", site.Post("/ReportData/ReportDataDelete", ("Id", id.ToString())));
            // The filter is stored in the session and the next grid request uses it. With Search
            // "pp" and Kind 1, only "apple" matches, because "pear" has no "pp" and "carrot" is
            // kind 2.
            site.Post("/ReportData/UpdateSearchCache", ("@Search", "pp"), ("@Kind", "1"), ("@Big", "true"));
            grid = site.Get("/ReportData/ReportDataGridViewPartial");
            Assert.Contains("<td>apple</td>", grid);
            Assert.DoesNotContain("<td>pear</td>", grid);
            Drop(p);
        }

        [Fact]
        public void AReportGridShowsItsRowsPerPageAndThePagerReachesTheNextRows()
        {
            var p = NewProcedures();
            var site = NewReportUser(p, out var reportId, out _);
            // RowsPerPage is changed in the database after the report is set up. With three rows
            // and 2 per page, page 1 holds apple and pear, and page 2 holds carrot alone.
            Db.Execute("UPDATE Report SET RowsPerPage = 2 WHERE Id = @reportId", new { reportId });
            var first = site.Get("/ReportData/Index/" + reportId);
            Assert.Contains("<td>pear</td>", first);
            Assert.DoesNotContain("<td>carrot</td>", first);
            Assert.Contains("page=2\" data-target=\"ReportDataGrid\"", first);
            var second = site.Post("/ReportData/ReportDataGridViewPartial?page=2");
            Assert.Contains("<td>carrot</td>", second);
            Assert.DoesNotContain("<td>pear</td>", second);
            Drop(p);
        }

        [Fact]
        public void ADropDownOfAProcedureNotConfiguredForTheReportIsRefused()
        {
            // The unique prefix has no procedures behind it; the report only needs the procedure
            // names.
            var p = Db.Unique("none");
            var site = NewReportUser(p, out var reportId, out var userId);
            // Opening the report first puts it in the session, and the dropdown request is checked
            // against that report.
            site.Get("/ReportData/Index/" + reportId);
            var refused = "The stored procedure is not configured for this report";
            // p_del is set as the report's delete procedure but not as its dropdown procedure, so
            // the request must be refused.
            Assert.Contains(refused, site.Get($"/ReportData/ReportParameterDropDownPartial?ParameterName=@Kind&StoredProcedure={p}_del"));
            // The refusal must also be logged exactly once against this user in ErrorLog.
            Assert.Equal(1, Db.Scalar<int>("SELECT COUNT(*) FROM ErrorLog WHERE UserId = @userId AND Message = @refused", new { userId, refused }));
        }
    }
}
