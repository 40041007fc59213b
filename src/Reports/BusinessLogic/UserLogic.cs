/*
 * Manages users and the rows attached to them: roles, allowed IP addresses, login history and
 * passwords. It also handles roles themselves, the menu built for a user, a database reachability
 * check and the error log. Each method sends one SQL text, sometimes a batch of statements,
 * through Database. UpdatePassword and ChangeAnotherPersonsPassword compare passwords inside SQL
 * by passing the Crypto.Encrypt form of the typed text, and no query here selects the Password
 * column. Login counting depends on the order of UserLoginLog ids, because a successful login
 * starts the count of later attempts over.
 */
using System;
using System.Collections.Generic;
using CommonDLL.DTO;
using CommonDLL.Enums;
using CommonDLL.Helper;
using DatabaseDLL.Repository;

namespace BusinessLogic.Logic
{
    public class UserLogic
    {
        /// <summary>
        /// Password is left out of this list, so a UserDTO loaded here never carries it.
        /// </summary>
        private const string Columns = "Id, UserCaption, FirstName, LastName, Email, ExpireDate, IsAdmin, UpdatePassword";

        public List<UserDTO> GetAll(int userId) => Database.Query<UserDTO>($"SELECT {Columns} FROM `User` ORDER BY Id");

        /// <summary>
        /// Returns null when no user has that email; BaseController turns that into an exception in
        /// GetUserInfo and into id 0 in GetUserIdOrDefault.
        /// </summary>
        public UserDTO GetUserByEmail(string email) => Database.First<UserDTO>($"SELECT {Columns} FROM `User` WHERE Email = @email", new { email });

        /// <summary>
        /// A new user always starts with UpdatePassword set to 1.
        /// </summary>
        public void Add(string userCaption, string firstName, string lastName, string password, string email, DateTime? expireDate, bool isAdmin, int modifiedBy) =>
            Database.Execute("INSERT INTO `User` (UserCaption, FirstName, LastName, Password, Email, ExpireDate, IsAdmin, UpdatePassword, ModifiedBy) VALUES (@userCaption, @firstName, @lastName, @password, @email, @expireDate, @isAdmin, 1, @modifiedBy)",
                new { userCaption, firstName, lastName, password, email, expireDate, isAdmin, modifiedBy });

        public void Update(int id, string userCaption, string firstName, string lastName, string email, DateTime? expireDate, bool isAdmin, int modifiedBy) =>
            Database.Execute("UPDATE `User` SET UserCaption = @userCaption, FirstName = @firstName, LastName = @lastName, Email = @email, ExpireDate = @expireDate, IsAdmin = @isAdmin, ModifiedBy = @modifiedBy WHERE Id = @id",
                new { id, userCaption, firstName, lastName, email, expireDate, isAdmin, modifiedBy });

        /// <summary>
        /// UserRole and UserIP rows are removed before the user row in the same batch, so none
        /// still refers to the removed id.
        /// </summary>
        public void Delete(int id, int modifiedBy) =>
            Database.Execute("DELETE FROM UserRole WHERE UserId = @id; DELETE FROM UserIP WHERE UserId = @id; DELETE FROM `User` WHERE Id = @id", new { id });

        public void UpdatePassword(int id, string oldPassword, string newPassword, int modifiedBy)
        {
            // The old password is part of the WHERE clause, so a wrong one matches no row and
            // Execute reports 0 changed rows. The same happens when no user has this id. A match
            // also clears UpdatePassword.
            var changed = Database.Execute("UPDATE `User` SET Password = @newPassword, UpdatePassword = 0, ModifiedBy = @modifiedBy WHERE Id = @id AND Password = @oldPassword",
                new { id, oldPassword = Crypto.Encrypt(oldPassword), newPassword = Crypto.Encrypt(newPassword), modifiedBy });
            if (changed == 0)
                throw new Exception("The old password is not correct");
        }

        public List<PasswordDTO> GetUserForPasswords(int userId) => Database.Query<PasswordDTO>("SELECT Id, Email, UserCaption FROM `User` ORDER BY Id");

        public void ChangeAnotherPersonsPassword(int id, string newPassword, string confirmPassword, string yourPassword, int modifiedBy)
        {
            // The cheapest check runs first: a new password "abc" with confirmation "abd" fails
            // here before the database is queried.
            if (string.IsNullOrEmpty(newPassword) || newPassword != confirmPassword)
                throw new Exception("The new password and its confirmation do not match");
            // The caller's own password, looked up under modifiedBy, must match before another
            // user's password may change.
            if (Database.First<int>("SELECT COUNT(*) FROM `User` WHERE Id = @modifiedBy AND Password = @yourPassword", new { modifiedBy, yourPassword = Crypto.Encrypt(yourPassword) }) == 0)
                throw new Exception("Your password is not correct");
            // Unlike UpdatePassword, this sets UpdatePassword to 1, which flags the target user to
            // choose a new password.
            Database.Execute("UPDATE `User` SET Password = @newPassword, UpdatePassword = 1, ModifiedBy = @modifiedBy WHERE Id = @id", new { id, newPassword = Crypto.Encrypt(newPassword), modifiedBy });
        }
    }

    public class UserLoginLogic
    {
        /// <summary>
        /// Returns the id and email only when a row matches both the id and the Password value, and
        /// null otherwise. Password is not selected, so it stays null on the result.
        /// </summary>
        public LoginDTO UserLogin(int userId, string password) =>
            Database.First<LoginDTO>("SELECT Id, Email FROM `User` WHERE Id = @userId AND Password = @password", new { userId, password });

        public LoginDTO GetByUserId(int userId) => Database.First<LoginDTO>("SELECT Id, Email FROM `User` WHERE Id = @userId", new { userId });
    }

    public class UserLoginLogLogic
    {
        /// <summary>
        /// LEFT JOIN keeps log rows whose user no longer exists; their Email is null.
        /// </summary>
        private const string Select = "SELECT l.Id, l.UserId, u.Email, l.IP, l.Status, l.CreatedDate FROM UserLoginLog l LEFT JOIN `User` u ON u.Id = l.UserId";

        /// <summary>
        /// Counts rows with the given status that come after the user's latest Success, treating
        /// ids as insert order. IFNULL makes it count all rows when the user never succeeded. For
        /// example, ids 3 Failed, 5 Success, 7 Failed and 9 Failed give 2 for Failed.
        /// </summary>
        public int GetUserLoginAttemptsCount(int userId, EnumUserLogin status) =>
            Database.First<int>("SELECT COUNT(*) FROM UserLoginLog WHERE UserId = @userId AND Status = @status AND Id > IFNULL((SELECT MAX(Id) FROM UserLoginLog WHERE UserId = @userId AND Status = @success), 0)",
                new { userId, status, success = EnumUserLogin.Success });

        /// <summary>
        /// CreatedDate comes from the database server's clock through NOW(), not from the web
        /// server.
        /// </summary>
        public void AddLoginAttempts(int userId, string ip, EnumUserLogin status) =>
            Database.Execute("INSERT INTO UserLoginLog (UserId, IP, Status, CreatedDate) VALUES (@userId, @ip, @status, NOW())", new { userId, ip, status });

        public List<UserLoginDTO> GetUserLogins(int userId) => Database.Query<UserLoginDTO>(Select + " WHERE l.UserId = @userId ORDER BY l.Id DESC", new { userId });

        public List<UserLoginDTO> GetAll() => Database.Query<UserLoginDTO>(Select + " ORDER BY l.Id DESC");

        public void Delete(int id) => Database.Execute("DELETE FROM UserLoginLog WHERE Id = @id", new { id });

        /// <summary>
        /// Without an id, this empties the whole log.
        /// </summary>
        public void Delete() => Database.Execute("DELETE FROM UserLoginLog");
    }

    public class UserIPLogic
    {
        /// <summary>
        /// The inner JOIN drops any IP row whose user is missing.
        /// </summary>
        private const string Select = "SELECT i.Id, i.UserId, u.Email, i.IP FROM UserIP i JOIN `User` u ON u.Id = i.UserId";

        public List<UserIPDTO> GetByUserId(int userId) => Database.Query<UserIPDTO>(Select + " WHERE i.UserId = @userId ORDER BY i.Id", new { userId });

        public List<UserIPDTO> GetAll() => Database.Query<UserIPDTO>(Select + " ORDER BY i.Id");

        public void Add(int userId, string ip, int modifiedBy) =>
            Database.Execute("INSERT INTO UserIP (UserId, IP, ModifiedBy) VALUES (@userId, @ip, @modifiedBy)", new { userId, ip, modifiedBy });

        public void Delete(int id) => Database.Execute("DELETE FROM UserIP WHERE Id = @id", new { id });
    }

    public class UserRoleLogic
    {
        private const string Select = "SELECT ur.Id, ur.UserId, ur.RoleId, u.Email, r.Name AS RoleName FROM UserRole ur JOIN `User` u ON u.Id = ur.UserId JOIN Role r ON r.Id = ur.RoleId";

        public List<UserRoleDTO> GetByUserId(int userId) => Database.Query<UserRoleDTO>(Select + " WHERE ur.UserId = @userId ORDER BY ur.Id", new { userId });

        public List<UserRoleDTO> GetAll() => Database.Query<UserRoleDTO>(Select + " ORDER BY ur.Id");

        public void Add(int userId, int roleId, int modifiedBy) =>
            Database.Execute("INSERT INTO UserRole (UserId, RoleId, ModifiedBy) VALUES (@userId, @roleId, @modifiedBy)", new { userId, roleId, modifiedBy });

        public void Delete(int id) => Database.Execute("DELETE FROM UserRole WHERE Id = @id", new { id });
    }

    public class RoleLogic
    {
        public List<RoleDTO> GetAll() => Database.Query<RoleDTO>("SELECT Id, Name FROM Role ORDER BY Name");

        public void Add(string name, int modifiedBy) => Database.Execute("INSERT INTO Role (Name, ModifiedBy) VALUES (@name, @modifiedBy)", new { name, modifiedBy });

        public void Update(int id, string name, int modifiedBy) => Database.Execute("UPDATE Role SET Name = @name, ModifiedBy = @modifiedBy WHERE Id = @id", new { id, name, modifiedBy });

        /// <summary>
        /// Every link from the role to users, reports, vertical reports and dashboards is deleted
        /// before the role row itself, all in one batch.
        /// </summary>
        public void Delete(int id, int modifiedBy) =>
            Database.Execute("DELETE FROM UserRole WHERE RoleId = @id; DELETE FROM ReportRole WHERE RoleId = @id; DELETE FROM VerticalReportRole WHERE RoleId = @id; DELETE FROM DashboardRole WHERE RoleId = @id; DELETE FROM Role WHERE Id = @id", new { id });
    }

    public class MenuLogic
    {
        /// <summary>
        /// Menu rows marked IsAdminOnly appear only when this user's IsAdmin is set. After them
        /// comes one entry for each active report and vertical report, filtered by the RoleFilter
        /// text of ReportLogic and VerticalReportLogic. Each entry's Url is built from the record
        /// id, so report id 7 gives /ReportData/Index/7. UNION ALL keeps every row and applies no
        /// overall sort.
        /// </summary>
        public List<SubMenuDTO> GetByUserId(int userId) => Database.Query<SubMenuDTO>(
            "SELECT Name, Url FROM Menu WHERE IsAdminOnly = 0 OR EXISTS (SELECT 1 FROM `User` WHERE Id = @userId AND IsAdmin)" +
            " UNION ALL SELECT Name, CONCAT('/ReportData/Index/', Id) FROM Report WHERE IsActive AND " + ReportLogic.RoleFilter +
            " UNION ALL SELECT Name, CONCAT('/VerticalReportData/Index/', Id) FROM VerticalReport WHERE IsActive AND " + VerticalReportLogic.RoleFilter, new { userId });
    }

    public class TestConnectionLogic
    {
        /// <summary>
        /// Any exception from opening the connection or running the query becomes a false result
        /// carrying the message, so callers receive no exception.
        /// </summary>
        public (bool, string) IsServerConnected()
        {
            try
            {
                Database.First<int>("SELECT 1");
                return (true, null);
            }
            catch (Exception ex)
            {
                return (false, "The database is not reachable: " + ex.Message);
            }
        }
    }

    public class ErrorLogLogic
    {
        /// <summary>
        /// Newest first, by descending id.
        /// </summary>
        public List<ErrorLogDTO> GetAll() => Database.Query<ErrorLogDTO>("SELECT Id, UserId, ScreenName, Message, StackTrace, CreatedDate FROM ErrorLog ORDER BY Id DESC");

        public void Delete(int id) => Database.Execute("DELETE FROM ErrorLog WHERE Id = @id", new { id });

        public void DeleteAll() => Database.Execute("DELETE FROM ErrorLog");
    }
}
