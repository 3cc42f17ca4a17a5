/*
 * Serves tax code data under Purchasing/Taxes: the full code list, the default code, and the name
 * and rate for one code. The constructor sets the tax code service to ApplicationModes.Sales
 * before any action runs, and each action returns the service's answer unchanged.
 */
using Braremex.Application.Common.Accounting;

using Braremex.Domain;
using Braremex.Domain.Accounting;
using Braremex.Domain.Common;

using System;
using System.Collections.Generic;
using System.Web.Http;

namespace Braremex.API.Purchasing
{
    [RoutePrefix("Purchasing/Taxes")]
    public class SolverenPurchasingTaxesController : ApiController
    {
        readonly ITaxCodeService _taxCodeService;

        public SolverenPurchasingTaxesController(ITaxCodeService taxCodeService)
        {
            _taxCodeService = taxCodeService ?? throw new ArgumentNullException("taxCodeService");
            // Fixed in the constructor so all four lookups see the same mode.
            _taxCodeService.ChangeApplicationMode(ApplicationModes.Sales);
        }

        [HttpGet, Route("Codes")]
        public List<TaxCode> Codes()
        {
            return _taxCodeService.Codes();
        }

        [HttpGet, Route("DefaultCode")]
        public string DefaultCode()
        {
            return _taxCodeService.DefaultCode();
        }

        [HttpGet, Route("Name/{taxCode=}")]
        public string Name(string taxCode)
        {
            return _taxCodeService.Name(taxCode);
        }

        /// <summary>
        /// The rate comes back as a decimal, as the service returns it, for the code given in the
        /// URL.
        /// </summary>
        [HttpGet, Route("Rate/{taxCode=}")]
        public decimal Rate(string taxCode)
        {
            return _taxCodeService.Rate(taxCode);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _taxCodeService?.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
