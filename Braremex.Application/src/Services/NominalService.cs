/*
 * Serves nominal records and nominal-based lookups, and applies the access rules that govern them.
 * Reads query the data context, either through RestrictedNominals or, for the access checks,
 * through a plain company filter. Comments are attached to nominals by ApplyJoins. Add, Update,
 * Delete and Validate copy a Nominal onto a business object data item and pass it to UpdateData or
 * ValidateData, checking the outcome. Most single-value lookups go through Load, so they throw a
 * FrameworkException when the code is unknown or the user may not view the nominal. The access
 * checks compare access level, the input flag and roles in a fixed order and return the first
 * refusal they find. Role matching in every path is done by HasRole, which consults the session's
 * user group.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Braremex.Application.Common.Accounting;
using Braremex.Common;
using Braremex.Data.Common;
using Braremex.Domain;
using Braremex.Domain.Accounting;
using Braremex.Domain.Common;
using Braremex.Domain.Constants;
using Braremex.Domain.Exceptions;
using Braremex.Domain.Headers;
using Braremex.Domain.Requests;
using MELRETIXNetObjects;

namespace Braremex.Application.Services
{
    /// <summary>
    /// Implements the 'NominalService' business object service: reads go through the data
    /// context, restricted to the session company and the user's roles; writes go through the
    /// nominal business object.
    /// </summary>
    public class NominalService : DataItemSecurityBaseService<Nominal, PSFCI_Nominal.FieldIndices, IPSFBO_Nominals>, INominalService
    {
        /// <summary>
        /// DefaultTaxNominal and NominalInterCompanySettings read string parameters for the active
        /// database through this service.
        /// </summary>
        private readonly IParameterService _parameterService;

        public NominalService(IPSFSession melretixNetSession, IPSFBO_Nominals businessObject, IParameterService parameterService, IStandardDataContext dataContext)
            : base(melretixNetSession, businessObject, parameterService, dataContext)
        {
            _parameterService = parameterService;
        }

        /// <summary>
        /// A new Log is created on each access rather than cached.
        /// </summary>
        protected override Log Log
        {
            get { return Log.CreateFor<NominalService>(); }
        }

        public List<Nominal> LoadAll()
        {
            // The no-argument forms use view-only load options.
            return LoadAll(LoadOptions.ViewOnly());
        }

        public List<Nominal> LoadAll(LoadOptions options)
        {
            if (options == null)
                throw new ArgumentNullException(nameof(options));

            options.ValidateFor<Nominal>();

            Log.Debug($"Loading all nominals with filter '{options.Filter}', order: '{options.Order}' and security: '{options.SecurityFilter}'");

            // ApplyJoins materialises the query, so the filter, order and paging from the options
            // have to be applied before it is called.
            var nominals = ApplyJoins(RestrictedNominals(options.SecurityFilter).ApplyLoadOptions(options));

            Log.Debug($"{nominals.Count} nominals loaded.");
            return nominals;
        }

        public List<NominalHeader> LoadHeaders()
        {
            return LoadHeaders(LoadOptions.ViewOnly());
        }

        public List<NominalHeader> LoadHeaders(LoadOptions options)
        {
            if (options == null)
                throw new ArgumentNullException(nameof(options));

            options.ValidateFor<Nominal>();

            Log.Debug($"Loading nominal headers with filter '{options.Filter}', order: '{options.Order}' and security: '{options.SecurityFilter}'");

            // The projection runs in the database, so only four columns are read and no comment
            // lookup is made.
            var headers = RestrictedNominals(options.SecurityFilter)
                .ApplyLoadOptions(options)
                .Select(x => new NominalHeader
                {
                    Id = x.Id,
                    Code = x.Code,
                    Title = x.Title,
                    LedgerCode = x.LedgerCode
                }).ToList();

            Log.Debug($"{headers.Count} nominal headers loaded.");
            return headers;
        }

        public Nominal Load(int nominalId)
        {
            Log.Debug($"Loading nominal with ID '{nominalId}'...");

            // SingleOrDefault throws if more than one nominal matches. When none matches it gives
            // null, which EnsureCanView turns into a FrameworkException.
            var nominal = ApplyJoins(RestrictedNominals(SecurityFilters.ViewOnly).Where(x => x.Id == nominalId)).SingleOrDefault();

            return EnsureCanView(nominal, $"with ID '{nominalId}'");
        }

        public Nominal Load(string nominalCode)
        {
            if (string.IsNullOrWhiteSpace(nominalCode))
                throw new EmptyArgumentException(nameof(nominalCode));

            Log.Debug($"Loading nominal '{nominalCode}'...");

            // The code is matched exactly as given, with no trimming.
            var nominal = ApplyJoins(RestrictedNominals(SecurityFilters.ViewOnly).Where(x => x.Code == nominalCode)).SingleOrDefault();

            return EnsureCanView(nominal, $"'{nominalCode}'");
        }

        public async Task<Nominal> Add(Nominal nominal)
        {
            if (nominal == null)
                throw new ArgumentNullException(nameof(nominal));

            // The business object calls are synchronous. Task.Run moves them onto the thread pool
            // so the caller can await them.
            return await Task.Run(() =>
            {
                Log.Debug("Adding new nominal");

                // Add starts from a fresh data item rather than an existing one, and that is the
                // only difference from Update. Both then go through UpdateData and convert the
                // item back.
                var netDataItem = new PSFCI_Nominal();
                PopulateNetDataItemProperties(netDataItem, nominal);

                EnsureBusinessObjectSuccess(BusinessObject.UpdateData(netDataItem));

                return ConvertFromNetDataItem<Nominal>(netDataItem);
            });
        }

        public async Task<Nominal> Update(Nominal nominal)
        {
            if (nominal == null)
                throw new ArgumentNullException(nameof(nominal));

            return await Task.Run(() =>
            {
                Log.Debug("Updating existing nominal");

                // The code in the incoming nominal selects the record. If no unchanged item is
                // found for that code, a FrameworkException is thrown before any property is
                // copied.
                var netDataItem = ExistingNetDataItem(nominal.Code);
                PopulateNetDataItemProperties(netDataItem, nominal);

                EnsureBusinessObjectSuccess(BusinessObject.UpdateData(netDataItem));

                return ConvertFromNetDataItem<Nominal>(netDataItem);
            });
        }

        public void Delete(string nominalCode)
        {
            if (string.IsNullOrWhiteSpace(nominalCode))
                throw new EmptyArgumentException(nameof(nominalCode));

            Log.Debug("Deleting nominal");

            var netDataItem = ExistingNetDataItem(nominalCode);
            // MarkDeleted only flags the item; nothing is removed until UpdateData succeeds.
            netDataItem.MarkDeleted();

            EnsureBusinessObjectSuccess(BusinessObject.UpdateData(netDataItem));
        }

        public async Task<ValidationResult> Validate(Nominal nominal)
        {
            if (nominal == null)
                throw new ArgumentNullException(nameof(nominal));

            return await Task.Run(() =>
            {
                // Validation runs against a fresh, unsaved item, so nothing is persisted.
                var netDataItem = new PSFCI_Nominal();
                PopulateNetDataItemProperties(netDataItem, nominal);

                // The business object's validation outcome is turned into a ValidationResult for
                // the caller.
                return CreateValidationResult(BusinessObject.ValidateData(netDataItem));
            });
        }

        public List<NominalHeader> Search(SearchRequest request)
        {
            if (request == null)
                throw new ArgumentNullException(nameof(request));

            // When both a filter and a search term are present, the existing filter is wrapped in
            // parentheses and joined with &&, so an || inside it cannot swallow the search clause.
            if (!string.IsNullOrWhiteSpace(request.Filter) && !string.IsNullOrWhiteSpace(request.SearchTerm))
                request.Filter = "(" + request.Filter + ") && ";

            if (!string.IsNullOrWhiteSpace(request.SearchTerm))
            {
                // Double quotes in the term are doubled before it is placed inside quotes. For
                // example, filter A with term ab and CodeOnly false becomes (A) &&
                // (Code.Contains("ab") || Title.Contains("ab")).
                var searchTerm = request.SearchTerm.Replace("\"", "\"\"");
                if (request.CodeOnly)
                    request.Filter += "Code.Contains(\"" + searchTerm + "\")";
                else
                    request.Filter += "(Code.Contains(\"" + searchTerm + "\") || Title.Contains(\"" + searchTerm + "\"))";
            }

            // The request is changed in place and passed as the load options, so a caller that
            // reuses it sees the extended Filter.
            return LoadHeaders(request);
        }

        /// <summary>
        /// The control nominal of the ledger that holds the account.
        /// </summary>
        public string AccountNominal(string accountCode)
        {
            if (string.IsNullOrWhiteSpace(accountCode))
                throw new EmptyArgumentException(nameof(accountCode));

            // The account is looked up by code only, across all ledgers, and the first match is
            // taken. A missing account throws. A missing ledger, or a ledger with no nominal,
            // yields an empty string.
            var ledgerCode = DataContext.CoreAccounts.AsQueryable()
                .Where(a => a.Code == accountCode)
                .Select(a => a.LedgerCode)
                .FirstOrDefault();

            if (ledgerCode == null)
                throw new FrameworkException($"Unable to locate the account '{accountCode}'.");

            return DataContext.Ledgers.AsQueryable()
                .Where(l => l.Code == ledgerCode)
                .Select(l => l.NominalCode)
                .FirstOrDefault() ?? string.Empty;
        }

        public decimal CalculateBalance(BalanceCalculationRequest request)
        {
            // Casting to decimal? lets an empty set sum to null in SQL instead of failing, and ??
            // then turns that null into 0.
            return BalanceLines(request).Select(d => (decimal?)d.ValueInHomeCurrency).Sum() ?? 0m;
        }

        public decimal CalculateCurrencyBalance(BalanceCalculationRequest request)
        {
            // The same line selection as CalculateBalance is used, summing the nominal-currency
            // values instead.
            return BalanceLines(request).Select(d => (decimal?)d.ValueInNominalCurrency).Sum() ?? 0m;
        }

        public decimal CalculateUserValueBalance(BalanceCalculationRequest request)
        {
            // The same line selection again, summing the user values.
            return BalanceLines(request).Select(d => (decimal?)d.UserValue).Sum() ?? 0m;
        }

        public NominalAccess CheckNominalAccess(NominalAccessCheckRequest request)
        {
            if (request == null)
                throw new ArgumentNullException(nameof(request));

            // FindNominal filters only by company, not by view role. A nominal the user cannot see
            // is therefore still found, and gets a specific refusal rather than InvalidNominal.
            var nominal = FindNominal(request.NominalId, request.NominalCode);

            if (nominal == null)
                return NominalAccess.InvalidNominal;

            // NoCheck and admin membership return Ok only after the nominal is found, and before
            // any level, input or role test.
            if (request.Check == SecurityCheck.NoCheck || MelretixNetSession.UserIsInAdminGroup)
                return NominalAccess.Ok;

            // For example, a nominal AccessLevel of 5 against a group level of 3 gives
            // AccessLevelTooLow; equal levels pass.
            if (nominal.AccessLevel > MelretixNetSession.GroupAccessLevel)
                return NominalAccess.AccessLevelTooLow;

            // InputAllowed is checked only for a Post check.
            if (request.Check == SecurityCheck.Post && !nominal.InputAllowed)
                return NominalAccess.NoInputAllowed;

            var role = RoleFor(request.Check, nominal.RoleView, nominal.RoleModify, nominal.RolePost);
            // The role test applies only when nominal security is enabled for the session, and a
            // null role always passes HasRole.
            if (MelretixNetSession.IsSecurityEnabled(MELRETIXNetSession.SecurityEntity.Nominal) && !HasRole(role))
                return NominalAccess.Blocked;

            return NominalAccess.Ok;
        }

        public NominalAccountAccess CheckNominalAccountAccess(NominalAccountAccessCheckRequest request)
        {
            if (request == null)
                throw new ArgumentNullException(nameof(request));

            var nominal = FindNominal(request.NominalId, request.NominalCode);

            if (nominal == null)
                return NominalAccountAccess.InvalidNominal;

            var account = DataContext.CoreAccounts.AsQueryable()
                .Where(a => request.AccountId != 0 ? a.Id == request.AccountId : a.LedgerCode == nominal.LedgerCode && a.Code == request.AccountCode)
                .FirstOrDefault();

            if (account == null)
                return NominalAccountAccess.InvalidAccount;

            // Both the nominal and the account must exist even for NoCheck or admin users, since
            // the invalid results are returned first.
            if (request.Check == SecurityCheck.NoCheck || MelretixNetSession.UserIsInAdminGroup)
                return NominalAccountAccess.Ok;

            // IgnoreInputAllowed lets a post check skip every InputAllowed test while levels and
            // roles are still checked.
            var checkInput = request.Check == SecurityCheck.Post && !request.IgnoreInputAllowed;

            // The checks run nominal first, then ledger, then account, each as level, input, then
            // role. The first failure is returned, so the caller sees only that one reason.
            if (nominal.AccessLevel > MelretixNetSession.GroupAccessLevel)
                return NominalAccountAccess.AccessLevelTooLowForNominal;
            if (checkInput && !nominal.InputAllowed)
                return NominalAccountAccess.InputNotAllowedToNominal;
            if (MelretixNetSession.IsSecurityEnabled(MELRETIXNetSession.SecurityEntity.Nominal)
                && !HasRole(RoleFor(request.Check, nominal.RoleView, nominal.RoleModify, nominal.RolePost)))
                return NominalAccountAccess.NominalAccessBlocked;

            var ledger = DataContext.Ledgers.AsQueryable().FirstOrDefault(l => l.Code == account.LedgerCode);
            // When the account's ledger row is missing, the ledger checks are skipped instead of
            // failing.
            if (ledger != null)
            {
                if (ledger.AccessLevel > MelretixNetSession.GroupAccessLevel)
                    return NominalAccountAccess.AccessLevelTooLowForLedger;
                if (checkInput && !ledger.InputAllowed)
                    return NominalAccountAccess.InputNotAllowedToLedger;
                if (MelretixNetSession.IsSecurityEnabled(MELRETIXNetSession.SecurityEntity.Ledger)
                    && !HasRole(RoleFor(request.Check, ledger.RoleView, ledger.RoleModify, ledger.RolePost)))
                    return NominalAccountAccess.LedgerAccessBlocked;
            }

            if (account.AccessLevel > MelretixNetSession.GroupAccessLevel)
                return NominalAccountAccess.AccessLevelTooLowForAccount;
            if (checkInput && !account.InputAllowed)
                return NominalAccountAccess.InputNotAllowedToAccount;
            if (MelretixNetSession.IsSecurityEnabled(MELRETIXNetSession.SecurityEntity.Account)
                && !HasRole(RoleFor(request.Check, account.RoleView, account.RoleModify, account.RolePost)))
                return NominalAccountAccess.AccountAccessBlocked;

            return NominalAccountAccess.Ok;
        }

        /// <summary>
        /// True when the tax account on the tax nominal's ledger is in force on the document date.
        /// </summary>
        public bool CheckTaxDate(string taxNominalCode, string taxAccountCode, DateTime documentDate)
        {
            // Load throws for an unknown or unviewable nominal. Both date bounds are inclusive, so
            // a document dated on the start or end date counts as in force.
            var nominal = Load(taxNominalCode);

            return DataContext.TaxAccounts.AsQueryable()
                .Any(t => t.LedgerCode == nominal.LedgerCode && t.Code == taxAccountCode
                          && t.TaxStartDate <= documentDate && t.TaxEndDate >= documentDate);
        }

        public string CompanyFromNominalId(int nominalId)
        {
            return Load(nominalId).CompanyCode;
        }

        /// <summary>
        /// A nominal and account can be a cross reference when the account is on the nominal's ledger.
        /// </summary>
        public bool CouldBeUsedAsCrossReference(string nominalCode, string accountCode)
        {
            // Load throws before any test when the nominal cannot be read. A blank ledger or
            // account code then gives false without a query.
            var nominal = Load(nominalCode);

            if (string.IsNullOrWhiteSpace(nominal.LedgerCode) || string.IsNullOrWhiteSpace(accountCode))
                return false;

            return DataContext.CoreAccounts.AsQueryable().Any(a => a.LedgerCode == nominal.LedgerCode && a.Code == accountCode);
        }

        /// <summary>
        /// The latest started rate of the nominal's currency; 1 for a nominal in home currency.
        /// </summary>
        public decimal NominalCurrencyRate(string nominalCode)
        {
            var currencyCode = Load(nominalCode).CurrencyCode;

            // A blank currency code is treated as home currency.
            if (string.IsNullOrWhiteSpace(currencyCode))
                return 1m;

            // Among rates whose start is not later than the current time, the one with the latest
            // StartDate is taken.
            return DataContext.CurrencyRates.AsQueryable()
                .Where(r => r.CurrencyCode == currencyCode && r.StartDate <= DateTime.Now)
                .OrderByDescending(r => r.StartDate)
                .FirstOrDefault()?.Rate ?? 0m;
        }

        public string CurrencyCode(string nominalCode)
        {
            return Load(nominalCode).CurrencyCode;
        }

        /// <summary>
        /// The account's currency when the account is on the nominal's ledger and has one, else the nominal's.
        /// </summary>
        public string CurrencyCode(string nominalCode, string accountCode)
        {
            var nominal = Load(nominalCode);
            // NominalAccount returns null when either code is blank or the account is not on the
            // nominal's ledger. A blank account currency also falls back to the nominal's
            // currency.
            var account = NominalAccount(nominal, accountCode);

            return string.IsNullOrWhiteSpace(account?.CurrencyCode) ? nominal.CurrencyCode : account.CurrencyCode;
        }

        /// <summary>
        /// The input tax nominal parameter, when it has a tax account in force on the date.
        /// </summary>
        public string DefaultTaxNominal(DateTime documentDate)
        {
            // A blank parameter returns an empty string before any nominal is loaded.
            var nominalCode = _parameterService.GetStringParameter(StringParameters.InputTaxNominal, MelretixNetSession.ActiveDatabase);

            if (string.IsNullOrWhiteSpace(nominalCode))
                return string.Empty;

            var ledgerCode = Load(nominalCode).LedgerCode;

            // Any tax account on the ledger counts here, whereas CheckTaxDate also requires a
            // matching account code.
            var inForce = DataContext.TaxAccounts.AsQueryable()
                .Any(t => t.LedgerCode == ledgerCode && t.TaxStartDate <= documentDate && t.TaxEndDate >= documentDate);

            return inForce ? nominalCode : string.Empty;
        }

        public string DetailStatus(string nominalCode)
        {
            return Load(nominalCode).DetailStatus;
        }

        public string DetailStatus(string nominalCode, string accountCode)
        {
            var nominal = Load(nominalCode);
            // The fallback works as in CurrencyCode: a missing account or a blank account status
            // gives the nominal's status.
            var account = NominalAccount(nominal, accountCode);

            return string.IsNullOrWhiteSpace(account?.DetailStatus) ? nominal.DetailStatus : account.DetailStatus;
        }

        /// <summary>
        /// The lowest nominal code whose ledger is of the given type.
        /// </summary>
        public string FirstOfType(LedgerType ledgerType)
        {
            // The enum value is cast to a character and compared with the ledger Type as a
            // one-character string.
            var type = ((char)ledgerType).ToString();
            var ledgerCodes = DataContext.Ledgers.AsQueryable().Where(l => l.Type == type).Select(l => l.Code);

            // Codes are ordered as strings, so under ordinary string ordering 1000 comes before
            // 200. Nominals the user may not view are excluded.
            return RestrictedNominals(SecurityFilters.ViewOnly)
                .Where(n => ledgerCodes.Contains(n.LedgerCode))
                .OrderBy(n => n.Code)
                .Select(n => n.Code)
                .FirstOrDefault() ?? string.Empty;
        }

        public int Id(string nominalCode)
        {
            return Load(nominalCode).Id;
        }

        public bool IsInterCompany(string nominalCode)
        {
            return NominalInterCompanySettings(nominalCode).IsInterCompany;
        }

        /// <summary>
        /// A nominal is in use once detail lines or commitments are posted to it.
        /// </summary>
        public bool IsNominalInUse(string nominalCode)
        {
            var nominal = Load(nominalCode);

            // Detail lines are matched by code and commitments by id, and either kind of reference
            // is enough. The detail line test is not limited to the session company.
            return DataContext.AccountingDetailLines.AsQueryable().Any(d => d.NominalCode == nominal.Code)
                || DataContext.Commitments.AsQueryable().Any(c => c.NominalId == nominal.Id);
        }

        /// <summary>
        /// A tax nominal sits on a VAT ledger.
        /// </summary>
        public bool IsTaxNominal(string nominalCode)
        {
            var ledgerCode = Load(nominalCode).LedgerCode;
            // Both VAT ledger types count as tax ledgers.
            var taxTypes = new[] { ((char)LedgerType.VatMultiple).ToString(), ((char)LedgerType.VatSingle).ToString() };

            return DataContext.Ledgers.AsQueryable().Any(l => l.Code == ledgerCode && taxTypes.Contains(l.Type));
        }

        /// <summary>
        /// Read from the nominal's show-user-value flag: "Y" compulsory, "O" optional, anything else not required.
        /// </summary>
        public IsRequired IsUserValueRequired(string nominalCode)
        {
            // Matching is exact and case-sensitive, so a lowercase y, or a null value, yields
            // NotRequired.
            switch (Load(nominalCode).ShowUserValue)
            {
                case "Y":
                    return IsRequired.IsCompulsary;
                case "O":
                    return IsRequired.IsOptional;
                default:
                    return IsRequired.NotRequired;
            }
        }

        public string Ledger(int nominalId)
        {
            return Load(nominalId).LedgerCode;
        }

        public string Ledger(string nominalCode)
        {
            return Load(nominalCode).LedgerCode;
        }

        public string NominalCode(int nominalId)
        {
            return Load(nominalId).Code;
        }

        /// <summary>
        /// The inter-company nominal is the one named by the company's inter-company parameter.
        /// </summary>
        public NominalInterCompanySettings NominalInterCompanySettings(string nominalCode)
        {
            var nominal = Load(nominalCode);
            // The parameter is read for the active database. It is trimmed before the comparison,
            // but the nominal code is not.
            var interCompanyNominal = _parameterService.GetStringParameter(StringParameters.InterCompanyNominal, MelretixNetSession.ActiveDatabase);

            return new NominalInterCompanySettings
            {
                NominalCode = nominal.Code,
                ServerName = MelretixNetSession.ServerName,
                DatabaseCode = MelretixNetSession.ActiveDatabase,
                CompanyCode = nominal.CompanyCode,
                IsInterCompany = !string.IsNullOrWhiteSpace(interCompanyNominal) && interCompanyNominal.Trim() == nominal.Code
            };
        }

        public string NominalTitle(string nominalCode)
        {
            return Load(nominalCode).Title;
        }

        private IPSFNetDataItem ExistingNetDataItem(string nominalCode)
        {
            var netDataItem = BusinessObject.Nominal(nominalCode);

            // Only an item whose State is DataStates.None is accepted. A null item, or one in any
            // other state, raises a FrameworkException.
            if (netDataItem == null || netDataItem.State != DataStates.None)
            {
                var error = $"The nominal '{nominalCode}' could not be found.";
                Log.Debug(error);
                throw new FrameworkException(error);
            }

            return netDataItem;
        }

        private Nominal EnsureCanView(Nominal nominal, string description)
        {
            if (nominal == null)
            {
                var error = $"Unable to locate the nominal {description}.";
                Log.Debug(error);
                throw new FrameworkException(error);
            }

            // Super users pass unless the view role is the no-access role. Other users pass when
            // they are in the admin group, when the role is null, or when their group holds the
            // role. An empty-string role counts as unset only for super users.
            var allowed = MelretixNetSession.IsSuperUser
                ? string.IsNullOrWhiteSpace(nominal.RoleView) || nominal.RoleView != AppConstants.NoAccessRole
                : MelretixNetSession.UserIsInAdminGroup || nominal.RoleView == null || HasRole(nominal.RoleView);

            if (!allowed)
            {
                var error = $"You do not have permission to access the nominal {description}.";
                Log.Debug(error);
                throw new FrameworkException(error);
            }

            return nominal;
        }

        private Nominal FindNominal(int nominalId, string nominalCode)
        {
            // Only the company filter applies here, with no role or security filter. A non-zero id
            // takes precedence over the code.
            var nominals = DataContext.Nominals.AsQueryable().Where(n => n.CompanyCode == MelretixNetSession.Company);

            return nominalId != 0
                ? nominals.FirstOrDefault(n => n.Id == nominalId)
                : nominals.FirstOrDefault(n => n.Code == nominalCode);
        }

        private CoreAccount NominalAccount(Nominal nominal, string accountCode)
        {
            // Without a ledger or an account code there is nothing to match, so null is returned
            // without a query.
            if (string.IsNullOrWhiteSpace(nominal.LedgerCode) || string.IsNullOrWhiteSpace(accountCode))
                return null;

            return DataContext.CoreAccounts.AsQueryable().FirstOrDefault(a => a.LedgerCode == nominal.LedgerCode && a.Code == accountCode);
        }

        private IQueryable<AccountingDetailLine> BalanceLines(BalanceCalculationRequest request)
        {
            if (request == null)
                throw new ArgumentNullException(nameof(request));

            // Load confirms the nominal exists and is viewable before any lines are read. Lines
            // are then matched by nominal code alone.
            var nominal = Load(request.NominalCode);

            var lines = DataContext.AccountingDetailLines.AsQueryable().Where(d => d.NominalCode == nominal.Code);

            // Each blank criterion is left out. A request with only a nominal code therefore
            // covers every line of that nominal, across all years and periods.
            if (!string.IsNullOrWhiteSpace(request.AccountCode))
                lines = lines.Where(d => d.AccountCode == request.AccountCode);
            if (!string.IsNullOrWhiteSpace(request.YearCode))
                lines = lines.Where(d => d.YearCode == request.YearCode);
            if (!string.IsNullOrWhiteSpace(request.PeriodCode))
                lines = lines.Where(d => d.PeriodCode == request.PeriodCode);

            return lines;
        }

        private static string RoleFor(SecurityCheck check, string roleView, string roleModify, string rolePost)
        {
            // A Post check uses the post role, Change uses the modify role, and any other check
            // uses the view role.
            return check == SecurityCheck.Post ? rolePost : check == SecurityCheck.Change ? roleModify : roleView;
        }

        private bool HasRole(string role)
        {
            // A null role means no restriction.
            if (role == null)
                return true;

            if (MelretixNetSession.IsSuperUser)
                return role != AppConstants.NoAccessRole;

            // Other users need a row linking their session user group to the role name.
            return DataContext.UserGroupRoles.AsQueryable().Any(r => r.UserGroup == MelretixNetSession.UserGroup && r.Name == role);
        }

        private List<Nominal> ApplyJoins(IQueryable<Nominal> nominals)
        {
            // The group join with DefaultIfEmpty keeps nominals that have no comment, and ToList
            // runs it all as one query.
            var joins = nominals
                .GroupJoin(
                    DataContext.Comments.AsQueryable(),
                    nominal => nominal.CommentId,
                    comment => comment.Id, (nominal, comments) => new
                    {
                        Nominal = nominal,
                        Comment = comments.DefaultIfEmpty().FirstOrDefault()
                    })
                .ToList();

            // Comment is assigned after materialisation, because the query returns it alongside
            // the entity rather than inside it.
            joins.ForEach(x => x.Nominal.Comment = x.Comment);
            return joins.Select(x => x.Nominal).ToList();
        }
    }
}
