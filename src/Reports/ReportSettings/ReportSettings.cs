/*
 * Prepares report objects before display: a Stimulsoft dashboard is loaded from its stored text
 * and given its user, and a DevExpress report receives a parameter value.
 */
using BusinessLogic.Logic;
using DevExpress.XtraReports.UI;
using Stimulsoft.Report;

namespace ReportSettings
{
    public static class DashboardSettings
    {
        public static StiReport GetDashboard(int dashboardId, int userId)
        {
            var report = StiReport.CreateNewDashboard();
            // For an unknown id, GetById returns an empty DashboardDTO, so the text passed here is
            // null.
            report.LoadPackedReportFromString(new DashboardLogic().GetById(dashboardId, userId).Dashboard);
            Settings(report, userId);
            return report;
        }

        /// <summary>Gives the dashboard the user it is shown for.</summary>
        public static void Settings(StiReport report, int userId) => report.Dictionary.Variables["UserId"] = userId.ToString();
    }

    public static class XtraReportSettings
    {
        /// <summary>
        /// The indexer adds the name when it is missing and replaces its value otherwise.
        /// </summary>
        public static void Settings(XtraReport report, string name, object value) => report.Parameters[name] = value;
    }
}
