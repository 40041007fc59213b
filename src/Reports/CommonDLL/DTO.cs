/*
 * Plain data carriers that Dapper fills from query columns of the same name, and that views and
 * forms read or post. A few add computed properties; UserDTO works out admin status and expiry
 * from nullable columns. The report, sub-report and vertical-report types describe stored
 * procedures to run and page through, and the DataDTO types bundle such a definition with its
 * fetched DataTable. The dashboard types hold a dashboard's stored content, its role grants and
 * its access tokens.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data;

namespace CommonDLL.DTO
{
    public class UserDTO
    {
        public int Id { get; set; }
        public string UserCaption { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public DateTime? ExpireDate { get; set; }
        public bool? IsAdmin { get; set; }
        public bool UpdatePassword { get; set; }
        /// <summary>
        /// A null IsAdmin counts as not admin.
        /// </summary>
        public bool IsUserAdmin => IsAdmin == true;
        /// <summary>
        /// Only the date part counts, and the user expires on the day after ExpireDate. An
        /// ExpireDate of today is still valid, and a null ExpireDate never expires.
        /// </summary>
        public bool IsUserExpired => ExpireDate.HasValue && ExpireDate.Value.Date < DateTime.Today;
    }

    public class PasswordDTO
    {
        public int Id { get; set; }
        public string Email { get; set; }
        public string UserCaption { get; set; }
        /// <summary>
        /// These three are form inputs; GetUserForPasswords does not select them, so they stay null
        /// in what it returns.
        /// </summary>
        public string NewPassword { get; set; }
        public string ConfirmPassword { get; set; }
        public string YourPassword { get; set; }
    }

    public class LoginDTO
    {
        public int Id { get; set; }
        /// <summary>
        /// MVC model validation checks these attributes when the form is posted. The UserLoginLogic
        /// queries fill only Id and Email and leave Password null.
        /// </summary>
        [Required, EmailAddress]
        public string Email { get; set; }
        [Required]
        public string Password { get; set; }
    }

    public class UserLoginDTO
    {
        public int Id { get; set; }
        public int UserId { get; set; }
        public string Email { get; set; }
        public string IP { get; set; }
        /// <summary>
        /// Holds the EnumUserLogin number: 0 for Failed and 1 for Success.
        /// </summary>
        public int Status { get; set; }
        public DateTime CreatedDate { get; set; }
    }

    public class RoleDTO
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }

    public class UserRoleDTO
    {
        public int Id { get; set; }
        public int UserId { get; set; }
        public int RoleId { get; set; }
        public string Email { get; set; }
        public string RoleName { get; set; }
    }

    public class UserIPDTO
    {
        public int Id { get; set; }
        public int UserId { get; set; }
        public string Email { get; set; }
        public string IP { get; set; }
    }

    public class ErrorLogDTO
    {
        public int Id { get; set; }
        public int UserId { get; set; }
        public string ScreenName { get; set; }
        public string Message { get; set; }
        public string StackTrace { get; set; }
        public DateTime CreatedDate { get; set; }
    }

    public class SubMenuDTO
    {
        public string Name { get; set; }
        public string Url { get; set; }
    }

    public class ReportDTO
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string StoredProcedure { get; set; }
        /// <summary>
        /// These nullable flags are null when the column is NULL; BoolHelper.GetBoolValueOrDefault
        /// reads null as false.
        /// </summary>
        public bool? IsActive { get; set; }
        public string AddStoredProcedure { get; set; }
        public string EditStoredProcedure { get; set; }
        public string DeleteStoredProcedure { get; set; }
        public bool? IsDataExportAllowed { get; set; }
        public int RowsPerPage { get; set; }
        public int SQLTimeout { get; set; }
        public bool? ShowSubReportAsPopup { get; set; }
    }

    public class SubReportDTO
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string StoredProcedure { get; set; }
        public bool? IsActive { get; set; }
        public string AddStoredProcedure { get; set; }
        public string EditStoredProcedure { get; set; }
        public string DeleteStoredProcedure { get; set; }
        public bool? IsDataExportAllowed { get; set; }
        public int RowsPerPage { get; set; }
        public int SQLTimeout { get; set; }
    }

    public class VerticalReportDTO
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string StoredProcedure { get; set; }
        public bool? IsActive { get; set; }
        public int RowsPerPage { get; set; }
        public int SQLTimeout { get; set; }
    }

    public class ReportRoleDTO
    {
        public int Id { get; set; }
        public int ReportId { get; set; }
        public int RoleId { get; set; }
        public string RoleName { get; set; }
    }

    public class Report_SubReportDTO
    {
        public int Id { get; set; }
        public int ReportId { get; set; }
        public int SubReportId { get; set; }
        public string SubReportName { get; set; }
    }

    public class ReportDocumentDTO
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public byte[] Layout { get; set; }
    }

    public class Report_ReportDocumentDTO
    {
        public int Id { get; set; }
        public int ReportId { get; set; }
        public int ReportDocumentId { get; set; }
        public string ReportDocumentName { get; set; }
    }

    public class ReportColumnRenameDTO
    {
        public int Id { get; set; }
        public string Column { get; set; }
        public string RenamedTo { get; set; }
    }

    /// <summary>
    /// Adds nothing; it gives sub-report column renames a type of their own.
    /// </summary>
    public class SubReportColumnRenameDTO : ReportColumnRenameDTO
    {
    }

    public class ReportDropDownColumnDTO
    {
        public int Id { get; set; }
        public string Column { get; set; }
        public string StoredProcedure { get; set; }
    }

    public class SubReportDropDownColumnDTO : ReportDropDownColumnDTO
    {
    }

    public class StoredProcedureParameterDTO
    {
        public string Name { get; set; }
        public string Type { get; set; }
        public string Default { get; set; }
    }

    /// <summary>
    /// One entry per report parameter: its name and data type, its current Value as text, and the
    /// DataTable offered in its drop-down list.
    /// </summary>
    public class DataHeaderParameterDTO
    {
        public string Name { get; set; }
        public string DataType { get; set; }
        public string Value { get; set; }
        public string StoredProcedure { get; set; }
        public DataTable ReportParameterDropDownList { get; set; }
    }

    public class DataHeaderDTO
    {
        public ReportDTO Report { get; set; }
        public List<DataHeaderParameterDTO> ReportParameters { get; set; }
    }

    public class ReportDataDTO
    {
        public ReportDTO Report { get; set; }
        public int UserId { get; set; }
        public DataTable DataSource { get; set; }
        /// <summary>
        /// Parameter lists of the add and edit stored procedures, each entry with name, type and
        /// default text in the form DefaultValues.GetValueOrDefaultByType accepts.
        /// </summary>
        public List<StoredProcedureParameterDTO> AddParameters { get; set; }
        public List<StoredProcedureParameterDTO> EditParameters { get; set; }
        public List<ReportDropDownColumnDTO> DropDownLists { get; set; }
        public List<ReportDocumentDTO> ReportDocuments { get; set; }
        public int HasSubReports { get; set; }
    }

    public class SubReportDataTabDTO
    {
        public int ParentId { get; set; }
        public string TabName { get; set; }
        public List<SubReportDTO> SubReports { get; set; }
    }

    public class SubReportDataDTO
    {
        public int ParentId { get; set; }
        public int UserId { get; set; }
        public SubReportDTO SubReport { get; set; }
        public DataTable DataSource { get; set; }
        public List<StoredProcedureParameterDTO> AddParameters { get; set; }
        public List<StoredProcedureParameterDTO> EditParameters { get; set; }
        public List<SubReportDropDownColumnDTO> DropDownLists { get; set; }
    }

    public class VerticalReportDataDTO
    {
        /// <summary>
        /// Unlike ReportDataDTO, this carries no add or edit parameters, only the definition and
        /// its rows.
        /// </summary>
        public VerticalReportDTO Report { get; set; }
        public DataTable DataSource { get; set; }
    }

    public class DashboardDTO
    {
        public int Id { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Stored packed dashboard text: DashboardSettings.GetDashboard loads it with
        /// LoadPackedReportFromString, and DashboardLogic.SaveReportAsByte writes it back.
        /// </summary>
        public string Dashboard { get; set; }
        public bool IsActive { get; set; }
        public bool IsLocked { get; set; }
    }

    public class DashboardRoleDTO
    {
        public int Id { get; set; }
        public int DashboardId { get; set; }
        public int RoleId { get; set; }
        public string RoleName { get; set; }
        /// <summary>
        /// Null when the column is NULL; DashboardLogic.CanUserEdit tests CanEdit in SQL and does
        /// not read this property.
        /// </summary>
        public bool? CanEdit { get; set; }
    }

    public class DashboardApiTokenDTO
    {
        public int Id { get; set; }
        public int DashboardId { get; set; }
        public string Token { get; set; }
        public int? MaximumViewTimes { get; set; }
        /// <summary>
        /// Raised by one in the database on each call to DashboardApiTokenLogic.UpdateViewCount;
        /// Add and Update never set it.
        /// </summary>
        public int? CurrentViewTimes { get; set; }
        /// <summary>
        /// Not nullable, so every token row read here has an expiry.
        /// </summary>
        public DateTime ExpireDateTime { get; set; }
        public string IP { get; set; }
        public int? ImpersonateUserId { get; set; }
    }
}
