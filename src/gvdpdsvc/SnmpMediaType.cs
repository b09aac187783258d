/*
 * Names a media type with its table index, id and type code.
 */
using System;

namespace gvdpdsvc
{
    [Serializable]
    public class SnmpMediaType
    {
        public string name;
        public uint index;
        public long Id;
        public uint Type;

        public SnmpMediaType()
        {
            // An unset entry has UInt32.MaxValue for index and Type and -1 for Id, so it can be
            // told apart from an entry whose index or id is 0.
            name = null;
            index = UInt32.MaxValue;
            Id = -1;
            Type = UInt32.MaxValue;
        }

        public SnmpMediaType(string name, uint index, long id, uint type)
        {
            this.name = name;
            this.index = index;
            Id = id;
            Type = type;
        }

        public override string ToString()
        {
            return name;
        }
    }
}
