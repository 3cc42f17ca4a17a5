/*
 * Names the kind of record an attachment belongs to, stored in one byte from Undefined at 0 to
 * StockType at 8 and written to JSON by name.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Braremex.Domain.Common
{
	/// <summary>
	/// Data structure of stored attachment IDs.
	/// </summary>
	[JsonConverter(typeof(StringEnumConverter))]
	public enum AttachmentTypes : byte
	{
		Undefined,

		Nominal,

		Account,

		Budget,

		AccountingDocument,

		PurchasingDocument,

		SalesDocument,

		CompanyBackgroundImage,

	    StockType,

	    /// <summary>
	    /// Document is an alias with value 4, so it compares equal to AccountingDocument.
	    /// </summary>
	    Document = AccountingDocument,
	}
}
