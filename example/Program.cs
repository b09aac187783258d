// The start: a short console program that plays the application's part. It joins the printer manager
// and the main view model as the application does, waits for discovery and each printer's details,
// prints every printer, and adds the printer at an address given as argument.
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using De.Lantavo.DorrelorStatus;

namespace DorrelorStatus.Example
{
    public static class Program
    {
        private const int TimeoutMilliseconds = 30000;

        public static int Main(string[] args)
        {
            // Disposing the manager at the end of this block comes after viewModel.Cleanup, so the
            // view model is cleaned up while the manager it was given is still usable.
            using (var manager = new DorrelorPrinterManagerBase())
            {
                // Holds every printer whose DetailsFinished event has arrived; the waits below
                // poll it with ContainsKey. It is a concurrent dictionary because the handler and
                // those polls may run on different threads.
                var finished = new ConcurrentDictionary<DorrelorPrinter, bool>();
                // The handler is attached before the view model is created, so no DetailsFinished
                // raised from that point on is missed.
                manager.DetailsFinished += (sender, e) => finished[e.Printer] = true;
                var viewModel = new MainViewModelBase(manager);

                Console.WriteLine("Discovering printers...");
                // SpinUntil gives false after 30 seconds, but the result is ignored: the program
                // goes on with whatever printers were found by then.
                SpinWait.SpinUntil(() => !manager.IsDiscovering, TimeoutMilliseconds);
                // A printer that is not alive gets no details, and its busy flag is cleared at once.
                SpinWait.SpinUntil(() => manager.DorrelorPrinters.All(x => finished.ContainsKey(x) || !x.IsBusy), TimeoutMilliseconds);
                // Prints the view model's list, and marks the one printer that is also its
                // selected printer.
                foreach (var printer in viewModel.DorrelorPrinters)
                {
                    Print(printer, printer == viewModel.SelectedDorrelorPrinter);
                }
                if (viewModel.DorrelorPrinters.Count == 0) { Console.WriteLine("No printer found."); }

                // The optional first argument is the address or host name of a printer to add.
                if (args.Length > 0)
                {
                    // Stays null until ValidationFinished arrives, so a timed-out wait below shows
                    // up as a null here.
                    PrinterActionFinishedEventArgs validation = null;
                    var validated = new ManualResetEventSlim();
                    // Attached before ValidatePrinter is called, so a validation that finishes at
                    // once still sets the event.
                    manager.ValidationFinished += (sender, e) => { validation = e; validated.Set(); };
                    Console.WriteLine();
                    // A false return is a refusal at once, with no ValidationFinished to wait for,
                    // so the program exits with code 1.
                    if (!manager.ValidatePrinter(args[0]))
                    {
                        Console.WriteLine("Address {0} refused: not an address, or already listed.", args[0]);
                        return 1;
                    }
                    validated.Wait(TimeoutMilliseconds);
                    // Both a timeout (validation still null) and a failed validation end with exit
                    // code 1.
                    if (validation == null || !validation.Success)
                    {
                        Console.WriteLine("No printer added at {0}.", args[0]);
                        return 1;
                    }
                    Console.WriteLine("Added the printer at {0}.", args[0]);
                    // The added printer's details are asked for here, and the wait below uses the
                    // same finished-or-not-busy test as for discovered printers.
                    manager.GetPrinterDetail(validation.Printer);
                    SpinWait.SpinUntil(() => finished.ContainsKey(validation.Printer) || !validation.Printer.IsBusy, TimeoutMilliseconds);
                    Print(validation.Printer, validation.Printer == viewModel.SelectedDorrelorPrinter);
                }
                viewModel.Cleanup();
            }
            // Exit code 0 also covers the cases where no printer was found or a wait timed out.
            return 0;
        }

        private static void Print(DorrelorPrinter printer, bool selected)
        {
            Console.WriteLine();
            Console.WriteLine("{0} ({1}) at {2}{3}", printer.PrinterTitle, printer.PrinterModel, printer.IpAddressOrHostname, selected ? ", selected" : string.Empty);
            Console.WriteLine("  Versions: software {0}, serial {1}, firmware {2}, scanner {3}", printer.SoftwareVersion, printer.SerialNumber, printer.FirmwareVersion, printer.ScannerVersion);
            // A WarningError of 0 is printed as "none"; any other value is printed as its number.
            Console.WriteLine("  Status: {0}, warnings: {1}, alive: {2}, responding: {3}", printer.Status, printer.WarningError == 0 ? "none" : printer.WarningError.ToString(), printer.IsAlive, printer.IsResponding);
            Console.WriteLine("  Message: {0}", printer.StatusMessage);
            // A null MAC address prints as an empty string. BitConverter.ToString writes the bytes
            // as hyphen-separated hex pairs, such as "00-1A-2B".
            Console.WriteLine("  MAC: {0}, web: {1}", printer.MACAddress == null ? string.Empty : BitConverter.ToString(printer.MACAddress), printer.PrintNetUrl);
            foreach (var toner in printer.Toners) { Console.WriteLine("  Toner {0}: {1} ({2})", toner.Color, toner.Level, toner.HasLevel); }
            // The level is shown only when HasLevel is set; otherwise it prints as "unknown".
            foreach (var feeder in printer.Feeders) { Console.WriteLine("  Feeder {0}: {1} mm, {2}, level {3}", feeder.FeederType, feeder.Size, feeder.MediaName, feeder.HasLevel ? feeder.Level.ToString() : "unknown"); }
            foreach (var counter in printer.Counters) { Console.WriteLine("  Counter {0} ({1}): {2} {3}", counter.CounterName, counter.CounterType, counter.Value, counter.Unit); }
            // A null DataAsString prints as empty. New lines are replaced with "; " so that each
            // tier stays on one console line.
            foreach (var tiers in printer.TiersCollection) { Console.WriteLine("  Tier {0} ({1}): {2}", tiers.Name, tiers.DataType, tiers.DataAsString?.Replace(Environment.NewLine, "; ")); }
            if (printer.CurrentJob != null) { Console.WriteLine("  Current job: {0} ({1}, {2})", printer.CurrentJob.PendingTitle, printer.CurrentJob.PendingStatus, printer.CurrentJob.PendingState); }
            foreach (var job in printer.DorrelorPendingJobs) { Console.WriteLine("  Pending job: {0} by {1} on {2}, submitted {3:u} ({4}, {5})", job.PendingTitle, job.PendingUserName, job.PendingMediaName, job.PendingLastSubmitted, job.PendingStatus, job.PendingState); }
        }
    }
}
