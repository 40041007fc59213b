/*
 * Provides the helpers every test uses. Site wraps an HttpClient with its own cookie container, so
 * each instance is an independent browser session. SignIn reads the anti-forgery token from the
 * login page and posts it with the credentials, while Get and Post block on the request and return
 * the body. Db opens a new MySQL connection for each call through Dapper and inserts users
 * directly, with passwords encrypted by Crypto.Encrypt. The assembly attribute turns off parallel
 * test runs, so the tests take turns on the one site and database.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using CommonDLL.Helper;
using Dapper;
using MySqlConnector;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Reports.Tests
{
    /// <summary>One browser session against the running site (started by scripts/test).</summary>
    public class Site
    {
        public const string AdminEmail = "admin@reports.local";
        public const string AdminPassword = "Admin123!";
        /// <summary>
        /// The REPORTS_URL environment variable overrides the local default.
        /// </summary>
        private static readonly string Url = Environment.GetEnvironmentVariable("REPORTS_URL") ?? "http://127.0.0.1:8180";
        private readonly HttpClient client;

        public Site()
        {
            // The cookie container keeps the sign-in cookie between requests. Redirects are
            // followed, so a post that redirects returns the final page, such as the home page
            // after a sign-in.
            client = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer(), AllowAutoRedirect = true }) { BaseAddress = new Uri(Url) };
        }

        public static Site Admin()
        {
            var site = new Site();
            // The result of the sign-in is not checked; a failed sign-in only shows up in later
            // assertions.
            site.SignIn(AdminEmail, AdminPassword);
            return site;
        }

        /// <summary>A new signed-in user with a known password, for tests that must not touch the admin.</summary>
        public static Site NewUser(out int userId, bool isAdmin = false)
        {
            var email = Db.Unique("user") + "@test.local";
            // Every user made here shares the password "Secret1!", which the password tests rely
            // on.
            userId = Db.NewUser(email, "Secret1!", isAdmin);
            var site = new Site();
            site.SignIn(email, "Secret1!");
            return site;
        }

        public HttpStatusCode LastStatus { get; private set; }

        /// <summary>
        /// Blocking on Result keeps the tests synchronous.
        /// </summary>
        public string Get(string path) => Read(client.GetAsync(path).Result);

        public string Post(string path, params (string Name, string Value)[] form) =>
            Read(client.PostAsync(path, new FormUrlEncodedContent(form.Select(f => new KeyValuePair<string, string>(f.Name, f.Value)))).Result);

        public string SignIn(string email, string password)
        {
            var page = Get("/Login");
            // The token is lifted with a regex on the rendered hidden field. If the pattern does
            // not match, the group value is empty and is posted as it is.
            var token = Regex.Match(page, "name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]*)\"").Groups[1].Value;
            return Post("/Login", ("__RequestVerificationToken", token), ("Email", email), ("Password", password));
        }

        private string Read(HttpResponseMessage response)
        {
            LastStatus = response.StatusCode;
            // The body is read whatever the status, so tests can assert on the text of error and
            // refusal pages.
            return response.Content.ReadAsStringAsync().Result;
        }
    }

    /// <summary>Direct access to the site's database, to set up what a test needs.</summary>
    public static class Db
    {
        private const string ConnectionString = "Server=127.0.0.1;Port=3306;Database=reports;User ID=reports;Password=reports_pw;SslMode=None";

        /// <summary>
        /// The "N" format gives 32 hex digits without hyphens, and ten of them are kept. For
        /// example, "rep" yields a 13-character name.
        /// </summary>
        public static string Unique(string prefix) => prefix + Guid.NewGuid().ToString("N").Substring(0, 10);

        /// <summary>
        /// Each call opens and disposes its own connection. A multi-statement string therefore runs
        /// on a single connection, which the LAST_INSERT_ID batches need.
        /// </summary>
        public static int Execute(string sql, object parameters = null)
        {
            using (var connection = new MySqlConnection(ConnectionString))
                return connection.Execute(sql, parameters);
        }

        public static T Scalar<T>(string sql, object parameters = null)
        {
            using (var connection = new MySqlConnection(ConnectionString))
                return connection.ExecuteScalar<T>(sql, parameters);
        }

        /// <summary>
        /// The caption is set to the email, and the new Id comes back through LAST_INSERT_ID in the
        /// same batch.
        /// </summary>
        public static int NewUser(string email, string password, bool isAdmin = false, DateTime? expireDate = null, bool updatePassword = false) =>
            Scalar<int>("INSERT INTO `User` (UserCaption, Email, Password, IsAdmin, ExpireDate, UpdatePassword) VALUES (@email, @email, @password, @isAdmin, @expireDate, @updatePassword); SELECT LAST_INSERT_ID();",
                new { email, password = Crypto.Encrypt(password), isAdmin, expireDate, updatePassword });
    }
}
