// Stand-in for the outside library Dart.Snmp: a UDP socket that sends SNMPv1 requests, waits for the
// matching response and walks subtrees with GetNext.
using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Dart.Snmp
{
    public class SnmpSocket : IDisposable
    {
        private static int _lastRequestId = Environment.TickCount & 0x3FFFFFFF;

        private readonly Socket _socket;
        private readonly byte[] _buffer = new byte[65536];

        /// <summary>
        /// Opens a UDP socket bound to localEndPoint. With dualMode an IPv6 socket also reaches
        /// IPv4 peers.
        /// </summary>
        public SnmpSocket(Manager manager, System.Net.IPEndPoint localEndPoint, bool dualMode)
        {
            _socket = new Socket(localEndPoint.AddressFamily, SocketType.Dgram, ProtocolType.Udp);
            try
            {
                if (localEndPoint.AddressFamily == AddressFamily.InterNetworkV6)
                {
                    _socket.DualMode = dualMode;
                }

                _socket.Bind(localEndPoint);
            }
            catch
            {
                _socket.Dispose();
                throw;
            }
        }

        /// <summary>
        /// Walks the subtree under rootOid with GetNext and returns its variables in order. Each
        /// request is tried up to retries times, waiting timeout ms each; throws TimeoutException
        /// when one gets no answer.
        /// </summary>
        public VariableList Walk(string rootOid, SnmpVersion version, string community, object security,
                                 System.Net.IPEndPoint peer, int retries, int timeout)
        {
            VariableList result = new VariableList();
            string current = rootOid;

            while (true)
            {
                Message request = new Message()
                {
                    Type = PduType.GetNextRequest,
                    Version = version,
                    Community = community,
                    RequestId = NextRequestId(),
                };
                request.Variables.Add(new Variable(current));

                Message response = Request(request, peer, retries, timeout);

                // noSuchName (or any other error) ends the walk: in SNMPv1 it marks the end of the MIB.
                if (response.ErrorStatus != 0 || response.Variables.Count == 0)
                {
                    break;
                }

                Variable variable = response.Variables[0];
                if (variable.Id != rootOid && !variable.Id.StartsWith(rootOid + ".", StringComparison.Ordinal))
                {
                    break;
                }

                // An agent that doesn't move forward would make the walk endless.
                if (CompareOids(variable.Id, current) <= 0)
                {
                    break;
                }

                result.Add(variable.Id, variable);
                current = variable.Id;
            }

            return result;
        }

        /// <summary>
        /// Sends request as a GetRequest to address:port with a fresh request id, up to three tries
        /// of 1000 ms, and returns the response, also when its error status is not zero.
        /// </summary>
        public Message GetResponse(GetMessage request, string address, int port)
        {
            request.RequestId = NextRequestId();
            return Request(request, new System.Net.IPEndPoint(IPAddress.Parse(address), port), 3, 1000);
        }

        public void Dispose()
        {
            _socket.Dispose();
        }

        /// <summary>
        /// Sends the request up to tries times and returns the first GetResponse from the peer's
        /// address with the request's id, also one that answers an earlier try.
        /// </summary>
        private Message Request(Message request, System.Net.IPEndPoint peer, int tries, int timeout)
        {
            byte[] data = request.Encode();
            System.Net.IPEndPoint target = ToSocketFamily(_socket, peer);
            int waitMilliseconds = Math.Max(0, timeout);

            for (int attempt = 0; attempt < Math.Max(1, tries); attempt++)
            {
                _socket.SendTo(data, target);

                Stopwatch watch = Stopwatch.StartNew();
                while (true)
                {
                    long remaining = Math.Max(0L, waitMilliseconds - watch.ElapsedMilliseconds);
                    if (!_socket.Poll((int)(remaining * 1000), SelectMode.SelectRead))
                    {
                        break;
                    }

                    EndPoint sender = new System.Net.IPEndPoint(
                        _socket.AddressFamily == AddressFamily.InterNetworkV6 ? IPAddress.IPv6Any : IPAddress.Any, 0);
                    int count = _socket.ReceiveFrom(_buffer, ref sender);

                    Message response;
                    try
                    {
                        response = Message.Decode(_buffer, count);
                    }
                    catch (FormatException)
                    {
                        continue;
                    }

                    if (response.Type == PduType.GetResponse
                        && response.RequestId == request.RequestId
                        && SameAddress(((System.Net.IPEndPoint)sender).Address, peer.Address))
                    {
                        return response;
                    }
                }
            }

            throw new TimeoutException("No SNMP response from " + peer + ".");
        }

        #region Helpers shared with the broadcast search

        internal static int NextRequestId()
        {
            return Interlocked.Increment(ref _lastRequestId) & 0x7FFFFFFF;
        }

        /// <summary>
        /// Maps the peer's address to the socket's family (IPv4 to IPv4-mapped IPv6 on an IPv6 socket).
        /// </summary>
        internal static System.Net.IPEndPoint ToSocketFamily(Socket socket, System.Net.IPEndPoint peer)
        {
            if (socket.AddressFamily == AddressFamily.InterNetworkV6 && peer.AddressFamily == AddressFamily.InterNetwork)
            {
                return new System.Net.IPEndPoint(peer.Address.MapToIPv6(), peer.Port);
            }

            if (socket.AddressFamily == AddressFamily.InterNetwork && peer.Address.IsIPv4MappedToIPv6)
            {
                return new System.Net.IPEndPoint(peer.Address.MapToIPv4(), peer.Port);
            }

            return peer;
        }

        /// <summary>
        /// Compares two addresses, an IPv4 address being equal to its IPv4-mapped IPv6 form.
        /// </summary>
        internal static bool SameAddress(IPAddress a, IPAddress b)
        {
            if (a.IsIPv4MappedToIPv6)
            {
                a = a.MapToIPv4();
            }

            if (b.IsIPv4MappedToIPv6)
            {
                b = b.MapToIPv4();
            }

            return a.Equals(b);
        }

        #endregion

        /// <summary>
        /// Compares dotted OIDs arc by arc.
        /// </summary>
        private static int CompareOids(string a, string b)
        {
            string[] x = a.Split('.');
            string[] y = b.Split('.');

            for (int i = 0; i < x.Length && i < y.Length; i++)
            {
                int c = ulong.Parse(x[i], System.Globalization.CultureInfo.InvariantCulture)
                    .CompareTo(ulong.Parse(y[i], System.Globalization.CultureInfo.InvariantCulture));
                if (c != 0)
                {
                    return c;
                }
            }

            return x.Length.CompareTo(y.Length);
        }
    }
}
