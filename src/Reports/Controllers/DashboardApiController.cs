/*
 * Lets a caller open a dashboard by id and token without signing in. Index runs the token record
 * through a chain of checks and stops at the first one that fails. Each failure is logged under
 * the DashboardApi screen name and shows the same ErrorAPI message. On success, Index caches the
 * dashboard id. GetReport, which takes no parameters, reads that cached id back, updates the view
 * count when a limit is set, and returns the built dashboard to the Stimulsoft viewer. ViewerEvent
 * answers the viewer's own follow-up requests. GetReport therefore depends on a passing Index
 * visit having stored the id first.
 */
namespace Reports.Controllers
{
    using System;
    using System.Web;
    using System.Web.Mvc;
    using BusinessLogic.Logic;
    using CommonDLL.DTO;
    using CommonDLL.Helper;
    using CommonDLL.Object;
    using DatabaseDLL.Repository;
    using Reports.Base.BaseController;
    using Reports.Controllers.Cache;
    using Stimulsoft.Report.Mvc;

    [Authorize]
    public class DashboardApiController : BaseController
    {
        private readonly DashboardApiTokenLogic dashboardApiTokenLogic = new DashboardApiTokenLogic();

        /// <summary>
        /// Screen name recorded with every error log entry written by this controller.
        /// </summary>
        private readonly string ScreenName = "DashboardApi";
        /// <summary>
        /// One shared text for all failures, so the response never reveals which check rejected the
        /// request; only the logged text carries the detail.
        /// </summary>
        private readonly string ErrorMessage = "Error processing the request";

        public DashboardApiController(ICacheProvider cacheProvider) : base(cacheProvider)
        {
        }

        public DashboardApiController() : base(new CacheProvider())
        {
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        private string GetIP()
        {
            // Returns the client address as the request reports it; Index compares it with the IP
            // stored on the token record.
            return ControllerContext.HttpContext.Request.UserHostAddress;
        }

        [AllowAnonymous]
        public ActionResult Index(int? Id, string token)
        {
            // Every check below logs with user id 0 and returns at once, so each later check can
            // assume the earlier ones passed.
            if (Id == null)
            {
                ErrorLogRepository.CaptureErrorLog(0, ScreenName, "Id is null", null);
                return View("ErrorAPI", new ErrorLogDTO
                {
                    Message = ErrorMessage
                });
            }

            if (string.IsNullOrWhiteSpace(token))
            {
                ErrorLogRepository.CaptureErrorLog(0, ScreenName, "token is null", null);
                return View("ErrorAPI", new ErrorLogDTO
                {
                    Message = ErrorMessage
                });
            }

            var dashboard = dashboardApiTokenLogic.GetById(Id.Value);

            if (dashboard == null)
            {
                ErrorLogRepository.CaptureErrorLog(0, ScreenName, "cant find dashboard", null);
                return View("ErrorAPI", new ErrorLogDTO
                {
                    Message = ErrorMessage
                });
            }

            // Plain ordinal string comparison, so a token that differs only in letter case is
            // rejected.
            if (dashboard.Token != token)
            {
                ErrorLogRepository.CaptureErrorLog(0, ScreenName, "token is not matching", null);
                return View("ErrorAPI", new ErrorLogDTO
                {
                    Message = ErrorMessage
                });
            }

            // DateTime.Today is midnight, so an expiry stored as a bare date is refused from that
            // day on, while an expiry later today still passes.
            if (dashboard.ExpireDateTime <= DateTime.Today)
            {
                ErrorLogRepository.CaptureErrorLog(0, ScreenName, "Dashboard api expired", null);
                return View("ErrorAPI", new ErrorLogDTO
                {
                    Message = ErrorMessage
                });
            }

            // An empty or null IP on the record means no address restriction; otherwise the
            // caller's address must match it exactly.
            if (!string.IsNullOrEmpty(dashboard.IP) && dashboard.IP != GetIP())
            {
                ErrorLogRepository.CaptureErrorLog(0, ScreenName, "IP not matching", null);
                return View("ErrorAPI", new ErrorLogDTO
                {
                    Message = ErrorMessage
                });
            }

            // Limits apply only when MaximumViewTimes is set. For example, with a maximum of 5 and
            // 5 views counted, 5 <= 5 refuses the request; with 4 views counted it passes, and
            // GetReport then raises the count.
            if (dashboard.MaximumViewTimes.HasValue && IntHelper.GetDefaultInt(dashboard.MaximumViewTimes) <= IntHelper.GetDefaultInt(dashboard.CurrentViewTimes))
            {
                ErrorLogRepository.CaptureErrorLog(0, ScreenName, "Exceded maxium view times", null);
                return View("ErrorAPI", new ErrorLogDTO
                {
                    Message = ErrorMessage
                });
            }

            // Stores the validated id under a fixed cache key, which is the only way GetReport
            // learns which dashboard to build.
            DoCache(CacheVariable.CacheDashboardApiId, Id.Value.ToString());

            return View();
        }

        [AllowAnonymous]
        public ActionResult GetReport()
        {
            try
            {
                // The id comes only from the cache entry Index sets; this action takes no id from
                // the request.
                var dashboardIdValue = Cache.GetObjectByKeyAsInt(CacheVariable.CacheDashboardApiId);
                DoCache(CacheVariable.CacheDashboardApiId); // one report for each Index visit that passed the token checks
                var dashboardTokenSettings = dashboardApiTokenLogic.GetById(dashboardIdValue);

                // The record's ImpersonateUserId is the user the dashboard is built for.
                var userId = IntHelper.GetDefaultInt(dashboardTokenSettings.ImpersonateUserId);

                // increase view count
                if (dashboardTokenSettings.MaximumViewTimes.HasValue)
                {
                    // Counts the view only under the same condition Index uses before comparing
                    // counts, so unlimited tokens never change their count here.
                    dashboardApiTokenLogic.UpdateViewCount(dashboardIdValue);
                }

                return StiMvcViewer.GetReportResult(ReportSettings.DashboardSettings.GetDashboard(dashboardTokenSettings.DashboardId, userId));
            }
            catch (Exception ex)
            {
                // Any failure, including a missing token record that makes the property reads
                // above throw, is logged and shown with the same generic message.
                ErrorLogRepository.CaptureErrorLog(GetUserIdOrDefault(), ScreenName, ex.Message, ex.StackTrace);
                return View("ErrorAPI", new ErrorLogDTO { Message = ErrorMessage });
            }
        }

        [AllowAnonymous]
        public ActionResult ViewerEvent()
        {
            // Anonymous like GetReport, so the viewer's requests from the token page do not need a
            // signed-in user.
            return StiMvcViewer.ViewerEventResult();
        }
    }
}
