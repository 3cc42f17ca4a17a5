namespace Braremex.Application.Services
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using Task = System.Threading.Tasks.Task;

    using Braremex.Application.Common.Accounting;
    using Braremex.Common;
    using Braremex.Data.Common;
    using Braremex.Domain;
    using Braremex.Domain.Accounting;
    using Braremex.Domain.Common;
    using Braremex.Domain.Exceptions;

    using MELRETIXNetObjects;

    /// <summary>
    /// Service for Budget Profiles.
    /// </summary>
    public class BudgetProfileService : NetDataItemServiceBase<BudgetProfile, PSFCI_Budget.FieldIndices, IPSFBO_Budgets>, IBudgetProfileService
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="BudgetProfileService"/> class.
        /// </summary>
        /// <param name="melretixNetSession"><see cref="IPSFSession"/> instance.</param>
        /// <param name="businessObject"><see cref="IPSFBO_Budgets"/> instance.</param>
        /// <param name="dataContext">Data context instance.</param>
        public BudgetProfileService(IPSFSession melretixNetSession, IPSFBO_Budgets businessObject, IStandardDataContext dataContext)
            : base(melretixNetSession, businessObject, dataContext)
        {
        }

        /// <summary>
        /// Gets a <see cref="Log"/> based on type <see cref="BudgetProfileService"/>.
        /// </summary>
        protected override Log Log
        {
            // A new Log is created on every access rather than cached.
            get
            {
                return Log.CreateFor<BudgetProfileService>();
            }
        }

        /// <summary>
        /// Load all budget profiles.
        /// </summary>
        /// <returns>List of budget profiles.</returns>
        public List<BudgetProfile> LoadAll()
        {
            Log.Debug("Loading all budget profiles...");
            // Without explicit options, the list is loaded with LoadOptions.ViewOnly applied to
            // every profile.
            var result = DataContext.BudgetProfiles.AsQueryable().ApplyLoadOptions(LoadOptions.ViewOnly()).ToList();
            Log.Debug(string.Format("{0} budget profiles loaded.", result.Count));
            return result;
        }

        /// <summary>
        /// Load all budget profile according to criteria.
        /// </summary>
        /// <param name="options">Load options.</param>
        /// <returns>List of budget profiles.</returns>
        public List<BudgetProfile> LoadAll(LoadOptions options)
        {
            if (options == null)
            {
                throw new ArgumentNullException("options");
            }

            // The options are validated against BudgetProfile before the query is built. The log
            // line then records the filter, order and security filter actually used.
            options.ValidateFor<BudgetProfile>();
            Log.Debug(string.Format("Loading all budgets profiles with filter '{0}' order: '{1}' security: '{2}'", options.Filter, options.Order, options.SecurityFilter));
            // The query runs at ToList, so the count logged next is the number of rows returned
            // after the options were applied.
            var result = DataContext.BudgetProfiles.AsQueryable().ApplyLoadOptions(options).ToList();
            Log.Debug(string.Format("{0} budget profiles loaded.", result.Count));
            return result;
        }

        /// <summary>
        /// Load a budget profile by code.
        /// </summary>
        /// <param name="code">The unique code for the budget profile.</param>
        /// <returns>The budget profile for the specified parameters.</returns>
        public BudgetProfile Load(string code)
        {
            if (string.IsNullOrWhiteSpace(code))
            {
                throw new EmptyArgumentException("code");
            }

            Log.Debug("Loading budget profile with code '" + code + "'");
            // SingleOrDefault throws if more than one profile shares the code. When none matches,
            // a FrameworkException follows, so Load never returns null.
            var result = DataContext.BudgetProfiles.AsQueryable().SingleOrDefault(x => x.Code == code);
            if (result == null)
            {
                var message = "Unable to find budget profile with code '" + code + "'.";
                Log.Debug(message);
                throw new FrameworkException(message);
            }

            Log.Debug("Budget profile with code '" + code + "' loaded.");
            return result;
        }

        /// <summary>
        /// Add a new budget profile.
        /// </summary>
        /// <param name="profile">Budget profile to be added.</param>
        /// <returns>Added budget profile.</returns>
        public async Task<BudgetProfile> Add(BudgetProfile profile)
        {
            if (profile == null)
            {
                throw new ArgumentNullException("profile");
            }

            // The profile is checked for null before any work is queued with Task.Run.
            return await Task.Run(() =>
            {
                Log.Debug("Adding new budget profile");
                var item = new PSFCI_BudgetProfile();
                this.PopulateNetDataItemProperties(item, profile);
                var result = BusinessObject.UpdateData(item);
                // A failed write throws here, before the item is converted, so the caller never
                // gets back an unsaved profile.
                this.EnsureBusinessObjectSuccess(result);

                return this.ConvertFromNetDataItem<BudgetProfile>(item);
            });
        }

        /// <summary>
        /// Update an existing budget profile.
        /// </summary>
        /// <param name="profile">Budget profile to be updated.</param>
        /// <returns>Updated budget profile.</returns>
        public async Task<BudgetProfile> Update(BudgetProfile profile)
        {
            if (profile == null)
            {
                throw new ArgumentNullException("profile");
            }

            return await Task.Run(() =>
            {
                Log.Debug("Updating existing budget profile");
                // The profile is found through the business object by code, not through
                // DataContext as in Load. A missing item or one not in the Normal state is treated
                // as not found.
                var item = BusinessObject.Profile(profile.Code);

                if (item == null || item.State != DataStates.Normal)
                {
                    var message = "The budget profile '" + profile.Code + "' could not be found.";
                    Log.Debug(message);
                    throw new FrameworkException(message);
                }

                // The existing item is overwritten in place from the profile and saved with
                // UpdateData, whose result is checked before conversion.
                this.PopulateNetDataItemProperties(item, profile);
                var result = BusinessObject.UpdateData(item);
                this.EnsureBusinessObjectSuccess(result);

                return this.ConvertFromNetDataItem<BudgetProfile>(item);
            });
        }

        /// <summary>
        /// Delete a budget profile.
        /// </summary>
        /// <param name="code">Budget profile code.</param>
        public void Delete(string code)
        {
            if (string.IsNullOrWhiteSpace(code))
            {
                throw new EmptyArgumentException("code");
            }

            Log.Debug("Deleting budget profile");
            var item = BusinessObject.Profile(code);

            // Only a profile in the Normal state may be deleted. Any other state raises the same
            // not-found message as Update.
            if (item == null || item.State != DataStates.Normal)
            {
                var message = "The budget profile '" + code + "' could not be found.";
                Log.Debug(message);
                throw new FrameworkException(message);
            }

            // Deletion is done by marking the item and saving it through UpdateData. The business
            // object's result decides whether it succeeds.
            item.MarkDeleted();
            var result = BusinessObject.UpdateData(item);
            this.EnsureBusinessObjectSuccess(result);
        }

        /// <summary>
        /// Returns the business object's in-use answer for the profile code. A blank code throws
        /// before the business object is called, and nothing is logged here.
        /// </summary>
        public IsInUse CheckBudgetProfile(string profileCode)
        {
            if (string.IsNullOrWhiteSpace(profileCode))
            {
                throw new EmptyArgumentException("profileCode");
            }

            return BusinessObject.CheckProfile(profileCode);
        }

        /// <summary>
        /// Validates budget profile.
        /// </summary>
        /// <param name="budgetProfile">Budget profile to be validated.</param>
        /// <returns>A <see cref="ValidationResult"/>.</returns>
        public async Task<ValidationResult> Validate(BudgetProfile budgetProfile)
        {
            if (budgetProfile == null)
            {
                throw new ArgumentNullException("budgetProfile");
            }

            return await Task.Run(() =>
            {
                // Validation fills a new unsaved item and calls ValidateData only, so nothing is
                // stored. Problems come back in the ValidationResult instead of being thrown.
                var item = new PSFCI_BudgetProfile();
                this.PopulateNetDataItemProperties(item, budgetProfile);
                var result = BusinessObject.ValidateData(item);
                return this.CreateValidationResult(result);
            });
        }
    }
}
