/*
 * Handles module licences under the Licencing prefix. Redeeming a licence and listing licences are
 * open to anonymous callers. Updating named users needs an authorized request, and it also passes
 * along that request's session.
 */
using Braremex.Application.Common;
using Braremex.Domain.Licencing;
using Braremex.Domain.Requests;
using System;
using System.Collections.Generic;
using System.Web.Http;

namespace Braremex.API
{
  [RoutePrefix("Licencing")]
  public class SolverenLicencingController : ApiController
  {
    private readonly ILicenceService _licenceService;

    public SolverenLicencingController(ILicenceService licenceService)
    {
      _licenceService = licenceService ?? throw new ArgumentNullException(nameof(licenceService));
    }

    [HttpPost]
    [Route("RedeemLicence")]
    [AllowAnonymous]
    public List<ModuleLicence> RedeemLicence(RedeemLicenceRequest request)
    {
      return _licenceService.RedeemLicence(request);
    }

    [HttpGet]
    [Route("Licences")]
    [AllowAnonymous]
    public List<ModuleLicence> Licences()
    {
      return _licenceService.Licences();
    }

    [HttpPost]
    [Route("UpdateNamedUsers")]
    public void UpdateNamedUsers(UpdateNamedUsersRequest request)
    {
      // The caller's session is read from the request and passed to the service together with the
      // body.
      var session = Request.GetSession();
      _licenceService.UpdateNamedUsers(request, session);
    }
  }
}
