using System;
using System.Collections.Generic;
using System.Linq;
using Braremex.Domain.Accounting;

namespace Braremex.Module.Purchasing.Application
{
    public partial class AccountingDocumentDisplayService
    {
        /// <summary>
        /// The document's detail lines in reference order, so the control line comes first; each is
        /// marked true when it posts to the parameter (tax) nominal.
        /// </summary>
        private List<Tuple<bool, AccountingDetailLine>> LoadDetailLines(int documentId)
        {
            var taxNominal = LoadParameterNominal();
            return _standardDataContext.AccountingDetailLines.AsQueryable()
                .Where(x => x.DocumentId == documentId)
                .OrderBy(x => x.ReferenceNumber)
                .ToList()
                .Select(x => Tuple.Create(taxNominal != null && x.NominalCode == taxNominal, x))
                .ToList();
        }

        /// <summary>
        /// The accounting document whose detail lines the invoice's lines are linked to, through the
        /// links made when the invoice was posted; zero when there is none.
        /// </summary>
        public int LoadLinkedAccountingDocumentId(int invoiceId)
        {
            var sourceReferences = _standardDataContext.PurchasingDetailLines.AsQueryable()
                .Where(x => x.DocumentId == invoiceId)
                .Select(x => x.ReferenceNumber);
            var targetReferences = _standardDataContext.PurchasingDetailLinks.AsQueryable()
                .Where(x => sourceReferences.Contains(x.SourceReferenceNumber))
                .Select(x => x.TargetReferenceNumber);
            return _standardDataContext.AccountingDetailLines.AsQueryable()
                .Where(x => targetReferences.Contains(x.ReferenceNumber))
                .Select(x => x.DocumentId)
                .FirstOrDefault();
        }
    }
}
