/*
 * Base class for services that read and write attachment rows of one attachment type, which the
 * subclass passes to the constructor. Every query filters the shared Attachments set by that type,
 * so ids belonging to other types behave as not found. Load and LoadAttachments cut stored paths
 * down to file names, except URLs in the list case; the WithFilePath methods return paths as
 * stored. Add and Update save on a thread-pool task, while Delete runs synchronously through Load.
 * The service owns its data context and disposes it.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Braremex.Application.Common.Attachments;
using Braremex.Domain;
using Braremex.Domain.Accounting;
using Braremex.Domain.Common;
using Braremex.Domain.Exceptions;
using Braremex.Data.Common;

namespace Braremex.Application.Services.Attachments
{

    public abstract class AttachmentService : System.IDisposable
    {
        /// <summary>
        /// Queries filter on this field, not on SupportedType, so the value the subclass passes to
        /// the base constructor decides which rows the service sees.
        /// </summary>
        private readonly AttachmentTypes _attachmentType;
        private readonly IStandardDataContext _dataContext;

        public abstract AttachmentTypes SupportedType { get; }

        protected Braremex.Common.Log Log = Braremex.Common.Log.CreateFor<AttachmentService>();

        #region Constructors

        protected AttachmentService(AttachmentTypes attachmentType, IStandardDataContext dataContext)
        {
            _attachmentType = attachmentType;
            _dataContext = dataContext ?? throw new System.ArgumentNullException(nameof(dataContext));
        }

        #endregion

        #region Read

        public Attachment Load(int id)
        {
            var attachment = _dataContext.Attachments.AsQueryable().FirstOrDefault(a => a.Type == _attachmentType && a.Id == id);

            if (attachment == null)
            {
                throw new FrameworkException($"Unable to locate attachment with id '{id}'.");
            }

            // Changes the loaded entity in place so only the last path segment is kept:
            // docs/inv.pdf becomes inv.pdf. Use LoadWithFilePath when the stored path is needed.
            attachment.FilePath = Path.GetFileName(attachment.FilePath);

            return attachment;
        }

        public Attachment LoadWithFilePath(int id)
        {
            Attachment attachment = _dataContext.Attachments.AsQueryable().FirstOrDefault(a => a.Type == _attachmentType && a.Id == id);

            if (attachment == null)
            {
                throw new FrameworkException($"Unable to locate attachment with id '{id}'.");
            }

            return attachment;
        }


        #endregion

        #region CRUD Members

        /// <summary>
        /// Null is rejected before any task is queued. The insert and save then run on a
        /// thread-pool task, and a save that reports zero written rows throws.
        /// </summary>
        public async Task<Attachment> Add(Attachment attachment)
        {
            if (attachment == null)
            {
                throw new System.ArgumentNullException(nameof(attachment));
            }            return await Task.Run(() =>
            {
                _dataContext.Attachments.Add(attachment);

                //save attachment
                if (_dataContext.SaveChanges() == 0)
                {
                    throw new FrameworkException(nameof(attachment));
                }                return attachment;
            });
        }

        public async Task<Attachment> Update(Attachment attachment)
        {
            if (attachment == null)
            {
                throw new System.ArgumentNullException(nameof(attachment));
            }            return await Task.Run(() =>
            {

                // Matching on both type and id means an attachment of another type is reported as
                // missing. Only FilePath, Description and Notes are copied from the argument.
                var attachmentToUpdate = _dataContext.Attachments.AsQueryable().FirstOrDefault(a => a.Type == _attachmentType && a.Id == attachment.Id);

                if (attachmentToUpdate == null)
                {
                    throw new FrameworkException($"Unable to locate attachment with id '{attachment.Id}'.");
                }

                attachmentToUpdate.FilePath = attachment.FilePath;
                attachmentToUpdate.Description = attachment.Description;
                attachmentToUpdate.Notes = attachment.Notes;

                //save attachment
                if (_dataContext.SaveChanges() == 0)
                {
                    // A save that writes no rows counts as failure, the same rule Add and Delete
                    // use.
                    throw new FrameworkException("Failed to update attachment");
                }                return attachmentToUpdate;
            });
        }

        public void Delete(int id)
        {
            // Goes through Load, so an unknown id, or an id of another type, throws before
            // anything is removed.
            Attachment attachmentToRemove = Load(id);

            _dataContext.Attachments.Remove(attachmentToRemove);



            if (_dataContext.SaveChanges() == 0)
            {
                throw new FrameworkException("Failed to delete attachment");
            }
        }

        #endregion

        public List<Attachment> LoadAttachments(int parentId)
        {
            var attachments = _dataContext.Attachments.AsQueryable().Where(a => a.Type == _attachmentType && a.ParentId == parentId).ToList();

            foreach (var attachment in attachments)
            {
                attachment.IsUrl = System.Uri.TryCreate(attachment.FilePath, System.UriKind.Absolute, out var uriResult) && uriResult.Scheme != System.Uri.UriSchemeFile;

                if (!attachment.IsUrl)
                {
                    attachment.FilePath = Path.GetFileName(attachment.FilePath);
                }
            }

            return attachments;
        }

        public List<Attachment> LoadAttachmentsWithFilePath(int parentId)
        {
            return _dataContext.Attachments.AsQueryable().Where(a => a.Type == _attachmentType && a.ParentId == parentId).ToList();
        }

        public int AttachmentCount(int parentId)
        {
            // Uses the same type and parent filter as LoadAttachments but returns a count without
            // building a list.
            return _dataContext.Attachments.AsQueryable().Count(a => a.Type == _attachmentType && a.ParentId == parentId);
        }

        public abstract void EnsureCanViewParent(int id);

        #region Disposable

        public void Dispose()
        {
            Log.Verbose("Disposing");

            Dispose(true);

            System.GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Subclass overrides dispose their own service first and then call this, so the shared
        /// data context is disposed last.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                Log.Verbose("Disposing data context");

                _dataContext?.Dispose();
            }
        }

        #endregion
    }
}
