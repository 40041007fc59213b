/*
 * Serves the nested sub-report grids shown under a parent report row. Index records the report id
 * in the cache, SubReportDataPartial builds a tab set listing the sub-reports of a report, and
 * SubReportDataPartialGrid renders one sub-report's grid. That grid's data comes from
 * GetGridDetailData. It loads the sub-report definition and runs its list stored procedure for the
 * current user and parent id. It also gathers the parameter lists of the optional add and edit
 * procedures and the dropdown column definitions. A failure while building the grid is logged and
 * shown as an empty grid with a message rather than an error page.
 */
using BusinessLogic.Logic;
using CommonDLL.DTO;
using DatabaseDLL.Repository;
using DevExpress.Web.Mvc;
using Reports.Base.BaseController;
using Reports.Controllers.Cache;
using Reports.Helpers;
using System;
using System.Collections.Generic;
using System.Data;
using System.Web.Mvc;

namespace Reports.Controllers
{
    [Authorize]
    [DebuggingFilter]
    public class SubReportDataController : BaseController
    {
        private readonly RoleLogic rolesLogic = new RoleLogic();
        private readonly ReportLogic reportLogic = new ReportLogic();
        private readonly ReportDataLogic reportDataLogic = new ReportDataLogic();
        private readonly SubReportLogic subReportLogic = new SubReportLogic();
        private readonly StoredProcedureParameterLogic parameterlogic = new StoredProcedureParameterLogic();
        private readonly Report_SubReportLogic report_SubReportLogic = new Report_SubReportLogic();
        private readonly StoredProcedureLogic storedProcedureLogic = new StoredProcedureLogic();
        private readonly SubReportDropDownColumnLogic subReportDropDowncolumnLogic = new SubReportDropDownColumnLogic();
        private readonly ReportDropDownColumnLogic reportDropDowncolumnLogic = new ReportDropDownColumnLogic();
        private readonly StoredProcedureParameterLogic storedProcedureParameterLogic = new StoredProcedureParameterLogic();
        private readonly string screenName = "SubReportData";

        public SubReportDataController(ICacheProvider cacheProvider) : base(cacheProvider)
        { }

        public SubReportDataController() : base(new CacheProvider())
        { }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        /// <summary>
        /// Records the incoming report id under CacheReportId through the base class's DoCache
        /// before rendering the view.
        /// </summary>
        public ActionResult Index(string Id)
        {
            DoCache(CommonDLL.Object.CacheVariable.CacheReportId, Id);
            return View();
        }

        public ActionResult SubReportDataPartial(int ParentId, int ReportId)
        {
            ViewBag.ParentId = ParentId;
            ViewBag.ReportId = ReportId;

            // The tab name joins a prefix with the parent id, e.g. ParentId 42 gives
            // "TabDetail42", so tab sets for different parent rows on one page get distinct names.
            SubReportDataTabDTO dataTab = new SubReportDataTabDTO()
            {
                ParentId = ParentId,
                TabName = "TabDetail" + ParentId.ToString(),
                SubReports = this.subReportLogic.GetSubReportByReportId(ReportId)
            };

            return PartialView("_SubReportDataPartial", dataTab);
        }

        /// <summary>
        /// Renders only the panel shell, with the two ids handed over through ViewBag; no data is
        /// loaded here.
        /// </summary>
        public ActionResult SubReportDataCallbackPanel(int ParentId, int ReportId)
        {
            ViewBag.ParentId = ParentId;
            ViewBag.ReportId = ReportId;

            return PartialView("_SubReportDataCallbackPanel");
        }

        /// <summary>
        /// Uses SubReportId for ViewBag.ReportId, so views reading ReportId receive the sub-report
        /// id on this path.
        /// </summary>
        public SubReportDataDTO GetGridDetailData(int ParentId, int SubReportId)
        {
            ViewBag.ParentId = ParentId;
            ViewBag.ReportId = SubReportId;


            UserDTO user = GetUserInfo();
            SubReportDTO subReport = this.subReportLogic.GetById(SubReportId);

            //Parameters for the List Stored Procedure
            List<StoredProcedureParameterDTO> Parameters = new List<StoredProcedureParameterDTO>
            {
                new StoredProcedureParameterDTO { Name = "UserId", Default = user.Id.ToString() },
                new StoredProcedureParameterDTO { Name = "ParentId", Default = ParentId.ToString() },
            };

            //Parameters for the Add Stored Procedure
            List<StoredProcedureParameterDTO> addParameters = new List<StoredProcedureParameterDTO>();

            // The add and edit parameter lists start empty and stay empty when the procedure name
            // is null or empty, so the DTO always carries a list rather than null.
            if (!string.IsNullOrEmpty(subReport.AddStoredProcedure))
            {
                addParameters = parameterlogic.GetByParametersByStoredProcedureName(subReport.AddStoredProcedure);
            }

            //Parameters for the Edit Stored Procedure
            List<StoredProcedureParameterDTO> editParameters = new List<StoredProcedureParameterDTO>();

            if (!string.IsNullOrEmpty(subReport.EditStoredProcedure))
            {
                editParameters = parameterlogic.GetByParametersByStoredProcedureName(subReport.EditStoredProcedure);
            }

            //Stored Procedure and parameters are set above i.e Parameters
            DataTable dataSourceList = this.storedProcedureLogic.ExecuteWithParameters(subReport.StoredProcedure, Parameters, subReport.SQLTimeout);

            // The list procedure gets only UserId and ParentId, both as strings in Default, and
            // runs with the sub-report's own SQLTimeout; dropdown columns are fetched fresh on
            // each call.
            return new SubReportDataDTO
            {
                ParentId = ParentId,
                DataSource = dataSourceList,
                SubReport = subReport,
                UserId = user.Id,
                AddParameters = addParameters,
                EditParameters = editParameters,
                DropDownLists = subReportDropDowncolumnLogic.GetBySubReportId(SubReportId)
            };
        }

        public ActionResult SubReportDataPartialGrid(int ParentId, int SubReportId)
        {
            try
            {
                // The grid name combines both ids, e.g. ParentId 7 and SubReportId 3 give
                // "PartialDetail_7_3", keeping each grid instance distinct.
                ViewBag.GridName = "PartialDetail_" + ParentId.ToString() + "_" + SubReportId.ToString();
                ViewBag.ParentId = ParentId.ToString();
                ViewBag.SubReportId = SubReportId;

                return PartialView("_SubReportDataGridList", GetGridDetailData(ParentId, SubReportId));
            }
            catch (Exception ex)
            {
                // Logs the message without a stack trace, puts it in GridException for the view,
                // and returns the same view with a DTO that holds only ParentId, leaving
                // DataSource, SubReport and the lists null.
                ErrorLogRepository.CaptureErrorLog(GetUserIdOrDefault(), screenName, ex.Message, null);
                ViewData["GridException"] = ex.Message;
                return PartialView("_SubReportDataGridList", new SubReportDataDTO { ParentId = ParentId });
            }
        }
    }
}
