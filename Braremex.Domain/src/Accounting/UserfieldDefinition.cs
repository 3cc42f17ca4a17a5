using System.Collections.Generic;
using Braremex.Domain.Attributes;
using Braremex.Domain.Common;
using Newtonsoft.Json;

namespace Braremex.Domain.Accounting
{
	/// <summary>
	/// A primary userfield/global userfield specification
	/// </summary>
	public class UserfieldDefinition
	{
        [FieldIndex(0)]
        public int Id { get; set; }

        [FieldIndex(1)]
        public string Title { get; set; }
        
		/// <summary>
		/// The raw integer is stored at index 2 and kept out of JSON; DataType is serialised
		/// instead, as a name.
		/// </summary>
		[JsonIgnore]
		[FieldIndex(2)]
		public int DataTypeBacking { get; private set; }

		/// <summary>
		/// Type of data in this field
		/// </summary>
		public UserfieldTypes DataType
		{
			// The cast does not check range, so an unlisted stored integer gives an enum value
			// with no name.
			get { return (UserfieldTypes) DataTypeBacking; }
			set { DataTypeBacking = (int) value; }
		}

        [FieldIndex(3)]
        public string KeyListCode { get; set; }

        /// <summary>
        /// Reserved for future use
        /// </summary>
        [FieldIndex(4)]
        public string Description { get; set; }

        /// <summary>
        /// Nullable, so a definition may have no ledger.
        /// </summary>
        [FieldIndex(5)]
        public int? LedgerId { get; set; }

		[JsonIgnore]
		public virtual List<AccountUserfieldValue> AccountUserfieldValues { get; set; }

	}
}
