/*
 * Currency sources are numbered from 1, so the default value 0 matches no member; JSON uses names.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Braremex.Domain.Common
{
	[JsonConverter(typeof(StringEnumConverter))]
	public enum DocumentCurrencySources
	{
		DocumentType = 1,
		SetCurrency,
		None
	}
}
