/*
 * Reads, searches and maintains purchase locations through two data paths. Most reads query the
 * security-restricted locations through the data context and then join each one to its nominal to
 * fill in the ledger code. The progression and stock reads instead run a named SQL script through
 * the SQL executor, whose rows already carry the ledger code. Add, Update and Delete go through
 * the business object: they build or fetch a net location item, copy values onto it, submit it
 * with UpdateData and check the result. Search turns a search term into a dynamic filter string
 * and passes it to LoadHeaders.
 */
using Braremex.Application.Common;
using Braremex.Application.Common.Accounting;
using Braremex.Common;
using Braremex.Data.Common;
using Braremex.Domain;
using Braremex.Domain.Accounting;
using Braremex.Domain.Constants;
using Braremex.Domain.Exceptions;
using Braremex.Domain.ExtentionMethods;
using Braremex.Domain.Headers;
using Braremex.Domain.Requests;
using Newtonsoft.Json;
using MELRETIXNetObjects;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http;
using System.Threading.Tasks;

namespace Braremex.Application.Services
{
    public class PurchaseLocationService : DataItemSecurityBaseService<PurchaseLocation, PSFCI_Location.FieldIndices, IPSFBO_Locations>, IPurchaseLocationService
    {
        protected readonly IPSFSession _melretixNetSession;
        protected readonly Braremex.Data.Common.ISqlExecutor _sqlExecutor;
        public PurchaseLocationService(IPSFSession melretixNetSession, IPSFBO_Locations businessObject, IParameterService parameterService, IStandardDataContext dataContext, ISqlExecutor sqlExecutor)
            : base(melretixNetSession, businessObject, parameterService, dataContext)
        {
            // The application mode is switched in the constructor, so it is already set before any
            // load or write method on this instance runs.
            ChangeApplicationMode(Domain.Common.ApplicationModes.TaxDesignator);

            _melretixNetSession = melretixNetSession ?? throw new ArgumentNullException(nameof(melretixNetSession));
            _sqlExecutor = sqlExecutor ?? throw new ArgumentNullException(nameof(sqlExecutor));
        }



        /// <summary>
        /// A new logger is created through CreateFor on every access of this property rather than
        /// being held in a field.
        /// </summary>
        protected override Braremex.Common.Log Log { get { return Braremex.Common.Log.CreateFor<PurchaseLocationService>(); } }


        public List<PurchaseLocation> LoadAll()
        {
            Log.Debug("Loading all purchase locations...");
            // Uses the default security filter and view-only load options, so callers get no
            // control over filtering, ordering or paging here.
            var purchaseLocations = RestrictedPurchaseLocations(Domain.Common.SecurityFilters.Default);
            purchaseLocations = purchaseLocations.ApplyLoadOptions(Domain.LoadOptions.ViewOnly());
            // ApplyJoins runs the query and drops any location whose nominal code and company have
            // no matching nominal.
            var purchaseLocationList = ApplyJoins(purchaseLocations);
            Log.Debug($"{purchaseLocationList.Count} purchase locations loaded.");
            return purchaseLocationList;
        }
        
        public List<PurchaseLocation> LoadAll(LoadOptions options)
        {
            if (options == null) { throw new ArgumentNullException(nameof(options)); }

            // Indexed loads are checked against the IndexedDataItem wrapper because their filter
            // and order expressions address wrapper members, for example DataItem.Code rather than
            // Code, as built in Search.
            if (options.LoadIndices) { options.ValidateFor<IndexedDataItem<PurchaseLocation>>(); }
            else options.ValidateFor<PurchaseLocation>();

            Log.Debug($"Loading all purchase locations with filter '{options.Filter}' order: '{options.Order}' security: '{options.SecurityFilter}'");

            var locations = RestrictedPurchaseLocations(options.SecurityFilter);

            if (!options.LoadIndices)
            {
                locations = locations.ApplyLoadOptions(options);
            }
            else
            {
                // With indices requested, the options are applied by IndexedLocations instead of
                // ApplyLoadOptions, and its result is then treated as a plain location query.
                locations = IndexedLocations(locations, options);
            }

            var loadedLocations = ApplyJoins(locations);
            Log.Debug($"{loadedLocations.Count} purchase locations loaded.");

            return loadedLocations;
        }
        
        public List<PurchaseLocation> LoadAllWithProgression(string documentType)
        {
            if (string.IsNullOrWhiteSpace(documentType))
            {
                throw new EmptyArgumentException(nameof(documentType));
            }

            // Paging here is fixed: @Take is always 20, and the search filter is the Filter of the
            // default view-only options, not a caller-supplied term.
            List<SqlParameter> parameters = new List<SqlParameter>()
            {
                new SqlParameter("@DocumentType", documentType),
                new SqlParameter("@SessionGroup", _melretixNetSession.UserGroup),
                new SqlParameter("@SessionCompany", _melretixNetSession.Company),
                new SqlParameter() { ParameterName = "@SearchFilter", SqlDbType = SqlDbType.NVarChar, Size = 40, Value = Domain.LoadOptions.ViewOnly().Filter },
                new SqlParameter("@Skip",SqlDbType.BigInt),
                new SqlParameter("@Take", 20)
            };

            // Passes false, so this overload always runs the purchase-location script and never
            // the stock script.
            var loadedPurchaseLocations = ExecuteLoadPurchaseLocationScript(parameters, false);

            Log.Debug("Loading all purchase locations with progression...");
            Log.Debug($"{loadedPurchaseLocations.Count} purchase locations loaded.");

            return loadedPurchaseLocations;
        }

        public List<PurchaseLocation> LoadAllWithProgression(ProgressionLoadOptions options)
        {
            if (options == null) { throw new ArgumentNullException(nameof(options)); }

            if (options.LoadIndices) { options.ValidateFor<IndexedDataItem<PurchaseLocation>>(); }
            else options.ValidateFor<PurchaseLocation>();

            Log.Debug($"Loading all purchase locations with filter '{options.Filter}' order: '{options.Order}' security: '{options.SecurityFilter}'");

            List<SqlParameter> parameters = new List<SqlParameter>()
            {
                new SqlParameter("@DocumentType", options.DocumentType),
                new SqlParameter("@SessionGroup", _melretixNetSession.UserGroup),
                new SqlParameter("@SessionCompany", _melretixNetSession.Company),
                new SqlParameter("@Security", (int)options.SecurityFilter),
                new SqlParameter("@Skip",options.Offset),
                new SqlParameter("@Take", options.Limit > 0 ? options.Limit : 20),
                new SqlParameter("@ForProgression", options.WithProgression ? 1 : 0)
            };

            if (options.FilterByStock)
            {
                // Stock filtering needs both a stock item and a stock type; if either is null the
                // method returns an empty list without touching the database.
                if (options.StockItem == null || options.StockType == null) { return new List<PurchaseLocation>(); }

                // The stock parameters and @SearchFilter are mutually exclusive, so the search
                // term is ignored whenever FilterByStock is set.
                parameters.Add(new SqlParameter() { ParameterName = "@StockType", SqlDbType = SqlDbType.NVarChar, Size = 24, Value = options.StockType});
                parameters.Add(new SqlParameter() { ParameterName = "@StockItem", SqlDbType = SqlDbType.NVarChar, Size = 24, Value = options.StockItem});
            }
            else
            {
                parameters.Add(new SqlParameter() { ParameterName = "@SearchFilter", SqlDbType = SqlDbType.NVarChar, Size = 40, Value = options.SearchTerm});
            }

            // The same FilterByStock flag picks the script, which keeps the script in step with
            // the parameter set built above.
            var loadedPurchaseLocations = ExecuteLoadPurchaseLocationScript(parameters, options.FilterByStock);

            Log.Debug($"{loadedPurchaseLocations.Count} purchase locations loaded.");

            return loadedPurchaseLocations;
        }

       
        public List<GenericHeader> LoadHeaders()
        {
            return LoadHeaders(Domain.LoadOptions.ViewOnly());
        }
        
        public List<GenericHeader> LoadHeaders(LoadOptions options)
        {
            if (options == null) { throw new ArgumentNullException(nameof(options)); }

            if (options.LoadIndices) { options.ValidateFor<IndexedDataItem<PurchaseLocation>>(); }
            else options.ValidateFor<PurchaseLocation>();

            Log.Debug($"Loading purchase location headers with filter '{options.Filter}', order: '{options.Order}' and security: '{options.SecurityFilter}'");

            var locations = RestrictedPurchaseLocations(options.SecurityFilter);

            if (!options.LoadIndices)
            {
                locations = locations.ApplyLoadOptions(options);
            }
            else
            {
                locations = IndexedLocations(locations, options);
            }

            // Headers are projected straight from the query without ApplyJoins. Unlike LoadAll,
            // they therefore also include locations that have no matching nominal.
            var headers = locations.Select(x => new GenericHeader() { Code = x.Code, Title = x.Title }).ToList();

            Log.Debug($"{headers.Count} purchase location headers loaded.");
            return headers;
        }
        
        public PurchaseLocation Load(string code)
        {
            if (string.IsNullOrWhiteSpace(code)) { throw new EmptyArgumentException(nameof(code)); }

            Log.Debug($"Loading purchase location with code '{code}'...");

            var purchaseLocations = RestrictedPurchaseLocations(Domain.Common.SecurityFilters.Default);
            purchaseLocations = purchaseLocations.ApplyLoadOptions(Domain.LoadOptions.ViewOnly());

            // The query is narrowed to the first match before ApplyJoins runs, so only that one
            // location is joined to nominals.
            purchaseLocations = purchaseLocations.Where(x => x.Code == code).Take(1);
            var location = ApplyJoins(purchaseLocations)
                .SingleOrDefault();

            // A missing code and a code whose location has no matching nominal both end here,
            // because ApplyJoins drops unmatched locations.
            if (location == null)
            {
                var notFoundMessage = $"A purchase location with code '{code}' could not be found.";
                Log.Debug(notFoundMessage);
                throw new FrameworkException(notFoundMessage);
            }

            // ExternalSupplier is true only when the linked account exists, has a user field whose
            // definition title equals AppConstants.ExternalSupplierUF, and that field's value is
            // exactly "Yes". A missing account or field, or a value such as "yes", gives false
            // through the null-conditional chain.
            location.ExternalSupplier = RestrictedAccounts(Domain.Common.SecurityFilters.Default)
                .Include(x => x.UserFields.Select(y => y.UserFieldDefinition))
                .Where(x => x.LedgerCode == location.LedgerCode && x.Code == location.AccountCode)
                .FirstOrDefault()?.UserFields?.FirstOrDefault(x => x.UserFieldDefinition.Title == AppConstants.ExternalSupplierUF)?.Value == "Yes";

            Log.Debug($"Purchase location '{code}' loaded.");
            return location;
        }

        
        public async Task<PurchaseLocation> Add(PurchaseLocation salesLocation)
        {
            if (salesLocation == null) { throw new ArgumentNullException(nameof(salesLocation)); }

            // The business-object calls run synchronously inside Task.Run, and the method awaits
            // that task.
            return await Task.Run(() =>
            {
                Log.Debug("Adding new location");
                // A fresh net location is always created, so Add does not first check whether the
                // code already exists.
                var netLocation = new PSFCI_Location();
                PopulateNetDataItemProperties(netLocation, salesLocation);

                var result = BusinessObject.UpdateData(netLocation);
                EnsureBusinessObjectSuccess(result);
                // The result is converted from the same net item that was passed to UpdateData, so
                // it carries whatever values that call left on it.
                return ConvertFromNetDataItem<PurchaseLocation>(netLocation);
            });
        }

        public async Task<PurchaseLocation> Update(PurchaseLocation salesLocation)
        {
            if (salesLocation == null) { throw new ArgumentNullException(nameof(salesLocation)); }

            return await Task.Run(() =>
            {
                Log.Debug("Updating existing location");
                // The existing item is fetched by code. It is only edited when its state is
                // Completed; otherwise it is treated as not found.
                var locationItem = BusinessObject.Location(salesLocation.Code);

                if (locationItem == null || locationItem.State != DataStates.Completed)
                {
                    string notFoundMessage = $"The location '{salesLocation.Code}' could not be found.";
                    Log.Debug(notFoundMessage);
                    throw new FrameworkException(notFoundMessage);
                }

                PopulateNetDataItemProperties(locationItem, salesLocation);

                var result = BusinessObject.UpdateData(locationItem);
                EnsureBusinessObjectSuccess(result);
                return ConvertFromNetDataItem<PurchaseLocation>(locationItem);
            });
        }
        
        public void Delete(string code)
        {
            if (string.IsNullOrWhiteSpace(code)) { throw new EmptyArgumentException(nameof(code)); }

            Log.Debug("Deleting location");
            var location = BusinessObject.Location(code);

            if (location == null || location.State != DataStates.Completed)
            {
                string notFoundMessage = $"The location'{code}' could not be found.";
                Log.Debug(notFoundMessage);
                throw new FrameworkException(notFoundMessage);
            }

            // Deletion is a two-step operation: MarkDeleted only flags the item, and it is the
            // following UpdateData call that submits it.
            location.MarkDeleted();
            var result = BusinessObject.UpdateData(location);
            EnsureBusinessObjectSuccess(result);
        }

        public async Task<ValidationResult> Validate(PurchaseLocation purchaseLocation)
        {
            if (purchaseLocation == null) { throw new ArgumentNullException(nameof(purchaseLocation)); }

            return await Task.Run(() =>
            {
                // Validation always runs against a newly built net item, even for a location that
                // already exists, rather than against the stored one.
                var newPurchaseLocation = new PSFCI_Location();
                PopulateNetDataItemProperties(newPurchaseLocation, purchaseLocation);

                var result = BusinessObject.ValidateData(newPurchaseLocation);
                return CreateValidationResult(result);
            });
        }

        public List<GenericHeader> Search(SearchRequest request)
        {
            if (request == null) { throw new ArgumentNullException(nameof(request)); }

            // The "&&" separator is added only when both an existing filter and a search term
            // exist. The result is, for example, "(Active) && (Code.Contains(\"A\") || ...)".
            if (!string.IsNullOrWhiteSpace(request.Filter) && !string.IsNullOrWhiteSpace(request.SearchTerm))
            {
                request.Filter = $"({request.Filter}) && ";
            }

            if (!string.IsNullOrWhiteSpace(request.SearchTerm))
            {
                // Double quotes are doubled before the term is placed inside the quoted Contains
                // literal; for example the term a"b becomes a""b.
                var searchTerm = request.SearchTerm.Replace("\"", "\"\"");

                if (request.CodeOnly)
                {
                    // The code-only clause is appended without surrounding parentheses, while the
                    // clauses below wrap their OR expressions in parentheses.
                    request.Filter = $"{request.Filter}{(request.LoadIndices ? "DataItem.Code" : "Code")}.Contains(\"{searchTerm}\")";
                }
                else
                {
                    if (request.LoadIndices)
                    {
                        request.Filter += $"(DataItem.Code.Contains(\"{searchTerm}\") || DataItem.Title.Contains(\"{searchTerm}\") || IndexValue.Contains(\"{searchTerm}\"))";
                    }
                    else
                    {
                        request.Filter += $"(Code.Contains(\"{searchTerm}\") || Title.Contains(\"{searchTerm}\"))";
                    }
                }
            }

            // The combined filter is written back into request.Filter, so the caller's request
            // object keeps the modified filter after the call. The request itself is then passed
            // on as the load options.
            return LoadHeaders(request);
        }

        public LocationContact LocationContact(string locationCode, string contactCode)
        {
            if (string.IsNullOrWhiteSpace(locationCode)) { throw new EmptyArgumentException(nameof(locationCode)); }
            if (string.IsNullOrWhiteSpace(contactCode)) { throw new EmptyArgumentException(nameof(contactCode)); }

            Log.Debug($"Loading contact: {contactCode} from location: {locationCode}");
            // The contact lookup and its conversion are done entirely by the business object and
            // the base conversion method. No security filtering is applied here.
            var contactDataItem = BusinessObject.Contact(locationCode, contactCode);
            return ConvertFromNetDataItem<LocationContact>(contactDataItem);
        }

        public string LocationFromAccount(string ledgerCode, string accountCode)
        {
            if (string.IsNullOrWhiteSpace(ledgerCode)) { throw new EmptyArgumentException(nameof(ledgerCode)); }
            if (string.IsNullOrWhiteSpace(accountCode)) { throw new EmptyArgumentException(nameof(accountCode)); }

            Log.Debug($"Loading location from account: {ledgerCode}/{accountCode}");
            // Returns whatever location code the business object maps the ledger and account to,
            // with no further checks.
            return BusinessObject.LocnFromAccount(ledgerCode, accountCode);
        }

        private IQueryable<SupplierProgressionCount> SupplierProgressionLines(string documentType)
        {
            // Only detail lines for the session's company are considered.
            var orderProcessingStatusLines = RestrictedPurchasingDetailLines()
                .Where(l => l.CompanyCode == MelretixNetSession.Company);

            // Only statuses that advance to a document type are kept, and those advancing to "BKS"
            // are excluded.
            var documentStatuses = DataContext.DocumentStatuses.AsQueryable()
                .Where(s => s.AdvancementDocumentType != null && s.AdvancementDocumentType != "BKS");


            // Each status's advancement type is mapped back to the document type that advances
            // into it: INV to GRN, GRN to PORD, and PORD to REQ. Any other advancement type maps
            // to an empty string, so it only joins detail lines whose DocumentType is empty. A
            // detail line matches when both its document type and its processing status equal the
            // mapped pair.
            var firstJoin = orderProcessingStatusLines.Join(documentStatuses, detail => new { detail.DocumentType, detail.OrderProcessingStatus },
                nextStatus => new
                {
                    DocumentType = nextStatus.AdvancementDocumentType == "INV" ? "GRN" : nextStatus.AdvancementDocumentType == "GRN"
                        ? "PORD" : nextStatus.AdvancementDocumentType == "PORD"
                        ? "REQ" : string.Empty,
                    OrderProcessingStatus = nextStatus.Code
                },
                (detail, nextStatus) => new { detail, nextStatus });
            // Grouping by advancement type and supplier account counts the matching lines per
            // supplier. For example, with documentType "INV" each result counts one supplier's GRN
            // lines whose status advances to INV.
            return firstJoin.GroupBy(x => new { x.nextStatus.AdvancementDocumentType, x.detail.DocumentAccountCode }, x => x.detail)
                .Where(grp => grp.Key.AdvancementDocumentType == documentType)
                .Select(grp => new SupplierProgressionCount
                {
                    DocumentType = grp.Key.AdvancementDocumentType,
                    SupplierCode = grp.Key.DocumentAccountCode,
                    ProgressionCount = grp.Count()
                });
        }

        /// <summary>
        /// Default joins for all PurchaseLocation queries.
        /// </summary>
        private List<PurchaseLocation> ApplyJoins(IQueryable<PurchaseLocation> locations)
        {
            var nominals = DataContext.Nominals.AsQueryable();

            // This is an inner join on nominal code and company code. ToList runs the query, so
            // the ledger codes below are set on objects that are already in memory.
            var joinedNominals = locations.Join(nominals,
                location => new { Code = location.NominalCode, location.CompanyCode },
                nominal => new { nominal.Code, nominal.CompanyCode },
                (location, nominal) => new { Location = location, Nominal = nominal }).ToList();

            joinedNominals.ForEach(x =>
            {
                // LedgerCode is copied from the joined nominal. If a location matched several
                // nominals, the same instance would be set once per match and returned more than
                // once.
                x.Location.LedgerCode = x.Nominal.LedgerCode;
            });

            return joinedNominals.Select(x => x.Location).ToList();
        }

        private List<PurchaseLocation> ExecuteLoadPurchaseLocationScript(List<SqlParameter> parameters, bool FilterByStock = false)
        {
            if (parameters == null) { throw new ArgumentNullException(nameof(parameters)); }

            string scriptName = FilterByStock ? "PSO_LOAD_LOCATIONS_BY_STOCK" : "PSO_LOAD_PURCHASE_LOCATIONS";

            // The executor's current timeout is saved and set to 30 only for this script call,
            // then restored afterwards.
            var oldCommandTimeout = _sqlExecutor.CommandTimeout;
            _sqlExecutor.CommandTimeout = 30;

            // Rows are mapped one by one through CreatePurchaseLocation.
            var locationList = _sqlExecutor.ExecuteToList<PurchaseLocation>(scriptName, parameters, CreatePurchaseLocation);

            _sqlExecutor.CommandTimeout = oldCommandTimeout;

            return locationList;
        }

        private PurchaseLocation CreatePurchaseLocation(IDataReader reader)
        {
            if (reader == null) { throw new ArgumentNullException(nameof(reader)); }

            var purchaseLocation = new PurchaseLocation();
            // Column names are read exactly as the scripts return them, in mixed casing.
            // LedgerCode is read from the row here, which is why the script results do not go
            // through ApplyJoins.
            purchaseLocation.Code = reader.GetValue<string>("CODE");
            purchaseLocation.Title = reader.GetValue<string>("TITLE");
            purchaseLocation.Parent = reader.GetValue<string>("PARENT");
            purchaseLocation.Name = reader.GetValue<string>("NAME");
            purchaseLocation.Node = reader.GetValue<string>("NODE");
            purchaseLocation.NominalCode = reader.GetValue<string>("NominalCode");
            purchaseLocation.AccountCode = reader.GetValue<string>("AccountCode");
            purchaseLocation.DeliveryAddress = reader.GetValue<string>("DELIVERYADDRESS");
            purchaseLocation.ContactName = reader.GetValue<string>("ContactName");
            purchaseLocation.DeliveryDetails = reader.GetValue<string>("DELIVERYDETAILS");
            purchaseLocation.Route = reader.GetValue<string>("ROUTE");
            purchaseLocation.CompanyCode = reader.GetValue<string>("COMPANYCODE");
            purchaseLocation.TaxType = reader.GetValue<string>("TAXTYPE");
            purchaseLocation.VatNominalId = reader.GetValue<int>("VatNominalId");
            purchaseLocation.LedgerCode = reader.GetValue<string>("LedgerCode");

            return purchaseLocation;
        }
    }
}
