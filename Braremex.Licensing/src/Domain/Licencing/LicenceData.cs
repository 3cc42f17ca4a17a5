/*
 * Holds one licence's customer code, server name, per-module licences and key expiry date as plain
 * settable properties.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Braremex.Domain.Licencing
{
    public class LicenceData
    {
        public string CustomerCode { get; set; }
        public string ServerName { get; set; }
        public List<ModuleLicence> Modules { get; set; }

        public DateTime KeyExpiryDate { get; set; }
    }
}
