/*
 * Serves the admin screen for maintaining roles: a page shell, a top partial, and a grid whose
 * refresh, add, update and delete callbacks all go through RoleLogic. Each write passes the
 * current user's id from GetUserInfo, and then the action re-reads every role and returns the grid
 * partial. On any exception the error is logged under the "Role" screen name, the message goes
 * into ViewData["GridException"] and an empty role list is rendered.
 */
using BusinessLogic.Logic;
using CommonDLL.DTO;
using DatabaseDLL.Repository;
using Reports.Base.BaseController;
using Reports.Controllers.Cache;
using Reports.Helpers;
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Mvc;

namespace Reports.Controllers
{
    /// <summary>
    /// Both attributes run before every action; Index repeats the admin check through IsUserAdmin.
    /// </summary>
    [Authorize]
    [AdminOnlyFilter]
    public class RoleController : BaseController
    {
        private readonly string ScreenName = "Role";        
        private readonly RoleLogic rolesLogic = new RoleLogic();

        /// <summary>
        /// Constructor for an injected ICacheProvider, which is handed on to BaseController.
        /// </summary>
        public RoleController(ICacheProvider cacheProvider) : base(cacheProvider)
        {

        }

        /// <summary>
        /// Parameterless constructor for the default MVC controller factory; it supplies a new
        /// CacheProvider.
        /// </summary>
        public RoleController() : base(new CacheProvider())
        {

        }
        /// <summary>
        /// A non-admin gets the ReportError view with a fixed message rather than an exception.
        /// </summary>
        public ActionResult Index()
        {
            if(!GetUserInfo().IsUserAdmin)
            {
                return View("ReportError", new ErrorLogDTO
                {
                    Message = "User not allowed to view this screen"
                });
            }
            return View();            
        }
        public ActionResult RoleTopViewPartial()
        {
            return PartialView("_RoleTopViewPartial");
        }
        
        /// <summary>
        /// Lists every role from RoleLogic.GetAll for the grid.
        /// </summary>
        public ActionResult RoleGridViewPartial()
        {
            try
            {
                UserDTO user = GetUserInfo();
                return PartialView("_RoleGridPartialView", rolesLogic.GetAll());
            }
            catch (Exception ex)
            {
                ErrorLogRepository.CaptureErrorLog(GetUserIdOrDefault(), ScreenName, ex.Message, ex.StackTrace);
                ViewData["GridException"] = ex.Message;
                return PartialView("_RoleGridPartialView", new List<RoleDTO>());
            }

        }

        /// <summary>
        /// Only Id and Name of the posted role are used; the current user's id is recorded with the
        /// change.
        /// </summary>
        public ActionResult Update(RoleDTO role)
        {
            try
            {
                UserDTO user = GetUserInfo();
                rolesLogic.Update(role.Id, role.Name, user.Id);
                return PartialView("_RoleGridPartialView", rolesLogic.GetAll());
            }
            catch (Exception ex)
            {
                ErrorLogRepository.CaptureErrorLog(GetUserIdOrDefault(), ScreenName, ex.Message, ex.StackTrace);
                ViewData["GridException"] = ex.Message;
                return PartialView("_RoleGridPartialView", new List<RoleDTO>());
            }
        }
        /// <summary>
        /// Creates a role from the posted Name alone, with the current user's id.
        /// </summary>
        public ActionResult Add(RoleDTO role)
        {
            try
            {
                UserDTO user = GetUserInfo();
                rolesLogic.Add(role.Name, user.Id);
                return PartialView("_RoleGridPartialView", rolesLogic.GetAll());
            }
            catch (Exception ex)
            {
                ErrorLogRepository.CaptureErrorLog(GetUserIdOrDefault(), ScreenName, ex.Message, ex.StackTrace);
                ViewData["GridException"] = ex.Message;
                return PartialView("_RoleGridPartialView", new List<RoleDTO>());
            }
        }
        /// <summary>
        /// Deletes by Id and passes the requesting user's id, then returns the full refreshed list.
        /// </summary>
        public ActionResult Delete(int Id)
        {
            
            try
            {
                UserDTO user = GetUserInfo();
                rolesLogic.Delete(Id, user.Id);
                return PartialView("_RoleGridPartialView", rolesLogic.GetAll());
            }
            catch (Exception ex)
            {
                ErrorLogRepository.CaptureErrorLog(GetUserIdOrDefault(), ScreenName, ex.Message, ex.StackTrace);
                ViewData["GridException"] = ex.Message;
                return PartialView("_RoleGridPartialView", new List<RoleDTO>());
            }
        }
    }
}
