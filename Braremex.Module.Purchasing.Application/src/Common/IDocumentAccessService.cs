/*
 * Declares listing the available document types and checking a document's detail line progression.
 */
using System;
using System.Collections.Generic;
using Braremex.Module.Purchasing.Domain;

namespace Braremex.Module.Purchasing.Application.Common
{
    public interface IDocumentAccessService : IDisposable
    {
        List<DocumentAccess> AvailableDocumentTypes();
        List<int> CheckDetailLineProgression(int documentId);
    }
}
