// Stand-in for Nancy.Response (Nancy is not served on NuGet): status, headers and a body writer.
using System;
using System.Collections.Generic;
using System.IO;

namespace Nancy
{
    public class Response
    {
        public Response()
        {
            StatusCode = HttpStatusCode.OK;
            ContentType = "text/html";
            Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            Contents = stream => { };
        }

        /// <summary>
        /// Writes the body to the stream it is given.
        /// </summary>
        public Action<Stream> Contents { get; set; }

        public string ContentType { get; set; }

        public HttpStatusCode StatusCode { get; set; }

        public IDictionary<string, string> Headers { get; set; }
    }
}
