/*
 * Pairs a version name with an integer rating. The constructor sets both, and both stay publicly
 * settable.
 */
namespace SystemInformation
{
    class SQLVersionCheck
    {
        public int version_rating { get; set; }
        public string version { get; set; }

        public SQLVersionCheck(int version_rating, string version)
        {
            this.version_rating = version_rating;
            this.version = version;
        }
    }
}
