/*
 * Implements ICacheProvider on the ASP.NET session of the current request, so each value lasts
 * only as long as that browser session. A missing key reads as null, or as 0 when read as a
 * number.
 */
using System.Web;
using System.Web.SessionState;
using CommonDLL.Object;

namespace Reports.Controllers.Cache
{
    public interface ICacheProvider
    {
        void CacheObject(CacheObject cacheObject);

        int GetObjectByKeyAsInt(string key);

        string GetObjectByKeyAsString(string key);
    }

    /// <summary>Values kept per browser session.</summary>
    public class CacheProvider : ICacheProvider
    {
        private static HttpSessionState Session => HttpContext.Current.Session;

        public void CacheObject(CacheObject cacheObject)
        {
            // A null value removes the key instead of storing null.
            if (cacheObject.Value == null)
                Session.Remove(cacheObject.Key);
            else
                Session[cacheObject.Key] = cacheObject.Value;
        }

        /// <summary>
        /// Missing or non-numeric text reads as 0; for example, "abc" gives 0.
        /// </summary>
        public int GetObjectByKeyAsInt(string key) => int.TryParse(GetObjectByKeyAsString(key), out var value) ? value : 0;

        public string GetObjectByKeyAsString(string key) => Session[key] as string;
    }
}
