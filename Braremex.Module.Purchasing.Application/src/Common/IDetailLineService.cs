/*
 * Declares a disposable service for detail line links, analysis fields and write-offs.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Braremex.Domain.Accounting;
using Braremex.Module.Purchasing.Domain;

namespace Braremex.Module.Purchasing.Application.Common
{
    public interface IDetailLineService : IDisposable
    {
        List<DetailLinks> LoadLinks(int refNumber);
        List<DetailLineAnalysisField> GetAnalysisFields(string nominalCode, bool isAccountingDocument, int? previousDetailLineId = null);
        List<DocumentDetailLineAnalysisFields> GetAllAnalysisFields(List<int> ids);
        /// <summary>
        /// Task&lt;T&gt; is the generic type from System.Threading.Tasks; the project's Task alias
        /// names only the non-generic one.
        /// </summary>
        Task<PurchasingDocument> WriteOffDetailLines(WriteOffRequest writeOffRequest);
    }
}
