namespace Braremex.Domain.Common
{
	/// <summary>
	/// Describes the a userfield's set membership.
	/// </summary>
	/// <remarks>This enumeration has <see cref="System.FlagsAttribute"/> nature.</remarks>
	[System.Flags]
	public enum UserfieldSetMembership
	{
		/// <summary>
		/// Flags combine bitwise; RegularSet | PurchasingGlobalSet is 5.
		/// </summary>
		None = 0,

		RegularSet = 1 << 0,

		AccountingGlobalSet = 1 << 1,

		/// <summary>
		/// The next member would be 1 &lt;&lt; 3, which is 8.
		/// </summary>
		PurchasingGlobalSet = 1 << 2
	}
}
