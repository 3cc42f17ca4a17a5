using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Braremex.Domain.Common
{
	/// <summary>
	/// Defines the userfield data types.
	/// </summary>
	[JsonConverter(typeof(StringEnumConverter))]
	public enum UserfieldTypes
	{
		/// <summary>
		/// No valid type defined.
		/// </summary>
		/// <remarks>
		/// This value is invalid.
		/// It is provided to allow type checking against undetermined values (e.g. after attempting a parse operation).
		/// </remarks>
		Unknown = 0,

		/// <summary>
		/// A text field.
		/// </summary>
		Text = 1,

		/// <summary>
		/// A date field.
		/// </summary>
		Date = 2,

		/// <summary>
		/// A integer field.
		/// </summary>
		Integer = 3,

		/// <summary>
		/// A decimal field.
		/// </summary>
		Decimal = 4,

		/// <summary>
		/// A keylist key field.
		/// </summary>
		KeyListKey = 5,

		/// <summary>
		/// Continues implicitly from 5, so YesNo is 6 and BudgetCode is 11; inserting a member
		/// before these shifts every later stored value.
		/// </summary>
		YesNo,

		AccountFromLedger,

		NominalFromLedger,

		Nominal,

		Ledger,

		BudgetCode
	}
}
