/*
 * Loads, creates, updates, deletes and validates purchasing documents and their detail lines for
 * the current session's company and user. Reads start from restricted queryables supplied by the
 * base class, apply the caller's load options in the query, and then attach comments and
 * attachment counts through the ApplyJoins overloads. Authorisation reads narrow these further to
 * lines assigned to the session's user id or user group. Writes build or merge a document data
 * item tree (document, detail lines, analysis fields, primary splits) and save it through the
 * business object while holding the shared business-object lock. After a save, stored procedures
 * rebuild commitments, repoll updates and sync splits for that document, and progression queries
 * and checks call stored procedures directly through the SQL executor.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Braremex.Application.Common.Accounting;
using Braremex.Common;
using Braremex.Data.Common;
using Braremex.Domain;
using Braremex.Domain.Accounting;
using Braremex.Domain.Common;
using Braremex.Domain.Constants;
using Braremex.Domain.Exceptions;
using Braremex.Domain.ExtentionMethods;
using Braremex.Domain.Headers;
using Braremex.Domain.Requests;
using MELRETIXNetObjects;
using MELRETIXNetObjects.Constants;

namespace Braremex.Application.Services
{
    /// <summary>
    /// Inherits the session, business object, data context, SQL executor and restricted-query
    /// helpers from BaseDocumentService. Add, Update, Delete and both Validate overloads switch
    /// this service to integrated managing mode before they touch the business object; the query
    /// and event methods do not.
    /// </summary>
    public class PurchasingDocumentService : BaseDocumentService<PurchasingDocument>, IPurchasingDocumentService
    {
        #region Properties

        /// <summary>
        /// Used only by Update, to reset the progression of source lines whose target lines were
        /// removed from a document. Its mode is set alongside this service's in the constructor.
        /// </summary>
        private readonly IAuthorisationService _authorisationService;

        #endregion

        #region Constructors

        public PurchasingDocumentService(IPSFSession melretixNetSession, IPSFBO_Documents businessObject, IParameterService parameterService, IStandardDataContext dataContext, ISqlExecutor sqlExecutor, IAuthorisationService authorisationService, IPurchaseLocationService purchaseLocationService, ISalesLocationService salesLocationService, IPeriodService periodService, INominalService nominalService)
            : base(melretixNetSession, businessObject, parameterService, purchaseLocationService, salesLocationService, dataContext, sqlExecutor, periodService, nominalService)
        {
            // Both this service and the authorisation service start in integrated managing mode.
            // The command methods set the mode again on this service before each call, but they do
            // not set it again on the authorisation service.
            ChangeApplicationMode(ApplicationModes.IntegratedManaging);
            _authorisationService = authorisationService ?? throw new ArgumentNullException(nameof(authorisationService));
            _authorisationService.ChangeApplicationMode(ApplicationModes.IntegratedManaging);
        }

        #endregion

        /// <summary>
        /// The property is expression-bodied, so CreateFor runs on every access and a new Log is
        /// returned each time rather than one being held in a field.
        /// </summary>
        protected override Log Log => Log.CreateFor<PurchasingDocumentService>();

        /// <summary>
        /// Applies no caller filter: every document the restricted query exposes is returned.
        /// ViewOnly options are passed only to ApplyJoins, which materialises the query and
        /// attaches each document's comment and attachment count.
        /// </summary>
        public List<PurchasingDocument> LoadAll()
        {
            Log.Debug("Loading all purchasing documents...");

            var queryable = RestrictedPurchasingDocuments();

            var result = ApplyJoins(queryable, LoadOptions.ViewOnly());

            Log.Debug($"{result.Count} purchasing documents loaded.");

            return result;
        }

        public List<PurchasingDocument> LoadAll(LoadOptions options)
        {
            if (options == null)
                throw new ArgumentNullException(nameof(options));

            // The options are checked against the PurchasingDocument type before use. Filtering
            // and ordering then run inside the query, before ApplyJoins materialises it, so paging
            // or ordering in the options is done by the database.
            options.ValidateFor<PurchasingDocument>();

            Log.Debug($"Loading all purchasing documents with filter '{options.Filter}' order: '{options.Order}' security: '{options.SecurityFilter}'");

            var queryable = RestrictedPurchasingDocuments();
            queryable = queryable.ApplyLoadOptions(options);

            var result = ApplyJoins(queryable, options);

            Log.Debug($"{result.Count} purchasing documents loaded.");

            return result;
        }

        /// <summary>
        /// Returns DocumentHeader rows rather than full documents, and no comment or attachment
        /// count is attached, so this avoids the extra joins that LoadAll performs.
        /// </summary>
        public List<DocumentHeader> Search(LoadOptions options)
        {
            if (options == null)
                throw new ArgumentNullException(nameof(options));

            options.ValidateFor<PurchasingDocument>();

            Log.Debug($"Loading all purchasing documents with filter '{options.Filter}' order: '{options.Order}' security: '{options.SecurityFilter}'");

            var queryable = RestrictedPurchaseDocumentHeaders();

            var result = queryable.ApplyLoadOptions(options).ToList();

            Log.Debug("purchasing documents loaded.");

            return result;
        }

        /// <summary>
        /// Because the query starts from RestrictedPurchasingDocuments, a document excluded by that
        /// restriction produces the same not-found exception as a document that does not exist.
        /// </summary>
        public PurchasingDocument Load(int documentId)
        {
            Log.Debug($"Loading purchasing document with Id '{documentId}'...");

            var queryable = RestrictedPurchasingDocuments().Where(x => x.Id == documentId);

            return Load(queryable);
        }

        public PurchasingDocument Load(string documentType, int documentNumber)
        {
            if (string.IsNullOrWhiteSpace(documentType))
                throw new EmptyArgumentException(nameof(documentType));

            Log.Debug($"Loading purchasing document '{documentType}{documentNumber}'...");

            // Type and number together identify one document. Both must match, so a document of
            // type A with number 42 is never returned for a request of type B with number 42.
            var queryable = RestrictedPurchasingDocuments().Where(x => x.Type == documentType && x.Number == documentNumber);

            return Load(queryable);
        }

        /// <summary>
        /// Shared by both public Load overloads. SingleOrDefault throws InvalidOperationException
        /// when the filter matches more than one row, and a FrameworkException is raised when it
        /// matches none. The detail lines, the comment and the attachment count are then fetched
        /// with three separate queries and set on the document.
        /// </summary>
        private PurchasingDocument Load(IQueryable<PurchasingDocument> queryable)
        {
            var options = LoadOptions.ViewOnly();

            queryable = queryable.ApplyLoadOptions(options);

            var document = queryable.SingleOrDefault();

            if (document == null)
            {
                var exceptionMessage = "Unable to locate purchasing document.";

                Log.Debug(exceptionMessage);

                throw new FrameworkException(exceptionMessage);
            }

            // The detail lines come from the restricted detail query, so any line hidden by that
            // restriction is missing from the returned document.
            document.DetailLines = LoadDetailLines(document.Id);

            // The comment is read without change tracking. A CommentId with no matching comment
            // leaves Comment null rather than failing.
            document.Comment = DataContext.Comments.AsNoTracking().SingleOrDefault(x => x.Id == document.CommentId);

            // Only attachments of the purchasing-document type whose ParentId equals this
            // document's Id are counted, so attachments of other types that share the id are not
            // included.
            document.AttachmentCount = DataContext.Attachments.AsQueryable().Count(a => a.Type == AttachmentTypes.PurchasingDocument && a.ParentId == document.Id);

            Log.Debug($"Purchasing document '{document.Type}{document.Number}' loaded.");

            return document;
        }

        /// <summary>
        /// Used by Load and by callers that already know the document id. The lines are returned
        /// with their comments attached, under ViewOnly options.
        /// </summary>
        public List<PurchasingDetailLine> LoadDetailLines(int documentId)
        {
            Log.Debug($"Loading detail lines for purchasing document with Id '{documentId}'...");

            var queryable = RestrictedPurchasingDetailLines().Where(x => x.DocumentId == documentId);

            return LoadDetailLines(queryable, LoadOptions.ViewOnly());
        }

        public List<PurchasingDetailLine> LoadDetailLines(string documentType, int documentNumber)
        {
            if (string.IsNullOrWhiteSpace(documentType))
                throw new EmptyArgumentException(nameof(documentType));

            Log.Debug($"Loading detail lines for purchasing document '{documentType}{documentNumber}'...");

            var queryable = RestrictedPurchasingDetailLines().Where(x => x.DocumentType == documentType && x.DocumentNumber == documentNumber);

            return LoadDetailLines(queryable, LoadOptions.ViewOnly());
        }

        /// <summary>
        /// Unlike the other two overloads, this runs the caller's filter over all restricted detail
        /// lines and is not limited to one document.
        /// </summary>
        public List<PurchasingDetailLine> LoadDetailLines(LoadOptions options)
        {
            if (options == null)
                throw new ArgumentNullException(nameof(options));

            options.ValidateFor<PurchasingDetailLine>();

            Log.Debug($"Loading all purchasing details with filter '{options.Filter}' order: '{options.Order}' security: '{options.SecurityFilter}'");
            return LoadDetailLines(RestrictedPurchasingDetailLines(), options);
        }

        /// <summary>
        /// The common tail of the three public overloads. It applies the options in the query, then
        /// materialises it with each line's comment attached.
        /// </summary>
        private List<PurchasingDetailLine> LoadDetailLines(IQueryable<PurchasingDetailLine> queryable, LoadOptions options)
        {
            queryable = queryable.ApplyLoadOptions(options);

            var purchasingDetailLines = ApplyJoins(queryable, options);

            Log.Debug($"{purchasingDetailLines.Count} detail lines loaded.");

            return purchasingDetailLines;
        }

        /// <summary>
        /// The inner join with the userfield definitions leaves out any analysis value whose
        /// UserFieldId has no matching definition.
        /// </summary>
        public List<PurchasingDetailAnalysisValue> LoadDetailAnalysisValues(int detailId)
        {
            var result = (from analysisValue in DataContext.PurchasingDetailAnalysisValues.AsQueryable().Where(av => av.DetailId == detailId)
                          join userfield in DataContext.UserfieldDefinitions.AsQueryable() on analysisValue.UserFieldId equals userfield.Id
                          select new { AnalysisValue = analysisValue, UserfieldTitle = userfield.Title }).ToList();

            // The projection returns each title alongside its entity rather than on it, so the
            // title is copied onto each value after the query has run, and only the values are
            // returned.
            result.ForEach(r => r.AnalysisValue.UserfieldTitle = r.UserfieldTitle);

            return result.Select(a => a.AnalysisValue).ToList();
        }

        #region Commands

        /// <summary>
        /// Rejects an empty or already progressed document, sets Person and Amount, builds a new
        /// data item, validates it, applies any posting options and saves it. After the save, mixed
        /// statuses are applied to partial write-offs and then commitments are rebuilt, both inside
        /// the same lock as the save.
        /// </summary>
        public async Task<PurchasingDocument> Add(PostDocumentRequest<PurchasingDocument> request)
        {
            ChangeApplicationMode(ApplicationModes.IntegratedManaging);

            if (request == null)
                throw new ArgumentNullException(nameof(request));

            if (request.Document == null)
                throw new EmptyArgumentException(nameof(request.Document));

            // At least one detail line is required. An empty list fails here, before any database
            // work is done.
            if (request.Document.DetailLines == null || request.Document.DetailLines.Count == 0)
                throw new FrameworkException("The document details lines must be provided.");

            // The lines' SourceDetailId values are checked by a stored procedure. A document
            // copied from source lines that are already fully progressed is refused before
            // anything is built.
            if (HaveDetailsBeenProgressed(request.Document))
                throw new FrameworkException("One or more detail lines have previously been fully progressed.");

            Log.Debug("Adding new purchasing document");

            // The creator is always the session user, whatever value the request carries.
            request.Document.Person = MelretixNetSession.UserId;
            // Amount is recomputed from the lines before the data item is built, so any Amount the
            // caller supplied is overwritten.
            SetDocumentTotalCost(request.Document);

            // The posting work runs on a thread-pool thread through Task.Run. PopulateNewDocument
            // also uses Task.Run internally and is awaited inside this lambda.
            return await Task.Run(async () =>
            {
                var documentDataItem = await PopulateNewDocument(request.Document);

                // The built data item is validated before the posting options are applied and
                // before the lock is taken.
                ValidateDocument(documentDataItem);

                if (request.Options != null)
                {
                    ApplyPostingOptions(request.Options);
                }

                // The shared lock serialises UpdateData and the follow-up stored procedures with
                // all other code that takes the same lock, so no other locked business-object save
                // runs between this save and the commitment rebuild.
                lock (BusinessObjectServiceBaseLock._lock)
                {
                    var result = BusinessObject.UpdateData(documentDataItem);

                    EnsureBusinessObjectSuccess(result);

                    // The returned document is read back from the data item after UpdateData; it
                    // is not the request's object. Number.Value throws InvalidOperationException
                    // if the number is still null.
                    var document = ConvertFromNetDataItem<PurchasingDocument>(documentDataItem);

                    ApplyMixedStatusToPartialWriteOffs(document.Type, document.Number.Value);

                    RebuildCommitments(document.Type, document.Number.Value);

                    return document;
                }
            });
        }

        /// <summary>
        /// Loads the stored document data item, overwrites its header, merges the requested detail
        /// lines into it and saves it. After the save it repolls updates with the nothing-to-repoll
        /// error suppressed, rebuilds commitments and syncs detail changes to splits. When stored
        /// lines were dropped, it also asks the authorisation service to reset the progression of
        /// their source lines.
        /// </summary>
        public async Task<PurchasingDocument> Update(PostDocumentRequest<PurchasingDocument> request)
        {
            ChangeApplicationMode(ApplicationModes.IntegratedManaging);

            if (request == null)
                throw new ArgumentNullException(nameof(request));

            if (request.Document == null)
                throw new ArgumentNullException(nameof(request.Document));

            if (request.Document.DetailLines == null || request.Document.DetailLines.Count == 0)
                throw new FrameworkException("The document details lines must be provided.");

            // A document with any line marked *AUTHORISED* or *REJECTED* can be updated only if at
            // least one line has the amend status. For example, lines [*AUTHORISED*, unassigned]
            // with no amend status are refused; setting one line's OrderProcessingStatus to the
            // amend status lets the update through.
            if (request.Document.DetailLines.Any(x => x.AuthorisationUserId == "*AUTHORISED*" || x.AuthorisationUserId == "*REJECTED*"))
            {
                if (!request.Document.DetailLines.Any(x => x.OrderProcessingStatus == AppConstants.AmendStatus))
                {
                    throw new FrameworkException("The document cannot be updated due to authorised or rejected detail lines.");
                }
            }

            return await Task.Run(() =>
            {
                Log.Debug("Updating existing purchasing document");

                // Number.Value throws InvalidOperationException when the request has no number.
                // Only a data item in the dsREAL state counts as an existing document.
                var documentDataItem = BusinessObject.Document(request.Document.Type, request.Document.Number.Value);

                if (documentDataItem == null || documentDataItem.State != DataStates.dsREAL)
                {
                    var message = $"The purchasing document '{request.Document.Type}{request.Document.Number}' could not be found.";
                    Log.Debug(message);

                    throw new FrameworkException(message);
                }

                // As in Add, Amount is recomputed from the requested lines before the header
                // fields are copied onto the stored data item.
                SetDocumentTotalCost(request.Document);

                // The header fields are copied first. MergeDetailChanges then marks removed lines
                // deleted, updates matching lines and adds new ones, and it throws if a modified
                // stored line carries an authorisation marker.
                PopulateNetDataItemProperties(documentDataItem, request.Document);

                MergeDetailChanges(documentDataItem, request.Document);

                ValidateDocument(documentDataItem);

                if (request.Options != null)
                {
                    ApplyPostingOptions(request.Options);
                }

                // The detail list is read after the merge and before UpdateData saves the
                // document.
                var detailLinesDataItems = documentDataItem.AssocList(DataTypes.dtPSOASSOC);

                // The status is resolved before the save and is passed to the progression reset as
                // the backwards processing status. It is null when no status advances to this
                // document type.
                var originalDetailsAuthorisedStatus = ResolveDetailsAuthorisedStatus(request.Document.Type);

                var unsavedProgressionDetailIds = new List<int>();

                if (detailLinesDataItems != null)
                {
                    foreach (IPSFNetDataItem item in detailLinesDataItems)
                    {
                        var detailLineId = item.DataValueAsInt((int)PSFCI_Detail.FieldIndices.ItemGUID);

                        // A stored line whose Id is absent from the request is being deleted in
                        // this update; its PROCDETREF value is kept as its source line id so that
                        // source line's progression can be reset after the save.
                        if (request.Document.DetailLines.All(d => d.Id != detailLineId))
                        {
                            var sourceId = item.DataValueAsInt((int)PSFCI_Detail.FieldIndices.PROCDETREF);
                            unsavedProgressionDetailIds.Add(sourceId);
                        }
                    }
                }

                // Every business-object save and follow-up script below runs under the shared
                // lock, in the same way as in Add.
                lock (BusinessObjectServiceBaseLock._lock)
                {
                    var result = BusinessObject.UpdateData(documentDataItem);

                    EnsureBusinessObjectSuccess(result);

                    var document = ConvertFromNetDataItem<PurchasingDocument>(documentDataItem);

                    // The repoll runs with supressErrors true, so an update with nothing to repoll
                    // still succeeds. RepollDocumentUpdates also reloads the document and throws
                    // if it can no longer be found.
                    RepollDocumentUpdates(document.Type, document.Number.Value, supressErrors: true);

                    // Commitments are rebuilt after the repoll and before the splits are synced.
                    // Add also rebuilds commitments after its save.
                    RebuildCommitments(document.Type, document.Number.Value);

                    // Brings the stored splits into line with the saved detail changes.
                    // MergeSplitChanges has already adjusted the first primary split on each
                    // merged line.
                    SyncDetailChangesToSplits(document.Type, document.Number.Value);

                    // The authorisation service is called only when at least one stored line was
                    // removed, and it receives the PROCDETREF ids gathered above as its SourceIds.
                    if (unsavedProgressionDetailIds.Count > 0)
                    {
                        var resetProgressionOptions = new AuthorisationRequest()
                        {
                            SourceIds = unsavedProgressionDetailIds,
                            BackwardsProcessingStatus = originalDetailsAuthorisedStatus
                        };

                        _authorisationService.ResetProgressedDetailLines(resetProgressionOptions);
                    }

                    return document;
                }
            });
        }

        /// <summary>
        /// Sums each line's cost plus tax and skips lines marked *REJECTED* or *CANCELLED*. For
        /// example, a line of 100 at TaxRate 20, a line of 50 at TaxRate 0 and a rejected line of
        /// 30 give 100 + 20 + 50 = 170. No lines, or only excluded lines, give 0.
        /// </summary>
        private void SetDocumentTotalCost(PurchasingDocument document)
        {
            var total = document.DetailLines.Where(x => x.AuthorisationUserId != "*REJECTED*" && x.AuthorisationUserId != "*CANCELLED*").Sum(x => x.TotalCost + (x.TotalCost * (x.TaxRate / 100)));

            Log.Debug($"Setting the document amount to: {total}");

            document.Amount = total;
        }

        /// <summary>
        /// Runs synchronously, unlike Add and Update. The stored document is marked deleted and
        /// saved under the shared lock, and no commitment rebuild or other stored procedure runs
        /// afterwards.
        /// </summary>
        public void Delete(string documentType, int documentNumber)
        {
            ChangeApplicationMode(ApplicationModes.IntegratedManaging);

            if (string.IsNullOrWhiteSpace(documentType))
                throw new EmptyArgumentException(nameof(documentType));

            Log.Debug($"Deleting purchasing document '{documentType}{documentNumber}'");

            var documentDataItem = BusinessObject.Document(documentType, documentNumber);

            // Only a data item in the dsREAL state counts as an existing document, the same test
            // Update uses.
            if (documentDataItem == null || documentDataItem.State != DataStates.dsREAL)
            {
                var message = $"The purchasing document '{documentType}{documentNumber}' could not be found.";

                Log.Debug(message);

                throw new FrameworkException(message);
            }

            documentDataItem.MarkDeleted();

            lock (BusinessObjectServiceBaseLock._lock)
            {
                var businessObjectUpdateResult = BusinessObject.UpdateData(documentDataItem);

                EnsureBusinessObjectSuccess(businessObjectUpdateResult);
            }
        }

        /// <summary>
        /// Builds the same new-document data item that Add would build, but runs only the business
        /// object's validation, so nothing is saved. Person and Amount are not set first, as they
        /// are in Add.
        /// </summary>
        public async Task<ValidationResult> Validate(PurchasingDocument document)
        {
            ChangeApplicationMode(ApplicationModes.IntegratedManaging);

            if (document == null)
                throw new ArgumentNullException(nameof(document));

            if (document.DetailLines == null || document.DetailLines.Count == 0)
                throw new FrameworkException("The document details lines must be provided.");

            if (HaveDetailsBeenProgressed(document))
                throw new FrameworkException("One or more detail lines have previously been fully progressed.");

            var documentDataItem = await PopulateNewDocument(document);

            lock (BusinessObjectServiceBaseLock._lock)
            {
                // ValidateData runs under the shared lock so it does not interleave with a save
                // made through the same business object.
                var result = BusinessObject.ValidateData(documentDataItem);
                return CreateValidationResult(result);
            }
        }

        /// <summary>
        /// The posting options are applied before validation, and both steps run inside Task.Run.
        /// Task.Run unwraps the inner Task, so the ValidationResult itself is awaited and returned.
        /// </summary>
        public async Task<ValidationResult> Validate(PurchasingDocument document, DocumentPostingOptions postingOptions)
        {
            ChangeApplicationMode(ApplicationModes.IntegratedManaging);

            if (document == null)
                throw new ArgumentNullException(nameof(document));

            if (postingOptions == null)
                throw new ArgumentNullException(nameof(postingOptions));

            return await Task.Run(() =>
            {
                ApplyPostingOptions(postingOptions);

                return Validate(document);
            });
        }

        #endregion

        #region Queries

        /// <summary>
        /// Returns the purchasing document types that the session's user group may create. A
        /// DocumentRoles row needs AllowedToCreate Y. A DocumentStatusRoles row with the same user
        /// group and document type, whose status equals the role's initial status, needs
        /// AllowAllocation Y and ViewDocument A. Types outside AppConstants.PurchasingDocumentTypes
        /// are dropped.
        /// </summary>
        public override List<string> CreatableDocumentTypes()
        {
            var result = (from role in DataContext.DocumentRoles.AsQueryable()
                          join statusRoles in DataContext.DocumentStatusRoles.AsQueryable().Where(sr => sr.AllowAllocation == "Y" && sr.ViewDocument == "A") on new { role.UserGroup, Status = role.InitialStatus, role.DocumentType } equals new { statusRoles.UserGroup, Status = statusRoles.OrderProcessingStatus, statusRoles.DocumentType }
                          select role)
                     .Where(r => Braremex.Domain.Constants.AppConstants.PurchasingDocumentTypes.Contains(r.DocumentType))
                     .Where(r => r.UserGroup == MelretixNetSession.UserGroup && r.AllowedToCreate == "Y")
                     .Select(r => r.DocumentType);

            return result.ToList();
        }

        /// <summary>
        /// The ids are passed to the business object as one comma-separated string; for example,
        /// ids 5, 9 and 12 become "5,9,12". A null Order is replaced by an empty string on the
        /// caller's options object before the call.
        /// </summary>
        public List<PurchasingDetailLine> DetailList(DetailListOptions options)
        {
            if (options == null)
                throw new ArgumentNullException(nameof(options));

            if (options.DetailIds == null || !options.DetailIds.Any())
                throw new FrameworkException("At least one detail id is required.");

            options.Order = options.Order ?? String.Empty;

            var detailIds = string.Join(",", options.DetailIds);

            Log.Debug($"Loading detail list for details: {detailIds} from hold: {options.FromHold}. Security: {options.SecurityFilter}");

            var dataList = BusinessObject.DetailList(detailIds, options.Order, options.FromHold, options.SecurityFilter);

            return ConvertFromNetDataList<PurchasingDetailLine>(dataList);
        }

        /// <summary>
        /// This method and DetailsForProgressionCount call the same stored procedure. With
        /// CountLines false it returns rows, each mapped by CreateProgressionDetail. The user id
        /// always comes from the session, not from the options.
        /// </summary>
        public List<ProgressionDetail> DetailsForProgression(DetailProgressionOptions options)
        {
            if (options == null)
                throw new ArgumentNullException(nameof(options));

            // The source type, target type and supplier location code are all required. A null or
            // whitespace value fails before the procedure is called.
            if (string.IsNullOrWhiteSpace(options.SourceDocumentType))
                throw new EmptyArgumentException(nameof(options.SourceDocumentType));

            if (string.IsNullOrWhiteSpace(options.TargetDocumentType))
                throw new EmptyArgumentException(nameof(options.TargetDocumentType));

            if (string.IsNullOrWhiteSpace(options.SupplierLocationCode))
                throw new EmptyArgumentException(nameof(options.SupplierLocationCode));

            var commandText = "PSO_DETAILS_FOR_PROGRESSION";

            var parameters = new List<SqlParameter>
            {
                new SqlParameter
                {
                    ParameterName = "SupplierLocationCode",
                    SqlDbType = SqlDbType.NVarChar,
                    Size = 14,
                    Value = options.SupplierLocationCode
                },
                new SqlParameter
                {
                    ParameterName = "SourceDocumentType",
                    SqlDbType = SqlDbType.NVarChar,
                    Size = 4,
                    Value = options.SourceDocumentType
                },
                new SqlParameter
                {
                    ParameterName = "TargetDocumentType",
                    SqlDbType = SqlDbType.NVarChar,
                    Size = 4,
                    Value = options.TargetDocumentType
                },
                new SqlParameter
                {
                    ParameterName = "UserId",
                    SqlDbType = SqlDbType.NVarChar,
                    Size = 24,
                    Value = MelretixNetSession.UserId
                },
                new SqlParameter
                {
                    ParameterName = "CountLines",
                    SqlDbType = SqlDbType.Bit,
                    Value = false
                }
            };

            return SqlExecutor.ExecuteToList(commandText, parameters, CreateProgressionDetail);
        }

        /// <summary>
        /// Uses the same validation and parameters as DetailsForProgression, but sets CountLines to
        /// true and reads the result as a single int instead of rows.
        /// </summary>
        public int DetailsForProgressionCount(DetailProgressionOptions options)
        {
            if (options == null)
                throw new ArgumentNullException(nameof(options));

            if (string.IsNullOrWhiteSpace(options.SourceDocumentType))
                throw new EmptyArgumentException(nameof(options.SourceDocumentType));

            if (string.IsNullOrWhiteSpace(options.TargetDocumentType))
                throw new EmptyArgumentException(nameof(options.TargetDocumentType));

            if (string.IsNullOrWhiteSpace(options.SupplierLocationCode))
                throw new EmptyArgumentException(nameof(options.SupplierLocationCode));

            var commandText = "PSO_DETAILS_FOR_PROGRESSION";

            var parameters = new List<SqlParameter>
            {
                new SqlParameter
                {
                    ParameterName = "SupplierLocationCode",
                    SqlDbType = SqlDbType.NVarChar,
                    Size = 12,
                    Value = options.SupplierLocationCode
                },
                new SqlParameter
                {
                    ParameterName = "SourceDocumentType",
                    SqlDbType = SqlDbType.NVarChar,
                    Size = 4,
                    Value = options.SourceDocumentType
                },
                new SqlParameter
                {
                    ParameterName = "TargetDocumentType",
                    SqlDbType = SqlDbType.NVarChar,
                    Size = 4,
                    Value = options.TargetDocumentType
                },
                new SqlParameter
                {
                    ParameterName = "UserId",
                    SqlDbType = SqlDbType.NVarChar,
                    Size = 24,
                    Value = MelretixNetSession.UserId
                },
                new SqlParameter
                {
                    ParameterName = "CountLines",
                    SqlDbType = SqlDbType.Bit,
                    Value = true
                }
            };

            return SqlExecutor.ExecuteScalar<int>(commandText, parameters);
        }

        /// <summary>
        /// DocumentType and EventType are required. A null Action, OldValue or NewValue is sent as
        /// an empty string. The event is written straight through the business object, without the
        /// shared lock or a mode change.
        /// </summary>
        public void AddPurchaseEvent(PurchaseEvent purchaseEvent)
        {
            if (purchaseEvent == null)
                throw new ArgumentNullException(nameof(purchaseEvent));

            if (string.IsNullOrWhiteSpace(purchaseEvent.DocumentType))
                throw new EmptyArgumentException(nameof(purchaseEvent.DocumentType));

            if (string.IsNullOrWhiteSpace(purchaseEvent.EventType))
                throw new EmptyArgumentException(nameof(purchaseEvent.EventType));

            var action = purchaseEvent.Action ?? string.Empty;
            var oldValue = purchaseEvent.OldValue ?? string.Empty;
            var newValue = purchaseEvent.NewValue ?? string.Empty;

            BusinessObject.SimplePurchDocEvent(purchaseEvent.DocumentType, purchaseEvent.DocumentNumber, purchaseEvent.EventType, action, oldValue, newValue);
        }

        /// <summary>
        /// An empty list fails before anything is added. All links are added to the context and
        /// written with one SaveChanges call, and a result of zero rows written raises an
        /// exception.
        /// </summary>
        public void AddDetailLinks(List<PurchasingDetailLink> detailLinks)
        {
            if (detailLinks == null)
                throw new ArgumentNullException(nameof(detailLinks));

            if (!detailLinks.Any())
                throw new FrameworkException("At least one detail link is required");

            foreach (var detailLink in detailLinks)
            {
                DataContext.PurchasingDetailLinks.Add(detailLink);
            }

            if (DataContext.SaveChanges() == 0)
            {
                throw new FrameworkException("Failed to save detail links");
            }
        }

        /// <summary>
        /// The single-link form of AddDetailLinks, with the same zero-rows check after SaveChanges.
        /// </summary>
        public void AddDetailLink(PurchasingDetailLink detailLink)
        {
            if (detailLink == null)
                throw new ArgumentNullException(nameof(detailLink));

            DataContext.PurchasingDetailLinks.Add(detailLink);

            if (DataContext.SaveChanges() == 0)
            {
                throw new FrameworkException("Failed to save detail links");
            }
        }

        /// <summary>
        /// Maps one row of the progression procedure's result to a ProgressionDetail by column
        /// name. ExecuteToList calls it once for each row.
        /// </summary>
        private ProgressionDetail CreateProgressionDetail(IDataReader reader)
        {
            if (reader == null)
                throw new ArgumentNullException(nameof(reader));

            var progressionDetail = new ProgressionDetail
            {
                Id = reader.GetValue<int>("ID"),
                UpdateCount = reader.GetValue<int>("UPCOUNT"),
                DocumentType = reader.GetValue<string>("DOCTYPE"),
                DocumentNumber = reader.GetValue<int>("DOCNUM"),
                Status = reader.GetValue<string>("DETAILSTATUS"),
                ReferenceNumber = reader.GetValue<int>("REFNO"),
                DocumentDate = reader.GetValue<DateTime>("DOCDATE"),
                YearCode = reader.GetValue<string>("YEARCODE"),
                PeriodCode = reader.GetValue<string>("PERIOD"),
                DueDate = reader.GetValue<DateTime>("DUEDATE"),
                NominalCode = reader.GetValue<string>("PNOMINAL"),
                NominalTitle = reader.GetValue<string>("NOMTITLE"),
                AccountTitle = reader.GetValue<string>("ACCTITLE"),
                AccountCode = reader.GetValue<string>("PACCOUNT"),
                BudgetCode = reader.GetValue<string>("BUDGETCODE"),
                Description = reader.GetValue<string>("DESCRIPTION"),
                ItemsPerBatch = reader.GetValue<decimal>("ITEMSPERBATCH"),
                Quantity = reader.GetValue<decimal>("QUANTITY"),
                PricePerBatch = reader.GetValue<decimal>("PRICEPERBATCH"),
                DiscountRate = reader.GetValue<decimal>("DISCOUNTRATE"),
                DiscountAmount = reader.GetValue<decimal>("DISCOUNTAMOUNT"),
                TotalCost = reader.GetValue<decimal>("TOTALCOST"),
                TaxRate = reader.GetValue<decimal>("VATRATE"),
                OrderProcessingStatus = reader.GetValue<string>("POPSTATUS"),
                StockTypeCode = reader.GetValue<string>("STOCKTYPE"),
                StockItemCode = reader.GetValue<string>("STOCKITEM"),
                CommentId = reader.GetValue<int>("COMMID"),
                UserId = reader.GetValue<string>("USERID"),
                InputDate = reader.GetValue<DateTime>("INPUTDATE"),
                InputTime = reader.GetValue<DateTime>("INPUTTIME"),
                Person = reader.GetValue<string>("PERSON"),
                UserField1 = reader.GetValue<string>("USERFIELD1"),
                UserField2 = reader.GetValue<string>("USERFIELD2"),
                UserField3 = reader.GetValue<string>("USERFIELD3"),
                CompanyCode = reader.GetValue<string>("COMPANYCODE"),
                ActionedQuantity = reader.GetValue<decimal>("ACTIONEDQTY"),
                ShowPrices = reader.GetValue<string>("SHOWPRICES"),
                TaxCode = reader.GetValue<string>("TAXTYPE"),
                Unit = reader.GetValue<string>("UNIT"),
                DocumentId = reader.GetValue<int>("DOC_ID"),
                AuthorisationUserId = reader.GetValue<string>("AUTHUSER"),
                TotalProgression = reader.GetValue<decimal>("TotalProgression"),
                OutstandingProgression = reader.GetValue<decimal>("OutstandingProgression"),
                OutstandingAmount = reader.GetValue<decimal>("OutstandingValue"),
                DiminishingMethod = reader.GetValue<string>("DiminishingMethod"),
                Reference = reader.GetValue<string>("DocReference")
            };

            // A Comment object is created only when the row's COMMENT column is not null. Its Id
            // is the row's COMMID value, so it matches the detail's CommentId.
            var commentText = reader.GetValue<string>("COMMENT");

            if (commentText != null)
            {
                progressionDetail.Comment = new Comment
                {
                    Id = progressionDetail.CommentId,
                    Text = commentText
                };
            }

            return progressionDetail;
        }

        #endregion

        #region Authorisation

        /// <summary>
        /// Returns documents not marked *AUTHORISED* that have at least one restricted detail line
        /// assigned to the session's user id or user group. Each returned document has its comment
        /// and attachment count attached.
        /// </summary>
        public List<PurchasingDocument> DocumentsForAuthorisation(LoadOptions options)
        {
            if (options == null)
                throw new ArgumentNullException(nameof(options));

            options.ValidateFor<PurchasingDocument>();

            Log.Debug($"Loading all purchasing documents for detail authorisation for user '{MelretixNetSession.UserId}' in usergroup '{MelretixNetSession.UserGroup}'");

            var queryable = RestrictedPurchasingDocuments();
            queryable = queryable.Where(d => d.AuthorisationUserId != "*AUTHORISED*");
            // The join yields one row for each matching detail line, so a document with three
            // assigned lines appears three times until Distinct collapses them.
            queryable = RestrictedPurchasingDetailLines().Where(d => d.AuthorisationUserId == MelretixNetSession.UserId || d.AuthorisationUserId == MelretixNetSession.UserGroup)
                                       .Join(queryable,
                                       detail => detail.DocumentId,
                                       document => document.Id,
                                       (detail, document) => document);

            // The options are applied after Distinct, so filtering and ordering work on unique
            // documents.
            queryable = queryable.Distinct().ApplyLoadOptions(options);

            return ApplyJoins(queryable, options);
        }

        /// <summary>
        /// The header-list counterpart of DocumentsForAuthorisation. It also limits the detail
        /// lines by company and by the user group's nominal and account restrictions.
        /// </summary>
        public List<DocumentHeader> AuthSearch(LoadOptions options)
        {
            if (options == null)
                throw new ArgumentNullException(nameof(options));

            options.ValidateFor<PurchasingDocument>();

            Log.Debug($"Loading all purchasing documents for detail authorisation for user '{MelretixNetSession.UserId}' in usergroup '{MelretixNetSession.UserGroup}'");

            var restrictedNominals = RestrictedNominals(SecurityFilters.Usergroup);

            var restrictedAccounts = RestrictedAccounts(SecurityFilters.Usergroup);

            // Because && binds tighter than ||, a line qualifies when its nominal is in the
            // restricted nominals and either the nominal has no ledger code, or a restricted
            // account matches both the nominal's ledger code and the line's account code. Lines
            // are also limited to the session's company and to the session's user id or user
            // group.
            var details = from detail in DataContext.PurchasingDetailLines.AsNoTracking()
                          join nominal in DataContext.Nominals.AsNoTracking() on detail.NominalCode equals nominal.Code
                          where detail.CompanyCode == MelretixNetSession.Company
                                && (detail.AuthorisationUserId == MelretixNetSession.UserId || detail.AuthorisationUserId == MelretixNetSession.UserGroup)
                                && (restrictedNominals.Any(x => x.Code == nominal.Code) && nominal.LedgerCode == null
                                    || restrictedNominals.Any(x => x.Code == nominal.Code) && restrictedAccounts.Any(x => x.LedgerCode == nominal.LedgerCode && x.Code == detail.AccountCode))
                          select detail;

            var restrictedDocumentHeaders = RestrictedPurchaseDocumentHeaders(true);

            // A header is kept when it is not marked *AUTHORISED* and at least one qualifying
            // detail line belongs to it. Using Any in the where clause means each header appears
            // once, with no Distinct needed.
            restrictedDocumentHeaders = from header in restrictedDocumentHeaders
                                        where header.AuthorisationUserId != "*AUTHORISED*"
                                              && details.Any(d => d.DocumentId == header.Id)
                                        select header;

            restrictedDocumentHeaders = restrictedDocumentHeaders.ApplyLoadOptions(options);

            return restrictedDocumentHeaders.ToList();
        }

        /// <summary>
        /// Starts from the full detail line set rather than the restricted one. It keeps the lines
        /// of the given document that are assigned to the session's user id or user group, and
        /// attaches their comments.
        /// </summary>
        public List<PurchasingDetailLine> DetailsForAuthorisation(int documentId)
        {
            Log.Debug($"Loading all details for document with id '{documentId}' requiring authorisation from user '{MelretixNetSession.UserId}' in usergroup '{MelretixNetSession.UserGroup}'");

            var queryable = DataContext.PurchasingDetailLines.AsQueryable();
            queryable = queryable.Where(d => d.DocumentId == documentId && (d.AuthorisationUserId == MelretixNetSession.UserId || d.AuthorisationUserId == MelretixNetSession.UserGroup));

            var loadOptions = LoadOptions.ViewOnly();

            queryable = queryable.ApplyLoadOptions(loadOptions);

            return ApplyJoins(queryable, loadOptions);
        }

        #endregion

        #region Miscellaneous

        /// <summary>
        /// Runs the commitments rebuild procedure for one document through ExecuteDocumentScript.
        /// Add and Update both call it after their save.
        /// </summary>
        public void RebuildCommitments(string documentType, int documentNumber)
        {
            if (String.IsNullOrWhiteSpace(documentType))
                throw new ArgumentException("documentType cannot be empty", nameof(documentType));

            Log.Debug($"Rebuilding commitments for: {documentType}{documentNumber}");

            var commandText = "PSO_REBUILD_PURCHASING_DOCUMENT_COMMITMENTS";

            ExecuteDocumentScript(commandText, documentType, documentNumber);
        }

        /// <summary>
        /// The Load call checks that the document exists and is visible through the restricted
        /// query before the procedure runs, and its FrameworkException is wrapped with a shorter
        /// message. A zero result from the procedure means nothing to repoll and throws unless
        /// supressErrors is true.
        /// </summary>
        public void RepollDocumentUpdates(string documentType, int documentNumber, bool supressErrors)
        {
            if (String.IsNullOrWhiteSpace(documentType))
                throw new ArgumentException("documentType cannot be empty", nameof(documentType));

            Log.Debug($"Repolling document updates for purchasing document: {documentType}{documentNumber}");

            try
            {
                Load(documentType, documentNumber);
            }
            catch (FrameworkException e)
            {
                throw new FrameworkException("Unable to find the specified document.", e);
            }

            var commandText = "PSO_REPOLL_PURCHASING_DOCUMENT_UPDATES";

            if (ExecuteDocumentScript(commandText, documentType, documentNumber) == 0 && supressErrors == false)
            {
                throw new FrameworkException($"There is nothing to repoll for '{documentType} {documentNumber}'.");
            }
        }

        /// <summary>
        /// Called only by Update, after the commitment rebuild, to run the split sync procedure for
        /// the saved document.
        /// </summary>
        private void SyncDetailChangesToSplits(string documentType, int documentNumber)
        {
            if (String.IsNullOrWhiteSpace(documentType))
                throw new ArgumentException("documentType cannot be empty", nameof(documentType));

            Log.Debug($"Syncing detail changes to splits for: {documentType}{documentNumber}");

            var commandText = "PSO_SYNC_DETAIL_CHANGES_TO_SPLITS";

            ExecuteDocumentScript(commandText, documentType, documentNumber);
        }

        /// <summary>
        /// Called by Add after the save and before commitments are rebuilt.
        /// </summary>
        public void ApplyMixedStatusToPartialWriteOffs(string documentType, int documentNumber)
        {
            if (String.IsNullOrWhiteSpace(documentType))
                throw new ArgumentException("documentType cannot be empty", nameof(documentType));

            Log.Debug($"Applying mixed statuses to partial write offs for: {documentType}{documentNumber}");

            var commandText = "PSO_APPLY_MIXED_STATUSES_TO_PARTIAL_WRITE_OFF";

            ExecuteDocumentScript(commandText, documentType, documentNumber);
        }

        #endregion

        #region Misc Private Methods

        /// <summary>
        /// Sends the lines' SourceDetailId values to the progression check procedure as a
        /// table-valued parameter of type SOURCEIDS with one ID column. Lines without a source id
        /// are skipped, so a document with none sends an empty table. Only a non-null result above
        /// zero counts as progressed; null or 0 returns false.
        /// </summary>
        private bool HaveDetailsBeenProgressed(PurchasingDocument document)
        {
            var detailIdsDataTable = new DataTable();
            detailIdsDataTable.Columns.Add("ID", typeof(int));

            foreach (var sourceId in document.DetailLines.Where(d => d.SourceDetailId.HasValue).Select(d => d.SourceDetailId))
            {
                detailIdsDataTable.Rows.Add(sourceId);
            }

            var commandText = "PSO_DOCUMENT_PROGRESSION_CHECK";

            var parameters = new List<SqlParameter>
            {
                new SqlParameter() {ParameterName = "SOURCEIDS", SqlDbType = SqlDbType.Structured, TypeName = "SOURCEIDS", Value = detailIdsDataTable}
            };

            var result = SqlExecutor.ExecuteScalar<int?>(commandText, parameters);

            return result.HasValue && result.Value > 0;
        }

        /// <summary>
        /// Builds a new document data item tree. The header properties come first, then one detail
        /// association item for each line, and under each line one analysis item for each field
        /// with a non-blank Value. Blank analysis values are not added at all.
        /// </summary>
        private async Task<IPSFNetDataItem> PopulateNewDocument(PurchasingDocument sourceDocument)
        {
            return await Task.Run(() =>
            {
                IPSFNetDataItem documentDataItem = new PSFCI_Document();
                PopulateNetDataItemProperties(documentDataItem, sourceDocument);

                var detailLines = sourceDocument.DetailLines;

                // A null line list returns an item with the header only. Add and Validate reject
                // null lists before they call this method.
                if (detailLines == null)
                {
                    return documentDataItem;
                }

                var detailAssocList = documentDataItem.AssocList(DataTypes.dtPSOASSOC);

                foreach (PurchasingDetailLine detailLine in detailLines)
                {
                    var detailAssocItem = detailAssocList.AddNew();

                    PopulateNetDataItemProperties(detailAssocItem, detailLine);

                    if (detailLine.DetailAnalysisFields != null)
                    {
                        var detailAnalysisAssocList = detailAssocItem.AssocList((DataTypes)PsoDataTypeConstants.DTPSODETAILANALYSIS);

                        foreach (var analysisField in detailLine.DetailAnalysisFields)
                        {
                            if (!String.IsNullOrWhiteSpace(analysisField.Value))
                            {
                                var analysisFieldItem = detailAnalysisAssocList.AddNew();
                                PopulateNetDataItemProperties(analysisFieldItem, analysisField);
                            }
                        }
                    }
                }

                return documentDataItem;
            });
        }

        /// <summary>
        /// Makes two passes over the stored detail items. First, every stored item whose Id is
        /// missing from the request is marked deleted. Then each requested line updates the stored
        /// item with the same Id, or a newly added item when the Id is null or has no match. Each
        /// merged line then has its analysis fields and its first primary split merged.
        /// </summary>
        private void MergeDetailChanges(IPSFNetDataItem documentDataItem, PurchasingDocument document)
        {
            var detailAssocList = documentDataItem.AssocList(DataTypes.dtPSOASSOC);

            // A document data item with no detail association list is left unchanged, and the
            // requested lines are not added.
            if (detailAssocList == null)
            {
                return;
            }

            //Delete from item
            foreach (IPSFNetDataItem item in detailAssocList)
            {
                // ItemGUID holds the line Id; it is matched against the Ids in the request.
                var id = item.DataValueAsInt((int)PSFCI_Detail.FieldIndices.ItemGUID);

                if (document.DetailLines.All(d => d.Id != id))
                {
                    item.MarkDeleted();
                }
            }

            //Merge
            foreach (var detailLine in document.DetailLines)
            {
                IPSFNetDataItem detailAssocItem = null;

                // A line with a null Id is always treated as new and skips the authorisation check
                // below.
                if (detailLine.Id != null)
                {
                    detailAssocItem = detailAssocList.FindItem((int)PSFCI_Detail.FieldIndices.ItemGUID, detailLine.Id);

                    // A stored line that is modified and whose AuthUser value starts with an
                    // asterisk cannot be edited; the authorisation markers used in this service
                    // all take that form.
                    if (detailAssocItem != null && detailAssocItem.Modified && detailAssocItem.DataValueAsStr((int)PSFCI_Detail.FieldIndices.AuthUser).StartsWith("*"))
                    {
                        throw new FrameworkException("Unable to edit this detail line as it's been authorised.");
                    }
                }

                // A requested Id with no stored match is also added as a new item rather than
                // failing.
                detailAssocItem = detailAssocItem ?? detailAssocList.AddNew();

                PopulateNetDataItemProperties(detailAssocItem, detailLine);

                MergeDetailAnalysisChanges(detailAssocItem, detailLine);

                MergeSplitChanges(detailAssocItem, detailLine);
            }
        }

        /// <summary>
        /// Uses the same delete-then-merge pattern as MergeDetailChanges, keyed on the analysis
        /// item's ID field. An analysis field with a null Id is added as new. Unlike
        /// PopulateNewDocument, blank values are not skipped here.
        /// </summary>
        private void MergeDetailAnalysisChanges(IPSFNetDataItem detailDataItem, PurchasingDetailLine detailLine)
        {
            var detailAnalysisAssocList = detailDataItem.AssocList((DataTypes)PsoDataTypeConstants.DTPSODETAILANALYSIS);

            if (detailAnalysisAssocList == null)
            {
                return;
            }

            //Delete from item
            foreach (IPSFNetDataItem item in detailAnalysisAssocList)
            {
                var id = item.DataValueAsInt((int)PSFCI_Analysis.FieldIndices.ID);

                if (detailLine.DetailAnalysisFields.All(d => d.Id != id))
                {
                    item.MarkDeleted();
                }
            }

            //Merge
            foreach (var detailLineAnalysisField in detailLine.DetailAnalysisFields)
            {
                IPSFNetDataItem detailLineAnalysisFieldAssocItem = null;

                if (detailLineAnalysisField.Id != null)
                {
                    detailLineAnalysisFieldAssocItem = detailAnalysisAssocList.FindItem((int)PSFCI_Analysis.FieldIndices.ID, detailLineAnalysisField.Id);
                }

                detailLineAnalysisFieldAssocItem = detailLineAnalysisFieldAssocItem ?? detailAnalysisAssocList.AddNew();

                PopulateNetDataItemProperties(detailLineAnalysisFieldAssocItem, detailLineAnalysisField);
            }
        }

        /// <summary>
        /// Only the first primary split is changed, and only when at least one exists. The detail
        /// line's nominal and account codes are copied into it, so that split follows the line's
        /// edits.
        /// </summary>
        private void MergeSplitChanges(IPSFNetDataItem detailDataItem, PurchasingDetailLine detailLine)
        {
            var primarySplitAssocList = detailDataItem.AssocList((DataTypes)PsoDataTypeConstants.DTPSOPRIMARYSPLITS);

            if (primarySplitAssocList == null || primarySplitAssocList.PreCount == 0)
            {
                return;
            }

            //Update primary split to reflect detail changes
            primarySplitAssocList.Item(0).SetValue(7, detailLine.NominalCode);
            primarySplitAssocList.Item(0).SetValue(5, detailLine.AccountCode);
            primarySplitAssocList.Item(0).SetValue(12, int.MinValue);
            primarySplitAssocList.Item(0).SetValue(13, int.MinValue);
        }

        /// <summary>
        /// Returns the code of the first document status whose AdvancementDocumentType equals the
        /// given type, or null when no status matches. The query sets no ordering.
        /// </summary>
        private string ResolveDetailsAuthorisedStatus(string documentType)
        {
            var result = from documentStatus in DataContext.DocumentStatuses.AsQueryable().Where(documentStatus => documentStatus.AdvancementDocumentType == documentType)
                         join documentStatusRole in DataContext.DocumentStatusRoles.AsQueryable() on new { Code = documentStatus.Code, Usergroup = MelretixNetSession.UserGroup } equals new { Code = documentStatusRole.OrderProcessingStatus, Usergroup = documentStatusRole.UserGroup } into documentStatusJoin
                         select documentStatus.Code;

            return result.FirstOrDefault();
        }

        /// <summary>
        /// Attaches each document's comment and attachment count. The options have already been
        /// applied to the query.
        /// </summary>
        private List<PurchasingDocument> ApplyJoins(IQueryable<PurchasingDocument> documents, LoadOptions options)
        {
            // Both GroupJoins run in one query, which ToList materialises.
            // DefaultIfEmpty().FirstOrDefault() gives null when no comment matches, so documents
            // without a comment are still returned.
            var attachments = DataContext.Attachments.AsQueryable().Where(a => a.Type == AttachmentTypes.PurchasingDocument);

            var joins = documents
                .GroupJoin(DataContext.Comments.AsQueryable(), document => document.CommentId, comment => comment.Id,
                    (document, comments) => new { Document = document, Comment = comments.DefaultIfEmpty().FirstOrDefault() })
                .GroupJoin(attachments, x => x.Document.Id, attachment => attachment.ParentId,
                    (x, documentAttachments) => new { x.Document, x.Comment, AttachmentCount = documentAttachments.Count() })
                .ToList();

            // The projection carries the comment and the count alongside each document, so they
            // are copied onto the document in memory after the query has run.
            joins.ForEach(x =>
            {
                x.Document.Comment = x.Comment;
                x.Document.AttachmentCount = x.AttachmentCount;
            });
            return joins.Select(x => x.Document).ToList();
        }

        /// <summary>
        /// Attaches each detail line's comment. The options have already been applied to the query.
        /// </summary>
        private List<PurchasingDetailLine> ApplyJoins(IQueryable<PurchasingDetailLine> detailLines, LoadOptions options)
        {
            // Uses the same left-join pattern as the document overload. A line with no matching
            // comment is still returned, with a null Comment.
            var joins = detailLines
                .GroupJoin(DataContext.Comments.AsQueryable(), detailLine => detailLine.CommentId, comment => comment.Id,
                    (detailLine, comments) => new { DetailLine = detailLine, Comment = comments.DefaultIfEmpty().FirstOrDefault() })
                .ToList();

            joins.ForEach(x => x.DetailLine.Comment = x.Comment);
            return joins.Select(x => x.DetailLine).ToList();
        }

        #endregion
    }
}
