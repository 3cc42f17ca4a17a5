// Stand-in for Nancy.HttpStatusCode (Nancy is not served on NuGet): the status codes this host's responses use.
namespace Nancy
{
    public enum HttpStatusCode
    {
        OK = 200,
        MovedPermanently = 301,
        SeeOther = 303,
        TemporaryRedirect = 307,
        NotFound = 404,
        InternalServerError = 500
    }
}
