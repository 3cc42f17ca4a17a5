/*
 * Pairs a product context with an account identity. The constructor throws on null for either, so
 * both properties are always set on a built instance.
 */
using System;

namespace BRAROZO.Online.Services.GainsightClient.Models
{
    public class GainsightResponse
    {
        public GainsightResponse(GlobalContext globalContext, AccountIdentity accountIdentity)
        {
            GlobalContext = globalContext ?? throw new ArgumentNullException(nameof(globalContext));
            AccountIdentity = accountIdentity ?? throw new ArgumentNullException(nameof(accountIdentity));
        }

        public GlobalContext GlobalContext { get; }

        public AccountIdentity AccountIdentity { get; }
    }
}
