/*
 * Buffers each part of a multipart upload in memory and then sorts the parts into file contents
 * and form fields. GetStream runs once per part as it is read and records whether that part has a
 * file name. ExecutePostProcessingAsync runs afterwards and walks Contents by index against those
 * recorded flags, so both lists must stay in the same order. Form fields named for chunk sizes,
 * chunk number, total size and key fill the typed properties, and every field is also copied into
 * FormData.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace Braremex.Application
{
    /// <summary>
    /// Provider for creating memory streams to stored uploaded file
    /// chunks in. Also stores any form meta data.
    /// </summary>
    class AngularFileUploadMemoryStreamProvider : MultipartMemoryStreamProvider
    {
        /// <summary>
        /// Holds only the parts that carried a file name, filled during post-processing.
        /// </summary>
        private readonly List<HttpContent> _fileContents = new List<HttpContent>();
        /// <summary>
        /// One flag per part, in arrival order: true when the part has no file name and is treated
        /// as a form field.
        /// </summary>
        private readonly Collection<bool> _isFormData = new Collection<bool>();

        public AngularFileUploadMemoryStreamProvider()
        {
            // FormData has no setter, so it can only be assigned here.
            FormData = new System.Collections.Specialized.NameValueCollection();
        }

        /// <summary>
        /// Empty until ExecutePostProcessingAsync has run.
        /// </summary>
        public List<HttpContent> Files
        {
            get
            {
                return _fileContents;
            }
        }

        public System.Collections.Specialized.NameValueCollection FormData
        {
            get;
        }

        /// <summary>
        /// This and the chunk values below keep their defaults (Guid.Empty or 0) unless a matching
        /// form field is present and parses.
        /// </summary>
        public Guid UploadKey { get; private set; }

        public long ChunkSize { get; private set; }

        public long CurrentChunkSize { get; private set; }

        public int ChunkNumber { get; private set; }

        public long TotalSize { get; private set; }

        public override Stream GetStream(HttpContent parent, HttpContentHeaders headers)
        {
            ContentDispositionHeaderValue contentDisposition = headers.ContentDisposition;
            if (contentDisposition != null)
            {
                // A Content-Disposition with an empty or missing file name marks a form field, so
                // a part named "title" with no filename is stored as form data.
                this._isFormData.Add(string.IsNullOrEmpty(contentDisposition.FileName));

                return new MemoryStream();
            }
            else
            {
                // A part without Content-Disposition cannot be classified, so reading stops here.
                throw new InvalidOperationException("Did not find required Content-Disposition header field in MIME multipart body part.");
            }
        }

        public override async Task ExecutePostProcessingAsync()
        {
            for (int index = 0; index < Contents.Count; index++)
            {
                if (_isFormData[index])
                {
                    // Normal form data.
                    HttpContent formContent = Contents[index];

                    // Field names may arrive quoted, so "\"_chunkSize\"" becomes _chunkSize; a
                    // missing name becomes an empty string.
                    string formFieldName = UnquoteToken(formContent.Headers.ContentDisposition.Name) ?? string.Empty;
                    string formFieldValue = await formContent.ReadAsStringAsync();

                    long tempLong;
                    // Names are compared upper-cased, so _chunkSize and _CHUNKSIZE both match.
                    switch (formFieldName.ToUpperInvariant())
                    {
                        case "_CHUNKSIZE":
                            // Text that does not parse leaves the property unchanged.
                            if (long.TryParse(formFieldValue, out tempLong))
                                ChunkSize = tempLong;
                            break;
                        case "_CURRENTCHUNKSIZE":
                            if (long.TryParse(formFieldValue, out tempLong))
                                CurrentChunkSize = tempLong;
                            break;
                        case "_CHUNKNUMBER":
                            int tempInt;
                            if (int.TryParse(formFieldValue, out tempInt))
                                ChunkNumber = tempInt;
                            break;
                        case "_TOTALSIZE":
                            if (long.TryParse(formFieldValue, out tempLong))
                                TotalSize = tempLong;
                            break;
                        // Guid.Parse throws a FormatException when the text is not a GUID, which
                        // ends post-processing.
                        case "KEY":
                            // Used to compare against a number of parts. Each part will have
                            // the same key so it can be counted.
                            UploadKey = Guid.Parse(formFieldValue);
                            break;
                    }

                    // Store the key (form field name) and the field value in the FormData
                    FormData.Add(formFieldName, formFieldValue);
                }
                else
                {
                    // File data
                    _fileContents.Add(Contents[index]);
                }
            }
        }

        /// <summary>
        /// Removes unwanted qoutes from the front and back of a token is they exist.
        /// </summary>
        /// <param name="token">The value to unquote.</param>
        /// <returns>An unquoted token.</returns>
        private static string UnquoteToken(string token)
        {
            if (string.IsNullOrWhiteSpace(token))
            {
                return token;
            }

            // The Length check stops a lone quote character, which both starts and ends with a
            // quote, from reaching Substring with a negative length.
            if (token.StartsWith("\"", StringComparison.Ordinal) && token.EndsWith("\"", StringComparison.Ordinal) && token.Length > 1)
            {
                return token.Substring(1, token.Length - 2);
            }

            return token;
        }
    }
}
