// Stand-in for Nancy.ErrorHandling.IStatusCodeHandler (Nancy is not served on NuGet): implementations found in
// the loaded assemblies may rewrite a response with a given status code.
namespace Nancy.ErrorHandling
{
    public interface IStatusCodeHandler
    {
        bool HandlesStatusCode(HttpStatusCode statusCode, NancyContext context);

        void Handle(HttpStatusCode statusCode, NancyContext context);
    }
}
