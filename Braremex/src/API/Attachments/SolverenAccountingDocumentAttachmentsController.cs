/*
 * Serves accounting document attachments under Accounting/Documents/Attachments. Count, list and
 * delete go directly to the document attachment service. Upload-key requests and downloads use the
 * helpers inherited from AttachmentBaseController, which is constructed with the same service
 * instance passed here.
 */
using Braremex.Application.Common;
using Braremex.Application.Common.Attachments;

using Braremex.Domain.Accounting;
using Braremex.Domain.Requests;

using System;
using System.Collections.Generic;
using System.Web.Http;

namespace Braremex.API.Attachments
{
    [RoutePrefix("Accounting/Documents/Attachments")]
    public class SolverenAccountingDocumentAttachmentsController : AttachmentBaseController
    {
        readonly IAccountingDocumentAttachmentService _attachmentService;

        /// <summary>
        /// Base construction happens first, so this null check only guards the typed field that
        /// Count, Load and Delete use. The base is already holding the same argument by then.
        /// </summary>
        public SolverenAccountingDocumentAttachmentsController(IAccountingDocumentAttachmentService attachmentService, IUploadService uploadService) : base(uploadService, attachmentService)
        {

            _attachmentService = attachmentService ?? throw new ArgumentNullException("attachmentService");

        }

        [HttpGet, Route("Count/{documentId:int=}")]
        public int AttachmentCount(int documentId)
        {
            return _attachmentService.AttachmentCount(documentId);
        }

        [HttpGet, Route("Load/{documentId:int=}")]
        public List<Attachment> Attachments(int documentId)
        {
            return _attachmentService.LoadAttachments(documentId);
        }

        [HttpPost, Route("RequestUpload")]
        public Guid RequestUpload(UploadRequest request)
        {
            return GenerateUploadKey(request);
        }

        [HttpGet, Route("Download/{attachmentId:int=}")]
        public IHttpActionResult DownloadAttachment(int attachmentId)
        {
            return RetrieveAttachment(attachmentId);
        }

        /// <summary>
        /// Deletion is reached with GET and takes an attachment id, not a document id. As a void
        /// action, it answers with an empty response and carries no result back to the caller.
        /// </summary>
        [HttpGet, Route("Delete/{attachmentId:int=}")]
        public void DeleteAttachment(int attachmentId)
        {
            _attachmentService.Delete(attachmentId);
        }
    }
}
