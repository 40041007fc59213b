/*
 * Shows a scale settings page whose grid is filled from a fixed in-memory table, not from the
 * database. Index and ReportTopViewPartial only return views. ScaleSettingsGridViewPartial calls
 * GetUserInfo and then hands the five-row DataTable from GetData to the grid partial. On an
 * exception it logs under ScreenName, puts the message in ViewData["GridException"] and returns an
 * empty table.
 */
using BusinessLogic.Logic;
using CommonDLL.DTO;
using DatabaseDLL.Repository;
using Newtonsoft.Json;
using Reports.Base.BaseController;
using Reports.Controllers.Cache;
using Reports.Helpers;
using Stimulsoft.Report;
using Stimulsoft.Report.Mvc;
using System;
using System.Data;
using System.Web;
using System.Web.Mvc;
using System.Web.UI.WebControls;

namespace Reports.Controllers
{
    [Authorize]
    [DebuggingFilter]
    public class ScaleSettingsController : BaseController
    {
        private readonly ReportLogic reportLogic = new();
        /// <summary>
        /// Errors from this screen are logged under "Report", not under the controller's name.
        /// </summary>
        private readonly string ScreenName = "Report";

        public ScaleSettingsController(ICacheProvider cacheProvider) : base(cacheProvider)
        {
        }

        public ScaleSettingsController() : base(new CacheProvider())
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

        public ActionResult ReportTopViewPartial()
        {
            return PartialView("_ReportTopViewPartial");
        }

        /// <summary>
        /// Columns.Add with only a name creates string columns, so dates, speeds and ids are all
        /// stored as text and compare as strings. For example, an Id "10" would sort before "2".
        /// </summary>
        private DataTable GetData()
        {
            DataTable users = new DataTable();
            users.Clear();

            // Adding columns
            users.Columns.Add("Id");
            users.Columns.Add("Email");               // Email Address
            users.Columns.Add("Notes");
            users.Columns.Add("Date");
            users.Columns.Add("CreatedBy");
            // The column name contains a space, so grid bindings must use "Maximum Speed" exactly.
            users.Columns.Add("Maximum Speed");
            users.Columns.Add("Brand");

            // Create and populate the first row
            DataRow row1 = users.NewRow();
            row1["Id"] = "1";
            row1["Email"] = "test@syrovio.com";
            row1["Notes"] = "This is a test column, this type of the column is memo, memo takes longer text than a normal column";
            row1["Date"] = "21 August 2024";
            row1["CreatedBy"] = "Alex";
            row1["Maximum Speed"] = "300 km/h";
            row1["Brand"] = "Kwasaki";
            // NewRow only creates a detached row with the table's columns; the row joins the
            // table, and the grid, only when Rows.Add runs.
            users.Rows.Add(row1);

            // Create and populate the second row
            DataRow row2 = users.NewRow();
            row2["Id"] = "2";
            row2["Email"] = "demo@syrovio.com";
            row2["Notes"] = "Sometimes the text can be short";
            row2["Date"] = "21 August 2028";
            row2["CreatedBy"] = "Morgan";
            row2["Maximum Speed"] = "270 km/h";
            row2["Brand"] ="Suzuki";
            users.Rows.Add(row2);

            // Create and populate the Third row
            DataRow row3 = users.NewRow();
            row3["Id"] = "3";
            row3["Email"] = "example@syrovio.com";
            row3["Notes"] = "test";
            row3["Date"] = "21 August 1980";
            row3["CreatedBy"] = "Steve Jobs";
            row3["Maximum Speed"] = "260 km/h";
            row3["Brand"] = "Honda";
            users.Rows.Add(row3);

            // Create and populate the fourth row
            DataRow row4 = users.NewRow();
            row4["Id"] = "4";
            row4["Email"] = "testing@syrovio.com";
            row4["Notes"] = "test";
            row4["Date"] = "21 August 1980";
            row4["CreatedBy"] = "Steve Jobs";
            row4["Maximum Speed"] = "260 km/h";
            row4["Brand"] = "Honda";
            users.Rows.Add(row4);

            // Create and populate the five row
            DataRow row5 = users.NewRow();
            row5["Id"] = "5";
            // This row's Email repeats row 3's value, so Email cannot act as a key; Id is the only
            // column that differs in every row.
            row5["Email"] = "example@syrovio.com";
            row5["Notes"] = "test";
            row5["Date"] = "21 August 2009";
            row5["CreatedBy"] = "Chuck Norris";
            row5["Maximum Speed"] = "290 km/h";
            row5["Brand"] = "BMW";
            users.Rows.Add(row5);

            return users;
        }
        public ActionResult ScaleSettingsGridViewPartial()
        {
            try
            {
                // The result is discarded, but any exception from GetUserInfo is caught and logged
                // like a data failure.
                GetUserInfo();
                return PartialView("_ScaleSettingsGridViewList", GetData());
            }
            catch (Exception ex)
            {
                ErrorLogRepository.CaptureErrorLog(GetUserIdOrDefault(), ScreenName, ex.Message, ex.StackTrace);
                ViewData["GridException"] = ex.Message;
                // The fallback table has no columns and no rows.
                return PartialView("_ScaleSettingsGridViewList", new DataTable());
            }
        }
    }
}
