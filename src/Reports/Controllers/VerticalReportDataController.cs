/*
 * Shows one vertical report as a grid. Index caches the report id bound from the request. The grid
 * partial reads that id back and loads the report for the signed-in user. It then runs the
 * report's stored procedure with the user's id as the only parameter, under the report's own SQL
 * timeout. On any error it logs under VerticalReportData and returns an empty table, with the
 * message in ViewData["GridException"].
 */
namespace Reports.Controllers
{
    using System;
    using System.Collections.Generic;
    using System.Web;
    using System.Web.Mvc;
    using BusinessLogic.Logic;
    using CommonDLL.DTO;
    using CommonDLL.Object;
    using DatabaseDLL.Repository;
    using Reports.Base.BaseController;
    using Reports.Controllers.Cache;
    using Reports.Helpers;

    [DebuggingFilter]
    [Authorize]
    public class VerticalReportDataController : BaseController
    {
        private readonly VerticalReportLogic verticalReportLogic = new VerticalReportLogic();
        private readonly UserRoleLogic userRoleLogic = new UserRoleLogic();
        private readonly StoredProcedureLogic storedProcedureLogic = new StoredProcedureLogic();
        private readonly string screenName = "VerticalReportData";

        public VerticalReportDataController(ICacheProvider cacheProvider) : base(cacheProvider)
        {
        }

        public VerticalReportDataController() : base(new CacheProvider())
        {
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        public ActionResult Index(string Id = "")
        {
            // The id has to be cached here first, because the grid partial takes no id and reads
            // this key instead.
            DoCache(CacheVariable.CachedVerticalReportId, Id);

            return View();
        }

        private int GetVerticalReportId()
        {
            return Cache.GetObjectByKeyAsInt(CacheVariable.CachedVerticalReportId);
        }

        public ActionResult VerticalReportDataTopViewPartial()
        {
            return PartialView("_VerticalReportDataTopViewPartial");
        }

        public ActionResult VerticalReportDataGridViewPartial()
        {
            try
            {
                var user = GetUserInfo();
                var verticalReportId = GetVerticalReportId();
                // Both the cached report id and the signed-in user's id go into the report lookup.
                var report = verticalReportLogic.GetByReportId(verticalReportId, user.Id);

                // The stored procedure receives exactly one parameter, UserId, passed as a string
                // in Default; for example, user 42 gives Default "42".
                var parameters = new List<StoredProcedureParameterDTO>
                {
                    new StoredProcedureParameterDTO
                    {
                        Name = "UserId",
                        Default = user.Id.ToString()
                    },
                };

                // The report record supplies both the procedure name and the timeout used for the
                // call.
                var result = storedProcedureLogic.ExecuteWithParameters(report.StoredProcedure, parameters, report.SQLTimeout);

                var dataDTO = new VerticalReportDataDTO { DataSource = result, Report = report };

                return PartialView("_VerticalReportDataGridViewList", dataDTO);
            }
            catch (Exception ex)
            {
                ErrorLogRepository.CaptureErrorLog(GetUserIdOrDefault(), screenName, ex.Message, ex.StackTrace);
                ViewData["GridException"] = ex.Message;

                // The error path leaves Report at its default and passes an empty DataTable, so
                // the view still has a data source to bind.
                var dataDTO = new VerticalReportDataDTO { DataSource = new System.Data.DataTable() };

                return PartialView("_VerticalReportDataGridViewList", dataDTO);
            }
        }
    }
}
