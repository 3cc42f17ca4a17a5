/*
 * Reads and writes module settings under the ModuleSettings prefix, always through POST bodies
 * forwarded to an injected service that the controller disposes along with itself. Each operation
 * comes in three scopes: plain, for a user, and for the current user. Each scope maps to the
 * service method of the same name. Loads return an untyped object, so the serialized shape is
 * whatever the service returns.
 */
using Braremex.Application.Common;
using Braremex.Domain.Requests;
using System;
using System.Web.Http;

namespace Braremex.API
{
  [RoutePrefix("ModuleSettings")]
  public class SolverenModuleSettingsController : ApiController
  {
    private readonly IModuleSettingService _moduleSettingService;

    public SolverenModuleSettingsController(IModuleSettingService moduleSettingService)
    {
      _moduleSettingService = moduleSettingService ?? throw new ArgumentNullException(nameof(moduleSettingService));
    }

    [HttpPost]
    [Route("LoadSetting")]
    public object LoadSetting(LoadModuleSettingRequest request)
    {
      return _moduleSettingService.LoadSetting(request);
    }

    [HttpPost]
    [Route("LoadSettingForUser")]
    public object LoadSettingForUser(LoadModuleSettingRequest request)
    {
      return _moduleSettingService.LoadSettingForUser(request);
    }

    /// <summary>
    /// Unlike the session-aware controllers, this one does not read a session or token from the
    /// request. Only the request body reaches the service.
    /// </summary>
    [HttpPost]
    [Route("LoadSettingForCurrentUser")]
    public object LoadSettingForCurrentUser(LoadModuleSettingRequest request)
    {
      return _moduleSettingService.LoadSettingForCurrentUser(request);
    }

    [HttpPost]
    [Route("SaveSetting")]
    public void SaveSetting(SaveModuleSettingRequest request)
    {
      _moduleSettingService.SaveSetting(request);
    }

    [HttpPost]
    [Route("SaveSettingForUser")]
    public void SaveSettingForUser(SaveModuleSettingRequest request)
    {
      _moduleSettingService.SaveSettingForUser(request);
    }

    /// <summary>
    /// As with loading, the current-user variant receives nothing but the body from this
    /// controller.
    /// </summary>
    [HttpPost]
    [Route("SaveSettingForCurrentUser")]
    public void SaveSettingForCurrentUser(SaveModuleSettingRequest request)
    {
      _moduleSettingService.SaveSettingForCurrentUser(request);
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        _moduleSettingService?.Dispose();
      }

      base.Dispose(disposing);
    }
  }
}
