/*
 * Holds one task entry for a user: the user's string Id, a date, text and a hyperlink, at
 * FieldIndex positions 0 to 4.
 */
using System;
using Braremex.Domain.Attributes;

namespace Braremex.Domain.Accounting
{
	public class Task
	{
        [FieldIndex(0)]
        public int Id { get; set; }

        [FieldIndex(1)]
        public string UserId { get; set; }

		[FieldIndex(2)]
        public DateTime TaskDate { get; set; }

        [FieldIndex(3)]
        public string Text { get; set; }

        [FieldIndex(4)]
        public string Hyperlink { get; set; }
    }
}
