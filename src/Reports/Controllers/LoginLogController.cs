/*
 * Admin screen for the login attempt log, read and deleted through the same UserLoginLogLogic
 * class that LoginController writes with. Index refuses non-admins. The grid, single delete and
 * delete-all actions each call GetUserInfo first and then return the full list from GetAll. On an
 * exception they log under UserLoginLog and return an empty grid, with the message in
 * ViewData["GridException"].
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

    [AdminOnlyFilter]
    public class LoginLogController : BaseController
    {
        private readonly UserLoginLogLogic userLoginLogLogic = new UserLoginLogLogic();

        private readonly string ScreenName = "UserLoginLog";

        public LoginLogController(ICacheProvider cacheProvider) : base(cacheProvider)
        {
        }

        public LoginLogController() : base(new CacheProvider())
        {
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        public ActionResult Index()
        {
            // A non-admin gets the ReportError view with a message instead of the page.
            if (!GetUserInfo().IsUserAdmin)
            {
                return View("ReportError", new ErrorLogDTO { Message = "User not allowed to view this screen" });
            }

            return View();
        }

        public ActionResult LoginLogGridPartialView()
        {
            try
            {
                // The result is unused; a throw here is handled by the catch in the same way as a
                // load failure.
                _ = GetUserInfo();

                return PartialView("_UserLoginLogGridPartialView", userLoginLogLogic.GetAll());
            }
            catch (Exception ex)
            {
                ViewData["GridException"] = ex.Message;
                ErrorLogRepository.CaptureErrorLog(GetUserIdOrDefault(), ScreenName, ex.Message, ex.StackTrace);
                return PartialView("_UserLoginLogGridPartialView", new List<UserLoginDTO>());
            }
        }

        [HttpPost]
        public ActionResult Delete(int Id)
        {
            try
            {
                _ = GetUserInfo();
                // Removes one entry by Id before the grid reloads.
                userLoginLogLogic.Delete(Id);

                return PartialView("_UserLoginLogGridPartialView", userLoginLogLogic.GetAll());
            }
            catch (Exception ex)
            {
                ViewData["GridException"] = ex.Message;
                ErrorLogRepository.CaptureErrorLog(GetUserIdOrDefault(), ScreenName, ex.Message, ex.StackTrace);
                return PartialView("_UserLoginLogGridPartialView", new List<UserLoginDTO>());
            }
        }

        [HttpPost]
        public ActionResult DeleteAll()
        {
            try
            {
                _ = GetUserInfo();
                // The parameterless Delete overload is what clears the log, while Delete(Id) above
                // removes a single entry.
                userLoginLogLogic.Delete();

                return PartialView("_UserLoginLogGridPartialView", userLoginLogLogic.GetAll());
            }
            catch (Exception ex)
            {
                ViewData["GridException"] = ex.Message;
                ErrorLogRepository.CaptureErrorLog(GetUserIdOrDefault(), ScreenName, ex.Message, ex.StackTrace);
                return PartialView("_UserLoginLogGridPartialView", new List<UserLoginDTO>());
            }
        }
    }
}
