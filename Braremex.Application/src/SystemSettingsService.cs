/*
 * Reads setting values from the SystemSettings table of the injected data context, either global
 * rows or rows owned by the current session's user. Each lookup matches class and key exactly and
 * throws FrameworkException when no row exists. The generic variants read the text value and
 * convert it with Convert.ChangeType, wrapping any conversion failure.
 */
using System;
using System.Linq;

using Braremex.Domain;
using Braremex.Domain.Exceptions;

namespace Braremex.Application
{
    using Common;

    using Data.Common;

    using Log = Braremex.Common.Log;

    public class SystemSettingsService : ISystemSettingsService
    {
        /// <summary>
        /// Fixed for the life of this instance. When RequestResolver builds this service, it is the
        /// request's session, so user settings belong to that session's user.
        /// </summary>
        private readonly Session _session;
        private readonly IMelretixSystemDataContext _dataContext;
        private readonly Log _log = Log.CreateFor<SystemSettingsService>();

        public SystemSettingsService(Session session, IMelretixSystemDataContext dataContext)
        {
            _session = session ?? throw new ArgumentNullException("session");
            _dataContext = dataContext ?? throw new ArgumentNullException("dataContext");
        }

        public string GetGlobalSettingValue(string settingClass, string settingKey)
        {
            if (string.IsNullOrWhiteSpace(settingClass))
            {
                throw new EmptyArgumentException("settingClass");
            }
            if (string.IsNullOrWhiteSpace(settingKey))
            {
                throw new EmptyArgumentException("settingKey");
            }

            // SingleOrDefault throws if more than one row matches. Only rows with an empty UserId
            // are global.
            SystemSetting setting = _dataContext.SystemSettings.AsQueryable().SingleOrDefault(x => x.SettingClass == settingClass && x.Key == settingKey && x.UserId == string.Empty);
            if (setting == null)
            {
                throw new FrameworkException("A setting with the class '" + settingClass + "' and a key of '" + settingKey + "' could not be found.");
            }

            return setting.Value;
        }

        /// <summary>
        /// For example, "30" read as int gives 30, while "abc" fails; the FrameworkException then
        /// wraps an exception naming the value and type, which in turn wraps the original error.
        /// </summary>
        public T GetGlobalSettingValueAs<T>(string settingClass, string settingKey)
        {
            string setting = GetGlobalSettingValue(settingClass, settingKey);

            try
            {
                return (T) Convert.ChangeType(setting, typeof(T));
            }
            catch (Exception e)
            {
                Exception exception = new Exception("An error occurred attempting to convert the value '" + setting + "' to the type '" + typeof(T).Name + "'", e);
                throw new FrameworkException("Failed to load global setting.", exception);
            }
        }

        /// <summary>
        /// There is no fallback to the global row: a missing user row throws even when a global
        /// value exists.
        /// </summary>
        public string GetUserSettingValue(string settingClass, string settingKey)
        {
            if (string.IsNullOrWhiteSpace(settingClass))
            {
                throw new EmptyArgumentException("settingClass");
            }
            if (string.IsNullOrWhiteSpace(settingKey))
            {
                throw new EmptyArgumentException("settingKey");
            }

            // If the session's UserId is empty, this matches the global rows instead.
            SystemSetting setting = _dataContext.SystemSettings.AsQueryable().SingleOrDefault(x => x.SettingClass == settingClass && x.Key == settingKey && x.UserId == _session.UserId);
            if (setting == null)
            {
                throw new FrameworkException("A setting with the class '" + settingClass + "' and a key of '" + settingKey + "' could not be found.");
            }
            
            return setting.Value;
        }

        public T GetUserSettingValueAs<T>(string settingClass, string settingKey)
        {
            string setting = GetUserSettingValue(settingClass, settingKey);

            try
            {
                // A null stored value converts to null for reference types and fails for value
                // types such as int.
                return (T)Convert.ChangeType(setting, typeof(T));
            }
            catch(Exception e)
            {
                Exception exception = new Exception("An error occurred attempting to convert the value '" + setting + "' to the type '" + typeof(T).Name + "'", e);
                throw new FrameworkException("Failed to load user setting.", exception);
            }
        }
    }
}
