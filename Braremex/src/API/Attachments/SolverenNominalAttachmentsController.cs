/*
 * Serves nominal attachments under Accounting/Nominals/Attachments. Count and Load ask the nominal
 * attachment service for the attachments of one nominal id, and Delete removes one attachment by
 * its own id. Upload-key generation and download are left to the inherited
 * AttachmentBaseController helpers, built with the same service.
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
    [RoutePrefix("Accounting/Nominals/Attachments")]
    public class SolverenNominalAttachmentsController : AttachmentBaseController
    {
        readonly INominalAttachmentService _attachmentService;

        /// <summary>
        /// The null check runs after the base constructor has already received the argument. It
        /// protects the typed field used by the count, load and delete actions.
        /// </summary>
        public SolverenNominalAttachmentsController(INominalAttachmentService attachmentService, IUploadService uploadService) : base(uploadService, attachmentService)
        {

            _attachmentService = attachmentService ?? throw new ArgumentNullException("attachmentService");

        }

        [HttpGet, Route("Count/{nominalId:int=}")]
        public int AttachmentCount(int nominalId)
        {
            return _attachmentService.AttachmentCount(nominalId);
        }

        [HttpGet, Route("Load/{nominalId:int=}")]
        public List<Attachment> Attachments(int nominalId)
        {
            return _attachmentService.LoadAttachments(nominalId);
        }

        [HttpPost, Route("RequestUpload")]
        public Guid RequestUpload(UploadRequest request)
        {
            return GenerateUploadKey(request);
        }

        /// <summary>
        /// Takes an attachment id, not a nominal id. The result is whatever action result the
        /// inherited helper builds.
        /// </summary>
        [HttpGet, Route("Download/{attachmentId:int=}")]
        public IHttpActionResult DownloadAttachment(int attachmentId)
        {
            return RetrieveAttachment(attachmentId);
        }

        [HttpGet, Route("Delete/{attachmentId:int=}")]
        public void DeleteAttachment(int attachmentId)
        {
            _attachmentService.Delete(attachmentId);
        }
    }
}
