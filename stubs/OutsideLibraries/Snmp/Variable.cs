// Stand-in for the outside library Dart.Snmp: one SNMP variable binding and the two lists of them
// that the DORRELOR Status code uses.
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace Dart.Snmp
{
    /// <summary>
    /// An OID with a typed value. Value is an int for Integer, byte[] for OctetString, null for Null,
    /// a dotted string for ObjectIdentifier, an IPAddress for IpAddress and a uint for Counter32,
    /// Gauge32 and TimeTicks.
    /// </summary>
    public class Variable
    {
        /// <summary>
        /// A variable with a Null value, as sent in a request.
        /// </summary>
        public Variable(string id)
            : this(id, SnmpType.Null, null)
        {
        }

        public Variable(string id, SnmpType type, object value)
        {
            Id = id;
            Type = type;
            Value = value;
        }

        /// <summary>
        /// Dotted OID without a leading dot.
        /// </summary>
        public string Id { get; }

        public SnmpType Type { get; }

        public object Value { get; }

        /// <summary>
        /// The value as text: octets as UTF-8, numbers in the invariant culture, an OID dotted and
        /// Null as an empty string.
        /// </summary>
        public override string ToString()
        {
            if (Value == null)
            {
                return string.Empty;
            }

            if (Value is byte[] octets)
            {
                return Encoding.UTF8.GetString(octets);
            }

            return System.Convert.ToString(Value, CultureInfo.InvariantCulture);
        }
    }

    public class VariableCollection : List<Variable>
    {
    }

    /// <summary>
    /// Variables in order, each with its OID as key.
    /// </summary>
    public class VariableList : List<KeyValuePair<string, Variable>>
    {
        public void Add(string oid, Variable variable)
        {
            Add(new KeyValuePair<string, Variable>(oid, variable));
        }

        public void Add(Variable variable)
        {
            Add(variable.Id, variable);
        }
    }
}
