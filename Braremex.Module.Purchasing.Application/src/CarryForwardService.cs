/*
 * Builds header defaults for a new purchasing document from selected detail lines. When every
 * linked line shares one parent document, it copies that parent's location, reference, required
 * date, user fields and comment. The purchasing document service loads that parent and the sales
 * location service resolves its location code, and both are disposed with this service.
 */
using System;
using System.Linq;
using Braremex.Application.Common.Accounting;
using Braremex.Module.Purchasing.Application.Common;

using System.Collections.Generic;
using Braremex.Domain.Accounting;
using Braremex.Module.Purchasing.Domain;

namespace Braremex.Module.Purchasing.Application
{
    public class CarryForwardService : ICarryForwardService
    {
        private readonly IPurchasingDocumentService _purchasingDocumentService;
        private readonly ISalesLocationService _salesLocationService;

        public CarryForwardService(IPurchasingDocumentService purchasingDocumentService, ISalesLocationService salesLocationService)
        {
            _purchasingDocumentService = purchasingDocumentService ?? throw new ArgumentNullException(nameof(purchasingDocumentService));
            _salesLocationService = salesLocationService ?? throw new ArgumentNullException(nameof(salesLocationService));
        }

        public CarryForwardDetails CalculateCarryForwardDetails(List<PurchasingDetailLine> detailLines)
        {
            if (detailLines == null)
            {
                throw new ArgumentNullException(nameof(detailLines));
            }

            // Tomorrow is the required date kept when no single parent is found.
            CarryForwardDetails carryForwardDetails = new CarryForwardDetails
            {
                RequiredDate = DateTime.Now.AddDays(1)
            };

            var documentIdGroups = detailLines.Where(x => x.DocumentId > 0).GroupBy(x => x.DocumentId);

            // Only one distinct parent carries its details over; an empty list or mixed parents
            // return just the defaults.
            if (documentIdGroups.Count() == 1)
            {
                var parentDocument = _purchasingDocumentService.Load(documentIdGroups.First().Key);

                if (!String.IsNullOrEmpty(parentDocument?.LocationCode))
                {
                    carryForwardDetails.DeliveryLocation = _salesLocationService.Load(parentDocument?.LocationCode);
                }

                // If the parent loads as null, every copied field becomes null, RequiredDate
                // included, replacing tomorrow's default.
                carryForwardDetails.Reference   = parentDocument?.SourceReference;
                carryForwardDetails.RequiredDate = parentDocument?.RequiredDate;
                carryForwardDetails.UserField1   = parentDocument?.UserField1;
                carryForwardDetails.UserField2   = parentDocument?.UserField2;
                carryForwardDetails.UserField3   = parentDocument?.UserField3;
                carryForwardDetails.Comment      = parentDocument?.Comment;
            }

            return carryForwardDetails;
        }

        public void Dispose()
        {
            _purchasingDocumentService?.Dispose();
            _salesLocationService?.Dispose();
        }
    }
}
