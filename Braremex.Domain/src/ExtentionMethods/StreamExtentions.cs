/*
 * Reads a stream from its current position to its end and returns the contents as a byte array.
 */
using System.IO;

namespace Braremex.Domain.ExtentionMethods
{
    public static class StreamExtentions
    {
        public static byte[] ReadFully(this Stream input)
        {
            // Copies in chunks of 16 KB until Read returns 0. The input stream is neither rewound
            // nor closed.
            byte[] buffer = new byte[16 * 1024];
            using (MemoryStream ms = new MemoryStream())
            {
                int read;
                while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                {
                    ms.Write(buffer, 0, read);
                }
                return ms.ToArray();
            }
        }
    }
}
