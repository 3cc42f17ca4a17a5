namespace Braremex.Application.Common
{
    /// <summary>
    /// Contract of ConnectionStringService: turns a server name into a connection string through the
    /// system object.
    /// </summary>
    public interface IConnectionStringService
    {
        string CreateConnectionString(string serverName);
    }
}
