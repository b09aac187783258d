using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using De.Lantavo.BroadcastSearch;
using Dart.Snmp;
using De.Lantavo.DorrelorStatus.Snmp;
using De.Lantavo.Common.Localization;
using VariableCollection = Dart.Snmp.VariableCollection;
using VariableList = Dart.Snmp.VariableList;

namespace gvdpdsvc
{
    /// <summary>
    /// One row of the Printer MIB input table, walked under 1.3.6.1.2.1.43.8.2.1.
    /// </summary>
    [Serializable]
    public class SnmpPrinterInput
    {
        public int Index;                                  // Index into the table (1 based)
        public int Type;   //  (E.G.  roll, sheet, etc.)
        public int DimUnit;                 // (E.G. Inches, millimeters)
        public int MediaDimFeedDirDeclared;                // Max feed direction dimension
        public int MediaDimXFeedDirDeclared;                // Max XFeed direction dimension
        public int MediaDimFeedDirChosen;                  // The size chosen for auto selection
        public int MediaDimXFeedDirChosen; // The size chosen for auto selection
        public int CapacityUnit;                // Note: For sheet inserters this is
        // interpreted as sheets/tray,
        // for rolls it is interpreted as
        // square feet/roll, and for media
        // transports it is interpreted as the
        // maximum roll size.
        public int MaxCapacity; 		// The maximum capacity of the input tray.
        public int CurrentLevel;             // The current level of the tray. -3 - 'other', -2 - 'unknown', -1 - 'noRestrictions', >=0 - specific)
        public int Status;              // Input tray status.
        public string MediaName;   // Media Name of the media inside the tray, only valid for plain and named types
        public string Name;        // The current name of the tray.
        public int MediaWeight;             // Valid only if Type is mediaTypeNamed
        public string MediaType;     // Valid only if Type is mediaTypeNamed (E.G. tracidngPaper, etc.)
    }

    /// <summary>
    /// One row of the Printer MIB marker table, walked under 1.3.6.1.2.1.43.10.2.
    /// </summary>
    [Serializable]
    public class SnmpMarker
    {
        public int Index;                                  // Index into the table (1 based)
        public int MarkTech;                // The marking technology used on the engine
        public int CounterUnit;             // Life/Power up count request units
        /// <summary>
        /// Unsigned, so a full 32-bit count fits without turning negative.
        /// </summary>
        public uint LifeCount;              // The count of marks made over the entire life of the device
        public uint PowerOnCount;           // The count of marks made since the marking engine was activated.
        public int ProcessColorants;       // Process Colorants used - zero if not supported
        public int SpotColorants;  // Spot Colorants used - zero if not supported
        public int AddressabilityUnit;     // Units for Addressability and margins
        public int AddressabilityFeedDir;  // The addressability in the feed direction
        public int AddressabilityXFeedDir; // The addressability in the Xfeed direction
        public int NorthMargin;  // The nominal margin (in AddressabilityUnit) from the edge of the media that can not be marked in the feed direction
        public int SouthMargin;  // The nominal margin (in AddressabilityUnit) from the edge of the media that can not be marked in the back feed direction
        public int WestMargin;  // The nominal margin (in AddressabilityUnit) from the edge of the media that can not be marked in the Xfeed direction
        public int EastMargin;  // The nominal margin (in AddressabilityUnit) from the edge of the media that can not be marked in the back X feed direction
        public int Status;              // The current status of the  marking agent for
    }

    /// <summary>
    /// One row of the marker supplies table, walked under 1.3.6.1.2.1.43.11.1.
    /// </summary>
    [Serializable]
    public class SnmpMarkerSupplies
    {
        public int Index;                               // Index into the table (1-based)
        public int MarkerIndex;                              // This is the marker associated with the supply
        public int ColorantIndex;             // This is the index of the Colorant Table containing possibly localized strings
        public int Class;              // Indicates whether the associated object is a supply or a receptacle.
        public int Type;               // The type of associated supply or receptacle
        public string Description; // The name of the marker supply or receptacle (E.G. Ink, Toner, etc.)
        public int SupplyUnit;              // The units type of the max capacity and level
        public int MaxCapacity; 	// Note: Sheet inserters have a max capacity that indicates
        // sheets, rolls have max capacity in square feet
        // and media transports have capacity in roll length units.
        public int Level;             // The current 'level' of the supply or receptacle.
    }

    /// <summary>
    /// One row of the marker colorant table, walked under 1.3.6.1.2.1.43.12.1.
    /// </summary>
    [Serializable]
    public class SnmpMarkerColorant
    {
        public int Index;                           // Index into the table (1 based)
        public int Role;          // Unknown, process, spot, or typicalHighlightAddition
        public string Value;   // The name of the colorant for Index/1/Index (e.g. cyan, magenta, etc.)
    }

    /// <summary>
    /// One device counter. Total is kept as text so that values wider than 32 bits are not cut.
    /// </summary>
    [Serializable]
    public class SnmpCounter
    {
        public int Index;                       // The index of the counters (eg. 1..n)
        public string DisplayName;     // The display name of the counter (eg.MeterAccumulation, etc..)
        public string Total;         // coulde be up to 64bits, but we are putting down as a string
        public string Unit;           // The units of the totalcounter

        public override string ToString()
        {
            // Falls back to the type name when no display name was read.
            return DisplayName ?? base.ToString();
        }
    }

    /// <summary>
    /// One tier, whose Data array holds its packages or consumables.
    /// </summary>
    [Serializable]
    public class SnmpTiers
    {
        public int Index;                               // The index for this tier (only one in this case)
        public string DisplayName;             // The display name of the Tier (e.g. MeterAccumulation)
        public SnmpTiersType Type;              // The type of Tier, package or consumable
        public SnmpTiersData[] Data;
        public override string ToString()
        {
            return DisplayName ?? base.ToString();
        }
    }
    [Serializable]
    public class SnmpTiersData
    {
        public int Index;                               // The tier component index for this tier, each package or consumable will have a different index
        public string DisplayName;             // The display name of the counter, package or consumable
        public uint CoverageMinimum;       // The minimum coverage for the consumable, to be charged this amount.
        public uint CoverageMaximum;       // The maximum coverage for the consumable, after which it is charged separately.
        public ulong AreaValueInSquareMillimeter;  // maximum of (ulong.max / 6) in square millimeters, else error to say too big
        public SnmpExtendedCounterUnit AreaUnit;           // The units of the totalcounter
        public DateTime StartDate;          // The date this Tier was mark as purcased to be charged against, to be charged against
        public DateTime EndDate;            // The date this Tier expired.
        public override string ToString()
        {
            return DisplayName ?? base.ToString();
        }
    }

    /// <summary>
    /// Name and version of one component. SnmpVersionInfo fills these from its table.
    /// </summary>
    [Serializable]
    public class SnmpInformation
    {
        public int Index;                               // The index of the entry (eg. 1..n)
        public string DisplayName;             // The display name of the component
        public string Version;
    }

    /// <summary>
    /// OIDs for the quick status read, used instead of one full walk.
    /// </summary>
    public static class SimpleStatus
    {
        /// <summary>
        /// Instance .1 of the host resources printer table, so only the first printer device is
        /// read.
        /// </summary>
        public const string hrPrinterStatus = "1.3.6.1.2.1.25.3.5.1.1.1";
        public const string hrPrinterDetectedErrorState = "1.3.6.1.2.1.25.3.5.1.2.1";

        public const string dorrelorAccounting = "1.3.6.1.4.1.21687.1.1.1.3";

        /// <summary>
        /// The .0 suffix marks a scalar, so it is fetched with Get rather than walked.
        /// </summary>
        public const string uiDisplayMessage = "1.3.6.1.4.1.21687.1.1.1.20.6.0";

        /// <summary>
        /// SnmpStatusInfo.Read walks these in this order. The first four are the Printer MIB
        /// marker, supplies, colorant and input tables.
        /// </summary>
        public static readonly List<string> basicRootOIDs = new List<string>
        {
            "1.3.6.1.2.1.43.10.2",
            "1.3.6.1.2.1.43.11.1",
            "1.3.6.1.2.1.43.12.1",
            "1.3.6.1.2.1.43.8.2.1",
            "1.3.6.1.4.1.21687.1.1.1.4.4.1",
            "1.3.6.1.4.1.21687.1.1.1.23.1.1",
            "1.3.6.1.4.1.21687.1.1.1.23.2.1",
            "1.3.6.1.4.1.21687.1.1.1.20.2"
        };
    }

    /// <summary>
    /// One queued job. Every column is held as a string.
    /// </summary>
    [Serializable]
    public class SnmpPendingJob
    {
        public int Index;
        public string dorrelorQueuePendingTitle;
        public string dorrelorQueuePendingUserName;
        public string dorrelorQueuePendingMediaName;
        public string dorrelorQueuePendingLastSubmitted;
        public string dorrelorQueuePendingStatus;
        public string dorrelorQueuePendingState;
    }

    [Serializable]
    public class SnmpCurrentJob
    {
        public string dorrelorQueueCurrentJobTitle;
        public string dorrelorQueueCurrentJobStatus;
        public string dorrelorQueueCurrentJobState;
    }

    public class SnmpPendingJobInfo : SnmpRead
    {

        public SnmpPendingJob[] PendingJobInfos;

        /// <summary>
        /// Same ten seconds as the base default.
        /// </summary>
        public SnmpPendingJobInfo()
        {
            RootOid = "1.3.6.1.4.1.21687.1.1.1.20.3.1";
            TickTimeout = 100000000;
        }

        public override void Fill(VariableList x)
        {
            SnmpPrinterInfo.FillPendingJobs(this, x);
        }
    }

    public class SnmpVersionInfo : SnmpRead
    {
        public SnmpInformation[] VersionInfos;

        /// <summary>
        /// Walks the component version table and keeps the ten-second base timeout.
        /// </summary>
        public SnmpVersionInfo()
        {
            RootOid = "1.3.6.1.4.1.21687.1.1.1.13.1.1";
            TickTimeout = 100000000;
        }

        public override void Fill(VariableList x)
        {
            SnmpPrinterInfo.FillVersions(this, x);
        }
    }

    /// <summary>
    /// Its Read replaces the single walk from RootOid with walks of basicRootOIDs plus one Get.
    /// </summary>
    [Serializable]
    public class SnmpStatusInfo : SnmpRead
    {
        public string DeviceDescription;                 // The description of the device

        public uint DeviceUpTime;                // The number of TICKS since the last re-initialization of the network entity

        public byte[] MACAddress;          // The device MAC Address if it has one

        public byte[] DeviceID;

        public string sysName;

        public string ModelName;

        public string PrinterName;

        public int hrDeviceType;

        public int hrDeviceStatus;                   // The device status

        public int hrPrinterStatus;                  // The device status

        public string dorrelorQueueCurrentDisplayPrinterState;

        /// <summary>
        /// hrPrinterDetectedErrorState is an octet string of bit flags, so it stays as raw bytes.
        /// </summary>
        public byte[] hrPrinterDetectedErrorState;
        public string prtGeneralCurrentLocalization;


		public SnmpPrinterInput[] InputInfos;

        /// <summary>
        /// Zero until Fill sets it. Default also puts it back to zero.
        /// </summary>
        public int NumberOfColorants { get; set; }
        public SnmpCounter[] CounterInfos;

        public SnmpTiers[] TierInfos;

        public SnmpMarker[] MarkerInfos;
        public SnmpMarkerSupplies[] MarkerSuppliesInfos;

        public SnmpMarkerColorant[] MarkerColorantInfos;

        public SnmpCurrentJob dorrelorQueueCurrentJob;

        public SnmpStatusInfo()
        {
            RootOid = "1.3.6.1";
            NumberOfColorants = 0;
            TickTimeout = 100000000;
        }

        /// <summary>
        /// Clears only the two status codes; all other fields keep the last values read.
        /// </summary>
        public override void Reset()
        {
            hrDeviceStatus = 0;
            hrPrinterStatus = 0;
        }

        public override void Fill(VariableList x)
        {
            SnmpPrinterInfo.FillStatus(this, x);
        }

        public override VariableList Read(LantavoDorrelorAgent agent, Manager manager, string snmpCommunity="public")
        {
            // One socket serves every walk and the final Get.
            using (var s = new SnmpSocket(manager, new System.Net.IPEndPoint(IPAddress.IPv6Any, 0), true))
            {
                // Uses the agent's address family as given, while the base Read parses the
                // address.
                var peer = new Dart.Snmp.IPEndPoint(agent.IpAddress, agent.AddressFamily, 161);

                var retVal = new VariableList();

                // The first three are the SimpleStatus OIDs. The fourth is ifPhysAddress of
                // interface 1.
                var variableCollection = new VariableCollection()
                {
                    new Variable(SimpleStatus.hrPrinterStatus),
                    new Variable(SimpleStatus.hrPrinterDetectedErrorState),
                    new Variable(SimpleStatus.uiDisplayMessage),
                    new Variable("1.3.6.1.2.1.2.2.1.6.1"),
                };

                foreach (string basicRootOid in SimpleStatus.basicRootOIDs)
                {
                    // Each root starts again at 100, so a root that failed doesn't shorten the
                    // tries of the next ones.
                    var timeout = 100;
                    bool success = false;
                    while (!success)
                    {
                        try
                        {
                            foreach (var pair in s.Walk(basicRootOid, SnmpVersion.Ver1, snmpCommunity, null, peer, 3, timeout))
                                retVal.Add(pair.Key, pair.Value);

                            success = true;
                        }
                        catch
                        {
                            timeout = timeout / 10;

                            // Using <= rather than == ends the retries at 1 or 0. With ==, a
                            // timeout of 0 would divide to 0 forever.
                            if (timeout <= 1)
                            {
                                success = true;
                            }
                        }
                    }
                }

                var getMessage = new GetMessage()
                {
                    Community = snmpCommunity,
                    Version = SnmpVersion.Ver1,
                };

                foreach (Variable variable in variableCollection)
                {
                    getMessage.Variables.Add(variable);
                }

                // Not retried and not in a try block, so a failed Get leaves the method by
                // exception and the walked values are lost.
                var response = s.GetResponse(getMessage, agent.IpAddress, 161);

                // Get results come after all walked entries.
                foreach (var responseVariable in response.Variables)
                {
                    retVal.Add(responseVariable);
                }

                return retVal;
            }
        }

        /// <summary>
        /// Offline values: one supply named Black and no colorants. Other arrays are not touched.
        /// </summary>
        public override void Default()
        {
            MarkerSuppliesInfos = new SnmpMarkerSupplies[1];
            MarkerSuppliesInfos[0] = new SnmpMarkerSupplies();
            MarkerSuppliesInfos[0].Description = "Black";
            NumberOfColorants=0;
        }
    }

    /// <summary>
    /// Reads a printer through one of the SnmpRead classes and fills the readers from the variables
    /// they return.
    /// </summary>
    // SNMP layout read by gvdpdsvc.SnmpPrinterInfo (every table row is `entry.column.index`):
    // Standard tables (RFC 3805 Printer MIB, RFC 2790 Host Resources), index `hrDeviceIndex(1).row`, columns as in the MIB:
    //   input     1.3.6.1.2.1.43.8.2.1   2 Type (3 manual, 5 roll, else cut sheet), 3 DimUnit, 4 MediaDimFeedDirDeclared,
    //                                    5 MediaDimXFeedDirDeclared, 6 MediaDimFeedDirChosen, 7 MediaDimXFeedDirChosen (thousandths of mm),
    //                                    8 CapacityUnit, 9 MaxCapacity, 10 CurrentLevel, 11 Status, 12 MediaName, 13 Name,
    //                                    20 MediaWeight, 21 MediaType
    //   marker    1.3.6.1.2.1.43.10.2.1  2 MarkTech, 3 CounterUnit, 4 LifeCount (Counter32), 5 PowerOnCount (Counter32), 6 ProcessColorants,
    //                                    7 SpotColorants, 8 AddressabilityUnit, 9 AddressabilityFeedDir, 10 AddressabilityXFeedDir,
    //                                    11 NorthMargin, 12 SouthMargin, 13 WestMargin, 14 EastMargin, 15 Status
    //   supplies  1.3.6.1.2.1.43.11.1.1  2 MarkerIndex, 3 ColorantIndex, 4 Class, 5 Type, 6 Description, 7 SupplyUnit, 8 MaxCapacity, 9 Level
    //   colorant  1.3.6.1.2.1.43.12.1.1  3 Role, 4 Value (colorant name: cyan, magenta, yellow, black)
    // Scalars (read with one Get, and present in a full walk):
    //   sysDescr 1.3.6.1.2.1.1.1.0 (model), sysObjectID 1.3.6.1.2.1.1.2.0 (under 1.3.6.1.4.1.21687), sysUpTime 1.3.6.1.2.1.1.3.0 (TimeTicks),
    //   sysName 1.3.6.1.2.1.1.5.0, ifPhysAddress.1 1.3.6.1.2.1.2.2.1.6.1 (6 octets, MAC), hrDeviceStatus 1.3.6.1.2.1.25.3.2.1.5.1,
    //   hrPrinterStatus 1.3.6.1.2.1.25.3.5.1.1.1 (1 other=sleeping, 3 idle, 4 printing, 5 warmup),
    //   hrPrinterDetectedErrorState 1.3.6.1.2.1.25.3.5.1.2.1 (octets; code 0 = top bit of byte 0: 0 paper low, 1 no paper, 2 toner low,
    //   3 no toner, 4 door open, 5 jammed, 6 offline, 7 service requested, 8 input tray missing, 9 output tray missing, 10 marker supply missing,
    //   11 output near full, 12 output full),
    //   display message 1.3.6.1.4.1.21687.1.1.1.20.6.0 (text).
    // Enterprise tables under E = 1.3.6.1.4.1.21687.1.1.1, `column.row` (tier data `column.tier.row`), columns numbered in the order of the
    // class's fields from 1; dates as text in the invariant culture (e.g. "12/13/2026 09:30:00"):
    //   accounting    E.3        1 access (Integer), 2 label, 3 defaultValue, 4 typeId (Integer); rows 1..3
    //   counters      E.4.4.1    1 Index, 2 DisplayName, 3 Total (text or number, must fit an int), 4 Unit (text, e.g. "prints")
    //   versions      E.13.1.1   1 Index, 2 DisplayName (SoftwareVersion, SerialNumber, PrinterFirmwareVersion, ScannerFirmwareVersion), 3 Version
    //   current job   E.20.2     1 Title, 2 Status, 3 State; row 1
    //   pending jobs  E.20.3.1   1 Index, 2 Title, 3 UserName, 4 MediaName, 5 LastSubmitted (date text), 6 Status, 7 State
    //   tiers         E.23.1.1   1 Index, 2 DisplayName, 3 Type (1 Mono, 2 Color)
    //   tier data     E.23.2.1   1 Index, 2 DisplayName, 3 CoverageMinimum, 4 CoverageMaximum (Gauge32), 5 AreaValueInSquareMillimeter
    //                            (Counter32 or number text), 6 AreaUnit (Integer, 31 SquareMillimeters, 34 SquareMeters, ...), 7 StartDate, 8 EndDate
    public static class SnmpPrinterInfo
    {
        private const string Enterprise = "1.3.6.1.4.1.21687.1.1.1";

        private static readonly string[] InputColumns =
        {
            "Index", "Type", "DimUnit", "MediaDimFeedDirDeclared", "MediaDimXFeedDirDeclared", "MediaDimFeedDirChosen",
            "MediaDimXFeedDirChosen", "CapacityUnit", "MaxCapacity", "CurrentLevel", "Status", "MediaName", "Name",
            null, null, null, null, null, null, "MediaWeight", "MediaType"
        };

        private static readonly string[] MarkerColumns =
        {
            "Index", "MarkTech", "CounterUnit", "LifeCount", "PowerOnCount", "ProcessColorants", "SpotColorants",
            "AddressabilityUnit", "AddressabilityFeedDir", "AddressabilityXFeedDir", "NorthMargin", "SouthMargin",
            "WestMargin", "EastMargin", "Status"
        };

        private static readonly string[] SuppliesColumns =
        {
            "Index", "MarkerIndex", "ColorantIndex", "Class", "Type", "Description", "SupplyUnit", "MaxCapacity", "Level"
        };

        private static readonly string[] TiersDataColumns =
        {
            "Index", "DisplayName", "CoverageMinimum", "CoverageMaximum", "AreaValueInSquareMillimeter", "AreaUnit",
            "StartDate", "EndDate"
        };

        private static readonly Dictionary<string, string> StatusScalars = new Dictionary<string, string>
        {
            { "1.3.6.1.2.1.1.1.0", "DeviceDescription" },
            { "1.3.6.1.2.1.1.3.0", "DeviceUpTime" },
            { "1.3.6.1.2.1.1.5.0", "sysName" },
            { "1.3.6.1.2.1.2.2.1.6.1", "MACAddress" },
            { "1.3.6.1.2.1.25.3.2.1.5.1", "hrDeviceStatus" },
            { SimpleStatus.hrPrinterStatus, "hrPrinterStatus" },
            { SimpleStatus.hrPrinterDetectedErrorState, "hrPrinterDetectedErrorState" },
            { SimpleStatus.uiDisplayMessage, "dorrelorQueueCurrentDisplayPrinterState" }
        };

        /// <summary>
        /// Creates the reader when info is null, reads the agent and fills the reader, or gives it
        /// its offline values when Read returns null. Exceptions from Read reach the caller.
        /// </summary>
        public static void DoSnmpWork<T>(LantavoDorrelorAgent agent, ref T info, string snmpCommunity) where T : SnmpRead, new()
        {
            if (info == null) { info = new T(); }
            var result = info.Read(agent, new Manager(), snmpCommunity);
            if (result == null)
            {
                info.Default();
            }
            else
            {
                info.Fill(result);
            }
        }

        public static void FillStatus(SnmpStatusInfo info, VariableList x)
        {
            foreach (var pair in x)
            {
                string field;
                if (StatusScalars.TryGetValue(pair.Key, out field)) { SetField(info, field, pair.Value); }
            }
            info.InputInfos = ReadTable<SnmpPrinterInput>(x, "1.3.6.1.2.1.43.8.2.1", InputColumns);
            info.MarkerInfos = ReadTable<SnmpMarker>(x, "1.3.6.1.2.1.43.10.2.1", MarkerColumns);
            info.MarkerSuppliesInfos = ReadTable<SnmpMarkerSupplies>(x, "1.3.6.1.2.1.43.11.1.1", SuppliesColumns);
            info.MarkerColorantInfos = ReadTable<SnmpMarkerColorant>(x, "1.3.6.1.2.1.43.12.1.1", "Index", null, "Role", "Value");
            info.NumberOfColorants = info.MarkerColorantInfos?.Length ?? 0;
            info.CounterInfos = ReadTable<SnmpCounter>(x, Enterprise + ".4.4.1", "Index", "DisplayName", "Total", "Unit");
            info.TierInfos = ReadTable<SnmpTiers>(x, Enterprise + ".23.1.1", "Index", "DisplayName", "Type");
            if (info.TierInfos != null)
            {
                // Tier data rows are indexed tier.row, so each tier takes the rows under its own index.
                var tiersData = ReadRows<SnmpTiersData>(x, Enterprise + ".23.2.1", TiersDataColumns);
                foreach (var tier in info.TierInfos)
                {
                    tier.Data = tiersData.Where(y => y.Key.StartsWith(tier.Index + ".", StringComparison.Ordinal)).Select(y => y.Value).ToArray();
                }
            }
            info.dorrelorQueueCurrentJob = ReadTable<SnmpCurrentJob>(x, Enterprise + ".20.2",
                "dorrelorQueueCurrentJobTitle", "dorrelorQueueCurrentJobStatus", "dorrelorQueueCurrentJobState")?[0];
        }

        public static void FillPendingJobs(SnmpPendingJobInfo info, VariableList x)
        {
            info.PendingJobInfos = ReadTable<SnmpPendingJob>(x, Enterprise + ".20.3.1", "Index", "dorrelorQueuePendingTitle",
                "dorrelorQueuePendingUserName", "dorrelorQueuePendingMediaName", "dorrelorQueuePendingLastSubmitted",
                "dorrelorQueuePendingStatus", "dorrelorQueuePendingState");
        }

        public static void FillVersions(SnmpVersionInfo info, VariableList x)
        {
            info.VersionInfos = ReadTable<SnmpInformation>(x, Enterprise + ".13.1.1", "Index", "DisplayName", "Version");
        }

        /// <summary>
        /// Row n of the accounting table replaces entry n - 1; rows past the entries are left out.
        /// </summary>
        public static void FillAccountingInfo(SnmpAccountingInfo info, VariableList x)
        {
            foreach (var row in ReadRows<SnmpAccountingEntry>(x, Enterprise + ".3", "access", "label", "defaultValue", "typeId"))
            {
                int index = int.Parse(row.Key, CultureInfo.InvariantCulture) - 1;
                if (index >= 0 && index < info.Entries.Length) { info.Entries[index] = row.Value; }
            }
        }

        public static void FillPrinterData(SnmpPrinterData info, VariableList x)
        {
            FillStatus(info.dorrelorStatus, x);
            FillAccountingInfo(info.dorrelorAccounting, x);
        }

        /// <summary>
        /// The rows of a table, in walk order, or null when the walk carries none.
        /// </summary>
        private static T[] ReadTable<T>(VariableList x, string entryOid, params string[] columns) where T : new()
        {
            var rows = ReadRows<T>(x, entryOid, columns);
            return rows.Count > 0 ? rows.Values.ToArray() : null;
        }

        /// <summary>
        /// The rows under entryOid, keyed by the index after the column. Column n sets the field
        /// named at position n - 1 of columns, and the last index arc sets an Index field.
        /// </summary>
        private static OrderedDictionary<string, T> ReadRows<T>(VariableList x, string entryOid, params string[] columns) where T : new()
        {
            var rows = new OrderedDictionary<string, T>();
            foreach (var pair in x)
            {
                var arcs = pair.Key.StartsWith(entryOid + ".", StringComparison.Ordinal) ? pair.Key.Substring(entryOid.Length + 1).Split(new[] { '.' }, 2) : null;
                if (arcs == null || arcs.Length < 2) { continue; }

                T row;
                if (!rows.TryGetValue(arcs[1], out row))
                {
                    row = new T();
                    typeof(T).GetField("Index")?.SetValue(row, int.Parse(arcs[1].Substring(arcs[1].LastIndexOf('.') + 1), CultureInfo.InvariantCulture));
                    rows.Add(arcs[1], row);
                }
                int column = int.Parse(arcs[0], CultureInfo.InvariantCulture);
                if (column <= columns.Length && columns[column - 1] != null) { SetField(row, columns[column - 1], pair.Value); }
            }
            return rows;
        }

        /// <summary>
        /// Octets go to byte[] fields as they are; every other field takes the value's text in the
        /// invariant culture. Null values, as in an error response, are left out.
        /// </summary>
        private static void SetField(object target, string name, Variable variable)
        {
            if (variable.Value == null) { return; }
            var field = target.GetType().GetField(name);
            var type = field.FieldType;
            if (type == typeof(byte[]))
            {
                field.SetValue(target, variable.Value as byte[]);
            }
            else if (type.IsEnum)
            {
                field.SetValue(target, Enum.ToObject(type, int.Parse(variable.ToString(), CultureInfo.InvariantCulture)));
            }
            else
            {
                field.SetValue(target, Convert.ChangeType(variable.ToString(), type, CultureInfo.InvariantCulture));
            }
        }
    }
}
