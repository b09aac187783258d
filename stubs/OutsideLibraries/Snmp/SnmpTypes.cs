// Stand-in for the outside library Dart.Snmp: the enums, the Manager and the endpoint type that the
// DORRELOR Status code hands to SnmpSocket.
using System.Net;
using System.Net.Sockets;

namespace Dart.Snmp
{
    public enum SnmpVersion
    {
        Ver1 = 0
    }

    public enum SnmpType
    {
        Integer,
        OctetString,
        Null,
        ObjectIdentifier,
        IpAddress,
        Counter32,
        Gauge32,
        TimeTicks
    }

    /// <summary>
    /// The values are the BER tags of the PDUs.
    /// </summary>
    public enum PduType
    {
        GetRequest = 0xA0,
        GetNextRequest = 0xA1,
        GetResponse = 0xA2
    }

    /// <summary>
    /// Only handed to SnmpSocket; it holds nothing.
    /// </summary>
    public class Manager
    {
    }

    /// <summary>
    /// An endpoint made from an IP literal. The address is mapped to the given family where that
    /// is possible (IPv4 to IPv4-mapped IPv6 and back).
    /// </summary>
    public class IPEndPoint : System.Net.IPEndPoint
    {
        public IPEndPoint(string address, AddressFamily family, int port)
            : base(ToFamily(IPAddress.Parse(address), family), port)
        {
        }

        private static IPAddress ToFamily(IPAddress address, AddressFamily family)
        {
            if (family == AddressFamily.InterNetworkV6 && address.AddressFamily == AddressFamily.InterNetwork)
            {
                return address.MapToIPv6();
            }

            if (family == AddressFamily.InterNetwork && address.IsIPv4MappedToIPv6)
            {
                return address.MapToIPv4();
            }

            return address;
        }
    }
}
