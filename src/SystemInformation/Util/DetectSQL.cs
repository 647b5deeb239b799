/*
 * Finds the SQL Server instances recorded under HKEY_LOCAL_MACHINE. getSQLInstances reads the
 * Instance Names\SQL key, whose values name each instance's own subkey. From that subkey's Setup
 * key it reads Version and Edition through DataRegistry, and getRelease turns the version into a
 * release name through the releases table.
 */
using System.Collections.Generic;
using Microsoft.Win32;

namespace SystemInformation
{
    class DetectSQL
    {
        private const string SQLServerPath = @"SOFTWARE\Microsoft\Microsoft SQL Server";

        // SQL Server release by major (or major.minor) version, as SystemValidation compares it.
        private static readonly Dictionary<string, string> releases = new Dictionary<string, string>
        {
            { "9", "2005" }, { "10", "2008" }, { "10.50", "2008 R2" }, { "11", "2012" }, { "12", "2014" }, { "13", "2016" }, { "14", "2017" }
        };

        /// <summary>
        /// Lists the SQL Server instances that Windows records in the registry; empty when there is none.
        /// </summary>
        public List<InstalledSQLInstances> getSQLInstances()
        {
            List<InstalledSQLInstances> instances = new List<InstalledSQLInstances>();
            using (RegistryKey names = Registry.LocalMachine.OpenSubKey(SQLServerPath + @"\Instance Names\SQL"))
            {
                // A machine without this key yields an empty list, not null.
                if (names == null)
                {
                    return instances;
                }
                foreach (string name in names.GetValueNames())
                {
                    // The value under each instance name is a subkey name, so a value ID gives
                    // SOFTWARE\Microsoft\Microsoft SQL Server\ID\Setup. If that key is missing,
                    // Edition and InternalVersion come back empty.
                    string setupPath = string.Format(@"{0}\{1}\Setup", SQLServerPath, names.GetValue(name));
                    string internalVersion = DataRegistry.getValueFromRegistry(setupPath, "Version");
                    instances.Add(new InstalledSQLInstances
                    {
                        Name = name,
                        Edition = DataRegistry.getValueFromRegistry(setupPath, "Edition"),
                        InternalVersion = internalVersion,
                        Version = getRelease(internalVersion)
                    });
                }
            }
            return instances;
        }

        private string getRelease(string internalVersion)
        {
            string[] parts = internalVersion.Split('.');
            string release;
            // Tries major.minor first, so 10.50.x gives 2008 R2. Otherwise it falls back to the
            // major alone: 10.0.x has no 10.0 entry and gives 2008. An unknown major, or an empty
            // version string, gives an empty release.
            if (parts.Length > 1 && releases.TryGetValue(parts[0] + "." + parts[1], out release))
            {
                return release;
            }
            return releases.TryGetValue(parts[0], out release) ? release : string.Empty;
        }
    }
}
