/*
 * Drives DorrelorPrinterManagerBase against the fixture's printers: loading settings at startup,
 * discovery with MAC address saving, adding printers by address, changing the community,
 * Wake-on-LAN packets and removal. Settings and saved MAC addresses are read when the manager is
 * constructed, so every test writes a new data folder first. Tests also end with WaitForPrinters,
 * even when they assert nothing after it, so no discovery or poll is still running when the next
 * test repoints the shared data folder. Outcomes that arrive later through events are caught in a
 * BlockingCollection and awaited with timeouts.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using De.Lantavo.BroadcastSearch;
using De.Lantavo.Common;
using De.Lantavo.Common.Localization;
using De.Lantavo.Common.Model;
using De.Lantavo.DorrelorStatus;
using Xunit;
using static DorrelorStatus.Tests.TestPrinters;

namespace DorrelorStatus.Tests
{
    /// <summary>
    /// Same serial collection as the other tests, as they share the printers, the data folder
    /// variable and the unit system.
    /// </summary>
    [Collection(PrintersCollection.Name)]
    public class PrinterManagerTests
    {
        [Fact]
        public void StartUpTakesTheSettingsFileOrElseTheDefaults()
        {
            var settings = new DorrelorStatusSetting { DiscoveryEnabled = false, RefreshInterval = 7, UseWOL = true, UnitSystem = LantavoUnitSystem.Metric, SNMPCommunity = "private" };
            // An empty MAC list is written, so this run sends no Wake-on-LAN packet.
            string folder = NewDataDirectory(settings, new List<byte[]>());
            using (var manager = new DorrelorPrinterManagerBase())
            {
                Assert.Equal(Path.Combine(folder, "DorrelorStatus.dat"), manager.SettingFilePath);
                // IPv4Only is not set in the file above and reads back false, whereas with no file
                // it is true.
                Assert.Equal(new object[] { false, 7, true, false, "private" }, new object[] { manager.CurrentSettings.DiscoveryEnabled, manager.CurrentSettings.RefreshInterval, manager.CurrentSettings.UseWOL, manager.CurrentSettings.IPv4Only, manager.SnmpCommunity });
                // The loaded unit system is applied to the global LantavoConversion at startup.
                Assert.False(LantavoConversion.CurrentSystem.IsImperial);
                WaitForPrinters(manager);
                // Discovery is off and there are no custom printers, so nothing is polled.
                Assert.Empty(manager.DorrelorPrinters);
            }

            // No arguments means no files, so the manager falls back to its defaults.
            NewDataDirectory();
            using (var manager = new DorrelorPrinterManagerBase())
            {
                Assert.Equal(new object[] { true, 3, false, true, "public" }, new object[] { manager.CurrentSettings.DiscoveryEnabled, manager.CurrentSettings.RefreshInterval, manager.CurrentSettings.UseWOL, manager.CurrentSettings.IPv4Only, manager.SnmpCommunity });
                Assert.Equal(LantavoUnitSystem.Imperial, manager.CurrentSettings.UnitSystem);
                Assert.True(LantavoConversion.CurrentSystem.IsImperial);
                WaitForPrinters(manager);
            }
        }

        [Fact]
        public void DiscoveryFindsEachPrinterOnceWithVersionsAndSavesTheirMacAddresses()
        {
            // 127.0.0.2 is also found by discovery; 127.0.0.3 only answers when asked directly.
            string folder = NewDataDirectory(Settings(customPrinters: new[] { "127.0.0.2", "127.0.0.3" }));
            using (var manager = new DorrelorPrinterManagerBase())
            {
                var viewModel = new MainViewModelBase(manager);
                WaitForPrinters(manager);

                Assert.Equal(new[] { Colour, Mono, Remote }, Titles(manager.DorrelorPrinters));
                var colour = viewModel.DorrelorPrinters.Single(x => x.PrinterTitle == Colour);
                Assert.Equal(new[] { "5.0.2", "D55-000456", "2.4.1", "3.1.0" }, new[] { colour.SoftwareVersion, colour.SerialNumber, colour.FirmwareVersion, colour.ScannerVersion });
                Assert.Equal("DORRELOR 5500C", colour.PrinterModel);
                Assert.Equal(new[] { "127.0.0.1", "127.0.0.2", "127.0.0.3" }, viewModel.DorrelorPrinters.Select(x => x.DorrelorAgent.IpAddress).OrderBy(x => x));
                // IPv4 because Settings defaults to IPv4 only.
                Assert.All(viewModel.DorrelorPrinters, x => Assert.Equal(AddressFamily.InterNetwork, x.DorrelorAgent.AddressFamily));
                Assert.Equal("127.0.0.2", colour.IpAddressOrHostname);

                // The manager writes this file itself; it is read back with the same serializer
                // the test uses to write it.
                var macAddresses = LantavoXmlManager.DeserializeFrom<List<byte[]>>(Path.Combine(folder, "DorrelorStatusMacAddresses.dat"));
                Assert.Equal(new[] { "02DE00000001", "02DE00000002", "02DE00000003" }, macAddresses.Select(Convert.ToHexString).OrderBy(x => x));
            }
        }

        [Fact]
        public void AddingByAddressRefusesBadOrListedAddressesAndReportsTheOutcome()
        {
            NewDataDirectory(Settings());
            using (var manager = new DorrelorPrinterManagerBase())
            {
                var viewModel = new MainViewModelBase(manager);
                WaitForPrinters(manager);
                // Events arrive after ValidatePrinter returns, so they are queued and taken with a
                // timeout.
                var outcomes = new BlockingCollection<PrinterActionFinishedEventArgs>();
                manager.ValidationFinished += (sender, e) => outcomes.Add(e);

                // An address already in the list is refused at once, as is text that doesn't
                // parse.
                Assert.False(manager.ValidatePrinter("127.0.0.2"));
                Assert.False(manager.ValidatePrinter("not an address"));

                // True only means validation has started; the outcome comes through
                // ValidationFinished.
                Assert.True(manager.ValidatePrinter("127.0.0.3"));
                PrinterActionFinishedEventArgs added;
                Assert.True(outcomes.TryTake(out added, 10000));
                Assert.True(added.Success);
                Assert.Equal(Remote, added.Printer.PrinterTitle);
                Assert.Equal("D33-000789", added.Printer.SerialNumber);
                Assert.Contains(added.Printer, manager.DorrelorPrinters);
                Assert.Equal("127.0.0.3", viewModel.DorrelorPrinters.Single(x => x.PrinterTitle == Remote).IpAddressOrHostname);
                // The second call starts only after the first validation has ended.
                Assert.True(SpinWait.SpinUntil(() => !manager.IsValidating, 5000));

                // No printer answers at this address.
                Assert.True(manager.ValidatePrinter("127.0.0.9"));
                PrinterActionFinishedEventArgs failed;
                Assert.True(outcomes.TryTake(out failed, 10000));
                Assert.False(failed.Success);
                Assert.Null(failed.Printer);
                Assert.Equal(3, manager.DorrelorPrinters.Count);
            }
        }

        [Fact]
        public void ChangingTheCommunityRunsDiscoveryWithTheNewCommunity()
        {
            // With the wrong community no printer answers SNMP, so discovery adds none.
            NewDataDirectory(Settings(community: "wrong"));
            using (var manager = new DorrelorPrinterManagerBase())
            {
                WaitForPrinters(manager);
                Assert.Empty(manager.DorrelorPrinters);

                // The printer answers the ping but not SNMP: the failed poll still frees it.
                var printer = new DorrelorPrinter(new LantavoDorrelorAgent { IpAddress = "127.0.0.1", AddressFamily = AddressFamily.InterNetwork });
                manager.GetPrinterDetail(printer);
                Assert.True(SpinWait.SpinUntil(() => !printer.IsBusy, 30000));

                // The setter also writes the setting and starts discovery again.
                manager.SnmpCommunity = "public";
                Assert.Equal("public", manager.CurrentSettings.SNMPCommunity);
                WaitForPrinters(manager);
                // Remote is missing because there are no custom printers.
                Assert.Equal(new[] { Colour, Mono }, Titles(manager.DorrelorPrinters));
            }
        }

        [Fact]
        public void WakeOnLanGoesToSavedMacsAtStartAndBeforeEachPoll()
        {
            // The two MACs differ in the last byte, so each packet shows which one it woke.
            var saved = new byte[] { 0x02, 0xDE, 0, 0, 0, 0x42 };
            var learned = new byte[] { 0x02, 0xDE, 0, 0, 0, 0x43 };
            NewDataDirectory(new DorrelorStatusSetting { DiscoveryEnabled = false, UseWOL = true }, new List<byte[]> { saved });
            // Listens where the manager sends Wake-on-LAN packets.
            using (var listener = new UdpClient(new IPEndPoint(IPAddress.Parse("127.255.255.255"), 12287)))
            {
                // A missing packet throws after five seconds instead of hanging the test.
                listener.Client.ReceiveTimeout = 5000;
                var from = new IPEndPoint(IPAddress.Any, 0);
                using (var manager = new DorrelorPrinterManagerBase())
                {
                    // This first packet is sent during construction, from the saved MAC file.
                    var packet = listener.Receive(ref from);
                    // 6 bytes of 0xFF, then the 6-byte MAC 16 times: 6 + 16 × 6 = 102.
                    Assert.Equal(102, packet.Length);
                    Assert.Equal(Enumerable.Repeat((byte)0xFF, 6).Concat(Enumerable.Repeat(saved, 16).SelectMany(x => x)), packet);

                    // An IPv4-mapped address doesn't answer the ping: the printer is not reachable.
                    var printer = new DorrelorPrinter(new LantavoDorrelorAgent { IpAddress = "::ffff:127.0.0.9", AddressFamily = AddressFamily.InterNetworkV6 }) { MACAddress = learned, IsAlive = true, IsResponding = true };
                    manager.GetPrinterDetail(printer);
                    // Before polling, the packet carries the printer's own MACAddress in bytes 6
                    // to 11.
                    Assert.Equal(learned, listener.Receive(ref from).Skip(6).Take(6));
                    Assert.False(printer.IsAlive);
                    Assert.False(printer.IsResponding);
                    Assert.False(printer.IsBusy);
                    WaitForPrinters(manager);
                }
            }
        }

        [Fact]
        public void RemovingPrintersByAddressOrAll()
        {
            NewDataDirectory(Settings());
            // TestPrinterManager exposes the protected ClearDorrelorPrinters.
            using (var manager = new TestPrinterManager())
            {
                var viewModel = new MainViewModelBase(manager);
                WaitForPrinters(manager);

                manager.Remove("127.0.0.2", "127.0.0.7");
                Assert.Equal(new[] { Mono }, Titles(viewModel.DorrelorPrinters));
                manager.RemoveAll();
                Assert.Empty(manager.DorrelorPrinters);
                Assert.Empty(viewModel.DorrelorPrinters);
                // Emptying the list also clears the selection.
                Assert.Null(viewModel.SelectedDorrelorPrinter);
            }
        }
    }
}
