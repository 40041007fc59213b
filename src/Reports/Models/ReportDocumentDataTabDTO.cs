/*
 * Pairs a record id and a report document id with the XtraReport object built for them.
 */
using DevExpress.XtraReports.UI;

namespace Reports.Models
{
    public class ReportDocumentDataTabDTO
    {
        public int RecordId { get; set; }
        public int ReportDocumentId { get; set; }
        public XtraReport Report { get; set; }
    }
}
