// Stand-in for Stimulsoft Reports and Dashboards (a commercial report engine with a web viewer and designer that
// no package registry serves). Only the members that the site calls: a report is its name, its layout (text) and
// its variables; packing round-trips the layout (gzip + base64); the viewer and designer show the report's name,
// layout and variables, and the designer's save and preview take the layout posted to them as "layout".
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Mvc;

namespace Stimulsoft.Report
{
    public class StiDictionary
    {
        public Dictionary<string, string> Variables { get; } = new Dictionary<string, string>();
    }

    public class StiReport
    {
        public string ReportName { get; set; } = "Dashboard";
        public string Layout { get; set; } = string.Empty;
        public StiDictionary Dictionary { get; } = new StiDictionary();

        public static StiReport CreateNewDashboard() => new StiReport();

        public void Load(string path) => Layout = File.ReadAllText(path);

        public void Load(byte[] bytes) => Layout = Encoding.UTF8.GetString(bytes);

        public void LoadPackedReportFromString(string packed)
        {
            if (string.IsNullOrEmpty(packed))
                return;
            using (var zip = new GZipStream(new MemoryStream(Convert.FromBase64String(packed)), CompressionMode.Decompress))
            using (var reader = new StreamReader(zip, Encoding.UTF8))
                Layout = reader.ReadToEnd();
        }

        public string SavePackedReportToString()
        {
            var packed = new MemoryStream();
            using (var zip = new GZipStream(packed, CompressionMode.Compress))
            {
                var bytes = Encoding.UTF8.GetBytes(Layout);
                zip.Write(bytes, 0, bytes.Length);
            }
            return Convert.ToBase64String(packed.ToArray());
        }
    }
}

namespace Stimulsoft.Report.Mvc
{
    public static class StiMvcViewer
    {
        public static ActionResult GetReportResult(StiReport report) => Html(report == null ? "<p>No dashboard</p>" :
            "<div class=\"sti-viewer\"><h3>" + Encode(report.ReportName) + "</h3><pre>" + Encode(report.Layout) + "</pre>" + Variables(report) + "</div>");

        public static ActionResult ViewerEventResult() => new EmptyResult();

        internal static ContentResult Html(string html) => new ContentResult { Content = html, ContentType = "text/html" };

        internal static string Encode(string text) => HttpUtility.HtmlEncode(text);

        internal static string Variables(StiReport report) =>
            "<dl>" + string.Concat(report.Dictionary.Variables.Select(v => "<dt>" + Encode(v.Key) + "</dt><dd>" + Encode(v.Value) + "</dd>")) + "</dl>";
    }

    public static class StiMvcDesigner
    {
        public static ActionResult GetReportResult(StiReport report) => StiMvcViewer.Html(
            "<div class=\"sti-designer\"><h3>" + StiMvcViewer.Encode(report.ReportName) + "</h3><textarea name=\"layout\" rows=\"12\" cols=\"80\">" + StiMvcViewer.Encode(report.Layout) + "</textarea>" + StiMvcViewer.Variables(report) + "</div>");

        public static ActionResult PreviewReportResult(StiReport report) => StiMvcViewer.GetReportResult(report);

        public static StiReport GetActionReportObject() => GetReportObject();

        public static StiReport GetReportObject() => new StiReport { Layout = HttpContext.Current.Request.Unvalidated.Form["layout"] ?? string.Empty };

        public static ActionResult DesignerEventResult() => new EmptyResult();

        public static ActionResult SaveReportResult(string message) => StiMvcViewer.Html(StiMvcViewer.Encode(message));
    }
}
