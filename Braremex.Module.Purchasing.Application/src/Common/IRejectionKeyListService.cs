/*
 * Declares a disposable service that loads the rejection key list as key headers.
 */
using System;
using System.Collections.Generic;
using Braremex.Domain.Headers;

namespace Braremex.Module.Purchasing.Application.Common
{
    public interface IRejectionKeyListService : IDisposable
    {
        List<KeyListKeyHeader> LoadRejectionKeyListKeys();
    }
}
