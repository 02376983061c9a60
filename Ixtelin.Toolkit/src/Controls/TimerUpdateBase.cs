/*
 * Plain holder for the three ITimerUpdater values, an attached object, a group name and an
 * interval, with no validation or change notification.
 */
namespace Ixtelin.Toolkit.Controls
{
    using System;
    using System.Windows;

    public class TimerUpdateBase : ITimerUpdater
    {
        public DependencyObject AttachedObject
        {
            get
            {
                return _attachedObject;
            }
            set
            {
                _attachedObject = value;
            }
        }

        public string GroupName
        {
            get
            {
                return _groupName;
            }
            set
            {
                _groupName = value;
            }
        }

        public TimeSpan Interval
        {
            get
            {
                return _interval;
            }
            set
            {
                _interval = value;
            }
        }

        private DependencyObject _attachedObject;

        /// <summary>
        /// When unset, GroupName is null and Interval is TimeSpan.Zero; the element updaters assign
        /// only AttachedObject.
        /// </summary>
        private string _groupName;

        private TimeSpan _interval;
    }
}
