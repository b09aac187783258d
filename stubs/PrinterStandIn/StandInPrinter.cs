// Stand-in for a DORRELOR printer (the device): one printer read from a plain data file, with its
// address, community, discovery flag and its SNMP values sorted by OID.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using Dart.Snmp;

namespace PrinterStandIn
{
    /// <summary>
    /// One SNMP value of a stand-in printer.
    /// </summary>
    internal sealed class StandInValue
    {
        public string Oid;
        public uint[] Arcs;
        public SnmpType Type;
        public object Value;

        public Variable ToVariable()
        {
            return new Variable(Oid, Type, Value);
        }
    }

    /// <summary>
    /// One stand-in printer. Read parses a data file like this:
    /// <code>
    /// # comment lines and blank lines are skipped
    /// address 127.0.0.2
    /// community public
    /// discoverable yes
    /// 1.3.6.1.2.1.1.1.0 string DORRELOR 3300
    /// </code>
    /// Value types: int, string, hex (octets as hex digits), oid, ip, counter, gauge, ticks.
    /// </summary>
    internal sealed class StandInPrinter
    {
        private const string SysNameOid = "1.3.6.1.2.1.1.5.0";

        public IPAddress Address;
        public string Community = "public";
        public bool Discoverable;
        public string Name;

        /// <summary>
        /// Sorted by OID, arc by arc.
        /// </summary>
        public List<StandInValue> Values = new List<StandInValue>();

        private readonly Dictionary<string, StandInValue> _byOid = new Dictionary<string, StandInValue>(StringComparer.Ordinal);

        public static StandInPrinter Read(string path)
        {
            StandInPrinter printer = new StandInPrinter();
            string[] lines = File.ReadAllLines(path);
            for (int i = 0; i < lines.Length; i++)
            {
                string line = lines[i].Trim();
                if (line.Length == 0 || line.StartsWith("#", StringComparison.Ordinal))
                {
                    continue;
                }

                try
                {
                    printer.ReadLine(line);
                }
                catch (Exception ex)
                {
                    throw new FormatException(string.Format(CultureInfo.InvariantCulture, "{0}({1}): {2}", path, i + 1, ex.Message), ex);
                }
            }

            if (printer.Address == null)
            {
                throw new FormatException(path + ": no address line");
            }

            printer.Values.Sort((a, b) => CompareArcs(a.Arcs, b.Arcs));
            StandInValue sysName;
            printer.Name = printer._byOid.TryGetValue(SysNameOid, out sysName)
                ? Encoding.UTF8.GetString((byte[])sysName.Value)
                : Path.GetFileNameWithoutExtension(path);
            return printer;
        }

        /// <summary>
        /// The value stored under exactly this OID, or null.
        /// </summary>
        public StandInValue Get(string oid)
        {
            StandInValue value;
            return _byOid.TryGetValue(NormalizeOid(oid), out value) ? value : null;
        }

        /// <summary>
        /// The first value whose OID sorts after this one, or null past the end.
        /// </summary>
        public StandInValue GetNext(string oid)
        {
            uint[] arcs = ParseArcs(NormalizeOid(oid));
            foreach (StandInValue value in Values)
            {
                if (CompareArcs(value.Arcs, arcs) > 0)
                {
                    return value;
                }
            }

            return null;
        }

        private void ReadLine(string line)
        {
            string[] parts = line.Split(new[] { ' ', '\t' }, 3, StringSplitOptions.RemoveEmptyEntries);
            switch (parts[0])
            {
                case "address":
                    Address = IPAddress.Parse(parts[1]);
                    return;
                case "community":
                    Community = parts[1];
                    return;
                case "discoverable":
                    Discoverable = parts[1] == "yes";
                    return;
            }

            if (parts.Length < 2)
            {
                throw new FormatException("expected: OID type value");
            }

            // The value is the rest of the line, so texts keep their inner spaces.
            string text = parts.Length > 2 ? parts[2] : string.Empty;
            StandInValue value = new StandInValue();
            value.Oid = NormalizeOid(parts[0]);
            value.Arcs = ParseArcs(value.Oid);
            switch (parts[1])
            {
                case "int":
                    value.Type = SnmpType.Integer;
                    value.Value = int.Parse(text, NumberStyles.Integer, CultureInfo.InvariantCulture);
                    break;
                case "string":
                    value.Type = SnmpType.OctetString;
                    value.Value = Encoding.UTF8.GetBytes(text);
                    break;
                case "hex":
                    value.Type = SnmpType.OctetString;
                    value.Value = Convert.FromHexString(text.Replace(" ", string.Empty).Replace(":", string.Empty));
                    break;
                case "oid":
                    value.Type = SnmpType.ObjectIdentifier;
                    ParseArcs(NormalizeOid(text));
                    value.Value = NormalizeOid(text);
                    break;
                case "ip":
                    value.Type = SnmpType.IpAddress;
                    value.Value = IPAddress.Parse(text);
                    break;
                case "counter":
                    value.Type = SnmpType.Counter32;
                    value.Value = uint.Parse(text, NumberStyles.None, CultureInfo.InvariantCulture);
                    break;
                case "gauge":
                    value.Type = SnmpType.Gauge32;
                    value.Value = uint.Parse(text, NumberStyles.None, CultureInfo.InvariantCulture);
                    break;
                case "ticks":
                    value.Type = SnmpType.TimeTicks;
                    value.Value = uint.Parse(text, NumberStyles.None, CultureInfo.InvariantCulture);
                    break;
                default:
                    throw new FormatException("unknown type " + parts[1]);
            }

            if (_byOid.ContainsKey(value.Oid))
            {
                throw new FormatException("OID " + value.Oid + " given twice");
            }

            _byOid.Add(value.Oid, value);
            Values.Add(value);
        }

        private static string NormalizeOid(string oid)
        {
            return oid.Trim().TrimStart('.');
        }

        private static uint[] ParseArcs(string oid)
        {
            string[] parts = oid.Split('.');
            uint[] arcs = new uint[parts.Length];
            for (int i = 0; i < parts.Length; i++)
            {
                arcs[i] = uint.Parse(parts[i], NumberStyles.None, CultureInfo.InvariantCulture);
            }

            return arcs;
        }

        /// <summary>
        /// Compares arc by arc as numbers; a prefix sorts before the longer OID.
        /// </summary>
        private static int CompareArcs(uint[] a, uint[] b)
        {
            int length = Math.Min(a.Length, b.Length);
            for (int i = 0; i < length; i++)
            {
                if (a[i] != b[i])
                {
                    return a[i] < b[i] ? -1 : 1;
                }
            }

            return a.Length.CompareTo(b.Length);
        }
    }
}
