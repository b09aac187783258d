using System;
using System.Collections.Generic;
using System.Net;
using De.Lantavo.BroadcastSearch;
using De.Lantavo.Common.JobDefinitions;
using Dart.Snmp;
using gvdp;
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

                // Shared by all roots, so a reduced timeout carries over. If one root fails at 100
                // and at 10, the value drops to 1, and every later root gets a single try at 1 or
                // 0.
                var timeout = 100;
                var retVal = new VariableList();

                // The first three are the SimpleStatus OIDs. The fourth is ifPhysAddress of
                // interface 1.
                var variableCollection = new VariableCollection()
                {
                    new Variable("1.3.6.1.2.1.25.3.5.1.1.1"),
                    new Variable("1.3.6.1.2.1.25.3.5.1.2.1"),
                    new Variable("1.3.6.1.4.1.21687.1.1.1.20.6.0"),
                    new Variable("1.3.6.1.2.1.2.2.1.6.1"),
                };

                foreach (string basicRootOid in SimpleStatus.basicRootOIDs)
                {
                    bool success = false;
                    while (!success)
                    {
                        try
                        {
                            foreach (var sl in s.Walk(basicRootOid, SnmpVersion.Ver1, snmpCommunity, null, peer, 3, timeout))
                                retVal.Add(sl.Key, sl.Value);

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
}
