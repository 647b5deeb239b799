/*
 * Plain data for one network adapter: name, type, connection flag and status code, MAC, speed,
 * identifiers, DHCP flag and IP address. Every property keeps its default until it is set.
 */
namespace SystemInformation
{
    public class INetwork
    {
        public string IName { get; set; }
        public string IType { get; set; }
        public bool IsConnected { get; set; }
        public string MAC { get; set; }
        public double Speed { get; set; }
        public int ID { get; set; }
        public int NetConnectStatus { get; set; }
        public int Index { get; set; }
        public bool IsDhcpEnabled { get; set; }
        public string IpAddress { get; set; }
    }
}
