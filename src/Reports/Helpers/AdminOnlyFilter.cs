using System.Web.Mvc;
using BusinessLogic.Logic;
using CommonDLL.DTO;

namespace Reports.Helpers
{
    /// <summary>Runs the action for an admin only; anyone else gets the ReportError screen that the admin screens' Index shows.</summary>
    public class AdminOnlyFilter : ActionFilterAttribute
    {
        public override void OnActionExecuting(ActionExecutingContext filterContext)
        {
            if (new UserLogic().GetUserByEmail(filterContext.HttpContext.User?.Identity?.Name ?? string.Empty)?.IsUserAdmin != true)
                filterContext.Result = new ViewResult { ViewName = "ReportError", ViewData = new ViewDataDictionary(new ErrorLogDTO { Message = "User not allowed to view this screen" }) };
        }
    }
}
