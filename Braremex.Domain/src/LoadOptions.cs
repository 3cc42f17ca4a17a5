/*
 * Describes how to load a list: paging limit and offset, filter, order, security filter, and
 * whether to load indices. Three factory methods give presets that differ only in their security
 * filter.
 */
using Braremex.Domain.Common;

namespace Braremex.Domain
{
    public class LoadOptions
    {
        public int Limit { get; set; }

        public int Offset { get; set; }

        public string Filter { get; set; }

        public string Order { get; set; }

        public SecurityFilters SecurityFilter { get; set; }

        public bool LoadIndices { get; set; }

        /// <summary>
        /// Each preset has an empty filter and the literal order "1". Limit and Offset stay 0 and
        /// LoadIndices stays false, so callers set paging themselves.
        /// </summary>
        public static LoadOptions ViewOnly()
        {
            return new LoadOptions
            {
                Filter = string.Empty,
                Order = "1",
                SecurityFilter = SecurityFilters.ViewOnly
            };
        }

        public static LoadOptions ViewAndModifyOnly()
        {
            return new LoadOptions
            {
                Filter = string.Empty,
                Order = "1",
                SecurityFilter = SecurityFilters.ViewAndModifyOnly
            };
        }

        public static LoadOptions PostOnly()
        {
            return new LoadOptions
            {
                Filter = string.Empty,
                Order = "1",
                SecurityFilter = SecurityFilters.PostOnly
            };
        }
    }
}
