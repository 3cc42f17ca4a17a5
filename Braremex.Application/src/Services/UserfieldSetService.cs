/*
 * Serves userfield sets through two paths. Reads query DataContext.UserfieldSets with view-only
 * load options applied, while writes and checks go through the business object using
 * PSFCI_UserfieldSet items. A write fills an item from the domain object, passes it to UpdateData,
 * raises on a failed result through EnsureBusinessObjectSuccess, and converts that same item back
 * to a UserfieldSet. Add, Update and Validate wrap the synchronous business object calls in
 * Task.Run, while Delete runs on the caller's thread. The existence and in-use checks both call
 * IsUserfieldSetInUse and differ only in the flag they pass.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Braremex.Application.Common;
using Braremex.Application.Common.Accounting;
using Braremex.Common;
using Braremex.Data.Common;
using Braremex.Domain;
using Braremex.Domain.Accounting;
using Braremex.Domain.Common;
using Braremex.Domain.Exceptions;
// ReSharper disable CheckNamespace
using MELRETIXNetObjects;
// ReSharper restore CheckNamespace

namespace Braremex.Application.Services
{
    public class UserfieldSetService : NetDataItemServiceBase<UserfieldSet, PSFCI_UserfieldSet.FieldIndices, IPSFBO_Misc>, IUserfieldSetService
    {
        public UserfieldSetService(IPSFSession melretixNetSession, IPSFBO_Misc businessObject, IStandardDataContext dataContext)
            : base(melretixNetSession, businessObject, dataContext)
        {
        }

        protected override Log Log => Log.CreateFor<UserfieldSetService>();

        /// <summary>
        /// LoadOptions.ViewOnly() is applied even though no options are passed, so results go
        /// through the same view-only options as the single-set loads below.
        /// </summary>
        public List<UserfieldSet> LoadAll()
        {
            Log.Debug("Loading all userfield sets...");

            var result = DataContext.UserfieldSets
                .AsQueryable()
                .ApplyLoadOptions(LoadOptions.ViewOnly())
                .ToList();

            Log.Debug($"{result.Count} userfield sets loaded.");

            return result;
        }

        public List<UserfieldSet> LoadAll(LoadOptions options)
        {
            if (options == null)
            {
                throw new ArgumentNullException(nameof(options));
            }

            // The options are checked for UserfieldSet before any query is built or logged.
            options.ValidateFor<UserfieldSet>();

            Log.Debug($"Loading all userfield sets with filter '{options.Filter}' order: '{options.Order}' security: '{options.SecurityFilter}'");

            var result = DataContext.UserfieldSets
                .AsQueryable()
                .ApplyLoadOptions(options)
                .ToList();

            Log.Debug($"{result.Count} userfield sets loaded.");

            return result;
        }

        public UserfieldSet Load(string code)
        {
            // Null, empty or whitespace-only names are rejected up front with
            // EmptyArgumentException instead of being searched for.
            if (string.IsNullOrWhiteSpace(code))
            {
                throw new EmptyArgumentException("code");
            }

            Log.Debug($"Loading userfield set with name '{code}'...");

            // The name must match exactly, and the match runs after the view-only options, so a
            // set excluded by those options is reported as not found. Two sets with the same name
            // make SingleOrDefault throw.
            var result = DataContext.UserfieldSets
                .AsQueryable()
                .ApplyLoadOptions(LoadOptions.ViewOnly())
                .SingleOrDefault(x => x.Name == code);

            if (result == null)
            {
                var message = $"A userfield set with name '{code}' could not be found.";
                Log.Debug(message);
                throw new FrameworkException(message);
            }

            Log.Debug($"Userfield set with name '{code}' loaded.");

            return result;
        }

        public UserfieldSet Load(int id)
        {
            Log.Debug($"Loading userfield set with ID '{id}'...");

            // Same view-only lookup as by name, keyed on Id. When no row matches, the method
            // throws FrameworkException rather than returning null.
            var result = DataContext.UserfieldSets
                .AsQueryable()
                .ApplyLoadOptions(LoadOptions.ViewOnly())
                .SingleOrDefault(x => x.Id == id);

            if (result == null)
            {
                var message = $"A userfield set with ID '{id}' could not be found.";
                Log.Debug(message);
                throw new FrameworkException(message);
            }

            Log.Debug($"Userfield set with ID '{id}' loaded.");

            return result;
        }

        public async Task<UserfieldSet> Add(UserfieldSet userfieldSet)
        {
            // Because this is an async method, the exception from this null check reaches the
            // caller through the returned task, like failures inside Task.Run.
            if (userfieldSet == null)
            {
                throw new ArgumentNullException(nameof(userfieldSet));
            }

            return await Task.Run(() =>
            {
                Log.Debug("Adding new userfield set");

                // Adds start from a fresh item, so its properties come only from the input set.
                var netDataItem = new PSFCI_UserfieldSet();

                PopulateNetDataItemProperties(netDataItem, userfieldSet);

                var updateResult = BusinessObject.UpdateData(netDataItem);

                EnsureBusinessObjectSuccess(updateResult);

                // The result is converted from the item handed to UpdateData, not from the input,
                // so it reflects whatever that item holds after the update.
                return ConvertFromNetDataItem<UserfieldSet>(netDataItem);
            });
        }

        public async Task<UserfieldSet> Update(UserfieldSet userfieldSet)
        {
            if (userfieldSet == null)
            {
                throw new ArgumentNullException(nameof(userfieldSet));
            }

            return await Task.Run(() =>
            {
                Log.Debug("Updating existing userfield set");

                // The existing item is fetched by the input's Id. An item that is missing, or
                // whose State is anything other than Normal, is refused, and the message names the
                // set by its Name.
                var netDataItem = BusinessObject.UserfieldSet(userfieldSet.Id);

                if (netDataItem == null || netDataItem.State != DataStates.Normal)
                {
                    var message = $"The userfieldSet '{userfieldSet.Name}' could not be found.";
                    Log.Debug(message);
                    throw new FrameworkException(message);
                }

                PopulateNetDataItemProperties(netDataItem, userfieldSet);

                var updateResult = BusinessObject.UpdateData(netDataItem);

                EnsureBusinessObjectSuccess(updateResult);

                return ConvertFromNetDataItem<UserfieldSet>(netDataItem);
            });
        }

        public void Delete(int id)
        {
            Log.Debug("Deleting userfield set");

            var netDataItem = BusinessObject.UserfieldSet(id);
            if (netDataItem == null || netDataItem.State != DataStates.Normal)
            {
                var message = $"The userfield set with id: {id} could not be found.";
                Log.Debug(message);
                throw new FrameworkException(message);
            }
            // Marking has to come before UpdateData, which is the call that submits the item; its
            // result is checked like any other write.
            netDataItem.MarkDeleted();
            var updateResult = BusinessObject.UpdateData(netDataItem);
            EnsureBusinessObjectSuccess(updateResult);
        }

        public async Task<ValidationResult> Validate(UserfieldSet userfieldSet)
        {
            if (userfieldSet == null)
            {
                throw new ArgumentNullException(nameof(userfieldSet));
            }

            return await Task.Run(() =>
            {
                // Validation builds a new item from the input rather than loading the stored one,
                // and nothing is saved; the business object's result is turned into a
                // ValidationResult.
                var netDataItem = new PSFCI_UserfieldSet();

                PopulateNetDataItemProperties(netDataItem, userfieldSet);

                var validationResult = BusinessObject.ValidateData(netDataItem);

                return CreateValidationResult(validationResult);
            });
        }

        public UserfieldSet LoadGlobalSet()
        {
            Log.Debug("Loading global set");

            // The global set comes from the business object's parameterless UserfieldSet call,
            // with no id and no not-found check before conversion.
            var netDataItem = BusinessObject.UserfieldSet();

            return ConvertFromNetDataItem<UserfieldSet>(netDataItem);
        }

        public bool IsAccountingGlobalUserfieldSet(int id)
        {
            Log.Debug($"Checking if userfield set with id: {id} is the global set");

            return BusinessObject.IsTheGlobalUserfieldSet(id);
        }

        public bool IsAnyGlobalUserfieldSet(int id)
        {
            Log.Debug($"Checking if userfield set with id: {id} is a global set");

            return BusinessObject.IsAnyGlobalUserfieldSet(id);
        }

        public bool DoesUserfieldSetExist(int id)
        {
            Log.Debug($"Checking if userfield set with id: {id} exists");

            // Passing false to IsUserfieldSetInUse and treating every value other than NotFound as
            // present turns the in-use query into an existence test.
            return BusinessObject.IsUserfieldSetInUse(id, false) != IsInUse.NotFound;
        }

        public bool DoesUserfieldSetExist(string setName)
        {
            if (string.IsNullOrWhiteSpace(setName))
            {
                throw new EmptyArgumentException("setName");
            }

            Log.Debug($"Checking if userfield set '{setName}' exists");

            return BusinessObject.IsUserfieldSetInUse(setName, false) != IsInUse.NotFound;
        }

        public IsInUse IsUserfieldSetInUse(int id)
        {
            Log.Debug($"Checking if userfield set with id: {id} is in use");

            // Here the flag is true, and the IsInUse value is returned unchanged for the caller to
            // interpret.
            return BusinessObject.IsUserfieldSetInUse(id, true);
        }

        public IsInUse IsUserfieldSetInUse(string setName)
        {
            if (string.IsNullOrWhiteSpace(setName))
            {
                throw new EmptyArgumentException("setName");
            }

            Log.Debug($"Checking if userfield set '{setName}' is in use");

            return BusinessObject.IsUserfieldSetInUse(setName, true);
        }

        public UserfieldSetMembership IsUserfieldInSet(int id)
        {
            Log.Debug($"Checking if userfield with id: {id} is in a set");

            return BusinessObject.UserfieldIsInSet(id);
        }

        public List<UserfieldSetEntry> DetailAnalysisFieldsForNominal(string nominalCode)
        {
            if (string.IsNullOrWhiteSpace(nominalCode))
            {
                throw new EmptyArgumentException("nominalCode");
            }

            Log.Debug($"Loading detail analysis fields for nominal: {nominalCode}");

            // A blank nominal code is rejected above; the list from the business object is
            // converted into UserfieldSetEntry objects by ConvertFromNetDataList.
            var netDataList = BusinessObject.GetDetailAnalysisFieldsForNominal(nominalCode);
            return ConvertFromNetDataList<UserfieldSetEntry>(netDataList);
        }
    }
}
