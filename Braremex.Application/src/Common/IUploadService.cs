using System;
using System.Net.Http;
using System.Threading.Tasks;
using Braremex.Domain.Requests;

namespace Braremex.Application.Common
{
    /// <summary>
    /// Contract of UploadService: generateUploadKey registers a pending upload in the shared
    /// dictionary, chunks are appended to Temp/{key}.tmp, and the final chunk moves the file to a
    /// unique path under the base directory and removes the entry.
    /// </summary>
    public interface IUploadService : IDisposable
    {
        Guid GenerateUploadKey(UploadRequest uploadRequest);
        Task<Domain.Accounting.Attachment> UploadAttachmentChunk(HttpRequestMessage request);
        Task UploadChunk(HttpRequestMessage request);
        long UploadedFileSize(Guid uploadKey);
    }
}
