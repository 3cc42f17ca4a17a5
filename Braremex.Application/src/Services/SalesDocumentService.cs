/*
 * Reads and writes sales documents and their detail lines by two routes: queries go through the
 * data context with company and status-role security applied, while adds, updates, deletes and
 * validation go through a document business object that receives data items built from the domain
 * objects. Each load path narrows a queryable by id or by type and number, passes it through
 * ApplySecurityAndFilters, and then ApplyJoins materialises it and attaches comments. Each write
 * path sets the application mode, builds or fetches a document data item, copies properties onto
 * it, optionally applies posting options, and then calls UpdateData or ValidateData and checks or
 * converts the result. Detail links record linked quantities, which CalculateAvailableBalance
 * subtracts from a detail's quantity or total to give the outstanding amount.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Braremex.Application.Common.Accounting;
using Braremex.Common;
using Braremex.Data.Common;
using Braremex.Domain;
using Braremex.Domain.Accounting;
using Braremex.Domain.Common;
using Braremex.Domain.Constants;
using Braremex.Domain.Exceptions;
using Braremex.Domain.Requests;
using MELRETIXNetObjects;

namespace Braremex.Application.Services
{
    public class SalesDocumentService : BaseDocumentService<SalesDocument>, ISalesDocumentService
    {
        /// <summary>
        /// All dependencies go to the base class. The body then sets the WindowsClient application
        /// mode, which Add, Update, Delete and both Validate overloads set again at the start of
        /// each call.
        /// </summary>
        public SalesDocumentService
            (
            IPSFSession melretixNetSession,
            IPSFBO_Documents businessObject,
            IParameterService parameterService,
            IPurchaseLocationService purchaseLocationService,
            ISalesLocationService salesLocationService,
            IStandardDataContext dataContext,
            ISqlExecutor sqlExecutor,
            IPeriodService periodService,
            INominalService nominalService
            )
            : base(melretixNetSession, businessObject, parameterService, purchaseLocationService, salesLocationService, dataContext, sqlExecutor, periodService, nominalService)
        {
            this.ChangeApplicationMode(ApplicationModes.WindowsClient);
        }

        protected override Log Log
        {
            // Each access calls Log.CreateFor, so the logger is obtained on every use rather than
            // held in a field.
            get { return Log.CreateFor<SalesDocumentService>(); }
        }

        /// <summary>
        /// Uses view-only load options, unlike the overload that takes caller options. The list is
        /// fully materialised, with comments attached, before it is returned.
        /// </summary>
        public List<SalesDocument> LoadAll()
        {
            this.Log.Debug("Loading all sales documents...");
            var salesDocuments = this.DataContext.SalesDocuments.AsQueryable();
            salesDocuments = this.ApplySecurityAndFilters(salesDocuments, LoadOptions.ViewOnly());
            var loadedSalesDocuments = this.ApplyJoins(salesDocuments);
            this.Log.Debug(string.Format("{0} sales documents loaded.", loadedSalesDocuments.Count));
            return loadedSalesDocuments;
        }

        public List<SalesDocument> LoadAll(LoadOptions options)
        {
            if (options == null) throw new ArgumentNullException("options");

            // The options are checked against SalesDocument before any query is built, so invalid
            // options fail without reaching the data context.
            options.ValidateFor<SalesDocument>();

            this.Log.Debug(string.Format("Loading all sales documents with filter '{0}' order: '{1}' security: '{2}'", options.Filter, options.Order, options.SecurityFilter));
            var salesDocuments = this.DataContext.SalesDocuments.AsQueryable();

            salesDocuments = this.ApplySecurityAndFilters(salesDocuments, options);

            var loadedSalesDocuments = this.ApplyJoins(salesDocuments);

            this.Log.Debug(string.Format("{0} sales documents loaded.", loadedSalesDocuments.Count));
            return loadedSalesDocuments;
        }

        public SalesDocument Load(int documentId)
        {
            this.Log.Debug(string.Format("Loading sales document with id '{0}'...", documentId));
            var salesDocuments =
                this.DataContext.SalesDocuments.AsQueryable().Where(x => x.Id == documentId);

            // Shares the private Load with the type-and-number overload, so the same security
            // filter, single-match rule and not-found exception apply.
            return this.Load(salesDocuments);
        }

        public SalesDocument Load(string documentType, int documentNumber)
        {
            // A type of only whitespace is rejected as empty, so a query never runs with a blank
            // type.
            if (string.IsNullOrWhiteSpace(documentType))
            {
                throw new EmptyArgumentException("documentType");
            }
            this.Log.Debug(string.Format("Loading sales document '{0}{1}'...", documentType, documentNumber));
            var salesDocuments =
                this.DataContext.SalesDocuments
                    .AsQueryable()
                    .Where(x => x.Type == documentType && x.Number == documentNumber);

            return this.Load(salesDocuments);
        }

        /// <summary>
        /// Applies view-only filters and company and status-role security before matching. A
        /// document the user's group may not view therefore gives the same not-found exception as
        /// one that does not exist.
        /// </summary>
        private SalesDocument Load(IQueryable<SalesDocument> queryable)
        {
            queryable = this.ApplySecurityAndFilters(queryable, LoadOptions.ViewOnly());

            // SingleOrDefault runs on the materialised list. It throws InvalidOperationException
            // when more than one row matches, for example when several status roles join to the
            // same document, and returns null when none match.
            var salesDocument = this.ApplyJoins(queryable).SingleOrDefault();

            if (salesDocument == null)
            {
                var errorMessage = "Unable to locate sales document.";
                this.Log.Debug(errorMessage);
                throw new FrameworkException(errorMessage);
            }
            this.Log.Debug(string.Format("Sales document '{0}{1}' loaded.", salesDocument.Type, salesDocument.Number));
            return salesDocument;
        }

        /// <summary>
        /// No exception is raised for a document without lines; the result is simply an empty list,
        /// unlike Load.
        /// </summary>
        public List<SalesDetailLine> LoadDetailLines(int documentId)
        {
            this.Log.Debug(string.Format("Loading detail lines for sales document with Id '{0}'...", documentId));
            var detailLines =
                this.DataContext.SalesDetailLines.AsQueryable().Where(x => x.DocumentId == documentId);
            return this.LoadDetailLines(detailLines);
        }

        public List<SalesDetailLine> LoadDetailLines(string documentType, int documentNumber)
        {
            if (string.IsNullOrWhiteSpace(documentType))
            {
                throw new EmptyArgumentException("documentType");
            }
            this.Log.Debug(string.Format("Loading detail lines for sales document '{0}{1}'...", documentType, documentNumber));
            var detailLines = this.DataContext.SalesDetailLines.AsQueryable().Where(x => x.DocumentType == documentType && x.DocumentNumber == documentNumber);

            return this.LoadDetailLines(detailLines);
        }

        /// <summary>
        /// The shared detail-line path adds only the company filter. Unlike documents, no
        /// status-role join is applied, even for users outside the admin group.
        /// </summary>
        private List<SalesDetailLine> LoadDetailLines(IQueryable<SalesDetailLine> queryable)
        {
            queryable = this.ApplySecurityAndFilters(queryable, LoadOptions.ViewOnly());

            var loadedDetailLines = this.ApplyJoins(queryable);

            this.Log.Debug(string.Format("{0} detail lines loaded.", loadedDetailLines.Count));
            return loadedDetailLines;
        }

        public List<SalesDetailLine> LoadDetailLines(LoadOptions options)
        {
            if (options == null) throw new ArgumentNullException("options");

            // The options are checked against SalesDetailLine, not SalesDocument, because these
            // options filter the detail line set.
            options.ValidateFor<SalesDetailLine>();

            this.Log.Debug(string.Format("Loading all sales details with filter '{0}' order: '{1}' security: '{2}'", options.Filter, options.Order, options.SecurityFilter));
            var detailLines = this.DataContext.SalesDetailLines.AsQueryable();

            detailLines = this.ApplySecurityAndFilters(detailLines, options);

            var loadedDetailLines = this.ApplyJoins(detailLines);

            this.Log.Debug(string.Format("{0} accounting details loaded.", loadedDetailLines.Count));
            return loadedDetailLines;
        }

        /// <summary>
        /// Because the method is async, these argument exceptions are stored in the returned task
        /// and surface when it is awaited, not at the call. Adds need at least one detail line;
        /// Update does not.
        /// </summary>
        public async Task<SalesDocument> Add(PostDocumentRequest<SalesDocument> request)
        {
            this.ChangeApplicationMode(ApplicationModes.WindowsClient);
            if (request == null) throw new ArgumentNullException("request");
            if (request.Document == null) throw new EmptyArgumentException("Document");

            if (request.Document.DetailLines == null || request.Document.DetailLines.Count == 0)
            {
                throw new FrameworkException("The document details lines must be provided.");
            }

            return await Task.Run(() =>
            {
                Log.Debug("Adding new sales document");

                // Sets Person to the session user id on the caller's own document object before
                // the data item is built, so the caller sees the change.
                request.Document.Person = MelretixNetSession.UserId;
                var documentDataItem = this.PopulateNewDocument(request.Document);

                if (request.Options != null)
                {
                    // Posting options are applied after the data item is built and before
                    // UpdateData runs. A request without options skips this step.
                    this.ApplyPostingOptions(request.Options);
                }
                var result = BusinessObject.UpdateData(documentDataItem);
                this.EnsureBusinessObjectSuccess(result);
                // The returned document is converted from the same data item that was passed to
                // UpdateData, not from the request's document.
                return ConvertFromNetDataItem<SalesDocument>(documentDataItem);
            }
            );
        }

        /// <summary>
        /// Unlike Add, a missing Document throws ArgumentNullException, and a request with no
        /// detail lines is accepted.
        /// </summary>
        public async Task<SalesDocument> Update(PostDocumentRequest<SalesDocument> request)
        {
            this.ChangeApplicationMode(ApplicationModes.WindowsClient);
            if (request == null) throw new ArgumentNullException("request");
            if (request.Document == null) throw new ArgumentNullException("Document");

            return await Task.Run(() =>
            {
                Log.Debug("Updating existing sales document");

                // Number.Value throws InvalidOperationException when the request document has no
                // number, because the stored document is looked up by type and number.
                var documentDataItem = this.BusinessObject.Document(request.Document.Type, request.Document.Number.Value);

                // Only a document whose data item is in the ST_Current state counts as found. A
                // null item or any other state gives the not-found exception.
                if (documentDataItem == null || documentDataItem.State != DataStates.ST_Current)
                {
                    var errorMessage = string.Format("The sales document '{0}{1}' could not be found.", request.Document.Type, request.Document.Number);
                    Log.Debug(errorMessage);
                    throw new FrameworkException(errorMessage);
                }

                // Header properties are copied first, and then the detail collection of the same
                // item is merged, so both changes go to the business object in one UpdateData
                // call.
                this.PopulateNetDataItemProperties(documentDataItem, request.Document);

                this.MergeDetailChanges(documentDataItem, request.Document);

                if (request.Options != null)
                {
                    this.ApplyPostingOptions(request.Options);
                }

                var result = this.BusinessObject.UpdateData(documentDataItem);
                this.EnsureBusinessObjectSuccess(result);
                return ConvertFromNetDataItem<SalesDocument>(documentDataItem);
            }
            );
        }

        /// <summary>
        /// Runs synchronously, unlike Add and Update, and uses the same found-and-current check as
        /// Update before marking the item deleted.
        /// </summary>
        public void Delete(string documentType, int documentNumber)
        {
            this.ChangeApplicationMode(ApplicationModes.WindowsClient);
            if (string.IsNullOrWhiteSpace(documentType))
            {
                throw new EmptyArgumentException("documentType");
            }

            this.Log.Debug(string.Format("Deleting sales document '{0}{1}'", documentType, documentNumber));
            var documentDataItem = this.BusinessObject.Document(documentType, documentNumber);

            if (documentDataItem == null || documentDataItem.State != DataStates.ST_Current)
            {
                var errorMessage = string.Format("The sales document '{0}{1}' could not be found.", documentType, documentNumber);
                this.Log.Debug(errorMessage);
                throw new FrameworkException(errorMessage);
            }

            documentDataItem.MarkDeleted();

            // Marking the item deleted only flags it; the deletion takes effect through
            // UpdateData, and the result is checked the same way as for writes.
            var result = this.BusinessObject.UpdateData(documentDataItem);
            this.EnsureBusinessObjectSuccess(result);
        }

        /// <summary>
        /// Builds a new document data item from the domain object even when that document already
        /// exists, so ValidateData sees it as a new document. Null DetailLines gives a header-only
        /// item, and this path has no detail-line count check.
        /// </summary>
        public async Task<ValidationResult> Validate(SalesDocument document)
        {
            this.ChangeApplicationMode(ApplicationModes.WindowsClient);
            if (document == null) throw new ArgumentNullException("document");

            return await Task.Run(
                () =>
                {
                    var documentDataItem = PopulateNewDocument(document);
                    var result = this.BusinessObject.ValidateData(documentDataItem);

                    return CreateValidationResult(result);
                });
        }

        public async Task<ValidationResult> Validate(SalesDocument document, DocumentPostingOptions postingOptions)
        {
            this.ChangeApplicationMode(ApplicationModes.WindowsClient);
            if (document == null) throw new ArgumentNullException("document");
            if (postingOptions == null) throw new ArgumentNullException("postingOptions");

            // Options are applied to the service before the delegated Validate builds the data
            // item and calls ValidateData.
            this.ApplyPostingOptions(postingOptions);

            return await this.Validate(document);
        }

        /// <summary>
        /// Returns the sales document types the session user group may create. A role counts only
        /// when its initial status has a status role for the same group and type that allows
        /// allocation and has view level "A".
        /// </summary>
        public override List<string> CreatableDocumentTypes()
        {
            var docRoles = DataContext.DocumentRoles.AsQueryable();
            var allocatableStatusRoles = DataContext.DocumentStatusRoles.AsQueryable().Where(sr => sr.AllowAllocation == "Y" && sr.ViewDocument == "A");
            // The join matches each role's InitialStatus against the status role's
            // OrderProcessingStatus, together with user group and document type. A type appears
            // once for each matching pair, because the list is not de-duplicated.
            return docRoles.Join(allocatableStatusRoles,
                     role => new { role.UserGroup, Status = role.InitialStatus, role.DocumentType },
                     statusRoles => new { statusRoles.UserGroup, Status = statusRoles.OrderProcessingStatus, statusRoles.DocumentType },
                     (role, statusRoles) => role)
                     .Where(r => AppConstants.SalesDocumentTypes.Contains(r.DocumentType))
                     .Where(r => r.UserGroup == MelretixNetSession.UserGroup && r.AllowedToCreate == "Y")
                     .Select(r => r.DocumentType).ToList();
        }

        public List<SalesDetailLine> DetailList(DetailListOptions options)
        {
            if (options == null)
            {
                throw new ArgumentNullException("options");
            }
            // Both a null and an empty id collection are rejected before the business object is
            // called.
            if (options.DetailIds == null || !options.DetailIds.Any())
            {
                throw new FrameworkException("At least one detail id is required.");
            }
            // A null Order is replaced by an empty string on the caller's options object, so the
            // business object never receives null.
            options.Order = options.Order ?? string.Empty;
            // Ids are passed as one comma-separated string; for example, ids 5, 9 and 12 become
            // "5,9,12".
            var detailIds = string.Join(",", options.DetailIds);
            Log.Debug(string.Format("Loading detail list for details: {0} from hold: {1}. Security: {2}", detailIds, options.FromHold, options.SecurityFilter));
            var detailList = BusinessObject.DetailList(detailIds, options.Order, options.FromHold, options.SecurityFilter);

            return ConvertFromNetDataList<SalesDetailLine>(detailList);
        }

        public void AddDetailLinks(List<SalesDetailLink> detailLinks)
        {
            if (detailLinks == null)
            {
                throw new ArgumentNullException("detailLinks");
            }
            // An empty list is rejected before anything is added to the context, so the save below
            // always has at least one pending link.
            if (!detailLinks.Any())
            {
                throw new FrameworkException("At least one detail link is required");
            }

            foreach (var detailLink in detailLinks)
            {
                DataContext.SalesDetailLinks.Add(detailLink);
            }

            // All links are saved in a single SaveChanges call. A count of zero is treated as
            // failure even though the links were added to the context.
            var saveCount = DataContext.SaveChanges();
            if (saveCount == 0)
            {
                throw new FrameworkException("Failed to save detail links");
            }
        }

        public void AddDetailLink(SalesDetailLink detailLink)
        {
            if (detailLink == null)
            {
                throw new ArgumentNullException("detailLink");
            }

            // Single-link version of AddDetailLinks. It uses the same zero-count failure rule for
            // the save.
            DataContext.SalesDetailLinks.Add(detailLink);

            var saveCount = DataContext.SaveChanges();
            if (saveCount == 0)
            {
                throw new FrameworkException("Failed to save detail links");
            }
        }

        public decimal OutstandingQuantityByDetailId(int detailId)
        {
            // The detail's ReferenceNumber, not its id, is the key that links are matched on. A
            // null Quantity counts as 0, so a detail with null quantity and linked quantity 2
            // gives -2.
            var detail = DataContext.SalesDetailLines.AsQueryable().FirstOrDefault(d => d.Id == detailId);
            if (detail == null)
            {
                throw new FrameworkException("Failed to locate sales detail with id: " + detailId);
            }
            return CalculateAvailableBalance(detail.ReferenceNumber, detail.Quantity.GetValueOrDefault());
        }

        public decimal OutstandingQuantityByReference(int referenceNumber)
        {
            // FirstOrDefault without an ordering takes whichever matching line the query returns
            // first when several share the reference number.
            var detail = DataContext.SalesDetailLines.AsQueryable().FirstOrDefault(d => d.ReferenceNumber == referenceNumber);
            if (detail == null)
            {
                throw new FrameworkException("Failed to locate sales detail with reference number: " + referenceNumber);
            }
            return CalculateAvailableBalance(detail.ReferenceNumber, detail.Quantity.GetValueOrDefault());
        }

        public decimal OutstandingValueByDetailId(int detailId)
        {
            var detail = DataContext.SalesDetailLines.AsQueryable().FirstOrDefault(d => d.Id == detailId);
            if (detail == null)
            {
                throw new FrameworkException("Failed to locate sales detail with id: " + detailId);
            }
            // The linked-quantity sum is subtracted here from TotalAmount, and a null TotalAmount
            // counts as 0. For example, a total of 250 with links of quantity 3 and 4 gives 243.
            return CalculateAvailableBalance(detail.ReferenceNumber, detail.TotalAmount.GetValueOrDefault());
        }

        public decimal OutstandingValueByReference(int referenceNumber)
        {
            var detail = DataContext.SalesDetailLines.AsQueryable().FirstOrDefault(d => d.ReferenceNumber == referenceNumber);
            if (detail == null)
            {
                throw new FrameworkException("Failed to locate sales detail with reference number: " + referenceNumber);
            }
            return CalculateAvailableBalance(detail.ReferenceNumber, detail.TotalAmount.GetValueOrDefault());
        }

        private IQueryable<SalesDocument> ApplySecurityAndFilters(IQueryable<SalesDocument> queryable, LoadOptions loadOptions)
        {
            // The company filter applies to every caller, including admins and super users.
            queryable = queryable.ApplyLoadOptions(loadOptions)
              .Where(x => x.CompanyCode == this.MelretixNetSession.ActiveCompany);

            // Users in the admin group and super users skip the status-role join and see every
            // document of the active company.
            if (this.MelretixNetSession.UserIsInAdminGroup || this.MelretixNetSession.IsSuperUser)
            {
                return queryable;
            }

            // An inner join keeps only documents whose type and status have a status role for the
            // user's group with view level "A" or "V". If several roles match the same type and
            // status, the document is returned once for each match.
            queryable = queryable.Join(this.DataContext.DocumentStatusRoles.AsQueryable().Where(s => s.UserGroup == this.MelretixNetSession.UserGroup && (s.ViewDocument == "A" || s.ViewDocument == "V")),
                     document => new { Type = document.Type, Status = document.OrderProcessingStatus },
                     security => new { Type = security.DocumentType, Status = security.OrderProcessingStatus },
                     (document, security) => document);

            return queryable;
        }

        private IPSFNetDataItem PopulateNewDocument(SalesDocument sourceDocument)
        {
            // A fresh data item is created on every call, so Add and Validate never work on a
            // stored document.
            var documentDataItem = new PSFCI_Document() as IPSFNetDataItem;

            PopulateNetDataItemProperties(documentDataItem, sourceDocument);

            // With null DetailLines only the header is populated, and the CI_Details collection is
            // not touched.
            if (sourceDocument.DetailLines == null)
            {
                return documentDataItem;
            }

            var detailCollection = documentDataItem.AssocList(DataTypes.CI_Details);

            foreach (var detailLine in sourceDocument.DetailLines)
            {
                // Each request line gets its own new item in the CI_Details collection, in the
                // order of the source list.
                var dataItem = detailCollection.AddNew();

                PopulateNetDataItemProperties(dataItem, detailLine);
            }
            return documentDataItem;
        }

        private void MergeDetailChanges(IPSFNetDataItem documentDataItem, SalesDocument document)
        {
            var detailCollection = documentDataItem.AssocList(DataTypes.CI_Details);
            // With no detail collection or no request lines, neither deletions nor additions are made.
            if (detailCollection == null || document.DetailLines == null)
            {
                return;
            }
            foreach (IPSFNetDataItem dataItem in detailCollection)
            {
                // ItemGUID of a detail item holds its id, which is compared with
                // SalesDetailLine.Id.
                var id = CUtils.DataValueAsInt(dataItem, (int)PSFCI_Detail.FieldIndices.ItemGUID);

                // A request line with a null Id never equals a stored id, so lines without ids
                // never keep an existing item alive.
                if (document.DetailLines.All(d => d.Id != id))
                {
                    dataItem.MarkDeleted();
                }
            }

            foreach (var detailLine in document.DetailLines)
            {
                IPSFNetDataItem detailItem = null;
                // Lines without an Id skip the lookup and always become new items.
                if (detailLine.Id != null)
                {
                    detailItem = detailCollection.FindItem((int)PSFCI_Detail.FieldIndices.ItemGUID, detailLine.Id);
                }
                // A line whose Id is not found in the collection is added as a new item rather
                // than rejected.
                detailItem = detailItem ?? detailCollection.AddNew();

                this.PopulateNetDataItemProperties(detailItem, detailLine);
            }
        }

        private IQueryable<SalesDetailLine> ApplySecurityAndFilters(IQueryable<SalesDetailLine> queryable, LoadOptions loadOptions)
        {
            // Detail lines get only the company filter, with no admin check and no status-role
            // join.
            queryable = queryable.ApplyLoadOptions(loadOptions)
              .Where(x => x.CompanyCode == this.MelretixNetSession.ActiveCompany);

            return queryable;
        }

        private List<SalesDocument> ApplyJoins(IQueryable<SalesDocument> documents)
        {
            // This is a left join on CommentId: DefaultIfEmpty().FirstOrDefault() yields null when
            // no comment matches, so documents without comments are kept.
            var documentComments = documents
                .GroupJoin(
                    DataContext.Comments.AsQueryable(),
                    document => document.CommentId,
                    comment => comment.Id,
                    (document, comments) => new
                    {
                        Document = document,
                        Comment = comments.DefaultIfEmpty().FirstOrDefault()
                    }
                    );

            var salesDocumentTypes = this.SalesDocumentTypes();

            // ToList runs the combined query here. Nothing after this line changes what is fetched
            // from the data context.
            var documentCommentsWithDocType = documentComments
                    .GroupJoin(salesDocumentTypes, x => x.Document.Type, docType => docType.Code, (x, docType) =>
                    new
                    {
                        Document = x.Document,
                        Comment = x.Comment,
                        DocType = docType.FirstOrDefault()
                    })
                    .ToList();

            // The comment is set on each document in memory after materialisation, so it is not
            // part of the query itself.
            documentCommentsWithDocType.ForEach(x => x.Document.Comment = x.Comment);

            if (MelretixNetSession.UserIsInAdminGroup || MelretixNetSession.IsSuperUser)
            {
                return documentCommentsWithDocType.Select(x => x.Document).ToList();
            }

            return documentCommentsWithDocType.Select(x => x.Document).ToList();
        }

        private IQueryable<DistributionDocumentType> SalesDocumentTypes()
        {
            // Restricts document types to codes in AppConstants.SalesDocumentTypes, so types for
            // other document areas never join.
            return
                this.DataContext.DistributionDocumentTypes.AsQueryable()
                    .Where(t => AppConstants.SalesDocumentTypes.Contains(t.Code));
        }

        private List<SalesDetailLine> ApplyJoins(IQueryable<SalesDetailLine> detailLines)
        {
            // Same left join to comments as for documents; a detail line without a matching
            // comment is kept with a null comment.
            var details = detailLines
                .GroupJoin(
                    DataContext.Comments.AsQueryable(),
                    detailLine => detailLine.CommentId,
                    comment => comment.Id,
                    (detailLine, comments) => new
                    {
                        DetailLine = detailLine,
                        Comment = comments.DefaultIfEmpty().FirstOrDefault()
                    }
                    );

            var salesDocTypes = this.SalesDocumentTypes();

            var detailsWithDocTypes = details.GroupJoin(salesDocTypes, x => x.DetailLine.DocumentType, docType => docType.Code, (x, docType) =>
                    new
                    {
                        DetailLine = x.DetailLine,
                        Comment = x.Comment,
                        DocType = docType.FirstOrDefault()
                    }).ToList();

            // Comments are set on each materialised detail line in memory, after the query has
            // run.
            detailsWithDocTypes.ForEach(x => x.DetailLine.Comment = x.Comment);

            if (this.MelretixNetSession.UserIsInAdminGroup)
            {
                return detailsWithDocTypes.Select(x => x.DetailLine).ToList();
            }

            return detailsWithDocTypes.Select(x => x.DetailLine).ToList();
        }

        /// <summary>
        /// Returns the total minus the summed Quantity of SalesDetailLinks whose
        /// SourceReferenceNumber matches. For example, a total of 10 with links of 3 and 4 gives 3.
        /// </summary>
        private decimal CalculateAvailableBalance(int sourceReferenceNumber, decimal total)
        {
            // Sum over nullable quantities can be null when no links match. GetValueOrDefault
            // turns that into 0, so a detail with no links returns its full total.
            var linkedQuantity =
                this.DataContext.SalesDetailLinks.AsQueryable()
                    .Where(l => l.SourceReferenceNumber == sourceReferenceNumber)
                    .Sum(l => l.Quantity)
                    .GetValueOrDefault();
            // No lower bound is applied, so links that add up to more than the total give a
            // negative balance; for example, a total of 5 with links of 4 and 3 gives -2.
            return total - linkedQuantity;
        }
    }
}
