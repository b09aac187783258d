/*
 * Sends a Wake-on-LAN magic packet over UDP and checks whether a host answers a single ping.
 * Neither method passes an exception on to its caller.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using De.Lantavo.Common;

namespace De.Lantavo.DorrelorStatus
{
    public static class Wol
    {
        private static readonly IEnumerable<byte> _header = Enumerable.Repeat((byte)0xFF, 6);

        public static void SendWakeOnLan(byte[] macAddress)
        {
            List<byte> magicPacket = new List<byte>();
            magicPacket.AddRange(Wol._header);

            // After the six 0xFF bytes, the MAC address is repeated 16 times, which is the magic
            // packet layout; a 6-byte address gives 6 + 16 × 6 = 102 bytes. A null array throws
            // here, outside the try.
            for (int i = 0; i < 16; i++)
            {
                magicPacket.AddRange(macAddress);
            }

            try
            {
                using (UdpClient client = new UdpClient())
                {
                    // Broadcast is allowed before Connect, since connecting to a broadcast address
                    // without it is refused.
                    client.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast, 1);
                    // The target address comes from the WakeOnLanAddress app setting and defaults
                    // to the limited broadcast address.
                    client.Connect(IPAddress.Parse(LantavoNewTools.ReadNonEnumValue(new AppSettingsReader(), "WakeOnLanAddress", "255.255.255.255")), 12287);
                    client.Send(magicPacket.ToArray(), magicPacket.Count);
                }
            }
            catch 
            {
            }
        }

        public static bool IsAlive(string ipAddress)
        {
            try
            {
                using (Ping ping = new Ping())
                {
                    // Waits up to 2000 ms for a reply. Any failure, including a host name that
                    // cannot be resolved, returns false.
                    return ping.Send(ipAddress, 2000).Status == IPStatus.Success;
                }
            }
            catch
            {
                return false;
            }
        }
    }
}
