/*
 * Validation outcomes numbered 0 to 2, with Ok as the default value; serialized to JSON by name.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Braremex.Domain.Common
{
	[JsonConverter(typeof(StringEnumConverter))]
	public enum ValidationResultOutcomes
	{
		Ok = 0,
		RecoverableError = 1,
		FatalError = 2
	}
}
