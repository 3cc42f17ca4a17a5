/*
 * Posting destinations numbered 1 to 4, leaving the default value 0 unnamed; JSON uses names.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Braremex.Domain.Common
{
	[JsonConverter(typeof(StringEnumConverter))]
	public enum PostingDestinations
	{
		Books = 1,

		Hold,

		Register,

		Template
	}
}
