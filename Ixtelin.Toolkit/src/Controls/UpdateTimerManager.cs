using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Threading;

namespace Ixtelin.Toolkit.Controls
{
    /// <summary>
    /// Update timer manager 
    /// </summary>
    public class UpdateTimerManager : IUpdaterTimer, IDisposable
    {
        /// <summary>
        /// Timer raising the periodic updates.
        /// </summary>
        private DispatcherTimer _timer;

        /// <summary>
        /// Registered updaters.
        /// </summary>
        private List<ITimerUpdater> _updaters = new List<ITimerUpdater>();

        /// <summary>
        /// Initializes a new instance of the <see cref="UpdateTimerManager"/> class.
        /// </summary>
        public UpdateTimerManager()
        {
            // The timer is created stopped; nothing ticks until StartTimer is called.
            _timer = new DispatcherTimer();
            // Fixed one-second tick; per-element intervals live on the updaters, so at one tick a
            // second, sub-second intervals cannot be honoured.
            _timer.Interval = TimeSpan.FromSeconds(1);
            // DispatcherTimer raises Tick on the thread that created it, so handlers can touch UI
            // elements made on that thread.
            _timer.Tick += new EventHandler(_timer_Tick);
        }

        /// <summary>
        /// Occurs on every timer tick.
        /// </summary>
        public event EventHandler<UpdateTimerManagerUpdateEventArgs> Update;

        /// <summary>
        /// Called when update.
        /// </summary>
        /// <param name="e">Updates manager update event args</param>
        private void OnUpdate(UpdateTimerManagerUpdateEventArgs e)
        {
            // Copying the delegate first keeps a handler removed on another thread from causing a
            // null call between the check and the invoke.
            EventHandler<UpdateTimerManagerUpdateEventArgs> update = Update;
            if (update != null)
            {
                update(this, e);
            }
        }

        /// <summary>
        /// Registers the timer updater.
        /// </summary>
        /// <param name="updater">The updater.</param>
        public void RegisterTimerUpdater(ITimerUpdater updater)
        {
            // Duplicates are ignored, so a second registration of the same updater has no effect
            // and one unregister is enough.
            if (!_updaters.Contains(updater))
            {
                _updaters.Add(updater);
            }
        }

        /// <summary>
        /// Unregisters the timer updater.
        /// </summary>
        /// <param name="updater">The updater.</param>
        public void UnregisterTimerUpdater(ITimerUpdater updater)
        {
            // Removing an updater that is not registered does nothing.
            _updaters.Remove(updater);
        }

        /// <summary>
        /// Starts the timer.
        /// </summary>
        public void StartTimer()
        {
            _timer.Start();
        }

        /// <summary>
        /// Stops the timer.
        /// </summary>
        public void StopTimer()
        {
            _timer.Stop();
        }

        /// <summary>
        /// Stops the timer and clears the registered updaters.
        /// </summary>
        public void Dispose()
        {
            // Dispose leaves the Tick handler attached, so a later StartTimer would still raise
            // Update, just with no updaters.
            if (_timer.IsEnabled)
            {
                _timer.Stop();
            }

            _updaters.Clear();
        }

        /// <summary>
        /// Handles the timer tick.
        /// </summary>
        /// <param name="sender">Object</param>
        /// <param name="e">EventArgs</param>
        private void _timer_Tick(object sender, EventArgs e)
        {
            // ToArray hands listeners a snapshot, so a handler may register or unregister updaters
            // during Update without breaking enumeration.
            UpdateTimerManagerUpdateEventArgs args = new UpdateTimerManagerUpdateEventArgs(_updaters.ToArray());
            OnUpdate(args);
        }
    }
}
