using System;
using De.Lantavo.BroadcastSearch;
using Dart.Snmp;
using VariableCollection = Dart.Snmp.VariableCollection;
using VariableList = Dart.Snmp.VariableList;

namespace gvdpdsvc
{
    [Serializable]
    public class SnmpPrinterData : SnmpRead
    {
        public SnmpStatusInfo dorrelorStatus;
        public SnmpExitTrayLocation[] dorrelorExitTrayLocations;
        public SnmpPreset[] dorrelorPSPresets;
        public SnmpPreset[] dorrelorHPGLPresets;
        public SnmpPreset[] dorrelorQualityPresets;
        public SnmpConfiguration[] dorrelorConfigurations;
        public SnmpPaperSize[] paperSizes;
        public SnmpMediaType[] mediaTypes;
        public string[] dmOrientations;
        public SnmpPreset[] dorrelorStampPresets;
        public SnmpPreset[] dorrelorFolderPresets;
        public SnmpAccountingInfo dorrelorAccounting;
        public bool useMediaSource;

        public override void Reset()
        {
            // Zeroes only hrDeviceStatus and hrPrinterStatus; accounting and catalogue data stay
            // as they are.
            dorrelorStatus.Reset();
        }

        public override void Fill(VariableList x)
        {
            SnmpPrinterInfo.FillPrinterData(this, x);
        }

        public SnmpPrinterData()
        {
            // Fill, Default and Reset use both sub-readers without null checks, so they must exist
            // before any of them runs.
            dorrelorStatus = new SnmpStatusInfo();
            dorrelorAccounting = new SnmpAccountingInfo();
            // This root covers both the standard tables under 1.3.6.1.2.1 and the enterprise ones
            // under 1.3.6.1.4.1.21687.1.1.1. The fill methods pick these out of the walk by
            // prefix.
            RootOid = "1.3.6.1";
            TickTimeout = 600000000; // one minute
            useMediaSource = true;
        }

        public override void Default()
        {

            // Twenty-seven sizes, e.g. 841000 means 841 mm, keeping their given names rather than
            // Custom ones. Index is a code that several sizes share, such as 0x108 for all five
            // CHN sizes and 0x107 for the four JIS sizes.
            paperSizes = new SnmpPaperSize[27];
            paperSizes[0] = new SnmpPaperSize("ISO A0 841x1189", 841000, 1189000, 0x101);
            paperSizes[1] = new SnmpPaperSize("ISO A1 594x841", 594000, 841000, 0x102);
            paperSizes[2] = new SnmpPaperSize("ISO A2 420x594", 420000, 594000, 0x103);
            paperSizes[3] = new SnmpPaperSize("ISO A3 297x420", 297000, 420000, 0x104);
            paperSizes[4] = new SnmpPaperSize("ISO A4 210x297", 210000, 297000, 0x105);
            paperSizes[5] = new SnmpPaperSize("ISO B1 707x1000", 707000, 1000000, 0x106);
            paperSizes[6] = new SnmpPaperSize("ISO B2 500x707", 500000, 707000, 0x106);
            paperSizes[7] = new SnmpPaperSize("Arch E 36x48", 914400, 1219200, 0x109);
            paperSizes[8] = new SnmpPaperSize("Arch E1 30x42", 762000, 1066800, 0x113);
            paperSizes[9] = new SnmpPaperSize("Arch D 24x36", 609600, 914400, 0x10A);
            paperSizes[10] = new SnmpPaperSize("Arch C 18x24", 457200, 609600, 0x10B);
            paperSizes[11] = new SnmpPaperSize("Arch B 12x18", 304800, 457200, 0x10C);
            paperSizes[12] = new SnmpPaperSize("Arch A 9x12", 228600, 304800, 0x10D);
            paperSizes[13] = new SnmpPaperSize("ANSI E 34x44", 863600, 1117600, 0x10E);
            paperSizes[14] = new SnmpPaperSize("ANSI D 22x34", 558800, 863600, 0x10F);
            paperSizes[15] = new SnmpPaperSize("ANSI C 17x22", 431800, 558800, 0x110);
            paperSizes[16] = new SnmpPaperSize("ANSI B 11x17", 279400, 431800, 0x111);
            paperSizes[17] = new SnmpPaperSize("ANSI A 8.5x11", 215900, 279400, 0x112);
            paperSizes[18] = new SnmpPaperSize("CHN A0 880x1230", 880000, 1230000, 0x108);
            paperSizes[19] = new SnmpPaperSize("CHN A1 620x880", 620000, 880000, 0x108);
            paperSizes[20] = new SnmpPaperSize("CHN A2 440x620", 440000, 620000, 0x108);
            paperSizes[21] = new SnmpPaperSize("CHN A3 310x440", 310000, 440000, 0x108);
            paperSizes[22] = new SnmpPaperSize("CHN A4 210x310", 210000, 310000, 0x108);
            paperSizes[23] = new SnmpPaperSize("JIS B1 728x1030", 728000, 1030000, 0x107);
            paperSizes[24] = new SnmpPaperSize("JIS B2 515x728", 515000, 728000, 0x107);
            paperSizes[25] = new SnmpPaperSize("JIS B3 364x515", 364000, 515000, 0x107);
            paperSizes[26] = new SnmpPaperSize("JIS B4 257x364", 257000, 364000, 0x107);

            mediaTypes = new[]
            {
                new SnmpMediaType("Bond", 1, 1, 1),
                new SnmpMediaType("Film", 2, 2, 2),
                new SnmpMediaType("Gloss", 3, 3, 3)
            };

            dmOrientations = new[] {"Portrait", "Landscape", "Reverse Portrait", "Reverse Landscape"};

            // These are null rather than empty arrays, so code reading them must allow for null.
            dorrelorStampPresets = null;
            dorrelorFolderPresets = null;

            // Status then holds one Black supply with zero colorants, and accounting holds the
            // placeholder first entry.
            dorrelorStatus.Default();
            dorrelorAccounting.Default();
        }
    }
}
