/*
 * Lists the units an extended counter value can carry and the two tier types. Every value is given
 * explicitly, so the numbers, not the order, define each member, and gaps such as 5 to 10 are
 * unused. Unknown is 0 and therefore the default.
 */
namespace De.Lantavo.DorrelorStatus.Snmp
{
    /// <summary>
    /// Units of the extended counters.
    /// </summary>
    public enum SnmpExtendedCounterUnit
    {
        Unknown = 0,
        Mil = 1,
        CentiInches = 2,
        DeciInches = 3,
        Inches = 4,
        Millimeters = 11,
        Centimeters = 12,
        Decimeters = 13,
        Meters = 14,
        SquareMils = 21,
        SquareCentiInches = 22,
        SquareDeciInches = 23,
        SquareInches = 24,
        SquareMillimeters = 31,
        SquareCentimeters = 32,
        SquareDecimeters = 33,
        SquareMeters = 34,
        Scans = 41,
        Prints = 51,
        SizeCount = 61
    }

    /// <summary>
    /// Types of the tiers.
    /// </summary>
    public enum SnmpTiersType
    {
        Mono = 1,
        Color = 2
    }
}
