using System;
using Xunit;

namespace Reports.Tests
{
    public class LoginTests
    {
        /// <summary>
        /// Unknown email, wrong password, expired user, blocked user and unlisted IP all get this
        /// same text, so every refusal test matches on it.
        /// </summary>
        private const string Refused = "Email doesnt exist or password is incorrect";

        [Fact]
        public void AdminSignsInSeesWarningThenHomeWithMenuAndSignsOut()
        {
            var site = new Site();
            Assert.Contains("The database is reachable", site.Get("/Login"));
            // The admin's sign-in lands on the Warning page rather than Home, as it does for a
            // user flagged to update the password.
            Assert.Contains("Warning", site.SignIn(Site.AdminEmail, Site.AdminPassword));
            var home = site.Get("/");
            Assert.Contains("href=\"/UserIP/Index\"", home);
            Assert.Contains(Site.AdminEmail, home);
            // After logout, both the logout page and a page that needs a session show the sign-in
            // form, so the session cookie no longer signs the client in.
            Assert.Contains("Sign in", site.Get("/Login/Logout"));
            Assert.Contains("Sign in", site.Get("/Home/Index"));
        }

        [Fact]
        public void UnknownEmailAndInvalidFormAreRefused()
        {
            var site = new Site();
            Assert.Contains(Refused, site.SignIn("nobody@test.local", "whatever"));
            // Empty fields fail form validation but must still get the refusal text rather than an
            // error page.
            Assert.Contains(Refused, site.SignIn("", ""));
        }

        [Fact]
        public void ASignedInUserWhoSignsInAgainGetsTheRefusalNotAnError()
        {
            var site = Site.NewUser(out _);
            Assert.Contains(Refused, site.SignIn("nobody@test.local", "wrong"));
            // This session still holds a signed-in cookie. A 200 shows that a second sign-in is
            // handled as a normal refusal.
            Assert.Equal(System.Net.HttpStatusCode.OK, site.LastStatus);
        }

        [Fact]
        public void ExpiredUserIsRefused()
        {
            var email = Db.Unique("expired") + "@test.local";
            Db.NewUser(email, "Secret1!", expireDate: DateTime.Today.AddDays(-1));
            Assert.Contains(Refused, new Site().SignIn(email, "Secret1!"));
        }

        [Fact]
        public void WrongPasswordIsLoggedAndThreeFailuresBlockTheUser()
        {
            var email = Db.Unique("blocked") + "@test.local";
            var id = Db.NewUser(email, "Secret1!");
            var site = new Site();
            // Each wrong password writes a failed row (Status 0) to UserLoginLog. After three,
            // even the right password is refused.
            for (var i = 0; i < 3; i++)
                Assert.Contains(Refused, site.SignIn(email, "wrong"));
            Assert.Equal(3, Db.Scalar<int>("SELECT COUNT(*) FROM UserLoginLog WHERE UserId = @id AND Status = 0", new { id }));
            Assert.Contains(Refused, site.SignIn(email, "Secret1!"));
        }

        [Fact]
        public void AnIPThatIsNotOnTheUsersListIsRefused()
        {
            var email = Db.Unique("ip") + "@test.local";
            var id = Db.NewUser(email, "Secret1!");
            // Once a user has any UserIP row, only listed addresses may sign in. The test expects
            // the site to see requests from 127.0.0.1.
            Db.Execute("INSERT INTO UserIP (UserId, IP) VALUES (@id, '192.0.2.10')", new { id });
            Assert.Contains(Refused, new Site().SignIn(email, "Secret1!"));
            Db.Execute("INSERT INTO UserIP (UserId, IP) VALUES (@id, '127.0.0.1')", new { id });
            Assert.DoesNotContain(Refused, new Site().SignIn(email, "Secret1!"));
        }

        [Fact]
        public void UpdatePasswordFlagLeadsToWarningElseHome()
        {
            var email = Db.Unique("flag") + "@test.local";
            Db.NewUser(email, "Secret1!", updatePassword: true);
            Assert.Contains("<h2>Warning</h2>", new Site().SignIn(email, "Secret1!"));
            var other = Db.Unique("plain") + "@test.local";
            Db.NewUser(other, "Secret1!");
            Assert.Contains("<h2>Home</h2>", new Site().SignIn(other, "Secret1!"));
        }
    }
}
