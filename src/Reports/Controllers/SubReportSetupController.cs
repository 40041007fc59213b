/*
 * Runs the admin screen for setting up sub-reports. One grid lists, adds, updates and deletes
 * sub-report definitions, and two child grids manage drop-down columns and column renames for one
 * selected sub-report. Before a definition is saved, it is given defaults and checked against the
 * parameters and text of its stored procedures, read through the logic classes.
 * CacheSubReportEdited stores the selected sub-report's id in the cache, and each child-grid
 * action reads it back from there, so that call has to come first. Grid actions catch any
 * exception, log it under the screen name, put its message into ViewData["GridException"] and
 * return the partial view with an empty list so the grid still renders.
 */
using BusinessLogic.Logic;
using CommonDLL.DTO;
using CommonDLL.Object;
using DatabaseDLL.Repository;
using System;
using System.Linq;
using System.Web.Mvc;
using Reports.Base.BaseController;
using Reports.Controllers.Cache;
using Reports.Helpers;

namespace Reports.Controllers
{
    [Authorize]
    [DebuggingFilter]
    [AdminOnlyFilter]
    public class SubReportSetupController : BaseController
    {
        /// <summary>
        /// Each controller instance creates its own logic objects, one for each kind of data the
        /// screen touches. ScreenName labels every error log entry written here.
        /// </summary>
        private readonly StoredProcedureLogic storedProcLogic = new StoredProcedureLogic();
        private readonly SubReportDropDownColumnLogic subReportDropDownColumnLogic = new SubReportDropDownColumnLogic();
        private readonly SubReportColumnRenameLogic subReportColumnRenameLogic = new SubReportColumnRenameLogic();
        private readonly SubReportLogic subReportLogic = new SubReportLogic();
        private readonly string ScreenName = "SubReportSetup";
        private readonly StoredProcedureParameterLogic storedProcedureParameterLogic = new StoredProcedureParameterLogic();

        public SubReportSetupController(ICacheProvider cacheProvider) : base(cacheProvider)
        {
        }

        public SubReportSetupController() : base(new CacheProvider())
        {
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        public ActionResult Index()
        {
            // The admin check also runs inside the action: a non-admin gets the ReportError view
            // with an explanatory message instead of the setup page.
            if (!GetUserInfo().IsUserAdmin)
            {
                return View("ReportError", new ErrorLogDTO() { Message = "User not allowed to view this screen" });
            }

            return View();
        }

        public ActionResult ReportTopViewPartial()
        {
            return PartialView("_SubReportTopViewPartial");
        }

        public ActionResult SubReportGridViewPartial()
        {
            try {
                // The user lookup result is discarded. If the lookup throws, the catch block logs
                // the error and the grid is shown empty.
                _ = GetUserInfo();
                return PartialView("_SubReportGridViewList", subReportLogic.GetAll());
            }
            catch (Exception ex)
            {
                _ = ErrorLogRepository.CaptureErrorLog(GetUserIdOrDefault(), this.ScreenName, ex.Message, ex.StackTrace);
                ViewData["GridException"] = ex.Message;
                return PartialView("_SubReportGridViewList", new System.Collections.Generic.List<SubReportDTO>());
            }
        }

        /// <summary>
        /// Collapses a nullable flag from the posted data: null and false both give false, so a
        /// missing value is saved as false.
        /// </summary>
        private bool NullableToValue(bool? value)
        {
            if(value.HasValue && value.Value)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Throws on the first rule that is broken, and the message becomes the grid error text.
        /// For the numeric limits, a timeout of 2 passes and 1 fails, and rows per page must be at
        /// least 1.
        /// </summary>
        private void ValidateReport(SubReportDTO report)
        {
            if(report.SQLTimeout < 2)
            {
                throw new Exception("SQL timeout cant be less than 2 seconds");
            }

            if (report.RowsPerPage < 1)
            {
                throw new Exception("Rows per page cant be less than 1");
            }

            // The list procedure must take exactly two parameters: one named @userid in any letter
            // case and one named exactly @ParentId. For example, @UserId plus @ParentId passes,
            // while @userid plus @parentid fails the second name check.
            System.Collections.Generic.List<StoredProcedureParameterDTO> allParams = storedProcedureParameterLogic.GetByParametersByStoredProcedureName(report.StoredProcedure);

            if (allParams.Count != 2)
                throw new Exception("List proc should have two parameters, i.e. int ParentId, int UserId");
            if (!allParams.Exists(x => x.Name.ToLower() == "@userid"))
                throw new Exception("List proc must contain a 'userid' parameter, parameter is case sensitive");
            if (!allParams.Exists(x => x.Name == "@ParentId"))
                throw new Exception("List proc must contain an 'ParentId' parameter, Parameter is case sensitive");
            // The procedure text is lower-cased before the search, so SELECT and Select both meet
            // the rule. The check only looks for the word anywhere in the text.
            if (!storedProcLogic.GetStoredProcedureText(report.StoredProcedure).ToLower().Contains("select"))
                throw new Exception("List stored procedure must contain a 'Select statement'");

            // Optional procedures are checked only when a name is given. The add procedure needs
            // at least one parameter, the delete procedure needs @userid and @id, and the edit
            // procedure needs @id, with all names matched ignoring case.
            if (!string.IsNullOrEmpty(report.AddStoredProcedure) && storedProcedureParameterLogic.GetByParametersByStoredProcedureName(report.AddStoredProcedure).Count == 0)
                throw new Exception("The add procedure must contain at least one parameter");

            if (!string.IsNullOrEmpty(report.DeleteStoredProcedure))
            {
                System.Collections.Generic.List<StoredProcedureParameterDTO> deleteProcParams = storedProcedureParameterLogic.GetByParametersByStoredProcedureName(report.DeleteStoredProcedure);
                if (!deleteProcParams.Exists(x => x.Name.ToLower() == "@userid"))
                    throw new Exception("The delete stored procedure must contain a 'userid' parameter");
                if (!deleteProcParams.Exists(x => x.Name.ToLower() == "@id"))
                    throw new Exception("The delete stored procedure must contain an 'id' parameter");
            }
            if (!string.IsNullOrEmpty(report.EditStoredProcedure))
            {
                if (!storedProcedureParameterLogic.GetByParametersByStoredProcedureName(report.EditStoredProcedure).Exists(x => x.Name.ToLower() == "@id"))
                    throw new Exception("The edit stored procedure must contain an 'id' parameter");
            }
        }

        public ActionResult SubReportUpdate(SubReportDTO report)
        {
            try
            {
                UserDTO user = GetUserInfo();

                // The add, edit and delete procedure names are cleared before defaults and
                // validation run. As a result, the optional-procedure checks in ValidateReport are
                // skipped and null is saved for all three.
                report.AddStoredProcedure = null;
                report.EditStoredProcedure = null;
                report.DeleteStoredProcedure = null;
                // Defaults are applied before validation. A posted RowsPerPage of 0 becomes 25 and
                // passes, while -3 is left as it is and rejected.
                report = SetDefaults(report);
                ValidateReport(report);
                // The nullable flags are collapsed to bool and the current user's id is passed
                // with the fields. On success, the refreshed full list is returned.
                subReportLogic.Update(report.Id, report.Name, report.StoredProcedure, NullableToValue(report.IsActive), user.Id, report.AddStoredProcedure, report.EditStoredProcedure, report.DeleteStoredProcedure, NullableToValue(report.IsDataExportAllowed), report.RowsPerPage, report.SQLTimeout);
                return PartialView("_SubReportGridViewList", subReportLogic.GetAll());
            }
            catch (Exception ex)
            {
                _ = ErrorLogRepository.CaptureErrorLog(GetUserIdOrDefault(), this.ScreenName, ex.Message, ex.StackTrace);
                ViewData["GridException"] = ex.Message;
                return PartialView("_SubReportGridViewList", new System.Collections.Generic.List<SubReportDTO>());
            }
        }

        private SubReportDTO SetDefaults(SubReportDTO report)
        {
            // Only zero is replaced. Any other value, including a negative one, is kept for
            // ValidateReport to judge.
            report.RowsPerPage = report.RowsPerPage == 0 ? 25 : report.RowsPerPage;
            return report;
        }

        public ActionResult SubReportDelete(SubReportDTO report)
        {
            try
            {
                _ = GetUserInfo();
                // Deletes by the posted id without running ValidateReport, then reloads the grid
                // with the remaining sub-reports.
                subReportLogic.Delete(report.Id);
                return PartialView("_SubReportGridViewList", subReportLogic.GetAll());
            }
            catch (Exception ex)
            {
                _ = ErrorLogRepository.CaptureErrorLog(GetUserIdOrDefault(), this.ScreenName, ex.Message, ex.StackTrace);
                ViewData["GridException"] = ex.Message;
                return PartialView("_SubReportGridViewList", new System.Collections.Generic.List<SubReportDTO>());
            }
        }

        public ActionResult SubReportAdd(SubReportDTO report)
        {
            try
            {
                // Follows the same sequence as SubReportUpdate but passes no id, because Add
                // creates a new row.
                UserDTO user = GetUserInfo();
                report.AddStoredProcedure = null;
                report.EditStoredProcedure = null;
                report.DeleteStoredProcedure = null;
                report = SetDefaults(report);
                ValidateReport(report);
                subReportLogic.Add(report.Name, report.StoredProcedure, NullableToValue(report.IsActive), user.Id, report.AddStoredProcedure, report.EditStoredProcedure, report.DeleteStoredProcedure, NullableToValue(report.IsDataExportAllowed), report.RowsPerPage, report.SQLTimeout);
                return PartialView("_SubReportGridViewList", subReportLogic.GetAll());
            }
            catch (Exception ex)
            {
                _ = ErrorLogRepository.CaptureErrorLog(GetUserIdOrDefault(), this.ScreenName, ex.Message, ex.StackTrace);
                ViewData["GridException"] = ex.Message;
                return PartialView("_SubReportGridViewList", new System.Collections.Generic.List<SubReportDTO>());
            }
        }

        [HttpPost]
        public ActionResult CacheSubReportEdited(string Id)
        {
            try
            {
                // Stores the selected sub-report id, as the posted string, under
                // CachedEditedSubReport. The drop-down column and column rename grids read this
                // key to know which sub-report they are editing.
                DoCache(CacheVariable.CachedEditedSubReport, Id);
                // On success the response is {value: true} with a boolean. On failure, value is
                // the string "False" and data holds the message, so the client has to handle both
                // shapes.
                return Json(new { value = true }, JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex)
            {
                _ = ErrorLogRepository.CaptureErrorLog(GetUserIdOrDefault(), this.ScreenName, ex.Message, ex.StackTrace);
                return Json(new { value = "False", data = ex.Message }, JsonRequestBehavior.AllowGet);
            }
        }
        public ActionResult SubReportSetupColumnToDropDownGridViewList()
        {
            try {
                // The sub-report id comes from the cache, not from the request, so it reflects the
                // most recent CacheSubReportEdited call.
                int Id = Cache.GetObjectByKeyAsInt(CacheVariable.CachedEditedSubReport);
                return PartialView("_SubReportSetupColumnToDropDownGridViewList", subReportDropDownColumnLogic.GetBySubReportId(Id));
            }
            catch (Exception ex)
            {
                _ = ErrorLogRepository.CaptureErrorLog(GetUserIdOrDefault(), this.ScreenName, ex.Message, ex.StackTrace);
                ViewData["GridException"] = ex.Message;
                return PartialView("_SubReportSetupColumnToDropDownGridViewList", new System.Collections.Generic.List<SubReportDropDownColumnDTO>());
            }
        }

        public ActionResult SubReportSetupColumnToDropDownGridDelete(SubReportDropDownColumnDTO model)
        {
            try
            {
                // The cached id is read before the delete so the list can be reloaded for the same
                // sub-report. The row itself is deleted by the posted model's own Id.
                int Id = Cache.GetObjectByKeyAsInt(CacheVariable.CachedEditedSubReport);
                subReportDropDownColumnLogic.Delete(model.Id);
                return PartialView("_SubReportSetupColumnToDropDownGridViewList", subReportDropDownColumnLogic.GetBySubReportId(Id));
            }
            catch (Exception ex)
            {
                _ = ErrorLogRepository.CaptureErrorLog(GetUserIdOrDefault(), this.ScreenName, ex.Message, ex.StackTrace);
                ViewData["GridException"] = ex.Message;
                return PartialView("_SubReportSetupColumnToDropDownGridViewList", new System.Collections.Generic.List<SubReportDropDownColumnDTO>());
            }
        }

        public ActionResult SubReportSetupColumnToDropDownAdd(SubReportDropDownColumnDTO model)
        {
            try {
                int Id = Cache.GetObjectByKeyAsInt(CacheVariable.CachedEditedSubReport);
                // The new drop-down column is tied to the cached sub-report and records the
                // current user's id.
                subReportDropDownColumnLogic.Add(model.Column, model.StoredProcedure, Id, GetUserInfo().Id);
                return PartialView("_SubReportSetupColumnToDropDownGridViewList", subReportDropDownColumnLogic.GetBySubReportId(Id));
            }
            catch (Exception ex)
            {
                _ = ErrorLogRepository.CaptureErrorLog(GetUserIdOrDefault(), this.ScreenName, ex.Message, ex.StackTrace);
                ViewData["GridException"] = ex.Message;
                return PartialView("_SubReportSetupColumnToDropDownGridViewList", new System.Collections.Generic.List<SubReportDropDownColumnDTO>());
            }
        }

        public ActionResult ColumnRenameGridViewList()
        {
            try {
                _ = GetUserInfo();
                int Id = Cache.GetObjectByKeyAsInt(CacheVariable.CachedEditedSubReport);
                return PartialView("_SubReportColumnRenameGridViewList", subReportColumnRenameLogic.GetBySubReportId(Id));
            }
            catch (Exception ex)
            {
                _ = ErrorLogRepository.CaptureErrorLog(GetUserIdOrDefault(), this.ScreenName, ex.Message, ex.StackTrace);
                ViewData["GridException"] = ex.Message;
                return PartialView("_SubReportColumnRenameGridViewList", new System.Collections.Generic.List<SubReportColumnRenameDTO>());
            }
        }

        public ActionResult ColumnRenameAdd(ReportColumnRenameDTO model)
        {
            try
            {
                _ = GetUserInfo();
                int Id = Cache.GetObjectByKeyAsInt(CacheVariable.CachedEditedSubReport);
                // The rename row is stored against the cached sub-report id, with the posted
                // column and the name it is renamed to.
                subReportColumnRenameLogic.Add(Id, model.Column, model.RenamedTo);
                return PartialView("_SubReportColumnRenameGridViewList", subReportColumnRenameLogic.GetBySubReportId(Id));
            }
            catch (Exception ex)
            {
                _ = ErrorLogRepository.CaptureErrorLog(GetUserIdOrDefault(), this.ScreenName, ex.Message, ex.StackTrace);
                ViewData["GridException"] = ex.Message;
                return PartialView("_SubReportColumnRenameGridViewList", new System.Collections.Generic.List<SubReportColumnRenameDTO>());
            }
        }

        public ActionResult ColumnRenameDelete(int Id)
        {
            try
            { 
                // Here Id is the rename row's id. The sub-report id used to reload the grid is
                // read from the cache after the delete.
                subReportColumnRenameLogic.Delete(Id);
                int reportId = Cache.GetObjectByKeyAsInt(CacheVariable.CachedEditedSubReport);
                return PartialView("_SubReportColumnRenameGridViewList", subReportColumnRenameLogic.GetBySubReportId(reportId));
            }
            catch (Exception ex)
            {
                _ = ErrorLogRepository.CaptureErrorLog(GetUserIdOrDefault(), this.ScreenName, ex.Message, ex.StackTrace);
                ViewData["GridException"] = ex.Message;
                return PartialView("_SubReportColumnRenameGridViewList", new System.Collections.Generic.List<SubReportColumnRenameDTO>());
            }
        }
    }
}
