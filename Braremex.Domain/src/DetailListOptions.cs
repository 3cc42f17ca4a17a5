/*
 * Selects details by a list of ids, with an order string, a FromHold flag and a security filter.
 */
using Braremex.Domain.Common;
using System.Collections.Generic;

namespace Braremex.Domain
{
    public class DetailListOptions
    {
        public List<int> DetailIds { get; set; }

        public string Order { get; set; }

        public bool FromHold { get; set; }

        public SecurityFilters SecurityFilter { get; set; }
    }
}
