/*
 * Renders a stored DevExpress report document for one parent record, both in a document viewer
 * partial and as an export. GetReportFromDatabase is the shared path: it loads the layout bytes
 * for the document id, rebuilds the XtraReport, sets "UserId" and "ParentId" in its settings,
 * renames it and builds the document. When the layout is missing, and when an export fails,
 * ErrorXtraReport produces a one-label report carrying the message, so the viewer still gets a
 * document.
 */
using BusinessLogic.Logic;
using CommonDLL.DTO;
using DatabaseDLL.Repository;
using DevExpress.XtraReports.UI;
using Reports.Base.BaseController;
using Reports.Controllers.Cache;
using Reports.Helpers;
using Reports.Models;
using ReportSettings;
using System;
using System.Data.SqlClient;
using System.IO;
using System.Web.Mvc;

namespace Reports.Controllers
{
    [Authorize]
    [DebuggingFilter]
    public class ReportDocumentDataController : BaseController
    {
        private readonly RoleLogic rolesLogic = new();
        private readonly ReportLogic reportLogic = new();
        private readonly ReportDataLogic reportDataLogic = new();
        private readonly ReportDocumentLogic reportDocumentLogic = new();
        private readonly StoredProcedureParameterLogic parameterlogic = new();
        private readonly Report_ReportDocumentLogic report_ReportDocumentLogic = new();
        private readonly StoredProcedureLogic storedProcedureLogic = new();
        private readonly ReportDropDownColumnLogic reportDropDowncolumnLogic = new();
        private readonly StoredProcedureParameterLogic storedProcedureParameterLogic = new();
        private readonly string ScreenName = "ReportDocumentData";

        public ReportDocumentDataController(ICacheProvider cacheProvider) : base(cacheProvider)
        {
        }
        public ReportDocumentDataController() : base(new CacheProvider())
        {
        }
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }
        public ActionResult Index(string Id)
        {
            return View();
        }
        public ActionResult Test()
        {
            var isDebug = CommonDLL.Helper.Config.IsDebug;
            return View();
        }
        public ActionResult ReportDocumentDataDocumentViewPartial(int RecordId, int ReportDocumentId)
        {

            try
            {
                // These are set before the report is built, so if GetReportFromDatabase throws,
                // the partial still has both ids in ViewBag even though the returned DTO is empty.
                ViewBag.RecordId = RecordId;
                ViewBag.ReportDocumentId = ReportDocumentId;
                 var report = new ReportDocumentDataTabDTO
                {
                    RecordId = RecordId,
                    ReportDocumentId = ReportDocumentId,
                    Report = GetReportFromDatabase(RecordId, ReportDocumentId),
                };
                return PartialView("_ReportDocumentDataDocumentViewPartial", report);
            }
            catch (Exception ex)
            {
                ErrorLogRepository.CaptureErrorLog(GetUserIdOrDefault(), ScreenName, ex.Message, ex.StackTrace);
                // The fallback DTO has zero ids and no Report.
                return PartialView("_ReportDocumentDataDocumentViewPartial", new ReportDocumentDataTabDTO());
            }
        }
        private XtraReport GetReportFromDatabase(int recordId, int documentReportId)
        {
            ReportDocumentDTO report = reportDocumentLogic.GetByReportDocumentId(documentReportId, GetUserIdOrDefault());
            // A missing record or a null layout gives a visible error report instead of an
            // exception.
            if (report == null || report.Layout == null)
                return ErrorXtraReport("Report is empty from the database");

            XtraReport result;
            using (var stream = new MemoryStream(report.Layout))
            {
                // The report is loaded entirely inside the using block, because the MemoryStream
                // is disposed right after.
                result = XtraReport.FromStream(stream, true);
            }
            //We place the UserId in the settings variable of the stored procedure level
            XtraReportSettings.Settings(result, "UserId", GetUserIdOrDefault());
            // For example, RecordId 42 reaches the report's settings as ParentId 42 next to the
            // current user's id.
            XtraReportSettings.Settings(result, "ParentId", recordId);

            //We change the name because we want to rerender a new report each time
            result.Name = "Report_" + DateTime.Now.ToString("ddMMyyyyhhmmss");


            // The document is built after the settings and the new name are set, so it uses them.
            // The name uses hh, a 12-hour hour with no AM/PM marker, so 02:05:09 and 14:05:09 on
            // the same day give the same name.
            result.CreateDocument();


            return result;
        }
        public ActionResult ReportDocumentDataDocumentViewPartialExport(int RecordId, int ReportDocumentId)
        {
            try
            {
                // The export rebuilds the report from the database rather than reusing the
                // viewer's instance. On failure, the exception message is exported as an error
                // report.
                return DevExpress.Web.Mvc.DocumentViewerExtension.ExportTo(GetReportFromDatabase(RecordId, ReportDocumentId));
            }
            catch (Exception x)
            {
                return DevExpress.Web.Mvc.DocumentViewerExtension.ExportTo(ErrorXtraReport(x.Message));
            }
        }
        /// <summary>
        /// Builds a report with top margin, detail and bottom margin bands and places the message
        /// in a label at (100, 100) in the detail band. The document is created before it is
        /// returned, so it can be shown or exported directly.
        /// </summary>
        public XtraReport ErrorXtraReport(string message)
        {
            XtraReport result = new XtraReport();
            var label = new XRLabel();
            label.LeftF = 100;
            label.TopF = 100;
            label.AutoWidth = true;
            label.WidthF = 700;
            label.KeepTogether = false;
            label.Text = message;

            result.Bands.Add(new TopMarginBand());
            result.Bands.Add(new DetailBand());
            result.Bands.Add(new BottomMarginBand());

            // This lookup finds the DetailBand added just above, so it only works after that Add.
            result.Bands[BandKind.Detail].Controls.Add(label);

            result.CreateDocument();

            return result;
        }
        /// <summary>
        /// Only passes the two ids to the panel through ViewBag; no report is built here.
        /// </summary>
        public ActionResult ReportDocumentDataCallbackPanel(int RecordId, int ReportDocumentId)
        {
            ViewBag.RecordId = RecordId;
            ViewBag.ReportDocumentId = ReportDocumentId;
            return PartialView("_ReportDocumentDataCallbackPanel");
        }
    }
}
