/*
 * Serves the system documentation page to signed-in users. Index only returns its view, and the
 * two constructors either take an injected cache provider or create a new CacheProvider.
 */
using Reports.Base.BaseController;
using Reports.Controllers.Cache;
using System;
using System.Web.Mvc;

namespace Reports.Controllers
{
    [Authorize]
    public class SystemDocumentationController : BaseController
    {
        public SystemDocumentationController(ICacheProvider cacheProvider) : base(cacheProvider)
        {
        }

        public SystemDocumentationController() : base(new CacheProvider())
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
    }
}
