// Stand-in for Nancy.Responses.RedirectResponse (Nancy is not served on NuGet): a redirect to a location.
namespace Nancy.Responses
{
    /// <summary>
    /// Sets the Location header and sends 301 for Permanent, 307 for Temporary, otherwise 303.
    /// </summary>
    public class RedirectResponse : Response
    {
        public enum RedirectType
        {
            Permanent,
            Temporary,
            SeeOther
        }

        public RedirectResponse(string location, RedirectType type = RedirectType.SeeOther)
        {
            Headers["Location"] = location;
            ContentType = "text/html";

            switch (type)
            {
                case RedirectType.Permanent:
                    StatusCode = HttpStatusCode.MovedPermanently;
                    break;
                case RedirectType.Temporary:
                    StatusCode = HttpStatusCode.TemporaryRedirect;
                    break;
                default:
                    StatusCode = HttpStatusCode.SeeOther;
                    break;
            }
        }
    }
}
