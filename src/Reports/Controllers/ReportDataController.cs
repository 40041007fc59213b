/*
 * Drives the data page of one report, identified by a report id that Index stores in the cache and
 * every later action reads back through GetReportId. The top view builds filter inputs from the
 * report's stored procedure parameters and caches each default under the parameter name.
 * UpdateSearchCache overwrites those cached values from the posted editors. GetReportParameters
 * then runs the stored procedure with the cached values to fill the grid. Add, update and delete
 * map grid edit values onto the report's configured stored procedures, run them, and re-render the
 * grid with fresh data. Errors are logged under "ReportData" and become error views or empty
 * models.
 */
using BusinessLogic.Logic;
using CommonDLL.DTO;
using CommonDLL.Helper;
using CommonDLL.Object;
using DatabaseDLL.Repository;
using DevExpress.Web.Mvc;
using Reports.Controllers.Cache;
using Reports.Helpers;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web.Mvc;

namespace Reports.Controllers
{
    [Authorize]
    [DebuggingFilter]
    public class ReportDataController : Base.BaseController.BaseController
    {
        #region Declarations

        private readonly RoleLogic rolesLogic = new RoleLogic();
        private readonly UserRoleLogic userrolesLogic = new UserRoleLogic();
        private readonly ReportLogic reportLogic = new ReportLogic();
        private readonly ReportDataLogic reportDataLogic = new ReportDataLogic();
        private readonly SubReportLogic subReportLogic = new SubReportLogic();
        private readonly ReportDocumentLogic reportDocumentLogic = new ReportDocumentLogic();
        private readonly Report_SubReportLogic report_SubReportLogic = new Report_SubReportLogic();
        private readonly StoredProcedureLogic storedProcedureLogic = new StoredProcedureLogic();
        private readonly SubReportDropDownColumnLogic subReportDropDowncolumnLogic = new SubReportDropDownColumnLogic();
        private readonly ReportDropDownColumnLogic reportDropDowncolumnLogic = new ReportDropDownColumnLogic();
        private readonly StoredProcedureParameterLogic storedProcedureParameterLogic = new StoredProcedureParameterLogic();

        private readonly string screenName = "ReportData";

        #endregion

        #region Constructor

        public ReportDataController(ICacheProvider cacheProvider) : base (cacheProvider) { }

        public ReportDataController() : base (new CacheProvider()) { }

        #endregion

        #region Disposable 

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        #endregion

        #region Index

        public ActionResult Index(string Id)
        {
            // The id arrives as a string and is cached unchanged. GetReportId reads it back as an
            // int, so the other actions only work after Index has run.
            DoCache(CacheVariable.CacheReportId, Id);
            return View();
        }

        #endregion

        #region GetReportId

        private int GetReportId()
        {
            // Every action finds its report through this cached value rather than through a
            // request argument.
            return Cache.GetObjectByKeyAsInt(CacheVariable.CacheReportId);
        }

        #endregion

        #region ReportDataTopViewPartial

        public ActionResult ReportDataTopViewPartial()
        {
            try
            {
                var reportId = GetReportId();

                var report = reportLogic.GetByReportId(reportId, GetUserInfo().Id);
                var dropDownLists = reportDropDowncolumnLogic.GetByReportId(reportId);

                // The parameters declared by the report's stored procedure define which filter
                // inputs the top view shows.
                var StoredParameters = storedProcedureParameterLogic.GetByParametersByStoredProcedureName(report.StoredProcedure);

                var ReportParameters = new List<DataHeaderParameterDTO>();

                foreach (var param in StoredParameters)
                {

                    // The comparison is case-insensitive through ToLower. The user id is never
                    // offered as a filter, because GetReportParameters always fills it from the
                    // signed-in user.
                    if(param.Name.ToLower() != "@userid")
                    {
                        // Drop-down columns are stored without the '@', so the parameter name is
                        // trimmed to match; for example "@CustomerId" matches column "CustomerId".
                        // SingleOrDefault throws if two rows share a column, and that exception
                        // lands in the catch below.
                        var foreignKeyParameter = dropDownLists.Where(x => x.Column == param.Name.Trim('@')).SingleOrDefault();

                        var dropDownStoredProcedure = foreignKeyParameter ==  null ? null : foreignKeyParameter.StoredProcedure;

                        // The literal default text "null" gives a null value. Any other default
                        // goes through DefaultValues according to the parameter's type and is kept
                        // as a string.
                        if (param.Default == "null")
                        {
                            ReportParameters.Add(new DataHeaderParameterDTO
                            {
                                DataType = param.Type,
                                Value = null,
                                StoredProcedure = dropDownStoredProcedure,
                                Name = param.Name
                            });
                        }
                        else
                        {
                            var value = DefaultValues.GetValueOrDefaultByType(param.Default, param.Type).ToString();

                            ReportParameters.Add(new DataHeaderParameterDTO
                            {
                                DataType = param.Type,
                                Value = value,
                                StoredProcedure = dropDownStoredProcedure,
                                Name = param.Name
                            });
                        }
                    }

                }

                // Values are cached under the full parameter name, '@' included, which is the key
                // GetReportParameters and UpdateSearchCache use. Loading the top view again resets
                // the cached filters to these defaults.
                foreach (var cache in ReportParameters)
                {
                    Cache.CacheObject(new CacheObject { Key = cache.Name, Value = cache.Value });
                }

                var result = new DataHeaderDTO { ReportParameters = ReportParameters, Report = report };



                return PartialView("_ReportDataTopViewPartial", result);
            }
            catch (Exception e)
            {
                ErrorLogRepository.CaptureErrorLog(GetUserIdOrDefault(), screenName, e.Message);
                ViewBag.Error = e.Message;
                return PartialView("_Error");
            }
        }

        #endregion

        #region ReportDataTopViewPartial helper functions

        /// <summary>
        /// Builds the grid model. It runs the report's stored procedure with the cached filter
        /// values and gathers the add and edit parameter lists, drop-down columns, documents and
        /// sub-report count. On any failure it logs the error, sets ViewData["GridException"] and
        /// returns an empty ReportDataDTO, so its callers never see the exception.
        /// </summary>
        private ReportDataDTO GetReportParameters()
        {
            try
            {
                var reportId = GetReportId();

                var report = reportLogic.GetByReportId(reportId, GetUserInfo().Id);

            var reportParameters = storedProcedureParameterLogic.GetByParametersByStoredProcedureName(report.StoredProcedure);

            foreach (var param in reportParameters)
            {
                // The user id always comes from the signed-in user and never from the cache.
                if(param.Name.ToLower() == "@userid")
                {
                    param.Default = GetUserIdOrDefault().ToString();
                }
                else
                {
                    // Every other parameter takes the value cached under its name by the top view
                    // or by UpdateSearchCache.
                    param.Default = Cache.GetObjectByKeyAsString(param.Name);
                }


            }

            // The report's SQLTimeout is passed through to the execution.
            var dataSource = storedProcedureLogic.ExecuteWithParameters(report.StoredProcedure, reportParameters, report.SQLTimeout);

            // Missing the "Id" column only sets a warning for the grid; the model is still
            // returned with this data source.
            if (!dataSource.Columns.Contains("Id"))
            {
                ViewData["GridException"] = "DataSource doesnt contain an 'Id'";
            }

            // Add and edit parameter lists stay empty when the report has no add or edit stored
            // procedure configured.
            var addParamaters = new List<StoredProcedureParameterDTO>();
            if (!string.IsNullOrEmpty(report.AddStoredProcedure))
            {
                addParamaters = storedProcedureParameterLogic.GetByParametersByStoredProcedureName(report.AddStoredProcedure);
            }

            var editParamaters = new List<StoredProcedureParameterDTO>();
            if (!string.IsNullOrEmpty(report.EditStoredProcedure))
            {
                editParamaters = storedProcedureParameterLogic.GetByParametersByStoredProcedureName(report.EditStoredProcedure);
            }

                return new ReportDataDTO
                {
                    Report = report,
                    UserId = GetUserInfo().Id,
                    DataSource = dataSource,
                    AddParameters = addParamaters,
                    EditParameters = editParamaters,
                    DropDownLists = reportDropDowncolumnLogic.GetByReportId(reportId),
                    ReportDocuments = reportDocumentLogic.GetByReportId(reportId),
                    HasSubReports = report_SubReportLogic.CountSubReportsByReportId(reportId) //Is the report linked to any subreports?
                };
            }
            catch (Exception e)
            {
                ErrorLogRepository.CaptureErrorLog(GetUserIdOrDefault(), screenName, e.Message, e.StackTrace);
                ViewData["GridException"] = e.Message;
                return new ReportDataDTO();
            }
        }

        /// <summary>
        /// Renders one filter drop-down. It runs the requested stored procedure with the user id,
        /// but only if that procedure is configured as a drop-down column of the cached report. On
        /// failure the partial gets a model with only Name set.
        /// </summary>
        public ActionResult ReportParameterDropDownPartial(string ParameterName, string Value, string StoredProcedure, string DataType)
        {

            try
            {
                int UserId = GetUserInfo().Id;

                var reportId = GetReportId();
                var report = reportLogic.GetByReportId(reportId, UserId);
                if (report == null)
                {
                    throw new Exception("The report could not be found");
                }

                // Blank StoredProcedure entries are skipped, so an empty request value cannot
                // match a drop-down row that has no procedure.
                var isConfiguredDropDown = reportDropDowncolumnLogic.GetByReportId(reportId)
                    .Any(x => !string.IsNullOrEmpty(x.StoredProcedure) && x.StoredProcedure == StoredProcedure);
                if (!isConfiguredDropDown)
                {
                    throw new Exception("The stored procedure is not configured for this report");
                }

                DataHeaderParameterDTO result = new DataHeaderParameterDTO
                {
                    DataType = DataType,
                    Name = ParameterName,
                    Value = Value,
                    ReportParameterDropDownList = storedProcedureLogic.Execute(StoredProcedure, UserId)
                };

                return PartialView("_ReportParameterDropDownPartial", result);
            }
            catch (Exception e)
            {
                ErrorLogRepository.CaptureErrorLog(GetUserIdOrDefault(), screenName, e.Message, e.StackTrace);
                ViewData["GridException"] = e.Message;

                DataHeaderParameterDTO result = new DataHeaderParameterDTO { Name = ParameterName };
                return PartialView("_ReportParameterDropDownPartial", result);
            }
        }

        #endregion

        #region UpdateSearchCache

        /// <summary>
        /// This function works as a quick fix for saving cache on every change
        /// at the top view in the Report Data view
        /// </summary>
        public ActionResult UpdateSearchCache()
        {
            try
            {
                var reportId = GetReportId();
                // Unlike the other actions, the report is loaded here without the user id.
                var report = reportLogic.GetByReportId(reportId);

                var reportParameters = storedProcedureParameterLogic.GetByParametersByStoredProcedureName(report.StoredProcedure);

            // The value source depends on the parameter. The user id comes from the signed-in
            // user, drop-down columns come from their editor, bit parameters come from a bool
            // editor, and everything else comes from the grid edit value. Each value is cached
            // under the full '@' name.
            foreach (var param in reportParameters)
            {
                if(param.Name.ToLower() == "@userid")
                {
                    Cache.CacheObject(new CacheObject{ Key = param.Name, Value = GetUserIdOrDefault().ToString()});
                }
                else if (reportDropDowncolumnLogic.GetByReportId(reportId).Where(x => x.Column == param.Name.Trim('@')).SingleOrDefault() != null)
                {
                    string value = EditorExtension.GetValue<dynamic>(param.Name);
                        Cache.CacheObject(new CacheObject { Key = param.Name, Value = value == null ? value : value.ToString() });
                    }
                    else if (param.Type.ToLower() == "bit")
                    {
                        var value = EditorExtension.GetValue<bool>(param.Name);
                        // A ticked bit editor is cached as "1" and anything else as "0", for
                        // example an unticked box gives "0".
                        Cache.CacheObject(new CacheObject { Key = param.Name, Value = value == true ? "1" : "0" });
                    }
                    else
                    {
                        var value = GridViewExtension.GetEditValue<dynamic>(param.Name);
                        Cache.CacheObject(new CacheObject { Key = param.Name, Value = value == null ? value : value.ToString() });
                    }
                }

                // AllowGet lets GET requests receive this JSON result; failures return result
                // false with the message.
                return Json(new { result = true }, JsonRequestBehavior.AllowGet);
            }
            catch (Exception e)
            {
                ErrorLogRepository.CaptureErrorLog(GetUserIdOrDefault(), screenName, e.Message);
                return Json(new { result = false, message = e.Message }, JsonRequestBehavior.AllowGet);
            }
        }
        #endregion

        #region ReportDataGridPartial

        /// <summary>
        /// Data errors are already caught inside GetReportParameters; this catch only covers
        /// failures outside that call.
        /// </summary>
        public ActionResult ReportDataGridViewPartial()
        {
            try
            {
                var user = GetUserInfo();
                var reportId = GetReportId();
                var reportParameters = GetReportParameters();
                return PartialView("_ReportDataGridViewList", reportParameters);
            }
            catch (Exception e)
            {
                ErrorLogRepository.CaptureErrorLog(GetUserIdOrDefault(), screenName, e.Message, e.StackTrace);
                ViewData["GridException"] = e.Message;
                var reportParameters = new ReportDataDTO();
                return PartialView("_ReportDataGridViewList", reportParameters);
            }
        }

        #endregion

        #region ReportDataUpdate

        /// <summary>
        /// Parameters come from the report's EditStoredProcedure. Each value is read from the grid
        /// edit values by the parameter name without '@'.
        /// </summary>
        public ActionResult ReportDataUpdate()
        {
            try
            {
                var user = GetUserInfo();
                var reportId = GetReportId();

                var report = reportLogic.GetByReportId(reportId, user.Id);

                var reportStoredProcedureParameters = storedProcedureParameterLogic.GetByParametersByStoredProcedureName(report.EditStoredProcedure);

                var parameters = new Dapper.DynamicParameters();

                foreach (var parameter in reportStoredProcedureParameters)
                {
                    var TrimParameterName = parameter.Name.TrimStart('@');
                    // Only the exact spelling "Id" passes; "@ID" or "@id" throws before anything
                    // runs, which keeps the name matching the grid's "Id" key.
                    if (TrimParameterName.ToLower() == "id" && TrimParameterName != "Id")
                    {
                        throw new Exception("The stored procedure ID must be have a variable name 'Id' with capital 'I' and small 'd' ");
                    }
                    // The user id is taken from the signed-in user rather than from the posted
                    // grid values.
                    var value = TrimParameterName.ToLower() == "userid" ? user.Id : GridViewExtension.GetEditValue<dynamic>(TrimParameterName);
                    parameters.Add(parameter.Name, value);
                }

                storedProcedureLogic.ExecuteWithParameters(report.EditStoredProcedure, parameters);

                // The grid is rebuilt after the edit so it shows the changed rows with the current
                // filters.
                var reportParameters = GetReportParameters();

                return PartialView("_ReportDataGridViewList", reportParameters);

            }
            catch (Exception e)
            {
                ErrorLogRepository.CaptureErrorLog(GetUserIdOrDefault(), screenName, e.Message, e.StackTrace);
                ViewData["GridException"] = e.Message;
                var reportParameters = new ReportDataDTO();
                return PartialView("_ReportDataGridViewList", reportParameters);
            }
        }


        #endregion

        #region ReportDataAdd

        public ActionResult ReportDataAdd()
        {
            try
            {
                var user = GetUserInfo();
                var reportId = GetReportId();

                var report = reportLogic.GetByReportId(reportId, user.Id);

                var reportStoredProcedureParameters = storedProcedureParameterLogic.GetByParametersByStoredProcedureName(report.AddStoredProcedure);

                var parameters = new Dapper.DynamicParameters();


                // As with edit, the user id comes from the signed-in user, here passed as a
                // string, and every other value comes from the grid by its name without '@'.
                foreach (var parameter in reportStoredProcedureParameters)
                {
                    switch (parameter.Name.ToLower())
                    {
                        case "@userid":
                            parameters.Add(parameter.Name, GetUserIdOrDefault().ToString());
                            break;
                        default:
                            var value = GridViewExtension.GetEditValue<dynamic>(parameter.Name.TrimStart('@'));
                            parameters.Add(parameter.Name, value);
                            break;
                    }

                }

                storedProcedureLogic.ExecuteWithParameters(report.AddStoredProcedure, parameters);

                var reportParameters = GetReportParameters();

                return PartialView("_ReportDataGridViewList", reportParameters);
            }
            catch (Exception e)
            {
                ErrorLogRepository.CaptureErrorLog(GetUserIdOrDefault(), screenName, e.Message, e.StackTrace);
                ViewData["GridException"] = e.Message;
                // On failure this action re-renders the grid with the current data from
                // GetReportParameters rather than an empty model.
                return PartialView("_ReportDataGridViewList", GetReportParameters());
            }
        }

        #endregion

        #region ReportDataDelete

        public ActionResult ReportDataDelete(int Id)
        {
            try
            {

                var user = GetUserInfo();
                var reportId = GetReportId();

                var report = reportLogic.GetByReportId(reportId, user.Id);

                var parameters = new Dapper.DynamicParameters();
                // The delete procedure is always called with exactly @Id and @UserId, whatever
                // parameters it declares; Id is the row key sent by the grid.
                parameters.Add("@Id", Id);
                parameters.Add("@UserId", user.Id);

                storedProcedureLogic.ExecuteWithParameters(report.DeleteStoredProcedure, parameters);

                // The grid is reloaded after the delete so the removed row disappears.
                var reportParameters = GetReportParameters();

                return PartialView("_ReportDataGridViewList", reportParameters);
            }
            catch (Exception e)
            {
                ErrorLogRepository.CaptureErrorLog(GetUserIdOrDefault(), screenName, e.Message, e.StackTrace);
                ViewData["GridException"] = e.Message;
                var reportParameters = new ReportDataDTO();
                return PartialView("_ReportDataGridViewList", reportParameters);
            }
        }

        #endregion
    }
}
