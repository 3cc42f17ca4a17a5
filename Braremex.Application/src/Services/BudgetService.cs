/*
 * Serves budget records in two ways. Reads go through the LINQ data context, where
 * ApplySecurityAndFilters first applies the caller's load options and then, unless the user is an
 * admin or superuser, hides budgets above the session's group access level. Writes, validation and
 * document checks go through the business object: domain values are copied onto a net data item
 * with PopulateNetDataItemProperties, and that item is passed to UpdateData, ValidateData or
 * CheckDocument. Update and Delete find a stored budget by its code, and Load, Update and Delete
 * throw FrameworkException when no budget is found. Search turns its request into a filter
 * expression and reuses LoadHeaders, so searches obey the same access rule as plain loads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Braremex.Application.Common.Accounting;
using Braremex.Domain;
using Braremex.Domain.Accounting;
using Braremex.Domain.Common;
using Braremex.Domain.Exceptions;
using Braremex.Domain.Headers;
using Braremex.Domain.Requests;
using MELRETIXNetObjects;
using static MELRETIXNetObjects.MELRETIXBusinessObjectBase;

namespace Braremex.Application.Services
{
    public class BudgetService : NetDataItemServiceBase<Budget, PSFCI_Budget.FieldIndices, IPSFBO_Budgets>, IBudgetService
    {
        public BudgetService(IPSFSession melretixNetSession, IPSFBO_Budgets businessObject, Data.Common.IStandardDataContext dataContext) : base(melretixNetSession, businessObject, dataContext)
        {
        }

        /// <summary>
        /// A new logger tagged with BudgetService is created on every read of this property.
        /// </summary>
        protected override Braremex.Common.Log Log
        {
            get { return Braremex.Common.Log.CreateFor<BudgetService>(); }
        }

        /// <summary>
        /// Runs the same query as LoadAll(options), but with LoadOptions.ViewOnly() in place of
        /// caller-supplied options.
        /// </summary>
        public List<Budget> LoadAll()
        {
            Log.Debug("Loading all budgets...");

            var budgets = DataContext.Budgets.AsQueryable();
            budgets = ApplySecurityAndFilters(budgets, LoadOptions.ViewOnly());
            // ToList executes the query, so the options and the access-level filter added above
            // are part of the single query that runs here.
            var listOfBudgets = budgets.ToList();


            Log.Debug($"{listOfBudgets.Count} budgets loaded.");

            return listOfBudgets;
        }

        public List<Budget> LoadAll(LoadOptions options)
        {
            if (options == null) { throw new ArgumentNullException(nameof(options)); }
            // Options are checked against the Budget type before they are applied to the query.
            options.ValidateFor<Budget>();

            Log.Debug($"Loading all budgets with filter '{options.Filter}' order: '{options.Order}' security: '{options.SecurityFilter}'");

            var budgets = DataContext.Budgets.AsQueryable();
            budgets = ApplySecurityAndFilters(budgets, options);
            var listOfBudgets = budgets.ToList();


            Log.Debug($"{listOfBudgets.Count} budgets loaded.");

            return listOfBudgets;
        }

        public List<GenericHeader> LoadHeaders()
        {
            return LoadHeaders(LoadOptions.ViewOnly());
        }

        public List<GenericHeader> LoadHeaders(LoadOptions options)
        {
            if (options == null) { throw new ArgumentNullException(nameof(options)); }
            options.ValidateFor<Budget>();

            Log.Debug($"Loading budget headers with filter '{options.Filter}', order: '{options.Order}' and security: '{options.SecurityFilter}'");

            var budgets = DataContext.Budgets.AsQueryable();
            budgets = ApplySecurityAndFilters(budgets, options);

            // The projection is part of the query, so each header carries only Id, Code and Title.
            var budgetHeaders = budgets.Select(x => new GenericHeader { Id = x.Id, Code = x.Code, Title = x.Title }).ToList();

            Log.Debug($"{budgetHeaders.Count} budget headers loaded.");

            return budgetHeaders;
        }

        public Budget Load(string code)
        {
            if (string.IsNullOrWhiteSpace(code)) { throw new EmptyArgumentException("code"); }

            Log.Debug($"Loading budget with code '{code}'...");

            // The code filter is added before security and load options, so all three conditions
            // apply to the same query.
            var budgets = DataContext.Budgets.AsQueryable().Where(x => x.Code == code);
            budgets = ApplySecurityAndFilters(budgets, LoadOptions.ViewOnly());
            // SingleOrDefault returns null when no visible budget has this code, and throws if
            // more than one matches.
            var budget = budgets.SingleOrDefault();

            if (budget == null)
            {
                var message = $"The budget with code '{code}' could not be found.";

                Log.Debug(message);

                throw new FrameworkException(message);
            }

            // Admins and superusers skip this check. Anyone else is refused when the budget's
            // AccessLevel is above their GroupAccessLevel, e.g. a level 5 budget against group
            // level 3.
            if (MelretixNetSession.UserIsInAdminGroup == false && MelretixNetSession.IsSuperUser == false && budget.AccessLevel > MelretixNetSession.GroupAccessLevel)
            {
                var message = $"You do not have permission to access the budget with code '{code}'.";

                Log.Debug(message);

                throw new FrameworkException(message);
            }

            Log.Debug($"Budget with code '{code}' loaded.");

            return budget;
        }

        public async Task<Budget> Add(Budget budget)
        {
            if (budget == null) { throw new ArgumentNullException(nameof(budget)); }

            // The synchronous business-object work runs on a thread-pool thread through Task.Run,
            // and its result is awaited.
            return await Task.Run(() =>
            {
                Log.Debug("Adding new budget");

                // A new, empty item receives the values from budget. After UpdateData succeeds,
                // the same item is converted back into the returned Budget.
                var item = new PSFCI_Budget();
                PopulateNetDataItemProperties(item, budget);

                var result = BusinessObject.UpdateData(item);
                EnsureBusinessObjectSuccess(result);

                return ConvertFromNetDataItem<Budget>(item);
            });
        }

        public async Task<Budget> Update(Budget budget)
        {
            if (budget == null) { throw new ArgumentNullException(nameof(budget)); }

            return await Task.Run(() =>
            {
                Log.Debug("Updating existing budget");

                // Only an item that exists and is in the DsDataLoaded state counts as found.
                var item = BusinessObject.Budget(budget.Code);
                if (item == null || item.State != DataStates.DsDataLoaded)
                {
                    var message = $"The budget '{budget.Code}' could not be found.";
                    Log.Debug(message);

                    throw new FrameworkException(message);
                }

                // The caller's values are copied over the loaded item, so the save applies to the
                // record matched by budget.Code.
                PopulateNetDataItemProperties(item, budget);

                var result = BusinessObject.UpdateData(item);
                EnsureBusinessObjectSuccess(result);

                return ConvertFromNetDataItem<Budget>(item);
            });
        }

        public void Delete(string code)
        {
            if (string.IsNullOrWhiteSpace(code)) { throw new EmptyArgumentException("code"); }

            Log.Debug($"Deleting budget");

            var item = BusinessObject.Budget(code);

            if (item == null || item.State != DataStates.DsDataLoaded)
            {
                var message = $"The budget'{code}' could not be found.";

                Log.Debug(message);

                throw new FrameworkException(message);
            }

            // Deletion takes two steps: MarkDeleted flags the loaded item, and UpdateData commits
            // it. Its result passes through EnsureBusinessObjectSuccess, as in Add and Update.
            item.MarkDeleted();

            var result = BusinessObject.UpdateData(item);
            EnsureBusinessObjectSuccess(result);
        }

        public List<GenericHeader> Search(SearchRequest request)
        {
            if (request == null) { throw new ArgumentNullException(nameof(request)); }

            // The two parts are joined with " && " only when both a filter and a search term
            // exist. For example, filter "AccessLevel > 1" and term "AB" become: (AccessLevel > 1)
            // && (Code.Contains("AB") || Title.Contains("AB")).
            if (string.IsNullOrWhiteSpace(request.Filter) == false && string.IsNullOrWhiteSpace(request.SearchTerm) == false)
            {
                request.Filter = $"({request.Filter}) && ";
            }

            if (string.IsNullOrWhiteSpace(request.SearchTerm) == false)
            {
                // Each double quote in the term is doubled, because the term is placed inside a
                // quoted literal in the filter text: a"b becomes a""b.
                var searchTerm = request.SearchTerm.Replace("\"", "\"\"");

                // CodeOnly matches the term against Code alone; otherwise a match in either Code
                // or Title is enough.
                if (request.CodeOnly)
                {
                    request.Filter += $"Code.Contains(\"{searchTerm}\")";
                }
                else
                {
                    request.Filter += $"(Code.Contains(\"{searchTerm}\") || Title.Contains(\"{searchTerm}\"))";
                }
            }

            // request.Filter has been rewritten in place, so the caller's request holds the
            // combined expression after this call. The request itself serves as the load options.
            return LoadHeaders(request);
        }

        public bool BudgetExists(string budgetCode)
        {
            if (string.IsNullOrWhiteSpace(budgetCode)) { throw new EmptyArgumentException("budgetCode"); }

            // The answer comes from the business object, not from the data context.
            return BusinessObject.BudgetExists(budgetCode);
        }

        public BudgetStatus CheckDocument(AccountingDocument document)
        {
            if (document == null) { throw new ArgumentNullException(nameof(document)); }

            var netDataItem = new PSFCI_Document();
            // Accounting and sales documents are checked from their own fields only. No detail
            // lines are attached, unlike the purchasing overload.
            PopulateNetDataItemProperties(netDataItem, document);

            return BusinessObject.CheckDocument(netDataItem);
        }

        public BudgetStatus CheckDocument(PurchasingDocument document)
        {
            if (document == null) { throw new ArgumentNullException(nameof(document)); }

            IPSFNetDataItem netDataItem = new PSFCI_Document();
            PopulateNetDataItemProperties(netDataItem, document);

            // The association list has type DtPSFCI_PORDDET. Each DetailLine adds one populated
            // entry, so CheckDocument sees the document together with all of its lines.
            var details = netDataItem.AssocList(MELRETIXNetObjects.DataTypes.DtPSFCI_PORDDET);

            foreach (var detail in document.DetailLines)
            {
                var detailItem = details.AddNew();
                PopulateNetDataItemProperties(detailItem, detail);
            }

            return BusinessObject.CheckDocument(netDataItem);
        }

        public BudgetStatus CheckDocument(SalesDocument document)
        {
            if (document == null) { throw new ArgumentNullException(nameof(document)); }

            var netDataItem = new PSFCI_Document();
            PopulateNetDataItemProperties(netDataItem, document);

            return BusinessObject.CheckDocument(netDataItem);
        }

        public IsInUse CheckBudgetCode(string budgetCode)
        {
            if (string.IsNullOrWhiteSpace(budgetCode)) { throw new EmptyArgumentException("budgetCode"); }

            return BusinessObject.CheckBudgetCode(budgetCode);
        }

        public string DefaultBudget()
        {
            return BusinessObject.DefaultBudget;
        }

        /// <summary>
        /// Builds a new item as Add does, but passes it to ValidateData instead of UpdateData.
        /// CreateValidationResult turns the business-object result into a ValidationResult.
        /// </summary>
        public async Task<ValidationResult> Validate(Budget budget)
        {
            if (budget == null) { throw new ArgumentNullException(nameof(budget)); }

            return await Task.Run(() =>
            {
                var item = new PSFCI_Budget();
                PopulateNetDataItemProperties(item, budget);

                var result = BusinessObject.ValidateData(item);
                return CreateValidationResult(result);
            });
        }

        #region Private methods

        /// <summary>
        /// Load options are applied first. For users who are neither admins nor superusers, the
        /// query then keeps only budgets with AccessLevel at or below GroupAccessLevel: group level
        /// 3 sees levels up to 3 but not 4.
        /// </summary>
        private IQueryable<Budget> ApplySecurityAndFilters(IQueryable<Budget> queryable, LoadOptions loadOptions)
        {
            queryable = queryable.ApplyLoadOptions(loadOptions);

            if (MelretixNetSession.UserIsInAdminGroup || MelretixNetSession.IsSuperUser) { return queryable; }

            queryable = queryable.Where(x => x.AccessLevel <= MelretixNetSession.GroupAccessLevel);

            return queryable;
        }

        #endregion
    }
}
