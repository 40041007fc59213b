/*
 * Serves the stored procedure parameter screen to signed-in users. The controller only passes a
 * cache provider to the shared base class and returns the default view, with no data loaded on the
 * server side.
 */
using System;
using System.Web;
using System.Web.Mvc;
using System.Web.Mvc.Filters;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using BusinessLogic.Logic;
using CommonDLL.DTO;
using Reports.Controllers;
using Reports.Helpers;
using Reports.Base.BaseController;
using Reports.Controllers.Cache;

namespace Reports.Controllers
{
    [Authorize]
    public class StoredProcedureParameterController : BaseController
    {
        public StoredProcedureParameterController(ICacheProvider cacheProvider) : base(cacheProvider)
        {
        }

        /// <summary>
        /// The parameterless constructor builds its own CacheProvider, while the other accepts any
        /// ICacheProvider, so the controller can be created with or without one being supplied.
        /// </summary>
        public StoredProcedureParameterController() : base(new CacheProvider())
        {
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        // GET: StoredProcedureParameter
        public ActionResult Index()
        {
            return View();
        }
    }
}
