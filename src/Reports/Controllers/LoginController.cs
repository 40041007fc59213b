/*
 * Signs users in with forms authentication. The posted Index checks, in order: a valid form, a
 * known and unexpired user, fewer than three failed attempts, a matching password and a permitted
 * client IP. Each failure throws the same general message, which the catch shows as a model error.
 * A failed password or IP check is recorded as a failed attempt. A success is recorded too, and
 * then leads either to a Warning view when the user must update the password or to Home. The GET
 * Index also tests the database connection and shows any error on the form.
 */
namespace Reports.Controllers
{
    using System;
    using System.Web.Mvc;
    using System.Web.Security;
    using BusinessLogic.Logic;
    using CommonDLL.DTO;
    using CommonDLL.Enums;
    using CommonDLL.Helper;
    using Reports.Base.BaseController;
    using Reports.Controllers.Cache;

    public class LoginController : BaseController
    {
        private UserLoginLogic userLoginLogic = new UserLoginLogic();

        private UserLoginLogLogic userLoginLogLogic = new UserLoginLogLogic();

        private UserIPLogic userIPLogic = new UserIPLogic();

        private TestConnectionLogic testConnectionLogic = new TestConnectionLogic();

        public LoginController(ICacheProvider cacheProvider) : base(cacheProvider)
        {
        }

        public LoginController() : base(new CacheProvider())
        {
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        public ActionResult Login()
        {
            return View();
        }

        public ActionResult Index()
        {
            // A failed connection test only adds a model error; the login page still renders.
            var (IsServerConnected, errorMessage) = testConnectionLogic.IsServerConnected();

            if (!IsServerConnected)
            {
                ModelState.AddModelError("ServerError", errorMessage);
            }

            return View();
        }

        public ActionResult Logout()
        {
            LogUserOut();

            return RedirectToAction("Index");
        }

        private ActionResult SetAuthentication(string email)
        {
            // The true flag makes the authentication cookie persistent across browser sessions.
            FormsAuthentication.SetAuthCookie(email, true);

            return RedirectToAction("Index", "Home");
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Index(LoginDTO model)
        {
            try
            {
                // One message covers every rejection, so the page never says which condition
                // failed.
                var errorMessageGeneral = "Email doesnt exist or password is incorrect or account is blocked or too many login attempts or IP is not matching user IP";

                if (!ModelState.IsValid)
                {
                    throw new Exception(errorMessageGeneral);
                }

                var user = userlogic.GetUserByEmail(model.Email);
                if (user == null)
                {
                    throw new Exception(errorMessageGeneral);
                }

                if (user.IsUserExpired)
                {
                    throw new Exception(errorMessageGeneral);
                }

                // For example, with 3 recorded failures the request is rejected here, even if the
                // password is correct.
                var userLoginAttempts = userLoginLogLogic.GetUserLoginAttemptsCount(user.Id, EnumUserLogin.Failed);
                if (userLoginAttempts >= 3)
                {
                    throw new Exception(errorMessageGeneral);
                }

                // encrypt password
                var userPassword = Crypto.Encrypt(model.Password);

                // UserLogin receives the encrypted value, so it only matches if the stored
                // password was encrypted the same way.
                var login = userLoginLogic.UserLogin(user.Id, userPassword);

                // A null result and an Id of 0 both mean the credentials did not match.
                if (login is null || login.Id == 0)
                {
                    // add failed login attempts
                    userLoginLogLogic.AddLoginAttempts(user.Id, GetIP(), EnumUserLogin.Failed);

                    throw new Exception(errorMessageGeneral);
                }

                // User IP
                var userIPs = userIPLogic.GetByUserId(login.Id);

                // IPs restrict login only when the user has at least one, and DemoMode turns the
                // check off. For example, a user with IPs A and B who logs in from C is refused,
                // and a failed attempt is recorded.
                if (userIPs.Count >= 1 && !userIPs.Exists(x => x.IP == GetIP()) && !Config.DemoMode)
                {
                    userLoginLogLogic.AddLoginAttempts(user.Id, GetIP(), EnumUserLogin.Failed);

                    throw new Exception(errorMessageGeneral);
                }

                // The cookie is set before the success is logged and before the password-update
                // check, so a user shown the Warning view is already signed in.
                SetAuthentication(model.Email);

                // add success login attempts
                userLoginLogLogic.AddLoginAttempts(user.Id, GetIP(), EnumUserLogin.Success);

                if (user.UpdatePassword)
                {
                    return View("Warning");
                }

                return RedirectToAction("Index", "Home");
            }
            catch (Exception ex)
            {
                ModelState.AddModelError("ServerError", ex.Message);

                return View();
            }
        }

        /// <summary>
        /// Used for the login attempt records and for the IP check.
        /// </summary>
        public string GetIP()
        {
            return ControllerContext.HttpContext.Request.UserHostAddress;
        }
    }
}
