/*
 * Event data that names the DorrelorPrinter an action finished on and whether it succeeded; both
 * values are fixed at construction.
 */
using System;

namespace De.Lantavo.DorrelorStatus
{
    public class PrinterActionFinishedEventArgs : EventArgs
    {
        public DorrelorPrinter Printer { get; private set; }
        public bool Success { get; private set; }

        public PrinterActionFinishedEventArgs(DorrelorPrinter printer, bool success) : base()
        {
            Printer = printer;
            Success = success;
        }
    }
}
