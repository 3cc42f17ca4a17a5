/*
 * Returns the tag string from the tag service on GET Gainsight/Tag.
 */
using BRAROZO.Online.Services.GainsightClient.Interfaces;

using System.Web.Http;

namespace Braremex.API.Gainsight
{
    /// <summary>
    /// AllowAnonymous lets this action run even when the caller is not authenticated.
    /// </summary>
    [AllowAnonymous]
    [RoutePrefix("Gainsight")]
    public class TagController : ApiController
    {
        private readonly ITagService _tagService;

        public TagController(ITagService tagService)
        {
            _tagService = tagService;
        }

        [Route("Tag")]
        [HttpGet]
        public string GetTag()
        {
            return _tagService.LoadTag();
        }
    }
}
