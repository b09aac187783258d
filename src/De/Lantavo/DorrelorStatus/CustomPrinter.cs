namespace De.Lantavo.DorrelorStatus
{
    /// <summary>
    /// Printer entered by hand and kept in DorrelorStatusSetting.CustomPrinters.
    /// </summary>
    public class CustomPrinter
    {
        public string IPAddressOrHostname { get; set; }
        public string Model { get; set; }
    }
}
