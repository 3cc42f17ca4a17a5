/*
 * Serves the attachments of an account over HTTP under the Accounting/Accounts/Attachments prefix.
 * Counting and listing go straight to the account attachment service, keyed by account id.
 * Upload-key requests and downloads are handed to helpers inherited from AttachmentBaseController,
 * which is built with the same service instance and an upload service.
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
    [RoutePrefix("Accounting/Accounts/Attachments")]
    public class SolverenAccountAttachmentsController : AttachmentBaseController
    {
        readonly IAccountAttachmentService _attachmentService;

        /// <summary>
        /// The base constructor runs before this body, so the base class receives attachmentService
        /// before the null check here. The field keeps the account-specific interface for the count
        /// and load calls.
        /// </summary>
        public SolverenAccountAttachmentsController(IAccountAttachmentService attachmentService, IUploadService uploadService) : base(uploadService, attachmentService)
        {

            _attachmentService = attachmentService ?? throw new ArgumentNullException("attachmentService");

        }

        [HttpGet, Route("Count/{accountId:int=}")]
        public int AttachmentCount(int accountId)
        {
            return _attachmentService.AttachmentCount(accountId);
        }

        /// <summary>
        /// Keyed by the account id, whereas Download below takes the id of a single attachment.
        /// </summary>
        [HttpGet, Route("Load/{accountId:int=}")]
        public List<Attachment> Attachments(int accountId)
        {
            return _attachmentService.LoadAttachments(accountId);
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
    }
}
