using De.Lantavo.Common.Model;

namespace De.Lantavo.DorrelorStatus
{
    /// <summary>
    /// Observable paper feeder; all setters are public and each raises PropertyChanged only when
    /// the new value differs from the stored one.
    /// </summary>
    public class DorrelorFeeder : ObservableObject
    {
        #region MediaName

        /// <summary>
        /// The <see cref="MediaName" /> property's name.
        /// </summary>
        public const string MediaNamePropertyName = "MediaName";

        private string _mediaName;

        /// <summary>
        /// Sets and gets the MediaName property.
        /// </summary>
        public string MediaName
        {
            get
            {
                return _mediaName;
            }

            set
            {
                // Ordinal comparison: a change in letter case alone still counts as a change and
                // raises an event.
                if (_mediaName != value)
                {
                    _mediaName = value;
                    RaisePropertyChanged(MediaNamePropertyName);
                }
            }
        }

        #endregion MediaName

        #region Level

        /// <summary>
        /// The <see cref="Level" /> property's name.
        /// </summary>
        public const string LevelPropertyName = "Level";

        private int _level;

        /// <summary>
        /// Sets and gets the Level property.
        /// </summary>
        public int Level
        {
            get
            {
                return _level;
            }

            set
            {
                // Level and HasLevel are stored independently; setting one never changes or checks
                // the other.
                if (_level != value)
                {
                    _level = value;
                    RaisePropertyChanged(LevelPropertyName);
                }
            }
        }

        #endregion Level

        #region FeederType

        /// <summary>
        /// The <see cref="FeederType" /> property's name.
        /// </summary>
        public const string FeederTypePropertyName = "FeederType";

        private LantavoFeederType _feederType;

        /// <summary>
        /// Sets and gets the FeederType property.
        /// </summary>
        public LantavoFeederType FeederType
        {
            get
            {
                return _feederType;
            }

            set
            {
                // FeederType starts at the default value of LantavoFeederType until it is first
                // set.
                if (_feederType != value)
                {
                    _feederType = value;
                    RaisePropertyChanged(FeederTypePropertyName);
                }
            }
        }

        #endregion FeederType

        #region HasLevel

        /// <summary>
        /// The <see cref="HasLevel" /> property's name.
        /// </summary>
        public const string HasLevelPropertyName = "HasLevel";

        private bool _hasLevel;

        /// <summary>
        /// Sets and gets the HasLevel property.
        /// </summary>
        public bool HasLevel
        {
            get
            {
                return _hasLevel;
            }

            set
            {
                if (_hasLevel != value)
                {
                    _hasLevel = value;
                    RaisePropertyChanged(HasLevelPropertyName);
                }
            }
        }

        #endregion HasLevel

        #region Size

        /// <summary>
        /// The <see cref="Size" /> property's name.
        /// </summary>
        public const string SizePropertyName = "Size";

        private LantavoMillimeterSize _size;

        /// <summary>
        /// Sets and gets the Size property.
        /// </summary>
        public LantavoMillimeterSize Size
        {
            get
            {
                return _size;
            }

            set
            {
                // Uses LantavoMillimeterSize's own != operator, so whether an equal but new
                // instance raises an event depends on that type.
                if (_size != value)
                {
                    _size = value;
                    RaisePropertyChanged(SizePropertyName);
                }
            }
        }

        #endregion Size
    }
}
