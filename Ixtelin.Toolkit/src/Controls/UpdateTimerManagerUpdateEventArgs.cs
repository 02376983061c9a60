using System;
using System.Collections.Generic;

namespace Ixtelin.Toolkit.Controls
{
    /// <summary>
    /// Event data for the update timer manager's update event.
    /// </summary>
    public class UpdateTimerManagerUpdateEventArgs : EventArgs
    {
        /// <summary>
        /// Holds whatever sequence it is given; the manager passes an array copy, so it does not
        /// track later registrations.
        /// </summary>
        private IEnumerable<ITimerUpdater> _updaters;

        /// <summary>
        /// Initializes a new instance of the <see cref="UpdateTimerManagerUpdateEventArgs"/> class.
        /// </summary>
        /// <param name="updaters">Gets IEnumerable for ItimerUpdater</param>
        public UpdateTimerManagerUpdateEventArgs(IEnumerable<ITimerUpdater> updaters)
        {
            // A null argument is stored as is, and Updaters then returns null.
            _updaters = updaters;
        }

        /// <summary>
        /// Gets the Updaters.
        /// </summary>
        public IEnumerable<ITimerUpdater> Updaters
        {
            get { return _updaters; }
        }
    }
}
