/*
 * Serves the terms page. The controller requires sign-in, but Index is marked AllowAnonymous, so
 * the page opens without logging in.
 */
using Reports.Base.BaseController;
using Reports.Controllers.Cache;
using System;
using System.Web.Mvc;

namespace Reports.Controllers
{
    [Authorize]
    public class TermsController : BaseController
    {
        public TermsController(ICacheProvider cacheProvider) : base(cacheProvider)
        {
        }

        public TermsController() : base(new CacheProvider())
        {
        }

        [AllowAnonymous]
        public ActionResult Index()
        {
            return View();
        }
    }
}
