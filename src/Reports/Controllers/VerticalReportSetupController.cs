/*
 * Admin screen for maintaining vertical report definitions and the roles linked to each one. The
 * add, update and delete grid actions apply the change and then re-render the whole list from
 * GetAll, and add and update first pass through ValidateReport. The report whose roles are being
 * edited is chosen by CacheReportEdited, which stores its id in the cache. Every role grid action
 * reads that id back, so CacheReportEdited must run before them. Index calls DoCache on the same
 * key without an id. Each action that fails logs the message with its stack trace and renders an
 * empty grid with the message in GridException.
 */
using BusinessLogic.Logic;
using CommonDLL.DTO;
using CommonDLL.Helper;
using DatabaseDLL.Repository;
using Reports.Controllers.Cache;
using Reports.Helpers;
using System;
using System.Collections.Generic;
using System.Web.Mvc;

namespace Reports.Controllers
{
    [Authorize]
    [AdminOnlyFilter]
    public class VerticalReportSetupController : Base.BaseController.BaseController
    {
        private readonly VerticalReportLogic reportLogic = new VerticalReportLogic();
        private readonly VerticalReportRoleLogic reportRoleLogic = new VerticalReportRoleLogic();
        private readonly StoredProcedureLogic storedProcLogic = new StoredProcedureLogic();
        private readonly string ScreenName = "VerticalReportSetup";

        public VerticalReportSetupController(ICacheProvider cacheProvider) : base(cacheProvider)
        { }

        public VerticalReportSetupController() : base(new CacheProvider())
        { }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        /// <summary>
        /// Checks IsUserAdmin in the action itself as well as through the class filter; a non-admin
        /// gets the ReportError view with a fixed message instead of the screen.
        /// </summary>
        public ActionResult Index()
        {
            UserDTO user = GetUserInfo();

            if(user.IsUserAdmin == false)
            {
                return View("ReportError", new ErrorLogDTO() { Message = "User not allowed to view this screen" });
            }
            else
            {
                // Passes only the edited-report key to DoCache, with no id, before showing the
                // screen.
                DoCache(CommonDLL.Object.CacheVariable.CachedEditedVerticalReport);
                return View();
            }
        }

        public ActionResult VerticalReportTopViewPartial()
        {
            return PartialView("_VerticalReportTopViewPartial");
        }

        public ActionResult VerticalReportGridViewPartial()
        {
            try
            {
                // The returned user is not used; because the call sits inside the try, any
                // exception it throws is logged and shown as a grid error.
                GetUserInfo();
                return PartialView("_VerticalReportGridViewList", reportLogic.GetAll());
            }
            catch (Exception ex)
            {
                ErrorLogRepository.CaptureErrorLog(GetUserIdOrDefault(), ScreenName, ex.Message, ex.StackTrace);
                ViewData["GridException"] = ex.Message;
                return PartialView("_VerticalReportGridViewList", new List<VerticalReportDTO>());
            }
        }

        /// <summary>
        /// Throws on the first broken rule. SQLTimeout must be at least 4, so 3 is rejected and 4
        /// accepted. RowsPerPage must be at least 1. The procedure's text must contain "select" in
        /// any case, since it is lowered first, so "SELECT" passes. Callers turn the exception
        /// message into the grid error text.
        /// </summary>
        private void ValidateReport(VerticalReportDTO report)
        {
            if (report.SQLTimeout <= 3)
            {
                throw new Exception("timeout value cant be less than 4 seconds");
            }

            if (report.RowsPerPage < 1)
            {
                throw new Exception("rows per page can not be less than 1");
            }

            // The check is a plain substring test on the full procedure text, so the word
            // appearing anywhere in that text satisfies it.
            string storedProcedureText = storedProcLogic.GetStoredProcedureText(report.StoredProcedure);

            if (storedProcedureText.ToLower().Contains("select") == false)
            {
                throw new Exception("List stored procedure must contain a 'Select statement'");
            }
        }

        /// <summary>
        /// Fetches the user and validates before writing. IsActive is converted to a plain bool
        /// through BoolHelper, and the editing user's id is passed with the new values.
        /// </summary>
        public ActionResult VerticalReportUpdate(VerticalReportDTO report)
        {
            try
            {
                UserDTO user = GetUserInfo();
                ValidateReport(report);
                reportLogic.Update(report.Id, report.Name, report.StoredProcedure, BoolHelper.GetBoolValueOrDefault(report.IsActive), user.Id, report.RowsPerPage, report.SQLTimeout);
                return PartialView("_VerticalReportGridViewList", reportLogic.GetAll());
            }
            catch (Exception ex)
            {
                ErrorLogRepository.CaptureErrorLog(GetUserIdOrDefault(), ScreenName, ex.Message, ex.StackTrace);
                ViewData["GridException"] = ex.Message;
                return PartialView("_VerticalReportGridViewList", new List<VerticalReportDTO>());
            }
        }

        /// <summary>
        /// Deletes by report id, recording the acting user's id, and does not validate the report
        /// first.
        /// </summary>
        public ActionResult VerticalReportDelete(VerticalReportDTO report)
        {
            try
            {
                UserDTO user = GetUserInfo();
                reportLogic.Delete(report.Id, user.Id);
                return PartialView("_VerticalReportGridViewList", reportLogic.GetAll());
            }
            catch (Exception ex)
            {
                ErrorLogRepository.CaptureErrorLog(GetUserIdOrDefault(), ScreenName, ex.Message, ex.StackTrace);
                ViewData["GridException"] = ex.Message;
                return PartialView("_VerticalReportGridViewList", new List<VerticalReportDTO>());
            }
        }

        /// <summary>
        /// Same flow as the update action but without an id; the new row appears in the refreshed
        /// list from GetAll.
        /// </summary>
        public ActionResult VerticalReportAdd(VerticalReportDTO report)
        {
            try
            {
                UserDTO user = GetUserInfo();
                ValidateReport(report);
                reportLogic.Add(report.Name, report.StoredProcedure, BoolHelper.GetBoolValueOrDefault(report.IsActive), user.Id, report.RowsPerPage, report.SQLTimeout);
                return PartialView("_VerticalReportGridViewList", reportLogic.GetAll());
            }
            catch (Exception ex)
            {
                ErrorLogRepository.CaptureErrorLog(GetUserIdOrDefault(), ScreenName, ex.Message, ex.StackTrace);
                ViewData["GridException"] = ex.Message;
                return PartialView("_VerticalReportGridViewList", new List<VerticalReportDTO>());
            }
        }

        /// <summary>
        /// Stores the posted id under CachedEditedVerticalReport for the role grid actions. Success
        /// returns status as boolean true, while failure returns the string "False" with the
        /// message, so clients see different types for the two outcomes.
        /// </summary>
        [HttpPost]
        public ActionResult CacheReportEdited(string Id)
        {
            try
            {
                DoCache(CommonDLL.Object.CacheVariable.CachedEditedVerticalReport, Id);
                return Json(new { status = true }, JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex)
            {
                ErrorLogRepository.CaptureErrorLog(GetUserIdOrDefault(), ScreenName, ex.Message, ex.StackTrace);
                return Json(new { status = "False", message = ex.Message }, JsonRequestBehavior.AllowGet);
            }
        }

        public ActionResult VerticalReportRoleGridPartial()
        {
            try
            {
                GetUserInfo();
                // Reads the edited report id from the cache as an int, and so depends on an
                // earlier CacheReportEdited call.
                int reportId = Cache.GetObjectByKeyAsInt(CommonDLL.Object.CacheVariable.CachedEditedVerticalReport);
                return PartialView("_VerticalReportRoleGridViewList", reportRoleLogic.GetByReportId(reportId));
            }
            catch (Exception ex)
            {
                ErrorLogRepository.CaptureErrorLog(GetUserIdOrDefault(), ScreenName, ex.Message, ex.StackTrace);
                ViewData["GridException"] = ex.Message;
                return PartialView("_VerticalReportRoleGridViewList", new List<ReportRoleDTO>());
            }
        }

        public ActionResult VerticalReportRoleAdd(int RoleId)
        {
            try
            {
                UserDTO user = GetUserInfo();
                // Links RoleId to the cached report, recording the acting user, then re-renders
                // the role list for that same report.
                int reportId = Cache.GetObjectByKeyAsInt(CommonDLL.Object.CacheVariable.CachedEditedVerticalReport);
                reportRoleLogic.Add(reportId, RoleId, user.Id);
                return PartialView("_VerticalReportRoleGridViewList", reportRoleLogic.GetByReportId(reportId));
            }
            catch (Exception ex)
            {
                ErrorLogRepository.CaptureErrorLog(GetUserIdOrDefault(), ScreenName, ex.Message, ex.StackTrace);
                ViewData["GridException"] = ex.Message;
                return PartialView("_VerticalReportRoleGridViewList", new List<ReportRoleDTO>());
            }
        }

        public ActionResult VerticalReportRoleDelete(int Id)
        {
            try
            {
                // Deletes the role link by its own id first; the cached report id is read
                // afterwards only to refresh the list.
                reportRoleLogic.Delete(Id);
                int reportId = Cache.GetObjectByKeyAsInt(CommonDLL.Object.CacheVariable.CachedEditedVerticalReport);
                return PartialView("_VerticalReportRoleGridViewList", reportRoleLogic.GetByReportId(reportId));
            }
            catch (Exception ex)
            {
                ErrorLogRepository.CaptureErrorLog(GetUserIdOrDefault(), ScreenName, ex.Message, ex.StackTrace);
                ViewData["GridException"] = ex.Message;
                return PartialView("_VerticalReportRoleGridViewList", new List<ReportRoleDTO>());
            }
        }
    }
}
