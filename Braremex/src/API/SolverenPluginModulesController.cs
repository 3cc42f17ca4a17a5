/*
 * Lists plugin modules under the PluginModules prefix through an injected service. GetAll returns
 * what the service reports as licensed for the caller's session. LoadHeaders returns headers and
 * involves no session.
 */
using Braremex.Application.Common;
using Braremex.Domain;
using Braremex.Domain.Headers;
using System;
using System.Web.Http;

namespace Braremex.API
{
  [RoutePrefix("PluginModules")]
  public class SolverenPluginModulesController : ApiController
  {
    private readonly IPluginModuleService _pluginModuleService;

    public SolverenPluginModulesController(IPluginModuleService pluginModuleService)
    {
      _pluginModuleService = pluginModuleService ?? throw new ArgumentNullException(nameof(pluginModuleService));
    }

    [HttpGet]
    [Route("GetAll")]
    public System.Collections.Generic.List<PluginModule> GetAll()
    {
      // The session comes from the request, which ties GetAll's result to the caller rather than
      // to any route value.
      var session = Request.GetSession();
      return _pluginModuleService.GetLicencedModulesForSession(session);
    }

    [HttpGet]
    [Route("LoadHeaders")]
    public System.Collections.Generic.List<PluginModuleHeader> LoadHeaders()
    {
      return _pluginModuleService.LoadHeaders();
    }
  }
}
