/*
 * Exposes a POST endpoint at CarryForward/Calculate. It passes a posted list of purchasing detail
 * lines to the injected carry-forward service and returns the details that service calculates. The
 * service comes in through the constructor, is held for the controller's lifetime, and is disposed
 * when the controller is disposed.
 */
using System;
using System.Collections.Generic;
using Braremex.Domain.Accounting;
using Braremex.Module.Purchasing.Application.Common;

using System.Web.Http;
using Braremex.Module.Purchasing.Domain;

namespace Braremex.Module.Purchasing.API
{
    [RoutePrefix("CarryForward")]
    public class CarryForwardController : ApiController
    {
        private readonly ICarryForwardService _carryForwardService;

        public CarryForwardController(ICarryForwardService carryForwardService)
        {
            _carryForwardService = carryForwardService ?? throw new ArgumentNullException(nameof(carryForwardService));
        }

        /// <summary>
        /// An empty list is passed through to the service; only a null list is rejected.
        /// </summary>
        [HttpPost]
        [Route("Calculate")]
        public CarryForwardDetails CalculateCarryForward(List<PurchasingDetailLine> detailLines)
        {

            if (detailLines == null) { throw new ArgumentNullException(nameof(detailLines));}

            return _carryForwardService.CalculateCarryForwardDetails(detailLines);
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            // The service is released after the base controller, whatever the disposing flag is.
            _carryForwardService?.Dispose();
        }
    }
}
