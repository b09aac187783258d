/*
 * Describes a paper size whose Width and Length are in thousandths of a millimetre, with a display
 * name that raises PropertyChanged when it changes. The parameterless constructor and both Update
 * overloads rebuild the name from the current Width and Length through AdjustName. The named
 * constructor keeps the name it is given.
 */
using System;
using System.ComponentModel;
using De.Lantavo.Common.Localization;

namespace gvdpdsvc
{
    [Serializable]
    public class SnmpPaperSize : INotifyPropertyChanged
    {
        private string _name;
        public uint Width;
        public uint Length;
        public uint Index;

        public string Name
        {
            get { return _name; }
            set
            {
                // Setting the same text again raises no event. While _name is null, any
                // assignment, even null, is stored and raises it.
                if (_name == null || !_name.Equals(value, StringComparison.Ordinal))
                {
                    _name = value;
                    OnPropertyChanged("Name");
                }
            }
        }

        public SnmpPaperSize()
        {
            // Width and Length are still 0 here, so the name is built from 0 by 0.
            AdjustName();
        }

        /// <summary>
        /// Index defaults to 0xFFFFFFFF when not given, while the parameterless constructor leaves
        /// it 0.
        /// </summary>
        public SnmpPaperSize(string name, uint width, uint length, uint index = 0xFFFFFFFF)
        {
            Name = name;
            Width = width;
            Length = length;
            Index = index;
        }

        public void AdjustName()
        {
            // Argument 0 is the separator placed between width and length. For 841000 by 1189000,
            // the values 841.0 and 1189.0 are converted from the standard length unit and joined
            // as Custom, width, separator, length.
            Name = LantavoLocalization.Format(@"Custom {1}{0}{2}", LantavoConversionTools.SizeStringSeparatorString, LantavoConversion.CurrentSystem.Length.FromStandardRounded(Width / 1000.0), LantavoConversion.CurrentSystem.Length.FromStandardRounded(Length / 1000.0));
        }
        public void Update(uint width, uint length)
        {
            Width = width;
            Length = length;
            AdjustName();
        }

        /// <summary>
        /// A null size is ignored. Only width and length are taken; Index is kept and the name is
        /// rebuilt.
        /// </summary>
        public void Update(SnmpPaperSize paperSize)
        {
            if (paperSize != null)
                Update(paperSize.Width, paperSize.Length);
        }

        public override string ToString()
        {
            return Name;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
