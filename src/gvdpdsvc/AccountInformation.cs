/*
 * Holds the printer's accounting table: three entries, each with an access level, label, default
 * value and type id, plus fields kept outside SNMP. SnmpAccountingInfo uses the inherited Read to
 * walk from its RootOid. Its Fill passes the walk to SnmpPrinterInfo.FillAccountingInfo, which
 * replaces entry n - 1 with row n. When the read returns null, Default gives the first entry
 * placeholder values instead.
 */
using System;
using De.Lantavo.Common.Localization;
using Dart.Snmp;
using Variable = Dart.Snmp.Variable;
using VariableList = Dart.Snmp.VariableList;

namespace gvdpdsvc
{
    [Serializable]
    public class SnmpAccountingEntryElement
    {
        public string value;
        public byte[] clientAuthenticationToken;
        public byte[] clientAuthenticationSalt;
        public byte[] serverAuthenticationSalt;

        public override string ToString()
        {
            return value;
        }
    }

    [Serializable]
    public class SnmpAccountingEntry
    {
        public int access;
        public string label;
        public string defaultValue;
        public int typeId;
        /// <summary>
        /// FillAccountingInfo reads only the four columns above, so a filled entry leaves this
        /// null.
        /// </summary>
        public SnmpAccountingEntryElement[] entryList;
    }

    [Serializable]
    public class SnmpAccountingInfo : SnmpRead
    {
        public SnmpAccountingEntry[] Entries;

        // non-SNMP data
        public bool printerDriverUnifiedAccounting;
        public bool clearAfterPrint;
        public bool ignoreRequiredMember;
        public byte[] sessionSalt;
        public long saltTime;

        public override void Fill(VariableList x)
        {
            SnmpPrinterInfo.FillAccountingInfo(this, x);
        }

        public SnmpAccountingInfo()
        {
            RootOid = "1.3.6.1.4.1.21687.1";
            // Three slots match accounting rows 1..3, and rows past Entries.Length are dropped.
            // Default writes into Entries[0], so the array and its elements must exist first.
            Entries = new SnmpAccountingEntry[3];
            Entries[0] = new SnmpAccountingEntry();
            Entries[1] = new SnmpAccountingEntry();
            Entries[2] = new SnmpAccountingEntry();
            TickTimeout = 600000000; // one minute
        }

        public override void Default()
        {
            // Only the first entry gets offline values; entries 1 and 2 keep what they had.
            Entries[0].label = @"User Name";
            Entries[0].defaultValue = @"Jordan";
            Entries[0].access = 1;
        }
    }
}
