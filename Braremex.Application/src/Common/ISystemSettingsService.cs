namespace Braremex.Application.Common
{
    /// <summary>
    /// Contract of SystemSettingsService: looks up settings from the system data context; user lookups
    /// are scoped to the user of the injected session.
    /// </summary>
    public interface ISystemSettingsService
    {
    }
}
