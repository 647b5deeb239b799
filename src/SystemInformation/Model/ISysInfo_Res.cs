/*
 * One checked item: a key and a name, the system's value in Sys_Specs beside the Mitarix_Specs
 * value, a status and a help URL. The constructors set growing subsets of these.
 */
namespace SystemInformation
{
    public class ISysInfo_Res
    {
        public string Meta_key { get; set; }
        public string Meta_Name { get; set; }
        public string Sys_Specs { get; set; }
        public string Mitarix_Specs { get; set; }
        public string Status { get; set; }
        public string HelpUrl { get; set; }

        public ISysInfo_Res()
        {
        }

        public ISysInfo_Res(string key, string name, string sysSpecs, string mitarixSpecs)
        {
            Meta_key = key;
            Meta_Name = name;
            Sys_Specs = sysSpecs;
            Mitarix_Specs = mitarixSpecs;
        }

        /// <summary>
        /// Chains to the four-argument constructor, so the key, name and both spec strings are set
        /// before Status. HelpUrl stays null.
        /// </summary>
        public ISysInfo_Res(string key, string name, string sysSpecs, string mitarixSpecs, string status) : this(key, name, sysSpecs, mitarixSpecs)
        {
            Status = status;
        }
    }
}
