/*
 * Hosts the Stimulsoft dashboard designer for one stored dashboard. Index checks edit rights and
 * the lock flag before returning the designer view. GetReport and SaveReport read the dashboard Id
 * from the query string: GetReport loads the packed dashboard or a default template, and
 * SaveReport writes the edited dashboard back after repeating the same rights and lock checks.
 * PreviewReport, ViewerEvent and DesignerEvent hand Stimulsoft's own requests to its result
 * helpers, and Designer and Viewer redirect to other controllers.
 */
using BusinessLogic.Logic;
using CommonDLL.DTO;
using DatabaseDLL.Repository;
using Reports.Base.BaseController;
using Reports.Controllers.Cache;
using ReportSettings;
using Stimulsoft.Report;
using Stimulsoft.Report.Mvc;
using System;
using System.IO;
using System.Web.Mvc;

namespace Reports.Controllers
{
    [Authorize]
    public class DashboardDesignController : BaseController
    {
        // Here we store the created dashboards from Stimulsoft.

        private DashboardLogic dashboardLogic = new DashboardLogic();

        public DashboardDesignController(ICacheProvider cacheProvider) : base(cacheProvider)
        {
        }

        public DashboardDesignController() : base(new CacheProvider())
        {
        }

        [AcceptVerbs(HttpVerbs.Get)]
        public ActionResult Index(string Id = "")
        {
            try
            {
                // An empty Id stops here, while a non-numeric Id makes int.Parse throw and ends in
                // the catch below.
                if (string.IsNullOrEmpty(Id))
                {
                    return View("Error", new ErrorLogDTO() { Message = "Report id can not be emptyy" });
                }

                // Non-admins must pass CanUserEdit and then find the dashboard unlocked. Admins
                // skip CanUserEdit, but the lock still blocks them, so a locked dashboard cannot
                // be opened for editing by anyone.
                if (GetUserInfo().IsUserAdmin == false)
                {
                    if (dashboardLogic.CanUserEdit(int.Parse(Id), GetUserInfo().Id) == false)
                    {
                        return View("Error", new ErrorLogDTO { Message = "User not allowed to view this screen" });
                    }
                    else
                    {
                        var dashboard = dashboardLogic.GetById(int.Parse(Id), GetUserInfo().Id);
                        if (dashboard.IsLocked == true) //A normal reporting user can view and execute a report, but is not allowed to edit it.
                        {
                            return View("Error", new ErrorLogDTO { Message = "Dashboard is locked for editing" });
                        }
                    }
                }
                else
                {
                    var report = dashboardLogic.GetById(int.Parse(Id), GetUserInfo().Id);
                    if (report.IsLocked == true)
                    {
                        // An admin user is allowed to see locked reports, but is only allowed to view the report and not edit it.
                        return View("Error", new ErrorLogDTO { Message = "Dashboard is locked for editing" });
                    }
                }

                return View();
            }
            catch (Exception x)
            {
                // Any failure, such as a non-numeric Id, is logged under "Dashboard design", and
                // the Error view is shown with no model.
                ErrorLogRepository.CaptureErrorLog(GetUserIdOrDefault(), "Dashboard design", x.Message, x.StackTrace);
                return View("Error");
            }
        }
        /// <summary>
        /// Starts from a new empty dashboard and fills it from the stored packed string, or from
        /// DefaultReport.mrt when nothing is stored. DashboardSettings.Settings then applies the
        /// current user's settings in both cases.
        /// </summary>
        private StiReport GetDashboard(int id)
        {
            var report = StiReport.CreateNewDashboard();
            var dashboard = dashboardLogic.GetById(id, GetUserInfo().Id);

            // A record with Id 0 or with empty Dashboard text counts as not yet designed and gets
            // the default template.
            if (dashboard.Id != 0 && !string.IsNullOrEmpty(dashboard.Dashboard))
            {
                report.LoadPackedReportFromString(dashboard.Dashboard);
            }
            else
            {
                var fileBytes = System.IO.File.ReadAllBytes(Server.MapPath("~/Content/Dashboards/DefaultReport.mrt"));
                report.ReportName = "MyReportName"; // Dashboards MUST have a name if other settings than default is used
                report.Load(fileBytes);
            }

            DashboardSettings.Settings(report, GetUserIdOrDefault());
            return report;
        }

        public ActionResult GetReport()
        {
            try
            {
                var idString = Request.QueryString["Id"].ToString();
                // If the query string has no Id, the indexer returns null and ToString throws. The
                // catch then logs it and returns null as the action result.
                return StiMvcDesigner.GetReportResult(this.GetDashboard(int.Parse(idString)));
            }
            catch (Exception x)
            {
                ErrorLogRepository.CaptureErrorLog(GetUserIdOrDefault(), "Dashboard design", x.Message, x.StackTrace);
                return null;
            }
        }

        public ActionResult PreviewReport()
        {
            try
            {
                // Previews the report object sent with this designer request, not the copy stored
                // in the database.
                return StiMvcDesigner.PreviewReportResult(StiMvcDesigner.GetActionReportObject());
            }
            catch (Exception x)
            {
                ErrorLogRepository.CaptureErrorLog(GetUserIdOrDefault(), "Dashboard design", x.Message, x.StackTrace);
                return null;
            }
        }

        public ActionResult ViewerEvent()
        {
            return StiMvcViewer.ViewerEventResult();
        }

        public ActionResult Designer()
        {
            return RedirectToAction("Index", "Designer");
        }

        public ActionResult Viewer()
        {
            return RedirectToAction("Index", "Viewer");
        }

        public ActionResult DesignerEvent()
        {

            return StiMvcDesigner.DesignerEventResult();
        }

        /// <summary>
        /// The report is packed before the checks run, but nothing is stored until both the rights
        /// check and the lock check pass. Each failure is thrown, so the catch sends its message
        /// back through SaveReportResult.
        /// </summary>
        public ActionResult SaveReport()
        {
            try
            {
                var report = StiMvcDesigner.GetReportObject();
                var idString = Request.QueryString["Id"].ToString();
                var packedString = report.SavePackedReportToString();
                var user = GetUserInfo();
                var id = int.Parse(idString);
                if (user.IsUserAdmin == false && dashboardLogic.CanUserEdit(id, user.Id) == false)
                    throw new Exception("User not allowed to view this screen");
                if (dashboardLogic.GetById(id, user.Id).IsLocked == true)
                    throw new Exception("Dashboard is locked for editing");
                dashboardLogic.SaveReportAsByte(id, packedString);
                return StiMvcDesigner.SaveReportResult("Report saved");
            }
            catch (Exception x)
            {
                ErrorLogRepository.CaptureErrorLog(GetUserIdOrDefault(), "Dashboard design", x.Message, x.StackTrace);
                // The designer receives the exception text, for example "Dashboard is locked for
                // editing", as the save result.
                return StiMvcDesigner.SaveReportResult(x.Message);
            }
        }
    }
}
