/*
 * Receives files in chunks. GenerateUploadKey checks the request and registers a FileUpload under
 * a new Guid in the shared dictionary. Each chunk request finds that entry by key and appends its
 * bytes to Temp/{key}.tmp under the base upload path. When the last chunk arrives, the temp file
 * is moved to a free name under base/module/directory and the key is removed. The attachment
 * variant also saves an Attachment record. The base path comes from the global settings, which are
 * read once in the constructor.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Braremex.Application.Common;
using Braremex.Common;
using Braremex.Data.Common;
using Braremex.Domain;
using Braremex.Domain.Accounting;
using Braremex.Domain.Constants;
using Braremex.Domain.Exceptions;
using Braremex.Domain.Requests;

namespace Braremex.Application.Services
{
    public class UploadService : IUploadService
    {
        private readonly Session _session;
        private readonly IModuleSettingService _moduleSettingService;
        /// <summary>
        /// Holds uploads between requests, keyed by upload key. Entries are removed only when an
        /// upload completes.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, FileUpload> _fileUploads;
        private readonly IStandardDataContext _dataContext;
        private GlobalApplicationSettings _globalApplicationSettings;

        /// <summary>
        /// Compared against the lowercased extension, so ".PDF" passes. A name without an extension
        /// yields "", which is not in the list.
        /// </summary>
        private readonly string[] _allowedExtensions = { ".csv", ".doc", ".docx", ".gif", ".jpeg", ".jpg", ".pdf", ".png", ".xls", ".xlsx" };

        private readonly Log _log = Log.CreateFor<UploadService>();

        public UploadService(Session session, IModuleSettingService moduleSettingService, ConcurrentDictionary<Guid, FileUpload> fileUploads, IStandardDataContext dataContext)
        {
            _session = session ?? throw new ArgumentNullException(nameof(session));
            _moduleSettingService = moduleSettingService ?? throw new ArgumentNullException(nameof(moduleSettingService));
            _fileUploads = fileUploads ?? throw new ArgumentNullException(nameof(fileUploads));
            _dataContext = dataContext ?? throw new ArgumentNullException(nameof(dataContext));

            // The settings are read once here, so a change made later is not seen by this
            // instance.
            LoadGlobalApplicationSettings();
        }

        public Guid GenerateUploadKey(UploadRequest uploadRequest)
        {
            if (uploadRequest == null) throw new ArgumentNullException(nameof(uploadRequest));
            if (string.IsNullOrWhiteSpace(uploadRequest.ModuleName)) throw new EmptyArgumentException(nameof(uploadRequest.ModuleName));
            if (string.IsNullOrWhiteSpace(uploadRequest.FileName)) throw new EmptyArgumentException(nameof(uploadRequest.FileName));

            // "Report.PDF" gives ".pdf" here.
            string fileExtension = Path.GetExtension(uploadRequest.FileName).ToLowerInvariant();
            if (!_allowedExtensions.Contains(fileExtension)) throw new FrameworkException("Prohibited file extension");

            // A name longer than the limit is rejected. The message states limit + 1 as an
            // exclusive bound: with a limit of 10, an 11-character name fails.
            if (uploadRequest.FileName.Length > AppConstants.MaxFilenameLength)
            {
                throw new FrameworkException($"The filename is too long. The filename must be less than {AppConstants.MaxFilenameLength + 1} characters.");
            }

            if (BaseUploadPath == null)
            {
                throw new FrameworkException("The global application settings need to be configured before uploads are available.");
            }

            if (!Directory.Exists(BaseUploadPath))
            {
                throw new FrameworkException("The upload path specified in the settings does not exist.");
            }

            // The same segments are combined here as in GenerateUniqueFilePath, with an empty
            // string standing in for a null DirectoryPath. GetFullPath surfaces an over-long path
            // now instead of at completion.
            string checkPath = Path.Combine(BaseUploadPath, uploadRequest.ModuleName, uploadRequest.DirectoryPath ?? string.Empty, uploadRequest.FileName);
            try
            {
                Path.GetFullPath(checkPath);
            }
            catch (PathTooLongException pathEx)
            {
                throw new FrameworkException("The upload path is too long.", pathEx);
            }

            // Catches segments such as "..\.." in DirectoryPath or FileName that resolve above the
            // base. It also catches a rooted ModuleName, which makes Path.Combine drop the base
            // entirely.
            if (!IsWithinDirectory(checkPath, BaseUploadPath))
            {
                throw new FrameworkException("The upload path is not valid.");
            }

            _fileUploads.TryGetValue(uploadRequest.Key, out var fileUploadFromKey);
            // When the request carries a key that is already registered, that key is returned. The
            // request's other fields are ignored and the stored entry stays unchanged.
            if (fileUploadFromKey != null)
            {
                return fileUploadFromKey.Key.Value;
            }

            // The key is fresh and the user comes from the session, so the entry is tied to the
            // current user's request.
            FileUpload upload = new FileUpload
            {
                Key = Guid.NewGuid(),
                UserName = _session.UserId,
                ModuleName = uploadRequest.ModuleName,
                DirectoryPath = uploadRequest.DirectoryPath,
                FileName = uploadRequest.FileName,
                Expiry = DateTime.Now.AddMinutes(20),
                Notes = uploadRequest.Notes,
                Description = uploadRequest.Description,
                ParentId = uploadRequest.ParentId,
                AttachmentType = uploadRequest.AttachmentType
            };
            _fileUploads.TryAdd(upload.Key.Value, upload);

            return upload.Key.Value;
        }

        private FileUpload UploadFromKey(Guid uploadKey)
        {
            _fileUploads.TryGetValue(uploadKey, out var fileUploadFromKey);
            return fileUploadFromKey;
        }

        /// <summary>
        /// Returns 0 both for an unknown key and for a key with no chunk written yet. Otherwise it
        /// returns the byte count appended to the temp file so far.
        /// </summary>
        public long UploadedFileSize(Guid uploadKey)
        {
            FileUpload upload = UploadFromKey(uploadKey);
            if (upload == null)
            {
                return 0;
            }

            string tmpFileName = Path.Combine(TempUploadPath, $"{uploadKey}.tmp");
            long uploadedBytes = 0;
            if (File.Exists(tmpFileName))
            {
                uploadedBytes = new FileInfo(tmpFileName).Length;
            }

            return uploadedBytes;
        }

        public string BaseUploadPath => _globalApplicationSettings?.General?.AttachmentUploadDirectory;
        /// <summary>
        /// Path.Combine throws ArgumentNullException here if the settings gave no base path.
        /// </summary>
        public string TempUploadPath => Path.Combine(BaseUploadPath, "Temp");

        public async Task UploadChunk(HttpRequestMessage request)
        {
            AngularFileUploadMemoryStreamProvider provider = new AngularFileUploadMemoryStreamProvider();
            await request.Content.ReadAsMultipartAsync(provider);

            // The chunk is appended before the last-chunk test, so the final bytes are on disk
            // before the file is moved.
            await UploadChunkFromProvider(provider);

            string tempUploadFilePath = Path.Combine(TempUploadPath, $"{provider.UploadKey}.tmp");

            // Chunks are numbered from 0: TotalSize 2500 (or 3000) with ChunkSize 1000 gives 2, so
            // the upload completes when ChunkNumber is 2.
            long totalChunks = (provider.TotalSize - 1) / provider.ChunkSize;
            if (provider.ChunkNumber == totalChunks)
            {
                CompleteFileUpload(tempUploadFilePath, provider);
            }
        }

        public async Task<Domain.Accounting.Attachment> UploadAttachmentChunk(HttpRequestMessage request)
        {
            AngularFileUploadMemoryStreamProvider provider = new AngularFileUploadMemoryStreamProvider();
            await request.Content.ReadAsMultipartAsync(provider);

            await UploadChunkFromProvider(provider);

            string tempUploadFilePath = Path.Combine(TempUploadPath, $"{provider.UploadKey}.tmp");

            // This is the same zero-based last-chunk test as in UploadChunk. Non-final chunks
            // return null, so only the last request yields the attachment.
            long totalChunks = (provider.TotalSize - 1) / provider.ChunkSize;
            if (provider.ChunkNumber == totalChunks)
            {
                return CompleteAttachmentUpload(tempUploadFilePath, provider);
            }

            return null;
        }

        private async Task UploadChunkFromProvider(AngularFileUploadMemoryStreamProvider provider)
        {
            // More than one file part throws InvalidOperationException. No file part gives null
            // and is reported below.
            var fileContent = provider.Files.SingleOrDefault();

            if (fileContent == null)
            {
                throw new FrameworkException("Unable to locate file");
            }

            FileUpload upload = UploadFromKey(provider.UploadKey);
            if (upload == null)
            {
                throw new FrameworkException($"Unable to find upload with key: '{provider.UploadKey}'. '{fileContent.Headers.ContentDisposition.FileName.Trim('"')}' was not uploaded.");
            }

            // The content-disposition name arrives quoted. After the quotes are trimmed, it must
            // match the registered name exactly, including case.
            string uploadFilename = fileContent.Headers.ContentDisposition.FileName.Trim('"');
            if (upload.FileName != uploadFilename)
            {
                throw new FrameworkException("fileName mismatch");
            }

            string tempUploadFilePath = Path.Combine(TempUploadPath, $"{provider.UploadKey}.tmp");

            EnsureDirectoryExists(tempUploadFilePath);
            var result = await fileContent.ReadAsByteArrayAsync();
            // Append mode creates the file on the first chunk and adds each later chunk at the
            // end. Chunks therefore concatenate in arrival order, and a chunk sent twice is
            // written twice.
            using (FileStream stream = new FileStream(tempUploadFilePath, FileMode.Append))
            {
                await stream.WriteAsync(result, 0, result.Length);
            }
        }

        private void CompleteFileUpload(string tempUploadFilePath, AngularFileUploadMemoryStreamProvider provider)
        {
            try
            {
                // If the move fails, the error is logged and rethrown with the file name. The
                // dictionary entry and the temp file stay in place, because the key is only
                // removed after a successful move.
                string uniqueFilePath = GenerateUniqueFilePath(provider.UploadKey);
                File.Move(tempUploadFilePath, uniqueFilePath);
            }
            catch (Exception ex)
            {
                var fileContent = provider.Files.Single();
                _log.Error(ex);
                throw new FrameworkException(ex.Message + " - '" + fileContent.Headers.ContentDisposition.FileName.Trim('"') + "' was not uploaded.", ex);
            }

            _fileUploads.TryRemove(provider.UploadKey, out _);
        }

        private Domain.Accounting.Attachment CompleteAttachmentUpload(string tempUploadFilePath, AngularFileUploadMemoryStreamProvider provider)
        {
            string uniqueFilePath;
            try
            {
                uniqueFilePath = GenerateUniqueFilePath(provider.UploadKey);

                File.Move(tempUploadFilePath, uniqueFilePath);
            }
            catch (Exception ex)
            {
                var fileContent = provider.Files.Single();
                _log.Error(ex);
                throw new FrameworkException(ex.Message + " - '" + fileContent.Headers.ContentDisposition.FileName.Trim('"') + "' was not uploaded.", ex);
            }

            // The entry is still present here, because it is removed only after the record is
            // saved.
            FileUpload fileUpload = UploadFromKey(provider.UploadKey);
            Domain.Accounting.Attachment attachment = new Domain.Accounting.Attachment
            {
                ParentId = fileUpload.ParentId,
                Type = fileUpload.AttachmentType,
                Description = fileUpload.Description,
                Notes = fileUpload.Notes,
                FilePath = uniqueFilePath
            };
            _dataContext.Attachments.Add(attachment);
            // The record is saved with the full target path.
            _dataContext.SaveChanges();

            _fileUploads.TryRemove(provider.UploadKey, out _);

            // Only the returned object's FilePath is cut down to the bare file name, for example
            // "report(1).pdf".
            attachment.FilePath = Path.GetFileName(attachment.FilePath);

            return attachment;
        }

        /// <summary>
        /// Builds base/module/[directory]/file and checks it again against the base. If the name is
        /// taken, it counts up from 1: with report.pdf and report(1).pdf present, it returns
        /// report(2).pdf.
        /// </summary>
        private string GenerateUniqueFilePath(Guid uploadKey)
        {
            FileUpload upload = UploadFromKey(uploadKey);
            if (upload == null)
            {
                throw new FrameworkException("Invalid upload key");
            }

            string uploadPath = Path.Combine(BaseUploadPath, upload.ModuleName);

            if (!string.IsNullOrWhiteSpace(upload.DirectoryPath))
            {
                uploadPath = Path.Combine(uploadPath, upload.DirectoryPath);
            }

            uploadPath = Path.Combine(uploadPath, upload.FileName);

            if (!IsWithinDirectory(uploadPath, BaseUploadPath))
            {
                throw new FrameworkException("The upload path is not valid.");
            }

            if (File.Exists(uploadPath))
            {
                string fileName = Path.GetFileNameWithoutExtension(uploadPath);
                string extension = Path.GetExtension(uploadPath);
                string dir = Path.GetDirectoryName(uploadPath);

                int i = 1;
                while (File.Exists(uploadPath))
                {
                    uploadPath = Path.Combine(dir, $"{fileName}({i++}){extension}");
                }
            }

            // The target directory is created before File.Move runs, because the move cannot
            // create it.
            EnsureDirectoryExists(uploadPath);

            return uploadPath;
        }

        private void LoadGlobalApplicationSettings()
        {
            _globalApplicationSettings = _moduleSettingService.LoadSetting<GlobalApplicationSettings>(new LoadModuleSettingRequest
            {
                ModuleName = AppConstants.MainAssemblyName,
                SettingName = AppConstants.GlobalSettingsName
            });
        }

        /// <summary>
        /// A trailing separator is added so that a base of C:\Uploads does not match
        /// C:\UploadsOld\x. The comparison ignores case.
        /// </summary>
        private static bool IsWithinDirectory(string path, string baseDirectory)
        {
            string basePath = Path.GetFullPath(baseDirectory).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return Path.GetFullPath(path).StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }

        private void EnsureDirectoryExists(string filePath)
        {
            // The method takes a file path and makes sure its parent directory exists.
            // CreateDirectory also creates any missing intermediate directories.
            string dirPath = Path.GetDirectoryName(filePath);

            if (!Directory.Exists(dirPath))
            {
                Directory.CreateDirectory(dirPath);
            }
        }

        #region IDisposable

        public void Dispose()
        {
            _log.Verbose($"Disposing");
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes the module setting service and the data context.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                _log.Verbose("Disposing module setting service");
                _moduleSettingService?.Dispose();
                _log.Verbose("Disposing data context");
                _dataContext?.Dispose();
            }
        }

        #endregion
    }
}
