namespace Braremex.Domain.Common
{
	/// <summary>
	/// Defines the Opera 3 Ledger / Subledger types.
	/// </summary>
	public enum LedgerType
	{
		/// <summary>
		/// Values are character codes; VatMultiple and VatSingle use the same letters as in
		/// IndexTypes.
		/// </summary>
		Asset = 'A',

		SubContract = 'C',

		Purchase = 'P',

		Sales = 'S',

		VatMultiple = 'T',

		VatSingle = 'X',

		Analysis = 'Y'
	}
}
