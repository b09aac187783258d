/*
 * Models one networked printer for data binding, together with the enums it reports: a toner
 * state, an overall printer status, and a [Flags] set of warnings and errors in which each member
 * owns one bit, from 1 << 0 to 1 << 13. DorrelorPrinter is an ObservableObject. Each settable
 * property keeps a backing field and calls RaisePropertyChanged with a matching name constant, but
 * only when the new value differs from the stored one. The constructor seeds model, title and
 * address from a LantavoDorrelorAgent. Other code fills in the status fields and the five
 * collections, and the collections are created once and only changed in place.
 */
using System;
using System.Collections.ObjectModel;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using De.Lantavo.BroadcastSearch;
using De.Lantavo.Common;

namespace De.Lantavo.DorrelorStatus
{
    #region enums

    /// <summary>
    /// Stores possible states of the toner.
    /// </summary>
    public enum LantavoTonerState
    {
        /// <summary>
        /// Current state is not known because the printer is offline.
        /// </summary>
        Offline,

        /// <summary>
        /// Toner level is empty.
        /// </summary>
        Empty,

        /// <summary>
        /// Toner level has a value.
        /// </summary>
        HasValue,

        /// <summary>
        /// Toner state is in an invalid state.
        /// </summary>
        Invalid,

        /// <summary>
        /// Toner level is not supported.
        /// </summary>
        NotSupported
    }

    /// <summary>
    /// All Dorrelor printer states.
    /// </summary>
    public enum DorrelorPrinterStatus
    {
        /// <summary>
        /// The current state of the Dorrelor printer is unknown.
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// The Dorrelor printer is idle.
        /// </summary>
        Idle = 1,

        /// <summary>
        /// The Dorrelor printer has an error.
        /// </summary>
        Error = 2,

        /// <summary>
        /// The Dorrelor printer is sleeping.
        /// </summary>
        Sleeping = 3,

        /// <summary>
        /// The Dorrelor printer is printing.
        /// </summary>
        Printing = 4,

        /// <summary>
        /// The Dorrelor printer is warming up.
        /// </summary>
        WarmingUp = 5
    };

    /// <summary>
    /// All possible Dorrelor warning/errors.
    /// </summary>
    [Flags]
    public enum DorrelorPrinterWarningError
    {
        /// <summary>
        /// Paper is low.
        /// </summary>
        PaperLow = 1 << 0,

        /// <summary>
        /// Paper is empty.
        /// </summary>
        PaperEmpty = 1 << 1,

        /// <summary>
        /// Toner is low.
        /// </summary>
        TonerLow = 1 << 2,

        /// <summary>
        /// Toner is empty.
        /// </summary>
        TonerEmpty = 1 << 3,

        /// <summary>
        /// Door is open.
        /// </summary>
        DoorOpen = 1 << 4,

        /// <summary>
        /// Paper jam occured.
        /// </summary>
        PaperJam = 1 << 5,

        /// <summary>
        /// Printer is offline.
        /// </summary>
        Offline = 1 << 6,

        /// <summary>
        /// Service is needed.
        /// </summary>
        ServiceNeeded = 1 << 7,

        /// <summary>
        /// Input tray is missing.
        /// </summary>
        InputTrayMissing = 1 << 8,

        /// <summary>
        /// Output tray is missing.
        /// </summary>
        OutputTrayMissing = 1 << 9,

        /// <summary>
        /// Toner is missing.
        /// </summary>
        TonerMissing = 1 << 10,

        /// <summary>
        /// Stacker is almost full.
        /// </summary>
        StackerAlmostFull = 1 << 11,

        /// <summary>
        /// Stacker is full.
        /// </summary>
        StackerFull = 1 << 12,

        /// <summary>
        /// Preventive maintainance is due.
        /// </summary>
        PreventiveMaintainanceDue = 1 << 13
    };
    #endregion

    /// <summary>
    /// Holds one printer's identity, live state and collected data. Both constructors leave Status
    /// at Unknown and WarningError at zero, leave the bool flags false, and leave LastUpdated and
    /// CurrentJob null until other code sets them.
    /// </summary>
    public class DorrelorPrinter : ObservableObject
    {
        #region public properties

        #region PrinterTitle

        /// <summary>
        /// Each setter passes its name constant to RaisePropertyChanged, and the constant's text
        /// matches the property name. Renaming a property therefore means changing its constant
        /// too, or listeners that filter by name will miss the event.
        /// </summary>
        public const string PrinterTitlePropertyName = "PrinterTitle";
        private string _printerTitle;
        public string PrinterTitle
        {
            get
            {
                return _printerTitle;
            }
            set
            {
                // String != compares contents, so assigning an equal string raises no event even
                // if it is a different instance. Null and the empty string count as different
                // values.
                if (_printerTitle != value)
                {
                    _printerTitle = value;
                    // The field is updated before the event is raised, so a handler that reads
                    // PrinterTitle sees the new value.
                    this.RaisePropertyChanged(DorrelorPrinter.PrinterTitlePropertyName);
                }
            }
        }

        #endregion

        #region PrinterModel

        public const string PrinterModelPropertyName = "PrinterModel";
        private string _printerModel;
        public string PrinterModel
        {
            get
            {
                return _printerModel;
            }
            set
            {
                if (_printerModel != value)
                {
                    _printerModel = value;
                    this.RaisePropertyChanged(DorrelorPrinter.PrinterModelPropertyName);
                }
            }
        }

        #endregion

        #region IpAddressOrHostname

        public const string IpAddressOrHostnamePropertyName = "IpAddressOrHostname";
        private string _ipAddressOrHostname;
        /// <summary>
        /// RefreshDorrelorPrinters in MainViewModelBase can rewrite this after construction, when
        /// it converts an IPv4-mapped address.
        /// </summary>
        public string IpAddressOrHostname
        {
            get
            {
                return _ipAddressOrHostname;
            }
            set
            {
                if (_ipAddressOrHostname != value)
                {
                    _ipAddressOrHostname = value;
                    this.RaisePropertyChanged(DorrelorPrinter.IpAddressOrHostnamePropertyName);
                }
            }
        }

        #endregion

        #region SerialNumber

        public const string SerialNumberPropertyName = "SerialNumber";
        private string _serialNumber;
        public string SerialNumber
        {
            get
            {
                return _serialNumber;
            }
            set
            {
                if (_serialNumber != value)
                {
                    _serialNumber = value;
                    this.RaisePropertyChanged(DorrelorPrinter.SerialNumberPropertyName);
                }
            }
        }

        #endregion

        #region SoftwareVersion

        public const string SoftwareVersionPropertyName = "SoftwareVersion";
        private string _softwareVersion;
        public string SoftwareVersion
        {
            get
            {
                return _softwareVersion;
            }
            set
            {
                if (_softwareVersion != value)
                {
                    _softwareVersion = value;
                    this.RaisePropertyChanged(DorrelorPrinter.SoftwareVersionPropertyName);
                }
            }
        }

        #endregion

        #region FirmwareVersion

        public const string FirmwareVersionPropertyName = "FirmwareVersion";
        private string _firmwareVersion;
        public string FirmwareVersion
        {
            get
            {
                return _firmwareVersion;
            }
            set
            {
                if (_firmwareVersion != value)
                {
                    _firmwareVersion = value;
                    this.RaisePropertyChanged(DorrelorPrinter.FirmwareVersionPropertyName);
                }
            }
        }

        #endregion

        #region ScannerVersion

        public const string ScannerVersionPropertyName = "ScannerVersion";
        private string _scannerVersion;
        public string ScannerVersion
        {
            get
            {
                return _scannerVersion;
            }
            set
            {
                if (_scannerVersion != value)
                {
                    _scannerVersion = value;
                    this.RaisePropertyChanged(DorrelorPrinter.ScannerVersionPropertyName);
                }
            }
        }

        #endregion

        #region MACAddress

        public const string MACAddressPropertyName = "MACAddress";
        private byte[] _macAddress;
        /// <summary>
        /// The array is held by reference. Editing its bytes later changes what this printer
        /// reports without raising any PropertyChanged.
        /// </summary>
        public byte[] MACAddress
        {
            get
            {
                return _macAddress;
            }
            set
            {
                // Arrays compare by reference here. A new array with the same bytes still raises
                // PropertyChanged, while an in-place edit of the current array does not.
                if (_macAddress != value)
                {
                    _macAddress = value;
                    this.RaisePropertyChanged(DorrelorPrinter.MACAddressPropertyName);
                }
            }
        }

        #endregion

        #region PrintNetUrl

        public const string PrintNetUrlPropertyName = "PrintNetUrl";
        private string _printNetUrl;
        public string PrintNetUrl
        {
            get
            {
                return _printNetUrl;
            }
            set
            {
                if (_printNetUrl != value)
                {
                    _printNetUrl = value;
                    this.RaisePropertyChanged(DorrelorPrinter.PrintNetUrlPropertyName);
                }
            }
        }

        #endregion

        #region DorrelorAgent

        /// <summary>
        /// Only the agent-taking constructor sets this, and nothing replaces it afterwards. It
        /// stays null when the parameterless constructor is used, so code that reads it must allow
        /// for that.
        /// </summary>
        public LantavoDorrelorAgent DorrelorAgent { get; }

        #endregion

        #region LastUpdated

        public const string LastUpdatedPropertyName = "LastUpdated";
        private DateTime? _lastUpdated;
        /// <summary>
        /// Null means no update has been recorded, and nothing in this class sets it. The lifted !=
        /// also treats a change between null and a value as a change.
        /// </summary>
        public DateTime? LastUpdated
        {
            get
            {
                return _lastUpdated;
            }
            set
            {
                if (_lastUpdated != value)
                {
                    _lastUpdated = value;
                    this.RaisePropertyChanged(DorrelorPrinter.LastUpdatedPropertyName);
                }
            }
        }

        #endregion

        #region IsBusy

        public const string IsBusyPropertyName = "IsBusy";
        private bool _isBusy;
        public bool IsBusy
        {
            get
            {
                return _isBusy;
            }
            set
            {
                if (_isBusy != value)
                {
                    _isBusy = value;
                    this.RaisePropertyChanged(DorrelorPrinter.IsBusyPropertyName);
                }
            }
        }

        #endregion

        #region Status

        public const string StatusPropertyName = "Status";
        private DorrelorPrinterStatus _status;
        public DorrelorPrinterStatus Status
        {
            get
            {
                return _status;
            }
            set
            {
                if (_status != value)
                {
                    _status = value;
                    this.RaisePropertyChanged(DorrelorPrinter.StatusPropertyName);
                }
            }
        }

        #endregion

        #region WarningError

        public const string WarningErrorPropertyName = "WarningError";
        private DorrelorPrinterWarningError _warningError;
        /// <summary>
        /// Holds any combination of the flag bits, so test it with HasFlag or a mask. For example,
        /// PaperLow | DoorOpen is 1 + 16 = 17. Zero, the starting value, means no warning or error,
        /// since the enum has no member for it.
        /// </summary>
        public DorrelorPrinterWarningError WarningError
        {
            get
            {
                return _warningError;
            }
            set
            {
                if (_warningError != value)
                {
                    _warningError = value;
                    this.RaisePropertyChanged(DorrelorPrinter.WarningErrorPropertyName);
                }
            }
        }

        #endregion

        #region StatusMessage

        public const string StatusMessagePropertyName = "StatusMessage";
        private string _statusMessage;
        public string StatusMessage
        {
            get
            {
                return _statusMessage;
            }
            set
            {
                if (_statusMessage != value)
                {
                    _statusMessage = value;
                    this.RaisePropertyChanged(DorrelorPrinter.StatusMessagePropertyName);
                }
            }
        }

        #endregion

        #region IsAlive

        public const string IsAlivePropertyName = "IsAlive";
        private bool _isAlive;
        public bool IsAlive
        {
            get
            {
                return _isAlive;
            }
            set
            {
                if (_isAlive != value)
                {
                    _isAlive = value;
                    this.RaisePropertyChanged(DorrelorPrinter.IsAlivePropertyName);
                }
            }
        }

        #endregion

        #region Responding

        public const string IsRespondingPropertyName = "IsResponding";
        private bool _isResponding;
        /// <summary>
        /// MainViewModelBase reads this when it must pick a new selection, preferring the first
        /// printer whose IsResponding is true.
        /// </summary>
        public bool IsResponding
        {
            get
            {
                return _isResponding;
            }
            set
            {
                if (_isResponding != value)
                {
                    _isResponding = value;
                    this.RaisePropertyChanged(DorrelorPrinter.IsRespondingPropertyName);
                }
            }
        }

        #endregion

        #region Refreshing

        public const string IsRefreshingPropertyName = "IsRefreshing";
        private bool _isRefreshing;
        public bool IsRefreshing
        {
            get
            {
                return _isRefreshing;
            }
            set
            {
                if (_isRefreshing != value)
                {
                    _isRefreshing = value;
                    this.RaisePropertyChanged(DorrelorPrinter.IsRefreshingPropertyName);
                }                
            }
        }

        #endregion

        #region CurrentJob

        public const string CurrentJobPropertyName = "CurrentJob";
        private DorrelorPendingJob _currentJob;
        public DorrelorPendingJob CurrentJob
        {
            get
            {
                return _currentJob;
            }
            set
            {
                // Whether a change is raised depends on the != operator as it applies to
                // DorrelorPendingJob.
                if (_currentJob != value)
                {
                    _currentJob = value;
                    this.RaisePropertyChanged(DorrelorPrinter.CurrentJobPropertyName);
                }
            }
        }

        #endregion

        /// <summary>
        /// The collections are get-only and built together with the object, so they are never null.
        /// Callers add, remove or clear items in place, and listeners follow those edits through
        /// each collection's own CollectionChanged, not through PropertyChanged on this class.
        /// </summary>
        public ObservableCollection<DorrelorFeeder> Feeders { get; } = new ObservableCollection<DorrelorFeeder>();

        public ObservableCollection<DorrelorToner> Toners { get; } = new ObservableCollection<DorrelorToner>();

        public ObservableCollection<DorrelorCounter> Counters { get; } = new ObservableCollection<DorrelorCounter>();

        public ObservableCollection<DorrelorTiers> TiersCollection { get; } = new ObservableCollection<DorrelorTiers>();

        public ObservableCollection<DorrelorPendingJob> DorrelorPendingJobs { get; } = new ObservableCollection<DorrelorPendingJob>();
        #endregion

        /// <summary>
        /// Copies the agent's naming data into this printer once. Nothing here subscribes to the
        /// agent, so later changes on the agent are not mirrored.
        /// </summary>
        public DorrelorPrinter(LantavoDorrelorAgent dorrelorAgent)
        {
            // A null agent throws ArgumentNullException before any field is set.
            if (dorrelorAgent == null) { throw new ArgumentNullException(nameof(dorrelorAgent)); }

            this.DorrelorAgent = dorrelorAgent;

            // These assignments go through the setters, so the same change checks apply. Model and
            // DisplayName are taken as they are, null included.
            this.PrinterModel = dorrelorAgent.Model;
            this.PrinterTitle = dorrelorAgent.DisplayName;

            // Picks the most specific name available: the fully qualified domain name first, then
            // the host name, then the IP address. For example, an agent with an empty domain name
            // and a host name of printer7 gets printer7.
            if (!string.IsNullOrEmpty(dorrelorAgent.FullQualifiedDomainName))
            {
                this.IpAddressOrHostname = dorrelorAgent.FullQualifiedDomainName;
            }
            else if (!string.IsNullOrEmpty(dorrelorAgent.HostName))
            {
                this.IpAddressOrHostname = dorrelorAgent.HostName;
            }
            else
            {
                // The IP address is used even when it is null or empty, since this last branch
                // does no check.
                this.IpAddressOrHostname = dorrelorAgent.IpAddress;
            }
        }

        /// <summary>
        /// Leaves every property at its default, including a null DorrelorAgent.
        /// </summary>
        public DorrelorPrinter()
        {
        }
    }
}
