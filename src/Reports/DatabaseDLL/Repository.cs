/*
 * Runs SQL through Dapper on MySQL, opening a new connection from the "Reports" connection string
 * for each call and disposing it when the call returns.
 */
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using Dapper;
using MySqlConnector;

namespace DatabaseDLL.Repository
{
    public static class Database
    {
        public static MySqlConnection Open() => new MySqlConnection(ConfigurationManager.ConnectionStrings["Reports"].ConnectionString);

        public static List<T> Query<T>(string sql, object parameters = null)
        {
            // ToList hands callers a List, and all rows are read while the connection is still
            // open.
            using (var connection = Open())
                return connection.Query<T>(sql, parameters).ToList();
        }

        public static T First<T>(string sql, object parameters = null)
        {
            // When no row comes back, this returns the type's default: null for DTOs and 0 for
            // int.
            using (var connection = Open())
                return connection.QueryFirstOrDefault<T>(sql, parameters);
        }

        public static int Execute(string sql, object parameters = null)
        {
            // Returns the affected row count, which UserLogic.UpdatePassword checks for 0.
            using (var connection = Open())
                return connection.Execute(sql, parameters);
        }
    }

    public static class ErrorLogRepository
    {
        public static int CaptureErrorLog(int userId, string screenName, string message, string stackTrace = null)
        {
            return Database.Execute("INSERT INTO ErrorLog (UserId, ScreenName, Message, StackTrace, CreatedDate) VALUES (@userId, @screenName, @message, @stackTrace, NOW())",
                new { userId, screenName, message, stackTrace });
        }
    }
}
