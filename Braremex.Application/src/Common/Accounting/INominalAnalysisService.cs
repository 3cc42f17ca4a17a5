namespace Braremex.Application.Common.Accounting
{
    /// <summary>
    /// Contract of NominalAnalysisService: reads go through the data context with company filtering;
    /// writes, deletes and validation go through the business object.
    /// </summary>
    public interface INominalAnalysisService : IBusinessObjectServiceBase
    {
    }
}
