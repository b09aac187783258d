/*
 * Keeps a live list of networked printers found by a broadcast SNMP search and by configured
 * addresses, and fills in each printer's status, supplies, counters and jobs over SNMP. The
 * constructor loads the settings and a stored list of MAC addresses, falling back to defaults when
 * either load fails. It then sends wake packets to every stored address and starts a discovery
 * pass. Discovery runs RefreshAgents on a BackgroundWorker; on completion it rebuilds the printer
 * list from the found agents and starts a detail worker per printer through GetPrinterDetail.
 * Detail workers share one lock, and PopulatePrinterDetails maps their raw SNMP results onto the
 * printer, while ValidatePrinter adds manual entries and reports through ValidationFinished.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using De.Lantavo.BroadcastSearch;
using De.Lantavo.Common;
using De.Lantavo.Common.Localization;
using De.Lantavo.Common.Model;

namespace De.Lantavo.DorrelorStatus
{
    using gvdpdsvc;

    /// <summary>
    /// Subclasses hook in through UpdateRefreshTimer, which runs after each discovery pass, and
    /// through PopulatePrinterDetails, which can be overridden to change how SNMP results map onto
    /// a printer. Changing SnmpCommunity clears the list and starts a new discovery through the
    /// manager's own PropertyChanged event.
    /// </summary>
    public class DorrelorPrinterManagerBase : ObservableObject, IDisposable
    {
        /// <summary>
        /// Agents from the latest discovery pass. RefreshAgents rebuilds this list on the discovery
        /// worker, PopulateAvailablePrinters turns each entry into a printer, and the protected
        /// ClearDorrelorPrinters overloads remove entries from it.
        /// </summary>
        private readonly List<LantavoDorrelorAgent> _dorrelorAgents;
        private readonly BackgroundWorker _discoveryBackgroundWorker;
        /// <summary>
        /// Detail workers still running. GetPrinterDetail adds each one, and its completion handler
        /// removes and disposes it, so Dispose only has to handle the workers still in flight.
        /// </summary>
        private readonly List<BackgroundWorker> _detailsBackgroundWorkers;
        /// <summary>
        /// Created on the first ValidatePrinter call that passes the address checks, and reused for
        /// every later lookup.
        /// </summary>
        private BackgroundWorker _validationBackgroundWorker;
        /// <summary>
        /// Hardware addresses seen on any agent, kept across runs in the file at
        /// _macAddressesFilePath. In this class entries are only ever added, and each one gets a
        /// wake packet when the manager is created.
        /// </summary>
        private readonly List<byte[]> _macAddresses;
        /// <summary>
        /// Resolved against the data directory. It stays null when an exception occurs before it is
        /// assigned.
        /// </summary>
        private readonly string _macAddressesFilePath;
        /// <summary>
        /// Backing list behind DorrelorPrinters. Consumers only see the read-only wrapper, which
        /// reflects every change made to this list.
        /// </summary>
        private readonly ObservableCollection<DorrelorPrinter> _dorrelorPrinters;

        public const string IsDiscoveringPropertyName = "IsDiscovering";
        private bool _isDiscovering;

        public const string IsValidatingPropertyName = "IsValidating";
        private bool _isValidating;

        public const string SnmpCommunityPropertyName = "SnmpCommunity";
        private string _snmpCommunity;

        /// <summary>
        /// Full path of the settings file. It stays null when an exception occurs in the first
        /// loading block before it is assigned.
        /// </summary>
        public string SettingFilePath { get; private set; }

        /// <summary>
        /// Every SNMP query reads its community string from here, and RefreshAgents reads
        /// DiscoveryEnabled and CustomPrinters. The SnmpCommunity setter writes into this object.
        /// </summary>
        public DorrelorStatusSetting CurrentSettings { get; protected set; }

        public ReadOnlyObservableCollection<DorrelorPrinter> DorrelorPrinters { get; }

        /// <summary>
        /// True from StartPrinterDiscovery until the finally block of the discovery completion
        /// handler. That block resets it even when building the list throws.
        /// </summary>
        public bool IsDiscovering
        {
            get { return _isDiscovering; }
            private set
            {
                _isDiscovering = value;
                RaisePropertyChanged(IsDiscoveringPropertyName);
            }
        }

        /// <summary>
        /// Set when ValidatePrinter starts a lookup, and cleared when that lookup's completion
        /// handler finishes.
        /// </summary>
        public bool IsValidating
        {
            get { return _isValidating; }
            private set
            {
                _isValidating = value;
                RaisePropertyChanged(IsValidatingPropertyName);
            }
        }

        /// <summary>
        /// The setter has no equality check. Assigning the current value still raises the change,
        /// which clears the list and starts a new discovery. CurrentSettings is updated before the
        /// event is raised, so the new pass and every later query use the new string.
        /// </summary>
        public string SnmpCommunity
        {
            get { return _snmpCommunity; }
            set
            {
                _snmpCommunity = value;
                CurrentSettings.SNMPCommunity = value;
                RaisePropertyChanged(SnmpCommunityPropertyName);
            }
        }

        /// <summary>
        /// Held for the whole body of DetailsBackgroundWorker_DoWork. Detail workers for different
        /// printers therefore query one after another instead of in parallel.
        /// </summary>
        private readonly object _lockObject = new object();

        public DorrelorPrinterManagerBase()
        {
            LantavoTracer.TraceInfo("Initializing printer manager");

            // Declared outside the first try so the MAC address block below can reuse whatever
            // reader and data directory the first block managed to set.
            AppSettingsReader appSettings = null;
            string dataPath = null;
            try
            {
                appSettings = new AppSettingsReader();

                // GetRootedPath receives the DataDirectoryPath app setting, with "DORRELOR Status"
                // as its fallback, together with the ApplicationData special folder.
                // Directory.CreateDirectory then ensures the folder exists before any file in it
                // is read.
                dataPath = LantavoNewTools.GetRootedPath(LantavoNewTools.ReadNonEnumValue(appSettings, "DataDirectoryPath", "DORRELOR Status"), null, Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.Create);
                string settingsFile = LantavoNewTools.ReadNonEnumValue(appSettings, "SettingFileName", "DorrelorStatus.dat");
                Directory.CreateDirectory(dataPath);
                SettingFilePath = LantavoNewTools.GetRootedPath(settingsFile, dataPath);
                // Any failure in this block, from reading app settings to a missing or unreadable
                // settings file, lands in the catch and switches to the built-in defaults; the
                // exception is only traced.
                CurrentSettings = LantavoXmlManager.DeserializeFrom<DorrelorStatusSetting>(SettingFilePath);
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
                // Fallback settings used when loading fails. Nothing in this class writes them to
                // SettingFilePath.
                CurrentSettings = new DorrelorStatusSetting
                {
                    DiscoveryEnabled = true,
                    RefreshInterval = 3,
                    IPv4Only = true,
                    UseWOL = false,
                    UnitSystem = LantavoUnitSystem.Imperial,
                    SNMPCommunity = "public"
                };
            }

            // This second, separate try keeps a broken MAC file from discarding settings that
            // loaded, and the reverse. A failure here leaves an empty list, which AddMacAddresses
            // saves to the same path once it finds a new address.
            try
            {
                string macAdressesFile = LantavoNewTools.ReadNonEnumValue(appSettings, "MacAddressesFileName", "DorrelorStatusMacAddresses.dat");
                _macAddressesFilePath = LantavoNewTools.GetRootedPath(macAdressesFile, dataPath);
                _macAddresses = LantavoXmlManager.DeserializeFrom<List<byte[]>>(_macAddressesFilePath);
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
                _macAddresses = new List<byte[]>();
            }

            _dorrelorPrinters = new ObservableCollection<DorrelorPrinter>();
            DorrelorPrinters = new ReadOnlyObservableCollection<DorrelorPrinter>(_dorrelorPrinters);

            _dorrelorAgents = new List<LantavoDorrelorAgent>();

            // The backing field is set directly. Going through the setter would write the same
            // value back into CurrentSettings and raise a property change.
            _snmpCommunity = CurrentSettings.SNMPCommunity;
            _detailsBackgroundWorkers = new List<BackgroundWorker>();

            _discoveryBackgroundWorker = new BackgroundWorker();
            _discoveryBackgroundWorker.DoWork += DiscoveryBackgroundWorker_DoWork;
            _discoveryBackgroundWorker.RunWorkerCompleted += DiscoveryBackgroundWorker_RunWorkerCompleted;

            // The manager listens to its own PropertyChanged to react to a new community string.
            // Dispose removes the subscription again.
            PropertyChanged += DorrelorPrinterManager_PropertyChanged;

            // Picks the first available unit system whose imperial flag matches the setting.
            // FirstOrDefault yields null when none matches, and that null is assigned as it is.
            LantavoConversion.CurrentSystem = CurrentSettings.UnitSystem == LantavoUnitSystem.Imperial
                ? LantavoConversion.AvailableSystems.FirstOrDefault(y => y.IsImperial)
                : LantavoConversion.AvailableSystems.FirstOrDefault(y => !y.IsImperial);

            // Wake packets go out to every stored MAC address before discovery starts, and the
            // discovery worker then waits 3000 ms before searching.
            WakeAllMacAdresses();
            // Because discovery starts in this base constructor, the first pass is already running
            // when a subclass constructor body executes.
            StartPrinterDiscovery();
        }

        /// <summary>
        /// Handles changes raised by this manager itself. StartPrinterDiscovery can throw, for
        /// example the InvalidOperationException BackgroundWorker raises while a pass is still
        /// running. That exception is traced and swallowed, leaving the list cleared until the next
        /// pass completes.
        /// </summary>
        private void DorrelorPrinterManager_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                // A new community string makes earlier results unreliable. The list is cleared and
                // discovery runs again with the setting, which the property has just updated.
                if (e.PropertyName == SnmpCommunityPropertyName)
                {
                    _dorrelorPrinters.Clear();
                    StartPrinterDiscovery();
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        public bool ValidatePrinter(string ipAddressOrHostName)
        {
            bool value = !DorrelorPrinters.Any(x => x.IpAddressOrHostname == ipAddressOrHostName);
            if (value)
            {
                IPHostEntry hostDetails = null;
                try { hostDetails = Dns.GetHostEntry(ipAddressOrHostName); }
                catch { /* if exception is thrown, this is not a valid host name */ }
                if (hostDetails != null ||
                    (!string.IsNullOrEmpty(ipAddressOrHostName)
                      && Regex.IsMatch(ipAddressOrHostName, @"^((25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.){3}(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)$")))
                {
                    // Calling ValidatePrinter again while a lookup is still running makes
                    // RunWorkerAsync throw InvalidOperationException, since one BackgroundWorker
                    // runs only one job at a time.
                    if (_validationBackgroundWorker == null)
                    {
                        _validationBackgroundWorker = new BackgroundWorker();
                        _validationBackgroundWorker.DoWork += ValidationBackgroundWorker_DoWork;
                        _validationBackgroundWorker.RunWorkerCompleted += ValidationBackgroundWorker_RunWorkerCompleted;
                    }
                    IsValidating = true;
                    _validationBackgroundWorker.RunWorkerAsync(ipAddressOrHostName);
                }
                else
                {
                    value = false;
                }
            }
            return value;
        }

        /// <summary>
        /// Starts one discovery pass. The argument 3000 is the delay in milliseconds the worker
        /// sleeps before searching. Calling this while a pass is still running throws
        /// InvalidOperationException from RunWorkerAsync.
        /// </summary>
        public void StartPrinterDiscovery()
        {
            LantavoTracer.TraceInfo("Starting discoveryWorker");
            IsDiscovering = true;
            _discoveryBackgroundWorker.RunWorkerAsync(3000);
        }

        /// <summary>
        /// Refreshes one printer in the background. IsBusy blocks a second refresh of the same
        /// printer until the running one clears it, either in the worker's catch or in the
        /// completion handler. When Wake-on-LAN is on and a MAC is known, a wake packet goes out
        /// first. For an unreachable printer the flags are cleared at once, and no worker starts
        /// and no DetailsFinished is raised.
        /// </summary>
        public void GetPrinterDetail(DorrelorPrinter printer)
        {
            if (printer == null) { throw new ArgumentNullException("printer"); }
            if (printer.IsBusy) { return; }
            printer.IsBusy = true;
            if (CurrentSettings.UseWOL && printer.MACAddress != null) { Wol.SendWakeOnLan(printer.MACAddress); }
            if (Wol.IsAlive(printer.IpAddressOrHostname))
            {
                var worker = new BackgroundWorker();
                worker.DoWork += DetailsBackgroundWorker_DoWork;
                worker.RunWorkerCompleted += DetailsBackgroundWorker_RunWorkerCompleted;
                // Tracked so Dispose can reach it. The completion handler removes and disposes it.
                _detailsBackgroundWorkers.Add(worker);
                printer.IsAlive = true;
                printer.IsResponding = true;
                worker.RunWorkerAsync(printer);
            }
            else
            {
                printer.IsResponding = false;
                printer.IsAlive = false;
                printer.IsRefreshing = false;
                printer.IsBusy = false;
            }
        }

        /// <summary>
        /// Raised from the validation completion handler with the new printer and whether it was
        /// added. A lookup that found nothing reports a null printer and false.
        /// </summary>
        public event EventHandler<PrinterActionFinishedEventArgs> ValidationFinished;
        private void OnValidationFinished(DorrelorPrinter printer, bool success) { OnValidationFinished(new PrinterActionFinishedEventArgs(printer, success)); }
        private void OnValidationFinished(PrinterActionFinishedEventArgs eventArgs) { LantavoNewToolsPortable.Raise(ValidationFinished, this, eventArgs); }

        /// <summary>
        /// Raised only after a successful detail refresh, with the refreshed printer. Failed or
        /// unreachable refreshes do not raise it.
        /// </summary>
        public event EventHandler<PrinterActionFinishedEventArgs> DetailsFinished;
        private void OnDetailsFinished(DorrelorPrinter printer) { OnDetailsFinished(new PrinterActionFinishedEventArgs(printer, printer != null)); }
        private void OnDetailsFinished(PrinterActionFinishedEventArgs eventArgs) { LantavoNewToolsPortable.Raise(DetailsFinished, this, eventArgs); }

        /// <summary>
        /// Runs on a pool thread. When the argument is an int it first waits that many
        /// milliseconds, then rebuilds the agent list.
        /// </summary>
        private void DiscoveryBackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            if (e.Argument is int sleepTime) { Thread.Sleep(sleepTime); }
            LantavoTracer.TraceInfo("DiscoveryWorker starting work");
            RefreshAgents();
            LantavoTracer.TraceInfo("DiscoveryWorker finished work");
        }

        /// <summary>
        /// Runs through the SynchronizationContext captured when the pass started, so list changes
        /// happen there. The finally clears IsDiscovering even when PopulateAvailablePrinters
        /// throws, which lets the next StartPrinterDiscovery run.
        /// </summary>
        private void DiscoveryBackgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            LantavoTracer.TraceInfo("DiscoveryWorker completed");

            try { PopulateAvailablePrinters(); }
            finally { IsDiscovering = false; }
        }

        /// <summary>
        /// Runs on a pool thread with the printer as its argument. Version strings are fetched only
        /// while LastUpdated is empty, which PopulatePrinterDetails sets on success, so normally
        /// once per printer object. Version query failures are ignored and leave the previous
        /// strings. Status or job query failures clear the busy flags and rethrow, so the worker
        /// completes with an error.
        /// </summary>
        private void DetailsBackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            lock (_lockObject)
            {
                var dorrelorStatusInfo = default(SnmpStatusInfo);
                var pendingJobInfo = default(SnmpPendingJobInfo);

                var printer = (DorrelorPrinter)e.Argument;
                // The printer goes back through Result so the completed handler can clear its busy
                // flags. An exception below leaves Result unset, so the flags are cleared here.
                e.Result = e.Argument;
                if (!printer.LastUpdated.HasValue)
                {
                    try
                    {
                        var versionInfo = default(SnmpVersionInfo);
                        // Each lookup picks the entry whose DisplayName matches exactly; a missing
                        // entry or a null table gives an empty string. SingleOrDefault throws if a
                        // name appears twice, and the empty catch then hides it, so the strings
                        // not yet assigned keep their previous values.
                        SnmpPrinterInfo.DoSnmpWork(printer.DorrelorAgent, ref versionInfo, CurrentSettings.SNMPCommunity);
                        printer.SoftwareVersion = versionInfo.VersionInfos?.SingleOrDefault(x => x.DisplayName.Equals(@"SoftwareVersion", StringComparison.Ordinal))?.Version
                            ?? string.Empty;
                        printer.SerialNumber = versionInfo.VersionInfos?.SingleOrDefault(x => x.DisplayName.Equals(@"SerialNumber", StringComparison.Ordinal))?.Version
                            ?? string.Empty;
                        printer.FirmwareVersion = versionInfo.VersionInfos?.SingleOrDefault(x => x.DisplayName.Equals(@"PrinterFirmwareVersion", StringComparison.Ordinal))?.Version
                            ?? string.Empty;
                        printer.ScannerVersion = versionInfo.VersionInfos?.SingleOrDefault(x => x.DisplayName.Equals(@"ScannerFirmwareVersion", StringComparison.Ordinal))?.Version
                            ?? string.Empty;
                    }
                    catch { }
                }
                try
                {
                    // Both tables are read before anything on the printer changes, so a failure in
                    // either query leaves the printer's details untouched.
                    SnmpPrinterInfo.DoSnmpWork(printer.DorrelorAgent, ref dorrelorStatusInfo, CurrentSettings.SNMPCommunity);
                    SnmpPrinterInfo.DoSnmpWork(printer.DorrelorAgent, ref pendingJobInfo, CurrentSettings.SNMPCommunity);
                    PopulatePrinterDetails(printer, dorrelorStatusInfo, pendingJobInfo);
                }
                catch
                {
                    printer.IsRefreshing = false;
                    printer.IsBusy = false;
                    throw;
                }
            }
        }

        /// <summary>
        /// Clears the busy flags and raises DetailsFinished only for a worker that finished without
        /// error, then removes that worker from the tracking list and disposes it. A failed worker
        /// raises no event, because its flags were already cleared in DoWork.
        /// </summary>
        private void DetailsBackgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                // Result rethrows a failed worker's exception, so it is read only without one.
                if (e.Error != null) { LantavoTracer.TraceException(e.Error); }
                var printer = e.Error == null ? e.Result as DorrelorPrinter : null;
                if (printer != null)
                {
                    printer.IsRefreshing = false;
                    printer.IsBusy = false;
                    OnDetailsFinished(printer);
                }

                // The removal runs for failed workers too, so the list holds only the workers
                // still running.
                var worker = (BackgroundWorker)sender;
                if (worker != null)
                {
                    _detailsBackgroundWorkers.Remove(worker);
                    worker.Dispose();
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        /// <summary>
        /// Runs on a pool thread. An agent with an Unknown address family counts as not found. The
        /// printer is built here with its version strings and an IsResponding value from a fresh
        /// reachability check. A null Result means the address did not validate, whether because no
        /// agent was found or because the query or the building of the printer threw.
        /// </summary>
        private void ValidationBackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            var ipAddressOrHostname = (string)e.Argument;
            var agent = LantavoAddressGetter.FindAgent(ipAddressOrHostname, CurrentSettings.SNMPCommunity);
            if (agent != null && agent.AddressFamily != AddressFamily.Unknown)
            {
                try
                {
                    var versionInfo = default(SnmpVersionInfo);
                    SnmpPrinterInfo.DoSnmpWork(agent, ref versionInfo, CurrentSettings.SNMPCommunity);

                    var newPrinter = new DorrelorPrinter(agent)
                    {
                        SoftwareVersion = versionInfo.VersionInfos?.SingleOrDefault(x => x.DisplayName.Equals(@"SoftwareVersion", StringComparison.Ordinal))?.Version
                            ?? string.Empty,
                        SerialNumber = versionInfo.VersionInfos?.SingleOrDefault(x => x.DisplayName.Equals(@"SerialNumber", StringComparison.Ordinal))?.Version
                            ?? string.Empty,
                        FirmwareVersion = versionInfo.VersionInfos?.SingleOrDefault(x => x.DisplayName.Equals(@"PrinterFirmwareVersion", StringComparison.Ordinal))?.Version
                            ?? string.Empty,
                        ScannerVersion = versionInfo.VersionInfos?.SingleOrDefault(x => x.DisplayName.Equals(@"ScannerFirmwareVersion", StringComparison.Ordinal))?.Version
                            ?? string.Empty,
                        IsResponding = Wol.IsAlive(ipAddressOrHostname),
                        IsAlive = true
                    };
                    e.Result = newPrinter;
                }
                catch { e.Result = null; }
            }
            else
            {
                e.Result = null;
            }
        }

        /// <summary>
        /// The list can change while the lookup runs, so the duplicate check is repeated here, this
        /// time case-insensitively: "Printer1" and "printer1" count as the same, although
        /// ValidatePrinter's first check treats them as different. An accepted printer is added to
        /// the list but not to CurrentSettings.CustomPrinters.
        /// </summary>
        private void ValidationBackgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            var newPrinter = e.Result as DorrelorPrinter;
            if (newPrinter != null)
            {
                if (DorrelorPrinters.Any(x => x.IpAddressOrHostname.Equals(newPrinter.IpAddressOrHostname, StringComparison.OrdinalIgnoreCase)))
                {
                    IsValidating = false;
                    OnValidationFinished(newPrinter, false);
                }
                else
                {
                    _dorrelorPrinters.Add(newPrinter);
                    OnValidationFinished(newPrinter, true);
                }
            }
            else
            {
                // A failed lookup reports failure, with a null printer.
                OnValidationFinished(null, false);
            }
            IsValidating = false;
        }

        /// <summary>
        /// Takes a snapshot of the current list, then turns each agent into a new printer object
        /// that replaces the entry with the same exact address at its index, or is appended. Each
        /// snapshot entry is then removed. Replaced entries are already gone, so only printers
        /// without an agent in this pass drop out, including ones added through ValidatePrinter.
        /// Example: list A,B with agents B,C becomes A,B', then A,B',C, then B',C.
        /// </summary>
        private void PopulateAvailablePrinters()
        {
            var missingPrinters = _dorrelorPrinters.ToList();
            if (_dorrelorAgents != null)
            {
                foreach (var agent in _dorrelorAgents)
                {
                    var versionInfo = default(SnmpVersionInfo);
                    // No try wraps this call, so an exception from one agent's version query
                    // leaves the loop. The later agents, the removal of missing printers and
                    // UpdateRefreshTimer are then not reached in this pass.
                    SnmpPrinterInfo.DoSnmpWork(agent, ref versionInfo, CurrentSettings.SNMPCommunity);

                    var newPrinter = new DorrelorPrinter(agent)
                    {
                        SoftwareVersion = versionInfo.VersionInfos?.SingleOrDefault(x => x.DisplayName.Equals(@"SoftwareVersion", StringComparison.Ordinal))?.Version
                            ?? string.Empty,
                        SerialNumber = versionInfo.VersionInfos?.SingleOrDefault(x => x.DisplayName.Equals(@"SerialNumber", StringComparison.Ordinal))?.Version
                            ?? string.Empty,
                        FirmwareVersion = versionInfo.VersionInfos?.SingleOrDefault(x => x.DisplayName.Equals(@"PrinterFirmwareVersion", StringComparison.Ordinal))?.Version
                            ?? string.Empty,
                        ScannerVersion = versionInfo.VersionInfos?.SingleOrDefault(x => x.DisplayName.Equals(@"ScannerFirmwareVersion", StringComparison.Ordinal))?.Version
                            ?? string.Empty
                    };

                    var oldPrinter = DorrelorPrinters.FirstOrDefault(x => x.IpAddressOrHostname == newPrinter.IpAddressOrHostname);
                    if (oldPrinter != null)
                    {
                        var printerIndex = _dorrelorPrinters.IndexOf(oldPrinter);
                        // The old object, with its collected details and busy flags, is dropped.
                        // The new one has no LastUpdated, so its first detail refresh queries the
                        // version strings again.
                        _dorrelorPrinters[printerIndex] = newPrinter;
                    }
                    else
                    {
                        _dorrelorPrinters.Add(newPrinter);
                    }
                    // Each new printer gets an immediate refresh. The reachability check inside
                    // GetPrinterDetail runs here on the completion handler's thread, once per
                    // agent.
                    GetPrinterDetail(newPrinter);
                }

                foreach (DorrelorPrinter missingPrinter in missingPrinters) { _dorrelorPrinters.Remove(missingPrinter); }
                UpdateRefreshTimer();
            }
        }

        /// <summary>
        /// Hook for subclasses, called after each discovery pass that finishes rebuilding the list.
        /// The base version does nothing.
        /// </summary>
        protected virtual void UpdateRefreshTimer() { }

        /// <summary>
        /// Runs inside the detail lock on a pool thread. Each section replaces its collection only
        /// when its table was read, so a null table keeps the earlier values; pending jobs are the
        /// exception and are always cleared. Status starts as Idle, takes hrPrinterStatus values 1
        /// to 5, and may then be overwritten by detected error bits. LastUpdated and IsResponding
        /// mark a successful refresh.
        /// </summary>
        protected virtual void PopulatePrinterDetails(DorrelorPrinter printer, SnmpStatusInfo dorrelorStatusInfo, SnmpPendingJobInfo pendingJobInfo)
        {
            printer.PrintNetUrl = StringHelpers.ToIpVersionDependentUrl(printer.IpAddressOrHostname);
            printer.MACAddress = dorrelorStatusInfo.MACAddress;
            if (dorrelorStatusInfo.InputInfos != null)
            {
                var feeders = DoFeeders(dorrelorStatusInfo);
                printer.Feeders.Clear();
                foreach (var feeder in feeders)
                {
                    printer.Feeders.Add(feeder);
                }
            }
            if (dorrelorStatusInfo.MarkerSuppliesInfos != null)
            {
                printer.Toners.Clear();
                // Only a supply count of one or four produces toner entries. Any other count
                // leaves the list empty after the Clear above. With four supplies the entries are
                // added as K, C, M, Y, read from table positions 3, 0, 1 and 2.
                switch (dorrelorStatusInfo.MarkerSuppliesInfos.Length)
                {
                    case 1:
                        if (printer.DorrelorAgent.Model == "DORRELOR 7170K" | printer.DorrelorAgent.Model == "DORRELOR 770K" | printer.DorrelorAgent.Model == "DORRELOR 7570K")
                        {
                            // For these devices the level shows a fixed value of 100%
                            printer.Toners.Add(new DorrelorToner(100, LantavoTonerState.NotSupported, LantavoColorantColor.K));
                        }
                        else
                        {
                            // Other single-supply devices use the reported level. For example, 45
                            // gives HasValue and -2 gives Empty.
                            var tonerState = TonerLevelToTonerState(dorrelorStatusInfo.MarkerSuppliesInfos[0].Level);
                            printer.Toners.Add(new DorrelorToner(dorrelorStatusInfo.MarkerSuppliesInfos[0].Level, tonerState, LantavoColorantColor.K));
                        }
                        break;
                    case 4:
                        // These two models get four placeholder toners at 100 with state
                        // NotSupported, whatever levels they report.
                        if (printer.DorrelorAgent.Model == "DORRELOR 600" || printer.DorrelorAgent.Model == "DORRELOR 700")
                        {
                            printer.Toners.Add(new DorrelorToner(100, LantavoTonerState.NotSupported, LantavoColorantColor.K));
                            printer.Toners.Add(new DorrelorToner(100, LantavoTonerState.NotSupported, LantavoColorantColor.C));
                            printer.Toners.Add(new DorrelorToner(100, LantavoTonerState.NotSupported, LantavoColorantColor.M));
                            printer.Toners.Add(new DorrelorToner(100, LantavoTonerState.NotSupported, LantavoColorantColor.Y));
                        }
                        else
                        {
                            var tonerState = TonerLevelToTonerState(dorrelorStatusInfo.MarkerSuppliesInfos[3].Level);
                            printer.Toners.Add(new DorrelorToner(dorrelorStatusInfo.MarkerSuppliesInfos[3].Level, tonerState, LantavoColorantColor.K));
                            tonerState = TonerLevelToTonerState(dorrelorStatusInfo.MarkerSuppliesInfos[0].Level);
                            printer.Toners.Add(new DorrelorToner(dorrelorStatusInfo.MarkerSuppliesInfos[0].Level, tonerState, LantavoColorantColor.C));
                            tonerState = TonerLevelToTonerState(dorrelorStatusInfo.MarkerSuppliesInfos[1].Level);
                            printer.Toners.Add(new DorrelorToner(dorrelorStatusInfo.MarkerSuppliesInfos[1].Level, tonerState, LantavoColorantColor.M));
                            tonerState = TonerLevelToTonerState(dorrelorStatusInfo.MarkerSuppliesInfos[2].Level);
                            printer.Toners.Add(new DorrelorToner(dorrelorStatusInfo.MarkerSuppliesInfos[2].Level, tonerState, LantavoColorantColor.Y));
                        }
                        break;
                }
            }
            // An empty counter table, like a missing one, leaves the counters as they were.
            if (dorrelorStatusInfo.CounterInfos?.Length > 0)
            {
                printer.Counters.Clear();
                // Entry 0 is the total run counter, added after this switch. Entries 1 to 3 become
                // meters A to C, with colorant names title-cased from MarkerColorantInfos. With
                // three entries the list ends up as meter A, meter B, total.
                switch (dorrelorStatusInfo.CounterInfos.Length)
                {
                    case 2:
                        // Convert.ToInt32 throws for values beyond the int range, and that
                        // exception fails the whole refresh through the worker's catch.
                        printer.Counters.Add(new DorrelorCounter(Convert.ToInt32(dorrelorStatusInfo.CounterInfos[1].Total, CultureInfo.InvariantCulture),
                            StringHelpers.TitleCase(dorrelorStatusInfo.CounterInfos[1].Unit),
                            StringHelpers.TitleCase(dorrelorStatusInfo.MarkerColorantInfos[0].Value),
                            LantavoLocalization.CurrentCulture.Culture.GetLocalizedStringForKey("Home_MachineStatus_CounterInformation_MeterA_Label")));
                        break;
                    case 3:
                        // With more than one colorant, meter A gets the localized color-counter
                        // label; with a single colorant it gets that colorant's own name.
                        printer.Counters.Add(new DorrelorCounter(Convert.ToInt32(dorrelorStatusInfo.CounterInfos[1].Total, CultureInfo.InvariantCulture),
                            StringHelpers.TitleCase(dorrelorStatusInfo.CounterInfos[1].Unit),
                            dorrelorStatusInfo.NumberOfColorants > 1
#pragma warning disable CA1904 // GetLocalizedStringForKey is handled as a resource
                                            ? LantavoLocalization.CurrentCulture.Culture.GetLocalizedStringForKey("_EditorString_ColorCounter")
#pragma warning restore CA1904 // GetLocalizedStringForKey is handled as a resource
                                            : StringHelpers.TitleCase(dorrelorStatusInfo.MarkerColorantInfos[0].Value),
                            LantavoLocalization.CurrentCulture.Culture.GetLocalizedStringForKey("Home_MachineStatus_CounterInformation_MeterA_Label")));

                        // MarkerColorantInfos[3] is read only when there are four or more
                        // colorants. Other printers get an empty colorant label for meter B.
                        printer.Counters.Add(new DorrelorCounter(Convert.ToInt32(dorrelorStatusInfo.CounterInfos[2].Total, CultureInfo.InvariantCulture),
                            StringHelpers.TitleCase(dorrelorStatusInfo.CounterInfos[2].Unit),
                            dorrelorStatusInfo.NumberOfColorants > 3 ? StringHelpers.TitleCase(dorrelorStatusInfo.MarkerColorantInfos[3].Value) : string.Empty,
                            LantavoLocalization.CurrentCulture.Culture.GetLocalizedStringForKey("Home_MachineStatus_CounterInformation_MeterB_Label")));
                        break;
                    // Only the total counter: there are no meters.
                    case 1:
                        break;
                    // Counts of 4 and more land here. This branch reads CounterInfos[1] to [3].
                    default:
                        // In this branch meter A carries the color-counter label whatever the
                        // colorant count.
                        printer.Counters.Add(new DorrelorCounter(Convert.ToInt32(dorrelorStatusInfo.CounterInfos[1].Total, CultureInfo.InvariantCulture),
                            StringHelpers.TitleCase(dorrelorStatusInfo.CounterInfos[1].Unit),
#pragma warning disable CA1904 // GetLocalizedStringForKey is handled as a resource
                                LantavoLocalization.CurrentCulture.Culture.GetLocalizedStringForKey("_EditorString_ColorCounter"),
#pragma warning restore CA1904 // GetLocalizedStringForKey is handled as a resource
                                LantavoLocalization.CurrentCulture.Culture.GetLocalizedStringForKey("Home_MachineStatus_CounterInformation_MeterA_Label")));

                        // More than three colorants means index 3 exists. Otherwise the first
                        // colorant names meter B.
                        if (dorrelorStatusInfo.MarkerColorantInfos.Length > 3)
                        {
                            printer.Counters.Add(new DorrelorCounter(Convert.ToInt32(dorrelorStatusInfo.CounterInfos[2].Total, CultureInfo.InvariantCulture),
                            StringHelpers.TitleCase(dorrelorStatusInfo.CounterInfos[2].Unit),
                            StringHelpers.TitleCase(dorrelorStatusInfo.MarkerColorantInfos[3].Value),
                            LantavoLocalization.CurrentCulture.Culture.GetLocalizedStringForKey("Home_MachineStatus_CounterInformation_MeterB_Label")));
                        }
                        else
                        {
                            printer.Counters.Add(new DorrelorCounter(Convert.ToInt32(dorrelorStatusInfo.CounterInfos[2].Total, CultureInfo.InvariantCulture),
                            StringHelpers.TitleCase(dorrelorStatusInfo.CounterInfos[2].Unit),
                            StringHelpers.TitleCase(dorrelorStatusInfo.MarkerColorantInfos[0].Value),
                            LantavoLocalization.CurrentCulture.Culture.GetLocalizedStringForKey("Home_MachineStatus_CounterInformation_MeterB_Label")));
                        }

                        // Meter C reads CounterInfos[3], the highest index this branch uses;
                        // entries past it are ignored.
                        printer.Counters.Add(new DorrelorCounter(Convert.ToInt32(dorrelorStatusInfo.CounterInfos[3].Total, CultureInfo.InvariantCulture),
                            StringHelpers.TitleCase(dorrelorStatusInfo.CounterInfos[3].Unit),
                            StringHelpers.TitleCase(dorrelorStatusInfo.MarkerColorantInfos[0].Value),
                            LantavoLocalization.CurrentCulture.Culture.GetLocalizedStringForKey("Home_MachineStatus_CounterInformation_MeterC_Label")));
                        break;
                }
                // The total from entry 0 is appended after the meters for every non-empty table,
                // with no colorant name.
                printer.Counters.Add(new DorrelorCounter(Convert.ToInt32(dorrelorStatusInfo.CounterInfos[0].Total, CultureInfo.InvariantCulture),
                    StringHelpers.TitleCase(dorrelorStatusInfo.CounterInfos[0].Unit),
                    null,
                    LantavoLocalization.CurrentCulture.Culture.GetLocalizedStringForKey("Home_MachineStatus_CounterInformation_TotalRun_Label")));
            }
            if (dorrelorStatusInfo.TierInfos != null)
            {
                // Tiers are rebuilt from scratch in table order. Null tiers and null data rows are
                // skipped, and DataType holds the string form of the tier type.
                printer.TiersCollection.Clear();
                foreach (var tier in dorrelorStatusInfo.TierInfos)
                {
                    if (tier != null)
                    {
                        var newTiers = new DorrelorTiers
                        {
                            Name = tier.DisplayName,
                            DataType = tier.Type.ToString()
                        };
                        foreach (var tierdata in tier.Data)
                        {
                            if (tierdata != null)
                            {
                                var newTierData = new DorrelorTiersData
                                {
                                    Name = tierdata.DisplayName,
                                    Value = tierdata.AreaValueInSquareMillimeter,
                                    Unit = tierdata.AreaUnit,
                                    CoverageMinimum = tierdata.CoverageMinimum,
                                    CoverageMaximum = tierdata.CoverageMaximum,
                                    StartDate = tierdata.StartDate,
                                    EndDate = tierdata.EndDate
                                };
                                newTiers.Data.Add(newTierData);
                            }
                        }
                        printer.TiersCollection.Add(newTiers);
                    }
                }
            }
            // A current job is kept only when its title is non-null; otherwise CurrentJob is reset
            // to null.
            printer.CurrentJob = dorrelorStatusInfo.dorrelorQueueCurrentJob?.dorrelorQueueCurrentJobTitle != null ? new DorrelorPendingJob(dorrelorStatusInfo.dorrelorQueueCurrentJob) : null;
            printer.DorrelorPendingJobs.Clear();
            if (pendingJobInfo.PendingJobInfos != null) { foreach (var job in pendingJobInfo.PendingJobInfos) { printer.DorrelorPendingJobs.Add(new DorrelorPendingJob(job)); } }
            // Set before the status mapping. DetailsBackgroundWorker_DoWork reads it to skip the
            // version query on later refreshes.
            printer.LastUpdated = DateTime.Now;
            printer.Status = DorrelorPrinterStatus.Idle;
            // The flags start from no flag, and every warning below is OR-ed onto it.
            printer.WarningError = 0;
            // A value of zero, a negative value or one above 5 leaves Status at Idle.
            if (dorrelorStatusInfo.hrPrinterStatus > 0)
            {
                switch (dorrelorStatusInfo.hrPrinterStatus)
                {
                    case 1: printer.Status = DorrelorPrinterStatus.Sleeping; break;
                    case 2: printer.Status = DorrelorPrinterStatus.Unknown; break;
                    case 3: printer.Status = DorrelorPrinterStatus.Idle; break;
                    case 4: printer.Status = DorrelorPrinterStatus.Printing; break;
                    case 5: printer.Status = DorrelorPrinterStatus.WarmingUp; break;
                }
            }
            // Walks bits 0 to 12 in ascending order, so a later matching bit overwrites the Status
            // set by an earlier one. Example: with bits 1 and 4 set, bit 1 gives Idle, then bit 4
            // gives Error, and WarningError holds both PaperEmpty and DoorOpen. A one-byte bitmap
            // reports none of bits 8 to 12.
            if (dorrelorStatusInfo.hrPrinterDetectedErrorState != null)
            {
                for (int i = 0; i < 13; i++) // NB 13 is the end of the number of HrPrinterDetected warning and error codes
                {
                    if (CheckDetectedErrorState(i, dorrelorStatusInfo.hrPrinterDetectedErrorState))
                    {
                        switch (i)
                        {
                            case 0:
                                printer.WarningError |= DorrelorPrinterWarningError.PaperLow;
                                break;
                            case 1:
                                // Paper empty clears IsAlive yet sets Status to Idle, replacing a
                                // Printing or WarmingUp status read from hrPrinterStatus.
                                printer.IsAlive = false;
                                printer.WarningError |= DorrelorPrinterWarningError.PaperEmpty;
                                printer.Status = DorrelorPrinterStatus.Idle;
                                break;
                            case 2:
                                printer.WarningError |= DorrelorPrinterWarningError.TonerLow;
                                break;
                            case 3:
                                printer.IsAlive = false;
                                printer.WarningError |= DorrelorPrinterWarningError.TonerEmpty;
                                printer.Status = DorrelorPrinterStatus.Error;
                                break;
                            case 4:
                                printer.IsAlive = false;
                                printer.WarningError |= DorrelorPrinterWarningError.DoorOpen;
                                printer.Status = DorrelorPrinterStatus.Error;
                                break;
                            case 5:
                                printer.IsAlive = false;
                                printer.WarningError |= DorrelorPrinterWarningError.PaperJam;
                                printer.Status = DorrelorPrinterStatus.Error;
                                break;
                            case 6:
                                // Offline always sets Error. IsAlive stays untouched only for a
                                // sleeping printer with marker information; in every other case it
                                // is cleared.
                                printer.WarningError |= DorrelorPrinterWarningError.Offline;
                                printer.Status = DorrelorPrinterStatus.Error;
                                // The test is on MarkerInfos, but the switch reads
                                // MarkerSuppliesInfos.Length. Offline placeholders replace the
                                // toners only for sleeping printers (status 1) with one or four
                                // supplies; any other count, or none read, leaves the list empty.
                                if (dorrelorStatusInfo.hrPrinterStatus == 1 && dorrelorStatusInfo.MarkerInfos != null)
                                {
                                    printer.Toners.Clear();
                                    switch (dorrelorStatusInfo.MarkerSuppliesInfos?.Length)
                                    {
                                        case 1:
                                            printer.Toners.Add(new DorrelorToner(0, LantavoTonerState.Offline, LantavoColorantColor.K));
                                            break;
                                        case 4:
                                            printer.Toners.Add(new DorrelorToner(0, LantavoTonerState.Offline, LantavoColorantColor.K));
                                            printer.Toners.Add(new DorrelorToner(0, LantavoTonerState.Offline, LantavoColorantColor.C));
                                            printer.Toners.Add(new DorrelorToner(0, LantavoTonerState.Offline, LantavoColorantColor.M));
                                            printer.Toners.Add(new DorrelorToner(0, LantavoTonerState.Offline, LantavoColorantColor.Y));
                                            break;

                                    }
                                }
                                else
                                {
                                    printer.IsAlive = false;
                                }
                                break;
                            case 7:
                                printer.IsAlive = false;
                                printer.WarningError |= DorrelorPrinterWarningError.ServiceNeeded;
                                printer.Status = DorrelorPrinterStatus.Error;
                                break;
                            case 8:
                                printer.WarningError |= DorrelorPrinterWarningError.InputTrayMissing;
                                break;
                            case 9:
                                printer.WarningError |= DorrelorPrinterWarningError.OutputTrayMissing;
                                break;
                            case 10:
                                printer.IsAlive = false;
                                printer.WarningError |= DorrelorPrinterWarningError.TonerMissing;
                                printer.Status = DorrelorPrinterStatus.Error;
                                break;
                            case 11: // do nothing with these warnings
                            case 13:
                                break;
                            case 12:
                                printer.IsAlive = false;
                                printer.WarningError |= DorrelorPrinterWarningError.StackerFull;
                                printer.Status = DorrelorPrinterStatus.Error;
                                break;
                        }
                    }
                }
            }
            // A blank display state keeps the previous StatusMessage. A non-blank one is stored
            // with a trailing space appended.
            if (!string.IsNullOrWhiteSpace(dorrelorStatusInfo.dorrelorQueueCurrentDisplayPrinterState)) { printer.StatusMessage = dorrelorStatusInfo.dorrelorQueueCurrentDisplayPrinterState + " "; }
            // Marks the printer as answering SNMP, even when error bits cleared IsAlive above.
            printer.IsResponding = true;
        }

        /// <summary>
        /// Bits are numbered from the most significant bit of the first byte: error / 8 picks the
        /// byte and 7 - error % 8 picks the bit. Example: error 9 reads byte 1 with the mask 1
        /// &lt;&lt; 6, which is 0x40. An index past the end of the array yields false instead of
        /// throwing.
        /// </summary>
        private static bool CheckDetectedErrorState(int error, byte[] errorState)
        {
            if (error / 8 >= errorState.Length) { return false; }
            return (errorState[error / 8] & (1 << (7 - (error % 8)))) != 0;
        }

        /// <summary>
        /// Builds one feeder per input row, in row order. HasLevel is true for a level of 0 or more
        /// and for -2, and the level is then stored as it is; any other negative stores 0. Type 3
        /// becomes Manual, type 5 becomes Roll and every other value becomes Cut.
        /// </summary>
        private static List<DorrelorFeeder> DoFeeders(SnmpStatusInfo statusInfo)
        {
            var feeders = new List<DorrelorFeeder>();
            for (int i = 0; i < statusInfo.InputInfos.Length; i++)
            {
                var newFeeder = new DorrelorFeeder
                {
                    HasLevel = statusInfo.InputInfos[i].CurrentLevel >= 0 || statusInfo.InputInfos[i].CurrentLevel == -2
                };
                if (newFeeder.HasLevel)
                {
                    newFeeder.Level = statusInfo.InputInfos[i].CurrentLevel;
                }
                else
                {
                    newFeeder.Level = 0;
                }
                switch (statusInfo.InputInfos[i].Type)
                {
                    case 3:
                        newFeeder.FeederType = LantavoFeederType.Manual;
                        break;
                    case 5:
                        newFeeder.FeederType = LantavoFeederType.Roll;
                        break;
                    default:
                        newFeeder.FeederType = LantavoFeederType.Cut;
                        break;
                }
                // Both dimensions are divided by 1000.0, cross-feed first, so 210000 and 297000
                // give 210.0 by 297.0. A negative feed-direction value with a usable cross-feed
                // value gives a zero second side, and two negatives give 0 by 0.
                if (statusInfo.InputInfos[i].MediaDimFeedDirChosen >= 0)
                {
                    newFeeder.Size = new LantavoMillimeterSize(
                        statusInfo.InputInfos[i].MediaDimXFeedDirChosen / 1000.0,
                        statusInfo.InputInfos[i].MediaDimFeedDirChosen / 1000.0
                    );
                }
                else if (statusInfo.InputInfos[i].MediaDimXFeedDirChosen >= 0)
                {
                    newFeeder.Size = new LantavoMillimeterSize(
                        statusInfo.InputInfos[i].MediaDimXFeedDirChosen / 1000.0,
                        0.0
                    );
                }
                else
                {
                    newFeeder.Size = new LantavoMillimeterSize(0, 0);
                }
                newFeeder.MediaName = StringHelpers.TitleCase(statusInfo.InputInfos[i].MediaName);

                feeders.Add(newFeeder);
            }
            return feeders;
        }

        /// <summary>
        /// Empties both the visible list and the agent list; the next discovery pass fills them
        /// again.
        /// </summary>
        protected void ClearDorrelorPrinters()
        {
            _dorrelorPrinters.Clear();
            _dorrelorAgents.Clear();
        }

        /// <summary>
        /// Removes printers whose address string matches exactly, then agents whose IpAddress
        /// matches. A null argument does nothing. The sequence is enumerated once for the printers
        /// and again for each agent, so it has to yield the same items every time.
        /// </summary>
        protected void ClearDorrelorPrinters(IEnumerable<string> deletedIps)
        {
            if (deletedIps != null)
            {
                foreach (var ip in deletedIps)
                {
                    var printer = _dorrelorPrinters.FirstOrDefault(x => x.IpAddressOrHostname == ip);
                    if (printer != null) { _dorrelorPrinters.Remove(printer); }
                }

                _dorrelorAgents.RemoveAll(x => deletedIps.Any(y => y == x.IpAddress));
            }
        }

        /// <summary>
        /// Runs on the discovery worker and blocks on the broadcast search through .Result; the
        /// search is skipped when DiscoveryEnabled is false. Custom printers are resolved one by
        /// one. Each is added unless an agent with the same non-empty IpAddress or the same
        /// non-empty FullQualifiedDomainName is already present; &amp;&amp; binds tighter than ||,
        /// so each half needs its own value non-empty. An unresolved custom printer is left out.
        /// </summary>
        private void RefreshAgents()
        {
            _dorrelorAgents.Clear();
            if (CurrentSettings.DiscoveryEnabled) { _dorrelorAgents.AddRange(LantavoAddressGetter.FindAgentsAsync(CurrentSettings.SNMPCommunity).Result); }
            foreach (var printer in CurrentSettings.CustomPrinters)
            {
                var agent = LantavoAddressGetter.FindAgent(printer.IPAddressOrHostname, CurrentSettings.SNMPCommunity);
                if (agent != null && !_dorrelorAgents.Any(x => !string.IsNullOrEmpty(x.IpAddress) && x.IpAddress == agent.IpAddress
                                                     || !string.IsNullOrEmpty(x.FullQualifiedDomainName) && x.FullQualifiedDomainName == agent.FullQualifiedDomainName))
                {
                    _dorrelorAgents.Add(agent);
                }
            }
            AddMacAddresses();
        }

        /// <summary>
        /// Appends each agent's MAC address that is not yet stored, comparing byte by byte with
        /// SequenceEqual because arrays compare by reference. The file is written only when
        /// something was added. A failed write is traced and the new entries stay in memory, so the
        /// next addition writes them all.
        /// </summary>
        private void AddMacAddresses()
        {
            var save = false;
            foreach (var agent in _dorrelorAgents)
            {
                if (agent.MacAddress != null && !_macAddresses.Any(x => x.SequenceEqual(agent.MacAddress)))
                {
                    _macAddresses.Add(agent.MacAddress);
                    save = true;
                }
            }
            if (save)
            {
                try
                {
                    LantavoXmlManager.SerializeInto(_macAddressesFilePath, _macAddresses);
                }
                catch (Exception ex)
                {
                    LantavoTracer.TraceException(ex);
                }
            }
        }

        /// <summary>
        /// Sends a wake packet to each stored address in list order. The constructor is its only
        /// caller.
        /// </summary>
        private void WakeAllMacAdresses()
        {
            foreach (var macAddress in _macAddresses)
            {
                Wol.SendWakeOnLan(macAddress);
            }
        }

        /// <summary>
        /// Maps a raw level: -2 gives Empty, 0 to 100 gives HasValue, and anything else gives
        /// Invalid, so 101 also ends up Invalid.
        /// </summary>
        private static LantavoTonerState TonerLevelToTonerState(int level)
        {
            if (level == -2) return LantavoTonerState.Empty;
            if (level >= 0 && level <= 100) return LantavoTonerState.HasValue;
            return LantavoTonerState.Invalid; // level = -3, level = -1
        }

        private bool _disposed;
        /// <summary>
        /// Only the disposing path does any work, and _disposed makes later calls no-ops. It
        /// disposes every worker, clears the detail worker list and stops the manager listening to
        /// its own PropertyChanged.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    _discoveryBackgroundWorker?.Dispose();
                    foreach (var worker in _detailsBackgroundWorkers) { worker.Dispose(); }

                    _detailsBackgroundWorkers.Clear();
                    _validationBackgroundWorker?.Dispose();
                    PropertyChanged -= DorrelorPrinterManager_PropertyChanged;
                }
                _disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
