/*
 * Gives derived Web API controllers two helpers: one hands an upload request to the upload service
 * for a Guid key, the other streams a stored attachment back to the client as a file download. The
 * download path loads the attachment record and checks that its file exists on disk. It then
 * leaves the actual reading to FileDownloader, which writes into the response body while the
 * response is being sent. Both injected services are owned here and disposed with the controller.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Web.Http;
using Braremex.Application.Common;
using Braremex.Application.Common.Attachments;
using Braremex.Domain.Requests;

namespace Braremex.API
{
    public abstract class AttachmentBaseController : ApiController
    {
        private readonly IUploadService _uploadService;
        private readonly IAttachmentService _attachmentService;

        protected AttachmentBaseController(IUploadService uploadService, IAttachmentService attachmentService)
        {
            _uploadService = uploadService ?? throw new ArgumentNullException(nameof(uploadService));
            _attachmentService = attachmentService ?? throw new ArgumentNullException(nameof(attachmentService));
        }

        protected Guid GenerateUploadKey(UploadRequest request)
        {
            return _uploadService.GenerateUploadKey(request);
        }

        /// <summary>
        /// Returns 400 when the path from the record has no file on disk. Otherwise it returns a
        /// 200 whose body is produced lazily, so the file is opened only once the response content
        /// is written out, and only the last segment of the stored path becomes the download name.
        /// </summary>
        protected IHttpActionResult RetrieveAttachment(int attachmentId)
        {
            var attachment = _attachmentService.LoadWithFilePath(attachmentId);

            if (!File.Exists(attachment.FilePath))
            {
                return BadRequest("The specified file doesnt exist");
            }

            Func<Stream, HttpContent, TransportContext, Task> action = new FileDownloader(attachment.FilePath).WriteToStream;
            var response = new HttpResponseMessage
            {
                Content = new PushStreamContent(action, new MediaTypeHeaderValue("application/octet-stream"))
            };

            response.Content.Headers.ContentDisposition = new ContentDispositionHeaderValue("attachment")
            {
                FileName = Path.GetFileName(attachment.FilePath)
            };

            return ResponseMessage(response);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _attachmentService?.Dispose();
                _uploadService?.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
