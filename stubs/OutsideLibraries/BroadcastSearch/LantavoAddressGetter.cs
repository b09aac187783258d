// Stand-in for the outside library De.Lantavo.BroadcastSearch: finds DORRELOR printers with one SNMPv1
// GetRequest, broadcast to the BroadcastAddress app setting or sent to one host.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Dart.Snmp;
using De.Lantavo.Common;

namespace De.Lantavo.BroadcastSearch
{
    public static class LantavoAddressGetter
    {
        private const string SysDescr = "1.3.6.1.2.1.1.1.0";
        private const string SysObjectId = "1.3.6.1.2.1.1.2.0";
        private const string SysName = "1.3.6.1.2.1.1.5.0";
        private const string IfPhysAddress = "1.3.6.1.2.1.2.2.1.6.1";
        private const string DorrelorEnterprise = "1.3.6.1.4.1.21687";

        /// <summary>
        /// How long answers are gathered.
        /// </summary>
        private const int GatherMilliseconds = 1000;

        /// <summary>
        /// Broadcasts the request to BroadcastAddress:161 (default 255.255.255.255) and returns one
        /// agent for each address that answers as a DORRELOR printer within about one second.
        /// </summary>
        public static Task<List<LantavoDorrelorAgent>> FindAgentsAsync(string community)
        {
            return Task.Run(() =>
            {
                string broadcastAddress = LantavoNewTools.ReadNonEnumValue(new AppSettingsReader(), "BroadcastAddress", "255.255.255.255");
                return Search(IPAddress.Parse(broadcastAddress), community, false);
            });
        }

        /// <summary>
        /// Sends the request to one host, given by address or by name (IPv4 preferred); null when the
        /// name doesn't resolve or no DORRELOR printer answers within about one second.
        /// </summary>
        public static LantavoDorrelorAgent FindAgent(string ipAddressOrHostName, string community)
        {
            IPAddress address;
            if (!IPAddress.TryParse(ipAddressOrHostName, out address))
            {
                try
                {
                    IPAddress[] addresses = Dns.GetHostAddresses(ipAddressOrHostName);
                    address = addresses.FirstOrDefault(x => x.AddressFamily == AddressFamily.InterNetwork) ?? addresses.FirstOrDefault();
                }
                catch (Exception)
                {
                    return null;
                }

                if (address == null)
                {
                    return null;
                }
            }

            return Search(address, community, true).FirstOrDefault();
        }

        /// <summary>
        /// Sends one GetRequest to address:161 from a dual-mode IPv6 socket with broadcast on, and
        /// gathers the DORRELOR answers; with firstOnly it stops at the first one.
        /// </summary>
        private static List<LantavoDorrelorAgent> Search(IPAddress address, string community, bool firstOnly)
        {
            GetMessage request = new GetMessage()
            {
                Community = community,
                Version = SnmpVersion.Ver1,
                RequestId = SnmpSocket.NextRequestId(),
            };
            request.Variables.Add(new Variable(SysDescr));
            request.Variables.Add(new Variable(SysObjectId));
            request.Variables.Add(new Variable(SysName));
            request.Variables.Add(new Variable(IfPhysAddress));

            List<KeyValuePair<IPAddress, Message>> answers = new List<KeyValuePair<IPAddress, Message>>();

            using (Socket socket = new Socket(AddressFamily.InterNetworkV6, SocketType.Dgram, ProtocolType.Udp))
            {
                try
                {
                    socket.DualMode = true;
                    socket.Bind(new System.Net.IPEndPoint(IPAddress.IPv6Any, 0));
                    // Must be on before sending: Linux refuses a send to a broadcast address otherwise.
                    socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast, true);
                    socket.SendTo(request.Encode(), SnmpSocket.ToSocketFamily(socket, new System.Net.IPEndPoint(address, 161)));

                    byte[] buffer = new byte[65536];
                    Stopwatch watch = Stopwatch.StartNew();
                    while (!(firstOnly && answers.Count > 0))
                    {
                        long remaining = GatherMilliseconds - watch.ElapsedMilliseconds;
                        if (remaining <= 0 || !socket.Poll((int)(remaining * 1000), SelectMode.SelectRead))
                        {
                            break;
                        }

                        EndPoint sender = new System.Net.IPEndPoint(IPAddress.IPv6Any, 0);
                        int count;
                        try
                        {
                            count = socket.ReceiveFrom(buffer, ref sender);
                        }
                        catch (SocketException)
                        {
                            // An error reported by another host (such as port unreachable) is skipped.
                            continue;
                        }

                        IPAddress from = ((System.Net.IPEndPoint)sender).Address;

                        Message response;
                        try
                        {
                            response = Message.Decode(buffer, count);
                        }
                        catch (FormatException)
                        {
                            continue;
                        }

                        if (response.Type == PduType.GetResponse
                            && response.RequestId == request.RequestId
                            && response.ErrorStatus == 0
                            && IsDorrelor(response)
                            && !answers.Any(x => x.Key.Equals(from)))
                        {
                            answers.Add(new KeyValuePair<IPAddress, Message>(from, response));
                        }
                    }
                }
                catch (SocketException)
                {
                    // A refused send ends the search: nothing answers.
                }
            }

            // Reverse DNS after gathering, so slow lookups don't eat the waiting time.
            return answers.Select(x => MakeAgent(x.Key, x.Value)).ToList();
        }

        private static bool IsDorrelor(Message response)
        {
            Variable objectId = response.Variables.FirstOrDefault(x => x.Id == SysObjectId);
            if (objectId == null || objectId.Type != SnmpType.ObjectIdentifier)
            {
                return false;
            }

            string value = (string)objectId.Value;
            return value == DorrelorEnterprise || value.StartsWith(DorrelorEnterprise + ".", StringComparison.Ordinal);
        }

        private static LantavoDorrelorAgent MakeAgent(IPAddress from, Message response)
        {
            Variable descr = response.Variables.FirstOrDefault(x => x.Id == SysDescr);
            Variable name = response.Variables.FirstOrDefault(x => x.Id == SysName);
            Variable mac = response.Variables.FirstOrDefault(x => x.Id == IfPhysAddress);

            string fullName = ReverseLookup(from);
            int dot = fullName.IndexOf('.');

            return new LantavoDorrelorAgent()
            {
                IpAddress = from.ToString(),
                AddressFamily = from.AddressFamily,
                HostName = dot < 0 ? fullName : fullName.Substring(0, dot),
                FullQualifiedDomainName = fullName,
                DisplayName = name == null ? string.Empty : name.ToString(),
                Model = descr == null ? string.Empty : descr.ToString(),
                MacAddress = mac == null ? null : mac.Value as byte[],
            };
        }

        /// <summary>
        /// The reverse-DNS name of the address (IPv4-mapped addresses looked up as IPv4), or an empty
        /// string when it has none.
        /// </summary>
        private static string ReverseLookup(IPAddress address)
        {
            if (address.IsIPv4MappedToIPv6)
            {
                address = address.MapToIPv4();
            }

            try
            {
                string name = Dns.GetHostEntry(address).HostName;
                // Some resolvers give the address text back instead of failing.
                if (string.IsNullOrEmpty(name) || IPAddress.TryParse(name, out _))
                {
                    return string.Empty;
                }

                return name;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }
    }
}
