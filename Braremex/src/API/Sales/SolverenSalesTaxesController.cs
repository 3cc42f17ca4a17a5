using System;
using System.Collections.Generic;
using System.Web.Http;
using Braremex.Application.Common.Accounting;
using Braremex.Domain;
using Braremex.Domain.Accounting;
using Braremex.Domain.Common;

namespace Braremex.API.Sales
{
    /// <summary>
    /// API for the sales taxes
    /// </summary>
    [RoutePrefix("Sales/Taxes")]
    public class SolverenSalesTaxesController : ApiController
    {
        /// <summary>
        /// The tax code service is owned by this controller and disposed with it.
        /// </summary>
        private readonly ITaxCodeService _taxCodeService;

        /// <summary>
        /// parameterized constructor
        /// </summary>
        /// <param name="taxCodeService"></param>
        /// <exception cref="ArgumentNullException"></exception>
        public SolverenSalesTaxesController(ITaxCodeService taxCodeService)
        {
            // A missing service fails here rather than inside an action.
            _taxCodeService = taxCodeService ?? throw new ArgumentNullException(nameof(taxCodeService));
            // JSON mode must be set before Codes, DefaultCode, Name or Rate are called. It is set
            // once per instance.
            _taxCodeService.ChangeApplicationMode(ApplicationModes.Json);
        }

        /// <summary>
        /// returns all tax codes
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        [Route("Codes")]
        public List<TaxCode> Codes()
        {
            return _taxCodeService.Codes();
        }

        /// <summary>
        /// returns the default tax code
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        [Route("DefaultCode")]
        public string DefaultCode()
        {
            // Only the code string is returned. Clients call Name or Rate to resolve its details.
            return _taxCodeService.DefaultCode();
        }

        /// <summary>
        /// returns the name of a tax code
        /// </summary>
        /// <param name="taxCode"></param>
        /// <returns></returns>
        [HttpGet]
        [Route("Name/{taxCode=}")]
        public string Name(string taxCode)
        {
            // The empty default on the segment lets a bare "Name" request through with no code,
            // and the service decides the result.
            return _taxCodeService.Name(taxCode);
        }

        /// <summary>
        /// returns the rate of a tax code
        /// </summary>
        /// <param name="taxCode"></param>
        /// <returns></returns>
        [HttpGet]
        [Route("Rate/{taxCode=}")]
        public decimal Rate(string taxCode)
        {
            // The rate is returned as a decimal so its precision is kept in JSON.
            return _taxCodeService.Rate(taxCode);
        }

        #region Disposable Support

        /// <summary>
        /// called to dispose objects
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The service is released only on explicit dispose, before the base cleanup runs.
                _taxCodeService?.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion
    }
}
