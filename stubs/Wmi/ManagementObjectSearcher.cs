// Stand-in for WMI (System.Management), which Mono does not implement: only what SystemInformation calls.
// It answers "select a,b from Class [where prop=value]" from a JSON file that describes one machine:
// each WMI class name (matched case-insensitively) to a list of instances, each a map of property to value.
// The file is the one named by the environment variable WMI_REPOSITORY, else wmi.json beside the program (copied there with this assembly).
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace System.Management
{
    public class ManagementObjectSearcher
    {
        private static readonly Regex queryRegex = new Regex(@"^\s*select\s+(.+?)\s+from\s+(\w+)(?:\s+where\s+(\w+)\s*=\s*(.*?))?\s*$", RegexOptions.IgnoreCase);
        private readonly string query;

        public ManagementObjectSearcher(string scope, string query) : this(query)
        {
        }

        public ManagementObjectSearcher(string query)
        {
            this.query = query;
        }

        public List<ManagementObject> Get()
        {
            Match match = queryRegex.Match(query);
            if (!match.Success)
            {
                throw new ArgumentException("Invalid query: " + query);
            }
            string[] selected = match.Groups[1].Value.Split(',').Select(p => p.Trim()).ToArray();
            string path = Environment.GetEnvironmentVariable("WMI_REPOSITORY");
            if (string.IsNullOrEmpty(path))
            {
                path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "wmi.json");
            }
            JProperty wmiClass = JObject.Parse(File.ReadAllText(path)).Properties().FirstOrDefault(c => sameName(c.Name, match.Groups[2].Value));
            List<ManagementObject> result = new List<ManagementObject>();
            foreach (JObject instance in wmiClass == null ? new JArray() : (JArray)wmiClass.Value)
            {
                if (match.Groups[3].Success && !instance.Properties().Any(p => sameName(p.Name, match.Groups[3].Value) && sameName(p.Value.ToString(), match.Groups[4].Value)))
                {
                    continue;
                }
                result.Add(new ManagementObject(instance.Properties()
                    .Where(p => selected.Any(s => sameName(s, p.Name)))
                    .Select(p => new PropertyData(p.Name, p.Value is JArray ? (object)p.Value.ToObject<string[]>() : ((JValue)p.Value).Value))
                    .ToList()));
            }
            return result;
        }

        private static bool sameName(string a, string b)
        {
            return a.Equals(b, StringComparison.OrdinalIgnoreCase);
        }
    }

    public class ManagementObject
    {
        public List<PropertyData> Properties { get; private set; }

        public ManagementObject(List<PropertyData> properties)
        {
            Properties = properties;
        }
    }

    public class PropertyData
    {
        public string Name { get; private set; }
        public object Value { get; private set; }
        public bool IsArray
        {
            get { return Value is Array; }
        }

        public PropertyData(string name, object value)
        {
            Name = name;
            Value = value;
        }
    }
}
