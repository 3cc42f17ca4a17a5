namespace Braremex.Application.Common
{
    /// <summary>
    /// Contract of FrameworkService.
    /// </summary>
    public interface IFrameworkService
    {
        string GetCurrentVersion();
    }
}
