/*
 * Checks the printer state the manager and view model derive from the SNMP answers of the
 * collection fixture's printers, and two helpers that work without a manager. The tests cover the
 * DetailsFinished event, counter naming from counter and colorant counts, the view model's printer
 * list and selection, the driver-service SnmpPrinterInfo reads, and custom paper size names. Each
 * test that builds a manager first calls NewDataDirectory, so the settings are in place when the
 * manager starts. It then calls WaitForPrinters, so discovery and polls have ended before anything
 * is asserted or disposed.
 */
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.Linq;
using System.Net.Sockets;
using De.Lantavo.BroadcastSearch;
using De.Lantavo.Common.Localization;
using De.Lantavo.Common.Model;
using De.Lantavo.DorrelorStatus;
using gvdpdsvc;
using Xunit;
using static DorrelorStatus.Tests.TestPrinters;

namespace DorrelorStatus.Tests
{
    /// <summary>
    /// Joins the one serial collection, because all tests share the fixture's printers, the
    /// XDG_CONFIG_HOME variable and the global unit system.
    /// </summary>
    [Collection(PrintersCollection.Name)]
    public class PrinterDetailsTests
    {
        [Fact]
        public void DetailsFinishedBringsEachPrintersState()
        {
            NewDataDirectory(Settings(customPrinters: "127.0.0.3"));
            // Keyed by title with the indexer, not Add, so a printer polled more than once keeps
            // only its last reported state.
            var details = new ConcurrentDictionary<string, DorrelorPrinter>();
            using (var manager = new DorrelorPrinterManagerBase())
            {
                // Attached before waiting, so the polls WaitForPrinters waits on are all recorded.
                manager.DetailsFinished += (sender, e) => details[e.Printer.PrinterTitle] = e.Printer;
                var viewModel = new MainViewModelBase(manager);
                WaitForPrinters(manager);
            }
            // Ordinal order puts COLOUR before MONO before REMOTE, whatever order the events came
            // in.
            Assert.Equal(new[] { Colour, Mono, Remote }, details.Keys.OrderBy(x => x, StringComparer.Ordinal));

            var mono = details[Mono];
            // A warning flag alone leaves Mono Idle; compare Colour, where an added error flag
            // turns the status to Error.
            Assert.Equal(DorrelorPrinterStatus.Idle, mono.Status);
            Assert.Equal(DorrelorPrinterWarningError.TonerLow, mono.WarningError);
            Assert.True(mono.IsAlive && mono.IsResponding);
            // Compared exactly, trailing space included.
            Assert.Equal("Ready ", mono.StatusMessage);
            Assert.Equal(Convert.FromHexString("02DE00000001"), mono.MACAddress);
            Assert.Equal("http://localhost", mono.PrintNetUrl);
            Assert.Equal(new[] { "K 15 HasValue" }, mono.Toners.Select(x => $"{x.Color} {x.Level} {x.HasLevel}"));
            Assert.Equal(new[] { "Roll 914x0 Plain Paper", "Manual 594x841 Tracing Paper" }, mono.Feeders.Select(x => $"{x.FeederType} {x.Size} {x.MediaName}"));
            // Meter B has an empty counter type, hence the two spaces; the total counter is listed
            // last.
            Assert.Equal(new[] { "Meter A Black 10000 Prints", "Meter B  2345 Prints", "Total Run  12345 Prints" }, mono.Counters.Select(x => $"{x.CounterName} {x.CounterType} {x.Value} {x.Unit}"));
            var tiers = mono.TiersCollection.Single();
            Assert.Equal("Mono", tiers.DataType);
            // DataAsString joins the tier entries with Environment.NewLine.
            Assert.Equal("Package A: 150 SquareMeters" + Environment.NewLine + "Package B: 75 SquareMeters", tiers.DataAsString);
            tiers.Data.Clear();
            // Empty after clearing Data, so DataAsString is built from Data on each read rather
            // than kept.
            Assert.Equal(string.Empty, tiers.DataAsString);
            Assert.Equal("floor-plan.plt Processing Active", $"{mono.CurrentJob.PendingTitle} {mono.CurrentJob.PendingStatus} {mono.CurrentJob.PendingState}");
            // Pending job media names come in upper case, unlike the feeder media names above.
            Assert.Equal(new[] { "elevation-north.plt jordan PLAIN PAPER", "section-b.pdf alex TRACING PAPER" }, mono.DorrelorPendingJobs.Select(x => $"{x.PendingTitle} {x.PendingUserName} {x.PendingMediaName}"));
            Assert.Equal(new DateTime(2026, 12, 13, 9, 45, 0), mono.DorrelorPendingJobs[1].PendingLastSubmitted);

            // Low toner and door open are two flags of their own; the door makes it an error.
            var colour = details[Colour];
            // Enum ToString only joins names with commas for a flags enum, so this also checks
            // that both bits are set together.
            Assert.Equal("TonerLow, DoorOpen", colour.WarningError.ToString());
            Assert.Equal(DorrelorPrinterStatus.Error, colour.Status);
            Assert.Equal("Door open ", colour.StatusMessage);
            Assert.Equal(new[] { "K 40", "C 80", "M 55", "Y 12" }, colour.Toners.Select(x => $"{x.Color} {x.Level}"));
            Assert.Equal(new[] { "Meter A Color 30000", "Meter B Black 20000", "Meter C Cyan 4321", "Total Run  54321" }, colour.Counters.Select(x => $"{x.CounterName} {x.CounterType} {x.Value}"));
            Assert.Equal("poster-a0.pdf", colour.CurrentJob.PendingTitle);
            Assert.Single(colour.DorrelorPendingJobs);

            var remote = details[Remote];
            // Cast to int so the check means that no flag at all is set.
            Assert.Equal(0, (int)remote.WarningError);
            Assert.Equal(DorrelorPrinterStatus.Idle, remote.Status);
            // A printer without tier or job data gets empty collections and a null current job,
            // not an exception.
            Assert.Empty(remote.TiersCollection);
            Assert.Null(remote.CurrentJob);
            Assert.Empty(remote.DorrelorPendingJobs);
        }

        [Fact]
        public void CountersFollowTheNumberOfCountersAndColorants()
        {
            // Discovery is off, so no poll runs beside the direct Populate calls below.
            NewDataDirectory(Settings(discoveryEnabled: false));
            using (var manager = new TestPrinterManager())
            {
                // Only the total counter; then three and four counters of a printer with three colorants.
                Assert.Equal(new[] { "Total Run  1000" }, Counters(manager, 1));
                // Totals start at 1000 and rise by one per counter. The first counter, 1000,
                // always becomes Total Run and is listed last; with three counters, 1001 and 1002
                // become Meter A and Meter B.
                Assert.Equal(new[] { "Meter A Color 1001", "Meter B  1002", "Total Run  1000" }, Counters(manager, 3));
                Assert.Equal(new[] { "Meter A Color 1001", "Meter B Cyan 1002", "Meter C Cyan 1003", "Total Run  1000" }, Counters(manager, 4));
            }
        }

        /// <summary>
        /// Builds a fresh printer on each call, so nothing carries over between the counter cases.
        /// </summary>
        private static string[] Counters(TestPrinterManager manager, int counters)
        {
            // This printer is never added to the manager's list; Populate fills any printer object
            // it is given.
            var printer = new DorrelorPrinter(new LantavoDorrelorAgent { IpAddress = "127.0.0.3", AddressFamily = AddressFamily.InterNetwork });
            manager.Populate(printer, new SnmpStatusInfo
            {
                CounterInfos = Enumerable.Range(0, counters).Select(x => new SnmpCounter { Total = (1000 + x).ToString(CultureInfo.InvariantCulture), Unit = "prints" }).ToArray(),
                MarkerColorantInfos = new[] { "cyan", "magenta", "yellow" }.Select(x => new SnmpMarkerColorant { Value = x }).ToArray(),
                NumberOfColorants = 3
            });
            return printer.Counters.Select(x => $"{x.CounterName} {x.CounterType} {x.Value}").ToArray();
        }

        [Fact]
        public void PrinterListFollowsTheManagerUntilCleanup()
        {
            NewDataDirectory(Settings(ipv4Only: false));
            using (var manager = new TestPrinterManager())
            {
                var viewModel = new MainViewModelBase(manager);
                WaitForPrinters(manager);
                // Without the IPv4-only filter the addresses stay as discovery reports them.
                Assert.Equal(2, viewModel.DorrelorPrinters.Count);
                Assert.All(viewModel.DorrelorPrinters, x => Assert.Equal(AddressFamily.InterNetworkV6, x.DorrelorAgent.AddressFamily));
                // The IPv4-mapped IPv6 form of Colour's address.
                Assert.Equal("::ffff:127.0.0.2", viewModel.DorrelorPrinters.Single(x => x.PrinterTitle == Colour).IpAddressOrHostname);
                viewModel.Cleanup();
            }

            // Defaults: discovery on, IPv4 only, no custom printers, so only Colour and Mono are
            // found.
            NewDataDirectory(Settings());
            using (var manager = new TestPrinterManager())
            {
                var viewModel = new MainViewModelBase(manager);
                WaitForPrinters(manager);
                // Once the list is filled, the first printer is selected.
                Assert.Same(viewModel.DorrelorPrinters[0], viewModel.SelectedDorrelorPrinter);

                // Discovery again makes new printer objects: the selection moves to the one at the same address.
                var selected = viewModel.DorrelorPrinters[1];
                viewModel.SelectedDorrelorPrinter = selected;
                manager.StartPrinterDiscovery();
                WaitForPrinters(manager);
                Assert.NotSame(selected, viewModel.SelectedDorrelorPrinter);
                Assert.Equal(selected.IpAddressOrHostname, viewModel.SelectedDorrelorPrinter.IpAddressOrHostname);

                // Removing the selected printer selects the first responding one.
                manager.Remove("127.0.0.2");
                Assert.Equal(Mono, viewModel.SelectedDorrelorPrinter.PrinterTitle);

                // After Cleanup the view model no longer follows the manager: RemoveAll leaves
                // Mono, the one printer left after the removal above, in its list.
                viewModel.Cleanup();
                manager.RemoveAll();
                Assert.Single(viewModel.DorrelorPrinters);
            }
        }

        [Fact]
        public void PrinterDataForTheDriverServiceIsReadOrElseDefaults()
        {
            // DoSnmpWork fills the struct passed by ref; the overload is chosen by the struct
            // type.
            var data = default(SnmpPrinterData);
            SnmpPrinterInfo.DoSnmpWork(new LantavoDorrelorAgent { IpAddress = "127.0.0.2", AddressFamily = AddressFamily.InterNetwork }, ref data, "public");
            Assert.Equal(4, data.dorrelorStatus.hrPrinterStatus);
            Assert.Equal("DORRELOR 5500C", data.dorrelorStatus.DeviceDescription);
            Assert.Equal(4, data.dorrelorStatus.NumberOfColorants);
            // Supplies keep the device's order, while DorrelorPrinter.Toners for the same printer
            // lists K first (K 40, C 80, M 55, Y 12).
            Assert.Equal(new[] { 80, 55, 12, 40 }, data.dorrelorStatus.MarkerSuppliesInfos.Select(x => x.Level));
            Assert.Equal(new[] { "User Name", "Project", "Department" }, data.dorrelorAccounting.Entries.Select(x => x.label));
            // Null for a printer that answers, unlike the offline defaults below.
            Assert.Null(data.paperSizes);

            var accounting = default(SnmpAccountingInfo);
            SnmpPrinterInfo.DoSnmpWork(new LantavoDorrelorAgent { IpAddress = "127.0.0.1", AddressFamily = AddressFamily.InterNetwork }, ref accounting, "public");
            Assert.Equal("Department", accounting.Entries[2].label);

            // Nothing answers here: the offline values.
            var offline = default(SnmpPrinterData);
            SnmpPrinterInfo.DoSnmpWork(new LantavoDorrelorAgent { IpAddress = "127.0.0.9", AddressFamily = AddressFamily.InterNetwork }, ref offline, "public");
            Assert.Equal(27, offline.paperSizes.Length);
            Assert.Equal("Black", offline.dorrelorStatus.MarkerSuppliesInfos.Single().Description);
            Assert.Equal(0, offline.dorrelorStatus.NumberOfColorants);
            // Offline accounting keeps only the first label and leaves the other two null.
            Assert.Equal(new[] { "User Name", null, null }, offline.dorrelorAccounting.Entries.Select(x => x.label));
        }

        [Fact]
        public void CustomPaperSizeIsNamedInTheCurrentUnitSystem()
        {
            // Culture and unit system are saved and restored in finally, because the unit system
            // is shared with the other tests in the collection.
            var culture = CultureInfo.CurrentCulture;
            var system = LantavoConversion.CurrentSystem;
            try
            {
                // Invariant culture fixes how the numbers in the names are formatted.
                CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
                // Dimensions read as micrometres: 210000 gives 210 in metric, and in imperial
                // 914400 / 25400 gives 36 and 1219200 / 25400 gives 48.
                var paperSize = new SnmpPaperSize("ISO A4 210x297", 210000, 297000, 0x105);
                LantavoConversion.CurrentSystem = LantavoConversion.AvailableSystems.First(x => !x.IsImperial);
                // Even an update with the same dimensions renames the size to Custom.
                paperSize.Update(210000, 297000);
                Assert.Equal("Custom 210x297", paperSize.Name);
                LantavoConversion.CurrentSystem = LantavoConversion.AvailableSystems.First(x => x.IsImperial);
                // Updating from another paper size takes its dimensions but not its name.
                paperSize.Update(new SnmpPaperSize("Arch E 36x48", 914400, 1219200));
                Assert.Equal("Custom 36x48", paperSize.Name);
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
                LantavoConversion.CurrentSystem = system;
            }
        }
    }
}
