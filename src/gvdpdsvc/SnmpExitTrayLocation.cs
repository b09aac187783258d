/*
 * Holds one exit tray value with its table index. ToString prints the value in the invariant
 * culture, so 3 is "3" whatever the UI culture.
 */
using System;
using System.Globalization;

namespace gvdpdsvc
{
    [Serializable]
    public class SnmpExitTrayLocation
    {
        public int Value { get; set; }
        public uint Index { get; set; }

        public SnmpExitTrayLocation()
        {
            Index = 0;
            Value = 0;
        }

        public SnmpExitTrayLocation(uint index, int value)
        {
            Index = index;
            Value = value;
        }

        public override string ToString()
        {
            return Value.ToString(CultureInfo.InvariantCulture);
        }
    }
}
