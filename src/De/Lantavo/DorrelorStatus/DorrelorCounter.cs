namespace De.Lantavo.DorrelorStatus
{
    /// <summary>
    /// Observable counter reading; every setter is private and used only by the constructor, so
    /// after construction the values never change.
    /// </summary>
    public class DorrelorCounter : ObservableObject
    {
        #region Value

        /// <summary>
        /// The <see cref="Value" /> property's name.
        /// </summary>
        public const string ValuePropertyName = "Value";

        private int _value;

        /// <summary>
        /// Sets and gets the Value property.
        /// </summary>
        public int Value
        {
            get
            {
                return _value;
            }

            // Private setter: outside code can read the value but never change it.
            private set
            {
                // Events fire only on a real change; reassigning the same number raises nothing.
                if (_value != value)
                {
                    _value = value;
                    RaisePropertyChanged(ValuePropertyName);
                }
            }
        }

        #endregion Value

        #region Unit

        /// <summary>
        /// The <see cref="Unit" /> property's name.
        /// </summary>
        public const string UnitPropertyName = "Unit";

        private string _unit;

        /// <summary>
        /// Sets and gets the Unit property.
        /// </summary>
        public string Unit
        {
            get
            {
                return _unit;
            }

            private set
            {
                // String != compares ordinally by value; null and empty count as different, so
                // null to "" raises an event.
                if (_unit != value)
                {
                    _unit = value;
                    RaisePropertyChanged(UnitPropertyName);
                }
            }
        }

        #endregion Unit

        #region CounterType

        /// <summary>
        /// The <see cref="CounterType" /> property's name.
        /// </summary>
        public const string CounterTypePropertyName = "CounterType";

        private string _counterType;

        /// <summary>
        /// Sets and gets the CounterType property.
        /// </summary>
        public string CounterType
        {
            get
            {
                return _counterType;
            }

            private set
            {
                if (_counterType != value)
                {
                    _counterType = value;
                    RaisePropertyChanged(CounterTypePropertyName);
                }
            }
        }

        #endregion CounterType

        #region CounterName

        /// <summary>
        /// The <see cref="CounterName" /> property's name.
        /// </summary>
        public const string CounterNamePropertyName = "CounterName";

        private string _counterName;

        /// <summary>
        /// Sets and gets the CounterName property.
        /// </summary>
        public string CounterName
        {
            get
            {
                return _counterName;
            }

            private set
            {
                if (_counterName != value)
                {
                    _counterName = value;
                    RaisePropertyChanged(CounterNamePropertyName);
                }
            }
        }

        #endregion CounterName

        /// <summary>
        /// Each assignment raises PropertyChanged through the setters, but no handler can be
        /// attached yet during construction, so none is ever received.
        /// </summary>
        public DorrelorCounter(int value, string unit, string counterType, string counterName)
        {
            Value = value;
            Unit = unit;
            CounterType = counterType;
            CounterName = counterName;
        }
    }
}
