/*
 * One module's licence entry: a name, a nullable expiry date, a named user count and a list of
 * named users.
 */
using System;
using System.Collections.Generic;

namespace Braremex.Domain.Licencing
{
    public class ModuleLicence
    {
        public string ModuleName { get; set; }
        public DateTime? ExpiryDate { get; set; }
        public int NamedUserCount { get; set; }
        public List<string> NamedUsers { get; set; }
    }
}
