/*
 * Admin screen for managing dashboards and the roles allowed to use them. The dashboard grid
 * actions add, update or delete a row and then reload the whole list with GetAll, so every grid
 * callback returns fresh data. On any exception they log under DashboardSetup, put the message in
 * ViewData["GridException"] and return an empty grid. The role grid works on one dashboard at a
 * time. CacheDashboardEdited stores the selected dashboard id in the cache, and the role list, add
 * and delete actions read it back, so that post must come before them. New dashboards always start
 * from a packed copy of a template report file.
 */
namespace Reports.Controllers
{
    using System;
    using System.Collections.Generic;
    using System.Web;
    using System.Web.Mvc;
    using BusinessLogic.Logic;
    using CommonDLL.DTO;
    using CommonDLL.Model;
    using CommonDLL.Object;
    using DatabaseDLL.Repository;
    using Reports.Base.BaseController;
    using Reports.Controllers.Cache;
    using Reports.Helpers;

    [Authorize]
    [AdminOnlyFilter]
    public class DashboardSetupController : BaseController
    {
        private readonly DashboardLogic dashboardLogic = new DashboardLogic();

        private readonly DashboardRoleLogic dashboardRoleLogic = new DashboardRoleLogic();

        private readonly string ScreenName = "DashboardSetup";

        public DashboardSetupController(ICacheProvider cacheProvider) : base(cacheProvider)
        {
        }

        public DashboardSetupController() : base(new CacheProvider())
        {
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        [AcceptVerbs(HttpVerbs.Get)]
        public ActionResult Index()
        {
            // Besides the class attributes, Index itself refuses a non-admin with the ReportError
            // view and a message.
            if (!GetUserInfo().IsUserAdmin)
            {
                return View("ReportError", new ErrorLogDTO { Message = "User not allowed to view this screen" });
            }

            return View();
        }

        public ActionResult DashboardSetupPartial()
        {
            return PartialView("_DashboardSetupTabPartialView");
        }

        public ActionResult DashboardGridPartialView()
        {
            try
            {
                var result = dashboardLogic.GetAll();

                return PartialView("_DashboardGridPartialView", result);
            }
            catch (Exception ex)
            {
                ViewData["GridException"] = ex.Message;
                ErrorLogRepository.CaptureErrorLog(GetUserIdOrDefault(), ScreenName, ex.Message, ex.StackTrace);
                // An empty list keeps the grid renderable while the error text travels in
                // ViewData.
                return PartialView("_DashboardGridPartialView", new List<DashboardDTO>());
            }
        }

        public ActionResult DashboardGridPartialViewDelete(DashboardDTO model)
        {
            try
            {
                // Only the Id of the posted row is used here, together with the acting user's id.
                dashboardLogic.Delete(model.Id, GetUserIdOrDefault());
                var result = dashboardLogic.GetAll();

                return PartialView("_DashboardGridPartialView", result);
            }
            catch (Exception ex)
            {
                ViewData["GridException"] = ex.Message;
                ErrorLogRepository.CaptureErrorLog(GetUserIdOrDefault(), ScreenName, ex.Message, ex.StackTrace);
                return PartialView("_DashboardGridPartialView", new List<DashboardDTO>());
            }
        }

        public ActionResult DashboardGridPartialViewAdd(DashboardDTO model)
        {
            try
            {
                // load report
                var report = new Stimulsoft.Report.StiReport();
                // Every new dashboard starts from the DefaultReport.mrt template in the site's
                // Content folder; if the file is missing, the load throws and the action ends in
                // the empty-grid path.
                var path = Server.MapPath("~/Content/Dashboards/DefaultReport.mrt");
                report.Load(path);
                // The packed template overwrites any Dashboard value posted with the row, and this
                // string is what Add stores.
                model.Dashboard = report.SavePackedReportToString();

                // add report to db
                dashboardLogic.Add(model.Name, model.Dashboard, model.IsActive, GetUserInfo().Id);

                // get report
                var result = dashboardLogic.GetAll();

                return PartialView("_DashboardGridPartialView", result);
            }
            catch (Exception ex)
            {
                ViewData["GridException"] = ex.Message;
                ErrorLogRepository.CaptureErrorLog(GetUserIdOrDefault(), ScreenName, ex.Message, ex.StackTrace);
                return PartialView("_DashboardGridPartialView", new List<DashboardDTO>());
            }
        }

        public ActionResult DashboardGridPartialViewUpdate(DashboardDTO model)
        {
            try
            {
                // Update receives only the name and active flag, so the stored dashboard layout
                // stays as it is.
                dashboardLogic.Update(model.Id, model.Name, model.IsActive, GetUserIdOrDefault());
                var result = dashboardLogic.GetAll();

                return PartialView("_DashboardGridPartialView", result);
            }
            catch (Exception ex)
            {
                ViewData["GridException"] = ex.Message;
                ErrorLogRepository.CaptureErrorLog(GetUserIdOrDefault(), ScreenName, ex.Message, ex.StackTrace);
                return PartialView("_DashboardGridPartialView", new List<DashboardDTO>());
            }
        }

        [HttpPost]
        public ActionResult CacheDashboardEdited(string Id)
        {
            try
            {
                // Remembers whose roles are being edited; the role grid actions below read this
                // key instead of taking a dashboard id.
                Cache.CacheObject(new CacheObject { Key = CacheVariable.CachDashboardEditedId, Value = Id });
                return Json(new { success = true }, JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex)
            {
                ErrorLogRepository.CaptureErrorLog(GetUserIdOrDefault(), ScreenName, ex.Message, ex.StackTrace);
                // On failure the exception text is returned to the client in the JSON body.
                return Json(new { success = "False", message = ex.Message }, JsonRequestBehavior.AllowGet);
            }
        }

        public ActionResult DashboardRoleGridPartialView()
        {
            try
            {
                // The dashboard is the one last posted to CacheDashboardEdited, not a value from
                // this request.
                var dashboardId = Cache.GetObjectByKeyAsInt(CacheVariable.CachDashboardEditedId);
                var result = dashboardRoleLogic.GetByDashboardId(dashboardId);

                return PartialView("_DashboardRoleGridPartialView", result);
            }
            catch (Exception ex)
            {
                ViewData["GridException"] = ex.Message;
                ErrorLogRepository.CaptureErrorLog(GetUserIdOrDefault(), ScreenName, ex.Message, ex.StackTrace);
                return PartialView("_DashboardRoleGridPartialView", new List<DashboardRoleDTO>());
            }
        }

        public ActionResult DashboardRoleGridPartialViewDelete(DashboardRole model)
        {
            try
            {
                // The role row is removed by its own Id first, then the list is reloaded for the
                // cached dashboard, so the grid shows that dashboard's remaining roles.
                dashboardRoleLogic.Delete(model.Id);
                var dashboardId = Cache.GetObjectByKeyAsInt(CacheVariable.CachDashboardEditedId);
                var result = dashboardRoleLogic.GetByDashboardId(dashboardId);

                return PartialView("_DashboardRoleGridPartialView", result);
            }
            catch (Exception ex)
            {
                ViewData["GridException"] = ex.Message;
                ErrorLogRepository.CaptureErrorLog(GetUserIdOrDefault(), ScreenName, ex.Message, ex.StackTrace);
                return PartialView("_DashboardRoleGridPartialView", new List<DashboardRoleDTO>());
            }
        }

        public ActionResult DashboardRoleGridPartialViewAdd(DashboardRoleDTO model)
        {
            try
            {
                // A null CanEdit counts as false, so a missing or unticked value adds the role
                // without edit rights.
                var isEdit = model.CanEdit.HasValue && model.CanEdit.Value;
                var dashboardEditedId = Cache.GetObjectByKeyAsInt(CacheVariable.CachDashboardEditedId);
                // The role is attached to the cached dashboard rather than to any id in the posted
                // model, and the signed-in user's Id is recorded as the creator.
                dashboardRoleLogic.Add(dashboardEditedId, model.RoleId, isEdit, GetUserInfo().Id);

                var result = dashboardRoleLogic.GetByDashboardId(dashboardEditedId);

                return PartialView("_DashboardRoleGridPartialView", result);
            }
            catch (Exception ex)
            {
                ViewData["GridException"] = ex.Message;
                ErrorLogRepository.CaptureErrorLog(GetUserIdOrDefault(), ScreenName, ex.Message, ex.StackTrace);
                return PartialView("_DashboardRoleGridPartialView", new List<DashboardRoleDTO>());
            }
        }
    }
}
