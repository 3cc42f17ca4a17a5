namespace Braremex.Domain.Accounting
{
	/// <summary>
	/// Represents TaxCode record in RWKeyList table
	/// </summary>
	public class TaxCode
	{
		/// <summary>
		/// Code, Title and Rate have no FieldIndex, so they are not mapped by position.
		/// </summary>
		public string Code { get; set; }

		public string Title { get; set; }

		public decimal Rate { get; set; }
	}
}
