/*
 * Loads and records framework events under the Events prefix by forwarding each request body to an
 * injected event service. Both actions use POST, so Load takes its LoadOptions from the body.
 */
using Braremex.Application.Common;
using Braremex.Domain;
using System;
using System.Web.Http;

namespace Braremex.API
{
  [RoutePrefix("Events")]
  public class SolverenFrameworkEventsController : ApiController
  {
    private readonly IFrameworkEventService _frameworkEventService;

    public SolverenFrameworkEventsController(IFrameworkEventService frameworkEventService)
    {
      _frameworkEventService = frameworkEventService ?? throw new ArgumentNullException(nameof(frameworkEventService));
    }

    /// <summary>
    /// List is written with its full name because System.Collections.Generic is not imported in
    /// this file.
    /// </summary>
    [HttpPost]
    [Route("Load")]
    public System.Collections.Generic.List<FrameworkEvent> Load(LoadOptions options)
    {
      return _frameworkEventService.Load(options);
    }

    [HttpPost]
    [Route("Add")]
    public void Add(FrameworkEvent frameworkEvent)
    {
      _frameworkEventService.Add(frameworkEvent);
    }
  }
}
