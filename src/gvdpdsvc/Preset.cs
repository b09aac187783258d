/*
 * Plain serializable records for a named preset with an id, and for a configuration name/value
 * pair. Each carries a table index that defaults to 0 and shows its name as its text.
 */
using System;

namespace gvdpdsvc
{
    [Serializable]
    public class SnmpPreset
    {
        public string name;
        public int id;
        public uint index;

        public SnmpPreset()
        {
        }

        public SnmpPreset(string name, int id, uint index = 0)
        {
            this.name = name;
            this.id = id;
            this.index = index;
        }

        /// <summary>
        /// Copies all three fields; a null source leaves name null and id and index at 0.
        /// </summary>
        public SnmpPreset(SnmpPreset value)
        {
            if (value != null)
            {
                name = value.name;
                id = value.id;
                index = value.index;
            }
        }

        public override string ToString()
        {
            return name;
        }
    }

    [Serializable]
    public class SnmpConfiguration
    {
        public string name;
        public string value;
        public uint index;

        public SnmpConfiguration()
        {
        }

        public SnmpConfiguration(string name, string value, uint index = 0)
        {
            this.name = name;
            this.value = value;
            this.index = index;
        }

        public override string ToString()
        {
            return name;
        }
    }
}
