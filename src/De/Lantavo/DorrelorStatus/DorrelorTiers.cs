/*
 * Keeps a named set of billing tiers and a ready-made text summary of them for display.
 * DorrelorTiers listens to its Data collection and, through it, to the PropertyChanged event of
 * each DorrelorTiersData entry. An added or removed entry, a Reset, or an edit to a hooked entry
 * rebuilds DataAsString from the entries' ToString output. DataAsString therefore changes only as
 * a side effect and cannot be set from outside. DorrelorTiersData is a change-notifying record
 * whose ToString supplies each line of the summary.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Text;
using De.Lantavo.Common;
using De.Lantavo.DorrelorStatus.Snmp;

namespace De.Lantavo.DorrelorStatus
{
    /// <summary>
    /// Data is the only input to DataAsString; DataType and Name do not affect it.
    /// </summary>
    public class DorrelorTiers : ObservableObject
    {
        public DorrelorTiers()
        {
            // Subscribing here, before Data can hold anything, means every entry added later
            // passes through the handler and gets hooked.
            Data.CollectionChanged += Data_CollectionChanged;
        }

        /// <summary>
        /// Items are hooked when added and unhooked when removed, so an entry's later edits also
        /// refresh DataAsString. Exceptions are traced rather than rethrown, so a failing entry
        /// cannot break the caller that changed the collection. Entries dropped by Clear stay
        /// hooked, since a Reset names none.
        /// </summary>
        private void Data_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            try
            {
                // Set by both loops so that a batch of adds and removes rebuilds the summary only
                // once. A Reset, as from Clear, carries no OldItems and rebuilds it as well.
                bool bUpdateAllData = e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Reset;
                // NewItems is null for Remove and Reset, and OldItems is null for Add, so each
                // loop runs only for the actions that carry its list. A Replace carries both,
                // which hooks the new entry and unhooks the old one.
                if (e.NewItems != null)
                {
                    foreach (object item in e.NewItems)
                    {
                        (item as DorrelorTiersData).PropertyChanged += TiersData_PropertyChanged;
                        bUpdateAllData = true;
                    }
                }

                // A Move lists the same entry in both collections. The hook-then-unhook pair
                // leaves it hooked exactly once, and the rebuild follows the new order.
                if (e.OldItems != null)
                {
                    foreach (object item in e.OldItems)
                    {
                        (item as DorrelorTiersData).PropertyChanged -= TiersData_PropertyChanged;
                        bUpdateAllData = true;
                    }
                }

                if (bUpdateAllData)
                {
                    DataAsString = GetDataAsString();
                }
            }
            catch (Exception exc)
            {
                LantavoTracer.TraceException(exc);
            }
        }

        /// <summary>
        /// Whichever entry and property changed, the whole summary is rebuilt; the sender and the
        /// property name are not inspected.
        /// </summary>
        private void TiersData_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                DataAsString = GetDataAsString();
            }
            catch (Exception exc)
            {
                LantavoTracer.TraceException(exc);
            }
        }

        #region public properties

        /// <summary>
        /// The constant is named TypePropertyName, but its text is DataType, the property's actual
        /// name, and that text is what listeners receive.
        /// </summary>
        public const string TypePropertyName = "DataType";
        private string _dataType;
        public string DataType
        {
            get
            {
                return _dataType;
            }
            set
            {
                if (_dataType != value)
                {
                    _dataType = value;
                    RaisePropertyChanged(TypePropertyName);
                }
            }
        }

        public const string NamePropertyName = "Name";
        private string _name;
        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                if (_name != value)
                {
                    _name = value;
                    RaisePropertyChanged(NamePropertyName);
                }
            }
        }

        /// <summary>
        /// Get-only, so the instance hooked in the constructor is always the one observed; outside
        /// code cannot swap it.
        /// </summary>
        public ObservableCollection<DorrelorTiersData> Data { get; } = new ObservableCollection<DorrelorTiersData>();

        public const string DataAsStringPropertyName = "DataAsString";
        private string _dataAsString;
        public string DataAsString
        {
            get
            {
                return _dataAsString;
            }
            // Private, so the summary can only come from GetDataAsString. The change check stops
            // an edit that leaves the text the same from raising another event.
            private set
            {
                if (_dataAsString != value)
                {
                    _dataAsString = value;
                    RaisePropertyChanged(DataAsStringPropertyName);
                }
            }
        }

        #endregion public properties

        #region private methods

        /// <summary>
        /// Builds one line per entry in collection order, then trims trailing whitespace so the
        /// last line break is dropped. Two entries that print Base: 0.01 Prints and Extra: 0.02
        /// Prints give those two lines joined by one line break. An empty Data gives an empty
        /// string.
        /// </summary>
        private string GetDataAsString()
        {
            StringBuilder dataAsString = new StringBuilder();
            foreach (DorrelorTiersData dorrelorTiersData in Data)
            {
                dataAsString.AppendLine(dorrelorTiersData.ToString());
            }

            return dataAsString.ToString().TrimEnd();
        }

        #endregion private methods

        public override string ToString()
        {
            // Falls back to the base ToString while Name is null.
            return (Name != null) ? Name : base.ToString();
        }
    }

    /// <summary>
    /// One billing tier of a DorrelorTiers set: a value in a given unit, with a coverage range and a
    /// validity period.
    /// </summary>
    public class DorrelorTiersData : ObservableObject
    {
        #region public properties

        public const string NamePropertyName = "Name";
        private string _name;
        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                if (_name != value)
                {
                    _name = value;
                    RaisePropertyChanged(NamePropertyName);
                }
            }
        }

        public const string CoverageMinimumPropertyName = "CoverageMinimum";
        private uint _coverageMinimum;
        public uint CoverageMinimum
        {
            get
            {
                return _coverageMinimum;
            }
            set
            {
                if (_coverageMinimum != value)
                {
                    _coverageMinimum = value;
                    RaisePropertyChanged(CoverageMinimumPropertyName);
                }
            }
        }

        public const string CoverageMaximumPropertyName = "CoverageMaximum";
        private uint _coverageMaximum;
        public uint CoverageMaximum
        {
            get
            {
                return _coverageMaximum;
            }
            set
            {
                if (_coverageMaximum != value)
                {
                    _coverageMaximum = value;
                    RaisePropertyChanged(CoverageMaximumPropertyName);
                }
            }
        }

        public const string ValuePropertyName = "Value";
        private double _value;
        public double Value
        {
            get
            {
                return _value;
            }
            set
            {
                // Double != is true for NaN compared with NaN. Assigning NaN while Value is
                // already NaN therefore still raises PropertyChanged and, through DorrelorTiers,
                // rebuilds the summary.
                if (_value != value)
                {
                    _value = value;
                    RaisePropertyChanged(ValuePropertyName);
                }
            }
        }

        public const string UnitPropertyName = "Unit";
        private SnmpExtendedCounterUnit _unit;
        public SnmpExtendedCounterUnit Unit
        {
            get
            {
                return _unit;
            }
            set
            {
                if (_unit != value)
                {
                    _unit = value;
                    RaisePropertyChanged(UnitPropertyName);
                }
            }
        }

        public const string StartDatePropertyName = "StartDate";
        private DateTime _startDate;
        public DateTime StartDate
        {
            get
            {
                return _startDate;
            }
            set
            {
                if (_startDate != value)
                {
                    _startDate = value;
                    RaisePropertyChanged(StartDatePropertyName);
                }
            }
        }

        public const string EndDatePropertyName = "EndDate";
        private DateTime _endDate;
        public DateTime EndDate
        {
            get
            {
                return _endDate;
            }
            set
            {
                if (_endDate != value)
                {
                    _endDate = value;
                    RaisePropertyChanged(EndDatePropertyName);
                }
            }
        }

        #endregion public properties

        public override string ToString()
        {
            // Formats with the invariant culture, so Value always uses a dot as decimal separator,
            // and Unit prints as its member name, as in Color: 0.05 Prints. A unit number with no
            // member prints as the number. An entry without a Name falls back to the base
            // ToString, which then becomes its summary line.
            return (Name != null) ? string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}: {1} {2}", Name, Value, Unit) : base.ToString();
        }
    }
}
