/*
 * Declares asynchronous invoice posting and carrying attachments forward from a purchasing
 * document id to an accounting document id.
 */
using System;
using System.Threading.Tasks;
using Braremex.Module.Purchasing.Domain;

namespace Braremex.Module.Purchasing.Application.Common
{
    public interface IInvoiceService : IDisposable
    {
        Task<PostedInvoiceResponse> PostInvoice(InvoicePostRequest request);
        Task CarryForwardAttachments(int purchasingDocumentId, int accountingDocumentId);
    }
}
