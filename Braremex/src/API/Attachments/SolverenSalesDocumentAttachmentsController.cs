/*
 * Serves sales document attachments under Sales/Documents/Attachments. The injected attachment
 * service answers count, load and delete directly. AttachmentBaseController, which is given the
 * upload service and this attachment service, produces upload keys and download results.
 */
using Braremex.Application.Common;
using Braremex.Application.Common.Attachments;
using Braremex.Application.Common.Generics;
using System;
using System.Collections.Generic;
using System.Web.Http;

namespace Braremex.API.Attachments
{
	/// <summary>
	/// Sales Document Attachment management web API controller.
	/// </summary>
	[RoutePrefix("Sales/Documents/Attachments")]
	public class SolverenSalesDocumentAttachmentsController :
		AttachmentBaseController
	{
		/// <summary>
		/// Refers to the same instance the base class was constructed with, for the actions this
		/// class handles itself.
		/// </summary>
		private readonly ISalesDocumentAttachmentService _attachmentService;

		/// <summary>
		/// Initializes a new instance of the <see cref="SolverenSalesDocumentAttachmentsController"/> class.
		/// </summary>
		/// <param name="attachmentService">An implementation of <see cref="ISalesDocumentAttachmentService"/>.</param>
		public SolverenSalesDocumentAttachmentsController(ISalesDocumentAttachmentService attachmentService, IUploadService uploadService) :
			base(uploadService, attachmentService)
		{
			// Because the base constructor runs first, a null service is passed to the base before
			// this line throws.
			_attachmentService = attachmentService ?? throw new ArgumentNullException(nameof(attachmentService));
		}

		/// <summary>
		/// Count and Load use the document id; Download and Delete below use an attachment id.
		/// </summary>
		[HttpGet]
		[Route("Count/{documentId:int=}")]
		public int AttachmentCount(int documentId) => _attachmentService.AttachmentCount(documentId);
		
		[HttpGet]
		[Route("Load/{documentId:int=}")]
		public List<Domain.Accounting.Attachment> Attachments(int documentId) => _attachmentService.LoadAttachments(documentId);

		/// <summary>
		/// Reads the upload request from the body and returns the Guid key that the base class
		/// generates.
		/// </summary>
		[HttpPost]
		[Route("RequestUpload")]
		public Guid RequestUpload(Domain.Requests.UploadRequest request) => GenerateUploadKey(request);

		[HttpGet]
		[Route("Download/{attachmentId:int=}")]
		public IHttpActionResult DownloadAttachment(int attachmentId) => RetrieveAttachment(attachmentId);

		/// <summary>
		/// Deletion arrives as a GET and forwards the attachment id to the service.
		/// </summary>
		[HttpGet]
		[Route("Delete/{attachmentId:int=}")]
		public void DeleteAttachment(int attachmentId) => _attachmentService.Delete(attachmentId);
	}
}
