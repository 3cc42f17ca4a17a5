/*
 * Serves key lists themselves. Reads query DataContext.KeyLists with load options only, adding
 * none of the company or folder filtering that KeyListKeyService applies. Writes build or fetch a
 * PSFCI_Keylist, fill it from the entity, save it through the keylist business object and check
 * the outcome before returning. Search builds a filter expression from the free-text term and
 * reuses LoadHeaders, while CheckKeyList and KeyListType pass straight through to the business
 * object.
 */
using Braremex.Application.Common.Accounting;
using Braremex.Common;
using Braremex.Data.Common;
using Braremex.Domain;
using Braremex.Domain.Accounting;
using Braremex.Domain.Attributes;
using Braremex.Domain.Common;
using Braremex.Domain.Exceptions;
using Braremex.Domain.Headers;
using Braremex.Domain.Requests;
using MELRETIXNetObjects;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Braremex.Application.Services
{
    public class KeyListService : NetDataItemServiceBase<KeyList, PSFCI_Keylist.FieldIndices, IPSFBO_Keylists>,
        IKeyListService
    {
        public KeyListService(IPSFSession melretixNetSession, IPSFBO_Keylists businessObject,
            IStandardDataContext dataContext) : base(melretixNetSession, businessObject, dataContext)
        {
        }

        protected override Log Log => Log.CreateFor<KeyListService>();

        #region ILoadAll<KeyList>

        /// <summary>
        /// This overload uses view-only options without validating them, whereas the overload that
        /// takes options checks them with ValidateFor first.
        /// </summary>
        public List<KeyList> LoadAll()
        {
            Log.Debug("Loading all key lists...");
            var queryable = DataContext.KeyLists.AsQueryable().ApplyLoadOptions(LoadOptions.ViewOnly());
            var result = queryable.ToList();
            Log.Debug($"{result.Count} key lists loaded.");
            return result;
        }

        public List<KeyList> LoadAll(LoadOptions options)
        {
            if (options is null)
                throw new ArgumentNullException(nameof(options));

            options.ValidateFor<KeyList>();

            Log.Debug(
                $"Loading all key lists with filter '{options.Filter}', order: '{options.Order}' and security: '{options.SecurityFilter}'");

            var queryable = DataContext.KeyLists.AsQueryable().ApplyLoadOptions(options);
            var result = queryable.ToList();

            Log.Debug($"{result.Count} key lists loaded.");
            return result;
        }

        #endregion

        #region ILoadHeaders<GenericHeader>

        public List<GenericHeader> LoadHeaders()
        {
            return LoadHeaders(LoadOptions.ViewOnly());
        }

        /// <summary>
        /// Only Code and Title are projected into GenericHeader; no other key list fields are
        /// carried.
        /// </summary>
        public List<GenericHeader> LoadHeaders(LoadOptions options)
        {
            if (options is null)
                throw new ArgumentNullException(nameof(options));

            options.ValidateFor<KeyList>();

            Log.Debug(
                $"Loading keylist headers with filter '{options.Filter}', order: '{options.Order}' and security: '{options.SecurityFilter}'");

            var queryable = DataContext.KeyLists.AsQueryable().ApplyLoadOptions(options);
            var result = queryable.Select(x => new GenericHeader { Code = x.Code, Title = x.Title }).ToList();

            Log.Debug($"{result.Count} keylist headers loaded.");
            return result;
        }

        #endregion

        #region ILoadByCode<KeyList>

        /// <summary>
        /// SingleOrDefault throws if more than one key list shares the code, and finding none
        /// becomes a FrameworkException.
        /// </summary>
        public KeyList Load(string code)
        {
            if (string.IsNullOrWhiteSpace(code))
                throw new EmptyArgumentException(nameof(code));

            Log.Debug("Loading key list '" + code + "'...");

            var result = DataContext.KeyLists.AsQueryable().ApplyLoadOptions(LoadOptions.ViewOnly())
                .SingleOrDefault(x => x.Code == code);
            if (result is null)
            {
                var noKeyListMessage = "Unable to locate the key list '" + code + "'.";
                Log.Debug(noKeyListMessage);
                throw new FrameworkException(noKeyListMessage);
            }

            return result;
        }

        #endregion

        #region IAdd<KeyList>

        /// <summary>
        /// The synchronous business-object save runs on a thread-pool task. The entity returned is
        /// converted from the saved item rather than from the argument.
        /// </summary>
        public async Task<KeyList> Add(KeyList keyList)
        {
            if (keyList is null)
                throw new ArgumentNullException(nameof(keyList));

            return await Task.Run(() =>
            {
                Log.Debug("Adding new key list");

                var melretixNetData = new PSFCI_Keylist();
                PopulateNetDataItemProperties(melretixNetData, keyList);

                var result = BusinessObject.UpdateData(melretixNetData);
                EnsureBusinessObjectSuccess(result);

                return ConvertFromNetDataItem<KeyList>(melretixNetData);
            });
        }

        #endregion

        #region IUpdate<KeyList>

        public async Task<KeyList> Update(KeyList keyList)
        {
            if (keyList is null)
                throw new ArgumentNullException(nameof(keyList));

            return await Task.Run(() =>
            {
                Log.Debug("Updating existing key list");

                // The stored item is fetched by code. A null item or any State other than Created
                // is treated as not found, and nothing is written.
                var melretixNetData = BusinessObject.Keylist(keyList.Code);

                if (melretixNetData is null || melretixNetData.State != DataStates.Created)
                {
                    var noKeyMessage = "The key list '" + keyList.Code + "' could not be found.";
                    Log.Debug(noKeyMessage);
                    throw new FrameworkException(noKeyMessage);
                }

                PopulateNetDataItemProperties(melretixNetData, keyList);

                var result = BusinessObject.UpdateData(melretixNetData);
                EnsureBusinessObjectSuccess(result);

                return ConvertFromNetDataItem<KeyList>(melretixNetData);
            });
        }

        #endregion

        #region IDeleteByCode

        /// <summary>
        /// This method runs synchronously. The fetched item is flagged with MarkDeleted, UpdateData
        /// performs the deletion, and EnsureBusinessObjectSuccess reports a failed save.
        /// </summary>
        public void Delete(string code)
        {
            if (string.IsNullOrWhiteSpace(code))
                throw new EmptyArgumentException(nameof(code));

            Log.Debug("Deleting key list");

            var melretixNetData = BusinessObject.Keylist(code);
            if (melretixNetData == null || melretixNetData.State != DataStates.Created)
            {
                var noKeyListMessage = "The key list '" + code + "' could not be found.";
                Log.Debug(noKeyListMessage);
                throw new FrameworkException(noKeyListMessage);
            }

            melretixNetData.MarkDeleted();

            var result = BusinessObject.UpdateData(melretixNetData);
            EnsureBusinessObjectSuccess(result);
        }

        #endregion

        #region IValidate<KeyList>

        public async Task<ValidationResult> Validate(KeyList keyList)
        {
            if (keyList is null)
                throw new ArgumentNullException(nameof(keyList));

            return await Task.Run(() =>
            {
                // A freshly built item filled from the entity is validated; nothing is fetched or
                // saved.
                var melretixNetData = new PSFCI_Keylist();
                PopulateNetDataItemProperties(melretixNetData, keyList);

                //Validate
                var result = BusinessObject.ValidateData(melretixNetData);
                return CreateValidationResult(result);
            });
        }

        #endregion

        #region ISearch<GenericHeader>

        /// <summary>
        /// The filter is built in place on the caller's request, exactly as in
        /// KeyListKeyService.Search. An existing filter is bracketed and joined with &amp;&amp;.
        /// The term, with its quotes doubled, is tested against Code alone when CodeOnly is set, or
        /// against Code or Title otherwise.
        /// </summary>
        public List<GenericHeader> Search(SearchRequest request)
        {
            if (request is null)
                throw new ArgumentNullException(nameof(request));

            if (!string.IsNullOrWhiteSpace(request.Filter) && !string.IsNullOrWhiteSpace(request.SearchTerm))
                request.Filter = "(" + request.Filter + ") && ";

            if (!string.IsNullOrWhiteSpace(request.SearchTerm))
            {
                var searchTerm = request.SearchTerm.Replace("\"", "\"\"");
                if (request.CodeOnly)
                    request.Filter += "Code.Contains(\"" + searchTerm + "\")";
                else
                    request.Filter += "(Code.Contains(\"" + searchTerm + "\") || Title.Contains(\"" +
                                      searchTerm + "\"))";
            }

            return LoadHeaders(request);
        }

        #endregion

        #region KeyList Methods

        /// <summary>
        /// Only the code is checked here; the IsInUse answer comes entirely from the business
        /// object.
        /// </summary>
        public IsInUse CheckKeyList(string keyListCode)
        {
            if (string.IsNullOrWhiteSpace(keyListCode))
                throw new EmptyArgumentException(nameof(keyListCode));

            Log.Debug("Checking Keylist: " + keyListCode);
            return BusinessObject.CheckKeylist(keyListCode);
        }

        public KeyListType KeyListType(string keyListCode)
        {
            if (string.IsNullOrWhiteSpace(keyListCode))
                throw new EmptyArgumentException(nameof(keyListCode));

            Log.Debug("Determining type for Keylist: " + keyListCode);
            var keyListType = BusinessObject.KeylistType(keyListCode);

            // The business object returns None when no such list exists, so that value becomes a
            // FrameworkException instead of being returned.
            if (keyListType == PSFBO_Keylists_Base.KeylistTypes.None)
                throw new FrameworkException("The specified keylist does not exist");

            return keyListType;
        }

        #endregion
    }
}
