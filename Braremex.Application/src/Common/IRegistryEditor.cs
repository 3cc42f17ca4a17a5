using System.Collections.Generic;

namespace Braremex.Application.Common
{
    /// <summary>
    /// Contract of RegistryEditor: reads and writes values under one fixed subkey of
    /// HKEY_LOCAL_MACHINE; every call opens and disposes its own keys, so no handle is held between
    /// calls.
    /// </summary>
    public interface IRegistryEditor
    {
        T GetValueAs<T>(string key);
        T GetValueAs<T>(string path, string key);
        IEnumerable<T> GetValuesAs<T>(string key);
        bool CanWriteToKey(string key);
        bool KeyExists(string key);
        string[] GetSubKeyNames(string key);
        void CreateSubKey(string key);
        void SetValue(string key, object value);
        void SetValue(string path, string key, object value);
        bool ValueExists(string keyValue);
        bool ValueExists(string path, string key);
    }
}
