namespace Braremex.Application.Common.Accounting
{
    /// <summary>
    /// Contract of NominalIndexService: reads attachments through the data context, but every write
    /// goes through the nominal business object and is saved via UpdateData on the parent nominal.
    /// </summary>
    public interface INominalIndexService : IBusinessObjectServiceBase
    {
    }
}
