/*
 * Tax code lookups that give the full list, the default code, and the name and rate for a given
 * code.
 */
using System.Collections.Generic;
using Braremex.Domain.Accounting;

namespace Braremex.Application.Common.Accounting
{
    /// <summary>
    /// Contract of TaxCodeService.
    /// </summary>
    public interface ITaxCodeService : IBusinessObjectServiceBase
    {
        List<TaxCode> Codes();
        string DefaultCode();
        string Name(string taxCode);
        decimal Rate(string taxCode);
    }
}
