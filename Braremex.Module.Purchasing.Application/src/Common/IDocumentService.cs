/*
 * Declares copying a purchasing document; unlike most services here it is not disposable.
 */
using Braremex.Domain.Accounting;
using Braremex.Module.Purchasing.Domain;

namespace Braremex.Module.Purchasing.Application.Common
{
    public interface IDocumentService
    {
        CopyDocumentResponse CopyDocument(PurchasingDocument document);
    }
}
