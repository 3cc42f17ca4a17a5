namespace Braremex.Domain.Constants
{
	/// <summary>
	/// Contains registry value name constants.
	/// </summary>
	public static class RegistryKeys
	{
		/// <summary>
		/// Address.
		/// </summary>
		public const string Address = "Address";

		/// <summary>
		/// Max buffer size.
		/// </summary>
		public const string MaxBufferSize = "MaxBufferSize";

		/// <summary>
		/// Max received message size.
		/// </summary>
		public const string MaxReceivedMessageSize = "MaxReceivedMessageSize";

		/// <summary>
		/// The SQL server name to connect to.
		/// </summary>
		public const string ServerName = "ServerName";

		/// <summary>
		/// Verbose mode.
		/// </summary>
		public const string VerboseMode = "VerboseMode";

		/// <summary>
		/// Consumer keys.
		/// </summary>
		public const string ConsumerKeys = "ConsumerKeys";

		/// <summary>
		/// DocumentationEnabled
		/// </summary>
		public const string EnableDocumentation = "EnableDocumentation";

		/// <summary>
		/// The registry value for this company's Customer code.
		/// </summary>
		public const string CustomerCode = "CustomerCode";
	}
}
