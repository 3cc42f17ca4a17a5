/*
 * Returns the current framework version string from an injected service. The class-level
 * AllowAnonymous lets the call skip authorization, and the constructor refuses a null service.
 */
using Braremex.Application.Common;
using System;
using System.Web.Http;

namespace Braremex.API
{
  [AllowAnonymous]
  [RoutePrefix("Framework")]
  public class SolverenFrameworkController : ApiController
  {
    private readonly IFrameworkService _frameworkService;

    public SolverenFrameworkController(IFrameworkService frameworkService)
    {
      _frameworkService = frameworkService ?? throw new ArgumentNullException(nameof(frameworkService));
    }

    [HttpGet]
    [Route("GetCurrentVersion")]
    public string GetCurrentVersion()
    {
      return _frameworkService.GetCurrentVersion();
    }
  }
}
