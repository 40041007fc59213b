/*
 * Times MVC actions without fields on the attribute: the stopwatch started before an action is
 * kept in the request's Items under the filter's own type and read back after the action runs.
 * This keeps one timing per request, and NLog's logger for this class writes the result.
 */
using System.Diagnostics;
using System.Web.Mvc;
using CommonDLL.Helper;
using NLog;

namespace Reports.Helpers
{
    /// <summary>Logs each action and its duration when Config.IsDebug is on.</summary>
    public class DebuggingFilter : ActionFilterAttribute
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        public override void OnActionExecuting(ActionExecutingContext filterContext)
        {
            // Starts on every request whatever IsDebug says, because the setting is checked only
            // in OnActionExecuted.
            filterContext.HttpContext.Items[typeof(DebuggingFilter)] = Stopwatch.StartNew();
        }

        public override void OnActionExecuted(ActionExecutedContext filterContext)
        {
            if (Config.IsDebug && filterContext.HttpContext.Items[typeof(DebuggingFilter)] is Stopwatch watch)
                Logger.Debug("{0}/{1} took {2} ms", filterContext.ActionDescriptor.ControllerDescriptor.ControllerName, filterContext.ActionDescriptor.ActionName, watch.ElapsedMilliseconds);
        }
    }
}
