/*
 * Admin screen that lists logged errors and allows deleting one entry or all of them. Each grid
 * action first calls GetUserInfo and discards the result. It then returns the full list from
 * GetAll, reloaded after any change. On an exception it logs under ErrorLog, puts the message in
 * ViewData["GridException"] and returns an empty grid.
 */
namespace Reports.Controllers
{
    using System;
    using System.Collections.Generic;
    using System.Web.Mvc;
    using BusinessLogic.Logic;
    using CommonDLL.DTO;
    using DatabaseDLL.Repository;
    using Reports.Base.BaseController;
    using Reports.Controllers.Cache;
    using Reports.Helpers;

    [Authorize]
    [AdminOnlyFilter]
    public class ErrorLogController : BaseController
    {
        private readonly ErrorLogLogic errorLogLogic = new ErrorLogLogic();

        private readonly string ScreenName = "ErrorLog";

        public ErrorLogController(ICacheProvider cacheProvider) : base(cacheProvider)
        {
        }

        public ErrorLogController() : base(new CacheProvider())
        {
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        /// <summary>
        /// Index page with all the error logs
        /// </summary>
        /// <returns></returns>
        public ActionResult Index()
        {
            // A non-admin gets the ReportError view with a message instead of the page.
            if (!GetUserInfo().IsUserAdmin)
            {
                return View("ReportError", new ErrorLogDTO { Message = "User not allowed to view this screen" });
            }

            return View();
        }

        public ActionResult ErrorLogGridPartialView()
        {
            try
            {
                // The result is unused; if the call throws, the catch below turns it into an empty
                // grid.
                _ = GetUserInfo();

                return PartialView("_ErrorLogGridPartialView", errorLogLogic.GetAll());
            }
            catch (Exception ex)
            {
                ViewData["GridException"] = ex.Message;
                ErrorLogRepository.CaptureErrorLog(GetUserIdOrDefault(), ScreenName, ex.Message, ex.StackTrace);
                return PartialView("_ErrorLogGridPartialView", new List<ErrorLogDTO>());
            }
        }

        [HttpPost]
        public ActionResult DeleteAll()
        {
            try
            {
                _ = GetUserInfo();
                // Rows are removed before GetAll runs, so the returned grid holds only entries
                // written after the delete.
                errorLogLogic.DeleteAll();

                return PartialView("_ErrorLogGridPartialView", errorLogLogic.GetAll());
            }
            catch (Exception ex)
            {
                ViewData["GridException"] = ex.Message;
                // A failure here is itself written to the same error log this screen displays.
                ErrorLogRepository.CaptureErrorLog(GetUserIdOrDefault(), ScreenName, ex.Message, ex.StackTrace);
                return PartialView("_ErrorLogGridPartialView", new List<ErrorLogDTO>());
            }
        }

        [HttpPost]
        public ActionResult Delete(int Id)
        {
            try
            {
                _ = GetUserInfo();
                // The id comes from the posted form; the grid is reloaded afterwards so the
                // deleted row is gone from the response.
                errorLogLogic.Delete(Id);

                return PartialView("_ErrorLogGridPartialView", errorLogLogic.GetAll());
            }
            catch (Exception ex)
            {
                ViewData["GridException"] = ex.Message;
                ErrorLogRepository.CaptureErrorLog(GetUserIdOrDefault(), ScreenName, ex.Message, ex.StackTrace);
                return PartialView("_ErrorLogGridPartialView", new List<ErrorLogDTO>());
            }
        }
    }
}
