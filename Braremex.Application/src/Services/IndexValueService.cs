/*
 * Reads, searches, adds, updates, deletes and validates index values. Reads query the data
 * context's IndexValues with load options, which default to view-only. Writes go through the
 * business object: a PSFCI_IndexValue item is filled from the domain object, passed to UpdateData
 * or ValidateData, and the returned status is checked or converted. Update and Delete first look
 * up the index by code and then find the value in that index's associated list, throwing
 * FrameworkException if either is missing or not in a no-error state. Search turns a request into
 * a filter expression string and reuses LoadHeaders.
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
using Braremex.Domain.Exceptions;
using Braremex.Domain.Headers;
using Braremex.Domain.Requests;
using MELRETIXNetObjects;

namespace Braremex.Application.Services
{
    public class IndexValueService : NetDataItemServiceBase<IndexValue, PSFCI_IndexValue.FieldIndices, IPSFBO_Indices>,
        IIndexValueService
    {
        public IndexValueService(IPSFSession melretixNetSession, IPSFBO_Indices businessObject, IStandardDataContext dataContext) : base(melretixNetSession, businessObject, dataContext)
        {
        }

        protected override Log Log => Log.CreateFor<IndexValueService>();

        /// <summary>
        /// Matches IndexCode exactly and returns every matching value under view-only options. The
        /// result is an empty list when none match, while a null or blank code throws before any
        /// query runs.
        /// </summary>
        public List<IndexValue> LoadAll(string indexCode)
        {
            if (string.IsNullOrWhiteSpace(indexCode))
            {
                throw new EmptyArgumentException(nameof(indexCode));
            }

            Log.Debug($"Loading values for index '{indexCode}'...");
            
            var loadedIndexValues = DataContext.IndexValues
                .AsQueryable()
                .Where(x => x.IndexCode == indexCode)
                .ApplyLoadOptions(LoadOptions.ViewOnly())
                .ToList();

            Log.Debug($"{loadedIndexValues.Count} index values loaded.");

            return loadedIndexValues;
        }

        /// <summary>
        /// Uses view-only load options with no caller filter or order.
        /// </summary>
        public List<IndexValueHeader> LoadHeaders()
        {
            return LoadHeaders(LoadOptions.ViewOnly());
        }

        public List<IndexValueHeader> LoadHeaders(LoadOptions options)
        {
            if (options == null)
            {
                throw new ArgumentNullException(nameof(options));
            }

            // Options are checked against IndexValue because the filter and order run on
            // IndexValue rows before the projection to headers, so expressions must name
            // IndexValue members.
            options.ValidateFor<IndexValue>();

            Log.Debug($"Loading index value headers with filter '{options.Filter}', order: '{options.Order}' and security: '{options.SecurityFilter}'");

            var filteredData = DataContext.IndexValues.AsQueryable().ApplyLoadOptions(options);

            var headers = filteredData
                .Select(x => new IndexValueHeader()
                {
                    Id = x.Id,
                    Code = x.IndexCode,
                    Value = x.Value,
                    Title = x.Title
                })
                .ToList();

            Log.Debug($"{headers.Count} index value headers loaded.");

            return headers;
        }

        /// <summary>
        /// A value is identified by the pair of index code and value code, and both must be
        /// non-blank.
        /// </summary>
        public IndexValue Load(string indexCode, string valueCode)
        {
            if (string.IsNullOrWhiteSpace(indexCode))
            {
                throw new EmptyArgumentException(nameof(indexCode));
            }
            
            if (string.IsNullOrWhiteSpace(valueCode))
            {
                throw new EmptyArgumentException(nameof(valueCode));
            }

            Log.Debug($"Loading value '{valueCode}' from  index '{indexCode}'...");
            
            // The load options are applied before the match. SingleOrDefault throws
            // InvalidOperationException if more than one row has the same pair, and a missing row
            // is reported below as FrameworkException rather than null.
            var indexValue = DataContext.IndexValues
                .AsQueryable()
                .ApplyLoadOptions(LoadOptions.ViewOnly())
                .SingleOrDefault(x => x.IndexCode == indexCode && x.Value == valueCode);

            if (indexValue == null)
            {
                var message = $"A value with the code '{valueCode}' could not be found in the index '{indexCode}'.";
                Log.Debug(message);
                throw new FrameworkException(message);
            }

            return indexValue;
        }

        public async Task<IndexValue> Add(IndexValue indexValue)
        {
            if (indexValue == null)
            {
                throw new ArgumentNullException(nameof(indexValue));
            }

            // The business object work runs on a thread-pool thread via Task.Run, and the caller
            // awaits its result or exception.
            return await Task.Run(() =>
            {
                Log.Debug("Adding new index value");
                
                PSFCI_IndexValue info = new PSFCI_IndexValue();

                PopulateNetDataItemProperties(info, indexValue);

                // Update the data...
                MELRETIXBusinessObjectBase.StatusUpdateResult status = BusinessObject.UpdateData(info);
                // The item is converted back only after this check returns, so a failed update
                // never yields a returned IndexValue.
                EnsureBusinessObjectSuccess(status);
                
                return ConvertFromNetDataItem<IndexValue>(info);
            });
        }

        public async Task<IndexValue> Update(IndexValue indexValue)
        {
            if (indexValue == null)
            {
                throw new ArgumentNullException(nameof(indexValue));
            }

            // IndexCode and Value are required here because they locate the existing item. The
            // other properties are then copied onto that item.
            if (string.IsNullOrWhiteSpace(indexValue.IndexCode))
            {
                throw new EmptyArgumentException(nameof(indexValue.IndexCode));
            }

            if (string.IsNullOrWhiteSpace(indexValue.Value))
            {
                throw new EmptyArgumentException(nameof(indexValue.Value));
            }

            return await Task.Run(() =>
            {
                Log.Debug("Updating index value");
                
                // Lookup the index value.
                var index = BusinessObject.Index(indexValue.IndexCode);

                // An index that exists but is not in the NoError state is treated the same as a
                // missing one.
                if (index == null || index.State != DataStates.NoError)
                {
                    throw new FrameworkException($"Unable to find index '{indexValue.IndexCode}'");
                }

                // The domain Value property is matched against the ValueCode field within the
                // index's list of PSFCI_IndexValue items.
                var value = index.AssocList(DataTypes.PSFCI_IndexValue).FindItem(PSFCI_IndexValue.FieldIndices.ValueCode, indexValue.Value);

                if (value == null || value.State != DataStates.NoError)
                {
                    throw new FrameworkException($"Unable to find value '{indexValue.Value}' in index '{indexValue.IndexCode}'");
                }

                // Set the values.
                PopulateNetDataItemProperties(value, indexValue);
                
                // Update the data...
                MELRETIXBusinessObjectBase.StatusUpdateResult status = BusinessObject.UpdateData(value);
                EnsureBusinessObjectSuccess(status);

                return ConvertFromNetDataItem<IndexValue>(value);
            });
        }

        /// <summary>
        /// Unlike Add and Update, this runs synchronously on the caller's thread and uses the same
        /// index and value lookup.
        /// </summary>
        public void Delete(string indexCode, string valueCode)
        {
            if (string.IsNullOrWhiteSpace(indexCode))
            {
                throw new EmptyArgumentException(nameof(indexCode));
            }
            
            if (string.IsNullOrWhiteSpace(valueCode))
            {
                throw new EmptyArgumentException(nameof(valueCode));
            }
            
            Log.Debug("Updating index value");
            
            // Lookup the index value.
            var index = BusinessObject.Index(indexCode);

            if (index == null || index.State != DataStates.NoError)
            {
                throw new FrameworkException($"Unable to find index '{indexCode}'");
            }

            var value = index.AssocList(DataTypes.PSFCI_IndexValue).FindItem(PSFCI_IndexValue.FieldIndices.ValueCode, valueCode);

            if (value == null || value.State != DataStates.NoError)
            {
                throw new FrameworkException($"Unable to find value '{valueCode}' in index '{indexCode}'");
            }

            // UpdateData receives the item with its deleted mark set, so the mark has to be
            // applied before that call.
            value.MarkDeleted();

            // Update the data...
            MELRETIXBusinessObjectBase.StatusUpdateResult status = BusinessObject.UpdateData(value);
            EnsureBusinessObjectSuccess(status);
        }

        /// <summary>
        /// Builds a fresh item the same way Add does, but calls ValidateData and returns the status
        /// as a ValidationResult instead of checking it for success.
        /// </summary>
        public async Task<ValidationResult> Validate(IndexValue indexValue)
        {
            if (indexValue == null)
            {
                throw new ArgumentNullException(nameof(indexValue));
            }

            return await Task.Run(() =>
            {
                PSFCI_IndexValue info = new PSFCI_IndexValue();

                PopulateNetDataItemProperties(info, indexValue);

                MELRETIXBusinessObjectBase.StatusUpdateResult status = BusinessObject.ValidateData(info);

                return CreateValidationResult(status);
            });
        }

        public List<IndexValueHeader> Search(SearchRequest request)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            // This changes request.Filter in place, so reusing the same request in a second call
            // appends the clause again. The existing filter is wrapped in parentheses so its
            // operators do not bind with the appended clause. "&&" is added only when both a
            // filter and a term are present, and a filter with no term is left unchanged.
            if (!string.IsNullOrWhiteSpace(request.Filter) && !string.IsNullOrWhiteSpace(request.SearchTerm))
            {
                request.Filter = "(" + request.Filter + ") && ";
            }

            if (!string.IsNullOrWhiteSpace(request.SearchTerm))
            {
                // Double quotes are doubled before the term is embedded in a string literal. For
                // example, a term of a"b becomes a""b.
                var searchTerm = request.SearchTerm.Replace("\"", "\"\"");

                if (request.CodeOnly)
                {
                    request.Filter += "Value.Contains(\"" + searchTerm + "\")";
                }
                else
                {
                    // Example: Filter "Title != null", term "abc" and CodeOnly false give (Title
                    // != null) && (Value.Contains("abc") || Title.Contains("abc")). With a blank
                    // filter, += on null or empty leaves only the search clause.
                    request.Filter += "(Value.Contains(\"" + searchTerm + "\") || Title.Contains(\"" + searchTerm + "\"))";
                }
            }
            
            // The request itself serves as the load options, so its order and security filter pass
            // through unchanged alongside the rebuilt filter.
            return LoadHeaders(request);
        }
    }
}
