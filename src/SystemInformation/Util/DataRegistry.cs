using System;
using Microsoft.Win32;

namespace SystemInformation
{
    static class DataRegistry
    {
        /// <summary>
        /// Reads a value under HKEY_LOCAL_MACHINE; empty when the key or the value is absent.
        /// </summary>
        public static string getValueFromRegistry(string path, string name)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(path))
            {
                return key == null ? string.Empty : Convert.ToString(key.GetValue(name));
            }
        }

        public static string getDotNETVersionFromRegistry()
        {
            return getValueFromRegistry(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full", "Version");
        }
    }
}
