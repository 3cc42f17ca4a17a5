/*
 * Gets, sets and adjusts numeric and string parameters under the Parameters prefix. Each call
 * POSTs a NumericParameter or StringParameter body, which is forwarded to an injected parameter
 * service that the controller disposes along with itself.
 */
using Braremex.Application.Common.Accounting;
using Braremex.Domain;
using System;
using System.Web.Http;

namespace Braremex.API
{
  [RoutePrefix("Parameters")]
  public class SolverenParametersController : ApiController
  {
    private readonly IParameterService _parameterService;

    public SolverenParametersController(IParameterService parameterService)
    {
      _parameterService = parameterService ?? throw new ArgumentNullException(nameof(parameterService));
    }

    /// <summary>
    /// The getters also use POST, so the parameter to look up travels in the body and the int
    /// result comes back as the response.
    /// </summary>
    [HttpPost]
    [Route("Numeric")]
    public int NumericParameter(NumericParameter parameter)
    {
      return _parameterService.GetNumericParameter(parameter);
    }

    [HttpPost]
    [Route("String")]
    public string StringParameter(StringParameter parameter)
    {
      return _parameterService.GetStringParameter(parameter);
    }

    /// <summary>
    /// AdjustNumeric and SetNumeric accept the same body shape and differ only in the service
    /// method they call.
    /// </summary>
    [HttpPost]
    [Route("AdjustNumeric")]
    public void AdjustNumericParameter(NumericParameter parameter)
    {
      _parameterService.AdjustNumericParameter(parameter);
    }

    [HttpPost]
    [Route("SetNumeric")]
    public void SetNumericParameter(NumericParameter parameter)
    {
      _parameterService.SetNumericParameter(parameter);
    }

    [HttpPost]
    [Route("SetString")]
    public void SetStringParameter(StringParameter parameter)
    {
      _parameterService.SetStringParameter(parameter);
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        _parameterService?.Dispose();
      }

      base.Dispose(disposing);
    }
  }
}
