using System;
using System.Web.Mvc;
using System.Web.Security;
using BusinessLogic.Logic;
using CommonDLL.DTO;
using CommonDLL.Object;
using Reports.Controllers.Cache;

namespace Reports.Base.BaseController
{
    public class BaseController : Controller
    {
        protected readonly UserLogic userlogic = new UserLogic();

        public BaseController(ICacheProvider cacheProvider)
        {
            Cache = cacheProvider;
        }

        protected ICacheProvider Cache { get; }

        /// <summary>The signed-in user, loaded by the email that forms sign-in holds.</summary>
        protected UserDTO GetUserInfo() =>
            userlogic.GetUserByEmail(User?.Identity?.Name ?? string.Empty) ?? throw new Exception("The signed-in user could not be found");

        protected int GetUserIdOrDefault() => userlogic.GetUserByEmail(User?.Identity?.Name ?? string.Empty)?.Id ?? 0;

        protected void LogUserOut()
        {
            FormsAuthentication.SignOut();
            Session.Abandon();
        }

        /// <summary>Keeps the value under the key for this browser session; no value clears the key.</summary>
        protected void DoCache(string key, string value = null) => Cache.CacheObject(new CacheObject { Key = key, Value = value });
    }
}
