/*
 * Serves accounting documents and their detail lines: reads run LINQ queries against the data
 * context, attach comments, document types and attachment counts, then drop rows whose document
 * type access level is above the user's group level unless the user is an admin or superuser.
 * Writes go through the business object: adds build a fresh data item tree of document, detail
 * lines and analysis values, updates load the stored item and merge the model into it by Id, and
 * deletes mark the stored item deleted. Each write then calls UpdateData under a shared lock and
 * checks the result. Posting options, when given, are applied before the update or validation they
 * affect. Allocation, hold and actuals calls pass straight to business object methods, and
 * repolling runs a stored procedure once the document is found to be in the register period.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Braremex.Application.Common.Accounting;
using Braremex.Common;
using Braremex.Data.Common;
using Braremex.Domain;
using Braremex.Domain.Accounting;
using Braremex.Domain.Common;
using Braremex.Domain.Exceptions;
using Braremex.Domain.Headers;
using Braremex.Domain.Requests;
using MELRETIXNetObjects;
using AccountingDocument = Braremex.Domain.Accounting.AccountingDocument;
using AccountingDocumentType = Braremex.Domain.Accounting.AccountingDocumentType;
using Attachment = Braremex.Domain.Accounting.Attachment;
using Comment = Braremex.Domain.Accounting.Comment;

namespace Braremex.Application.Services
{
    /// <summary>
    /// Document service for accounting documents, built on BaseDocumentService, which supplies the
    /// session, business object, data context and shared conversion and result-checking helpers
    /// used below.
    /// </summary>
    public class AccountingDocumentService : BaseDocumentService<AccountingDocument>, IAccountingDocumentService
    {
        private readonly IParameterService _parameterService;

        /// <summary>
        /// Only the parameter service is null-checked here; every dependency is also handed to the
        /// base constructor.
        /// </summary>
        public AccountingDocumentService(
            IPSFSession melretixNetSession,
            IPSFBO_Documents businessObject,
            IParameterService parameterService,
            IPurchaseLocationService purchaseLocationService,
            ISalesLocationService salesLocationService,
            IPeriodService periodService,
            IStandardDataContext dataContext,
            ISqlExecutor sqlExecutor,
            INominalService nominalService)
            : base(melretixNetSession, businessObject, parameterService, purchaseLocationService, salesLocationService, dataContext, sqlExecutor, periodService, nominalService)
        {
            // A null parameter service raises ArgumentNullException after the base constructor has
            // already received it.
            _parameterService = parameterService ?? throw new ArgumentNullException(nameof(parameterService));
            // Puts the business object into Standard mode at construction; the write and validate
            // methods repeat this call on entry.
            ChangeApplicationMode(ApplicationModes.Standard);
        }

        // ----------------- overrides --------------------------------

        protected override Log Log
        {
            get
            {
                // Creates a new Log scoped to this service on every access rather than caching
                // one.
                return Log.CreateFor<AccountingDocumentService>();
            }
        }

        // ----------------------------- queries ----------------------------

        public List<AccountingDocument> LoadAll()
        {
            Log.Debug("Loading all accounting documents...");

            // RestrictedAccountingDocuments is the starting query for every full-document read in
            // this class.
            var queryable = RestrictedAccountingDocuments();

            // ViewOnly load options are used here in place of caller options, before the joins
            // run.
            queryable = queryable.ApplyLoadOptions(LoadOptions.ViewOnly());

            // ApplyJoins executes the query, attaches comments and attachment counts, and drops
            // documents whose type access level is above the user's group level.
            var documents = ApplyJoins(queryable);

            Log.Debug($"{documents.Count} accounting documents loaded.");

            return documents;
        }

        public List<AccountingDocument> LoadAll(LoadOptions options)
        {
            if (options == null) throw new ArgumentNullException(nameof(options));

            // The options are checked against AccountingDocument before any query is built.
            options.ValidateFor<AccountingDocument>();

            Log.Debug($"Loading all accounting documents with filter '{options.Filter}' order: '{options.Order}' security: '{options.SecurityFilter}'");

            var queryable = RestrictedAccountingDocuments();

            queryable = queryable.ApplyLoadOptions(options);

            var documents = ApplyJoins(queryable);

            Log.Debug($"{documents.Count} accounting documents loaded.");

            return documents;
        }


        public List<DocumentHeader> Search(LoadOptions options)
        {
            if (options == null) throw new ArgumentNullException(nameof(options));

            options.ValidateFor<AccountingDocument>();

            Log.Debug($"Loading all accounting documents with filter '{options.Filter}' order: '{options.Order}' security: '{options.SecurityFilter}'");

            // Header search goes straight from ApplyLoadOptions to ToList without ApplyJoins, so
            // no comment, attachment count or per-type access filter is added in this method.
            var documents = RestrictedAccountingDocumentHeaders()
                .ApplyLoadOptions(options)
                .ToList();

            Log.Debug($"purchasing documents loaded.");

            return documents;
        }

        public AccountingDocument Load(int documentId)
        {
            Log.Debug($"Loading accounting document with ID '{documentId}'...");

            var queryable = RestrictedAccountingDocuments().Where(x => x.Id == documentId);

            return Load(queryable);
        }

        public AccountingDocument Load(string documentType, int documentNumber)
        {
            // A blank type is rejected before the query; the number is not range-checked.
            if (string.IsNullOrWhiteSpace(documentType)) throw new EmptyArgumentException(nameof(documentType));

            Log.Debug($"Loading accounting document '{documentType}{documentNumber}'...");

            var queryable = RestrictedAccountingDocuments().Where(x => x.Type == documentType && x.Number == documentNumber);

            return Load(queryable);
        }

        /// <summary>
        /// Shared by both public Load overloads; the query must match at most one document, since
        /// SingleOrDefault throws when more than one row comes back.
        /// </summary>
        private AccountingDocument Load(IQueryable<AccountingDocument> queryable)
        {
            queryable = queryable.ApplyLoadOptions(LoadOptions.ViewOnly());

            var document = ApplyJoins(queryable).SingleOrDefault();

            // Both a missing document and one removed by the access filter in ApplyJoins end up
            // here as the same not-found error.
            if (document == null)
            {
                var message = "Unable to locate accounting document.";

                Log.Debug(message);

                throw new FrameworkException(message);
            }

            // Admins and superusers skip the type access check entirely.
            if (!MelretixNetSession.UserIsInAdminGroup && !MelretixNetSession.IsSuperUser)
            {
                // AccessLevel is nullable here: when no type row has the document's code, the
                // lifted comparison below is false and the document is returned.
                var accessLevel = DataContext.AccountingDocumentTypes.AsQueryable()
                    .SingleOrDefault(x => x.Code == document.Type)?.AccessLevel;

                // A higher level is more restricted: a type at level 5 is refused to a group at
                // level 3 but allowed to a group at level 5 or above.
                if (accessLevel > MelretixNetSession.GroupAccessLevel)
                {
                    var message = $"You do not have permission to access the accounting document '{document.Type}{document.Number}'.";

                    Log.Debug(message);

                    throw new FrameworkException(message);
                }
            }

            Log.Debug($"Accounting document '{document.Type}{document.Number}' loaded.");

            return document;
        }

        public List<AccountingDetailLine> LoadDetailLines(int documentId)
        {
            Log.Debug($"Loading detail lines for accounting document with Id '{documentId}'...");

            // Starts from all detail lines with this document Id; ApplySecurityAndFilters then
            // limits them to the active company.
            var queryable = DataContext.AccountingDetailLines.AsQueryable().Where(x => x.DocumentId == documentId);

            return LoadDetailLines(queryable);
        }

        public List<AccountingDetailLine> LoadDetailLines(string documentType, int documentNumber)
        {
            if (string.IsNullOrWhiteSpace(documentType)) throw new EmptyArgumentException(nameof(documentType));

            Log.Debug($"Loading detail lines for accounting document '{documentType}{documentNumber}'...");

            // This overload starts from the restricted detail line set instead, then filters by
            // document type and number.
            var queryable = RestrictedAccountingDetailLines().Where(x => x.DocumentType == documentType && x.DocumentNumber == documentNumber);

            return LoadDetailLines(queryable);
        }

        /// <summary>
        /// Both key-based overloads end here with ViewOnly options, the active company filter and
        /// the type access filter applied in ApplyJoins.
        /// </summary>
        private List<AccountingDetailLine> LoadDetailLines(IQueryable<AccountingDetailLine> queryable)
        {
            queryable = ApplySecurityAndFilters(queryable, LoadOptions.ViewOnly());

            var detailLines = ApplyJoins(queryable);

            Log.Debug($"{detailLines.Count} detail lines loaded.");

            return detailLines;
        }

        public List<AccountingDetailLine> LoadDetailLines(LoadOptions options)
        {
            if (options == null) throw new ArgumentNullException(nameof(options));

            options.ValidateFor<AccountingDetailLine>();

            Log.Debug($"Loading all accounting details with filter '{options.Filter}' order: '{options.Order}' security: '{options.SecurityFilter}'");

            IQueryable<AccountingDetailLine> queryable = RestrictedAccountingDetailLines().AsQueryable();

            // Caller options replace ViewOnly here, but the active company restriction from
            // ApplySecurityAndFilters still applies.
            queryable = ApplySecurityAndFilters(queryable, options);

            var details = ApplyJoins(queryable);

            Log.Debug($"{details.Count} accounting details loaded.");

            return details;
        }


        public List<AccountingDetailAnalysisValue> LoadDetailAnalysisValues(int detailId)
        {
            // An inner join: analysis values whose UserFieldId has no user field definition are
            // left out of the result.
            var join = DataContext.AccountingDetailAnalysisValues.AsQueryable()
                .Where(av => av.DetailId == detailId)
                .Join(DataContext.UserfieldDefinitions.AsQueryable(),
                    analysisValue => analysisValue.UserFieldId,
                    userfield => userfield.Id,
                    (analysisValue, userfield) => new {AnalysisValue = analysisValue, UserfieldTitle = userfield.Title})
                .ToList();
            
            // After ToList the titles are copied onto the value objects in memory, so each
            // returned value carries its UserfieldTitle.
            join.ForEach(a =>
            {
                a.AnalysisValue.UserfieldTitle = a.UserfieldTitle;
            });

            return join.Select(a => a.AnalysisValue).ToList();
        }


        // ---------------------- basic methods --------------------

        public async Task<AccountingDocument> Add(PostDocumentRequest<AccountingDocument> request)
        {
            // Mode is reset to Standard on every entry rather than relying on the constructor's
            // setting.
            ChangeApplicationMode(ApplicationModes.Standard);

            if (request == null) throw new ArgumentNullException(nameof(request));
            if (request.Document == null) throw new EmptyArgumentException(nameof(request.Document));
            // An add needs at least one detail line; null or empty lists are rejected before any
            // business object work.
            if (request.Document.DetailLines == null || request.Document.DetailLines.Count == 0)
                throw new FrameworkException("The document details lines must be provided.");

            // The business object calls are synchronous, so they run on a thread pool thread via
            // Task.Run.
            return await Task.Run(() =>
            {
                Log.Debug($"Adding new accounting document");

                // Builds a fresh data item tree from the model; blank analysis values are dropped
                // at this point.
                var dataItem = PopulateNewDocument(request.Document);

                // Options are applied before UpdateData so they are in effect for this post; they
                // are applied outside the lock.
                if (request.Options != null)
                    ApplyPostingOptions(request.Options);

                // UpdateData and the conversion share one lock, so no other call taking the same
                // lock reaches the business object between the save and the read-back.
                lock (BusinessObjectServiceBaseLock._lock)
                {
                    var result = BusinessObject.UpdateData(dataItem);

                    // A failed result is raised here, so the conversion below runs only after a
                    // successful update.
                    EnsureBusinessObjectSuccess(result);

                    // The returned model is converted from the data item passed to UpdateData, not
                    // reloaded through the data context.
                    return ConvertFromNetDataItem<AccountingDocument>(dataItem);
                }
            });
        }

        public async Task<AccountingDocument> Update(PostDocumentRequest<AccountingDocument> request)
        {
            ChangeApplicationMode(ApplicationModes.Standard);

            if (request == null) throw new ArgumentNullException(nameof(request));
            // Unlike Add, detail lines may be null here, in which case MergeDetailChanges leaves
            // the stored lines as they are.
            if (request.Document == null) throw new ArgumentNullException(nameof(request.Document));

            return await Task.Run(() =>
            {
                Log.Debug($"Updating existing accounting document");

                // Number.Value throws InvalidOperationException when the model has no number,
                // before any lookup.
                var dataItem = BusinessObject.Document(request.Document.Type, request.Document.Number.Value);

                // Any state other than dsNormalRow is treated the same as not found.
                if (dataItem == null || dataItem.State != DataStates.dsNormalRow)
                {
                    var message = $"The accounting document '{request.Document.Type}{request.Document.Number}' could not be found.";

                    Log.Debug(message);

                    throw new FrameworkException(message);
                }

                // Header fields are copied first, then detail lines and their analysis values are
                // merged by Id into the loaded tree.
                PopulateNetDataItemProperties(dataItem, request.Document);
                MergeDetailChanges(dataItem, request.Document);

                if (request.Options != null)
                    ApplyPostingOptions(request.Options);

                // Same shared lock as Add around the save, result check and read-back.
                lock (BusinessObjectServiceBaseLock._lock)
                {
                    var result = BusinessObject.UpdateData(dataItem);

                    EnsureBusinessObjectSuccess(result);

                    return ConvertFromNetDataItem<AccountingDocument>(dataItem);
                }
            });
        }

        /// <summary>
        /// Runs synchronously, unlike Add and Update; the lookup and MarkDeleted happen outside the
        /// lock and only UpdateData and its check are inside it.
        /// </summary>
        public void Delete(string documentType, int documentNumber)
        {
            ChangeApplicationMode(ApplicationModes.Standard);

            if (string.IsNullOrWhiteSpace(documentType)) throw new EmptyArgumentException(nameof(documentType));

            Log.Debug($"Deleting accounting document '{documentType}{documentNumber}'");

            var dataItem = BusinessObject.Document(documentType, documentNumber);

            if (dataItem == null || dataItem.State != DataStates.dsNormalRow)
            {
                var message = $"The accounting document '{documentType}{documentNumber}' could not be found.";

                Log.Debug(message);

                throw new FrameworkException(message);
            }

            // The mark is sent to the business object only through the UpdateData call below.
            dataItem.MarkDeleted();

            lock (BusinessObjectServiceBaseLock._lock)
            {
                var result = BusinessObject.UpdateData(dataItem);

                EnsureBusinessObjectSuccess(result);
            }
        }

        // ------------------- validation methods ----------------

        public async Task<ValidationResult> Validate(AccountingDocument document)
        {
            ChangeApplicationMode(ApplicationModes.Standard);

            if (document == null) throw new ArgumentNullException(nameof(document));

            return await Task.Run(() =>
            {
                // Validation builds a new data item even for an existing document, using the same
                // construction as Add.
                var dataItem = PopulateNewDocument(document);

                lock (BusinessObjectServiceBaseLock._lock)
                {
                    // Only ValidateData is called; its result becomes a ValidationResult instead
                    // of passing through EnsureBusinessObjectSuccess, so failures are returned
                    // rather than thrown.
                    var result = BusinessObject.ValidateData(dataItem);

                    return CreateValidationResult(result);
                }
            });
        }

        public async Task<ValidationResult> Validate(AccountingDocument document, DocumentPostingOptions postingOptions)
        {
            ChangeApplicationMode(ApplicationModes.Standard);

            if (document == null) throw new ArgumentNullException(nameof(document));
            if (postingOptions == null) throw new ArgumentNullException(nameof(postingOptions));

            // Posting options are applied before delegating, so the inner Validate runs with them
            // in effect.
            ApplyPostingOptions(postingOptions);

            return await Validate(document);
        }

        /// <summary>
        /// Type codes come from the types restricted by the CreatableTypes filter, kept only where
        /// InputAllowedBacking is exactly "Y"; any other value, including "y", excludes the type.
        /// </summary>
        public override List<string> CreatableDocumentTypes()
        {
            return RestrictedAccountingDocumentTypes(SecurityFilters.CreatableTypes)
                .Where(dt => dt.InputAllowedBacking == "Y")
                .Select(dt => dt.Code)
                .ToList();
        }

        // --------------------- detail list -----------------

        public List<AccountingDetailLine> DetailList(DetailListOptions options)
        {
            if (options == null) throw new ArgumentNullException(nameof(options));

            if (options.DetailIds == null || !options.DetailIds.Any()) throw new FrameworkException("At least one detail id is required.");

            // A null order becomes an empty string before it reaches the business object.
            options.Order = options.Order ?? string.Empty;

            // Ids are passed as one comma-separated string, e.g. ids 12 and 15 become "12,15".
            var detailIds = string.Join(",", options.DetailIds);

            Log.Debug($"Loading detail list for details: {detailIds} from hold: {options.FromHold}. Security: {options.SecurityFilter}");

            IPSFNetDataList dataList = BusinessObject.DetailList(detailIds, options.Order, options.FromHold, options.SecurityFilter);

            return ConvertFromNetDataList<AccountingDetailLine>(dataList);
        }

        // -------------------------- allocations ---------------------

        public bool SimpleAllocation(List<int> detailIds)
        {
            // Null and empty lists both raise EmptyArgumentException.
            if (detailIds == null || !detailIds.Any()) throw new EmptyArgumentException(nameof(detailIds));

            var detailIdsConcat = string.Join(",", detailIds);

            Log.Debug($"Attempting simple allocation using details: {detailIdsConcat}");

            // The boolean from Allocate0 is returned as is; the allocation methods make no
            // EnsureBusinessObjectSuccess check.
            return BusinessObject.Allocate0(detailIdsConcat);
        }

        public bool Allocation(AllocationRequest request)
        {
            if (request == null) throw new ArgumentNullException(nameof(request));
            if (string.IsNullOrWhiteSpace(request.DocumentSelectionCriteria)) throw new EmptyArgumentException(nameof(request.DocumentSelectionCriteria));
            if (string.IsNullOrWhiteSpace(request.NominalCode)) throw new EmptyArgumentException(nameof(request.NominalCode));

            // Criteria and nominal code must be non-blank; a null AccountCode is sent as an empty
            // string.
            return BusinessObject.Allocate1(request.DocumentSelectionCriteria, request.NominalCode, request.AccountCode ?? string.Empty);
        }

        public bool AdvancedAllocation(AdvancedAllocationRequest request)
        {
            if (request == null) throw new ArgumentNullException(nameof(request));
            if (request.AllocationValues == null || !request.AllocationValues.Any()) throw new FrameworkException("At least one allocation value is required");

            // Each value's string form is joined with commas; both write-off document types
            // default to an empty string when null.
            var allocationValues = string.Join(",", request.AllocationValues);

            return BusinessObject.Allocate2(allocationValues, request.CurrencyWriteOffDocumentType ?? string.Empty, request.AllocationWriteOffDocumentType ?? string.Empty);
        } 

        // ----------------- other ------------------

        public void MoveDocumentOutOfHold(int documentId)
        {
            // The Id goes straight to the business object with no prior lookup; the result check
            // raises any failure.
            var result = BusinessObject.MoveDocumentOutOfHold(documentId);

            EnsureBusinessObjectSuccess(result);
        }

        public void PromoteDocumentToActuals(int documentId)
        {
            // Same pattern as moving out of hold: no lookup, then the result check.
            var result = BusinessObject.PromoteDocumentToActuals(documentId);

            EnsureBusinessObjectSuccess(result);
        }


        // ------------------- other ---------------

        /// <summary>
        /// If a document, e.g. a CnPI, has been allocated, other documents may be allocatable from other configured accounts (e.g. Purchase Ledger) and these should be picked up by this method. The CN document and register update period must be in the current period, otherwise “POLL” will be written and the system requires balances for that period to be re-calculated. Should the document be outside of the current period then that document (and all posted with it) need to be un-posted and re-posted into the current period. It is not required, but would be prudent (to enable all allocation to take place as expected), to unpost ALL Purchase Ledger (PI/CN/PC and PD) documents within the same period, post them into the current period, and then run this method.
        /// </summary>
        public void RepollDocumentUpdates(string documentType, int documentNumber)
        {
            // A blank type raises ArgumentException here, not the EmptyArgumentException used by
            // the other methods.
            if (string.IsNullOrWhiteSpace(documentType)) throw new ArgumentException("documentType cannot be empty", nameof(documentType));

            Log.Debug($"Repolling document updates for accounting document: {documentType}{documentNumber}");

            AccountingDocument document;

            try
            {
                // Load applies the same access-level rule, so a document the user may not see is
                // reported as not found, with the original error kept as the inner exception.
                document = Load(documentType, documentNumber);
            }
            catch (FrameworkException ex)
            {
                throw new FrameworkException("Unable to find the specified document.", ex);
            }
            

            // Both the year code and the period code of the register period must match the
            // document's; e.g. a document in the register year but an earlier period is refused.
            var registerPeriod = _periodService.RegisterPeriod();

            if (document.YearCode != registerPeriod.YearCode || document.PeriodCode != registerPeriod.Code)
            {
                throw new FrameworkException("The specified document is not in the register");
            }

            const string procName = "PSO_REPOLL_ACCOUNTING_DOCUMENT_UPDATES";
            // The stored procedure is given the type and number; a zero result is raised as
            // nothing to repoll.
            var sqlResult = ExecuteDocumentScript(procName, documentType, documentNumber);

            if (sqlResult == 0)
            {
                throw new FrameworkException($"There is nothing to repoll for '{documentType} {documentNumber}'.");
            }
        }

        // ---------------------- private methods -----------------

        
        private IPSFNetDataItem PopulateNewDocument(AccountingDocument sourceDocument)
        {
            // Creates an empty document data item; header fields are copied onto it before any
            // detail lines are added.
            var dataItem = new PSFCI_Document() as IPSFNetDataItem;

            PopulateNetDataItemProperties(dataItem, sourceDocument);

            // Without detail lines only the header is populated; Add rejects this case earlier,
            // but Validate can reach it.
            if (sourceDocument.DetailLines == null)
            {
                return dataItem;
            }

            // Detail lines go into the document's dtItemDetails association list, one new row per
            // model line, in model order.
            var detailLinesList = dataItem.AssocList(DataTypes.dtItemDetails);

            foreach (var sourceDetailLine in sourceDocument.DetailLines)
            {
                var detailLineDataItem = detailLinesList.AddNew();

                PopulateNetDataItemProperties(detailLineDataItem, sourceDetailLine);

                if (sourceDetailLine.DetailAnalysisFields != null)
                {
                    var analysisList = detailLineDataItem.AssocList(DataTypes.dtDetailAnalysis);

                    foreach (var sourceAnalysisValue in sourceDetailLine.DetailAnalysisFields)
                    {
                        // Blank or whitespace analysis values get no row, e.g. three fields with
                        // one blank produce two analysis rows.
                        if (!string.IsNullOrWhiteSpace(sourceAnalysisValue.Value))
                        {
                            var dataItemAnalysisValue = analysisList.AddNew();
                            PopulateNetDataItemProperties(dataItemAnalysisValue, sourceAnalysisValue);
                        }
                    }
                }
            }
            return dataItem;
        }

        private void MergeDetailChanges(IPSFNetDataItem documentDataItem, AccountingDocument document)
        {
            // get detail line collection from data item
            // 1. remove detail lines that are not present in the model
            // 2. add any new detail lines
            // 3. update any modified detail lines

            var detailsList = documentDataItem.AssocList(DataTypes.dtItemDetails);

            // If either list is null nothing is merged, so an update without detail lines keeps
            // the stored lines unchanged.
            if (detailsList == null || document.DetailLines == null) return;

            // 1
            foreach (IPSFNetDataItem dataItem in detailsList)
            {
                // ItemGUID of a detail data item holds its Id. This is the key matched against the
                // model's line Ids, and FindItem below uses the same column.
                var detailId = CUtils.DataValueAsInt(dataItem, (int)PSFCI_Detail.FieldIndices.ItemGUID);

                // Model lines without an Id never match, so new lines protect no stored row; e.g.
                // stored Ids 5, 6, 7 against model Ids 5, 7 and one new line mark only 6 deleted.
                if (document.DetailLines.All(d => d.Id != detailId))
                {
                    // no matching detail line in model, therefore delete it
                    dataItem.MarkDeleted();
                }
            }

            // 2 & 3
            foreach (var detailLine in document.DetailLines)
            {

                IPSFNetDataItem detailDataItem = null;

                if (detailLine.Id.HasValue)
                {
                    // Looks up the stored row by the same ItemGUID column read in the delete pass.
                    detailDataItem = detailsList.FindItem((int)PSFCI_Detail.FieldIndices.ItemGUID, detailLine.Id);
                }

                // A line with no Id, or with an Id not found in the list, becomes a new row; e.g.
                // model Id 9 absent from the stored lines is added rather than rejected.
                detailDataItem = detailDataItem ?? detailsList.AddNew();

                PopulateNetDataItemProperties(detailDataItem, detailLine);

                // Analysis values are merged for each line after that line's own fields are
                // copied.
                MergeDetailAnalysisChanges(detailDataItem, detailLine);
            }
        }

        /// <summary>
        /// Same three-step merge as MergeDetailChanges, applied to one line's analysis values. A
        /// null DetailAnalysisFields leaves them as they are. Unlike PopulateNewDocument, blank
        /// values are not skipped here, so they are written on update.
        /// </summary>
        private void MergeDetailAnalysisChanges(IPSFNetDataItem detailDataItem, AccountingDetailLine detailLine)
        {
            // get analysis collection from data item
            // 1. remove analysis fields that are not present in the model
            // 2. add any new analysis fields
            // 3. update any modified analysis fields

            var analysisListItems = detailDataItem.AssocList(DataTypes.dtDetailAnalysis);

            if (analysisListItems == null || detailLine.DetailAnalysisFields == null) return;

            // 1.
            foreach (IPSFNetDataItem dataItem in analysisListItems)
            {
                // Analysis rows are keyed by their ID column and matched against the model value
                // Ids, with the same delete rule as detail lines.
                var analysisValueId = CUtils.DataValueAsInt(dataItem, (int)PSFCI_Analysis.FieldIndices.ID);

                if (detailLine.DetailAnalysisFields.All(d => d.Id != analysisValueId))
                {
                    // no matching analysis value in model, therefore delete it
                    dataItem.MarkDeleted();
                }
            }

            // 2 & 3
            foreach (var analysisValue in detailLine.DetailAnalysisFields)
            {

                IPSFNetDataItem analysisDataItem = null;

                if (analysisValue.Id.HasValue)
                {
                    analysisDataItem = analysisListItems.FindItem((int)PSFCI_Analysis.FieldIndices.ID, analysisValue.Id);
                }

                // An unmatched or Id-less analysis value becomes a new row, as with detail lines.
                analysisDataItem = analysisDataItem ?? analysisListItems.AddNew();

                PopulateNetDataItemProperties(analysisDataItem, analysisValue);
            }
        }

        /// <summary>
        /// Options first, then the active company filter, so a caller filter can narrow but not
        /// widen results beyond the session's company.
        /// </summary>
        private IQueryable<AccountingDetailLine> ApplySecurityAndFilters(IQueryable<AccountingDetailLine> queryable, LoadOptions loadOptions)
        {
            queryable = queryable.ApplyLoadOptions(loadOptions);

            return queryable.Where(x => x.CompanyCode == MelretixNetSession.ActiveCompany);
        }
        
        /// <summary>
        /// Runs the document query once, at the ToList after the attachment join, and does the rest
        /// in memory: comments and attachment counts are written onto each document, then the type
        /// access filter is applied unless the user is an admin or superuser.
        /// </summary>
        List<AccountingDocument> ApplyJoins(IQueryable<AccountingDocument> documents)
        {
            // -------------------- define join expressions----------------

            var commentsJoin =
                documents
                    .GroupJoin(DataContext.Comments.AsQueryable(),
                        document => document.CommentId,
                        comment => comment.Id,
                        (document, comments) => new { Document = document, Comment = comments.DefaultIfEmpty().FirstOrDefault() });

            var accountingDocumentTypes = DataContext
                .AccountingDocumentTypes
                .AsQueryable();

            // GroupJoin with FirstOrDefault acts as a left join: a document whose type code has no
            // row keeps a null DocType.
            var accountingDocumentTypesJoin = commentsJoin
                .GroupJoin(accountingDocumentTypes,
                x => x.Document.Type,
                    docType => docType.Code,
                    (x, docType) => new { x.Document, x.Comment, DocType = docType.FirstOrDefault() });


            // Only attachments of the Document type are counted, matched by ParentId against the
            // document Id.
            var attachments = DataContext.Attachments.AsQueryable().Where(a => a.Type == AttachmentTypes.Document);

            // Gives an attachment count per document, e.g. two matching attachments give 2 and
            // none give 0.
            var commentsAndAccountingDocumentTypesJoin = accountingDocumentTypesJoin
                .GroupJoin(attachments, x => x.Document.Id, attachment => attachment.ParentId, (x, attachment) => new
                {
                    x.Document,
                    x.Comment,
                    x.DocType,
                    AttachmentCount = attachment.Count()
                })
                .ToList();

            // The joined values are written onto the document entities themselves, after
            // materialisation.
            commentsAndAccountingDocumentTypesJoin.ForEach(x =>
            {
                x.Document.Comment = x.Comment;
                x.Document.AttachmentCount = x.AttachmentCount;
            });

            // -------------------------------------------- filter by security -------------

            if (MelretixNetSession.UserIsInAdminGroup ||
                MelretixNetSession.IsSuperUser)
            {
                return commentsAndAccountingDocumentTypesJoin
                    .Select(x => x.Document)
                    .ToList();
            }

            // Keeps documents whose type level is at or below the group level; e.g. group level 3
            // keeps types at level 3 and below.
            return commentsAndAccountingDocumentTypesJoin
                .Where(x => x.DocType.AccessLevel <= MelretixNetSession.GroupAccessLevel)
                .Select(x => x.Document)
                .ToList();

        }


        // ----------------- AccountingDocumentsDetailLine ------------

        List<AccountingDetailLine> ApplyJoins(IQueryable<AccountingDetailLine> detailLines)
        {
            // -------------------- define join expressions----------------

            var commentsJoin =
                detailLines
                    .GroupJoin(DataContext.Comments.AsQueryable(),
                        detailLine => detailLine.CommentId,
                        comment => comment.Id,
                        (detailLine, comments) => new { DetailLine = detailLine, Comment = comments.DefaultIfEmpty().FirstOrDefault() });

            // Same pattern as the document version: left joins to comments and document types,
            // without attachment counts.
            var accountingDocumentTypes = DataContext
                .AccountingDocumentTypes
                .AsQueryable();

            // ToList runs the query here; comments are attached and the access filter is applied
            // in memory.
            var accountingDocumentTypesJoin = commentsJoin
                .GroupJoin(accountingDocumentTypes,
                    x => x.DetailLine.DocumentType,
                    docType => docType.Code,
                    (x, docType) => new { x.DetailLine, x.Comment, DocType = docType.FirstOrDefault() })
                .ToList();

            accountingDocumentTypesJoin.ForEach(x =>
            {
                x.DetailLine.Comment = x.Comment;
            });

            // ------------------ apply security ---------------------

            if (this.MelretixNetSession.UserIsInAdminGroup ||
                this.MelretixNetSession.IsSuperUser)
            {
                return accountingDocumentTypesJoin
                    .Select(x => x.DetailLine)
                    .ToList();
            }

            // Detail lines are filtered by the access level of their document type, with the same
            // at-or-below rule as documents.
            return accountingDocumentTypesJoin
                .Where(x => x.DocType.AccessLevel <= MelretixNetSession.GroupAccessLevel)
                .Select(x => x.DetailLine)
                .ToList();
        }
    }
}
