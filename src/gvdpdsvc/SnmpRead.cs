/*
 * Base for the printer readers: a subclass sets RootOid and may override Read, Fill, Default and
 * Reset. DoSnmpWork calls Read, then Fill with the result, or Default when Read returns null.
 * Reset, Fill and Default do nothing here.
 */
using System;
using System.Net;
using De.Lantavo.BroadcastSearch;
using Dart.Snmp;
using VariableCollection = Dart.Snmp.VariableCollection;
using VariableList = Dart.Snmp.VariableList;

namespace gvdpdsvc
{
    [Serializable]
    public abstract class SnmpRead
    {
        protected SnmpRead()
        {
            // 100000000 is a sixth of the 600000000 marked as one minute elsewhere, so it is ten
            // seconds in the same units.
            TickTimeout = 100000000;
        }

        public string RootOid { get; protected set; }
        public string IpAddress { get; set; }

        public virtual void Reset()
        {
        }

        public virtual void Fill(VariableList x)
        {
        }

        public virtual VariableList Read(LantavoDorrelorAgent agent, Manager manager, string snmpCommunity="public")
        {
            // Parse runs outside the try, so an address that is not a valid IP literal throws to
            // the caller rather than being retried.
            var ip = IPAddress.Parse(agent.IpAddress);
            var peer = new Dart.Snmp.IPEndPoint(agent.IpAddress, ip.AddressFamily, 161);
            var success = false;

            int timeout = 100;

            // Trace: a walk with timeout 100 fails, so the next uses 10. When that fails, timeout
            // becomes 1, the loop ends and Read returns null, so at most two walks run.
            while (!success)
            {
                try
                {
                    // Each attempt opens a new socket on any IPv6 address and a free port. The
                    // socket is disposed whether the walk returns or throws.
                    using (SnmpSocket s = new SnmpSocket(manager, new System.Net.IPEndPoint(IPAddress.IPv6Any, 0), true))
                    {
                        return s.Walk(RootOid, SnmpVersion.Ver1, snmpCommunity, null, peer, 3, timeout);
                    }
                }
                catch
                {
                    timeout = timeout / 10;

                    if (timeout == 1)
                    {
                        success = true;
                    }
                }
            }

            return null;
        }

        public virtual void Default()
        {
        }

        public int TickTimeout { get; protected set; }
    }
}
