/*
 * Each index type's value is the character code of its letter, so AllNominals ('N') equals 78.
 * Casting a stored one-letter code to this enum picks the matching member, and a letter not listed
 * yields an unnamed value.
 */
namespace Braremex.Domain.Common
{
	/// <summary>
	/// Relevant index types.
	/// </summary>
	public enum IndexTypes
	{
		AllNominals = 'N',

		AllLedgers = 'L',

		AllAccounts = 'Z',

		SpecificLedger = 'C',

		SalesLedgers = 'S',

		PurchaseLedgers = 'P',

		AssetLedgers = 'A',

		AnalysisLedgers = 'Y',

		VatMultiple = 'T',

		VatSingle = 'X'
	}
}
