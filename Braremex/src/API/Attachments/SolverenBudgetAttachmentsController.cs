/*
 * Serves budget attachments under Accounting/Budgets/Attachments. Counting, listing and deleting
 * call the budget attachment service with a budget or attachment id. Upload keys and file
 * downloads come from the inherited AttachmentBaseController helpers, which share the service
 * instance given to this constructor.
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
    [RoutePrefix("Accounting/Budgets/Attachments")]
    public class SolverenBudgetAttachmentsController : AttachmentBaseController
    {
        readonly IBudgetAttachmentService _attachmentService;

        /// <summary>
        /// The same attachmentService goes to the base and to the field. The field's
        /// budget-specific type is what makes AttachmentCount, LoadAttachments and Delete callable
        /// here.
        /// </summary>
        public SolverenBudgetAttachmentsController(IBudgetAttachmentService attachmentService, IUploadService uploadService) : base(uploadService, attachmentService)
        {

            _attachmentService = attachmentService ?? throw new ArgumentNullException("attachmentService");

        }

        /// <summary>
        /// The int constraint keeps a non-numeric segment from matching this route.
        /// </summary>
        [HttpGet, Route("Count/{budgetId:int=}")]
        public int AttachmentCount(int budgetId)
        {
            return _attachmentService.AttachmentCount(budgetId);
        }

        [HttpGet, Route("Load/{budgetId:int=}")]
        public List<Attachment> Attachments(int budgetId)
        {
            return _attachmentService.LoadAttachments(budgetId);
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
        /// Delete is a GET keyed by attachment id. The void return sends back no body.
        /// </summary>
        [HttpGet, Route("Delete/{attachmentId:int=}")]
        public void DeleteAttachment(int attachmentId)
        {
            _attachmentService.Delete(attachmentId);
        }
    }
}
