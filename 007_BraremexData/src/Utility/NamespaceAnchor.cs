namespace Braremex.Data.Utility
{
    /// <summary>
    /// Keeps the namespace Braremex.Data.Utility in this assembly: 005's AccountingDocumentTypeService
    /// imports it, but none of the helpers it held is called by the given code.
    /// </summary>
    internal static class NamespaceAnchor
    {
    }
}
