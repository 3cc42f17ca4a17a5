using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Braremex.Domain.Common
{
	/// <summary>
	/// JSON carries the member name rather than the number.
	/// </summary>
	[JsonConverter(typeof(StringEnumConverter))]
	public enum ReversePostingOptions
	{
		/// <summary>
		/// Posts a regular document
		/// </summary>
		Off = 0,

		/// <summary>
		/// Books a reversal document
		/// </summary>
		Reverse = 1,

		/// <summary>
		/// Books a reversal document with the allocations against the original document
		/// </summary>
		ReverseAndAllocate = 2
	}
}
