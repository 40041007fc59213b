/*
 * Serves the shared message box partial for signed-in users; both constructors hand a cache
 * provider to the base controller, and the parameterless one creates a new CacheProvider.
 */
namespace Reports.Controllers
{
    using System.Web.Mvc;
    using BusinessLogic.Logic;
    using Reports.Base.BaseController;
    using Reports.Controllers.Cache;

    [Authorize]
    public class CommonController : BaseController
    {
        private readonly RoleLogic rolesLogic = new RoleLogic();

        public CommonController(ICacheProvider cacheProvider) : base(cacheProvider)
        {
        }

        public CommonController() : base(new CacheProvider())
        {
        }

        public ActionResult SharedMessageBox()
        {
            return PartialView("_SharedMessageBox");
        }
    }
}
