/*
 * Serves sales stock type attachments under Sales/StockTypes/Attachments. Count, load and delete
 * go to the injected IStockTypeAttachmentService. Upload keys and downloads come from
 * AttachmentBaseController, which receives the upload service and this same attachment service
 * when constructed.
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
	/// Sales Stock Type Attachment management web API controller.
	/// </summary>
	[RoutePrefix("Sales/StockTypes/Attachments")]
	public class SolverenSalesStockTypeAttachmentsController :
		AttachmentBaseController
	{
		/// <summary>
		/// Uses the same interface as the purchasing stock type controller; the two differ only by
		/// route prefix.
		/// </summary>
		private readonly IStockTypeAttachmentService _attachmentService;

		/// <summary>
		/// Initializes a new instance of the <see cref="SolverenSalesStockTypeAttachmentsController"/> class.
		/// </summary>
		/// <param name="attachmentService">An implementation of <see cref="IStockTypeAttachmentService"/>.</param>
		public SolverenSalesStockTypeAttachmentsController(IStockTypeAttachmentService attachmentService, IUploadService uploadService) :
			base(uploadService, attachmentService)
		{
			// The base class receives the service before this null check, since its constructor
			// runs first.
			_attachmentService = attachmentService ?? throw new ArgumentNullException(nameof(attachmentService));
		}

		/// <summary>
		/// Keyed by stock type id, unlike Download and Delete, which take an attachment id.
		/// </summary>
		[HttpGet]
		[Route("Count/{stockTypeId:int=}")]
		public int AttachmentCount(int stockTypeId) => _attachmentService.AttachmentCount(stockTypeId);
		
		[HttpGet]
		[Route("Load/{stockTypeId:int=}")]
		public List<Domain.Accounting.Attachment> Attachments(int stockTypeId) => _attachmentService.LoadAttachments(stockTypeId);

		/// <summary>
		/// The base class turns the body's upload request into the returned Guid key.
		/// </summary>
		[HttpPost]
		[Route("RequestUpload")]
		public Guid RequestUpload(Domain.Requests.UploadRequest request) => GenerateUploadKey(request);

		[HttpGet]
		[Route("Download/{attachmentId:int=}")]
		public IHttpActionResult DownloadAttachment(int attachmentId) => RetrieveAttachment(attachmentId);

		/// <summary>
		/// Routed as a GET, this action passes the attachment id to the service for deletion.
		/// </summary>
		[HttpGet]
		[Route("Delete/{attachmentId:int=}")]
		public void DeleteAttachment(int attachmentId) => _attachmentService.Delete(attachmentId);
	}
}
