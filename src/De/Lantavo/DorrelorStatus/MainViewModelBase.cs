/*
 * Keeps a read-only, filtered copy of the printer manager's printer list for a view and tracks
 * which printer is selected. Every change to the manager's list rebuilds the copy from scratch,
 * optionally dropping IPv6 printers, and then restores or picks a selection. Cleanup must be
 * called to detach from the manager's collection.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using De.Lantavo.Common;

namespace De.Lantavo.DorrelorStatus
{
    public class MainViewModelBase : ObservableObject
    {
        #region properties 
        
        protected DorrelorPrinterManagerBase PrinterManager { get; private set; }
        protected bool ListIsFiltered { get; set; }

        private readonly ObservableCollection<DorrelorPrinter> _dorrelorPrinters;

        #region DorrelorPrinters

        /// <summary>
        /// Wraps the private collection so views see its changes but cannot edit it; only
        /// RefreshDorrelorPrinters fills it.
        /// </summary>
        public ReadOnlyObservableCollection<DorrelorPrinter> DorrelorPrinters { get; }
        #endregion

        #region SelectedDorrelorPrinter

        public const string SelectedDorrelorPrinterPropertyName = "SelectedDorrelorPrinter";

        private DorrelorPrinter _selectedDorrelorPrinter;
        public DorrelorPrinter SelectedDorrelorPrinter
        {
            get
            {
                return this._selectedDorrelorPrinter;
            }
            set
            {
                // Raises PropertyChanged on every assignment, even of the same printer, so
                // listeners hear about the selection after each refresh that sets it.
                this._selectedDorrelorPrinter = value;
                this.RaisePropertyChanged(MainViewModelBase.SelectedDorrelorPrinterPropertyName);
            }
        }

        #endregion
        #endregion

        public MainViewModelBase(DorrelorPrinterManagerBase printerManager)
        {
            this.PrinterManager = printerManager ?? throw new ArgumentNullException(nameof(printerManager));

            _dorrelorPrinters = new ObservableCollection<DorrelorPrinter>();

            this.DorrelorPrinters = new ReadOnlyObservableCollection<DorrelorPrinter>(_dorrelorPrinters);
            ((INotifyCollectionChanged)this.PrinterManager.DorrelorPrinters).CollectionChanged += DorrelorPrinters_CollectionChanged;
            // Fills the list once here, since the handler only fires on later changes.
            this.RefreshDorrelorPrinters();
        }

        private void DorrelorPrinters_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            try
            {
                this.RefreshDorrelorPrinters();
            }
            catch (Exception exc)
            {
                LantavoTracer.TraceException(exc);
            }
        }

        protected void RefreshDorrelorPrinters()
        {
            // ToList takes a snapshot, so RemoveAll below trims only this copy and never the
            // manager's collection. The printer objects themselves are still shared.
            var printers = this.PrinterManager.DorrelorPrinters.ToList();

            #region filter ipv4 only

            this.ListIsFiltered = this.PrinterManager.CurrentSettings.IPv4Only;
            if (this.ListIsFiltered)
            {
                foreach (var printer in printers)
                {
                    // IPv4-mapped IPv6 addresses are converted to plain IPv4 on the shared agent
                    // and printer. The manager's objects therefore keep the converted address and
                    // survive the IPv6 filter below. IPAddress.Parse throws on text that is not an
                    // address; from the collection handler that exception is traced, but from the
                    // constructor it propagates.
                    if (IPAddress.Parse(printer.DorrelorAgent.IpAddress).IsIPv4MappedToIPv6)
                    {
                        printer.DorrelorAgent.AddressFamily = AddressFamily.InterNetwork;
                        printer.DorrelorAgent.IpAddress = IPAddress.Parse(printer.DorrelorAgent.IpAddress).MapToIPv4().ToString();
                        // Unlike the DorrelorPrinter constructor, this choice skips HostName: a
                        // non-blank domain name wins, otherwise the new IPv4 text is used.
                        printer.IpAddressOrHostname = (!string.IsNullOrWhiteSpace(printer.DorrelorAgent.FullQualifiedDomainName)) ? printer.DorrelorAgent.FullQualifiedDomainName : printer.DorrelorAgent.IpAddress;
                    }
                }

                printers.RemoveAll(x => x.DorrelorAgent.AddressFamily == AddressFamily.InterNetworkV6);
            }
            #endregion

            LantavoNewTools.ClearAndAdd<DorrelorPrinter>(_dorrelorPrinters, printers);

            // Keeps the selection across a rebuild by trying, in order, the printer with the same
            // address or host name, the first responding printer, and the first printer. An empty
            // list leaves the selection null.
            if (this.SelectedDorrelorPrinter != null && !this.DorrelorPrinters.Contains(this.SelectedDorrelorPrinter))
            {
                this.SelectedDorrelorPrinter = this.DorrelorPrinters.FirstOrDefault(x => x.IpAddressOrHostname == this.SelectedDorrelorPrinter.IpAddressOrHostname);
            }

            if (this.SelectedDorrelorPrinter == null)
            {
                this.SelectedDorrelorPrinter = this.DorrelorPrinters.FirstOrDefault(x => x.IsResponding);
            }

            if (this.SelectedDorrelorPrinter == null)
            {
                this.SelectedDorrelorPrinter = this.DorrelorPrinters.FirstOrDefault();
            }
        }

        public virtual void Cleanup()
        {
            // Classes that override Cleanup need to call this one to release the handler.
            // Otherwise the manager's collection keeps a reference to this view model.
            if (this.PrinterManager != null)
            {
                ((INotifyCollectionChanged)this.PrinterManager.DorrelorPrinters).CollectionChanged -= this.DorrelorPrinters_CollectionChanged;
            }
        }
    }
}
