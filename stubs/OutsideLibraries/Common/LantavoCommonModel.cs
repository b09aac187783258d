// Stand-in for the outside library De.Lantavo.Common (namespace De.Lantavo.Common.Model): colorant colours,
// feeder types and a size in millimetres.
using System.Globalization;
using De.Lantavo.Common.Localization;

namespace De.Lantavo.Common.Model
{
    public enum LantavoColorantColor
    {
        K,
        C,
        M,
        Y
    }

    public enum LantavoFeederType
    {
        Cut,
        Manual,
        Roll
    }

    /// <summary>
    /// A width and a length in millimetres.
    /// </summary>
    public class LantavoMillimeterSize
    {
        public LantavoMillimeterSize(double width, double length)
        {
            Width = width;
            Length = length;
        }

        public double Width { get; }

        public double Length { get; }

        /// <summary>
        /// Like "914x0" (invariant culture, at most one decimal).
        /// </summary>
        public override string ToString()
        {
            return Width.ToString("0.#", CultureInfo.InvariantCulture)
                + LantavoConversionTools.SizeStringSeparatorString
                + Length.ToString("0.#", CultureInfo.InvariantCulture);
        }
    }
}
