/*
 * Describes what may be done with one document type: the statuses available for it and whether
 * creation, amendment and allocation are allowed.
 */
namespace Braremex.Module.Purchasing.Domain
{
    using System.Collections.Generic;

    public class DocumentAccess
    {
        public string DocumentType { get; set; }

        public List<string> AvailableStatusList { get; set; }

        public bool Creatable { get; set; }

        public bool Amendable { get; set; }

        public bool AllowAllocation { get; set; }
    }
}
