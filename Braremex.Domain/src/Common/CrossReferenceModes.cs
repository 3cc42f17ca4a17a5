/*
 * Three cross-reference modes, numbered 0 to 2 and serialized to JSON by name.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Braremex.Domain.Common
{
	[JsonConverter(typeof(StringEnumConverter))]
	public enum CrossReferenceModes
	{
		Normal,
		None,
		Explicit
	}
}
