/*
 * Holds a comment's id and text, which other records embed through a Comment property.
 */
using Braremex.Domain.Attributes;
using Newtonsoft.Json;

namespace Braremex.Domain.Accounting
{
    public class Comment
    {
        [FieldIndex(0)]
        public int Id { get; set; }

        [FieldIndex(1)]
        public string Text { get; set; }
    }
}
