/*
 * Drives the admin user-management screen: the user grid with add, update and delete, password
 * resets for other users, and per-user role and IP grids. The role and IP actions take no user id
 * from the request. They read the id that CacheUserEdited stored under CachedEditedUser, so the
 * client must post CacheUserEdited for the selected user first, or those grids act on whatever id
 * was cached before. Each grid action logs failures under "User" and re-renders its partial with
 * an empty list and the message in ViewData["GridException"].
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Web.Mvc;
using BusinessLogic.Logic;
using CommonDLL.DTO;
using CommonDLL.Helper;
using CommonDLL.Object;
using DatabaseDLL.Repository;
using Reports.Base.BaseController;
using Reports.Controllers.Cache;
using Reports.Helpers;

namespace Reports.Controllers
{
    [Authorize]
    public class UserController : BaseController
    {
        private readonly UserLogic userLogic = new UserLogic();
        private readonly UserIPLogic userIPLogic = new UserIPLogic();
        private readonly UserRoleLogic userRoleLogic = new UserRoleLogic();
        private readonly string ScreenName = "User";

        public UserController(ICacheProvider cacheProvider) : base(cacheProvider)
        {
        }

        public UserController() : base(new CacheProvider())
        {
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        // GET: User
        public ActionResult Index()
        {
            // A non-admin gets the shared ReportError view with a message instead of the page.
            var userInfo = GetUserInfo();
            if (!userInfo.IsUserAdmin)
                return View("ReportError", new ErrorLogDTO { Message = "User not allowed to view this screen" });

            return View();
        }

        public ActionResult UserTopViewPartial() => PartialView("_UserTopViewPartial");

        [AdminOnlyFilter]
        public ActionResult UserGridViewPartial()
        {
            try
            {
                var userInfo = GetUserInfo();

                return PartialView("_UserGridViewList", userLogic.GetAll(userInfo.Id));
            }
            catch (Exception ex)
            {
                ErrorLogRepository.CaptureErrorLog(GetUserIdOrDefault(), ScreenName, ex.Message, ex.StackTrace);
                ViewData["GridException"] = ex.Message;
                return PartialView("_UserGridViewList", new List<UserDTO>());
            }
        }

        [AdminOnlyFilter]
        public ActionResult UserUpdate(UserDTO user)
        {
            try
            {
                var userInfo = GetUserInfo();
                // IsAdmin from the posted row becomes a plain bool before any check uses it.
                var isAdmin = BoolHelper.GetBoolValueOrDefault(user.IsAdmin);

                // Demo mode rejects only granting admin. Other edits go through, and the thrown
                // message shows in the grid.
                if (Config.DemoMode)
                {
                    if (isAdmin)
                        throw new Exception("You can not set an admin on the demo mode");
                }

                // The last argument, userInfo.Id, records the caller as the acting user.
                userLogic.Update(user.Id, user.UserCaption, user.FirstName, user.LastName, user.Email, user.ExpireDate, isAdmin, userInfo.Id);

                return PartialView("_UserGridViewList", userLogic.GetAll(0));
            }
            catch (Exception ex)
            {
                ErrorLogRepository.CaptureErrorLog(GetUserIdOrDefault(), ScreenName, ex.Message, ex.StackTrace);
                ViewData["GridException"] = ex.Message;
                return PartialView("_UserGridViewList", new List<UserDTO>());
            }
        }

        [AdminOnlyFilter]
        public ActionResult UserDelete(UserDTO user)
        {
            try
            {
                var userInfo = GetUserInfo();

                // Deletes by the posted row's Id, with the caller as the acting user, and then
                // returns the refreshed grid.
                userLogic.Delete(user.Id, userInfo.Id);

                return PartialView("_UserGridViewList", userLogic.GetAll(0));
            }
            catch (Exception ex)
            {
                ErrorLogRepository.CaptureErrorLog(GetUserIdOrDefault(), ScreenName, ex.Message, ex.StackTrace);
                ViewData["GridException"] = ex.Message;
                return PartialView("_UserGridViewList", new List<UserDTO>());
            }
        }

        [AdminOnlyFilter]
        public ActionResult UserAdd(UserDTO user)
        {
            try
            {
                var userInfo = GetUserInfo();

                // A new user gets a generated first password: a random non-negative int, written
                // as decimal text and passed through Crypto.Encrypt. That result is what
                // UserLogic.Add receives as the password.
                var pass = Crypto.Encrypt(GetRandomNumber().ToString());

                var isAdmin = BoolHelper.GetBoolValueOrDefault(user.IsAdmin);

                // As in UserUpdate, demo mode blocks only admin accounts. The password has already
                // been built when this check runs.
                if (Config.DemoMode)
                {
                    if (isAdmin)
                        throw new Exception("You can not add an admin on the demo mode");
                }

                userLogic.Add(user.UserCaption, user.FirstName, user.LastName, pass, user.Email, user.ExpireDate, isAdmin, userInfo.Id);

                return PartialView("_UserGridViewList", userLogic.GetAll(userInfo.Id));
            }
            catch (Exception ex)
            {
                ErrorLogRepository.CaptureErrorLog(GetUserIdOrDefault(), ScreenName, ex.Message, ex.StackTrace);
                ViewData["GridException"] = ex.Message;
                return PartialView("_UserGridViewList", new List<UserDTO>());
            }
        }

        /// <summary>
        /// Draws four bytes from the cryptographic generator and reads them as one Int32.
        /// </summary>
        private static int GetRandomNumber()
        {
            var bytes = new byte[4];
            using (var rng = RandomNumberGenerator.Create())
                rng.GetBytes(bytes);

            // Clearing the sign bit keeps the result within 0..int.MaxValue. For example, bytes
            // that read as -1 become 2147483647, and a value that is already positive is
            // unchanged.
            return BitConverter.ToInt32(bytes, 0) & int.MaxValue;
        }

        [HttpGet]
        public ActionResult LoggedInUser()
        {
            return PartialView("_LoggedInUser", GetUserInfo());
        }

        public ActionResult UserProfileDetailsViewPartial()
        {
            return PartialView("_UserProfileDetails", new UserDTO());
        }

        [HttpPost]
        public ActionResult CacheUserEdited(string Id)
        {
            try
            {
                // The id is stored as the raw string. The role and IP actions below read it back
                // as an int through GetObjectByKeyAsInt.
                Cache.CacheObject(new CacheObject { Key = CacheVariable.CachedEditedUser, Value = Id });

                return Json(new { success = true }, JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex)
            {
                ErrorLogRepository.CaptureErrorLog(GetUserIdOrDefault(), ScreenName, ex.Message, ex.StackTrace);
                return Json(new { success = "False", ex = ex.Message }, JsonRequestBehavior.AllowGet);
            }
        }

        /// <summary>
        /// Changes the caller's own password and answers with string-valued success JSON, like the
        /// profile screen does.
        /// </summary>
        [HttpPost]
        public ActionResult ChangePassword(string NewPassword, string ConfirmPassword)
        {
            try
            {
                var userInfo = GetUserInfo();

                userLogic.UpdatePassword(userInfo.Id, ConfirmPassword, NewPassword, userInfo.Id);

                return Json(new { success = "True" }, JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex)
            {
                ErrorLogRepository.CaptureErrorLog(GetUserIdOrDefault(), ScreenName, ex.Message, ex.StackTrace);
                return Json(new { success = "False", ex = ex.Message }, JsonRequestBehavior.AllowGet);
            }
        }

        #region Change Anothers Password

        [AdminOnlyFilter]
        public ActionResult UserPasswordGridViewPartial()
        {
            try
            {
                var userInfo = GetUserInfo();

                return PartialView("_UserPasswordGridViewList", userLogic.GetUserForPasswords(userInfo.Id));
            }
            catch (Exception ex)
            {
                ErrorLogRepository.CaptureErrorLog(GetUserIdOrDefault(), ScreenName, ex.Message, ex.StackTrace);
                ViewData["GridException"] = ex.Message;
                return PartialView("_UserPasswordGridViewList", new List<PasswordDTO>());
            }
        }

        [AdminOnlyFilter]
        public ActionResult UserPasswordUpdate(PasswordDTO user)
        {
            try
            {
                // The cached change count is read and raised by one before anything else. Once it
                // reaches 5 (stored 4, now 5), LogUserOut is called before the change is tried.
                var cachePasswordCount = Cache.GetObjectByKeyAsInt(CacheVariable.PasswordChangeCount);
                cachePasswordCount = cachePasswordCount + 1;

                if (cachePasswordCount >= 5)
                    LogUserOut();

                var userInfo = GetUserInfo();

                // The admin's own password travels with the new and confirm values. None of the
                // three is compared in this method.
                userLogic.ChangeAnotherPersonsPassword(user.Id, user.NewPassword, user.ConfirmPassword, user.YourPassword, userInfo.Id);

                // The new count is saved only after ChangeAnotherPersonsPassword returns. A change
                // that throws skips this line and does not add to the count.
                Cache.CacheObject(new CacheObject { Key = CacheVariable.PasswordChangeCount, Value = cachePasswordCount.ToString() });

                return PartialView("_UserPasswordGridViewList", userLogic.GetUserForPasswords(userInfo.Id));
            }
            catch (Exception ex)
            {
                ErrorLogRepository.CaptureErrorLog(GetUserIdOrDefault(), ScreenName, ex.Message, ex.StackTrace);
                ViewData["GridException"] = ex.Message;
                return PartialView("_UserPasswordGridViewList", new List<PasswordDTO>());
            }
        }

        #endregion Change Anothers Password

        #region User Roles

        [AdminOnlyFilter]
        public ActionResult UserRoleGridPartial()
        {
            try
            {
                var userInfo = GetUserInfo();
                // Whose roles are shown comes from the cached edited-user id, not from the
                // request.
                var editedUserId = Cache.GetObjectByKeyAsInt(CacheVariable.CachedEditedUser);
                return PartialView("_UserRoleGridViewList", userRoleLogic.GetByUserId(editedUserId));
            }
            catch (Exception ex)
            {
                ErrorLogRepository.CaptureErrorLog(GetUserIdOrDefault(), ScreenName, ex.Message, ex.StackTrace);
                ViewData["GridException"] = ex.Message;
                return PartialView("_UserRoleGridViewList", new List<UserRoleDTO>());
            }
        }

        [AdminOnlyFilter]
        public ActionResult UserRoleAdd(int RoleId)
        {
            try
            {
                var userInfo = GetUserInfo();
                var userId = Cache.GetObjectByKeyAsInt(CacheVariable.CachedEditedUser);

                // The role goes to the cached edited user, with the caller recorded as the acting
                // user, and that user's grid is returned.
                userRoleLogic.Add(userId, RoleId, userInfo.Id);

                return PartialView("_UserRoleGridViewList", userRoleLogic.GetByUserId(userId));
            }
            catch (Exception ex)
            {
                ErrorLogRepository.CaptureErrorLog(GetUserIdOrDefault(), ScreenName, ex.Message, ex.StackTrace);
                ViewData["GridException"] = ex.Message;
                return PartialView("_UserRoleGridViewList", new List<UserRoleDTO>());
            }
        }

        [AdminOnlyFilter]
        public ActionResult UserRoleDelete(int Id)
        {
            try
            {
                // The assignment row Id alone selects what is deleted. The cached user id is read
                // afterwards only to reload the grid.
                userRoleLogic.Delete(Id);

                var editedUserId = Cache.GetObjectByKeyAsInt(CacheVariable.CachedEditedUser);

                return PartialView("_UserRoleGridViewList", userRoleLogic.GetByUserId(editedUserId));
            }
            catch (Exception ex)
            {
                ErrorLogRepository.CaptureErrorLog(GetUserIdOrDefault(), ScreenName, ex.Message, ex.StackTrace);
                ViewData["GridException"] = ex.Message;
                return PartialView("_UserRoleGridViewList", new List<UserRoleDTO>());
            }
        }

        #endregion User Roles

        #region User IP

        [AdminOnlyFilter]
        public ActionResult UserIPGridPartial()
        {
            try
            {
                var userInfo = GetUserInfo();
                // This is the same cached id the role grid uses, so both sub-grids show the same
                // person.
                var userId = Cache.GetObjectByKeyAsInt(CacheVariable.CachedEditedUser);

                return PartialView("_UserIPGridViewList", userIPLogic.GetByUserId(userId));
            }
            catch (Exception ex)
            {
                ErrorLogRepository.CaptureErrorLog(GetUserIdOrDefault(), ScreenName, ex.Message, ex.StackTrace);
                ViewData["GridException"] = ex.Message;
                return PartialView("_UserIPGridViewList", new List<UserIPDTO>());
            }
        }

        [AdminOnlyFilter]
        public ActionResult UserIPAdd(string IP)
        {
            try
            {
                var userInfo = GetUserInfo();
                var userId = Cache.GetObjectByKeyAsInt(CacheVariable.CachedEditedUser);

                // The IP text is passed on as given, and the new row belongs to the cached edited
                // user.
                userIPLogic.Add(userId, IP, userInfo.Id);

                return PartialView("_UserIPGridViewList", userIPLogic.GetByUserId(userId));
            }
            catch (Exception ex)
            {
                ErrorLogRepository.CaptureErrorLog(GetUserIdOrDefault(), ScreenName, ex.Message, ex.StackTrace);
                ViewData["GridException"] = ex.Message;
                return PartialView("_UserIPGridViewList", new List<UserIPDTO>());
            }
        }

        [AdminOnlyFilter]
        public ActionResult UserIPDelete(int Id)
        {
            try
            {
                // As with roles, the row Id alone selects what is deleted.
                userIPLogic.Delete(Id);

                var editedUserId = Cache.GetObjectByKeyAsInt(CacheVariable.CachedEditedUser);

                return PartialView("_UserIPGridViewList", userIPLogic.GetByUserId(editedUserId));
            }
            catch (Exception ex)
            {
                ErrorLogRepository.CaptureErrorLog(GetUserIdOrDefault(), ScreenName, ex.Message, ex.StackTrace);
                ViewData["GridException"] = ex.Message;
                return PartialView("_UserIPGridViewList", new List<UserIPDTO>());
            }
        }

        #endregion User IP
    }
}
