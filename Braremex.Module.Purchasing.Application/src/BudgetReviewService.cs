/*
 * Checks the lines of a purchasing document against budget figures from the "MELRETIX_BudgetCheck"
 * stored procedure, and turns the outcome into a status for the document. ReviewBudget fills in a
 * missing year or period on each line from the header and groups the lines by budget, period,
 * year, nominal and account. For each group it visits, it queries the procedure, and it can query
 * again for each distinct analysis-field value. FromDataReader maps each result. CheckBudget runs
 * ReviewBudget in stop-early mode, then reads the document status role for the session's user
 * group to choose Ok, Warnings or Errors.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using Braremex.Application.Common.Accounting;
using Braremex.Data.Common;
using Braremex.Domain;
using Braremex.Domain.Accounting;
using Braremex.Domain.Common;
using Braremex.Domain.Requests;
using Braremex.Module.Purchasing.Application.Common;
using Braremex.Module.Purchasing.Domain;

namespace Braremex.Module.Purchasing.Application
{
    public class BudgetReviewService : IBudgetReviewService, IDisposable
    {
        private readonly ISqlExecutor _sqlExecutor;
        private readonly Session _session;
        private readonly ISystemService _systemService;
        private readonly IParameterService _paramsService;
        private readonly IPeriodService _periodService;
        private readonly IStandardDataContext _dataContext;

        /// <summary>
        /// Every dependency is required, and a null one throws ArgumentNullException at once.
        /// </summary>
        public BudgetReviewService(
            ISqlExecutor sqlExecutor,
            Session session,
            ISystemService systemService,
            IParameterService paramsService,
            IPeriodService periodService,
            IStandardDataContext dataContext)
        {
            _sqlExecutor = sqlExecutor ?? throw new ArgumentNullException(nameof(sqlExecutor));
            _session = session ?? throw new ArgumentNullException(nameof(session));
            _systemService = systemService ?? throw new ArgumentNullException(nameof(systemService));
            _paramsService = paramsService ?? throw new ArgumentNullException(nameof(paramsService));
            _periodService = periodService ?? throw new ArgumentNullException(nameof(periodService));
            _dataContext = dataContext ?? throw new ArgumentNullException(nameof(dataContext));
        }

        /// <summary>
        /// With loadFullBudget false, the first overspent group or analysis row makes every later
        /// group and analysis query a no-op, so the result holds only the rows checked up to that
        /// point. The document's lines are changed in place.
        /// </summary>
        public PurchasingBudgetListWrapper ReviewBudget(PurchasingDocument document, bool loadFullBudget = true)
        {
            if (document == null)
                throw new ArgumentNullException(nameof(document));
            var settingLoadingRequest = new LoadSettingRequest
            {
                Company = _session.CompanyCode,
                Database = _session.Database,
                SettingClass = "MELRETIX_BUDCHECK",
                Setting = "ENABLE_ANALYSIS"
            };
            // The result is only compared with "NO". Any other value, including null, turns on the
            // analysis-field checks.
            var enableDaf = _systemService.LoadGlobalSetting(settingLoadingRequest);
            // Lines without their own year or period take the header's values before grouping.
            // Without this they would form separate groups and send null parameters.
            foreach (var detailLine in document.DetailLines)
            {
                if (detailLine.YearCode == null)
                {
                    detailLine.YearCode = document.YearCode;
                }
                if (detailLine.PeriodCode == null)
                {
                    detailLine.PeriodCode = document.PeriodCode;
                }
            }
            // Read once per call. Groups whose lines carry no budget code query this code, but
            // they still stay apart from groups that name it explicitly.
            var defaultBudgetCode = LoadDefaultBudgetCode();
            var overBudget = false;
            var budgetReviewList = new List<PurchasingBudgetDetail>();
            // Two lines with the same five keys, costing 40 and 60, give one query whose Spent is
            // 100.
            var groupsByBudgetNom = document.DetailLines.GroupBy(x => new
            {
                x.BudgetCode,
                x.PeriodCode,
                x.YearCode,
                x.NominalCode,
                x.AccountCode
            });
            foreach (var nominalGroup in groupsByBudgetNom)
            {
                if (overBudget && !loadFullBudget)
                {
                    continue;
                }
                // A null account is sent as an empty string, and a null budget code is sent as the
                // default budget.
                var sqlParam = new List<SqlParameter>
                {
                    new SqlParameter("@Budget", nominalGroup.Key.BudgetCode ?? defaultBudgetCode),
                    new SqlParameter("@Company", _session.CompanyCode),
                    new SqlParameter("@YearCode", nominalGroup.Key.YearCode),
                    new SqlParameter("@Period", nominalGroup.Key.PeriodCode),
                    new SqlParameter("@Nominal", nominalGroup.Key.NominalCode),
                    new SqlParameter("@Account", nominalGroup.Key.AccountCode ?? "")
                };
                // FromDataReader throws when the procedure returns no rows, and the exception
                // leaves ReviewBudget.
                var budgetCheckResult = _sqlExecutor.ExecuteScalar("MELRETIX_BudgetCheck", sqlParam, FromDataReader);
                // Spent holds the document's own cost for the group and replaces nothing read from
                // the database. The procedure's committed and actual figures stay separate.
                budgetCheckResult.Spent = nominalGroup.Sum(x => x.TotalCost) ?? 0;
                if (!overBudget)
                {
                    // If RemainingBudget is 250 and Spent is 300, then 250 - 300 = -50, so the
                    // flag is set. If exactly nothing is left, the group is not over budget. Once
                    // set, the flag stays set.
                    overBudget = budgetCheckResult.RemainingBudget - budgetCheckResult.Spent < 0;
                }
                budgetReviewList.Add(budgetCheckResult);
                budgetCheckResult.DAFBudgetDetails = new List<PurchasingBudgetDetail>();
                // Blank analysis values are dropped. The remaining values from all lines in the
                // group are grouped by field id and value, and the query runs only when it is
                // enumerated below.
                var dafByNominalGroups = from x in nominalGroup.SelectMany(y => y.DetailAnalysisFields)
                                         where !string.IsNullOrWhiteSpace(x.Value)
                                         group x by new { x.UserFieldId, x.Value };
                if (enableDaf != "NO")
                {
                    foreach (var dafGroup in dafByNominalGroups)
                    {
                        // In stop-early mode this can stop partway through one group's analysis
                        // values.
                        if (overBudget && !loadFullBudget)
                        {
                            continue;
                        }
                        // The group's six parameters, narrowed to one analysis field id and value.
                        var dafSqlParams = new List<SqlParameter>{
                            new SqlParameter("@Budget", nominalGroup.Key.BudgetCode ?? defaultBudgetCode),
                            new SqlParameter("@Company", _session.CompanyCode),
                            new SqlParameter("@YearCode", nominalGroup.Key.YearCode),
                            new SqlParameter("@Period", nominalGroup.Key.PeriodCode),
                            new SqlParameter("@Nominal", nominalGroup.Key.NominalCode),
                            new SqlParameter("@Account", nominalGroup.Key.AccountCode ?? ""),
                            new SqlParameter("@UserfieldID", dafGroup.Key.UserFieldId),
                            new SqlParameter("@UserfieldValue", dafGroup.Key.Value)
                        };
                        var databaseResult = _sqlExecutor.ExecuteScalar("MELRETIX_BudgetCheck", dafSqlParams, FromDataReader);
                        // Only rows whose user field is an account from a ledger are kept and can
                        // raise the overspend flag; other types are queried but ignored.
                        if (databaseResult.UserfieldDataType == (int)UserfieldTypes.AccountFromLedger)
                        {
                            // Only lines that carry this exact field id and value count. If the
                            // group has lines of 40 and 60 and only the 60 line has the value,
                            // Spent is 60.
                            databaseResult.Spent = nominalGroup.Where(d => d.DetailAnalysisFields.Any(a => a.UserFieldId == dafGroup.Key.UserFieldId && a.Value == dafGroup.Key.Value))
                                .Sum(x => x.TotalCost) ?? 0;
                            if (!overBudget)
                            {
                                overBudget = databaseResult.RemainingBudget - databaseResult.Spent < 0;
                            }
                            budgetCheckResult.DAFBudgetDetails.Add(databaseResult);
                        }
                    }
                }
            }
            // For an empty document the list is empty. All then returns true without indexing the
            // first item, so SinglePeriod is true, HasDafs is false and OverBudget is false.
            return new PurchasingBudgetListWrapper
            {
                BudgetDetails = budgetReviewList,
                SinglePeriod = budgetReviewList.All(x => x.Period == budgetReviewList[0].Period && x.YearCode == budgetReviewList[0].YearCode),
                HasDafs = budgetReviewList.Any(x => x.DAFBudgetDetails.Count > 0),
                OverBudget = overBudget
            };
        }

        /// <summary>
        /// A null document reaches ReviewBudget and throws there. The status role is read only when
        /// the document is over budget.
        /// </summary>
        public BudgetStatus CheckBudget(PurchasingDocument document)
        {
            var budgetResult = ReviewBudget(document, false);
            if (!budgetResult.OverBudget)
            {
                return BudgetStatus.Ok;
            }

            var statusRole = _dataContext.DocumentStatusRoles
                .AsQueryable()
                .FirstOrDefault(x => x.UserGroup == _session.UserGroup
                    && x.DocumentType == document.Type
                    && x.OrderProcessingStatus == document.OrderProcessingStatus);
            // "E" on either check takes precedence over "C". If no role matches, or neither check
            // is "E" or "C", an over-budget document still returns Ok.
            if (statusRole?.BudgetCheck == "E" || statusRole?.YearToDateBudgetCheck == "E")
            {
                return BudgetStatus.Errors;
            }
            else if (statusRole?.BudgetCheck == "C" || statusRole?.YearToDateBudgetCheck == "C")
            {
                return BudgetStatus.Warnings;
            }

            return BudgetStatus.Ok;
        }

        /// <summary>
        /// Returns true unless both checks are "N". If no role matches, the first comparison is
        /// null != "N", which is true, so the second operand is never read.
        /// </summary>
        public bool CheckDocumentStatusRole(DocumentStatusRoleRequest request)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            var statusRole = _dataContext.DocumentStatusRoles
                .AsQueryable()
                .FirstOrDefault(x => x.DocumentType == request.DocumentType
                    && x.OrderProcessingStatus == request.Status
                    && x.UserGroup == request.UserGroup);
            return statusRole?.BudgetCheck != "N"
                || statusRole.YearToDateBudgetCheck != "N";
        }

        /// <summary>
        /// Reads named columns as they stand in the reader. String columns that hold DBNull become
        /// empty strings, while GetInt32 and GetDecimal throw on DBNull. Balance comes from the
        /// "Budget" column, not from "BUDGETCODE".
        /// </summary>
        private PurchasingBudgetDetail FromDataReader(SqlDataReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException(nameof(reader));
            }
            // Raised when the procedure returns no result set rows.
            if (!reader.HasRows)
            {
                throw new ArgumentException("Query did not return any data");
            }
            return new PurchasingBudgetDetail
            {
                Budget = reader["BUDGETCODE"].ToString(),
                Company = reader["COMPANY"].ToString(),
                Nominal = reader["NOMINAL"].ToString(),
                Account = reader["ACCOUNT"].ToString(),
                Period = reader["PERIOD"].ToString(),
                YearCode = reader["YEARCODE"].ToString(),
                UserfieldDataType = reader.GetInt32(reader.GetOrdinal("UserfieldDataType")),
                UserfieldTitle = reader["UserfieldTitle"].ToString(),
                UserfieldValue = reader["UserfieldValue"].ToString(),
                Commitments = reader.GetDecimal(reader.GetOrdinal("Commitments")),
                Actuals = reader.GetDecimal(reader.GetOrdinal("Actuals")),
                Balance = reader.GetDecimal(reader.GetOrdinal("Budget")),
                Ledger = reader["LEDGER"].ToString(),
                RemainingBudget = reader.GetDecimal(reader.GetOrdinal("RemainingBudget")),
                LedgerAccountMode = reader["AccountOnlyMode"].ToString(),
                BudgetMode = reader["BudgetMode"].ToString(),
                IncludeReg = reader["IncludeReg"].ToString(),
                PeriodTitle = reader["TITLE"].ToString(),
            };
        }

        /// <summary>
        /// Reads the DefaultBudget string parameter. ReviewBudget uses it wherever a line group has
        /// no budget code.
        /// </summary>
        private string LoadDefaultBudgetCode()
        {
            var stringParameter = new StringParameter
            {
                Key = StringParameters.DefaultBudget
            };
            return _paramsService.GetStringParameter(stringParameter);
        }

        /// <summary>
        /// Disposes the parameter service, the period service and the data context. The SQL
        /// executor, the session and the system service are not disposed here.
        /// </summary>
        public void Dispose()
        {
            _paramsService?.Dispose();
            _periodService?.Dispose();
            _dataContext?.Dispose();
        }
    }
}
