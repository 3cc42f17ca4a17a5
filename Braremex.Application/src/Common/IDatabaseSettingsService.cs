namespace Braremex.Application.Common
{
    /// <summary>
    /// Contract of DatabaseSettingsService.
    /// </summary>
    public interface IDatabaseSettingsService
    {
    }
}
