/*
 * Serves tracking data on GET Gainsight/Tracking. It loads a global context and a set of account
 * attributes from the tracking service and packs both into one response object.
 */
using BRAROZO.Online.Services.GainsightClient.Interfaces;
using BRAROZO.Online.Services.GainsightClient.Models;

using System.Web.Http;

namespace Braremex.API.Gainsight
{
    [RoutePrefix("Gainsight")]
    public class GainsightTrackingController : ApiController
    {
        private readonly ITrackingService _trackingService;

        public GainsightTrackingController(ITrackingService trackingService)
        {
            _trackingService = trackingService;
        }

        [Route("Tracking")]
        [HttpGet]
        public GainsightResponse LoadTackingData()
        {
            // These are two separate service calls. Their results go to the GainsightResponse
            // constructor with the context first and the attributes second.
            var globalContext = _trackingService.LoadGlobalContext();
            var accountAttributes = _trackingService.LoadAccountAttributes();

            return new GainsightResponse(globalContext, accountAttributes);
        }
    }
}
