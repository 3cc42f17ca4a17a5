/*
 * Serves the keys of key lists. Reads query the data context through LINQ. Add, update, delete and
 * validate work on PSFCI_KeylistKey items through the keylist business object. Every read passes
 * through ApplySecurityAndFilters, so folder entries and keys owned by another company never come
 * back. Each write fills a business-object item from the domain entity, saves it with UpdateData,
 * and checks the outcome with EnsureBusinessObjectSuccess before returning. Search turns a
 * free-text term into a filter expression and hands it to LoadHeaders.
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
    /// <summary>
    /// The generic arguments bind the service to the KeyListKey entity, the field indices of
    /// PSFCI_KeylistKey and the same IPSFBO_Keylists business-object interface that KeyListService
    /// uses.
    /// </summary>
    public class KeyListKeyService : NetDataItemServiceBase<KeyListKey, PSFCI_KeylistKey.FieldIndices, IPSFBO_Keylists>,
        IKeyListKeyService
    {
        public KeyListKeyService(IPSFSession melretixNetSession, IPSFBO_Keylists businessObject,
            IStandardDataContext dataContext) : base(melretixNetSession, businessObject, dataContext)
        {
        }

        /// <summary>
        /// This property is expression-bodied, so a new logger is created on every access rather
        /// than stored.
        /// </summary>
        protected override Log Log => Log.CreateFor<KeyListKeyService>();

        #region ILoadAll<KeyListKey>

        /// <summary>
        /// The key list is looked up first. A missing list raises FrameworkException, while an
        /// existing list with no visible keys yields an empty result.
        /// </summary>
        public List<KeyListKey> LoadAll(string code)
        {
            if (string.IsNullOrWhiteSpace(code))
                throw new EmptyArgumentException(nameof(code));

            Log.Debug("Loading all keys in key list '" + code + "'...");

            // SingleOrDefault throws if more than one key list shares the code.
            var keyList = DataContext.KeyLists.AsQueryable().SingleOrDefault(x => x.Code == code);
            if (keyList is null)
            {
                var noKeyListMessage = "Unable to locate key list '" + code + "'.";
                Log.Debug(noKeyListMessage);
                throw new FrameworkException(noKeyListMessage);
            }

            var queryable = DataContext.KeyListKeys.AsQueryable().Where(x => x.KeyListCode == code);
            // View-only options are used here, and the company and folder filter still applies, so
            // only keys the active company may see are returned.
            queryable = ApplySecurityAndFilters(queryable, LoadOptions.ViewOnly());

            var results = queryable.ToList();
            Log.Debug($"{results.Count} keylist keys loaded.");

            return results;
        }

        #endregion

        #region ILoadHeaders<KeyListKeyHeader>

        public List<KeyListKeyHeader> LoadHeaders()
        {
            return LoadHeaders(LoadOptions.ViewOnly());
        }

        /// <summary>
        /// The options are checked against KeyListKey before the query is built, and the security
        /// filter is applied after them. The projection to KeyListKeyHeader is part of the query
        /// and runs before ToList.
        /// </summary>
        public List<KeyListKeyHeader> LoadHeaders(LoadOptions options)
        {
            if (options is null)
                throw new ArgumentNullException(nameof(options));

            options.ValidateFor<KeyListKey>();

            Log.Debug(
                $"Loading keylist key headers with filter '{options.Filter}', order: '{options.Order}' and security: '{options.SecurityFilter}'");

            var queryable = DataContext.KeyListKeys.AsQueryable();
            queryable = ApplySecurityAndFilters(queryable, options);

            var result = queryable.Select(x => new KeyListKeyHeader
            {
                Id = x.Id,
                Code = x.Code,
                Title = x.Title,
                KeyListCode = x.KeyListCode,
                IntegerValue = x.IntegerValue,
                DecimalValue = x.DecimalValue,
                TextValue = x.TextValue,
            }).ToList();

            Log.Debug($"{result.Count} key list key headers loaded.");
            return result;
        }

        #endregion

        #region Load

        /// <summary>
        /// The list is checked before the key so that the two failures give different messages. A
        /// key hidden by the company or folder filter is reported the same way as a key that does
        /// not exist.
        /// </summary>
        public KeyListKey Load(string keyListCode, string keyCode)
        {
            if (string.IsNullOrWhiteSpace(keyListCode))
                throw new EmptyArgumentException(nameof(keyListCode));

            if (string.IsNullOrWhiteSpace(keyCode))
                throw new EmptyArgumentException(nameof(keyCode));

            Log.Debug("Loading key '" + keyCode + "' from key list '" + keyListCode + "'...");

            var keyList = DataContext.KeyLists.AsQueryable().SingleOrDefault(x => x.Code == keyListCode);
            if (keyList is null)
            {
                var noKeyListMessage = "Unable to locate key list '" + keyListCode + "'.";
                Log.Debug(noKeyListMessage);
                throw new FrameworkException(noKeyListMessage);
            }

            var queryable = DataContext.KeyListKeys.AsQueryable()
                .Where(x => x.KeyListCode == keyListCode && x.Code == keyCode);

            queryable = ApplySecurityAndFilters(queryable, LoadOptions.ViewOnly());

            var result = queryable.SingleOrDefault();
            if (result is null)
            {
                var noKeyMessage = "Unable to locate the key '" + keyCode + "' from key list '" + keyListCode + "'.";
                Log.Debug(noKeyMessage);
                throw new FrameworkException(noKeyMessage);
            }

            return result;
        }

        /// <summary>
        /// Unlike the code-based overload, there is no key list check here. An id that exists but
        /// is removed by the company or folder filter is reported as not found.
        /// </summary>
        public KeyListKey Load(int id)
        {
            Log.Debug($"Loading keylist key with id '{id}'...");

            var queryable = DataContext.KeyListKeys.AsQueryable();
            queryable = ApplySecurityAndFilters(queryable, LoadOptions.ViewOnly());

            var result = queryable.SingleOrDefault(x => x.Id == id);
            if (result is null)
            {
                var noKeyMessage = $"Unable to locate the keylist key with id '{id}'.";
                Log.Debug(noKeyMessage);
                throw new FrameworkException(noKeyMessage);
            }

            return result;
        }

        #endregion

        #region IAdd<KeyListKey>

        /// <summary>
        /// The business-object calls are synchronous, so they run on a thread-pool task. The entity
        /// returned is converted from the saved item rather than from the argument, so it holds
        /// what the item carries after UpdateData.
        /// </summary>
        public async Task<KeyListKey> Add(KeyListKey keyListKey)
        {
            if (keyListKey is null)
                throw new ArgumentNullException(nameof(keyListKey));

            return await Task.Run(() =>
            {
                Log.Debug("Adding new key list key");

                var melretixNetData = new PSFCI_KeylistKey();
                PopulateNetDataItemProperties(melretixNetData, keyListKey);

                var result = BusinessObject.UpdateData(melretixNetData);
                EnsureBusinessObjectSuccess(result);

                return ConvertFromNetDataItem<KeyListKey>(melretixNetData);
            });
        }

        #endregion

        #region IUpdate<KeyListKey>

        public async Task<KeyListKey> Update(KeyListKey keyListKey)
        {
            if (keyListKey is null)
                throw new ArgumentNullException(nameof(keyListKey));

            return await Task.Run(() =>
            {
                Log.Debug("Updating key list key");

                // The stored item is fetched by the entity's list code and key code. Only a
                // non-null item whose State is Created counts as existing; anything else throws
                // FrameworkException before anything is written.
                var melretixNetData = BusinessObject.KeyValue(keyListKey.KeyListCode, keyListKey.Code);

                if (melretixNetData is null || melretixNetData.State != DataStates.Created)
                {
                    var noKeyMessage = "The key '" + keyListKey.Code + "' on key list '" + keyListKey.KeyListCode +
                                       "' could not be found.";
                    Log.Debug(noKeyMessage);
                    throw new FrameworkException(noKeyMessage);
                }

                // The entity's values overwrite the fetched item before the same UpdateData call
                // used by Add saves it.
                PopulateNetDataItemProperties(melretixNetData, keyListKey);

                var result = BusinessObject.UpdateData(melretixNetData);
                EnsureBusinessObjectSuccess(result);

                return ConvertFromNetDataItem<KeyListKey>(melretixNetData);
            });
        }

        #endregion

        #region IDelete

        /// <summary>
        /// Unlike Add and Update, this method runs synchronously. The item is found the same way as
        /// in Update, MarkDeleted flags it, and the following UpdateData carries out the removal; a
        /// failed save is reported by EnsureBusinessObjectSuccess.
        /// </summary>
        public void Delete(string keyListCode, string keyCode)
        {
            if (string.IsNullOrWhiteSpace(keyListCode))
                throw new EmptyArgumentException(nameof(keyListCode));

            if (string.IsNullOrWhiteSpace(keyCode))
                throw new EmptyArgumentException(nameof(keyCode));

            Log.Debug("Deleting key list key");

            var melretixNetData = BusinessObject.KeyValue(keyListCode, keyCode);
            if (melretixNetData is null || melretixNetData.State != DataStates.Created)
            {
                var noKeyListKeyMessage = "The key '" + keyCode + "' on key list '" + keyListCode +
                                          "' could not be found.";
                Log.Debug(noKeyListKeyMessage);
                throw new FrameworkException(noKeyListKeyMessage);
            }

            melretixNetData.MarkDeleted();

            var result = BusinessObject.UpdateData(melretixNetData);
            EnsureBusinessObjectSuccess(result);
        }

        #endregion

        #region IValidate<KeyListKey>

        public async Task<ValidationResult> Validate(KeyListKey keyListKey)
        {
            if (keyListKey is null)
                throw new ArgumentNullException(nameof(keyListKey));

            return await Task.Run(() =>
            {
                // A fresh item is built even when the key already exists, so validation sees only
                // the entity's values, and nothing is saved.
                var melretixNetData = new PSFCI_KeylistKey();
                PopulateNetDataItemProperties(melretixNetData, keyListKey);

                //Validate
                var result = BusinessObject.ValidateData(melretixNetData);
                return CreateValidationResult(result);
            });
        }

        #endregion

        #region ISearch<KeyListKeyHeader>

        /// <summary>
        /// The caller's request is modified in place and then passed on as load options. For
        /// example, Filter IsActive with SearchTerm ab"c becomes (IsActive) &amp;&amp;
        /// (Code.Contains("ab""c") || Title.Contains("ab""c")). With CodeOnly set, only the Code
        /// test is added. With no search term, the filter is left unchanged.
        /// </summary>
        public List<KeyListKeyHeader> Search(SearchRequest request)
        {
            if (request is null)
                throw new ArgumentNullException(nameof(request));

            // Bracketing the existing filter keeps any || inside it from binding to the test
            // appended after &&.
            if (!string.IsNullOrWhiteSpace(request.Filter) && !string.IsNullOrWhiteSpace(request.SearchTerm))
                request.Filter = "(" + request.Filter + ") && ";

            if (!string.IsNullOrWhiteSpace(request.SearchTerm))
            {
                // Each quote is doubled before the term is placed inside the quoted literal of the
                // filter text.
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

        #region KeyListKeys Methods

        /// <summary>
        /// The three overloads only check that the codes are present. They then pass the codes,
        /// plus any company id and parent node id, to CheckKeylist, which produces the IsInUse
        /// answer.
        /// </summary>
        public IsInUse CheckKeyListKey(string keyListCode, string keyCode)
        {
            if (string.IsNullOrWhiteSpace(keyListCode))
                throw new EmptyArgumentException(nameof(keyListCode));

            if (string.IsNullOrWhiteSpace(keyCode))
                throw new EmptyArgumentException(nameof(keyCode));

            return BusinessObject.CheckKeylist(keyListCode, keyCode);
        }

        public IsInUse CheckKeyListKey(string keyListCode, string keyCode, int companyId)
        {
            if (string.IsNullOrWhiteSpace(keyListCode))
                throw new EmptyArgumentException(nameof(keyListCode));

            if (string.IsNullOrWhiteSpace(keyCode))
                throw new EmptyArgumentException(nameof(keyCode));

            return BusinessObject.CheckKeylist(keyListCode, keyCode, companyId);
        }

        public IsInUse CheckKeyListKey(string keyListCode, string keyCode, int companyId, int parentNodeId)
        {
            if (string.IsNullOrWhiteSpace(keyListCode))
                throw new EmptyArgumentException(nameof(keyListCode));

            if (string.IsNullOrWhiteSpace(keyCode))
                throw new EmptyArgumentException(nameof(keyCode));

            return BusinessObject.CheckKeylist(keyListCode, keyCode, companyId, parentNodeId);
        }

        #endregion

        #region Helper Methods

        /// <summary>
        /// Load options are applied first. Folders are then dropped, and a key is kept only when
        /// its CompanyId is null or equals the session's active company. For example, with active
        /// company 3, keys with CompanyId null or 3 pass and CompanyId 5 does not.
        /// </summary>
        private IQueryable<KeyListKey> ApplySecurityAndFilters(IQueryable<KeyListKey> queryable, LoadOptions loadOptions)
        {
            queryable = queryable.ApplyLoadOptions(loadOptions);
            return queryable.Where(x => !x.IsFolder && (x.CompanyId == null || x.CompanyId == MelretixNetSession.ActiveCompanyId));
        }

        #endregion
    }
}
