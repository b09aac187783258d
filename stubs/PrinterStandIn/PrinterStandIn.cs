// Stand-in for DORRELOR printers (the devices): a plain SNMPv1 agent that serves the printers read
// from data files, each on its own loopback address, port 161, plus a discovery address whose
// requests every discoverable printer answers from its own socket.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Dart.Snmp;
using IPEndPoint = System.Net.IPEndPoint;

namespace PrinterStandIn
{
    public sealed class PrinterStandIn : IDisposable
    {
        private const int SnmpPort = 161;
        private const int NoSuchName = 2;

        private readonly List<StandInPrinter> _printers = new List<StandInPrinter>();
        private readonly List<Socket> _printerSockets = new List<Socket>();
        private readonly List<Socket> _allSockets = new List<Socket>();
        private volatile bool _disposed;

        private PrinterStandIn()
        {
        }

        /// <summary>
        /// Read by Main to list the printers.
        /// </summary>
        internal IList<StandInPrinter> Printers
        {
            get { return _printers; }
        }

        /// <summary>
        /// Reads every *.txt in dataDirectory (one printer each), binds one UDP socket per printer on
        /// its address:161 and one on discoveryAddress:161, and serves them on background threads.
        /// </summary>
        public static PrinterStandIn Start(string dataDirectory, IPAddress discoveryAddress)
        {
            PrinterStandIn standIn = new PrinterStandIn();
            try
            {
                string[] files = Directory.GetFiles(dataDirectory, "*.txt");
                Array.Sort(files, StringComparer.Ordinal);
                foreach (string file in files)
                {
                    StandInPrinter printer = StandInPrinter.Read(file);
                    Socket socket = standIn.Bind(printer.Address);
                    standIn._printers.Add(printer);
                    standIn._printerSockets.Add(socket);
                }

                Socket discoverySocket = standIn.Bind(discoveryAddress);

                List<int> discoverable = new List<int>();
                for (int i = 0; i < standIn._printers.Count; i++)
                {
                    standIn.Serve(standIn._printerSockets[i], new[] { i });
                    if (standIn._printers[i].Discoverable)
                    {
                        discoverable.Add(i);
                    }
                }

                standIn.Serve(discoverySocket, discoverable);
            }
            catch
            {
                standIn.Dispose();
                throw;
            }

            return standIn;
        }

        /// <summary>
        /// Closes every socket; the serving threads end with them.
        /// </summary>
        public void Dispose()
        {
            _disposed = true;
            lock (_allSockets)
            {
                foreach (Socket socket in _allSockets)
                {
                    socket.Dispose();
                }

                _allSockets.Clear();
            }
        }

        private Socket Bind(IPAddress address)
        {
            Socket socket = new Socket(address.AddressFamily, SocketType.Dgram, ProtocolType.Udp);
            lock (_allSockets)
            {
                _allSockets.Add(socket);
            }

            socket.Bind(new IPEndPoint(address, SnmpPort));
            return socket;
        }

        /// <summary>
        /// Receives on the socket until it is closed; every request is answered by each printer
        /// that answerers lists, from that printer's own socket.
        /// </summary>
        private void Serve(Socket socket, IList<int> answerers)
        {
            Thread thread = new Thread(() =>
            {
                byte[] buffer = new byte[65535];
                while (true)
                {
                    EndPoint sender = new IPEndPoint(IPAddress.Any, 0);
                    int count;
                    try
                    {
                        count = socket.ReceiveFrom(buffer, ref sender);
                    }
                    catch (ObjectDisposedException)
                    {
                        return;
                    }
                    catch (SocketException)
                    {
                        if (_disposed)
                        {
                            return;
                        }

                        // A late ICMP error from an earlier answer; keep serving.
                        continue;
                    }

                    Message request;
                    try
                    {
                        request = Message.Decode(buffer, count);
                    }
                    catch
                    {
                        continue;
                    }

                    foreach (int index in answerers)
                    {
                        try
                        {
                            Message response = Answer(_printers[index], request);
                            if (response != null)
                            {
                                _printerSockets[index].SendTo(response.Encode(), sender);
                            }
                        }
                        catch (ObjectDisposedException)
                        {
                            return;
                        }
                        catch (SocketException)
                        {
                        }
                    }
                }
            });
            thread.IsBackground = true;
            thread.Name = "PrinterStandIn " + socket.LocalEndPoint;
            thread.Start();
        }

        /// <summary>
        /// The printer's response to one request, or null when it gives none (wrong community or
        /// not a Get / GetNext).
        /// </summary>
        private static Message Answer(StandInPrinter printer, Message request)
        {
            if (request.Community != printer.Community)
            {
                return null;
            }

            if (request.Type != PduType.GetRequest && request.Type != PduType.GetNextRequest)
            {
                return null;
            }

            Message response = new Message();
            response.Type = PduType.GetResponse;
            response.Version = request.Version;
            response.Community = request.Community;
            response.RequestId = request.RequestId;

            for (int i = 0; i < request.Variables.Count; i++)
            {
                string oid = request.Variables[i].Id;
                StandInValue value;
                try
                {
                    value = request.Type == PduType.GetRequest ? printer.Get(oid) : printer.GetNext(oid);
                }
                catch (FormatException)
                {
                    value = null;
                }

                if (value == null)
                {
                    // noSuchName: the request's variables go back unchanged.
                    response.ErrorStatus = NoSuchName;
                    response.ErrorIndex = i + 1;
                    response.Variables.Clear();
                    response.Variables.AddRange(request.Variables);
                    return response;
                }

                response.Variables.Add(value.ToVariable());
            }

            return response;
        }
    }
}
