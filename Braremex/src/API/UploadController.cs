/*
 * Accepts multipart uploads under Upload, either as attachments that return an Attachment record
 * or as plain files, and hands the whole request to the upload service. It also issues Guid upload
 * keys for an UploadRequest and reports the uploaded file size the service holds for a key. The
 * controller owns and disposes the service.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Task = System.Threading.Tasks.Task;
using System.Web.Http;
using Braremex.Application.Common;
using Braremex.Domain.Accounting;
using Braremex.Domain.Requests;

namespace Braremex.API
{
    [RoutePrefix("Upload")]
    public class UploadController : ApiController
    {
        private readonly IUploadService _uploadService;

        public UploadController(IUploadService uploadService)
        {
            _uploadService = uploadService ?? throw new ArgumentNullException(nameof(uploadService));
        }

        [HttpPost]
        [Route("Attachment")]
        public async Task<Attachment> UploadAttachment()
        {
            // The multipart check sits outside the try, so a non-multipart body gets 415 rather
            // than being turned into a 500 by the catch below.
            if (!Request.Content.IsMimeMultipartContent())
            {
                throw new HttpResponseException(HttpStatusCode.UnsupportedMediaType);
            }

            try
            {
                return await _uploadService.UploadAttachmentChunk(Request);
            }
            catch (Exception e)
            {
                // Any service failure becomes a 500 response built from the exception, thrown as
                // HttpResponseException so that Web API returns it as is.
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, e));
            }
        }

        [HttpPost]
        [Route("File")]
        public async Task UploadFile()
        {
            if (!Request.Content.IsMimeMultipartContent())
            {
                throw new HttpResponseException(HttpStatusCode.UnsupportedMediaType);
            }

            try
            {
                await _uploadService.UploadChunk(Request);
            }
            catch (Exception e)
            {
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, e));
            }
        }

        [HttpPost]
        [Route("RequestUpload")]
        public Guid RequestUpload(UploadRequest request)
        {
            return _uploadService.GenerateUploadKey(request);
        }

        /// <summary>
        /// The guid constraint keeps non-Guid segments from matching this route.
        /// </summary>
        [HttpGet]
        [Route("Size/{uploadKey:guid=}")]
        public long Size(Guid uploadKey)
        {
            return _uploadService.UploadedFileSize(uploadKey);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) _uploadService?.Dispose();
            base.Dispose(disposing);
        }
    }
}
