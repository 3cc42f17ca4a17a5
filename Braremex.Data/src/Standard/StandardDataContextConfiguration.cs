namespace Braremex.Data.Standard
{
  using System.Data.Entity;

  /// <summary>
  /// Provides data context configurations to assist when running health checks
  /// and for general purpose mapping of properites between Xfw and the database.
  /// </summary>
  public class StandardDataContextConfiguration : DbConfiguration
  {
    /// <summary>
    /// Every context that uses this DbConfiguration goes through the NVarcharConverterInterceptor,
    /// which is registered once for the whole application domain.
    /// </summary>
    public StandardDataContextConfiguration()
    {
      AddInterceptor(new NVarcharConverterInterceptor());
    }
  }
}
