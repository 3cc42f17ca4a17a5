/*
 * Reads and writes Windows registry keys and values beneath one fixed path under
 * HKEY_LOCAL_MACHINE. Each method opens that base key afresh and disposes it before returning, so
 * no handle is held between calls. Read methods give null, default or an empty result when the
 * base key or a subkey is missing. The setters and Delete create the base path if it is absent,
 * while CreateSubKey needs it to exist already.
 */
using System;
using System.Collections.Generic;
using System.Security;

using Microsoft.Win32;

namespace Braremex.Application
{

    using Common;

    public class RegistryEditor : IRegistryEditor
    {
        private readonly string _subKeyPath;

        /// <summary>
        /// A blank path is rejected up front, so every later call can rely on a non-empty base
        /// path.
        /// </summary>
        public RegistryEditor(string subKeyPath)
        {
            if (string.IsNullOrWhiteSpace(subKeyPath))
            {
                throw new ArgumentNullException("subKeyPath");
            }

            _subKeyPath = subKeyPath;
        }

        public object GetValue(string key)
        {
            using (RegistryKey rootKey = Registry.LocalMachine.OpenSubKey(_subKeyPath))
            {
                return rootKey?.GetValue(key);
            }
        }

        public object GetValue(string path, string key)
        {
            using (RegistryKey rootKey = Registry.LocalMachine.OpenSubKey(_subKeyPath))
            {
                using (RegistryKey currentKey = rootKey?.OpenSubKey(path))
                {
                    return currentKey?.GetValue(key);
                }
            }
        }

        /// <summary>
        /// Collects the data of every value in the named subkey, in the order GetValueNames gives;
        /// the value names are dropped, and a missing subkey yields an empty list.
        /// </summary>
        public IEnumerable<object> GetValues(string key)
        {
            List<object> values = new List<object>();

            using (RegistryKey rootKey = Registry.LocalMachine.OpenSubKey(_subKeyPath))
            {
                using (RegistryKey currentKey = rootKey?.OpenSubKey(key))
                {
                    if (currentKey == null)
                    {
                        return values;
                    }

                    foreach (string valueKey in currentKey.GetValueNames())
                    {
                        values.Add(currentKey.GetValue(valueKey));
                    }
                }
            }

            return values;
        }

        /// <summary>
        /// Probes by opening the subkey with write access and closing it at once. Only a
        /// SecurityException maps to false; any other exception propagates.
        /// </summary>
        public bool CanWriteToKey(string key)
        {
            try
            {
                using (RegistryKey rootKey = Registry.LocalMachine.OpenSubKey(_subKeyPath))
                {
                    using (RegistryKey currentKey = rootKey?.OpenSubKey(key, true))
                    {
                        currentKey?.Close();
                        return true;
                    }
                }
            }
            catch (SecurityException)
            {
                return false;
            }
        }

        public bool KeyExists(string key)
        {
            using (RegistryKey rootKey = Registry.LocalMachine.OpenSubKey(_subKeyPath))
            {
                using (RegistryKey currentKey = rootKey?.OpenSubKey(key))
                {
                    return currentKey != null;
                }
            }
        }

        /// <summary>
        /// Checks a value directly on the base key, not in a subkey.
        /// </summary>
        public bool ValueExists(string keyValue)
        {
            using (RegistryKey rootKey = Registry.LocalMachine.OpenSubKey(_subKeyPath))
            {
                return rootKey?.GetValue(keyValue) != null;
            }
        }

        public bool ValueExists(string path, string key)
        {
            using (RegistryKey rootKey = Registry.LocalMachine.OpenSubKey(_subKeyPath))
            {
                using (RegistryKey currentKey = rootKey?.OpenSubKey(path))
                {
                    return currentKey?.GetValue(key) != null;
                }
            }
        }

        /// <summary>
        /// A missing value yields default(T), such as 0 for int or null for string. Otherwise
        /// Convert.ChangeType converts it, so a string value "42" read as int gives 42, and a value
        /// that cannot convert throws.
        /// </summary>
        public T GetValueAs<T>(string key)
        {
            object value = GetValue(key);
            if (value == null)
            {
                return default;
            }

            return (T) Convert.ChangeType(value, typeof(T));
        }

        public T GetValueAs<T>(string path, string key)
        {
            object value = GetValue(path, key);
            if (value == null)
            {
                return default;
            }

            return (T) Convert.ChangeType(value, typeof(T));
        }

        /// <summary>
        /// Converts every value, so one that cannot convert fails the whole call.
        /// </summary>
        public IEnumerable<T> GetValuesAs<T>(string key)
        {
            List<T> values = new List<T>();

            IEnumerable<object> results = GetValues(key);
            foreach (object item in results)
            {
                values.Add((T)Convert.ChangeType(item, typeof(T)));
            }

            return values;
        }

        public string[] GetSubKeyNames(string key)
        {
            using (RegistryKey rootKey = Registry.LocalMachine.OpenSubKey(_subKeyPath))
            {
                using (RegistryKey currentKey = rootKey?.OpenSubKey(key))
                {
                    // Gives null, not an empty array, when the base key or the subkey is missing.
                    return currentKey?.GetSubKeyNames();
                }
            }
        }

        public void CreateSubKey(string key)
        {
            // The base key must already exist; if it does not, nothing is created. An existing
            // subkey is opened rather than replaced.
            using (RegistryKey rootKey = Registry.LocalMachine.OpenSubKey(_subKeyPath, true))
            {
                rootKey?.CreateSubKey(key);
            }
        }

        public void SetValue(string key, object value)
        {
            // CreateSubKey on the machine root creates the base path if needed and opens it
            // writable; the registry value kind follows the .NET type of value.
            using(RegistryKey rootKey = Registry.LocalMachine.CreateSubKey(_subKeyPath))
            {
                rootKey?.SetValue(key, value);
            }
        }

        public void SetValue(string path, string key, object value)
        {
            using (RegistryKey rootKey = Registry.LocalMachine.CreateSubKey(_subKeyPath))
            {
                // Only the base path is created here; if path does not exist, nothing is written
                // and no error is raised.
                using (RegistryKey currentKey = rootKey?.OpenSubKey(path, true))
                {
                    currentKey?.SetValue(key, value);
                }
            }
        }

        public void Delete(string key)
        {
            using (RegistryKey rootKey = Registry.LocalMachine.CreateSubKey(_subKeyPath))
            {
                // DeleteSubKey throws if the subkey has child subkeys or does not exist.
                rootKey?.DeleteSubKey(key);
            }
        }
    }
}
