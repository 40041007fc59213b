/*
 * Serves the navigation menu as partial views: a callback panel shell, and a list of submenus that
 * MenuLogic.GetByUserId returns for the current user's id. Failures are logged under the "Menu"
 * screen name.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Mvc;
using CommonDLL.Helper;
using CommonDLL.DTO;
using BusinessLogic.Logic;
using Reports.Base.BaseController;
using CommonDLL.SessionCheck;
using NLog;
using DatabaseDLL.Repository;
using Reports.Controllers.Cache;

namespace Reports.Controllers
{
	public class MenuController : BaseController
    {
        private readonly string ScreenName = "Menu";        
        private MenuLogic menulogic = new MenuLogic();
        public MenuController(ICacheProvider cacheProvider) : base(cacheProvider)
        {

        }

        /// <summary>
        /// Parameterless constructor for the default MVC controller factory; it builds its own
        /// CacheProvider for BaseController.
        /// </summary>
        public MenuController() : base(new CacheProvider())
        {

        }
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        [AcceptVerbs(HttpVerbs.Get)]
        public ActionResult Index()
        {
            return View();
        }
        /// <summary>
        /// A failed panel render is logged, and then the same partial is rendered once more.
        /// </summary>
        public ActionResult MenuPartialCallBackPanel()
        {
            try
            {
                return PartialView("_MenuPartialCallBackPanel");
            }
            catch (Exception ex)
            {
                ErrorLogRepository.CaptureErrorLog(GetUserIdOrDefault(), ScreenName, ex.Message, ex.StackTrace);
                return PartialView("_MenuPartialCallBackPanel");
            }
        }
        public ActionResult MenuListPartial()
        {
            try
            {                
                // The list depends on the current user's id, so each user gets only what
                // GetByUserId returns for that id.
                return PartialView("_MenuListPartial", menulogic.GetByUserId(GetUserIdOrDefault()));
            }
            catch (Exception ex)
            {
                ViewData["GridException"] = ex.Message;
                ErrorLogRepository.CaptureErrorLog(GetUserIdOrDefault(), ScreenName, ex.Message, ex.StackTrace);
                // On failure the message goes into ViewData["GridException"], and an empty
                // SubMenuDTO list is rendered so the menu area still draws.
                return PartialView("_MenuListPartial", new List<SubMenuDTO>());
            }
        }
    }
}
