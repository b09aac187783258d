/*
 * User preferences for the status tool, marked [Serializable] so the whole object, including the
 * hand-entered printer list, can be serialized.
 */
using De.Lantavo.Common;
using System;
using System.Collections.Generic;

namespace De.Lantavo.DorrelorStatus
{
    [Serializable]
    public class DorrelorStatusSetting
    {
        public LantavoUnitSystem UnitSystem { get; set; }

        public bool DiscoveryEnabled { get; set; }

        public bool UseWOL { get; set; }

        public bool IPv4Only { get; set; }

        public string SNMPCommunity { get; set; }

        public int RefreshInterval { get; set; }
        public List<CustomPrinter> CustomPrinters { get; set; }

        public DorrelorStatusSetting()
        {
            // Starts as an empty list so callers can add printers without first checking for null.
            this.CustomPrinters = new List<CustomPrinter>();
        }
    }
}
