/*
 * Reads and writes dashboards, the roles that may see or edit them and the API tokens tied to
 * them, with each method sending one parameterized SQL text through Database. A user reaches a
 * dashboard only through roles: DashboardRole links dashboards to roles and UserRole links roles
 * to users, so GetByUserId and CanUserEdit both join the two tables. Dashboard content is written
 * separately from its name and flags, by SaveReportAsByte. Deleting a dashboard also removes its
 * role links and tokens in the same batch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CommonDLL.DTO;
using DatabaseDLL.Repository;

namespace BusinessLogic.Logic
{
    public class DashboardLogic
    {
        /// <summary>
        /// Shared column list; GetAll, GetById and GetByUserId each append their own WHERE or ORDER
        /// BY clause to it.
        /// </summary>
        private const string Select = "SELECT Id, Name, Dashboard, IsActive, IsLocked FROM Dashboard";

        public List<DashboardDTO> GetAll() => Database.Query<DashboardDTO>(Select + " ORDER BY Id");

        /// <summary>
        /// When no row has that id, this returns a new empty DashboardDTO (Id 0, Dashboard null)
        /// instead of null, so callers can read its fields without a null check.
        /// </summary>
        public DashboardDTO GetById(int id, int userId) => Database.First<DashboardDTO>(Select + " WHERE Id = @id", new { id }) ?? new DashboardDTO();

        /// <summary>
        /// Keeps only active dashboards linked to at least one of the user's roles. IN lists each
        /// dashboard once, even when two of the user's roles both grant it, and the result is
        /// sorted by name.
        /// </summary>
        public List<DashboardDTO> GetByUserId(int userId) => Database.Query<DashboardDTO>(
            Select + " WHERE IsActive AND Id IN (SELECT dr.DashboardId FROM DashboardRole dr JOIN UserRole ur ON ur.RoleId = dr.RoleId WHERE ur.UserId = @userId) ORDER BY Name", new { userId });

        /// <summary>
        /// The first dashboard by name in that list, or null when the user may see no active
        /// dashboard.
        /// </summary>
        public DashboardDTO GetDefaultByUserId(int userId) => GetByUserId(userId).FirstOrDefault();

        /// <summary>
        /// True when any of the user's roles links to this dashboard with CanEdit set. GetByUserId
        /// ignores CanEdit, so a link without it still lets the user see the dashboard.
        /// </summary>
        public bool CanUserEdit(int id, int userId) =>
            Database.First<int>("SELECT COUNT(*) FROM DashboardRole dr JOIN UserRole ur ON ur.RoleId = dr.RoleId WHERE dr.DashboardId = @id AND ur.UserId = @userId AND dr.CanEdit", new { id, userId }) > 0;

        public void Add(string name, string dashboard, bool isActive, int modifiedBy) =>
            Database.Execute("INSERT INTO Dashboard (Name, Dashboard, IsActive, ModifiedBy) VALUES (@name, @dashboard, @isActive, @modifiedBy)", new { name, dashboard, isActive, modifiedBy });

        /// <summary>
        /// Leaves the Dashboard content and IsLocked as they were; content changes go through
        /// SaveReportAsByte.
        /// </summary>
        public void Update(int id, string name, bool isActive, int modifiedBy) =>
            Database.Execute("UPDATE Dashboard SET Name = @name, IsActive = @isActive, ModifiedBy = @modifiedBy WHERE Id = @id", new { id, name, isActive, modifiedBy });

        /// <summary>
        /// Role links and tokens that point at the dashboard are deleted before the dashboard row,
        /// in one batch, so none is left referring to the removed id.
        /// </summary>
        public void Delete(int id, int modifiedBy) =>
            Database.Execute("DELETE FROM DashboardRole WHERE DashboardId = @id; DELETE FROM DashboardApiToken WHERE DashboardId = @id; DELETE FROM Dashboard WHERE Id = @id", new { id });

        public void SaveReportAsByte(int id, string dashboard) => Database.Execute("UPDATE Dashboard SET Dashboard = @dashboard WHERE Id = @id", new { id, dashboard });
    }

    public class DashboardRoleLogic
    {
        public List<DashboardRoleDTO> GetByDashboardId(int dashboardId) =>
            Database.Query<DashboardRoleDTO>("SELECT x.Id, x.DashboardId, x.RoleId, r.Name AS RoleName, x.CanEdit FROM DashboardRole x JOIN Role r ON r.Id = x.RoleId WHERE x.DashboardId = @dashboardId ORDER BY x.Id", new { dashboardId });

        public void Add(int dashboardId, int roleId, bool canEdit, int modifiedBy) =>
            Database.Execute("INSERT INTO DashboardRole (DashboardId, RoleId, CanEdit, ModifiedBy) VALUES (@dashboardId, @roleId, @canEdit, @modifiedBy)", new { dashboardId, roleId, canEdit, modifiedBy });

        public void Delete(int id) => Database.Execute("DELETE FROM DashboardRole WHERE Id = @id", new { id });
    }

    public class DashboardApiTokenLogic
    {
        private const string Select = "SELECT Id, DashboardId, Token, MaximumViewTimes, CurrentViewTimes, ExpireDateTime, IP, ImpersonateUserId FROM DashboardApiToken";

        public DashboardApiTokenDTO GetById(int id) => Database.First<DashboardApiTokenDTO>(Select + " WHERE Id = @id", new { id });

        public List<DashboardApiTokenDTO> GetAll() => Database.Query<DashboardApiTokenDTO>(Select + " ORDER BY Id");

        public void Add(int dashboardId, string token, int? maximumViewTimes, DateTime expireDateTime, string ip, int? impersonateUserId, int modifiedBy) =>
            Database.Execute("INSERT INTO DashboardApiToken (DashboardId, Token, MaximumViewTimes, ExpireDateTime, IP, ImpersonateUserId, ModifiedBy) VALUES (@dashboardId, @token, @maximumViewTimes, @expireDateTime, @ip, @impersonateUserId, @modifiedBy)",
                new { dashboardId, token, maximumViewTimes, expireDateTime, ip, impersonateUserId, modifiedBy });

        public void Update(int id, string token, int? maximumViewTimes, DateTime expireDateTime, string ip, int? impersonateUserId, int modifiedBy) =>
            Database.Execute("UPDATE DashboardApiToken SET Token = @token, MaximumViewTimes = @maximumViewTimes, ExpireDateTime = @expireDateTime, IP = @ip, ImpersonateUserId = @impersonateUserId, ModifiedBy = @modifiedBy WHERE Id = @id",
                new { id, token, maximumViewTimes, expireDateTime, ip, impersonateUserId, modifiedBy });

        public void Delete(int id) => Database.Execute("DELETE FROM DashboardApiToken WHERE Id = @id", new { id });

        /// <summary>
        /// The increment happens inside the UPDATE itself, so two views at the same moment each add
        /// one without reading the count first.
        /// </summary>
        public void UpdateViewCount(int id) => Database.Execute("UPDATE DashboardApiToken SET CurrentViewTimes = CurrentViewTimes + 1 WHERE Id = @id", new { id });
    }
}
