/*
 * Exposes tax codes over HTTP: the list of codes, the default code, and the name and rate of a
 * given code. Every action forwards to one injected ITaxCodeService, which the constructor
 * switches into Export mode and Dispose releases.
 */
using Braremex.Application.Common.Accounting;
using System;
using System.Collections.Generic;
using System.Web.Http;
using Braremex.Domain.Accounting;

namespace Braremex.API.Accounting
{
    [RoutePrefix("Accounting/Taxes")]
    public class SolverenAccountingTaxesController : ApiController
    {
        #region fields

        private readonly ITaxCodeService _taxCodeService;

        #endregion

        public SolverenAccountingTaxesController(ITaxCodeService taxCodeService)
        {
            _taxCodeService = taxCodeService ?? throw new ArgumentNullException(nameof(taxCodeService));
            // Runs before any action, so each lookup below reaches the service in Export mode.
            _taxCodeService.ChangeApplicationMode(Domain.Common.ApplicationModes.Export);
        }

        #region method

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
        /// The tax code comes from the path, and the service's rate is returned as a bare decimal.
        /// </summary>
        [HttpGet, Route("Rate/{taxCode=}")]
        public decimal Rate(string taxCode)
        {
            return _taxCodeService.Rate(taxCode);
        }

        #endregion

        #region Destructors

        /// <summary>
        /// Disposes the injected service only when disposing is true. The base cleanup runs in both
        /// cases.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _taxCodeService?.Dispose();
            }

            base.Dispose(disposing);
        }

        #endregion
    }
}
