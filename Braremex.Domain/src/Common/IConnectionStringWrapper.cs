namespace Braremex.Domain.Common
{
	/// <summary>
	/// Defines a property that can describe a Sage Intelligent Data Provider connection string.
	/// </summary>
	public interface IConnectionStringWrapper
	{
		/// <summary>
		/// Gets a Sage Intelligent Data Provider connection string instance.
		/// </summary>
		string ConnectionString { get; }

		/// <summary>
		/// Returns the server part of the connection, as a separate value from ConnectionString.
		/// </summary>
		string GetServer();
	}
}
