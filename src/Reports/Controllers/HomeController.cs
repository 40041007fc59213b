/*
 * Serves the signed-in user's home page. It picks one dashboard and hands it to the Stimulsoft MVC
 * viewer, and it also renders the user's dashboard list and an info panel for the chosen
 * dashboard. The choice is kept in the cache: CacheHomeDashboardId writes an id there, and
 * GetReport and DashboardInfoPartialView both read it back through GetSessionDashboard. When no
 * positive id is cached, they fall back to the user's default dashboard. Failures are written to
 * the error log and become an error or empty partial view instead of being thrown on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using BusinessLogic.Logic;
using CommonDLL.DTO;
using CommonDLL.Object;
using DatabaseDLL.Repository;
using Reports.Base.BaseController;
using Reports.Controllers.Cache;
using ReportSettings;
using Stimulsoft.Report.Mvc;

namespace Reports.Controllers
{
    [Authorize]
    public class HomeController : BaseController
    {
        private readonly DashboardLogic dashboardLogic = new DashboardLogic();
        private readonly string ScreenName = "Home";

        public HomeController(ICacheProvider cacheProvider) : base(cacheProvider)
        {
        }

        /// <summary>
        /// Builds its own CacheProvider so the controller can be created without an injected cache.
        /// </summary>
        public HomeController() : base(new CacheProvider())
        {
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        public ActionResult Index()
        {
            return View();
        }

        #region Set Report
        private DashboardDTO GetSessionDashboard()
        {
            // A cached id of 1 or more wins. Zero or a negative value falls through to the user's
            // default dashboard.
            var homeDashboardId = Cache.GetObjectByKeyAsInt(CacheVariable.HomeDashboardId);

            if (homeDashboardId > 0)
                return dashboardLogic.GetById(homeDashboardId, GetUserIdOrDefault());

            return dashboardLogic.GetDefaultByUserId(GetUserIdOrDefault());
        }

        public ActionResult GetReport()
        {
            try
            {
                var dashboard = GetSessionDashboard();

                // With no dashboard, or one whose Id is 0, the viewer still gets a result, but
                // with a null report.
                if (dashboard == null || dashboard.Id == 0)
                    return StiMvcViewer.GetReportResult(null);

                return StiMvcViewer.GetReportResult(DashboardSettings.GetDashboard(dashboard.Id, GetUserIdOrDefault()));
            }
            catch (Exception ex)
            {
                ErrorLogRepository.CaptureErrorLog(GetUserIdOrDefault(), "Home", ex.Message, ex.StackTrace);
                ViewBag.Error = ex.Message;
                return PartialView("_Error");
            }
        }

        public ActionResult ViewerEvent() => StiMvcViewer.ViewerEventResult();

        [HttpPost]
        public ActionResult CacheHomeDashboardId(string Id)
        {
            // The stored id is what the next GetReport and DashboardInfoPartialView calls load.
            DoCache(CacheVariable.HomeDashboardId, Id);

            return Json(new { success = true }, JsonRequestBehavior.AllowGet);
        }

        #endregion Set Report

        public ActionResult DashboardGridPartialView()
        {
            try
            {
                return PartialView("_DashboardGridPartialView", dashboardLogic.GetByUserId(GetUserIdOrDefault()).ToList());
            }
            catch (Exception ex)
            {
                ViewData["GridException"] = ex.Message;
                ErrorLogRepository.CaptureErrorLog(GetUserIdOrDefault(), ScreenName, ex.Message, ex.StackTrace);
                // An empty list keeps the grid rendering, and the error text travels in
                // ViewData["GridException"].
                return PartialView("_DashboardGridPartialView", new List<DashboardDTO>());
            }
        }

        public ActionResult DashboardInfoPartialView()
        {
            return PartialView("_DashboardInfoPartialView", GetSessionDashboard());
        }
    }
}
