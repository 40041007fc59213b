/*
 * Serves the privacy page. The controller requires sign-in, but Index is marked AllowAnonymous, so
 * the page opens without logging in.
 */
using Reports.Base.BaseController;
using Reports.Controllers.Cache;
using System;
using System.Web.Mvc;
using System.Web.Security;

namespace Reports.Controllers
{
    [Authorize]
    public class PrivacyController : BaseController
    {
        public PrivacyController(ICacheProvider cacheProvider) : base(cacheProvider)
        {
        }

        public PrivacyController() : base(new CacheProvider())
        {
        }

        [AllowAnonymous]
        public ActionResult Index()
        {
            return View();
        }
    }
}
