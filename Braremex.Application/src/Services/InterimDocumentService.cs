/*
 * Reads interim documents and their detail lines from the standard data context, and validates a
 * document through the business object. Each load builds a query, narrows it by id, by type and
 * number, or by caller options, and hands it to ApplyJoins. ApplyJoins runs the query and attaches
 * each row's comment through a left join. The single-document loads throw FrameworkException when
 * no row matches, and SingleOrDefault also throws if more than one row matches. Validation copies
 * the domain object onto a new net data item and runs the business object's check on a worker
 * thread.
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
using Braremex.Domain.Exceptions;
using MELRETIXNetObjects;

namespace Braremex.Application.Services
{
    /// <summary>
    /// Holds no state of its own beyond what the base class keeps: the session, the business object
    /// and the data context passed to the constructor.
    /// </summary>
    public class InterimDocumentService : NetDataItemServiceBase<InterimDocument, PSFCI_InterimDocument.FieldIndices, IPSFBO_Documents>, IInterimDocumentService
    {
        public InterimDocumentService(IPSFSession melretixNetSession, IPSFBO_Documents businessObject, IStandardDataContext dataContext)
            :base(melretixNetSession, businessObject, dataContext)
        {
        }

        protected override Log Log => Log.CreateFor<InterimDocumentService>();

        /// <summary>
        /// Returns every interim document with view-only load options, so no caller filter, order
        /// or security filter is applied.
        /// </summary>
        public List<InterimDocument> LoadAll()
        {
            Log.Debug("Loading all interim documents...");

            var interimDocuments = DataContext.InterimDocuments.AsQueryable().ApplyLoadOptions(LoadOptions.ViewOnly());

            var interimDocumentsList = ApplyJoins(interimDocuments);

            Log.Debug($"{interimDocumentsList.Count} interim documents loaded.");

            return interimDocumentsList;
        }

        /// <summary>
        /// Caller options are validated against InterimDocument before they shape the query, and a
        /// null options object is rejected outright.
        /// </summary>
        public List<InterimDocument> LoadAll(LoadOptions options)
        {
            if (options is null)
            {
                throw new ArgumentNullException(nameof(options));
            }

            options.ValidateFor<InterimDocument>();

            Log.Debug($"Loading all interim documents with filter '{options.Filter}' order: '{options.Order}' security: '{options.SecurityFilter}'");

            var interimDocuments = DataContext.InterimDocuments.AsQueryable().ApplyLoadOptions(options);

            var interimDocumentsList = ApplyJoins(interimDocuments);

            Log.Debug($"{interimDocumentsList.Count} interim documents loaded.");

            return interimDocumentsList;
        }

        /// <summary>
        /// Never returns null: a missing id ends in FrameworkException instead of an empty result.
        /// </summary>
        public InterimDocument Load(int id)
        {
            Log.Debug($"Loading interim document with ID '{id}'...");

            var interimDocuments = DataContext.InterimDocuments.AsQueryable()
                                        .Where(x => x.Id == id)
                                        .ApplyLoadOptions(LoadOptions.ViewOnly());

            var interimDocument = ApplyJoins(interimDocuments).SingleOrDefault();

            if (interimDocument is null)
            {
                var error = $"Unable to locate the interim document with ID '{id}'.";

                Log.Debug(error);

                throw new FrameworkException(error);
            }

            Log.Debug($"Interim document with ID '{id}' loaded.");

            return interimDocument;
        }

        public InterimDocument Load(string documentType, int documentNumber)
        {
            if (string.IsNullOrWhiteSpace(documentType))
            {
                throw new EmptyArgumentException(nameof(documentType));
            }

            // Only zero counts as empty here, so negative document numbers still reach the query.
            if (documentNumber == 0)
            {
                throw new EmptyArgumentException(nameof(documentNumber));
            }

            Log.Debug($"Loading interim document '{documentType}{documentNumber}'...");

            var interimDocuments = DataContext.InterimDocuments.AsQueryable()
                                        .Where(x => x.DocumentType == documentType && x.DocumentNumber == documentNumber)
                                        .ApplyLoadOptions(LoadOptions.ViewOnly());

            var interimDocument = ApplyJoins(interimDocuments).SingleOrDefault();

            if (interimDocument is null)
            {
                var error = $"Unable to locate the interim document '{documentType}{documentNumber}'.";

                Log.Debug(error);

                throw new FrameworkException(error);
            }

            Log.Debug($"Interim document '{documentType}{documentNumber}' loaded.");

            return interimDocument;
        }

        /// <summary>
        /// Resolves the parent document by type and number, then loads the detail lines that
        /// reference its Id, each with its comment attached.
        /// </summary>
        public List<InterimDocumentDetail> LoadDetailLines(string documentType, int documentNumber)
        {
            if (string.IsNullOrWhiteSpace(documentType))
            {
                throw new EmptyArgumentException(nameof(documentType));
            }

            Log.Debug($"Loading detail lines for interim document '{documentType}{documentNumber}'...");

            // This lookup skips load options and the comment join, because only the document's Id
            // is needed. Unlike Load, a zero document number is not rejected first; it simply
            // finds no match and ends in FrameworkException.
            var document = DataContext.InterimDocuments.AsQueryable().SingleOrDefault(x => x.DocumentType == documentType && x.DocumentNumber == documentNumber);

            if (document is null)
            {
                var error = $"Unable to locate the interim document '{documentType}{documentNumber}'.";

                Log.Debug(error);

                throw new FrameworkException(error);
            }

            // Detail lines are matched on DocumentId, so an existing document with no lines gives
            // an empty list rather than an error.
            var documentDetailLines = DataContext.InterimDocumentDetails.AsQueryable()
                                        .Where(x => x.DocumentId == document.Id)
                                        .ApplyLoadOptions(LoadOptions.ViewOnly());

            var interimDocumentDetailList = ApplyJoins(documentDetailLines);

            Log.Debug($"{interimDocumentDetailList.Count} detail lines for interim document '{documentType}{documentNumber}' loaded.");

            return interimDocumentDetailList;
        }

        public async Task<ValidationResult> Validate(InterimDocument interimDocument)
        {
            if (interimDocument is null)
            {
                throw new ArgumentNullException(nameof(interimDocument));
            }

            // ValidateData is a synchronous call, so it runs inside Task.Run to let the caller
            // await it without blocking.
            return await Task.Run<ValidationResult>(() =>
            {
                var netDataItem = new PSFCI_InterimDocument();

                // The base helper receives the new item together with the document before
                // ValidateData inspects the item.
                PopulateNetDataItemProperties(netDataItem, interimDocument);

                var statusUpdateResult = BusinessObject.ValidateData(netDataItem);

                return CreateValidationResult(statusUpdateResult);
            });
        }

        /// <summary>
        /// GroupJoin on CommentId against Comment.Id, with DefaultIfEmpty().FirstOrDefault(), acts
        /// as a left join. A document whose CommentId matches no comment is still returned, with
        /// Comment left null. If two comments shared one Id, only the first would be attached.
        /// </summary>
        private List<InterimDocument> ApplyJoins(IQueryable<InterimDocument> interimDocuments)
        {
            return interimDocuments
                            .GroupJoin
                            (
                                DataContext.Comments.AsQueryable(),
                                interimDoc => interimDoc.CommentId,
                                comment => comment.Id,
                                ((interimDoc, comments) => new { InterimDoc = interimDoc, Comment = comments.DefaultIfEmpty().FirstOrDefault() })
                            )
                            .ToList()
                            .Select(x =>
                                    {
                                        // This assignment changes the loaded entity in memory. It
                                        // runs only because the first ToList has already executed
                                        // the query, and the second ToList forces this Select to
                                        // run exactly once per row.
                                        x.InterimDoc.Comment = x.Comment;
                                        return x.InterimDoc;
                                    }
                                    ).ToList();
        }

        /// <summary>
        /// Works the same way as the document overload, attaching at most one comment to each
        /// detail line by CommentId, or null when none matches.
        /// </summary>
        private List<InterimDocumentDetail> ApplyJoins(IQueryable<InterimDocumentDetail> interimDocumentDetails)
        {
            return interimDocumentDetails
                            .GroupJoin
                            (
                                DataContext.Comments.AsQueryable(),
                                interimDocumentDetail => interimDocumentDetail.CommentId,
                                comment => comment.Id,
                                ((interimDocumentDetail, comments) => new { InterimDocumentDetail = interimDocumentDetail, Comment = comments.DefaultIfEmpty().FirstOrDefault() })
                            )
                            .ToList()
                            .Select(x =>
                            {
                                x.InterimDocumentDetail.Comment = x.Comment;
                                return x.InterimDocumentDetail;
                            }
                            ).ToList();
        }
    }
}
