// Stand-in for Nancy.NancyContext (Nancy is not served on NuGet): one request and the response made for it.
namespace Nancy
{
    public class NancyContext
    {
        public Request Request { get; set; }

        public Response Response { get; set; }
    }
}
