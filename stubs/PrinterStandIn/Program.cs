// Stand-in for DORRELOR printers (the devices): console entry point. Usage:
//   PrinterStandIn [DATA-FOLDER] [--discovery ADDRESS]
// DATA-FOLDER defaults to printers/ beside the executable, ADDRESS to 127.255.255.255. Serves until
// Ctrl+C or SIGTERM. Needs root for port 161.
using System;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using System.Threading;

namespace PrinterStandIn
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string dataDirectory = Path.Combine(AppContext.BaseDirectory, "printers");
            IPAddress discoveryAddress = IPAddress.Parse("127.255.255.255");
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--discovery" && i + 1 < args.Length)
                {
                    discoveryAddress = IPAddress.Parse(args[++i]);
                }
                else
                {
                    dataDirectory = args[i];
                }
            }

            using (ManualResetEvent stop = new ManualResetEvent(false))
            using (PosixSignalRegistration sigint = PosixSignalRegistration.Create(PosixSignal.SIGINT, context => { context.Cancel = true; stop.Set(); }))
            using (PosixSignalRegistration sigterm = PosixSignalRegistration.Create(PosixSignal.SIGTERM, context => { context.Cancel = true; stop.Set(); }))
            using (PrinterStandIn standIn = PrinterStandIn.Start(dataDirectory, discoveryAddress))
            {
                foreach (StandInPrinter printer in standIn.Printers)
                {
                    Console.WriteLine("{0} {1} {2}", printer.Address, printer.Name, printer.Discoverable ? "discoverable" : "not discoverable");
                }

                Console.WriteLine("Discovery on {0}; Ctrl+C or SIGTERM stops.", discoveryAddress);
                stop.WaitOne();
            }

            return 0;
        }
    }
}
