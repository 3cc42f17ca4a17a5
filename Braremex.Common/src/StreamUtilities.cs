/*
 * Loads a file's whole contents into a new MemoryStream.
 */
namespace Braremex.Common
{
    using System.Diagnostics;
    using System.IO;

    [DebuggerStepThrough]
    public static class StreamUtilities
    {
        public static MemoryStream ReadFileToMemoryStream(string filePath)
        {
            FileStream fileStream = File.OpenRead(filePath);
            MemoryStream resultStream = new MemoryStream();
            resultStream.SetLength(fileStream.Length);
            // Bytes go straight into the stream's internal buffer, so its Position stays at zero
            // and callers read from the beginning.
            fileStream.Read(resultStream.GetBuffer(), 0, (int)fileStream.Length);
            resultStream.Flush();
            fileStream.Close();

            return resultStream;
        }
    }
}
