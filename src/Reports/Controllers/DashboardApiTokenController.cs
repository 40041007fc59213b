/*
 * Serves an admin screen that lists, adds, updates and deletes dashboard API tokens in a grid.
 * Index renders the page shell after its own admin check. Each grid action calls
 * DashboardApiTokenLogic and, on success, re-renders the same partial with the full list from
 * GetAll, so the grid shows the stored state after the change. On an exception a grid action puts
 * the message in ViewData["GridException"], logs it under ScreenName and returns the partial with
 * an empty list instead of failing the request.
 */
using BusinessLogic.Logic;
using CommonDLL.DTO;
using DatabaseDLL.Repository;
using Reports.Base.BaseController;
using Reports.Controllers.Cache;
using Reports.Helpers;
using System;
using System.Collections.Generic;
using System.Security.Policy;
using System.Web.Mvc;

namespace Reports.Controllers
{
    /// <summary>
    /// Index repeats an IsUserAdmin check on top of these attributes.
    /// </summary>
    [Authorize]
    [AdminOnlyFilter]
    public class DashboardApiTokenController : BaseController
    {
        private readonly DashboardApiTokenLogic dashboardApiTokenLogic = new();

        /// <summary>
        /// The label every action passes to CaptureErrorLog, so errors from any action on this
        /// screen are logged under one name.
        /// </summary>
        private readonly string ScreenName = "DashboardApiToken";

        public DashboardApiTokenController(ICacheProvider cacheProvider) : base(cacheProvider)
        {
        }

        public DashboardApiTokenController() : base(new CacheProvider())
        {
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }
        [AcceptVerbs(HttpVerbs.Get)]
        public ActionResult Index()
        {
            // Non-admins get the ReportError view with a message, not a redirect or an HTTP error.
            if (GetUserInfo().IsUserAdmin == false)
            {
                return View("ReportError", new ErrorLogDTO { Message = "User not allowed to view this screen" });
            }

            return View();
        }


        public ActionResult DashboardAPITokenGridPartialView()
        {
            try
            {
                return PartialView("_DashboardAPITokenGridPartialView", dashboardApiTokenLogic.GetAll());
            }
            catch (Exception ex)
            {
                // The grid partial reads this key to show the error, while the empty list keeps
                // the view from binding to null.
                ViewData["GridException"] = ex.Message;
                ErrorLogRepository.CaptureErrorLog(GetUserIdOrDefault(), ScreenName, ex.Message, ex.StackTrace);
                return PartialView("_DashboardAPITokenGridPartialView", new List<DashboardApiTokenDTO>());
            }
        }
        public ActionResult DashboardAPITokenGridPartialViewDelete(DashboardApiTokenDTO model)
        {
            try
            {
                // Only model.Id is used, so the other posted fields do not matter for a delete.
                this.dashboardApiTokenLogic.Delete(model.Id);
                return PartialView("_DashboardAPITokenGridPartialView", dashboardApiTokenLogic.GetAll());
            }
            catch (Exception ex)
            {
                ViewData["GridException"] = ex.Message;
                ErrorLogRepository.CaptureErrorLog(GetUserIdOrDefault(), ScreenName, ex.Message, ex.StackTrace);
                return PartialView("_DashboardAPITokenGridPartialView", new List<DashboardApiTokenDTO>());
            }
        }

        public ActionResult DashboardAPITokenGridPartialViewAdd(DashboardApiTokenDTO model)
        {
            try
            {
                // Add takes the creating user's id from GetUserInfo().Id, whereas Update passes
                // GetUserIdOrDefault().
                this.dashboardApiTokenLogic.Add(model.DashboardId, model.Token, model.MaximumViewTimes, model.ExpireDateTime, model.IP, model.ImpersonateUserId, GetUserInfo().Id);
                return PartialView("_DashboardAPITokenGridPartialView", dashboardApiTokenLogic.GetAll());
            }
            catch (Exception ex)
            {
                ViewData["GridException"] = ex.Message;
                ErrorLogRepository.CaptureErrorLog(GetUserIdOrDefault(), ScreenName, ex.Message, ex.StackTrace);
                return PartialView("_DashboardAPITokenGridPartialView", new List<DashboardApiTokenDTO>());
            }
        }
        public ActionResult DashboardAPITokenGridPartialViewUpdate(DashboardApiTokenDTO model)
        {
            try
            {
                // The row is found by model.Id, and DashboardId is not passed, so this action
                // cannot move a token to another dashboard.
                this.dashboardApiTokenLogic.Update(model.Id, model.Token, model.MaximumViewTimes, model.ExpireDateTime, model.IP, model.ImpersonateUserId,  GetUserIdOrDefault());
                return PartialView("_DashboardAPITokenGridPartialView", dashboardApiTokenLogic.GetAll());
            }
            catch (Exception ex)
            {
                ViewData["GridException"] = ex.Message;
                ErrorLogRepository.CaptureErrorLog(GetUserIdOrDefault(), ScreenName, ex.Message, ex.StackTrace);
                return PartialView("_DashboardAPITokenGridPartialView", new List<DashboardApiTokenDTO>());
            }
        }
    }
}
