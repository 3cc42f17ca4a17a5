/*
 * Serves nominal analysis records: reads go through the data context and writes go through the
 * nominal business object. Every query passes through ApplySecurityAndFilters, which applies the
 * load options and then restricts rows to the session's active company. Add, Update and Delete
 * copy the domain object onto a PSFCI_NominalAnalysis item, hand it to the business object's
 * UpdateData and check the result with EnsureBusinessObjectSuccess. Validate runs the business
 * object's checks without saving. The title and key lookups delegate straight to the business
 * object.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Braremex.Application.Common.Accounting;
using Braremex.Common;
using Braremex.Data.Common;
using Braremex.Domain.Exceptions;
using Braremex.Domain.ExtentionMethods;
using MELRETIXNetObjects;
using static MELRETIXNetObjects.MELRETIXBusinessObjectBase;
using Domain = Braremex.Domain;

namespace Braremex.Application.Services
{
    public class NominalAnalysisService : NetDataItemServiceBase<Domain.Accounting.NominalAnalysis, MELRETIXNetObjects.PSFCI_NominalAnalysis.FieldIndices, IPSFBO_Nominals>, INominalAnalysisService
    {
        public NominalAnalysisService(IPSFSession melretixNetSession, IPSFBO_Nominals businessObject, IStandardDataContext dataContext) : base(melretixNetSession, businessObject, dataContext)
        {
        }

        /// <summary>
        /// Each read of this property creates a logger through Log.CreateFor rather than reusing a
        /// stored one.
        /// </summary>
        protected override Log Log => Log.CreateFor<NominalAnalysisService>();

        public List<Domain.Accounting.NominalAnalysis> LoadAll()
        {            
            Log.Debug("Loading all nominal analysis...");

            var toReturn = DataContext.NominalAnalysis.AsQueryable();
            // ViewOnly options are used when the caller supplies none; the company restriction is
            // added either way.
            toReturn = ApplySecurityAndFilters(toReturn, Domain.LoadOptions.ViewOnly());
            var list = toReturn.ToList();
            
            Log.Debug($"{list.Count} nominal analysis loaded.");
            return list;
        }

        public List<Domain.Accounting.NominalAnalysis> LoadAll(Domain.LoadOptions options)
        {
            // Null options are rejected, and the options are then validated for NominalAnalysis
            // before any query is built.
            if (options == null)
            {
                throw new ArgumentNullException(nameof(options));
            }

            // Validate the load options    
            options.ValidateFor<Domain.Accounting.NominalAnalysis>();
            Log.Debug($"Loading all nominal analysis with filter '{options.Filter}' order: '{options.Order}' security: '{options.SecurityFilter}'");

            var toReturn = DataContext.NominalAnalysis.AsQueryable();
            toReturn = ApplySecurityAndFilters(toReturn, options);
            var list = toReturn.ToList();
            
            Log.Debug($"{list.Count} nominal analysis loaded.");
            return list;
        }

        public Domain.Accounting.NominalAnalysis Load(int index)
        {
            Log.Debug($"Loading nominal analysis at index '{index}'...");

            var queryable = DataContext.NominalAnalysis.AsQueryable();
            queryable = ApplySecurityAndFilters(queryable, Domain.LoadOptions.ViewOnly());

            // The index is matched against Code within the active company. If more than one row
            // matches, SingleOrDefault throws InvalidOperationException rather than
            // FrameworkException.
            var nominalAnalysis = queryable.SingleOrDefault(x => x.Code == index);
            if (nominalAnalysis == null)
            {
                var error = $"Nominal analysis at index '{index}' could not be found.";
                Log.Debug(error);
                throw new FrameworkException(error);
            }

            Log.Debug($"Nominal analysis at index '{index}' loaded.");
            return nominalAnalysis;
        }

        public Domain.Accounting.NominalAnalysis Load(string title)
        {
            if (string.IsNullOrWhiteSpace(title))
            {
                throw new EmptyArgumentException(nameof(title));
            }

            Log.Debug($"Loading nominal analysis with title '{title}'...");

            var queryable = DataContext.NominalAnalysis.AsQueryable();
            queryable = ApplySecurityAndFilters(queryable, Domain.LoadOptions.ViewOnly());

            // Uses the same lookup and not-found rules as Load(int), matching on Title instead of
            // Code.
            var nominalAnalysis = queryable.SingleOrDefault(x => x.Title == title);
            if (nominalAnalysis == null)
            {
                var error = $"Nominal analysis with title '{title}' could not be found.";
                Log.Debug(error);
                throw new FrameworkException(error);
            }

            Log.Debug($"Nominal analysis with title '{title}' loaded.");
            return nominalAnalysis;
        }

        /// <summary>
        /// The null check runs before Task.Run, but because the method is async, the
        /// ArgumentNullException surfaces through the returned task when it is awaited.
        /// </summary>
        public async Task<Domain.Accounting.NominalAnalysis> Add(Domain.Accounting.NominalAnalysis nominalAnalysis)
        {
            if (nominalAnalysis == null)
            {
                throw new ArgumentNullException(nameof(nominalAnalysis));
            }

            return await Task.Run(() =>
            {
                Log.Debug("Adding new nominal analysis");
                var businessObjectItem = new PSFCI_NominalAnalysis();

                PopulateNetDataItemProperties(businessObjectItem, nominalAnalysis);

                var result = BusinessObject.UpdateData(businessObjectItem);
                EnsureBusinessObjectSuccess(result);
                // The result is converted from the business object item after UpdateData, not
                // taken from the argument, so it reflects the item's state after saving.
                return ConvertFromNetDataItem<Domain.Accounting.NominalAnalysis>(businessObjectItem);
            });
        }

        public async Task<Domain.Accounting.NominalAnalysis> Update(Domain.Accounting.NominalAnalysis nominalAnalysis)
        {
            if (nominalAnalysis == null)
            {
                throw new ArgumentNullException(nameof(nominalAnalysis));
            }

            return await Task.Run(() =>
            {
                Log.Debug("Updating existing nominal analysis");
                // The item must be found and be in the ReadyForUse state; any other state is
                // treated the same as a missing record.
                var businessObjectItem = BusinessObject.AnalysisCode(nominalAnalysis.Code);
                if (businessObjectItem == null || businessObjectItem.State != DataStates.ReadyForUse)
                {
                    var message = $"The nominal analysis with code '{nominalAnalysis.Code}' could not be found.";

                    Log.Debug(message);
                    throw new FrameworkException(message);
                }

                // Values from the argument overwrite the loaded item's properties before it is
                // saved.
                PopulateNetDataItemProperties(businessObjectItem, nominalAnalysis);

                var result = BusinessObject.UpdateData(businessObjectItem);
                EnsureBusinessObjectSuccess(result);

                return ConvertFromNetDataItem<Domain.Accounting.NominalAnalysis>(businessObjectItem);
            });
        }

        /// <summary>
        /// Runs synchronously, unlike Add and Update, and uses the same lookup and state check as
        /// Update.
        /// </summary>
        public void Delete(int code)
        {
            Log.Debug("Deleting nominal analysis");
            var businessObjectItem = BusinessObject.AnalysisCode(code);
            if (businessObjectItem == null || businessObjectItem.State != DataStates.ReadyForUse)
            {
                var message = $"The nominal analysis with code '{code}' could not be found.";

                Log.Debug(message);
                throw new FrameworkException(message);
            }

            // Mark it for deletion
            businessObjectItem.MarkDeleted();

            // Validate & save
            var result = BusinessObject.UpdateData(businessObjectItem);
            EnsureBusinessObjectSuccess(result);
        }

        /// <summary>
        /// Builds a fresh item as Add does but calls ValidateData instead of UpdateData, so nothing
        /// is saved; the business object's verdict is returned as a ValidationResult rather than
        /// thrown.
        /// </summary>
        public async Task<Domain.ValidationResult> Validate(Domain.Accounting.NominalAnalysis nominalAnalysis)
        {
            if (nominalAnalysis == null)
            {
                throw new ArgumentNullException(nameof(nominalAnalysis));
            }

            return await Task.Run(() =>
            {
                var businessObjectItem = new PSFCI_NominalAnalysis();
                PopulateNetDataItemProperties(businessObjectItem, nominalAnalysis);

                var result = BusinessObject.ValidateData(businessObjectItem);

                return CreateValidationResult(result);
            });
        }

        public string AnalysisCodeTitle(int index)
        {
            Log.Debug($"Retrieving title for nominal analysis at index: {index}");
            // The index is not range-checked here; the business object's answer is returned
            // unchanged.
            return BusinessObject.AnalysisCodeTitle(index);
        }

        public List<Domain.Accounting.AnalysisKey> AnalysisKeys(int index)
        {
            Log.Debug($"Loading keys for nominal analysis at index: {index}");
            var data = BusinessObject.AnalysisKeys(index);
            // A null result, or one with no tables, is an error. A first table with no rows gives
            // an empty list.
            if (data == null || data.Tables.Count == 0)
            {
                throw new FrameworkException("Failed to load analysis keys");
            }
            // Each row of the first table supplies KEYVAL as Value and DESCRIPTION as Description;
            // Field<string> turns DBNull cells into null.
            return data.Tables[0].ToList(row => new Domain.Accounting.AnalysisKey { Value = row.Field<string>("KEYVAL"), Description = row.Field<string>("DESCRIPTION") });
        }

        public string AnalysisKeyTitle(int index, string keyValue)
        {
            // Only keyValue is checked; index is passed through unchecked.
            if (string.IsNullOrWhiteSpace(keyValue))
            {
                throw new EmptyArgumentException(nameof(keyValue));
            }

            Log.Debug($"Loading title for analysis key: {keyValue} for nominal analysis: {index}");

            return BusinessObject.AnalysisKeyTitle(index, keyValue);
        }

        private IQueryable<Domain.Accounting.NominalAnalysis> ApplySecurityAndFilters(IQueryable<Domain.Accounting.NominalAnalysis> queryable, Domain.LoadOptions loadOptions)
        {
            // Load options are applied first and the company condition is appended last, so every
            // result is limited to the session's active company whatever the options contain.
            queryable = queryable.ApplyLoadOptions(loadOptions);
            return queryable.Where(x => x.CompanyCode == MelretixNetSession.ActiveCompany);
        }
    }
}
