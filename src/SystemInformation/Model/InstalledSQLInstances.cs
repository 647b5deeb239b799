/*
 * One SQL Server instance. DetectSQL puts the release name in Version and the registry version
 * string in InternalVersion.
 */
namespace SystemInformation
{
    public class InstalledSQLInstances
    {
        public string Name { get; set; }
        public string Version { get; set; }
        public string Edition { get; set; }
        public string InternalVersion { get; set; }
    }
}
