/*
 * Serves the admin report-setup screen: a grid of report definitions, plus child grids for one
 * report's roles, sub-reports, documents, column renames and column-to-dropdown mappings. Report
 * add and update go through ValidateReport, which checks timeout, paging and the named stored
 * procedures against database metadata before ReportLogic writes anything. The child grids share
 * one piece of state, the id of the report being edited. CacheReportEdited stores it in the cache
 * under CacheVariable.CachedEditedReport, and every child action reads it back, so that post must
 * come before any child-grid call. Each grid action returns its refreshed partial view; on an
 * exception it logs the error, sets ViewData["GridException"] and renders an empty list.
 */
using BusinessLogic.Logic;
using CommonDLL.DTO;
using CommonDLL.Helper;
using CommonDLL.Object;
using CommonDLL.SessionCheck;
using DatabaseDLL.Repository;
using Reports.Base.BaseController;
using Reports.Controllers.Cache;
using Reports.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace Reports.Controllers
{
    /// <summary>
    /// Every action runs behind Authorize and AdminOnlyFilter; Index also checks IsUserAdmin
    /// itself.
    /// </summary>
    [Authorize]
    [DebuggingFilter]
    [AdminOnlyFilter]
    public class ReportSetupController : BaseController
    {
        /// <summary>
        /// Screen label written with every error this controller logs through
        /// ErrorLogRepository.CaptureErrorLog.
        /// </summary>
        private readonly string ScreenName = "ReportSetup";
        /// <summary>
        /// The logic objects are created per controller instance, and MVC builds a controller per
        /// request, so none of them keeps state between requests.
        /// </summary>
        private readonly ReportLogic reportLogic = new ReportLogic();
        private readonly ReportRoleLogic reportRoleLogic = new ReportRoleLogic();
        /// <summary>
        /// Used by ValidateReport to read a stored procedure's source text.
        /// </summary>
        private readonly StoredProcedureLogic storedProcLogic = new StoredProcedureLogic();
        private readonly Report_SubReportLogic report_SubReportLogic = new Report_SubReportLogic();
        private readonly Report_ReportDocumentLogic report_ReportDocumentLogic = new Report_ReportDocumentLogic();
        private readonly ReportDropDownColumnLogic reportDropDownColumnLogic = new ReportDropDownColumnLogic();
        private readonly ReportColumnRenameLogic reportColumnRenameLogic = new ReportColumnRenameLogic();

        /// <summary>
        /// Used by ValidateReport to list the parameters of the add, delete and edit procedures.
        /// </summary>
        private readonly StoredProcedureParameterLogic storedProcedureParameterLogic = new StoredProcedureParameterLogic();
        /// <summary>
        /// Constructor for an injected ICacheProvider, which is handed on to BaseController.
        /// </summary>
        public ReportSetupController(ICacheProvider cacheProvider) : base(cacheProvider)
        {

        }

        /// <summary>
        /// Parameterless constructor for the default MVC controller factory; it supplies a new
        /// CacheProvider.
        /// </summary>
        public ReportSetupController() : base(new CacheProvider())
        {

        }
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }
        /// <summary>
        /// A non-admin gets the ReportError view with a fixed message, not an exception.
        /// </summary>
        public ActionResult Index()
        {
            if (!GetUserInfo().IsUserAdmin)
            {
                return View("ReportError", new ErrorLogDTO
                {
                    Message = "User not allowed to view this screen"
                });
            }
            // Calls DoCache on the edited-report key with no id each time the page loads, before
            // any report row has been picked and posted through CacheReportEdited.
            DoCache(CacheVariable.CachedEditedReport);
            return View();
        }
        public ActionResult ReportTopViewPartial()
        {
            return PartialView("_ReportTopViewPartial");
        }

        /// <summary>
        /// Lists every report from ReportLogic.GetAll for the main grid.
        /// </summary>
        public ActionResult ReportGridViewPartial()
        {            
            try
            {
                UserDTO user = GetUserInfo();
                return PartialView("_ReportGridViewList", reportLogic.GetAll());
            }
            catch (Exception ex)
            {
                ErrorLogRepository.CaptureErrorLog(GetUserIdOrDefault(), ScreenName, ex.Message, ex.StackTrace);
                ViewData["GridException"] = ex.Message;
                return PartialView("_ReportGridViewList", new List<ReportDTO>());
            }

        }

        /// <summary>
        /// Throws a plain Exception with a readable message at the first rule that is broken. The
        /// calling actions catch it, so the message becomes the grid error text and nothing is
        /// saved. Checks run in this order: timeout, paging, list procedure text, then the add,
        /// delete and edit procedures, each only when its name is given.
        /// </summary>
        private void ValidateReport(ReportDTO report)
        {
            // The timeout must be at least 4: a SQLTimeout of 3 throws, 4 passes.
            if (report.SQLTimeout <= 3)
            {
                throw new Exception("timeout value cant be less than 4 seconds");
            }
            // A RowsPerPage of 0 or below throws; 1 is the smallest value accepted.
            if (report.RowsPerPage < 1)
            {
                throw new Exception("rows per page can not be less than 1");
            }

            // The list procedure's source is lowercased and searched for "select" at any position,
            // so "SELECT", "Select" and "select" all pass.
            if(!storedProcLogic.GetStoredProcedureText(report.StoredProcedure).ToLower().Contains("select"))
            {
                throw new Exception("List stored procedure must contain a 'Select statement'");
            }                
            // The add procedure needs at least one parameter, of any name.
            if (!string.IsNullOrEmpty(report.AddStoredProcedure))
            {
                List<StoredProcedureParameterDTO> parameterList = storedProcedureParameterLogic.GetByParametersByStoredProcedureName(report.AddStoredProcedure);
                if (parameterList.Count <= 0)
                {
                    throw new Exception("The add procedure must contain at least one parameter");
                }
            }
            if (!string.IsNullOrEmpty(report.DeleteStoredProcedure))
            {
                List<StoredProcedureParameterDTO> parameterList = storedProcedureParameterLogic.GetByParametersByStoredProcedureName(report.DeleteStoredProcedure);
                // Parameter names are compared lowercased and with their @ prefix, so "@UserId"
                // and "@USERID" both match "@userid", but "userid" without @ does not.
                bool parameterExists = parameterList.Exists(x => x.Name.ToLower() == "@userid");
                if (!parameterExists)
                {
                    throw new Exception("The delete stored procedure must contain a 'userid' parameter");
                }
                parameterExists = parameterList.Exists(x => x.Name.ToLower() == "@id");
                if (!parameterExists)
                {
                    throw new Exception("The delete stored procedure must contain an 'id' parameter");
                }
            }

            // The edit procedure needs only an @id parameter, matched the same case-insensitive
            // way.
            if (!string.IsNullOrEmpty(report.EditStoredProcedure))
            {
                List<StoredProcedureParameterDTO> parameterList = storedProcedureParameterLogic.GetByParametersByStoredProcedureName(report.EditStoredProcedure);
                bool parameterExists = parameterList.Exists(x => x.Name.ToLower() == "@id");
                if (!parameterExists)
                {
                    throw new Exception("The edit stored procedure must contain an 'id' parameter");
                }                    
            }
        }
        /// <summary>
        /// Saves edits to an existing report and returns the whole refreshed report grid.
        /// </summary>
        public ActionResult ReportUpdate(ReportDTO report)
        {
            try
            {
                UserDTO user = GetUserInfo();
                // The three procedure names are nulled before validation, so ValidateReport skips
                // its add, delete and edit checks here, and Update gets null for all three
                // whatever the client posted.
                report.AddStoredProcedure = null;
                report.EditStoredProcedure = null;
                report.DeleteStoredProcedure = null;
                ValidateReport(report);                
                // Nullable flags pass through GetBoolValueOrDefault, and the current user's id
                // goes in alongside the report fields.
                reportLogic.Update(report.Id, report.Name, report.StoredProcedure, report.IsActive.GetBoolValueOrDefault(), user.Id, report.AddStoredProcedure, report.EditStoredProcedure, report.DeleteStoredProcedure, report.IsDataExportAllowed.GetBoolValueOrDefault(), report.RowsPerPage, report.SQLTimeout, report.ShowSubReportAsPopup.GetBoolValueOrDefault());
                return PartialView("_ReportGridViewList", reportLogic.GetAll());
            }
            catch (Exception ex)
            {

                ErrorLogRepository.CaptureErrorLog(GetUserIdOrDefault(), ScreenName, ex.Message, ex.StackTrace);
                ViewData["GridException"] = ex.Message;
                return PartialView("_ReportGridViewList", new List<ReportDTO>());
            }
        }
        /// <summary>
        /// Deletes by report.Id alone and ignores the other posted fields; the requesting user's id
        /// goes to ReportLogic.Delete.
        /// </summary>
        public ActionResult ReportDelete(ReportDTO report)
        {
            try
            {
                UserDTO requestingUser = GetUserInfo();
                reportLogic.Delete(report.Id, requestingUser.Id);
                return PartialView("_ReportGridViewList", reportLogic.GetAll());
            }
            catch (Exception ex)
            {

                ErrorLogRepository.CaptureErrorLog(GetUserIdOrDefault(), ScreenName, ex.Message, ex.StackTrace);
                ViewData["GridException"] = ex.Message;
                return PartialView("_ReportGridViewList", new List<ReportDTO>());
            }
        }

        /// <summary>
        /// Same flow as ReportUpdate without an Id: the procedure names are nulled, the report is
        /// validated, then it is added.
        /// </summary>
        public ActionResult ReportAdd(ReportDTO report)
        {
            try
            {
                UserDTO user = GetUserInfo();
                report.AddStoredProcedure = null;
                report.EditStoredProcedure = null;
                report.DeleteStoredProcedure = null;
                ValidateReport(report);
                reportLogic.Add(report.Name, report.StoredProcedure, report.IsActive.GetBoolValueOrDefault(), user.Id, report.AddStoredProcedure, report.EditStoredProcedure, report.DeleteStoredProcedure, report.IsDataExportAllowed.GetBoolValueOrDefault(), report.RowsPerPage, report.SQLTimeout, report.ShowSubReportAsPopup.GetBoolValueOrDefault());
                return PartialView("_ReportGridViewList", reportLogic.GetAll());
            }
            catch (Exception ex)
            {

                ErrorLogRepository.CaptureErrorLog(GetUserIdOrDefault(), ScreenName, ex.Message, ex.StackTrace);
                ViewData["GridException"] = ex.Message;
                return PartialView("_ReportGridViewList", new List<ReportDTO>());
            }
        }

        

        /// <summary>
        /// Must be posted when a report row is chosen, before any child grid loads. Replies with
        /// JSON true, or with "False" and the exception message.
        /// </summary>
        [HttpPost]
        public ActionResult CacheReportEdited(string Id)
        {
            try
            {                
                DoCache(CacheVariable.CachedEditedReport, Id);
                return Json(new SessionReturnResult<bool>(true), JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex)
            {
                ErrorLogRepository.CaptureErrorLog(GetUserIdOrDefault(), ScreenName, ex.Message, ex.StackTrace);
                return Json(new SessionReturnResult<string, string>("False", ex.Message), JsonRequestBehavior.AllowGet);
            }
        }

        /// <summary>
        /// Shows the roles linked to the cached report id. The id that comes back when nothing has
        /// been cached is whatever GetObjectByKeyAsInt returns.
        /// </summary>
        public ActionResult ReportRoleGridPartial()
        {
            
            try
            {
                UserDTO user = GetUserInfo();
                int ReportId = this.Cache.GetObjectByKeyAsInt(CacheVariable.CachedEditedReport);
                return PartialView("_ReportRoleGridViewList", reportRoleLogic.GetByReportId(ReportId));
            }
            catch (Exception ex)
            {
                ErrorLogRepository.CaptureErrorLog(GetUserIdOrDefault(), ScreenName, ex.Message, ex.StackTrace);
                ViewData["GridException"] = ex.Message;
                return PartialView("_ReportRoleGridViewList", new List<ReportRoleDTO>());
            }

        }

        /// <summary>
        /// Links RoleId to the cached report with the current user's id, then re-reads that
        /// report's roles so the new row appears.
        /// </summary>
        public ActionResult ReportRoleAdd(int RoleId)
        {
            try
            {
                UserDTO user = GetUserInfo();
                int ReportId = this.Cache.GetObjectByKeyAsInt(CacheVariable.CachedEditedReport);
                reportRoleLogic.Add(ReportId, RoleId, user.Id);
                return PartialView("_ReportRoleGridViewList", reportRoleLogic.GetByReportId(ReportId));
            }
            catch (Exception ex)
            {
                ErrorLogRepository.CaptureErrorLog(GetUserIdOrDefault(), ScreenName, ex.Message, ex.StackTrace);
                ViewData["GridException"] = ex.Message;
                return PartialView("_ReportRoleGridViewList", new List<ReportRoleDTO>());
            }
        }

        /// <summary>
        /// Deletes the link row by its own Id, not by role or report; the cached report id is read
        /// only afterwards, to reload the grid.
        /// </summary>
        public ActionResult ReportRoleDelete(int Id)
        {
            try
            {
                reportRoleLogic.Delete(Id);
                int ReportId = this.Cache.GetObjectByKeyAsInt(CacheVariable.CachedEditedReport);
                return PartialView("_ReportRoleGridViewList", reportRoleLogic.GetByReportId(ReportId));
            }
            catch (Exception ex)
            {
                ErrorLogRepository.CaptureErrorLog(GetUserIdOrDefault(), ScreenName, ex.Message, ex.StackTrace);
                ViewData["GridException"] = ex.Message;
                return PartialView("_ReportRoleGridViewList", new List<ReportRoleDTO>());
            }
        }

        /// <summary>
        /// Lists the sub-report links for the cached report id.
        /// </summary>
        public ActionResult SubReportGridPartial()
        {
            
            try
            {
                UserDTO user = GetUserInfo();
                int ReportId = this.Cache.GetObjectByKeyAsInt(CacheVariable.CachedEditedReport);
                return PartialView("_SubReportGridViewList", report_SubReportLogic.GetByReportId(ReportId));
            }
            catch (Exception ex)
            {
                ErrorLogRepository.CaptureErrorLog(GetUserIdOrDefault(), ScreenName, ex.Message, ex.StackTrace);
                ViewData["GridException"] = ex.Message;
                return PartialView("_SubReportGridViewList", new List<Report_SubReportDTO>());
            }

        }

        /// <summary>
        /// Links SubReportId to the cached report id with the current user's id, then reloads the
        /// links.
        /// </summary>
        public ActionResult SubReportAdd(int SubReportId)
        {
            try
            {
                UserDTO user = GetUserInfo();
                int ReportId = this.Cache.GetObjectByKeyAsInt(CacheVariable.CachedEditedReport);
                report_SubReportLogic.Add(ReportId, SubReportId, user.Id);
                return PartialView("_SubReportGridViewList", report_SubReportLogic.GetByReportId(ReportId));
            }
            catch (Exception ex)
            {
                ErrorLogRepository.CaptureErrorLog(GetUserIdOrDefault(), ScreenName, ex.Message, ex.StackTrace);
                ViewData["GridException"] = ex.Message;
                return PartialView("_SubReportGridViewList", new List<Report_SubReportDTO>());
            }
        }

        /// <summary>
        /// Same order as ReportRoleDelete: remove the link row by Id, then reload by the cached
        /// report id.
        /// </summary>
        public ActionResult SubReportDelete(int Id)
        {
            try
            {
                report_SubReportLogic.Delete(Id);
                int ReportId = this.Cache.GetObjectByKeyAsInt(CacheVariable.CachedEditedReport);
                return PartialView("_SubReportGridViewList", report_SubReportLogic.GetByReportId(ReportId));
            }
            catch (Exception ex)
            {
                ErrorLogRepository.CaptureErrorLog(GetUserIdOrDefault(), ScreenName, ex.Message, ex.StackTrace);
                ViewData["GridException"] = ex.Message;
                return PartialView("_SubReportGridViewList", new List<Report_SubReportDTO>());
            }
        }


        /// <summary>
        /// GetUserInfo is called and its result discarded; any exception it throws takes the
        /// empty-grid path.
        /// </summary>
        public ActionResult ReportDocumentGridPartial()
        {            
            try
            {
                GetUserInfo();
                int ReportId = this.Cache.GetObjectByKeyAsInt(CacheVariable.CachedEditedReport);
                return PartialView("_ReportDocumentGridViewList", report_ReportDocumentLogic.GetByReportId(ReportId));
            }
            catch (Exception ex)
            {
                ErrorLogRepository.CaptureErrorLog(GetUserIdOrDefault(), ScreenName, ex.Message, ex.StackTrace);
                ViewData["GridException"] = ex.Message;
                return PartialView("_ReportDocumentGridViewList", new List<Report_ReportDocumentDTO>());
            }

        }

        /// <summary>
        /// Links ReportDocumentId to the cached report id with the current user's id, then reloads
        /// the list.
        /// </summary>
        public ActionResult ReportDocumentAdd(int ReportDocumentId)
        {
            try
            {
                UserDTO user = GetUserInfo();
                int ReportId = this.Cache.GetObjectByKeyAsInt(CacheVariable.CachedEditedReport);
                report_ReportDocumentLogic.Add(ReportId, ReportDocumentId, user.Id);
                return PartialView("_ReportDocumentGridViewList", report_ReportDocumentLogic.GetByReportId(ReportId));
            }
            catch (Exception ex)
            {
                ErrorLogRepository.CaptureErrorLog(GetUserIdOrDefault(), ScreenName, ex.Message, ex.StackTrace);
                ViewData["GridException"] = ex.Message;
                return PartialView("_ReportDocumentGridViewList", new List<Report_ReportDocumentDTO>());
            }
        }

        /// <summary>
        /// Removes the document link by its row Id, then reloads by the cached report id.
        /// </summary>
        public ActionResult ReportDocumentDelete(int Id)
        {
            try
            {
                report_ReportDocumentLogic.Delete(Id);
                int ReportId = this.Cache.GetObjectByKeyAsInt(CacheVariable.CachedEditedReport);
                return PartialView("_ReportDocumentGridViewList", report_ReportDocumentLogic.GetByReportId(ReportId));
            }
            catch (Exception ex)
            {
                ErrorLogRepository.CaptureErrorLog(GetUserIdOrDefault(), ScreenName, ex.Message, ex.StackTrace);
                ViewData["GridException"] = ex.Message;
                return PartialView("_ReportDocumentGridViewList", new List<Report_ReportDocumentDTO>());
            }
        }


        /// <summary>
        /// Lists the column renames stored for the cached report id.
        /// </summary>
        public ActionResult ColumnRenameGridViewList()
        {
            try
            {
                UserDTO user = GetUserInfo();
                int ReportId = this.Cache.GetObjectByKeyAsInt(CacheVariable.CachedEditedReport);
                return PartialView("_ReportColumnRenameGridViewList", reportColumnRenameLogic.GetByReportId(ReportId));
            }
            catch (Exception ex)
            {
                ErrorLogRepository.CaptureErrorLog(GetUserIdOrDefault(), ScreenName, ex.Message, ex.StackTrace);
                ViewData["GridException"] = ex.Message;
                return PartialView("_ReportColumnRenameGridViewList", new List<ReportColumnRenameDTO>());
            }

        }
        /// <summary>
        /// Adds a rename from model.Column to model.RenamedTo for the cached report; unlike the
        /// other adds, no user id is passed.
        /// </summary>
        public ActionResult ColumnRenameAdd(ReportColumnRenameDTO model)
        {
            try
            {
                UserDTO user = GetUserInfo();
                int ReportId = this.Cache.GetObjectByKeyAsInt(CacheVariable.CachedEditedReport);
                reportColumnRenameLogic.Add(ReportId, model.Column, model.RenamedTo);
                return PartialView("_ReportColumnRenameGridViewList", reportColumnRenameLogic.GetByReportId(ReportId));
            }
            catch (Exception ex)
            {
                ErrorLogRepository.CaptureErrorLog(GetUserIdOrDefault(), ScreenName, ex.Message, ex.StackTrace);
                ViewData["GridException"] = ex.Message;
                return PartialView("_ReportColumnRenameGridViewList", new List<ReportColumnRenameDTO>());
            }
        }

        /// <summary>
        /// Removes the rename row by Id, then reloads by the cached report id.
        /// </summary>
        public ActionResult ColumnRenameDelete(int Id)
        {
            try
            {
                reportColumnRenameLogic.Delete(Id);
                int ReportId = this.Cache.GetObjectByKeyAsInt(CacheVariable.CachedEditedReport);
                return PartialView("_ReportColumnRenameGridViewList", reportColumnRenameLogic.GetByReportId(ReportId));
            }
            catch (Exception ex)
            {
                ErrorLogRepository.CaptureErrorLog(GetUserIdOrDefault(), ScreenName, ex.Message, ex.StackTrace);
                ViewData["GridException"] = ex.Message;
                return PartialView("_ReportColumnRenameGridViewList", new List<ReportColumnRenameDTO>());
            }
        }
        /// <summary>
        /// Renders the parameter row panel with only Id filled in. int.Parse throws for null or
        /// text such as "abc", and the catch then renders the panel with Id left at 0.
        /// </summary>
        public ActionResult ReportParameterCallbackPanelPartial(string Id)
        {
            try
            {
                return PartialView("_ReportParameterRowCallBackPanel", new ReportColumnRenameDTO
                {
                    Id = int.Parse(Id)
                });
            }
            catch (Exception ex)
            {
                ErrorLogRepository.CaptureErrorLog(GetUserIdOrDefault(), ScreenName, ex.Message, ex.StackTrace);
                ViewData["GridException"] = ex.Message;
                return PartialView("_ReportParameterRowCallBackPanel", new ReportColumnRenameDTO());
            }
        }

        /// <summary>
        /// Writes the posted id through Cache.CacheObject as a raw string under the literal key
        /// "CachedEditedParameterReport", not a CacheVariable constant. Sends the same JSON replies
        /// as CacheReportEdited.
        /// </summary>
        [HttpPost]
        public ActionResult CacheReportParameterEdited(string Id)
        {
            try
            {
                CacheObject cacheObj = new CacheObject();
                cacheObj.Key = "CachedEditedParameterReport";
                cacheObj.Value = Id;
                this.Cache.CacheObject(cacheObj);
                return Json(new SessionReturnResult<bool>(true), JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex)
            {
                ErrorLogRepository.CaptureErrorLog(GetUserIdOrDefault(), ScreenName, ex.Message, ex.StackTrace);
                return Json(new SessionReturnResult<string, string>("False", ex.Message), JsonRequestBehavior.AllowGet);
            }
        }
        /// <summary>
        /// Renders the generic lookup list with a new empty ReportColumnRenameDTO as its model.
        /// </summary>
        public ActionResult ReportParameterGenericLookupList(string Id)
        {
            try
            {
                return PartialView("_ReportParameterGenericLookupList", new ReportColumnRenameDTO());
            }
            catch (Exception ex)
            {
                ErrorLogRepository.CaptureErrorLog(GetUserIdOrDefault(), ScreenName, ex.Message, ex.StackTrace);
                ViewData["GridException"] = ex.Message;
                return PartialView("_ReportParameterGenericLookupList", new ReportColumnRenameDTO());
            }
        }

        /// <summary>
        /// Lists the column-to-dropdown mappings for the cached report id.
        /// </summary>
        public ActionResult ReportSetupColumnToDropDownGridViewList()
        {
            try
            {
                int ReportId = this.Cache.GetObjectByKeyAsInt(CacheVariable.CachedEditedReport);
                return PartialView("_ReportSetupColumnToDropDownGridViewList", reportDropDownColumnLogic.GetByReportId(ReportId));
            }
            catch (Exception ex)
            {
                ErrorLogRepository.CaptureErrorLog(GetUserIdOrDefault(), ScreenName, ex.Message, ex.StackTrace);
                ViewData["GridException"] = ex.Message;
                return PartialView("_ReportSetupColumnToDropDownGridViewList", new List<ReportDropDownColumnDTO>());
            }

        }

        /// <summary>
        /// Unlike the other delete actions, this reads the cached report id before deleting. The
        /// row is removed by model.Id and the grid reloaded for that report.
        /// </summary>
        public ActionResult ReportSetupColumnToDropDownGridDelete(ReportDropDownColumnDTO model)
        {
            try
            {
                int ReportId = this.Cache.GetObjectByKeyAsInt(CacheVariable.CachedEditedReport);
                reportDropDownColumnLogic.Delete(model.Id);
                return PartialView("_ReportSetupColumnToDropDownGridViewList", reportDropDownColumnLogic.GetByReportId(ReportId));
            }
            catch (Exception ex)
            {
                ErrorLogRepository.CaptureErrorLog(GetUserIdOrDefault(), ScreenName, ex.Message, ex.StackTrace);
                ViewData["GridException"] = ex.Message;
                return PartialView("_ReportSetupColumnToDropDownGridViewList", new List<ReportDropDownColumnDTO>());
            }
        }
        /// <summary>
        /// Maps model.Column to model.StoredProcedure for the cached report, recording the id from
        /// GetUserInfo.
        /// </summary>
        public ActionResult ReportSetupColumnToDropDownAdd(ReportDropDownColumnDTO model)
        {
            try
            {
                int ReportId = this.Cache.GetObjectByKeyAsInt(CacheVariable.CachedEditedReport);
                reportDropDownColumnLogic.Add(model.Column, model.StoredProcedure, ReportId, GetUserInfo().Id);
                return PartialView("_ReportSetupColumnToDropDownGridViewList", reportDropDownColumnLogic.GetByReportId(ReportId));
            }
            catch (Exception ex)
            {
                ErrorLogRepository.CaptureErrorLog(GetUserIdOrDefault(), ScreenName, ex.Message, ex.StackTrace);
                ViewData["GridException"] = ex.Message;
                return PartialView("_ReportSetupColumnToDropDownGridViewList", new List<ReportDropDownColumnDTO>());
            }
        }
    }
}
