using System.Collections.Generic;
using System.Data;
using CommonDLL.DTO;
using Dapper;
using DatabaseDLL.Repository;

namespace BusinessLogic.Logic
{
    /// <summary>
    /// Data access for reports. Query text is built only from constants, and caller values go in as
    /// Dapper parameters. Select and Values must change together when a column is added or removed.
    /// </summary>
    public class ReportLogic
    {
        internal const string RoleFilter = "Id IN (SELECT rr.ReportId FROM ReportRole rr JOIN UserRole ur ON ur.RoleId = rr.RoleId WHERE ur.UserId = @userId)";
        /// <summary>
        /// The column names must match the ReportDTO property names for Dapper to map them.
        /// </summary>
        private const string Select = "SELECT Id, Name, StoredProcedure, IsActive, AddStoredProcedure, EditStoredProcedure, DeleteStoredProcedure, IsDataExportAllowed, RowsPerPage, SQLTimeout, ShowSubReportAsPopup FROM Report";
        private const string Values = "Name = @name, StoredProcedure = @storedProcedure, IsActive = @isActive, ModifiedBy = @modifiedBy, AddStoredProcedure = @addStoredProcedure, EditStoredProcedure = @editStoredProcedure, DeleteStoredProcedure = @deleteStoredProcedure, IsDataExportAllowed = @isDataExportAllowed, RowsPerPage = @rowsPerPage, SQLTimeout = @sqlTimeout, ShowSubReportAsPopup = @showSubReportAsPopup";

        /// <summary>
        /// Includes inactive reports, unlike GetReportByUserId.
        /// </summary>
        public List<ReportDTO> GetAll() => Database.Query<ReportDTO>(Select + " ORDER BY Id");

        /// <summary>The report, for a user only where one of the user's roles may open it.</summary>
        public ReportDTO GetByReportId(int reportId, int userId = 0) =>
            Database.First<ReportDTO>(Select + " WHERE Id = @reportId" + (userId == 0 ? "" : " AND " + RoleFilter), new { reportId, userId });

        /// <summary>
        /// Only active reports that one of the user's roles grants, sorted by name. The list is
        /// empty when the user has no matching role rows.
        /// </summary>
        public List<ReportDTO> GetReportByUserId(int userId) => Database.Query<ReportDTO>(Select + " WHERE IsActive AND " + RoleFilter + " ORDER BY Name", new { userId });

        /// <summary>
        /// Id is not set here, so the database must supply it.
        /// </summary>
        public void Add(string name, string storedProcedure, bool isActive, int modifiedBy, string addStoredProcedure, string editStoredProcedure, string deleteStoredProcedure, bool isDataExportAllowed, int rowsPerPage, int sqlTimeout, bool showSubReportAsPopup) =>
            Database.Execute("INSERT INTO Report SET " + Values, new { name, storedProcedure, isActive, modifiedBy, addStoredProcedure, editStoredProcedure, deleteStoredProcedure, isDataExportAllowed, rowsPerPage, sqlTimeout, showSubReportAsPopup });

        public void Update(int id, string name, string storedProcedure, bool isActive, int modifiedBy, string addStoredProcedure, string editStoredProcedure, string deleteStoredProcedure, bool isDataExportAllowed, int rowsPerPage, int sqlTimeout, bool showSubReportAsPopup) =>
            Database.Execute("UPDATE Report SET " + Values + " WHERE Id = @id", new { id, name, storedProcedure, isActive, modifiedBy, addStoredProcedure, editStoredProcedure, deleteStoredProcedure, isDataExportAllowed, rowsPerPage, sqlTimeout, showSubReportAsPopup });

        public void Delete(int id, int modifiedBy) =>
            Database.Execute("DELETE FROM ReportRole WHERE ReportId = @id; DELETE FROM Report_SubReport WHERE ReportId = @id; DELETE FROM Report_ReportDocument WHERE ReportId = @id; DELETE FROM ReportDropDownColumn WHERE ReportId = @id; DELETE FROM ReportColumnRename WHERE ReportId = @id; DELETE FROM Report WHERE Id = @id", new { id });
    }

    public class ReportDataLogic
    {
    }

    public class SubReportLogic
    {
        /// <summary>
        /// Columns are qualified with s. because GetSubReportByReportId joins Report_SubReport,
        /// which also has an Id column; a bare Id there would be ambiguous.
        /// </summary>
        private const string Select = "SELECT s.Id, s.Name, s.StoredProcedure, s.IsActive, s.AddStoredProcedure, s.EditStoredProcedure, s.DeleteStoredProcedure, s.IsDataExportAllowed, s.RowsPerPage, s.SQLTimeout FROM SubReport s";
        private const string Values = "Name = @name, StoredProcedure = @storedProcedure, IsActive = @isActive, ModifiedBy = @modifiedBy, AddStoredProcedure = @addStoredProcedure, EditStoredProcedure = @editStoredProcedure, DeleteStoredProcedure = @deleteStoredProcedure, IsDataExportAllowed = @isDataExportAllowed, RowsPerPage = @rowsPerPage, SQLTimeout = @sqlTimeout";

        public List<SubReportDTO> GetAll() => Database.Query<SubReportDTO>(Select + " ORDER BY s.Id");

        public SubReportDTO GetById(int id) => Database.First<SubReportDTO>(Select + " WHERE s.Id = @id", new { id });

        /// <summary>
        /// Ordered by the link row's Id, which is the order the sub-reports were attached, not by
        /// sub-report id. Inactive sub-reports are dropped.
        /// </summary>
        public List<SubReportDTO> GetSubReportByReportId(int reportId) =>
            Database.Query<SubReportDTO>(Select + " JOIN Report_SubReport rs ON rs.SubReportId = s.Id WHERE rs.ReportId = @reportId AND s.IsActive ORDER BY rs.Id", new { reportId });

        public void Add(string name, string storedProcedure, bool isActive, int modifiedBy, string addStoredProcedure, string editStoredProcedure, string deleteStoredProcedure, bool isDataExportAllowed, int rowsPerPage, int sqlTimeout) =>
            Database.Execute("INSERT INTO SubReport SET " + Values, new { name, storedProcedure, isActive, modifiedBy, addStoredProcedure, editStoredProcedure, deleteStoredProcedure, isDataExportAllowed, rowsPerPage, sqlTimeout });

        public void Update(int id, string name, string storedProcedure, bool isActive, int modifiedBy, string addStoredProcedure, string editStoredProcedure, string deleteStoredProcedure, bool isDataExportAllowed, int rowsPerPage, int sqlTimeout) =>
            Database.Execute("UPDATE SubReport SET " + Values + " WHERE Id = @id", new { id, name, storedProcedure, isActive, modifiedBy, addStoredProcedure, editStoredProcedure, deleteStoredProcedure, isDataExportAllowed, rowsPerPage, sqlTimeout });

        /// <summary>
        /// The sub-report's links and column settings go before the SubReport row itself.
        /// </summary>
        public void Delete(int id) =>
            Database.Execute("DELETE FROM Report_SubReport WHERE SubReportId = @id; DELETE FROM SubReportDropDownColumn WHERE SubReportId = @id; DELETE FROM SubReportColumnRename WHERE SubReportId = @id; DELETE FROM SubReport WHERE Id = @id", new { id });
    }

    public class VerticalReportLogic
    {
        internal const string RoleFilter = "Id IN (SELECT vr.VerticalReportId FROM VerticalReportRole vr JOIN UserRole ur ON ur.RoleId = vr.RoleId WHERE ur.UserId = @userId)";
        private const string Select = "SELECT Id, Name, StoredProcedure, IsActive, RowsPerPage, SQLTimeout FROM VerticalReport";
        private const string Values = "Name = @name, StoredProcedure = @storedProcedure, IsActive = @isActive, ModifiedBy = @modifiedBy, RowsPerPage = @rowsPerPage, SQLTimeout = @sqlTimeout";

        /// <summary>
        /// Unfiltered. GetByReportId, by contrast, always applies IsActive and the role filter,
        /// with no userId 0 exception as in ReportLogic.
        /// </summary>
        public List<VerticalReportDTO> GetAll() => Database.Query<VerticalReportDTO>(Select + " ORDER BY Id");

        /// <summary>The vertical report, where one of the user's roles may open it.</summary>
        public VerticalReportDTO GetByReportId(int reportId, int userId) =>
            Database.First<VerticalReportDTO>(Select + " WHERE Id = @reportId AND IsActive AND " + RoleFilter, new { reportId, userId });

        public void Add(string name, string storedProcedure, bool isActive, int modifiedBy, int rowsPerPage, int sqlTimeout) =>
            Database.Execute("INSERT INTO VerticalReport SET " + Values, new { name, storedProcedure, isActive, modifiedBy, rowsPerPage, sqlTimeout });

        public void Update(int id, string name, string storedProcedure, bool isActive, int modifiedBy, int rowsPerPage, int sqlTimeout) =>
            Database.Execute("UPDATE VerticalReport SET " + Values + " WHERE Id = @id", new { id, name, storedProcedure, isActive, modifiedBy, rowsPerPage, sqlTimeout });

        /// <summary>
        /// Role links go first, then the report.
        /// </summary>
        public void Delete(int id, int modifiedBy) => Database.Execute("DELETE FROM VerticalReportRole WHERE VerticalReportId = @id; DELETE FROM VerticalReport WHERE Id = @id", new { id });
    }

    public class ReportRoleLogic
    {
        public List<ReportRoleDTO> GetByReportId(int reportId) =>
            Database.Query<ReportRoleDTO>("SELECT x.Id, x.ReportId, x.RoleId, r.Name AS RoleName FROM ReportRole x JOIN Role r ON r.Id = x.RoleId WHERE x.ReportId = @reportId ORDER BY x.Id", new { reportId });

        public void Add(int reportId, int roleId, int modifiedBy) =>
            Database.Execute("INSERT INTO ReportRole (ReportId, RoleId, ModifiedBy) VALUES (@reportId, @roleId, @modifiedBy)", new { reportId, roleId, modifiedBy });

        public void Delete(int id) => Database.Execute("DELETE FROM ReportRole WHERE Id = @id", new { id });
    }

    public class VerticalReportRoleLogic
    {
        /// <summary>
        /// VerticalReportId is aliased to ReportId so the same ReportRoleDTO serves both role
        /// grids.
        /// </summary>
        public List<ReportRoleDTO> GetByReportId(int reportId) =>
            Database.Query<ReportRoleDTO>("SELECT x.Id, x.VerticalReportId AS ReportId, x.RoleId, r.Name AS RoleName FROM VerticalReportRole x JOIN Role r ON r.Id = x.RoleId WHERE x.VerticalReportId = @reportId ORDER BY x.Id", new { reportId });

        public void Add(int reportId, int roleId, int modifiedBy) =>
            Database.Execute("INSERT INTO VerticalReportRole (VerticalReportId, RoleId, ModifiedBy) VALUES (@reportId, @roleId, @modifiedBy)", new { reportId, roleId, modifiedBy });

        public void Delete(int id) => Database.Execute("DELETE FROM VerticalReportRole WHERE Id = @id", new { id });
    }

    public class Report_SubReportLogic
    {
        /// <summary>
        /// COUNT(*) always yields one row, so a report without sub-reports gives 0 rather than no
        /// row.
        /// </summary>
        public int CountSubReportsByReportId(int reportId) => Database.First<int>("SELECT COUNT(*) FROM Report_SubReport WHERE ReportId = @reportId", new { reportId });

        public List<Report_SubReportDTO> GetByReportId(int reportId) =>
            Database.Query<Report_SubReportDTO>("SELECT x.Id, x.ReportId, x.SubReportId, s.Name AS SubReportName FROM Report_SubReport x JOIN SubReport s ON s.Id = x.SubReportId WHERE x.ReportId = @reportId ORDER BY x.Id", new { reportId });

        public void Add(int reportId, int subReportId, int modifiedBy) =>
            Database.Execute("INSERT INTO Report_SubReport (ReportId, SubReportId, ModifiedBy) VALUES (@reportId, @subReportId, @modifiedBy)", new { reportId, subReportId, modifiedBy });

        public void Delete(int id) => Database.Execute("DELETE FROM Report_SubReport WHERE Id = @id", new { id });
    }

    public class Report_ReportDocumentLogic
    {
        public List<Report_ReportDocumentDTO> GetByReportId(int reportId) =>
            Database.Query<Report_ReportDocumentDTO>("SELECT x.Id, x.ReportId, x.ReportDocumentId, d.Name AS ReportDocumentName FROM Report_ReportDocument x JOIN ReportDocument d ON d.Id = x.ReportDocumentId WHERE x.ReportId = @reportId ORDER BY x.Id", new { reportId });

        public void Add(int reportId, int reportDocumentId, int modifiedBy) =>
            Database.Execute("INSERT INTO Report_ReportDocument (ReportId, ReportDocumentId, ModifiedBy) VALUES (@reportId, @reportDocumentId, @modifiedBy)", new { reportId, reportDocumentId, modifiedBy });

        public void Delete(int id) => Database.Execute("DELETE FROM Report_ReportDocument WHERE Id = @id", new { id });
    }

    public class ReportDocumentLogic
    {
        /// <summary>
        /// Layout is left out here; only GetByReportDocumentId reads it.
        /// </summary>
        public List<ReportDocumentDTO> GetByReportId(int reportId) =>
            Database.Query<ReportDocumentDTO>("SELECT d.Id, d.Name FROM ReportDocument d JOIN Report_ReportDocument x ON x.ReportDocumentId = d.Id WHERE x.ReportId = @reportId ORDER BY x.Id", new { reportId });

        /// <summary>The document, only where one of the user's roles may open a report that it belongs to.</summary>
        public ReportDocumentDTO GetByReportDocumentId(int reportDocumentId, int userId) =>
            Database.First<ReportDocumentDTO>("SELECT Id, Name, Layout FROM ReportDocument WHERE Id = @reportDocumentId AND Id IN " +
                "(SELECT x.ReportDocumentId FROM Report_ReportDocument x JOIN ReportRole rr ON rr.ReportId = x.ReportId JOIN UserRole ur ON ur.RoleId = rr.RoleId WHERE ur.UserId = @userId)", new { reportDocumentId, userId });
    }

    public class ReportDropDownColumnLogic
    {
        /// <summary>
        /// `Column` is backquoted because COLUMN is a reserved word in MariaDB/MySQL.
        /// </summary>
        public List<ReportDropDownColumnDTO> GetByReportId(int reportId) =>
            Database.Query<ReportDropDownColumnDTO>("SELECT Id, `Column`, StoredProcedure FROM ReportDropDownColumn WHERE ReportId = @reportId ORDER BY Id", new { reportId });

        public void Add(string column, string storedProcedure, int reportId, int modifiedBy) =>
            Database.Execute("INSERT INTO ReportDropDownColumn (`Column`, StoredProcedure, ReportId, ModifiedBy) VALUES (@column, @storedProcedure, @reportId, @modifiedBy)", new { column, storedProcedure, reportId, modifiedBy });

        public void Delete(int id) => Database.Execute("DELETE FROM ReportDropDownColumn WHERE Id = @id", new { id });
    }

    public class SubReportDropDownColumnLogic
    {
        public List<SubReportDropDownColumnDTO> GetBySubReportId(int subReportId) =>
            Database.Query<SubReportDropDownColumnDTO>("SELECT Id, `Column`, StoredProcedure FROM SubReportDropDownColumn WHERE SubReportId = @subReportId ORDER BY Id", new { subReportId });

        public void Add(string column, string storedProcedure, int subReportId, int modifiedBy) =>
            Database.Execute("INSERT INTO SubReportDropDownColumn (`Column`, StoredProcedure, SubReportId, ModifiedBy) VALUES (@column, @storedProcedure, @subReportId, @modifiedBy)", new { column, storedProcedure, subReportId, modifiedBy });

        public void Delete(int id) => Database.Execute("DELETE FROM SubReportDropDownColumn WHERE Id = @id", new { id });
    }

    public class ReportColumnRenameLogic
    {
        public List<ReportColumnRenameDTO> GetByReportId(int reportId) =>
            Database.Query<ReportColumnRenameDTO>("SELECT Id, `Column`, RenamedTo FROM ReportColumnRename WHERE ReportId = @reportId ORDER BY Id", new { reportId });

        public void Add(int reportId, string column, string renamedTo) =>
            Database.Execute("INSERT INTO ReportColumnRename (ReportId, `Column`, RenamedTo) VALUES (@reportId, @column, @renamedTo)", new { reportId, column, renamedTo });

        public void Delete(int id) => Database.Execute("DELETE FROM ReportColumnRename WHERE Id = @id", new { id });
    }

    public class SubReportColumnRenameLogic
    {
        public List<SubReportColumnRenameDTO> GetBySubReportId(int subReportId) =>
            Database.Query<SubReportColumnRenameDTO>("SELECT Id, `Column`, RenamedTo FROM SubReportColumnRename WHERE SubReportId = @subReportId ORDER BY Id", new { subReportId });

        public void Add(int subReportId, string column, string renamedTo) =>
            Database.Execute("INSERT INTO SubReportColumnRename (SubReportId, `Column`, RenamedTo) VALUES (@subReportId, @column, @renamedTo)", new { subReportId, column, renamedTo });

        public void Delete(int id) => Database.Execute("DELETE FROM SubReportColumnRename WHERE Id = @id", new { id });
    }

    public class StoredProcedureParameterLogic
    {
        /// <summary>
        /// information_schema stores parameter names without the @, so it is added to match the
        /// Dapper parameter names. Every Default starts as the text 'null', which
        /// ExecuteWithParameters turns into NULL. Rows come in declaration order and only for
        /// procedures in the current schema.
        /// </summary>
        public List<StoredProcedureParameterDTO> GetByParametersByStoredProcedureName(string name) =>
            Database.Query<StoredProcedureParameterDTO>("SELECT CONCAT('@', PARAMETER_NAME) AS Name, DATA_TYPE AS Type, 'null' AS `Default` FROM information_schema.PARAMETERS WHERE SPECIFIC_SCHEMA = DATABASE() AND SPECIFIC_NAME = @name AND ROUTINE_TYPE = 'PROCEDURE' ORDER BY ORDINAL_POSITION", new { name });
    }

    public class StoredProcedureLogic
    {
        /// <summary>
        /// When no row comes back, callers get an empty string, never null.
        /// </summary>
        public string GetStoredProcedureText(string name) =>
            Database.First<string>("SELECT ROUTINE_DEFINITION FROM information_schema.ROUTINES WHERE ROUTINE_SCHEMA = DATABASE() AND ROUTINE_NAME = @name AND ROUTINE_TYPE = 'PROCEDURE'", new { name }) ?? string.Empty;

        /// <summary>Runs the procedure with each parameter's Default as its value ("null" or empty for NULL).</summary>
        public DataTable ExecuteWithParameters(string name, List<StoredProcedureParameterDTO> parameters, int timeout)
        {
            var values = new DynamicParameters();
            foreach (var parameter in parameters)
            {
                // An empty Default and the text "null" both become NULL, so the literal string
                // "null" cannot be sent. For a bit parameter, "1" or "true" in any case becomes
                // true; anything else, e.g. "0" or "yes", becomes false.
                var value = string.IsNullOrEmpty(parameter.Default) || parameter.Default == "null" ? null : parameter.Default;
                // MariaDB reads the string "0" for a BIT parameter as the byte 0x30 ("Data too long"): pass a bool instead.
                values.Add(parameter.Name, value != null && parameter.Type == "bit" ? (object)(value == "1" || value.ToLower() == "true") : value);
            }
            // A timeout of 0 is passed through, and ADO.NET treats a CommandTimeout of 0 as no
            // limit.
            return ExecuteWithParameters(name, values, timeout);
        }

        /// <summary>
        /// A null timeout leaves the provider's default in place.
        /// </summary>
        public DataTable ExecuteWithParameters(string name, DynamicParameters parameters, int? timeout = null)
        {
            using (var connection = Database.Open())
            using (var reader = connection.ExecuteReader(name, parameters, commandType: CommandType.StoredProcedure, commandTimeout: timeout))
            {
                var table = new DataTable();
                // The reader must be drained while the connection is open. The DataTable keeps the
                // rows after both are disposed.
                table.Load(reader);
                return table;
            }
        }

        /// <summary>
        /// The procedure receives only UserId and runs with the provider's default timeout.
        /// </summary>
        public DataTable Execute(string name, int userId) => ExecuteWithParameters(name, new DynamicParameters(new { UserId = userId }));
    }
}
