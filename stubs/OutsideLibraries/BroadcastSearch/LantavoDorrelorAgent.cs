// Stand-in for the outside library De.Lantavo.BroadcastSearch: a DORRELOR printer's SNMP agent as
// discovery finds it.
using System.Net.Sockets;

namespace De.Lantavo.BroadcastSearch
{
    public class LantavoDorrelorAgent
    {
        /// <summary>
        /// The answering address as the socket reports it (IPv4-mapped text for IPv4 printers).
        /// </summary>
        public string IpAddress { get; set; }

        public AddressFamily AddressFamily { get; set; }

        /// <summary>
        /// First label of the reverse-DNS name; empty when the address has no name.
        /// </summary>
        public string HostName { get; set; }

        /// <summary>
        /// The reverse-DNS name; empty when the address has no name.
        /// </summary>
        public string FullQualifiedDomainName { get; set; }

        /// <summary>
        /// sysName.
        /// </summary>
        public string DisplayName { get; set; }

        /// <summary>
        /// sysDescr.
        /// </summary>
        public string Model { get; set; }

        /// <summary>
        /// ifPhysAddress.1.
        /// </summary>
        public byte[] MacAddress { get; set; }
    }
}
