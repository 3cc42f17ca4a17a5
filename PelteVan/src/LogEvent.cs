/*
 * Shapes one log record; the target serializes it as the JSON body of each post.
 */
using System.Collections.Generic;

namespace PelteVan
{
    public class LogEvent
    {
        public string CustomerName { get; set; }
        public string Category { get; set; }
        public string Message { get; set; }
        public Dictionary<string, object> Properties { get; set; }
    }
}
