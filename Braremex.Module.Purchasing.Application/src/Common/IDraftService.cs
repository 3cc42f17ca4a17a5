/*
 * Declares loading, saving and deleting a purchasing draft, keyed by document type for load and
 * delete.
 */
using System;
using Braremex.Module.Purchasing.Domain;

namespace Braremex.Module.Purchasing.Application.Common
{
    public interface IDraftService : IDisposable
    {
        PurchasingDraft Load(string documentType);
        void Save(PurchasingDraft purchasingDraft);
        void Delete(string documentType);
    }
}
