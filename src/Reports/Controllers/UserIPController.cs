/*
 * Admin screen for the IP entries of all users at once: one grid of every entry, with add and
 * delete. The IP grid in UserController is scoped to a cached edited user, but here the target
 * user comes straight from the request in UserIPAdd. Each action re-renders the full list from
 * GetAll. Failures are logged under "UserIP" and shown through ViewData["GridException"] over an
 * empty list.
 */
using BusinessLogic.Logic;
using CommonDLL.DTO;
using DatabaseDLL.Repository;
using Reports.Base.BaseController;
using Reports.Controllers.Cache;
using Reports.Helpers;
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Mvc;

namespace Reports.Controllers
{
    /// <summary>
    /// The class-level filters cover every action, including Index, which still makes its own
    /// IsUserAdmin check.
    /// </summary>
    [Authorize]
    [AdminOnlyFilter]
    public class UserIPController : BaseController
    {
        private readonly UserIPLogic userIPLogic = new UserIPLogic();
        private readonly string ScreenName = "UserIP";

        public UserIPController(ICacheProvider cacheProvider) : base(cacheProvider)
        {
        }

        public UserIPController() : base(new CacheProvider())
        {
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        // GET: UserIP
        public ActionResult Index()
        {
            var userInfo = GetUserInfo();
            if (!userInfo.IsUserAdmin)
                return View("ReportError", new ErrorLogDTO { Message = "User not allowed to view this screen" });

            return View();
        }

        public ActionResult UserTopViewPartial() => PartialView("_UserTopViewPartial");

        public ActionResult UserIPGridPartial()
        {
            try
            {
                var userInfo = GetUserInfo();

                // The caller is resolved, but the list is not filtered by it: every user's entries
                // are shown.
                return PartialView("_UserIPGridViewList", userIPLogic.GetAll());
            }
            catch (Exception ex)
            {
                ErrorLogRepository.CaptureErrorLog(GetUserIdOrDefault(), ScreenName, ex.Message, ex.StackTrace);
                ViewData["GridException"] = ex.Message;
                return PartialView("_UserIPGridViewList", new List<UserIPDTO>());
            }
        }

        public ActionResult UserIPAdd(int UserId, string IP)
        {
            try
            {
                var userInfo = GetUserInfo();

                // UserId from the request decides whose entry is created, and the caller is
                // recorded as the acting user.
                userIPLogic.Add(UserId, IP, userInfo.Id);

                return PartialView("_UserIPGridViewList", userIPLogic.GetAll());
            }
            catch (Exception ex)
            {
                ErrorLogRepository.CaptureErrorLog(GetUserIdOrDefault(), ScreenName, ex.Message, ex.StackTrace);
                ViewData["GridException"] = ex.Message;
                return PartialView("_UserIPGridViewList", new List<UserIPDTO>());
            }
        }

        public ActionResult UserIPDelete(int Id)
        {
            try
            {
                // Only the entry's row Id is needed to delete it. The refreshed full list follows.
                userIPLogic.Delete(Id);

                return PartialView("_UserIPGridViewList", userIPLogic.GetAll());
            }
            catch (Exception ex)
            {
                ErrorLogRepository.CaptureErrorLog(GetUserIdOrDefault(), ScreenName, ex.Message, ex.StackTrace);
                ViewData["GridException"] = ex.Message;
                return PartialView("_UserIPGridViewList", new List<UserIPDTO>());
            }
        }
    }
}
