/*
 * Actions for an absent mandatory userfield, written to JSON by name; the default value 0 is
 * ForceToRegister, and MinusOne holds -1.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Braremex.Domain.Common
{
	[JsonConverter(typeof(StringEnumConverter))]
	public enum MissingMandatoryUserfieldActions
	{
		ForceToRegister         = 0,
		RaiseError              = 1,
		Ignore                  = 2,
		MinusOne                = -1
	}
}
