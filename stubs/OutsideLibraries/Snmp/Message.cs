// Stand-in for the outside library Dart.Snmp: an SNMPv1 message and its BER encoding and decoding.
using System;
using System.Collections.Generic;
using System.Text;

namespace Dart.Snmp
{
    /// <summary>
    /// SEQUENCE { version, community, PDU { request-id, error-status, error-index,
    /// SEQUENCE OF SEQUENCE { name, value } } }.
    /// </summary>
    public class Message
    {
        public Message()
        {
            Type = PduType.GetRequest;
            Version = SnmpVersion.Ver1;
            Community = "public";
            Variables = new VariableCollection();
        }

        public PduType Type { get; set; }

        public SnmpVersion Version { get; set; }

        public string Community { get; set; }

        public int RequestId { get; set; }

        /// <summary>
        /// 0 noError, 1 tooBig, 2 noSuchName, 3 badValue, 4 readOnly, 5 genErr.
        /// </summary>
        public int ErrorStatus { get; set; }

        public int ErrorIndex { get; set; }

        public VariableCollection Variables { get; }

        public byte[] Encode()
        {
            List<byte> bindings = new List<byte>();
            foreach (Variable variable in Variables)
            {
                bindings.AddRange(Ber.Tlv(Ber.Sequence, Ber.Concat(Ber.EncodeOid(variable.Id), Ber.EncodeValue(variable))));
            }

            byte[] pdu = Ber.Tlv((byte)Type, Ber.Concat(
                Ber.EncodeInteger(Ber.Integer, RequestId),
                Ber.EncodeInteger(Ber.Integer, ErrorStatus),
                Ber.EncodeInteger(Ber.Integer, ErrorIndex),
                Ber.Tlv(Ber.Sequence, bindings.ToArray())));

            return Ber.Tlv(Ber.Sequence, Ber.Concat(
                Ber.EncodeInteger(Ber.Integer, (int)Version),
                Ber.Tlv(Ber.OctetString, Encoding.UTF8.GetBytes(Community ?? string.Empty)),
                pdu));
        }

        /// <summary>
        /// Decodes the first count bytes of data; throws FormatException when they are not one
        /// SNMPv1 Get, GetNext or GetResponse message.
        /// </summary>
        public static Message Decode(byte[] data, int count)
        {
            BerReader outer = new BerReader(data, 0, count);
            BerReader message = outer.ReadConstructed(Ber.Sequence);
            outer.ExpectEnd();

            Message result = new Message();

            int version = message.ReadInteger();
            // Only SNMPv1 is decoded here, and only Get, GetNext and GetResponse PDUs; the library
            // also handles SNMPv2c and SNMPv3 and other PDUs such as Set.
            if (version != (int)SnmpVersion.Ver1)
            {
                throw new FormatException("Not an SNMPv1 message.");
            }

            result.Version = SnmpVersion.Ver1;
            result.Community = Encoding.UTF8.GetString(message.ReadOctetString());

            byte tag = message.Read(out int pduOffset, out int pduLength);
            if (tag != (byte)PduType.GetRequest && tag != (byte)PduType.GetNextRequest && tag != (byte)PduType.GetResponse)
            {
                throw new FormatException("Unsupported PDU type.");
            }

            message.ExpectEnd();
            result.Type = (PduType)tag;

            BerReader pdu = new BerReader(data, pduOffset, pduLength);
            result.RequestId = pdu.ReadInteger();
            result.ErrorStatus = pdu.ReadInteger();
            result.ErrorIndex = pdu.ReadInteger();

            BerReader bindings = pdu.ReadConstructed(Ber.Sequence);
            pdu.ExpectEnd();

            while (!bindings.AtEnd)
            {
                BerReader binding = bindings.ReadConstructed(Ber.Sequence);
                string id = binding.ReadOid();
                result.Variables.Add(binding.ReadValue(id));
                binding.ExpectEnd();
            }

            return result;
        }
    }

    /// <summary>
    /// A GetRequest message.
    /// </summary>
    public class GetMessage : Message
    {
        public GetMessage()
        {
            Type = PduType.GetRequest;
        }
    }
}
