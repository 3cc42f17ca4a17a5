using System.Collections.Generic;
using Braremex.Domain;
using Braremex.Domain.Headers;

namespace Braremex.Application.Common.Accounting
{
    /// <summary>
    /// Contract of KeyListKeyService: service for the keys inside key lists.
    /// </summary>
    public interface IKeyListKeyService : IBusinessObjectServiceBase
    {
        List<KeyListKeyHeader> LoadHeaders();
        List<KeyListKeyHeader> LoadHeaders(LoadOptions options);
    }
}
