using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Braremex.Application.Common.Accounting;
using Braremex.Data.Common;
using Braremex.Domain;
using Braremex.Domain.Accounting;
using Braremex.Domain.Exceptions;
using Braremex.Common;
using MELRETIXNetObjects;

namespace Braremex.Application.Services
{
    /// <summary>
    /// Service for analysis indices. Reads go through the data context, while writes and validation
    /// go through the MELRETIX business object.
    /// </summary>
    public class IndexService : NetDataItemServiceBase<Index, PSFCI_Index.FieldIndices, IPSFBO_Indices>, IIndexService
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="IndexService"/> class.
        /// </summary>
        /// <param name="melretixNetSession">The MELRETIX.NET session used to create the MELRETIX.Net object.</param>
        /// <param name="businessObject">The business object.</param>
        /// <param name="dataContext">The data context.</param>
        public IndexService(IPSFSession melretixNetSession, IPSFBO_Indices businessObject, IStandardDataContext dataContext)
            : base(melretixNetSession, businessObject, dataContext)
        {
        }

        /// <summary>
        /// Gets the log used by the service.
        /// </summary>
        protected override Log Log { get { return Log.CreateFor<IndexService>(); } }

        /// <summary>
        /// Loads all <see cref="Index"/> records.
        /// </summary>
        public List<Index> LoadAll()
        {
            Log.Debug("Loading all indices...");
            // LoadOptions.ViewOnly() applies the default view-level filtering, so the result may
            // exclude indices the user cannot see.
            var indices = DataContext.Indices.AsQueryable().ApplyLoadOptions(LoadOptions.ViewOnly()).ToList();
            Log.Debug($"{indices.Count} indices loaded.");
            return indices;
        }

        /// <summary>
        /// Loads all <see cref="Index" /> records meeting the criteria defined within the <paramref name="options" />.
        /// </summary>
        /// <returns>
        /// A list of <see cref="Index" /> objects retrieved from the data source.
        /// </returns>
        public List<Index> LoadAll(LoadOptions options)
        {
            if (options == null)
            {
                throw new ArgumentNullException("options");
            }
            // Validates the options against Index before the filter and order are applied to the
            // query, so an invalid filter or order field is rejected here.
            options.ValidateFor<Index>();
            Log.Debug($"Loading all indices with filter '{options.Filter}' order: '{options.Order}' security: '{options.SecurityFilter}'");
            var result = DataContext.Indices.AsQueryable().ApplyLoadOptions(options).ToList();
            Log.Debug($"{result.Count} indices loaded.");
            return result;
        }

        /// <summary>
        /// Loads the <see cref="Index"/> with the specified code.
        /// </summary>
        /// <param name="code">The code.</param>
        public Index Load(string code)
        {
            if (string.IsNullOrWhiteSpace(code))
            {
                throw new EmptyArgumentException("code");
            }
            Log.Debug($"Loading index '{code}'.");
            // Codes are assumed unique. If two rows match, SingleOrDefault throws
            // InvalidOperationException, not the not-found FrameworkException.
            var index = DataContext.Indices.AsQueryable().Where(x => x.Code == code).ApplyLoadOptions(LoadOptions.ViewOnly()).SingleOrDefault();
            if (index == null)
            {
                var message = $"Unable to locate index '{code}'.";
                Log.Debug(message);
                throw new FrameworkException(message);
            }
            Log.Debug($"Index '{code}' loaded successfully.");
            return index;
        }

        /// <summary>
        /// Adds the specified index.
        /// </summary>
        /// <param name="index">The index.</param>
        public async Task<Index> Add(Index index)
        {

            if (index == null)
            {
                throw new ArgumentNullException("index");
            }
            // The business object call is synchronous and is only moved onto a thread-pool thread,
            // so the session must tolerate use from another thread.
            return await Task.Run(() =>
            {
                Log.Debug("Adding new index");
                var psIndex = new PSFCI_Index();
                PopulateNetDataItemProperties(psIndex, index);

                // UpdateData on a new PSFCI_Index inserts it. The returned Index is read back from
                // psIndex after the save, so it carries values set by the business object.
                var result = BusinessObject.UpdateData(psIndex);

                EnsureBusinessObjectSuccess(result);

                return ConvertFromNetDataItem<Index>(psIndex);
            });
        }

        /// <summary>
        /// Updates the specified index.
        /// </summary>
        /// <param name="index">The index.</param>
        public async Task<Index> Update(Index index)
        {
            if (index == null)
            {
                throw new ArgumentNullException("index");
            }
            return await Task.Run(() =>
            {
                Log.Debug("Updating existing index");
                var psIndex = BusinessObject.Index(index.Code);
                // Only an item in the DS_EXISTING state is updated. Without this check UpdateData
                // could treat a missing code as an insert.
                if (psIndex == null || psIndex.State != DataStates.DS_EXISTING)
                {
                    var message = $"The index '{index.Code}' could not be found.";
                    Log.Debug(message);
                    throw new FrameworkException(message);
                }
                PopulateNetDataItemProperties(psIndex, index);

                var result = BusinessObject.UpdateData(psIndex);

                EnsureBusinessObjectSuccess(result);

                return ConvertFromNetDataItem<Index>(psIndex);
            });
        }

        /// <summary>
        /// Deletes the specified index.
        /// </summary>
        /// <param name="code">The code.</param>
        public void Delete(string code)
        {
            if (string.IsNullOrWhiteSpace(code))
            {
                throw new EmptyArgumentException("code");
            }
            Log.Debug("Deleting index");
            var psIndex = BusinessObject.Index(code);

            if (psIndex == null || psIndex.State != DataStates.DS_EXISTING)
            {
                var message = $"The index '{code}' could not be found.";
                Log.Debug(message);
                throw new FrameworkException(message);
            }
            // Deletion happens only when UpdateData saves the item marked for deletion.
            psIndex.MarkDeleted();

            var result = BusinessObject.UpdateData(psIndex);

            EnsureBusinessObjectSuccess(result);
        }

        /// <summary>
        /// Validates the specified index.
        /// </summary>
        /// <param name="index">The index.</param>
        public async Task<ValidationResult> Validate(Index index)
        {
            if (index == null)
            {
                throw new ArgumentNullException("index");
            }
            return await Task.Run(() =>
            {
                // Validates a fresh, unsaved item built from the input without writing anything,
                // so validating an existing code is checked as if it were a new record.
                var psIndex = new PSFCI_Index();
                PopulateNetDataItemProperties(psIndex, index);

                var result = BusinessObject.ValidateData(psIndex);

                return CreateValidationResult(result);
            });
        }

        /// <summary>
        /// Identifies if an index has a 'closed' set of values.
        /// </summary>
        /// <param name="indexName">Identifies the index whose values need to be tested.</param>
        /// <returns>Returns true (the index does have a closed set of values) or false (the index does not have a closed set of values).</returns>
        /// <remarks>This method exercises the IPSFBO_Indices.IsClosedSet() method.</remarks>
        public bool IsClosedSet(string indexName)
        {
            if (string.IsNullOrWhiteSpace(indexName))
            {
                throw new EmptyArgumentException("indexName");
            }
            Log.Debug($"Checking if index: {indexName} has a closed set of values");
            return BusinessObject.IsClosedSet(indexName);
        }

        /// <summary>
        /// Validates a specified index value
        /// </summary>
        /// <param name="indexName">Contains the name of the index whose values need to be validated.</param>
        /// <param name="value">The value to be tested.</param>
        /// <returns>Returns true (the value is valid) or false (the value is invalid).</returns>
        /// <remarks>This method exercises the IPSFBO_Indices.ValidateIndexValue() method.</remarks>
        public bool ValidateIndexValue(string indexName, string value)
        {
            if (string.IsNullOrWhiteSpace(indexName))
            {
                throw new EmptyArgumentException("indexName");
            }
            if (string.IsNullOrWhiteSpace(value))
            {
                throw new EmptyArgumentException("value");
            }
            Log.Debug($"Validating value: {value} for index: {indexName}");
            var validity = BusinessObject.ValidateIndexValue(indexName, value);
            // iscError means the index itself is unknown and is raised as an exception. Every
            // other result apart from iscValid returns false.
            if (validity == PSFBO_Indices_Base.IndexValueValid.iscError)
            {
                throw new FrameworkException("The specified index does not exist");
            }
            return validity == PSFBO_Indices_Base.IndexValueValid.iscValid;
        }

        /// <summary>
        /// Loads the title of a specified index value.
        /// </summary>
        /// <param name="indexName">The index whose value requires a title.</param>
        /// <param name="value">The value whose title require loading.</param>
        /// <remarks>This method exercises the IPSFBO_Indices_Base.ValueTitle() method.</remarks>
        public string ValueTitle(string indexName, string value)
        {
            if (string.IsNullOrWhiteSpace(indexName))
            {
                throw new EmptyArgumentException("indexName");
            }
            // Blank values throw rather than return an empty title.
            if (string.IsNullOrWhiteSpace(value))
            {
                throw new EmptyArgumentException("value");
            }
            Log.Debug($"Loading title for value: {value} in index: {indexName}");
            return BusinessObject.ValueTitle(indexName, value);
        }
    }
}
