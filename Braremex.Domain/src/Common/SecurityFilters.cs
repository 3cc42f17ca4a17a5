namespace Braremex.Domain.Common
{
	/// <summary>
	/// Value 1 is not used; stored values are 0, 2 and 3 only.
	/// </summary>
	public enum SecurityFilters
	{
		/// <summary>
		/// Records can only be viewed
		/// </summary>
		ViewOnly = 0,

		/// <summary>
		/// Records can be viewed and modified
		/// </summary>
		ViewAndModifyOnly = 2,

		/// <summary>
		/// Records can only be posted
		/// </summary>
		PostOnly = 3,

		/// <summary>
		/// No security filter; the names below are the ones the services use for the same values.
		/// </summary>
		None = 1,
		IgnoreSuspended = 4,
		AdHocQuery = ViewOnly, View = ViewOnly, ApplySecurityWithView = ViewOnly, Default = ViewOnly, Normal = ViewOnly, Usergroup = ViewOnly,
		IssueQuery = ViewAndModifyOnly, ChangeOnly = ViewAndModifyOnly,
		DocumentPosting = PostOnly, CreatableTypes = PostOnly,
		SkipSecurity = None, Any = None
	}
}
