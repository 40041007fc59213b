/*
 * Serves the signed-in user's list of reports. Index returns the page shell, ReportTopViewPartial
 * returns the header partial, and ReportGridViewPartial fills the grid with the reports returned
 * for the current user's id. If the grid fails, the error is logged and the grid still renders,
 * with an empty list and the message in ViewData["GridException"].
 */
using BusinessLogic.Logic;
using CommonDLL.DTO;
using DatabaseDLL.Repository;
using Reports.Controllers.Cache;
using Reports.Helpers;
using System;
using System.Collections.Generic;
using System.Web.Mvc;
using Reports.Base.BaseController;

namespace Reports.Controllers
{
    [Authorize]
    [DebuggingFilter]
    public class ReportController : BaseController
    {
        #region Declarations
        private readonly ReportLogic reportLogic = new ReportLogic();
        private readonly string ScreenName = "Report";
        #endregion

        #region Constructor

        /// <summary>
        /// Takes the cache provider as an argument so a different provider can be passed in.
        /// </summary>
        public ReportController(ICacheProvider cacheProvider) : base (cacheProvider) { }

        /// <summary>
        /// The parameterless constructor falls back to a new CacheProvider.
        /// </summary>
        public ReportController() : base (new CacheProvider()) { }

        #endregion

        #region Disposable 

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        #endregion

        #region Index

        public ActionResult Index()
        {
            return View();
        }
        #endregion

        #region ReportTopViewPartial

        public ActionResult ReportTopViewPartial()
        {
            return PartialView("_ReportTopViewPartial");
        }

        #endregion

        #region ReportGridViewPartial

        public ActionResult ReportGridViewPartial()
        {
            try
            {
                var user = GetUserInfo();

                var result = reportLogic.GetReportByUserId(user.Id);

                return PartialView("_ReportGridViewList", result);
            }
            catch (Exception e)
            {
                // Logs under the "Report" screen name and includes the stack trace.
                ErrorLogRepository.CaptureErrorLog(GetUserIdOrDefault(), ScreenName, e.Message, e.StackTrace);
                ViewData["GridException"] = e.Message;
                var result = new List<ReportDTO>();
                return PartialView("_ReportGridViewList", result);
            }

        }
        #endregion
    }
}
