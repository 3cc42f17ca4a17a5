/*
 * Records an event with date, module, user, category, subcategory, optional parent id or key, and
 * a data payload.
 */
using Newtonsoft.Json;
using System;

namespace Braremex.Domain
{
    public class FrameworkEvent
    {
        public int Id { get; set; }

        public DateTime Date { get; set; }

        public string ModuleName { get; set; }

        public string UserId { get; set; }

        public string Category { get; set; }

        public string SubCategory { get; set; }

        public int? ParentId { get; set; }

        public string ParentKey { get; set; }

        public object Data { get; set; }

        /// <summary>
        /// Json.NET skips this text form on both write and read, while Data is serialised as it is.
        /// </summary>
        [JsonIgnore]
        public string DataString { get; set; }
    }
}
