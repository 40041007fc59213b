/*
 * Renders a pivot grid partial from a small in-memory table, with no database call. It derives
 * from the plain MVC Controller rather than BaseController and has no Authorize attribute.
 */
namespace Reports.Controllers
{
    using System;
    using System.Data;
    using System.Web;
    using System.Web.Mvc;
    using System.Web.Security;

    public class TestController : Controller
    {
        public ActionResult Index()
        {
            return View();
        }

        [ValidateInput(false)]
        public ActionResult PivotGridPartial()
        {
            var data = GetPivotData();
            return PartialView("_PivotGridPartial", data);
        }

        DataTable GetPivotData()
        {
            // Four rows over two names, with dates relative to today, so the pivot always spans
            // yesterday, today and tomorrow. Name has no type and defaults to string, and the
            // integer values are converted into the decimal columns as rows are added.
            var tbl = new DataTable();
            tbl.Columns.Add("Name");
            tbl.Columns.Add("Date", typeof(DateTime));
            tbl.Columns.Add("Time", typeof(TimeSpan));
            tbl.Columns.Add("Value1", typeof(decimal));
            tbl.Columns.Add("Value2", typeof(decimal));
            tbl.Rows.Add(new object[] { "Aaa", DateTime.Today, new TimeSpan(), 7, 3 });
            tbl.Rows.Add(new object[] { "Aaa", DateTime.Today.AddDays(1), new TimeSpan(5, 14, 31), 4, 1 });
            tbl.Rows.Add(new object[] { "Bbb", DateTime.Today.AddDays(-1), new TimeSpan(2, 14, 31), 12, 6 });
            tbl.Rows.Add(new object[] { "Bbb", DateTime.Today.AddDays(1), new TimeSpan(2, 14, 31), 14, 7 });

            return tbl;
        }

    }
}
