/*
 * Attachment contract keyed by a parent id, which counts, lists, adds and deletes attachments and
 * has variants whose results include file paths; the service is disposable.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Braremex.Domain.Accounting;

namespace Braremex.Application.Common.Attachments
{
    /// <summary>
    /// Contract of AttachmentService.
    /// </summary>
    public interface IAttachmentService : IDisposable
    {
        int AttachmentCount(int parentId);
        List<Attachment> LoadAttachments(int parentId);
        void Delete(int id);
        Task<Attachment> Add(Attachment attachment);
        List<Attachment> LoadAttachmentsWithFilePath(int parentId);
        Attachment LoadWithFilePath(int id);
    }
}
