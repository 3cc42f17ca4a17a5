/*
 * Records links on purchasing detail lines, one at a time or as a batch, under
 * Purchasing/DetailLinks. Both actions pass the POST body to the purchasing document service,
 * which the constructor first puts into purchase-system mode, and neither action returns any data.
 */
namespace Braremex.API.Purchasing
{
    using Application.Common.Accounting;
    using Domain.Accounting;
    using System;
    using System.Collections.Generic;
    using System.Web.Http;

    /// <summary>
    /// Provides methods for manipulating Purchasing detail links
    /// </summary>
    [RoutePrefix("Purchasing/DetailLinks")]
    public class SolverenPurchasingDetailLinksController : ApiController
    {
        #region [Service Declarations]

        private readonly IPurchasingDocumentService _purchasingDocumentService;

        #endregion [Service Declarations]

        #region [Constructors]

        public SolverenPurchasingDetailLinksController(IPurchasingDocumentService purchasingDocumentService)
        {
            _purchasingDocumentService = purchasingDocumentService ?? throw new ArgumentNullException(nameof(purchasingDocumentService));
            _purchasingDocumentService.ChangeApplicationMode(Domain.Common.ApplicationModes.PurchaseSystem);
        }

        #endregion [Constructors]

        #region [Public API Methods]


        [HttpPost]
        [Route("Add")]
        public void Add(PurchasingDetailLink detailLink)
        {
            _purchasingDocumentService.AddDetailLink(detailLink);
        }

        /// <summary>
        /// This action is also named Add, like the single-link action; the separate BulkAdd route
        /// and the list parameter keep the two apart, and the whole list goes to AddDetailLinks in
        /// one call.
        /// </summary>
        [HttpPost]
        [Route("BulkAdd")]
        public void Add(List<PurchasingDetailLink> detailLinks)
        {
            _purchasingDocumentService.AddDetailLinks(detailLinks);
        }
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _purchasingDocumentService?.Dispose();
            }

            base.Dispose(disposing);
        }

        #endregion [Public API Methods]
    }
}
