/*
 * Keeps the ranges of a document type, reading them from the data context and changing them
 * through the document business object. Reads filter by document type, apply view-only load
 * options, drop ranges above the caller's group access level unless the session is admin or
 * superuser, then attach each range's comment in memory. Writes never save a range alone: Add,
 * Update and Delete first load the parent document type, which must exist and be in the Current
 * state. They then change its DocType_Ranges association list and save the whole parent with
 * UpdateData. The result of that save is checked with EnsureBusinessObjectSuccess before anything
 * is returned.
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
    /// Allows CRUD operations on document Type Range.
    /// </summary>
    public class DocumentTypeRangeService : NetDataItemServiceBase<DocumentTypeRange, PSFCI_DocumentTypeRange.FieldIndices,
        IPSFBO_Documents>, IDocumentTypeRangeService
    {
        /// <summary>
        /// Constructs the DocumentTypeRangeService.
        /// </summary>
        /// <param name="melretixNetSession">The melretix net session to use.</param>
        /// <param name="businessObject">The business object to use.</param>
        /// <param name="dataContext">The access mode to the data store.</param>
        public DocumentTypeRangeService(
            IPSFSession melretixNetSession,
            IPSFBO_Documents businessObject,
            IStandardDataContext dataContext)
            : base(melretixNetSession, businessObject, dataContext)
        {
        }

        /// <summary>
        /// Gets the application logger.
        /// </summary>
        protected override Log Log => Log.CreateFor<DocumentTypeRangeService>();

        #region IDocumentTypeRangeService

        /// <summary>
        /// Loads all document type ranges for a given document type.
        /// </summary>
        /// <param name="documentType">The document type to load ranges for.</param>
        /// <returns>A list of document type ranges which match the given document type.</returns>
        public List<DocumentTypeRange> LoadAllForDocumentType(string documentType)
        {
            // A blank or whitespace type is refused up front, so the query never runs with an
            // empty key.
            if (string.IsNullOrWhiteSpace(documentType))
            {
                throw new EmptyArgumentException(nameof(documentType));
            }

            Log.Debug($"Loading all ranges for document type '{documentType}'...");

            // The document type filter is applied before the load options and security, so those
            // steps only narrow this type's ranges.
            IQueryable<DocumentTypeRange> ranges = DataContext.DocumentTypeRanges.AsQueryable()
                .Where(x => x.DocumentType == documentType);

            // Load options and the access level filter are still part of the query at this point;
            // nothing has been read yet.
            var queryable = ApplySecurityAndFilters(ranges, LoadOptions.ViewOnly());

            // ApplyJoins runs the query and returns a filled list, so Count in the log below is a
            // count of items in memory.
            var loadedRanges = ApplyJoins(queryable);

            Log.Debug($"{loadedRanges.Count} ranges loaded for document type '{documentType}'.");
            return loadedRanges;
        }

        /// <summary>
        /// Add the specified document type range.
        /// </summary>
        /// <param name="documentTypeRange">The document type range to add.</param>
        /// <returns>The added document type range which has valid Id.</returns>
        public async Task<DocumentTypeRange> Add(DocumentTypeRange documentTypeRange)
        {
            if (documentTypeRange == null)
            {
                throw new ArgumentNullException(nameof(documentTypeRange));
            }

            if (string.IsNullOrWhiteSpace(documentTypeRange.DocumentType))
            {
                throw new EmptyArgumentException(nameof(documentTypeRange.DocumentType));
            }

            // The business object calls are synchronous, so the work runs on a thread-pool task
            // and is awaited.
            return await Task.Run(() =>
            {
                Log.Debug($"Adding new document type range");

                // Ranges hang off their document type, so the parent is loaded first; the range's
                // DocumentType names it.
                var documentType = BusinessObject.DocType(documentTypeRange.DocumentType);

                // A missing parent and a parent that is loaded but not Current are both rejected
                // with the same message.
                if (documentType == null || documentType.State != DataStates.Current)
                {
                    throw new FrameworkException("Unable to find document type associated with this range");
                }

                var netItem = new PSFCI_DocumentTypeRange();

                // The new item's fields are copied from the domain object before it is attached to
                // the parent.
                PopulateNetDataItemProperties(netItem, documentTypeRange);

                // Appending to the parent's list is the only link the new item gets; it is stored
                // when the parent is saved below.
                documentType.AssocList(DataTypes.DocType_Ranges).Append(netItem);

                // The parent document type is saved as a whole, which carries the appended range
                // with it.
                var updateResult = BusinessObject.UpdateData(documentType);

                EnsureBusinessObjectSuccess(updateResult);

                // The converted item is read from netItem after the save, so it reflects the
                // item's state after UpdateData.
                return ConvertFromNetDataItem<DocumentTypeRange>(netItem);
            });
        }

        /// <summary>
        /// Updates the specified document type range.
        /// </summary>
        /// <param name="documentTypeRange">The document type range to update.</param>
        /// <returns>The updated document type range</returns>
        public async Task<DocumentTypeRange> Update(DocumentTypeRange documentTypeRange)
        {
            if (documentTypeRange == null)
            {
                throw new ArgumentNullException(nameof(documentTypeRange));
            }

            if (string.IsNullOrWhiteSpace(documentTypeRange.DocumentType))
            {
                throw new EmptyArgumentException(nameof(documentTypeRange.DocumentType));
            }

            return await Task.Run(() =>
            {
                Log.Debug($"Updating existing document type range");

                var documentType = BusinessObject.DocType(documentTypeRange.DocumentType);

                if (documentType == null || documentType.State != DataStates.Current)
                {
                    throw new FrameworkException("Unable to find document type associated with this range");
                }

                // The existing range is looked up inside the parent's list by its Id field, so an
                // Id that belongs to another document type is not found here.
                var netItem = documentType.AssocList(DataTypes.DocType_Ranges).FindItem((int)PSFCI_DocumentTypeRange.FieldIndices.Id, documentTypeRange.Id);

                // An item that is found but no longer Current is treated the same as one that does
                // not exist.
                if (netItem == null || netItem.State != DataStates.Current)
                {
                    var errorMessage = $"The document type range with id '{documentTypeRange.Id}' could not be found.";
                    Log.Debug(errorMessage);
                    throw new FrameworkException(errorMessage);
                }

                // The incoming values overwrite the found item's fields in place; the change is
                // only stored by the save that follows.
                PopulateNetDataItemProperties(netItem, documentTypeRange);

                var updateResult = BusinessObject.UpdateData(documentType);

                EnsureBusinessObjectSuccess(updateResult);

                return ConvertFromNetDataItem<DocumentTypeRange>(netItem);
            });
        }

        /// <summary>
        /// Deletes the specified document type range.
        /// </summary>
        /// <param name="documentTypeRange">The document type range to delete.</param>
        public void Delete(DocumentTypeRange documentTypeRange)
        {
            if (documentTypeRange == null)
            {
                throw new ArgumentNullException(nameof(documentTypeRange));
            }

            if (string.IsNullOrWhiteSpace(documentTypeRange.DocumentType))
            {
                throw new EmptyArgumentException(nameof(documentTypeRange.DocumentType));
            }

            Log.Debug($"Deleting document type range");

            // Unlike Add and Update, deletion runs synchronously on the caller's thread, with the
            // same parent lookup and state check.
            var documentType = BusinessObject.DocType(documentTypeRange.DocumentType);

            if (documentType == null || documentType.State != DataStates.Current)
            {
                throw new FrameworkException("Unable to find document type associated with this range");
            }

            // The same Id lookup as Update is used, so only a Current range under this document
            // type can be deleted.
            var netItem = documentType.AssocList(DataTypes.DocType_Ranges).FindItem((int)PSFCI_DocumentTypeRange.FieldIndices.Id, documentTypeRange.Id);

            if (netItem == null || netItem.State != DataStates.Current)
            {
                var errorMessage = $"The document type range with id '{documentTypeRange.Id}' could not be found.";
                Log.Debug(errorMessage);
                throw new FrameworkException(errorMessage);
            }

            // The item is only marked; it is removed when the parent is saved with UpdateData.
            netItem.MarkDeleted();

            var updateResult = BusinessObject.UpdateData(documentType);

            EnsureBusinessObjectSuccess(updateResult);
        }

        #endregion //IDocumentTypeRangeService

        private IQueryable<DocumentTypeRange> ApplySecurityAndFilters(
            IQueryable<DocumentTypeRange> queryable,
            LoadOptions loadOptions)
        {
            queryable = queryable.ApplyLoadOptions(loadOptions);

            // Admin group members and superusers see every range that passed the load options,
            // with no access level check.
            if (MelretixNetSession.UserIsInAdminGroup || MelretixNetSession.IsSuperUser)
            {
                return queryable;
            }

            // Other users see only ranges at or below their group's level; with GroupAccessLevel
            // 3, a range at level 3 is kept and one at level 5 is dropped.
            queryable = queryable.Where(x => x.AccessLevel <= MelretixNetSession.GroupAccessLevel);

            return queryable;
        }

        private List<DocumentTypeRange> ApplyJoins(IQueryable<DocumentTypeRange> documentTypeRanges)
        {
            var allComments = DataContext.Comments.AsQueryable();

            // Each range is left-joined to comments on CommentId; DefaultIfEmpty then
            // FirstOrDefault gives null when no comment matches and the first one when several
            // match.
            var joinedData = documentTypeRanges.GroupJoin(allComments, docTypeRange => docTypeRange.CommentId, comment => comment.Id,
                (docTypeRange, comments) => new
                {
                    DocTypeRange = docTypeRange,
                    Comment = comments.DefaultIfEmpty().FirstOrDefault()
                }).ToList();

            // The Comment property is set after ToList, on the loaded objects, so the assignment
            // is not part of the query.
            joinedData.ForEach(x => { x.DocTypeRange.Comment = x.Comment; });

            return joinedData.Select(x => x.DocTypeRange).ToList();
        }
    }
}
