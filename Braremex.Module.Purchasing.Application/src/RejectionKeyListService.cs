/*
 * Loads the key list entries offered as rejection reasons. It reads the DAF_REASON user field
 * definition, takes the key list code set on it, and asks the key list service for headers
 * filtered on that code. The service throws FrameworkException if the definition is absent or has
 * no key list code.
 */
using System;
using System.Collections.Generic;
using Braremex.Application.Common.Accounting;
using Braremex.Domain;
using Braremex.Domain.Exceptions;
using Braremex.Domain.Headers;
using Braremex.Module.Purchasing.Application.Common;

namespace Braremex.Module.Purchasing.Application
{
    public class RejectionKeyListService:IRejectionKeyListService
    {
        private const string ReasonKeyList = "DAF_REASON";
        private readonly IUserfieldDefinitionService _userfieldDefinitionService;
        private readonly IKeyListKeyService _keyListKeyService;
        public RejectionKeyListService(IUserfieldDefinitionService userfieldService, IKeyListKeyService keyListKeyService)
        {
            if (userfieldService == null)
            {
                throw new ArgumentNullException(nameof(userfieldService));
            }

            if (keyListKeyService == null)
            {
                throw new ArgumentNullException(nameof(keyListKeyService));
            }
            _userfieldDefinitionService = userfieldService;
            _keyListKeyService = keyListKeyService;
        }
        
        public List<KeyListKeyHeader> LoadRejectionKeyListKeys()
        {
            var definition = _userfieldDefinitionService.Load(ReasonKeyList);
            if (definition == null)
            {
                throw new FrameworkException($"Userfield definition for '{ReasonKeyList}' could not be loaded");
            }

            // A null or empty code would give a filter that cannot name a key list, so it is
            // rejected before any headers are loaded.
            if (string.IsNullOrEmpty(definition.KeyListCode))
            {
                throw new FrameworkException($"Userfield definition for : '{ReasonKeyList}' does not have a Key List Code");
            }
            
            // The code is quoted into a filter expression, so a code of REJ becomes
            // KeyListCode=="REJ".
            return _keyListKeyService.LoadHeaders(new LoadOptions{ Filter = "KeyListCode==\"" + definition.KeyListCode + "\""});
        }

        /// <summary>
        /// Disposes both injected services, so they must not be shared with code that outlives this
        /// service.
        /// </summary>
        public void Dispose()
        {
            _userfieldDefinitionService?.Dispose();
            _keyListKeyService?.Dispose();
        }
    }
}
