/*
 * Copies a file from disk into an output stream in 2 MB blocks, as the push callback of a streamed
 * HTTP response; any failure is logged and the stream is closed either way.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Braremex.Common;

namespace Braremex.API
{
    internal class FileDownloader
    {
        private readonly string _filename;
        private readonly Log _log = Log.CreateFor<FileDownloader>();

        public FileDownloader(string fileName)
        {
            if (string.IsNullOrWhiteSpace(fileName))
            {
                throw new ArgumentException("fileName cannot be empty", nameof(fileName));
            }

            _filename = fileName;
        }

        public async Task WriteToStream(Stream outputStream, HttpContent content, TransportContext context)
        {
            try
            {
                // 1024 * 2048 = 2,097,152 bytes per read; a 5,000,000-byte file goes out as
                // 2,097,152, then 2,097,152, then 805,696 bytes.
                var buffer = new byte[1024 * 2048];
                using (var file = File.Open(_filename, FileMode.Open, FileAccess.Read))
                {
                    var length = (int)file.Length;
                    var bytesRead = 1;

                    // Stops once the expected byte count is used up or Read returns 0 at end of
                    // file.
                    while (length > 0 && bytesRead > 0)
                    {
                        bytesRead = file.Read(buffer, 0, Math.Min(length, buffer.Length));
                        await outputStream.WriteAsync(buffer, 0, bytesRead);
                        length -= bytesRead;
                    }
                }
            }
            catch (Exception e)
            {
                _log.Error(e);
            }
            finally
            {
                // Closing the output stream is what tells the pushed response it is complete, so
                // this runs even after an error.
                outputStream.Close();
            }
        }
    }
}
