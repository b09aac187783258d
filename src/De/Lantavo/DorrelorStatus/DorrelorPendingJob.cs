/*
 * Holds one print-queue job for display. Each property raises PropertyChanged through
 * ObservableObject, and only when its value actually changes. A job can be built from an
 * SnmpPendingJob, which fills all six properties and parses the submission time from text. It can
 * also be built from an SnmpCurrentJob, which fills only title, state and status. The
 * parameterless constructor leaves every value at its default, so callers can fill the properties
 * later through the public setters.
 */
using gvdpdsvc;
using System;
using System.Globalization;

namespace De.Lantavo.DorrelorStatus
{
    public class DorrelorPendingJob : ObservableObject
    {
        #region PendingTitle

        /// <summary>
        /// The <see cref="PendingTitle" /> property's name.
        /// </summary>
        public const string PendingTitlePropertyName = "PendingTitle";

        /// <summary>
        /// Null until set; every string setter compares by content, so assigning the same text
        /// again raises no event.
        /// </summary>
        private string _pendingTitle;

        /// <summary>
        /// Sets and gets the PendingTitle property.
        /// </summary>
        public string PendingTitle
        {
            get
            {
                return _pendingTitle;
            }

            set
            {
                if (_pendingTitle != value)
                {
                    _pendingTitle = value;
                    // Raised only after the field is updated, so a handler that reads PendingTitle
                    // sees the new value.
                    RaisePropertyChanged(PendingTitlePropertyName);
                }
            }
        }

        #endregion PendingTitle

        #region PendingUserName

        /// <summary>
        /// The <see cref="PendingUserName" /> property's name.
        /// </summary>
        public const string PendingUserNamePropertyName = "PendingUserName";

        private string _pendingUserName;

        /// <summary>
        /// Sets and gets the PendingUserName property.
        /// </summary>
        public string PendingUserName
        {
            get
            {
                return _pendingUserName;
            }

            set
            {
                if (_pendingUserName != value)
                {
                    _pendingUserName = value;
                    RaisePropertyChanged(PendingUserNamePropertyName);
                }
            }
        }

        #endregion PendingUserName

        #region PendingMediaName

        /// <summary>
        /// The <see cref="PendingMediaName" /> property's name.
        /// </summary>
        public const string PendingMediaNamePropertyName = "PendingMediaName";

        /// <summary>
        /// Stays null for jobs built from SnmpCurrentJob, because that constructor never assigns
        /// it.
        /// </summary>
        private string _pendingMediaName;

        /// <summary>
        /// Sets and gets the PendingMediaName property.
        /// </summary>
        public string PendingMediaName
        {
            get
            {
                return _pendingMediaName;
            }

            set
            {
                if (_pendingMediaName != value)
                {
                    _pendingMediaName = value;
                    RaisePropertyChanged(PendingMediaNamePropertyName);
                }
            }
        }

        #endregion PendingMediaName

        #region PendingLastSubmitted

        /// <summary>
        /// The <see cref="PendingLastSubmitted" /> property's name.
        /// </summary>
        public const string PendingLastSubmittedPropertyName = "PendingLastSubmitted";

        private DateTime _pendingLastSubmitted;

        /// <summary>
        /// Sets and gets the PendingLastSubmitted property.
        /// </summary>
        public DateTime PendingLastSubmitted
        {
            get
            {
                return _pendingLastSubmitted;
            }

            set
            {
                // DateTime inequality compares ticks only, so two times that differ only in Kind
                // count as equal and raise no event.
                if (_pendingLastSubmitted != value)
                {
                    _pendingLastSubmitted = value;
                    RaisePropertyChanged(PendingLastSubmittedPropertyName);
                }
            }
        }

        #endregion PendingLastSubmitted

        #region PendingStatus

        /// <summary>
        /// The <see cref="PendingStatus" /> property's name.
        /// </summary>
        public const string PendingStatusPropertyName = "PendingStatus";

        private string _pendingStatus;

        /// <summary>
        /// Sets and gets the PendingStatus property.
        /// </summary>
        public string PendingStatus
        {
            get
            {
                return _pendingStatus;
            }

            set
            {
                if (_pendingStatus != value)
                {
                    _pendingStatus = value;
                    RaisePropertyChanged(PendingStatusPropertyName);
                }
            }
        }

        #endregion PendingStatus

        #region PendingState

        /// <summary>
        /// The <see cref="PendingState" /> property's name.
        /// </summary>
        public const string PendingStatePropertyName = "PendingState";

        private string _pendingState;

        /// <summary>
        /// Sets and gets the PendingState property.
        /// </summary>
        public string PendingState
        {
            get
            {
                return _pendingState;
            }

            set
            {
                if (_pendingState != value)
                {
                    _pendingState = value;
                    RaisePropertyChanged(PendingStatePropertyName);
                }
            }
        }

        #endregion PendingState

        /// <summary>
        /// Leaves the strings null and PendingLastSubmitted at DateTime.MinValue.
        /// </summary>
        public DorrelorPendingJob()
        {
        }

        public DorrelorPendingJob(SnmpPendingJob pendingJob)
        {
            // Throws right away, so the constructor never starts reading fields from a null job.
            if (pendingJob == null)
            {
                throw new ArgumentNullException(nameof(pendingJob));
            }

            // These assignments go through the change checks, but no handler can be attached
            // during construction, so the raised events reach no one.
            PendingTitle = pendingJob.dorrelorQueuePendingTitle;
            PendingUserName = pendingJob.dorrelorQueuePendingUserName;
            PendingState = pendingJob.dorrelorQueuePendingState;
            PendingStatus = pendingJob.dorrelorQueuePendingStatus;
            PendingMediaName = pendingJob.dorrelorQueuePendingMediaName;
            // Parsing with the invariant culture keeps the result independent of the machine's
            // regional settings. Text that DateTime.Parse cannot read throws FormatException and
            // null throws ArgumentNullException; either one escapes the constructor, and no job is
            // built.
            PendingLastSubmitted = DateTime.Parse(pendingJob.dorrelorQueuePendingLastSubmitted, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// A job built this way has no user, media or submission time, so those stay null and
        /// DateTime.MinValue, and anything that shows them must handle those defaults.
        /// </summary>
        public DorrelorPendingJob(SnmpCurrentJob currentJob)
        {
            if (currentJob == null)
            {
                throw new ArgumentNullException(nameof(currentJob));
            }

            PendingTitle = currentJob.dorrelorQueueCurrentJobTitle;
            PendingState = currentJob.dorrelorQueueCurrentJobState;
            PendingStatus = currentJob.dorrelorQueueCurrentJobStatus;
        }
    }
}
