using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Braremex.Domain.Common
{
	/// <summary>
	/// Common property values - defines the date context for period calcs.
	/// </summary>
	[JsonConverter(typeof(StringEnumConverter))]
	public enum DefaultPeriodMethods
	{
		/// <summary>
		/// Implicit values are 0 and 1; JSON carries the names.
		/// </summary>
		BasedOnDocumentDate,

		CurrentPeriod
	}
}
