// Stand-in for System.Web.Http.SelfHost.HttpSelfHostConfiguration (Web API self-host, not served on NuGet):
// a Web API configuration bound to the base address the self-host listens on, with its message size limits.
using System.Web.Http;

namespace System.Web.Http.SelfHost
{
    /// <summary>
    /// Web API configuration for <see cref="HttpSelfHostServer"/>. Routes are matched below the base
    /// address's path, so "http://host:80/API/" serves attribute routes under "/API/".
    /// </summary>
    public class HttpSelfHostConfiguration : HttpConfiguration
    {
        private long _maxReceivedMessageSize = 65536;
        private int _maxBufferSize = 65536;

        public HttpSelfHostConfiguration(string baseAddress)
            : this(CreateBaseAddress(baseAddress))
        {
        }

        private HttpSelfHostConfiguration(Uri baseAddress)
            : base(new HttpRouteCollection(baseAddress.AbsolutePath))
        {
            BaseAddress = baseAddress;
        }

        public Uri BaseAddress { get; }

        /// <summary>
        /// Largest request body accepted, in bytes; larger requests are answered with 413.
        /// </summary>
        public long MaxReceivedMessageSize
        {
            get => _maxReceivedMessageSize;
            set
            {
                if (value < 1)
                    throw new ArgumentOutOfRangeException(nameof(value));

                _maxReceivedMessageSize = value;
            }
        }

        /// <summary>
        /// Size of the buffer a body is copied through, in bytes.
        /// </summary>
        public int MaxBufferSize
        {
            get => _maxBufferSize;
            set
            {
                if (value < 1)
                    throw new ArgumentOutOfRangeException(nameof(value));

                _maxBufferSize = value;
            }
        }

        private static Uri CreateBaseAddress(string baseAddress)
        {
            if (baseAddress == null)
                throw new ArgumentNullException(nameof(baseAddress));

            if (!baseAddress.EndsWith("/"))
                baseAddress += "/";

            var uri = new Uri(baseAddress, UriKind.Absolute);
            if (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps)
                throw new ArgumentException("The base address must be an http or https address.", nameof(baseAddress));

            return uri;
        }
    }
}
