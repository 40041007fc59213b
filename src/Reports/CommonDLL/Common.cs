/*
 * Shared small pieces: the login status values stored in UserLoginLog, the key and value pair and
 * key names used for per-session values, and generic result wrappers. It also holds switches read
 * from appSettings, the password transform, and helpers that turn null or text into default
 * values.
 */
using System;
using System.Configuration;
using System.Security.Cryptography;
using System.Text;

namespace CommonDLL.Enums
{
    public enum EnumUserLogin
    {
        /// <summary>
        /// Dapper stores these as their numbers, so Failed is 0 and Success is 1 in
        /// UserLoginLog.Status.
        /// </summary>
        Failed = 0,
        Success = 1
    }
}

namespace CommonDLL.Model
{
    public class UserRole
    {
        public int Id { get; set; }
    }

    public class DashboardRole
    {
        public int Id { get; set; }
    }
}

namespace CommonDLL.Object
{
    public class CacheObject
    {
        public string Key { get; set; }
        public string Value { get; set; }
    }

    /// <summary>
    /// Key names passed to the session cache through BaseController.DoCache and CacheProvider.
    /// </summary>
    public static class CacheVariable
    {
        public const string CachedEditedUser = "CachedEditedUser";
        public const string PasswordChangeCount = "PasswordChangeCount";
        public const string HomeDashboardId = "HomeDashboardId";
        public const string CacheReportId = "CacheReportId";
        public const string CachedEditedReport = "CachedEditedReport";
        public const string CachedEditedSubReport = "CachedEditedSubReport";
        public const string CachedEditedVerticalReport = "CachedEditedVerticalReport";
        public const string CachedVerticalReportId = "CachedVerticalReportId";
        public const string CachDashboardEditedId = "CachDashboardEditedId";
        public const string CacheDashboardApiId = "CacheDashboardApiId";
    }
}

namespace CommonDLL.SessionCheck
{
    public class SessionReturnResult<T>
    {
        public SessionReturnResult(T value) => Value = value;
        public T Value { get; }
    }

    public class SessionReturnResult<T, TMessage> : SessionReturnResult<T>
    {
        public SessionReturnResult(T value, TMessage message) : base(value) => Message = message;
        public TMessage Message { get; }
    }
}

namespace CommonDLL.Helper
{
    public static class Config
    {
        /// <summary>
        /// A missing or unparsable setting reads as false, and both settings are read again on each
        /// call.
        /// </summary>
        public static bool DemoMode => bool.TryParse(ConfigurationManager.AppSettings["DemoMode"], out var on) && on;
        public static bool IsDebug => bool.TryParse(ConfigurationManager.AppSettings["IsDebug"], out var on) && on;
    }

    public static class Crypto
    {
        /// <summary>
        /// A null input is treated as empty text. The result is the Base64 form of a SHA-256
        /// digest, always 44 characters long, and equal inputs give equal outputs, which lets
        /// UserLogic compare the value in SQL.
        /// </summary>
        public static string Encrypt(string text)
        {
            using (var sha = SHA256.Create())
                return Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(text ?? string.Empty)));
        }
    }

    public static class IntHelper
    {
        public static int GetDefaultInt(int? value) => value ?? 0;
    }

    public static class BoolHelper
    {
        public static bool GetBoolValueOrDefault(this bool? value) => value ?? false;
    }

    public static class DefaultValues
    {
        public static object GetValueOrDefaultByType(string value, string type)
        {
            // The type name is matched case-insensitively, and a null type falls through to the
            // default branch. For example, ("12x", "INT") gives 0, ("True", "bit") gives 1, an
            // unparsable date gives today, and any other type returns the text itself, or empty
            // text for null.
            switch (type?.ToLower())
            {
                case "int": return int.TryParse(value, out var i) ? i : 0;
                case "bit": return value == "1" || value?.ToLower() == "true" ? 1 : 0;
                case "datetime": return DateTime.TryParse(value, out var d) ? d : DateTime.Today;
                default: return value ?? string.Empty;
            }
        }
    }
}
