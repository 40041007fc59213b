/*
 * Admin screen listing every user-role assignment. Add and delete each re-render the full grid
 * from GetAll. The class-level Authorize and AdminOnlyFilter apply to all actions, and Index adds
 * its own IsUserAdmin check. Errors are logged under "UserRole", and the grid is then shown empty
 * with the message in ViewData["GridException"].
 */
using BusinessLogic.Logic;
using CommonDLL.DTO;
using CommonDLL.Model;
using DatabaseDLL.Repository;
using Reports.Base.BaseController;
using Reports.Controllers.Cache;
using Reports.Helpers;
using System;
using System.Collections.Generic;
using System.Web.Mvc;
using CacheObject = CommonDLL.Object.CacheObject;

namespace Reports.Controllers
{
    [Authorize]
    [AdminOnlyFilter]
    public class UserRoleController : BaseController
    {
        private UserRoleLogic userRoleLogic = new UserRoleLogic();
        private string ScreenName = "UserRole";

        public UserRoleController(ICacheProvider cacheProvider) : base(cacheProvider)
        {
        }

        public UserRoleController() : base(new CacheProvider())
        {
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        [HttpGet]
        public ActionResult Index()
        {
            var userInfo = GetUserInfo();
            // A non-admin gets the shared ReportError view with a message instead of the page.
            if (userInfo.IsUserAdmin == false)
                return View("ReportError", new ErrorLogDTO { Message = "User not allowed to view this screen" });

            return View();
        }

        public ActionResult UserRolePartialView() => PartialView("_UserRolePartialView");

        public ActionResult UserRoleGridPartialView()
        {
            try
            {
                // Before listing, the caller's own id is written to the cache under the literal
                // key "cacheUserId", not a CacheVariable constant. Any reader must use the same
                // string.
                Cache.CacheObject(new CacheObject { Key = "cacheUserId", Value = GetUserInfo().Id.ToString() });

                return PartialView("_UserRoleGridPartialView", userRoleLogic.GetAll());
            }
            catch (Exception ex)
            {
                ViewData["GridException"] = ex.Message;
                ErrorLogRepository.CaptureErrorLog(GetUserIdOrDefault(), ScreenName, ex.Message, ex.StackTrace);
                return PartialView("_UserRoleGridPartialView", new List<UserRoleDTO>());
            }
        }

        /// <summary>
        /// Binds a UserRole model but uses only its Id. Add, below, binds a UserRoleDTO.
        /// </summary>
        public ActionResult UserRoleGridPartialViewDelete(UserRole model)
        {
            try
            {
                userRoleLogic.Delete(model.Id);

                return PartialView("_UserRoleGridPartialView", userRoleLogic.GetAll());
            }
            catch (Exception ex)
            {
                ViewData["GridException"] = ex.Message;
                ErrorLogRepository.CaptureErrorLog(GetUserIdOrDefault(), ScreenName, ex.Message, ex.StackTrace);
                return PartialView("_UserRoleGridPartialView", new List<UserRoleDTO>());
            }
        }

        public ActionResult UserRoleGridPartialViewAdd(UserRoleDTO model)
        {
            try
            {
                // UserId and RoleId come from the posted row, and the caller is recorded as the
                // one who made the change.
                userRoleLogic.Add(model.UserId, model.RoleId, GetUserInfo().Id);

                return PartialView("_UserRoleGridPartialView", userRoleLogic.GetAll());
            }
            catch (Exception ex)
            {
                ViewData["GridException"] = ex.Message;
                ErrorLogRepository.CaptureErrorLog(GetUserIdOrDefault(), ScreenName, ex.Message, ex.StackTrace);
                return PartialView("_UserRoleGridPartialView", new List<UserRoleDTO>());
            }
        }
    }
}
