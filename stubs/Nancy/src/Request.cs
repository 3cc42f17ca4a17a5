// Stand-in for Nancy.Request (Nancy is not served on NuGet): the incoming request as the conventions see it.
namespace Nancy
{
    public class Request
    {
        public Request(Url url)
        {
            Url = url;
        }

        /// <summary>
        /// The unescaped path below the host's base path, always starting with "/".
        /// </summary>
        public string Path => Url.Path;

        public Url Url { get; }
    }
}
