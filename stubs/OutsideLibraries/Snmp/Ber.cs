// Stand-in for the outside library Dart.Snmp: the BER encoding (ASN.1 basic encoding rules) of the
// SNMPv1 types, written for this project.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;

namespace Dart.Snmp
{
    internal static class Ber
    {
        public const byte Integer = 0x02;
        public const byte OctetString = 0x04;
        public const byte Null = 0x05;
        public const byte ObjectIdentifier = 0x06;
        public const byte Sequence = 0x30;
        public const byte IpAddress = 0x40;
        public const byte Counter32 = 0x41;
        public const byte Gauge32 = 0x42;
        public const byte TimeTicks = 0x43;

        #region Writing

        /// <summary>
        /// Tag, length (short form below 128, else long form) and contents.
        /// </summary>
        public static byte[] Tlv(byte tag, byte[] contents)
        {
            List<byte> result = new List<byte>(contents.Length + 6);
            result.Add(tag);

            if (contents.Length < 0x80)
            {
                result.Add((byte)contents.Length);
            }
            else
            {
                List<byte> length = new List<byte>();
                for (int n = contents.Length; n > 0; n >>= 8)
                {
                    length.Insert(0, (byte)(n & 0xFF));
                }

                result.Add((byte)(0x80 | length.Count));
                result.AddRange(length);
            }

            result.AddRange(contents);
            return result.ToArray();
        }

        public static byte[] Concat(params byte[][] parts)
        {
            List<byte> result = new List<byte>();
            foreach (byte[] part in parts)
            {
                result.AddRange(part);
            }

            return result.ToArray();
        }

        /// <summary>
        /// Signed two's complement, big-endian, in the fewest bytes.
        /// </summary>
        public static byte[] EncodeInteger(byte tag, int value)
        {
            byte[] bytes = { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value };
            int start = 0;

            // A leading byte may go when it only repeats the sign of the next byte.
            while (start < 3
                   && (bytes[start] == 0x00 && (bytes[start + 1] & 0x80) == 0
                       || bytes[start] == 0xFF && (bytes[start + 1] & 0x80) != 0))
            {
                start++;
            }

            return Tlv(tag, bytes[start..]);
        }

        /// <summary>
        /// Unsigned, big-endian, in the fewest bytes, with a leading 0x00 where the top bit is set.
        /// </summary>
        public static byte[] EncodeUnsigned(byte tag, uint value)
        {
            byte[] bytes = { 0x00, (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value };
            int start = 0;

            while (start < 4 && bytes[start] == 0x00 && (bytes[start + 1] & 0x80) == 0)
            {
                start++;
            }

            return Tlv(tag, bytes[start..]);
        }

        /// <summary>
        /// The first two arcs share one sub-identifier (40 * first + second); every sub-identifier
        /// is written base 128, high groups first, with the top bit set on all but the last byte.
        /// </summary>
        public static byte[] EncodeOid(string oid)
        {
            string[] parts = oid.Split('.');
            if (parts.Length < 2)
            {
                throw new FormatException("An OID needs at least two arcs: " + oid);
            }

            ulong[] arcs = new ulong[parts.Length];
            for (int i = 0; i < parts.Length; i++)
            {
                arcs[i] = uint.Parse(parts[i], NumberStyles.None, CultureInfo.InvariantCulture);
            }

            if (arcs[0] > 2 || arcs[0] < 2 && arcs[1] > 39)
            {
                throw new FormatException("Invalid first arcs in OID: " + oid);
            }

            List<byte> contents = new List<byte>();
            AddSubIdentifier(contents, arcs[0] * 40 + arcs[1]);
            for (int i = 2; i < arcs.Length; i++)
            {
                AddSubIdentifier(contents, arcs[i]);
            }

            return Tlv(ObjectIdentifier, contents.ToArray());
        }

        private static void AddSubIdentifier(List<byte> contents, ulong value)
        {
            List<byte> groups = new List<byte>();
            groups.Add((byte)(value & 0x7F));
            for (value >>= 7; value > 0; value >>= 7)
            {
                groups.Insert(0, (byte)(0x80 | (value & 0x7F)));
            }

            contents.AddRange(groups);
        }

        public static byte[] EncodeValue(Variable variable)
        {
            switch (variable.Type)
            {
                case SnmpType.Integer:
                    return EncodeInteger(Integer, Convert.ToInt32(variable.Value, CultureInfo.InvariantCulture));
                case SnmpType.OctetString:
                    return Tlv(OctetString, (byte[])variable.Value ?? new byte[0]);
                case SnmpType.Null:
                    return Tlv(Null, new byte[0]);
                case SnmpType.ObjectIdentifier:
                    return EncodeOid((string)variable.Value);
                case SnmpType.IpAddress:
                    return Tlv(IpAddress, ((IPAddress)variable.Value).MapToIPv4().GetAddressBytes());
                case SnmpType.Counter32:
                    return EncodeUnsigned(Counter32, Convert.ToUInt32(variable.Value, CultureInfo.InvariantCulture));
                case SnmpType.Gauge32:
                    return EncodeUnsigned(Gauge32, Convert.ToUInt32(variable.Value, CultureInfo.InvariantCulture));
                case SnmpType.TimeTicks:
                    return EncodeUnsigned(TimeTicks, Convert.ToUInt32(variable.Value, CultureInfo.InvariantCulture));
                default:
                    throw new ArgumentException("Unknown SNMP type " + variable.Type);
            }
        }

        #endregion
    }

    /// <summary>
    /// Reads BER elements from a range of bytes; throws FormatException on malformed data.
    /// </summary>
    internal class BerReader
    {
        private readonly byte[] _data;
        private int _position;
        private readonly int _end;

        public BerReader(byte[] data, int offset, int count)
        {
            if (data == null || offset < 0 || count < 0 || offset + count > data.Length)
            {
                throw new FormatException("Invalid data range.");
            }

            _data = data;
            _position = offset;
            _end = offset + count;
        }

        public bool AtEnd
        {
            get { return _position >= _end; }
        }

        public void ExpectEnd()
        {
            if (!AtEnd)
            {
                throw new FormatException("Unexpected data after the last element.");
            }
        }

        /// <summary>
        /// Reads one element and returns its tag; offset and length give its contents.
        /// </summary>
        public byte Read(out int offset, out int length)
        {
            if (_end - _position < 2)
            {
                throw new FormatException("Element truncated.");
            }

            byte tag = _data[_position++];
            int first = _data[_position++];

            if (first < 0x80)
            {
                length = first;
            }
            else
            {
                int count = first & 0x7F;
                if (count == 0 || count > 4 || _end - _position < count)
                {
                    throw new FormatException("Unsupported or truncated length.");
                }

                long value = 0;
                for (int i = 0; i < count; i++)
                {
                    value = (value << 8) | _data[_position++];
                }

                if (value > int.MaxValue)
                {
                    throw new FormatException("Length too large.");
                }

                length = (int)value;
            }

            if (_end - _position < length)
            {
                throw new FormatException("Element contents truncated.");
            }

            offset = _position;
            _position += length;
            return tag;
        }

        /// <summary>
        /// Reads an element that must have the given tag and returns a reader over its contents.
        /// </summary>
        public BerReader ReadConstructed(byte expectedTag)
        {
            byte tag = Read(out int offset, out int length);
            if (tag != expectedTag)
            {
                throw new FormatException(string.Format(CultureInfo.InvariantCulture, "Expected tag 0x{0:X2}, found 0x{1:X2}.", expectedTag, tag));
            }

            return new BerReader(_data, offset, length);
        }

        public int ReadInteger()
        {
            byte tag = Read(out int offset, out int length);
            if (tag != Ber.Integer)
            {
                throw new FormatException("Expected an INTEGER.");
            }

            return DecodeInteger(offset, length);
        }

        public byte[] ReadOctetString()
        {
            byte tag = Read(out int offset, out int length);
            if (tag != Ber.OctetString)
            {
                throw new FormatException("Expected an OCTET STRING.");
            }

            return _data[offset..(offset + length)];
        }

        public string ReadOid()
        {
            byte tag = Read(out int offset, out int length);
            if (tag != Ber.ObjectIdentifier)
            {
                throw new FormatException("Expected an OBJECT IDENTIFIER.");
            }

            return DecodeOid(offset, length);
        }

        /// <summary>
        /// Reads one value of the types SNMPv1 knows.
        /// </summary>
        public Variable ReadValue(string id)
        {
            byte tag = Read(out int offset, out int length);
            switch (tag)
            {
                case Ber.Integer:
                    return new Variable(id, SnmpType.Integer, DecodeInteger(offset, length));
                case Ber.OctetString:
                    return new Variable(id, SnmpType.OctetString, _data[offset..(offset + length)]);
                case Ber.Null:
                    if (length != 0)
                    {
                        throw new FormatException("NULL with contents.");
                    }

                    return new Variable(id);
                case Ber.ObjectIdentifier:
                    return new Variable(id, SnmpType.ObjectIdentifier, DecodeOid(offset, length));
                case Ber.IpAddress:
                    if (length != 4)
                    {
                        throw new FormatException("IpAddress must have four octets.");
                    }

                    return new Variable(id, SnmpType.IpAddress, new IPAddress(_data[offset..(offset + 4)]));
                case Ber.Counter32:
                    return new Variable(id, SnmpType.Counter32, DecodeUnsigned(offset, length));
                case Ber.Gauge32:
                    return new Variable(id, SnmpType.Gauge32, DecodeUnsigned(offset, length));
                case Ber.TimeTicks:
                    return new Variable(id, SnmpType.TimeTicks, DecodeUnsigned(offset, length));
                default:
                    throw new FormatException(string.Format(CultureInfo.InvariantCulture, "Unsupported value tag 0x{0:X2}.", tag));
            }
        }

        private int DecodeInteger(int offset, int length)
        {
            if (length < 1 || length > 4)
            {
                throw new FormatException("INTEGER length out of range.");
            }

            // Sign-extend from the first byte.
            int value = (sbyte)_data[offset];
            for (int i = 1; i < length; i++)
            {
                value = (value << 8) | _data[offset + i];
            }

            return value;
        }

        private uint DecodeUnsigned(int offset, int length)
        {
            if (length < 1 || length > 5 || length == 5 && _data[offset] != 0x00)
            {
                throw new FormatException("Unsigned value out of range.");
            }

            uint value = 0;
            for (int i = 0; i < length; i++)
            {
                value = (value << 8) | _data[offset + i];
            }

            return value;
        }

        private string DecodeOid(int offset, int length)
        {
            if (length < 1)
            {
                throw new FormatException("Empty OBJECT IDENTIFIER.");
            }

            List<string> arcs = new List<string>();
            ulong value = 0;
            bool first = true;

            for (int i = 0; i < length; i++)
            {
                byte b = _data[offset + i];
                value = (value << 7) | (uint)(b & 0x7F);
                if (value > uint.MaxValue + 80UL)
                {
                    throw new FormatException("OID arc too large.");
                }

                if ((b & 0x80) != 0)
                {
                    continue;
                }

                if (first)
                {
                    // The first sub-identifier holds the first two arcs.
                    ulong top = value < 40 ? 0UL : value < 80 ? 1UL : 2UL;
                    arcs.Add(top.ToString(CultureInfo.InvariantCulture));
                    arcs.Add((value - top * 40).ToString(CultureInfo.InvariantCulture));
                    first = false;
                }
                else
                {
                    if (value > uint.MaxValue)
                    {
                        throw new FormatException("OID arc too large.");
                    }

                    arcs.Add(value.ToString(CultureInfo.InvariantCulture));
                }

                value = 0;
            }

            if ((_data[offset + length - 1] & 0x80) != 0)
            {
                throw new FormatException("OID ends inside a sub-identifier.");
            }

            return string.Join(".", arcs);
        }
    }
}
