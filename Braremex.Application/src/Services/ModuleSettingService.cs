/*
 * Stores and retrieves module settings as JSON text. Company-wide settings live in ModuleSettings
 * and are keyed by module name and setting name; per-user settings live in UserModuleSettings and
 * are also keyed by user name. Every load and save validates the request and looks up the first
 * matching row. It then converts between the stored string and a typed value with Newtonsoft.Json,
 * using the injected contract resolver. Saves are upserts: an existing row's Value is overwritten,
 * otherwise a new row stamped with the session's company is added, and SaveChanges commits the
 * change. The current-user methods fill in the user name from the session and delegate to the
 * per-user methods.
 */
using System;
using Braremex.Common;
using Braremex.Data.Common;
using Braremex.Domain;
using Braremex.Domain.Exceptions;
using Braremex.Domain.Requests;
using Braremex.Application.Common;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using MELRETIXNetObjects;
using System.Linq;


namespace Braremex.Application.Services
{
    public class ModuleSettingService : IModuleSettingService
    {
        private readonly IPSFSession _session;
        private readonly IStandardDataContext _dataContext;
        private readonly ILicenceService _licenceService;
        private readonly IContractResolver _contractResolver;
        private readonly Log _log = Log.CreateFor<ModuleSettingService>();

        public ModuleSettingService(IPSFSession session, IContractResolver contractResolver, IStandardDataContext dataContext)
        {
            _session = session ?? throw new ArgumentNullException(nameof(session));
            _contractResolver = contractResolver ?? throw new ArgumentNullException(nameof(contractResolver));
            _dataContext = dataContext ?? throw new ArgumentNullException(nameof(dataContext));
        }

        /// <summary>
        /// Returns default(T) when no row matches or when its Value is null, empty or whitespace:
        /// null for a class type, 0 for int. Otherwise the stored JSON is deserialized into T. Any
        /// failure in the query or in deserialization, such as JSON that does not fit T, is wrapped
        /// in a FrameworkException with the original exception as its inner exception. Unlike
        /// SaveSetting, no permission check is made.
        /// </summary>
        public T LoadSetting<T>(LoadModuleSettingRequest request)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            if (string.IsNullOrWhiteSpace(request.ModuleName))
            {
                throw new EmptyArgumentException("ModuleName");
            }

            if (string.IsNullOrWhiteSpace(request.SettingName))
            {
                throw new EmptyArgumentException("SettingName");
            }

            _log.Debug($"Loading setting for module '{request.ModuleName}' with key '{request.SettingName}'");


            try
            {
                // Matches on module name and setting name only; if several rows match, the first
                // one the query returns is used.
                var setting = _dataContext.ModuleSettings.AsQueryable()
                    .FirstOrDefault(s => s.ModuleName.Equals(request.ModuleName) && s.SettingName.Equals(request.SettingName));

                var value = default(T);
                if (!string.IsNullOrWhiteSpace(setting?.Value))
                {
                    value = JsonConvert.DeserializeObject<T>(setting.Value, SerializerSettings);
                }

                return value;
            }
            catch (Exception ex)
            {
                throw new FrameworkException("Failed to load module setting.", ex);
            }
        }

        /// <summary>
        /// With object as the type, Newtonsoft.Json returns a JObject or JArray for JSON objects
        /// and arrays and a primitive for JSON scalars, so callers get untyped data.
        /// </summary>
        public object LoadSetting(LoadModuleSettingRequest request)
        {
            return LoadSetting<object>(request);
        }

        public void SaveSetting(SaveModuleSettingRequest request)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            if (string.IsNullOrWhiteSpace(request.ModuleName))
            {
                throw new EmptyArgumentException("ModuleName");
            }

            if (string.IsNullOrWhiteSpace(request.SettingName))
            {
                throw new EmptyArgumentException("SettingName");
            }

            
            // Writing shared settings is refused before anything is serialized or queried unless
            // the session user is in the admin group or is a super user.
            if (!_session.UserIsInAdminGroup && !_session.IsSuperUser)
            {
                throw new FrameworkException("This functionality is only available for admins and super users");
            }
            
            // Serialization runs outside the try block, so a value that cannot be serialized
            // throws Newtonsoft's own exception rather than a FrameworkException. A null Value is
            // stored as the JSON text null.
            var json = JsonConvert.SerializeObject(request.Value, SerializerSettings);

            var setting = _dataContext.ModuleSettings.AsQueryable()
                .FirstOrDefault(s => s.ModuleName.Equals(request.ModuleName) && s.SettingName.Equals(request.SettingName));

            // An existing row keeps its original CompanyCode; only its Value is replaced.
            if (setting != null)
            {
                setting.Value = json;
            }
            else
            {
                setting = new ModuleSetting
                {
                    ModuleName = request.ModuleName,
                    SettingName = request.SettingName,
                    CompanyCode = _session.Company,
                    Value = json
                };

                _dataContext.ModuleSettings.Add(setting);
            }

            try
            {
                // Nothing is persisted until this call, and a failure here is wrapped in a
                // FrameworkException.
                _dataContext.SaveChanges();
            }
            catch (Exception ex)
            {
                throw new FrameworkException("Failed to save changes.", ex);
            }
        }


        /// <summary>
        /// Per-user counterpart of LoadSetting, with the same empty-result and error-wrapping
        /// rules; the user name is also required.
        /// </summary>
        public T LoadSettingForUser<T>(LoadModuleSettingRequest request)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            if (string.IsNullOrWhiteSpace(request.ModuleName))
            {
                throw new EmptyArgumentException("ModuleName");
            }

            if (string.IsNullOrWhiteSpace(request.SettingName))
            {
                throw new EmptyArgumentException("SettingName");
            }

            if (string.IsNullOrWhiteSpace(request.UserName))
            {
                throw new EmptyArgumentException("UserName");
            }

            // A caller may read their own settings, but reading another user's needs admin group
            // membership or super user rights. For example, with session user A and request user
            // B, a caller with neither right gets a FrameworkException here.
            if (!request.UserName.Equals(_session.UserId) && !_session.UserIsInAdminGroup && !_session.IsSuperUser)
            {
                throw new FrameworkException("Only admins and superusers can load settings for other users");
            }

            try
            {
                _log.Debug($"Loading setting for user '{request.UserName}' as '{_session.UserId}' for module '{request.ModuleName}' with key '{request.SettingName}'");
                var setting = _dataContext.UserModuleSettings.AsQueryable()
                    .FirstOrDefault(s => s.ModuleName.Equals(request.ModuleName) && s.SettingName.Equals(request.SettingName) && s.UserName.Equals(request.UserName));

                var value = default(T);
                if (!string.IsNullOrWhiteSpace(setting?.Value))
                {

                    value = JsonConvert.DeserializeObject<T>(setting.Value, SerializerSettings);
                }

                return value;
            }
            catch (Exception ex)
            {
                throw new FrameworkException("Failed to load setting.", ex);
            }
        }

        public object LoadSettingForUser(LoadModuleSettingRequest request)
        {
            return LoadSettingForUser<object>(request);
        }

        /// <summary>
        /// Performs the same upsert as SaveSetting on UserModuleSettings, but applies
        /// LoadSettingForUser's own-user-or-admin rule instead of the admin-only rule.
        /// </summary>
        public void SaveSettingForUser(SaveModuleSettingRequest request)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            if (string.IsNullOrWhiteSpace(request.ModuleName))
            {
                throw new EmptyArgumentException("ModuleName");
            }

            if (string.IsNullOrWhiteSpace(request.SettingName))
            {
                throw new EmptyArgumentException("SettingName");
            }

            if (string.IsNullOrWhiteSpace(request.UserName))
            {
                throw new EmptyArgumentException("UserName");
            }

            if (!request.UserName.Equals(_session.UserId) && !_session.UserIsInAdminGroup && !_session.IsSuperUser)
            {
                throw new FrameworkException("Only admins and superusers can save settings for other users");
            }

            var json = JsonConvert.SerializeObject(request.Value, SerializerSettings);

            var setting = _dataContext.UserModuleSettings.AsQueryable()
                .FirstOrDefault(s => s.ModuleName.Equals(request.ModuleName) && s.SettingName.Equals(request.SettingName) && s.UserName.Equals(request.UserName));

            if (setting != null)
            {
                setting.Value = json;
            }
            else
            {
                setting = new UserModuleSetting
                {
                    ModuleName = request.ModuleName,
                    SettingName = request.SettingName,
                    CompanyCode = _session.Company,
                    UserName = request.UserName,
                    Value = json
                };

                _dataContext.UserModuleSettings.Add(setting);
            }

            try
            {
                _dataContext.SaveChanges();
            }
            catch (Exception ex)
            {
                throw new FrameworkException("Failed to save changes.", ex);
            }
        }

        public T LoadSettingForCurrentUser<T>(LoadModuleSettingRequest request)
        {
            // The request is changed in place, so the caller's object keeps this user name
            // afterwards. A null request fails here, before LoadSettingForUser's null check runs.
            // Because the name is the session user, the permission check passes, unless the
            // session user id is blank, which raises EmptyArgumentException for UserName.
            request.UserName = _session.UserId;
            
            return LoadSettingForUser<T>(request);
        }

        public object LoadSettingForCurrentUser(LoadModuleSettingRequest request)
        {
            request.UserName = _session.UserId;
            return LoadSettingForUser(request);
        }

        public void SaveSettingForCurrentUser(SaveModuleSettingRequest request)
        {
            request.UserName = _session.UserId;
            SaveSettingForUser(request);
        }
        
        /// <summary>
        /// A new settings object is built on every access, so each load and save uses the injected
        /// contract resolver without sharing an instance between calls.
        /// </summary>
        private JsonSerializerSettings SerializerSettings => new JsonSerializerSettings()
        {
            ContractResolver = _contractResolver
        };


        /// <summary>
        /// Disposing the service also disposes the session and data context it was given, so
        /// callers must not keep using them afterwards.
        /// </summary>
        public void Dispose()
        {
            _log.Verbose("Disposing");

            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                _log.Verbose("Disposing session");
                _session.Dispose();

                _log.Verbose("Disposing data context");
                _dataContext?.Dispose();
            }
        }
    }
}
