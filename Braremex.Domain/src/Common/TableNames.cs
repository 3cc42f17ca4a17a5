namespace Braremex.Domain.Common
{
	/// <summary>
	/// Defines the standard Opera 3 database table names.
	/// </summary>
	public enum TableNames
	{
		/// <summary>
		/// The main document master table.
		/// </summary>
		Documents,

		/// <summary>
		/// The primary document line database table.
		/// </summary>
		Details,

		/// <summary>
		/// The document type database table.
		/// </summary>
		DocumentType,

		/// <summary>
		/// The document type range database table.
		/// </summary>
		DocumentTypeRanges,

		/// <summary>
		/// The stock types database table.
		/// </summary>
		StockTypes,

		/// <summary>
		/// The stock items database table.
		/// </summary>
		StockItems,

		/// <summary>
		/// The stock locations database table.
		/// </summary>
		Locations,

		/// <summary>
		/// The stock contacts database table.
		/// </summary>
		Contacts,

		/// <summary>
		/// The primary document reference database table.
		/// </summary>
		DocumentDetailRefs,

		/// <summary>
		/// The main document hold master table.
		/// </summary>
		HoldDocuments,

		/// <summary>
		/// The primary document hold line database table.
		/// </summary>
		HoldDetails,

		/// <summary>
		/// The main document line's analysis values table.
		/// </summary>
		DetailAnalysisValues,

		/// <summary>
		/// The main document hold line's analysis values table.
		/// </summary>
		HoldDetailAnalysisValues
	}
}
