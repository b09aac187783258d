using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using De.Lantavo.Common;
using De.Lantavo.DorrelorStatus;
using gvdpdsvc;
using Xunit;
using StandIn = PrinterStandIn.PrinterStandIn;

namespace DorrelorStatus.Tests
{
    /// <summary>
    /// Every test runs in this one collection, one after another: they share the stand-in printers,
    /// the data folder (through XDG_CONFIG_HOME) and the current unit system.
    /// </summary>
    [CollectionDefinition(Name)]
    public class PrintersCollection : ICollectionFixture<StandInFixture>
    {
        public const string Name = "Printers";
    }

    /// <summary>
    /// Starts the stand-in printers of stubs/PrinterStandIn once for the whole run.
    /// </summary>
    public sealed class StandInFixture : IDisposable
    {
        private readonly StandIn _standIn = StandIn.Start(Path.Combine(AppContext.BaseDirectory, "printers"), IPAddress.Parse("127.255.255.255"));

        public void Dispose()
        {
            _standIn.Dispose();
            Directory.Delete(TestPrinters.DataRoot, true);
        }
    }

    public class TestPrinterManager : DorrelorPrinterManagerBase
    {
        public void Remove(params string[] ipAddresses)
        {
            ClearDorrelorPrinters(ipAddresses);
        }

        public void RemoveAll()
        {
            ClearDorrelorPrinters();
        }

        public void Populate(DorrelorPrinter printer, SnmpStatusInfo statusInfo)
        {
            PopulatePrinterDetails(printer, statusInfo, new SnmpPendingJobInfo());
        }
    }

    public static class TestPrinters
    {
        public const string Mono = "DORRELOR-MONO";
        public const string Colour = "DORRELOR-COLOUR";
        public const string Remote = "DORRELOR-REMOTE";

        public static readonly string DataRoot = Path.Combine(Path.GetTempPath(), "dorrelor-tests");

        public static DorrelorStatusSetting Settings(bool discoveryEnabled = true, bool ipv4Only = true, string community = "public", params string[] customPrinters)
        {
            return new DorrelorStatusSetting
            {
                DiscoveryEnabled = discoveryEnabled,
                RefreshInterval = 3,
                IPv4Only = ipv4Only,
                UnitSystem = LantavoUnitSystem.Metric,
                SNMPCommunity = community,
                CustomPrinters = customPrinters.Select(x => new CustomPrinter { IPAddressOrHostname = x }).ToList()
            };
        }

        /// <summary>
        /// Points the roaming application-data folder at a new folder and writes the given files into
        /// the manager's default data folder there. Returns that data folder.
        /// </summary>
        public static string NewDataDirectory(DorrelorStatusSetting settings = null, List<byte[]> macAddresses = null)
        {
            string root = Path.Combine(DataRoot, Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", root);
            string folder = Path.Combine(root, "DORRELOR Status");
            Directory.CreateDirectory(folder);
            if (settings != null) { LantavoXmlManager.SerializeInto(Path.Combine(folder, "DorrelorStatus.dat"), settings); }
            if (macAddresses != null) { LantavoXmlManager.SerializeInto(Path.Combine(folder, "DorrelorStatusMacAddresses.dat"), macAddresses); }
            return folder;
        }

        /// <summary>
        /// Waits until discovery has ended and no printer is being polled.
        /// </summary>
        public static void WaitForPrinters(DorrelorPrinterManagerBase manager)
        {
            Assert.True(SpinWait.SpinUntil(() => !manager.IsDiscovering && manager.DorrelorPrinters.All(x => !x.IsBusy), 30000));
        }

        public static string[] Titles(IEnumerable<DorrelorPrinter> printers)
        {
            return printers.Select(x => x.PrinterTitle).OrderBy(x => x, StringComparer.Ordinal).ToArray();
        }
    }
}
