// Stand-in for DevExpress ASP.NET MVC extensions and XtraReports (a commercial grid and report suite that no
// package registry serves). Only the members that the site calls: posted grid and editor values are read from
// the request, and a report's layout is plain text whose lines become labels; its document is those labels with
// the "[Name]" of each parameter replaced by the parameter's value.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Mvc;
using DevExpress.XtraReports.UI;

namespace DevExpress.Web.Mvc
{
    public static class GridViewExtension
    {
        /// <summary>The posted field of that name, converted to T; null or default when it is empty.</summary>
        public static T GetEditValue<T>(string name)
        {
            var request = HttpContext.Current.Request;
            var raw = request.Unvalidated.Form[name] ?? request.QueryString[name];
            if (string.IsNullOrEmpty(raw))
                return default(T);
            if (typeof(T) == typeof(object))
                return (T)(object)raw;
            var type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            if (type == typeof(bool))
                raw = raw.Split(',')[0]; // a checked box posts "true,false"
            return (T)Convert.ChangeType(raw, type);
        }
    }

    public static class EditorExtension
    {
        public static T GetValue<T>(string name) => GridViewExtension.GetEditValue<T>(name);
    }

    public static class DocumentViewerExtension
    {
        public static ActionResult ExportTo(XtraReport report) =>
            new FileContentResult(Encoding.UTF8.GetBytes(report.DocumentText), "text/plain") { FileDownloadName = report.Name + ".txt" };
    }
}

namespace DevExpress.XtraReports.UI
{
    public enum BandKind
    {
        TopMargin,
        Detail,
        BottomMargin
    }

    public class XRLabel
    {
        public float LeftF { get; set; }
        public float TopF { get; set; }
        public float WidthF { get; set; }
        public bool AutoWidth { get; set; }
        public bool KeepTogether { get; set; }
        public string Text { get; set; }
    }

    public class Band
    {
        protected Band(BandKind kind) => Kind = kind;
        public BandKind Kind { get; }
        public List<XRLabel> Controls { get; } = new List<XRLabel>();
    }

    public class TopMarginBand : Band
    {
        public TopMarginBand() : base(BandKind.TopMargin) { }
    }

    public class DetailBand : Band
    {
        public DetailBand() : base(BandKind.Detail) { }
    }

    public class BottomMarginBand : Band
    {
        public BottomMarginBand() : base(BandKind.BottomMargin) { }
    }

    public class BandCollection : List<Band>
    {
        public Band this[BandKind kind] => Find(band => band.Kind == kind);
    }

    public class XtraReport
    {
        public string Name { get; set; } = "Report";
        public BandCollection Bands { get; } = new BandCollection();
        public Dictionary<string, object> Parameters { get; } = new Dictionary<string, object>();
        public string DocumentText { get; private set; } = string.Empty;

        public static XtraReport FromStream(Stream stream, bool loadUserTypes)
        {
            var report = new XtraReport();
            var detail = new DetailBand();
            report.Bands.Add(detail);
            foreach (var line in new StreamReader(stream).ReadToEnd().Split('\n').Select(l => l.TrimEnd('\r')).Where(l => l.Trim().Length > 0))
                detail.Controls.Add(new XRLabel { Text = line });
            return report;
        }

        public void CreateDocument() =>
            DocumentText = string.Join("\n", Bands.SelectMany(band => band.Controls)
                .Select(label => Parameters.Aggregate(label.Text, (text, parameter) => text.Replace("[" + parameter.Key + "]", Convert.ToString(parameter.Value)))));
    }
}
