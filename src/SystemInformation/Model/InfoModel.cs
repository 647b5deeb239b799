/*
 * Groups the raw network, drive and SQL instance arrays for one machine.
 */
namespace SystemInformation
{
    public class InfoModel
    {
        public INetwork[] networks { get; set; }
        public IDrive[] drives { get; set; }
        public InstalledSQLInstances[] InstalledSQL { get; set; }
    }
}
