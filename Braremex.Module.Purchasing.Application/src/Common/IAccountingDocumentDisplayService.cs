/*
 * Declares loading an accounting document by type and number, and finding the one linked to an
 * invoice.
 */
using System;
using Braremex.Module.Purchasing.Domain;

namespace Braremex.Module.Purchasing.Application.Common
{
    public interface IAccountingDocumentDisplayService : IDisposable
    {
        AccountingDocumentResponse LoadAccountingDocument(string documentType, int documentNumber);
        int LoadLinkedAccountingDocumentId(int invoiceId);
    }
}
