/*
 * Keeps per-module licences in the registry under a Licences key, one subkey per module, each
 * holding an encrypted JSON blob. The constructor loads every readable blob into an in-memory
 * list. RedeemLicence decrypts a licence key and checks its expiry and modules. It then writes
 * each module to the registry, reloads the list and records a customer code once.
 * IsNamedUserForModule answers access checks from the in-memory list. UpdateNamedUsers edits a
 * module's user list in place and writes that module back. Encryption and JSON serialization share
 * one contract resolver.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using Braremex.Application.Common;
using Braremex.Common;
using Braremex.Domain.Constants;
using Braremex.Domain.Exceptions;
using Braremex.Domain.Licencing;
using Braremex.Domain.Requests;
using Braremex.Licensing.Common;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Braremex.Application.Services
{
    public class LicenceService : ILicenceService
    {
        private readonly IDataEncryptor _dataEncryptor;
        private readonly IContractResolver _contractResolver;
        private readonly IRegistryEditor _registryEditor;
        private readonly Log _log = Log.CreateFor<LicenceService>();
        /// <summary>
        /// Rebuilt as a new list by every LoadLicences call. Licences() hands out this same list,
        /// so a caller keeps the old list after a reload but sees in-place edits such as named-user
        /// updates.
        /// </summary>
        private List<ModuleLicence> _licences;

        public LicenceService(IDataEncryptor dataEncryptor, IContractResolver contractResolver,
            IRegistryEditor registryEditor)
        {
            _dataEncryptor = dataEncryptor ?? throw new ArgumentNullException(nameof(dataEncryptor));
            _contractResolver = contractResolver ?? throw new ArgumentNullException(nameof(contractResolver));
            _registryEditor = registryEditor ?? throw new ArgumentNullException(nameof(registryEditor));

            // Loading happens once here, so a new instance starts with the stored state, or an
            // empty list when nothing is stored.
            LoadLicences();
        }

        public List<ModuleLicence> RedeemLicence(RedeemLicenceRequest request)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            if (string.IsNullOrWhiteSpace(request.LicenceKey))
            {
                throw new EmptyArgumentException(nameof(RedeemLicenceRequest.LicenceKey));
            }

            LicenceData licenceData;

            try
            {
                // Any failure to decrypt or deserialize the key is reported as an invalid key,
                // with the cause kept as the inner exception.
                licenceData = ParseLicenceData(request.LicenceKey);
            }
            catch (Exception ex)
            {
                throw new FrameworkException("Invalid licence key.", ex);
            }

            // Checks the expiry of the key itself against local time. Each module's own ExpiryDate
            // is checked separately when the licence is used.
            if (DateTime.Now > licenceData.KeyExpiryDate)
            {
                throw new FrameworkException("Licence key has expired");
            }

            // At least one module must allow one or more named users. Modules with a zero count in
            // an otherwise accepted key are still stored.
            if (!licenceData.Modules.Any() ||
                !licenceData.Modules.Any(m => m.NamedUserCount > 0))
            {
                throw new FrameworkException("Licence key has no valid modules");
            }

            // Order matters. Modules are written first, carrying existing named users over. The
            // list is then reloaded from the registry so Licences() reflects what was stored. Only
            // after that is the customer code written, if none exists yet.
            StoreLicencesInRegistry(licenceData, true);
            LoadLicences();
            StoreCustomerCode(licenceData);

            return Licences();
        }

        public List<ModuleLicence> Licences()
        {
            return _licences;
        }

        public bool IsNamedUserForModule(string userName, string moduleName)
        {
            if (string.IsNullOrWhiteSpace(userName))
            {
                throw new EmptyArgumentException(nameof(userName));
            }

            if (string.IsNullOrWhiteSpace(moduleName))
            {
                throw new EmptyArgumentException(nameof(moduleName));
            }

            // This account is treated as licensed for every module, ahead of the module lookup and
            // expiry checks.
            if (userName == "SUPADMIN")
            {
                _log.Verbose("SUPADMIN user detected. Returning as licenced user.");
                return true;
            }

            // Matches module names with case-sensitive equality, unlike the case-insensitive
            // lookup in UpdateNamedUsers.
            var moduleLicence = _licences.FirstOrDefault(l => l.ModuleName == moduleName);
            if (moduleLicence == null)
            {
                throw new FrameworkException($"Cannot locate a licence for '{moduleName}' module.");
            }

            // add a day to the expiry date (this should take into account timezone differences and the user's local time).
            if (moduleLicence.ExpiryDate == null || moduleLicence.ExpiryDate.Value.Date.AddDays(1) < DateTime.Now)
            {
                // A missing expiry date counts as expired here. Because one day is added to the
                // date part before comparing with the current time, a module stays usable through
                // its whole expiry day. It is refused from midnight at the start of the next day.
                throw new FrameworkException($"Licence for '{moduleName}' module has expired.");
            }

            // Named users are compared with case-sensitive List.Contains.
            return moduleLicence.NamedUsers.Contains(userName);
        }

        public void UpdateNamedUsers(UpdateNamedUsersRequest request, Domain.Session session)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            if (session == null)
            {
                throw new ArgumentNullException();
            }

            if (string.IsNullOrWhiteSpace(request.ModuleName))
            {
                throw new EmptyArgumentException(nameof(UpdateNamedUsersRequest.ModuleName));
            }

            if (request.NamedUsers == null || !request.NamedUsers.Any())
            {
                throw new FrameworkException("At least one Named user is required");
            }

            if (!session.IsAdminUser && !session.IsSuperUser)
            {
                throw new FrameworkException(
                    "This functionality is only available for admins and super users");
            }

            // Writability is checked before the in-memory licence changes, so a refusal here
            // leaves _licences untouched.
            if (!_registryEditor.CanWriteToKey("Licences"))
            {
                throw new FrameworkException("Unable to write licence data.");
            }
            
            _log.Info($"Updating named users for module: {request.ModuleName}.", session.Properties);

            var moduleLicence = _licences.FirstOrDefault(l =>
                l.ModuleName.Equals(request.ModuleName, StringComparison.OrdinalIgnoreCase));
            if (moduleLicence == null)
            {
                var message = $"There is no licence for module: {request.ModuleName}";
                _log.Info(message, session.Properties);
                throw new FrameworkException(message);
            }

            // add a day to the expiry date (this should take into account timezone differences and the user's local time).
            if (moduleLicence.ExpiryDate != null && moduleLicence.ExpiryDate.Value.Date.AddDays(1) < DateTime.Now)
            {
                // Unlike IsNamedUserForModule, a module with no expiry date passes this check.
                // Otherwise the same expiry-day rule applies.
                var message = $"The licence for module '{request.ModuleName}' has expired.";
                _log.Info(message, session.Properties);
                throw new FrameworkException(message);
            }

            // The request is cut to the licensed count in request order. With NamedUserCount 3 and
            // users A, B, C, D, E, only A, B and C are kept, and a count of zero leaves the list
            // empty.
            moduleLicence.NamedUsers = request.NamedUsers.Take(moduleLicence.NamedUserCount).ToList();
            var namedUserString = "Named users updated to: " + string.Join(",", moduleLicence.NamedUsers);
            _log.Info(namedUserString, session.Properties);
            // moduleLicence is the object held in _licences, so memory is already updated. Passing
            // false stops StoreLicenceInRegistry from replacing the new users with those stored
            // before.
            StoreLicenceInRegistry(moduleLicence, false);
        }

        private void LoadLicences()
        {
            _log.Info("Loading licences");
            _licences = new List<ModuleLicence>();

            // With no Licences key, the service holds an empty list.
            if (!_registryEditor.KeyExists("Licences"))
            {
                return;
            }

            var subKeys = _registryEditor.GetSubKeyNames("Licences");
            _log.Info("Found entries for: " + string.Join(", ", subKeys));

            foreach (var moduleName in subKeys)
            {
                // Only the encrypted Licence value is read back. The plain ExpiryDate,
                // NamedUserCount and NamedUsers values written beside it are not used when
                // loading.
                var licenceString = _registryEditor.GetValueAs<string>("Licences\\" + moduleName, "Licence");
                if (string.IsNullOrWhiteSpace(licenceString))
                {
                    _log.Info($"Licence key is missing for: {moduleName}.");
                    continue;
                }

                // A module whose blob cannot be decrypted is logged and left out, so one bad entry
                // does not stop the others from loading.
                try
                {
                    var moduleLicence = DecryptLicence(moduleName, licenceString);
                    _log.Info($"Successfully decrypted licence for module '{moduleName}'.");
                    _licences.Add(moduleLicence);
                }
                catch (Exception exception)
                {
                    _log.Error(exception, $"Failed to decrypt licence key for: {moduleName}.");
                }
            }
        }

        private void StoreLicencesInRegistry(LicenceData licenceData, bool persistNamedUsers)
        {
            _log.Debug("Storing licences in registry");
            foreach (var moduleLicence in licenceData.Modules)
            {
                // Named users carried in a redeemed key are discarded. A module keeps only users
                // copied from its existing registry entry when persistNamedUsers is true.
                moduleLicence.NamedUsers = new List<string>();
                StoreLicenceInRegistry(moduleLicence, persistNamedUsers);
            }

            _log.Debug("Finished storing licences in registry.");
        }

        private void StoreLicenceInRegistry(ModuleLicence moduleLicence, bool persistNamedUsers)
        {
            var moduleName = moduleLicence.ModuleName;
            _log.Info(
                $"Storing licence for module: {moduleName}. Expiry date: {moduleLicence.ExpiryDate}. Named user count: {moduleLicence.NamedUserCount}.");

            if (_registryEditor.KeyExists($"Licences\\{moduleName}"))
            {
                _log.Debug($"Found existing licence for module: {moduleName}.");

                if (!persistNamedUsers)
                {
                    _log.Debug("Not persisting existing named users.");
                }
                else
                {
                    _log.Debug("Persisting existing named users.");

                    // If the stored blob fails to decrypt, the InvalidOperationException from
                    // DecryptLicence propagates and ends the redeem loop. Modules written earlier
                    // in the loop stay in place.
                    var licenceString = _registryEditor.GetValueAs<string>($"Licences\\{moduleName}", "Licence");
                    if (!string.IsNullOrWhiteSpace(licenceString))
                    {
                        var existingLicence = DecryptLicence(moduleName, licenceString);
                        _log.Debug(
                            $"Copying a maximum of {moduleLicence.NamedUserCount} users to new licence.");
                        // Carried-over users are cut to the new licence's count. A stored licence
                        // without a user list yields an empty list.
                        moduleLicence.NamedUsers =
                            existingLicence?.NamedUsers?.Take(moduleLicence.NamedUserCount).ToList() ??
                            new List<string>();
                    }
                }
            }
            else
            {
                _log.Debug($"New licence. Creating registry key for module: {moduleName}");
                _registryEditor.CreateSubKey($"Licences\\{moduleName}");
            }

            // The encrypted blob holds the full licence, including named users. The plain values
            // written after it mirror the same fields.
            var licence = EncryptLicence(moduleLicence);
            _registryEditor.SetValue($"Licences\\{moduleName}", "Licence", licence);
            _registryEditor.SetValue($"Licences\\{moduleName}", "ExpiryDate", moduleLicence.ExpiryDate);
            _registryEditor.SetValue($"Licences\\{moduleName}", "NamedUserCount", moduleLicence.NamedUserCount);
            _registryEditor.SetValue($"Licences\\{moduleName}", "NamedUsers", moduleLicence.NamedUsers.ToArray());
            _log.Debug($"Stored licence, licence count and expiry date for module: {moduleName}.");
        }

        private LicenceData ParseLicenceData(string encryptedLicenceData)
        {
            // The upper-cased machine name is passed as the salt together with the licence
            // password constant. Registry blobs instead use the module name as salt and the
            // registry password constant.
            var licenceSalt = Environment.MachineName.ToUpperInvariant();
            _log.Debug("Attempting to parse licence data for server: " + licenceSalt + ".");
            var licenceData = JsonConvert.DeserializeObject<LicenceData>(
                _dataEncryptor.Decrypt(encryptedLicenceData, licenceSalt,
                    AppConstants.LicencePassword), SerializerSettings);
            _log.Debug("Licence data parsed successfully.");
            return licenceData;
        }

        /// <summary>
        /// Used both when loading and when carrying users over. Every failure is logged and
        /// rethrown as InvalidOperationException, which LoadLicences catches per module.
        /// </summary>
        private ModuleLicence DecryptLicence(string moduleName, string moduleLicenceString)
        {
            _log.Debug($"Attempting to decrypt licence for module: {moduleName}.");
            try
            {
                var moduleLicence = JsonConvert.DeserializeObject<ModuleLicence>(
                    _dataEncryptor.Decrypt(moduleLicenceString, moduleName, AppConstants.RegistryPassword),
                    SerializerSettings);
                _log.Debug("Successfully decrypted licence.");
                return moduleLicence;
            }
            catch (Exception exception)
            {
                _log.Error(exception);
                throw new InvalidOperationException("Invalid module licence.", exception);
            }
        }

        /// <summary>
        /// Mirrors DecryptLicence, with the module name as salt and the same password constant, so
        /// a blob written here can be read back by DecryptLicence.
        /// </summary>
        private string EncryptLicence(ModuleLicence moduleLicence)
        {
            _log.Debug($"Attempting to encrypt licence for module: {moduleLicence.ModuleName}.");
            try
            {
                var licenceString = JsonConvert.SerializeObject(moduleLicence, SerializerSettings);
                var encryptedLicence = _dataEncryptor.Encrypt(licenceString, moduleLicence.ModuleName,
                    AppConstants.RegistryPassword);
                _log.Debug("Successfully encrypted licence.");
                return encryptedLicence;
            }
            catch (Exception exception)
            {
                _log.Error(exception);
                throw new InvalidOperationException("Failed to encrypt module licence.", exception);
            }
        }

        /// <summary>
        /// Writes the code at most once: an existing CustomerCode value is never overwritten by
        /// later redeems. Only a SecurityException from the write is swallowed, and other failures
        /// propagate to RedeemLicence.
        /// </summary>
        private void StoreCustomerCode(LicenceData licenceData)
        {
            _log.Debug("Storing customer code");
            if (_registryEditor.ValueExists("CustomerCode"))
            {
                _log.Debug("Customer code already exists");
                return;
            }

            if (string.IsNullOrWhiteSpace(licenceData?.CustomerCode))
            {
                _log.Debug("Unable to read customer code from licence");
                return;
            }

            try
            {
                _log.Debug($"Setting customer code key to: {licenceData.CustomerCode}.");
                _registryEditor.SetValue("CustomerCode", licenceData.CustomerCode);
                _log.Debug("Customer code stored");
            }
            catch (SecurityException exception)
            {
                _log.Error(exception);
            }
        }

        /// <summary>
        /// Builds a new settings object on each access, always with the injected contract resolver,
        /// so serialization and deserialization use the same contract.
        /// </summary>
        private JsonSerializerSettings SerializerSettings => new JsonSerializerSettings
        {
            ContractResolver = _contractResolver
        };
    }
}
