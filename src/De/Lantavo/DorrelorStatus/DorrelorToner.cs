/*
 * Describes one toner supply of a printer as a change-notifying object: its fill level, its
 * colorant color, and a LantavoTonerState that tells whether the level holds a value.
 */
using De.Lantavo.Common;
using De.Lantavo.Common.Model;

namespace De.Lantavo.DorrelorStatus
{
    #region DorrelorToner

    public class DorrelorToner : ObservableObject
    {
        #region Level

        public const string LevelPropertyName = "Level";
        /// <summary>
        /// Level is stored as passed, with no range check. Read it together with HasLevel, whose
        /// HasValue member marks that the level holds a value.
        /// </summary>
        private int _level;
        public int Level
        {
            get
            {
                return this._level;
            }
            set
            {
                if (this._level != value)
                {
                    this._level = value;
                    this.RaisePropertyChanged(DorrelorToner.LevelPropertyName);
                }
            }
        }

        #endregion

        #region Color

        public const string ColorPropertyName = "Color";
        private LantavoColorantColor _color;
        public LantavoColorantColor Color
        {
            get
            {
                return this._color;
            }
            set
            {
                if (this._color != value)
                {
                    this._color = value;
                    this.RaisePropertyChanged(DorrelorToner.ColorPropertyName);
                }
            }
        }

        #endregion

        #region HasLevel

        public const string HasLevelPropertyName = "HasLevel";
        private LantavoTonerState _hasLevel;
        public LantavoTonerState HasLevel
        {
            get
            {
                return this._hasLevel;
            }
            // HasLevel is private-set and fixed at construction. Reporting another state means
            // creating a new DorrelorToner.
            private set
            {
                if (this._hasLevel != value)
                {
                    this._hasLevel = value;
                    this.RaisePropertyChanged(DorrelorToner.HasLevelPropertyName);
                }
            }
        }

        #endregion

        #region CTor

        /// <summary>
        /// Sets all three values through the setters in the order Color, Level, HasLevel. Color and
        /// Level stay publicly settable afterwards, while HasLevel cannot change.
        /// </summary>
        public DorrelorToner(int level, LantavoTonerState hasLevel, LantavoColorantColor color)
        {
            this.Color = color;
            this.Level = level;
            this.HasLevel = hasLevel;
        }

        #endregion
    }

    #endregion
}
