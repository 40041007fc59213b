/*
 * Backs the signed-in user's own profile screen. It renders partial views for profile info, the
 * role and login-history grids and the password form, and it has JSON actions for changing the
 * password and the theme cookies. Each data action resolves the current user through GetUserInfo
 * and queries by that user's id, so no request value chooses whose rows are shown. Grid actions
 * share one failure path: log the exception under the "MyProfile" screen name, put the message in
 * ViewData["GridException"], and render the same partial with an empty model so the page still
 * loads. The JSON actions report failure in the payload, not as an HTTP error.
 */
using BusinessLogic.Logic;
using CommonDLL.Helper;
using CommonDLL.DTO;
using DatabaseDLL.Repository;
using Reports.Base.BaseController;
using Reports.Controllers.Cache;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace Reports.Controllers
{
    [Authorize]
    public class MyProfileController : BaseController
    {
        private readonly UserLogic userLogic = new UserLogic();
        private readonly UserLoginLogLogic userLoginLogLogic = new UserLoginLogLogic();
        private readonly UserLoginLogic userLoginLogic = new UserLoginLogic();
        private readonly UserRoleLogic userRoleLogic = new UserRoleLogic();
        /// <summary>
        /// Screen name recorded with every error log entry from this controller.
        /// </summary>
        private readonly string ScreenName = "MyProfile";

        public MyProfileController(ICacheProvider cacheProvider) : base(cacheProvider)
        {
        }

        /// <summary>
        /// Used when the controller is created without an injected cache.
        /// </summary>
        public MyProfileController() : base(new CacheProvider())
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

        public ActionResult MyProfileTopViewPartial() => PartialView("_MyProfileTopViewPartial");

        public ActionResult MyProfileInfoViewPartial()
        {
            var userInfo = GetUserInfo();
            return PartialView("_MyProfileInfoViewPartial", userInfo);
        }

        public ActionResult UserRoleGridPartialView()
        {
            try
            {
                var userInfo = GetUserInfo();

                // Rows are filtered by the caller's own id from GetUserInfo, not by anything in
                // the request.
                return PartialView("_MyProfileRoleGridViewList", userRoleLogic.GetByUserId(userInfo.Id));
            }
            catch (Exception ex)
            {
                ViewData["GridException"] = ex.Message;
                ErrorLogRepository.CaptureErrorLog(GetUserIdOrDefault(), ScreenName, ex.Message, ex.StackTrace);
                return PartialView("_MyProfileRoleGridViewList", new List<UserRoleDTO>());
            }
        }

        public ActionResult UserThemeGridPartialView()
        {
            try
            {
                var userInfo = GetUserInfo();

                return PartialView("_MyThemeGridViewList", userRoleLogic.GetByUserId(userInfo.Id));
            }
            catch (Exception ex)
            {
                ViewData["GridException"] = ex.Message;
                ErrorLogRepository.CaptureErrorLog(GetUserIdOrDefault(), ScreenName, ex.Message, ex.StackTrace);
                return PartialView("_MyThemeGridViewList", new List<UserRoleDTO>());
            }
        }

        public ActionResult LoginLogGridPartialView()
        {
            try
            {
                // In demo mode no login history is loaded and the view gets a null model. On
                // failure it gets an empty list instead, so the view must handle both.
                if (Config.DemoMode)
                    return PartialView("_MyProfileLoginLogGridViewList", null);

                var userInfo = GetUserInfo();

                return PartialView("_MyProfileLoginLogGridViewList", userLoginLogLogic.GetUserLogins(userInfo.Id));
            }
            catch (Exception ex)
            {
                ViewData["GridException"] = ex.Message;
                ErrorLogRepository.CaptureErrorLog(GetUserIdOrDefault(), ScreenName, ex.Message, ex.StackTrace);
                return PartialView("_MyProfileLoginLogGridViewList", new List<UserLoginDTO>());
            }
        }

        public ActionResult MyProfileRoleGridViewList()
        {
            var userInfo = GetUserInfo();

            return PartialView("_MyProfileRoleGridViewList", userRoleLogic.GetByUserId(userInfo.Id));
        }

        [HttpGet]
        public ActionResult PasswordUpdate()
        {
            try
            {
                var userInfo = GetUserInfo();

                // The caller's login record is the model for the password form. If loading fails,
                // a blank LoginDTO is used instead.
                return PartialView("_MyProfilePasswordViewPartial", userLoginLogic.GetByUserId(userInfo.Id));
            }
            catch (Exception ex)
            {
                ErrorLogRepository.CaptureErrorLog(GetUserIdOrDefault(), ScreenName, ex.Message, ex.StackTrace);
                ViewData["GridException"] = ex.Message;
                return PartialView("_MyProfilePasswordViewPartial", new LoginDTO());
            }
        }

        [HttpPost]
        public ActionResult ChangePassword(string NewPassword, string ConfirmPassword, string OldPassword)
        {
            try
            {
                var userInfo = GetUserInfo();

                // A mismatch is thrown, not returned, so it takes the same log-and-JSON path as a
                // failure inside UpdatePassword. Its message reaches the client in the ex field.
                if (NewPassword != ConfirmPassword)
                    throw new Exception("Please confirm your password");

                // The caller's id is passed both as the account being changed and as the acting
                // user. OldPassword is handed on and is not compared here.
                userLogic.UpdatePassword(userInfo.Id, OldPassword, NewPassword, userInfo.Id);

                // Here success is the string "True" or "False", while ChangeTheme answers with a
                // boolean, so clients read the two differently.
                return Json(new { success = "True" }, JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex)
            {
                ErrorLogRepository.CaptureErrorLog(GetUserIdOrDefault(), ScreenName, ex.Message, ex.StackTrace);
                return Json(new { success = "False", ex = ex.Message }, JsonRequestBehavior.AllowGet);
            }
        }

        [HttpPost]
        public ActionResult ChangeTheme(string Theme, string Style)
        {
            try
            {
                GetUserInfo();

                // An empty or missing theme clears the cookie. If the browser sent SiteTheme, the
                // response copy gets an expiry 99 minutes in the past, which makes the browser
                // discard it.
                if (string.IsNullOrEmpty(Theme))
                {
                    if (Request.Cookies.AllKeys.Contains("SiteTheme"))
                        Response.Cookies["SiteTheme"].Expires = DateTime.Now.AddMinutes(-99);
                }
                else
                {
                    // A new cookie lives 24 hours. If the response already carries SiteTheme, only
                    // its value is replaced and its expiry stays as it was.
                    if (!Response.Cookies.AllKeys.Contains("SiteTheme"))
                        Response.Cookies.Add(new HttpCookie("SiteTheme") { Value = Theme, Expires = DateTime.Now.AddHours(24) });
                    else
                        Response.Cookies["SiteTheme"].Value = Theme;
                }

                // Same rules as SiteTheme, applied on their own, so one cookie can be cleared
                // while the other is set.
                if (string.IsNullOrEmpty(Style))
                {
                    if (Request.Cookies.AllKeys.Contains("StyleSheetTheme"))
                        Response.Cookies["StyleSheetTheme"].Expires = DateTime.Now.AddMinutes(-99);
                }
                else
                {
                    if (!Response.Cookies.AllKeys.Contains("StyleSheetTheme"))
                        Response.Cookies.Add(new HttpCookie("StyleSheetTheme") { Value = Style, Expires = DateTime.Now.AddHours(24) });
                    else
                        Response.Cookies["StyleSheetTheme"].Value = Style;
                }

                return Json(new { success = true }, JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex)
            {
                ErrorLogRepository.CaptureErrorLog(GetUserIdOrDefault(), ScreenName, ex.Message, ex.StackTrace);
                // On failure the error text is in a field named message, not ex as in
                // ChangePassword.
                return Json(new { success = false, message = ex.Message }, JsonRequestBehavior.AllowGet);
            }
        }
    }
}
