/*
 * A key and address pair, read as a list from CheckURL.json.
 */
namespace SystemInformation
{
    public class SOLBENIAUrl
    {
        public string urlKey { get; set; }
        public string urlAddr { get; set; }
    }
}
