namespace Braremex.Domain.Common
{
	/// <summary>
	/// An enumerated type defining which mode an Opera 3 instance is using.
	/// </summary>
	public enum ApplicationModes
	{
		/// <summary>
		/// The Accounting application mode.
		/// </summary>
		Accounting = 0,

		/// <summary>
		/// The Distribution application mode.
		/// </summary>
		Distribution = 1,

		/// <summary>
		/// The Sales application mode.
		/// </summary>
		Sales = 1,

		/// <summary>
		/// The Purchasing application mode.
		/// </summary>
		Purchasing = 2,

		/// <summary>
		/// The mode is not known.  This typically indicates an error has occurred.
		/// </summary>
		Unknown = 999,

		/// <summary>
		/// The modes the services and controllers set on the session.
		/// </summary>
		Standard = Accounting, Normal = Accounting, F4Distribution = Distribution, SalesOrder = Sales, PurchaseSystem = Purchasing,
		API = 3, Authorise = 4, Basic = 5, Data = 6, DEVOPS_MODE = 7, Export = 8, IntegratedManaging = 9, Json = 10, MELRETIX = 11,
		Production = 12, TaxDesignator = 13, View = 14, WindowsClient = 15
	}
}
