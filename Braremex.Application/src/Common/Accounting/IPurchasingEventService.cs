using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Braremex.Domain.Accounting;

namespace Braremex.Application.Common.Accounting
{
    /// <summary>
    /// Contract of PurchasingEventService: event service that writes purchasing events straight through
    /// the data context and reads them back only for documents and lines the restricted queries expose.
    /// </summary>
    public interface IPurchasingEventService : IBusinessObjectServiceBase
    {
        String LoadUserForDocument(int documentId);
        List<PurchasingEvent> LoadAllForDocument(int documentId);
        List<PurchasingEvent> LoadAllForDetail(int detailId);
        Task<PurchasingEvent> Add(PurchasingEvent purchasingEvent);
    }
}
