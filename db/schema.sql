-- Reports schema for MariaDB; safe to apply more than once (as root).
CREATE DATABASE IF NOT EXISTS reports CHARACTER SET utf8mb4;
CREATE USER IF NOT EXISTS 'reports'@'127.0.0.1' IDENTIFIED BY 'reports_pw';
CREATE USER IF NOT EXISTS 'reports'@'localhost' IDENTIFIED BY 'reports_pw';
GRANT ALL PRIVILEGES ON reports.* TO 'reports'@'127.0.0.1', 'reports'@'localhost';
GRANT SELECT ON mysql.proc TO 'reports'@'127.0.0.1', 'reports'@'localhost';
USE reports;

CREATE TABLE IF NOT EXISTS `User` (Id INT AUTO_INCREMENT PRIMARY KEY, UserCaption VARCHAR(100), FirstName VARCHAR(100), LastName VARCHAR(100),
  Email VARCHAR(200) NOT NULL UNIQUE, Password VARCHAR(100) NOT NULL, ExpireDate DATE NULL, IsAdmin BOOL NOT NULL DEFAULT 0,
  UpdatePassword BOOL NOT NULL DEFAULT 1, ModifiedBy INT);
CREATE TABLE IF NOT EXISTS UserLoginLog (Id INT AUTO_INCREMENT PRIMARY KEY, UserId INT NOT NULL, IP VARCHAR(64), Status INT NOT NULL, CreatedDate DATETIME NOT NULL);
CREATE TABLE IF NOT EXISTS UserIP (Id INT AUTO_INCREMENT PRIMARY KEY, UserId INT NOT NULL, IP VARCHAR(64) NOT NULL, ModifiedBy INT);
CREATE TABLE IF NOT EXISTS Role (Id INT AUTO_INCREMENT PRIMARY KEY, Name VARCHAR(100) NOT NULL UNIQUE, ModifiedBy INT);
CREATE TABLE IF NOT EXISTS UserRole (Id INT AUTO_INCREMENT PRIMARY KEY, UserId INT NOT NULL, RoleId INT NOT NULL, ModifiedBy INT, UNIQUE (UserId, RoleId));
CREATE TABLE IF NOT EXISTS Menu (Id INT AUTO_INCREMENT PRIMARY KEY, Name VARCHAR(100) NOT NULL, Url VARCHAR(200) NOT NULL UNIQUE, IsAdminOnly BOOL NOT NULL);
CREATE TABLE IF NOT EXISTS ErrorLog (Id INT AUTO_INCREMENT PRIMARY KEY, UserId INT, ScreenName VARCHAR(100), Message TEXT, StackTrace TEXT, CreatedDate DATETIME NOT NULL);

CREATE TABLE IF NOT EXISTS Report (Id INT AUTO_INCREMENT PRIMARY KEY, Name VARCHAR(200) NOT NULL, StoredProcedure VARCHAR(64) NOT NULL, IsActive BOOL NOT NULL,
  AddStoredProcedure VARCHAR(64), EditStoredProcedure VARCHAR(64), DeleteStoredProcedure VARCHAR(64), IsDataExportAllowed BOOL NOT NULL,
  RowsPerPage INT NOT NULL, SQLTimeout INT NOT NULL, ShowSubReportAsPopup BOOL NOT NULL, ModifiedBy INT);
CREATE TABLE IF NOT EXISTS ReportRole (Id INT AUTO_INCREMENT PRIMARY KEY, ReportId INT NOT NULL, RoleId INT NOT NULL, ModifiedBy INT, UNIQUE (ReportId, RoleId));
CREATE TABLE IF NOT EXISTS ReportDropDownColumn (Id INT AUTO_INCREMENT PRIMARY KEY, ReportId INT NOT NULL, `Column` VARCHAR(64) NOT NULL, StoredProcedure VARCHAR(64) NOT NULL, ModifiedBy INT);
CREATE TABLE IF NOT EXISTS ReportColumnRename (Id INT AUTO_INCREMENT PRIMARY KEY, ReportId INT NOT NULL, `Column` VARCHAR(64) NOT NULL, RenamedTo VARCHAR(100) NOT NULL);
CREATE TABLE IF NOT EXISTS SubReport (Id INT AUTO_INCREMENT PRIMARY KEY, Name VARCHAR(200) NOT NULL, StoredProcedure VARCHAR(64) NOT NULL, IsActive BOOL NOT NULL,
  AddStoredProcedure VARCHAR(64), EditStoredProcedure VARCHAR(64), DeleteStoredProcedure VARCHAR(64), IsDataExportAllowed BOOL NOT NULL,
  RowsPerPage INT NOT NULL, SQLTimeout INT NOT NULL, ModifiedBy INT);
CREATE TABLE IF NOT EXISTS Report_SubReport (Id INT AUTO_INCREMENT PRIMARY KEY, ReportId INT NOT NULL, SubReportId INT NOT NULL, ModifiedBy INT);
CREATE TABLE IF NOT EXISTS SubReportDropDownColumn (Id INT AUTO_INCREMENT PRIMARY KEY, SubReportId INT NOT NULL, `Column` VARCHAR(64) NOT NULL, StoredProcedure VARCHAR(64) NOT NULL, ModifiedBy INT);
CREATE TABLE IF NOT EXISTS SubReportColumnRename (Id INT AUTO_INCREMENT PRIMARY KEY, SubReportId INT NOT NULL, `Column` VARCHAR(64) NOT NULL, RenamedTo VARCHAR(100) NOT NULL);
CREATE TABLE IF NOT EXISTS ReportDocument (Id INT AUTO_INCREMENT PRIMARY KEY, Name VARCHAR(200) NOT NULL, Layout LONGBLOB);
CREATE TABLE IF NOT EXISTS Report_ReportDocument (Id INT AUTO_INCREMENT PRIMARY KEY, ReportId INT NOT NULL, ReportDocumentId INT NOT NULL, ModifiedBy INT);
CREATE TABLE IF NOT EXISTS VerticalReport (Id INT AUTO_INCREMENT PRIMARY KEY, Name VARCHAR(200) NOT NULL, StoredProcedure VARCHAR(64) NOT NULL, IsActive BOOL NOT NULL,
  RowsPerPage INT NOT NULL, SQLTimeout INT NOT NULL, ModifiedBy INT);
CREATE TABLE IF NOT EXISTS VerticalReportRole (Id INT AUTO_INCREMENT PRIMARY KEY, VerticalReportId INT NOT NULL, RoleId INT NOT NULL, ModifiedBy INT, UNIQUE (VerticalReportId, RoleId));

CREATE TABLE IF NOT EXISTS Dashboard (Id INT AUTO_INCREMENT PRIMARY KEY, Name VARCHAR(200) NOT NULL, Dashboard LONGTEXT, IsActive BOOL NOT NULL, IsLocked BOOL NOT NULL DEFAULT 0, ModifiedBy INT);
CREATE TABLE IF NOT EXISTS DashboardRole (Id INT AUTO_INCREMENT PRIMARY KEY, DashboardId INT NOT NULL, RoleId INT NOT NULL, CanEdit BOOL NOT NULL, ModifiedBy INT, UNIQUE (DashboardId, RoleId));
CREATE TABLE IF NOT EXISTS DashboardApiToken (Id INT AUTO_INCREMENT PRIMARY KEY, DashboardId INT NOT NULL, Token VARCHAR(200) NOT NULL, MaximumViewTimes INT NULL,
  CurrentViewTimes INT NOT NULL DEFAULT 0, ExpireDateTime DATETIME NOT NULL, IP VARCHAR(64), ImpersonateUserId INT NULL, ModifiedBy INT);

-- The seeded admin: admin@reports.local / Admin123! (Password holds Crypto.Encrypt of it); UpdatePassword makes the first sign-in show Warning.
INSERT IGNORE INTO `User` (UserCaption, FirstName, LastName, Email, Password, IsAdmin, UpdatePassword)
VALUES ('Administrator', 'Admin', 'User', 'admin@reports.local', 'PrP+ZrMeO00Q+nC1ytSccRIpSvauTkdqHEBRVdRaoSE=', 1, 1);

INSERT IGNORE INTO Menu (Name, Url, IsAdminOnly) VALUES
('Home', '/Home/Index', 0), ('Reports', '/Report/Index', 0), ('My profile', '/MyProfile/Index', 0),
('Users', '/User/Index', 1), ('User IPs', '/UserIP/Index', 1), ('User roles', '/UserRole/Index', 1), ('Roles', '/Role/Index', 1),
('Report setup', '/ReportSetup/Index', 1), ('Sub-report setup', '/SubReportSetup/Index', 1), ('Vertical report setup', '/VerticalReportSetup/Index', 1),
('Dashboard setup', '/DashboardSetup/Index', 1), ('Dashboard API tokens', '/DashboardApiToken/Index', 1),
('Error log', '/ErrorLog/Index', 1), ('Login log', '/LoginLog/Index', 1),
('Scale settings', '/ScaleSettings/Index', 0), ('System documentation', '/SystemDocumentation/Index', 0);
