/*
 * Exposes sales locations for reading, searching and editing, using two routes. Reads go through
 * queryables, either RestrictedSalesLocations or IndexedLocations, shaped by LoadOptions. Writes
 * go through the IPSFBO_Locations business object. Add, Update and Validate copy a SalesLocation
 * onto a PSFCI_Location with PopulateNetDataItemProperties and then call UpdateData or
 * ValidateData. Delete marks a fetched item deleted and also saves through UpdateData, and each
 * UpdateData result is checked with EnsureBusinessObjectSuccess. The LoadIndices flag switches
 * reads, validation and search filters between plain SalesLocation members and IndexedDataItem
 * paths such as DataItem.Code and IndexValue.
 */
using Braremex.Application.Common;
using Braremex.Application.Common.Accounting;
using Braremex.Common;
using Braremex.Data.Common;
using Braremex.Domain;
using Braremex.Domain.Accounting;
using Braremex.Domain.Common;
using Braremex.Domain.Headers;
using Braremex.Domain.Requests;
using Braremex.Domain.Exceptions;
using MELRETIXNetObjects;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Braremex.Application.Services 
{
    public class SalesLocationService: DataItemSecurityBaseService<SalesLocation, PSFCI_Location.FieldIndices, IPSFBO_Locations>, ISalesLocationService
    {
        public SalesLocationService(IPSFSession melretixNetSession, IPSFBO_Locations businessObject, IParameterService parameterService, IStandardDataContext dataContext)
            : base(melretixNetSession, businessObject, parameterService, dataContext)
        {
            // Sets sales-order mode once, at construction, before any load or write in this
            // service.
            ChangeApplicationMode(ApplicationModes.SalesOrder);
        }

        protected override Log Log
        {
            // Calls Log.CreateFor on each access rather than holding a logger in a field.
            get { return Log.CreateFor<SalesLocationService>(); }
        }
        #region Implementation of ILoadSalesLocations

        public List<SalesLocation> LoadAll()
        {
            Log.Debug("Loading all sales locations...");

            // The parameterless overload calls RestrictedSalesLocations without a security filter
            // and does no ValidateFor.
            List<SalesLocation> salesLocations = RestrictedSalesLocations()
                .ApplyLoadOptions(LoadOptions.ViewOnly())
                .ToList();

            Log.Debug(string.Format("{0} sales locations loaded.", salesLocations.Count));
            return salesLocations;
        }

        public List<SalesLocation> LoadAll(LoadOptions options)
        {
            if (options == null)
                throw new ArgumentNullException("options");

            // Indexed loads are validated against IndexedDataItem<SalesLocation>, whose member
            // paths differ from a plain SalesLocation, so the validation target has to match the
            // query chosen below.
            if (options.LoadIndices)
                options.ValidateFor<IndexedDataItem<SalesLocation>>();
            else
                options.ValidateFor<SalesLocation>();

            Log.Debug(string.Format("Loading all sales locations with filter '{0}' order: '{1}' security: '{2}'",
                                    options.Filter,
                                    options.Order,
                                    options.SecurityFilter));

            IQueryable<SalesLocation> salesLocations;
            if (!options.LoadIndices)
            {
                // Only the non-indexed path passes SecurityFilter separately and then applies the
                // options; IndexedLocations receives the whole options object.
                salesLocations = RestrictedSalesLocations(options.SecurityFilter)
                    .ApplyLoadOptions(options);
            }
            else
                salesLocations = IndexedLocations(options);

            // The query runs here; the steps above only compose it.
            var result = salesLocations.ToList();

            Log.Debug(string.Format("{0} sales locations loaded.", result.Count));

            return result;
        }

        #endregion

        #region Implementation of ILoadSalesLocationHeaders

        public List<GenericHeader> LoadHeaders()
        {
            return LoadHeaders(LoadOptions.ViewOnly());
        }

        public List<GenericHeader> LoadHeaders(LoadOptions options)
        {
            if (options == null)
                throw new ArgumentNullException("options");

            if (options.LoadIndices)
                options.ValidateFor<IndexedDataItem<SalesLocation>>();
            else
                options.ValidateFor<SalesLocation>();

            Log.Debug(string.Format("Loading sales location headers with filter '{0}', order: '{1}' and security: '{2}'",
                                    options.Filter,
                                    options.Order,
                                    options.SecurityFilter));

            IQueryable<SalesLocation> salesLocations;
            if (!options.LoadIndices)
            {
                salesLocations = RestrictedSalesLocations(options.SecurityFilter)
                    .ApplyLoadOptions(options);
            }
            else
                salesLocations = IndexedLocations(options);

            // The projection is composed into the query before ToList, so each header holds only
            // Code and Title, whether the source is indexed or plain.
            var headers = salesLocations
                .Select(x => new GenericHeader
                             {
                                 Code = x.Code,
                                 Title = x.Title
                             })
                .ToList();

            Log.Debug(string.Format("{0} sales location headers loaded.", headers.Count));

            return headers;
        }

        #endregion

        #region Implementation of ILoadSalesLocation

        public SalesLocation Load(string code)
        {
            if (string.IsNullOrWhiteSpace(code))
            {
                throw new EmptyArgumentException("code");
            }

            Log.Debug("Loading sales location with code '" + code + "'...");

            // SingleOrDefault throws if more than one visible location shares the code, rather
            // than picking one of them.
            var salesLocation = RestrictedSalesLocations()
                .ApplyLoadOptions(LoadOptions.ViewOnly())
                .SingleOrDefault(x => x.Code == code);

            // A code outside the restricted set is reported the same way as one that does not
            // exist.
            if (salesLocation == null)
            {
                var error = "A sales location with code '" + code + "' could not be found.";
                Log.Debug(error);
                throw new FrameworkException(error);
            }

            Log.Debug("Sales location '" + code + "' loaded.");

            return salesLocation;
        }

        #endregion

        #region Implementation of IAddSalesLocation

        public async Task<SalesLocation> Add(SalesLocation salesLocation)
        {
            // Inside an async method this exception is captured in the returned task, so the
            // caller sees it on awaiting rather than at the call.
            if (salesLocation == null)
                throw new ArgumentNullException("salesLocation");

            // Task.Run moves the synchronous business-object work off the caller's thread.
            return await Task.Run(() =>
            {
                Log.Debug("Adding new location");

                var netDataItem = new PSFCI_Location();
                // Starts from a new item, so only what PopulateNetDataItemProperties sets reaches
                // UpdateData.
                PopulateNetDataItemProperties(netDataItem, salesLocation);

                var result = BusinessObject.UpdateData(netDataItem);

                // Checked before conversion, so a failed save never yields a returned location.
                EnsureBusinessObjectSuccess(result);

                // Converts the item that was handed to UpdateData, not the incoming salesLocation.
                return ConvertFromNetDataItem<SalesLocation>(netDataItem);
            });
        }

        #endregion

        #region Implementation of IUpdateSalesLocation

        public async Task<SalesLocation> Update(SalesLocation salesLocation)
        {
            if (salesLocation == null)
                throw new ArgumentNullException("salesLocation");

            return await Task.Run(() =>
            {
                Log.Debug("Updating existing location");

                // The existing item is located by salesLocation.Code.
                var netDataItem = BusinessObject.Location(salesLocation.Code);

                // A null result, or any state other than DataStates.UpdatedOk, is treated as not
                // found.
                if (netDataItem == null || netDataItem.State != DataStates.UpdatedOk)
                {
                    var error = "The location '" + salesLocation.Code + "' could not be found.";
                    Log.Debug(error);
                    throw new FrameworkException(error);
                }

                PopulateNetDataItemProperties(netDataItem, salesLocation);

                var result = BusinessObject.UpdateData(netDataItem);
                EnsureBusinessObjectSuccess(result);

                return ConvertFromNetDataItem<SalesLocation>(netDataItem);
            });
        }

        #endregion

        #region Implementation of IDeleteSalesLocation

        /// <summary>
        /// Unlike Add and Update, Delete runs synchronously and returns nothing; any failure
        /// surfaces as an exception.
        /// </summary>
        public void Delete(string code)
        {
            if (string.IsNullOrWhiteSpace(code))
                throw new EmptyArgumentException("code");

            Log.Debug("Deleting location");

            var netDataItem = BusinessObject.Location(code);

            if (netDataItem == null || netDataItem.State != DataStates.UpdatedOk)
            {
                var error = "The location'" + code + "' could not be found.";
                Log.Debug(error);
                throw new FrameworkException(error);
            }

            // Deletion is only flagged here; UpdateData below applies it.
            netDataItem.MarkDeleted();

            var result = BusinessObject.UpdateData(netDataItem);
            EnsureBusinessObjectSuccess(result);
        }

        #endregion

        #region Implementation of IValidateSalesLocation

        public async Task<ValidationResult> Validate(SalesLocation salesLocation)
        {
            if (salesLocation == null)
                throw new ArgumentNullException("salesLocation");

            return await Task.Run(() =>
            {
                // Validation builds a fresh item and calls only ValidateData, so nothing is saved.
                var netDataItem = new PSFCI_Location();
                PopulateNetDataItemProperties(netDataItem, salesLocation);
                var result = BusinessObject.ValidateData(netDataItem);

                return CreateValidationResult(result);
            });
        }

        #endregion

        #region Implementation of ISearchLocations

        public List<GenericHeader> Search(SearchRequest request)
        {
            if (request == null)
                throw new ArgumentNullException("request");

            // An existing filter is wrapped in parentheses and joined with && only when a search
            // term is present; with no term the Filter is left unchanged.
            if (!String.IsNullOrWhiteSpace(request.Filter) && !String.IsNullOrWhiteSpace(request.SearchTerm))
                request.Filter = "(" + request.Filter + ") && ";

            // Example: Filter "Active", term "AB", LoadIndices set and CodeOnly clear gives
            // (Active) && (DataItem.Code.Contains("AB") || DataItem.Title.Contains("AB") ||
            // IndexValue.Contains("AB")).
            if (!String.IsNullOrWhiteSpace(request.SearchTerm))
            {
                var searchTerm = ToFilterStringLiteral(request.SearchTerm);
                // CodeOnly takes precedence over LoadIndices. With both set the filter uses
                // DataItem.Code, as indexed options are validated against IndexedDataItem.
                if (request.CodeOnly)
                    request.Filter += (request.LoadIndices ? "DataItem.Code" : "Code") + ".Contains(\"" + searchTerm + "\")";
                else if (request.LoadIndices)
                    request.Filter += "(DataItem.Code.Contains(\"" + searchTerm + "\") || DataItem.Title.Contains(\"" + searchTerm + "\") || IndexValue.Contains(\"" + searchTerm + "\"))";
                else
                    request.Filter += "(Code.Contains(\"" + searchTerm + "\") || Title.Contains(\"" + searchTerm + "\"))";
            }

            // The caller's request is rewritten in place, and LoadHeaders again uses LoadIndices
            // to pick the indexed or plain source, matching the member paths written into the
            // filter above.
            return LoadHeaders(request);
        }

        private static string ToFilterStringLiteral(string value)
        {
            // Doubles each double quote so the term stays inside the quoted literal, e.g. a"b
            // becomes a""b.
            return value.Replace("\"", "\"\"");
        }

        #endregion

        #region Implementation of ISalesLocationService

        public LocationContact LocationContact(string locationCode, string contactCode)
        {
            if (string.IsNullOrWhiteSpace(locationCode))
                throw new EmptyArgumentException("locationCode");
            if (string.IsNullOrWhiteSpace(contactCode))
                throw new EmptyArgumentException("contactCode");

            Log.Debug("Loading contact: " + contactCode + " from location: " + locationCode);

            // Whatever BusinessObject.Contact returns is passed straight to
            // ConvertFromNetDataItem.
            var netDataItem = BusinessObject.Contact(locationCode, contactCode);

            return ConvertFromNetDataItem<LocationContact>(netDataItem);
        }

        public string LocationFromAccount(string ledgerCode, string accountCode)
        {
            if (string.IsNullOrWhiteSpace(ledgerCode))
                throw new EmptyArgumentException("ledgerCode");
            if (string.IsNullOrWhiteSpace(accountCode))
                throw new EmptyArgumentException("accountCode");

            Log.Debug("Loading location from account: " + ledgerCode + "/" + accountCode);

            // Returns the business object's string as is, without going through the location
            // queryables.
            return BusinessObject.LocnFromAccount(ledgerCode, accountCode);
        }

        #endregion

    }
}
