/*
 * Reads named settings for the session's company from the data context and can convert a setting's
 * text to a requested type.
 */
using Braremex.Application.Common;
using Braremex.Common;
using Braremex.Data.Common;
using Braremex.Domain;
using Braremex.Domain.Exceptions;
using System;
using System.Linq;

namespace Braremex.Application
{
    public class DatabaseSettingsService : IDatabaseSettingsService
    {
        private readonly Session _session;
        private readonly IStandardDataContext _dataContext;
        private readonly Log _log = Log.CreateFor<DatabaseSettingsService>();

        public DatabaseSettingsService(Session session, IStandardDataContext dataContext)
        {
            _session    = session     ?? throw new ArgumentNullException(nameof(session));
            _dataContext = dataContext ?? throw new ArgumentNullException(nameof(dataContext));
        }
        
        public string GetSettingValue(string settingClass, string settingKey)
        {
            if (String.IsNullOrWhiteSpace(settingClass)) { throw new EmptyArgumentException(nameof(settingClass)); }
            if (String.IsNullOrWhiteSpace(settingKey)) { throw new EmptyArgumentException(nameof(settingKey)); }
            
            // SingleOrDefault returns null when nothing matches and throws when more than one row
            // has the same class, key and company.
            var setting = _dataContext.DatabaseSettings.AsQueryable().SingleOrDefault(x => x.SettingClass == settingClass && x.Key == settingKey && x.CompanyCode == _session.CompanyCode);

            // A missing setting is reported as an error rather than returned as null.
            if (setting == null) { throw new FrameworkException($"A setting with the class '{settingClass}' and a key of '{settingKey}' could not be found."); }

            return setting.Value;
        }
        
        public T GetSettingValueAs<T>(string settingClass, string settingKey)
        {
            var settingValue = GetSettingValue(settingClass, settingKey);

            try
            {
                // Convert.ChangeType turns the stored text into T, so "30" read as int gives 30.
                // Text that cannot be converted, such as "abc" read as int, lands in the catch
                // below and is rethrown with the value and type name.
                return (T)Convert.ChangeType(settingValue, typeof(T));
            }
            catch (Exception ex)
            {
                throw new FrameworkException($"An error occurred attempting to convert the value '{settingValue}' to the type '{typeof(T).Name}'", ex);
            }
        }
    }
}
