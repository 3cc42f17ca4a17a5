// Stand-in for Nancy.Responses.StreamResponse (Nancy is not served on NuGet): a 200 response whose body is
// copied from a stream opened when the body is written.
using System;
using System.IO;

namespace Nancy.Responses
{
    public class StreamResponse : Response
    {
        public StreamResponse(Func<Stream> source, string contentType)
        {
            ContentType = contentType;
            Contents = output =>
            {
                using (var stream = source())
                {
                    stream?.CopyTo(output);
                }
            };
        }
    }
}
