using System;
using System.Windows;

namespace Ixtelin.Toolkit.Controls
{
    /// <summary>
    /// Updater for FrameworkElement
    /// </summary>
    public static class TimerUpdater
    {
        /// <summary>
        /// Identifies the GroupName attached property.
        /// </summary>
        public static readonly DependencyProperty GroupNameProperty = DependencyProperty.RegisterAttached(
            "GroupName",
            typeof(string),
            typeof(TimerUpdater),
            new PropertyMetadata(null, GroupNameChanged));

        /// <summary>
        /// Gets the GroupName property. 
        /// </summary>
        /// <param name="obj">DependencyObject</param>
        /// <returns>returns timer update group</returns>
        public static string GetGroupName(DependencyObject obj)
        {
            return obj.GetValue(GroupNameProperty) as string;
        }

        /// <summary>
        /// Sets the GroupName property.  
        /// </summary>
        /// <param name="obj">DependencyObject</param>
        /// <param name="value">  The group name timer update identifer.</param>
        public static void SetGroupName(DependencyObject obj, string value)
        {
            obj.SetValue(GroupNameProperty, value);
        }

        /// <summary>
        /// GroupName changed.
        /// </summary>
        /// <param name="obj">DependencyObject</param>
        /// <param name="e">EventArgs</param>
        private static void GroupNameChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            // Runs whenever GroupName changes on any object; an updater exists only for
            // FrameworkElement and FrameworkContentElement, so any other object gets null and the
            // value is kept but not applied.
            TimerUpdateBase updater = GetOrCreateTimerUpdater(obj);

            if (updater != null)
            {
                // A value that is not a string, including a cleared value, reaches the updater as
                // null.
                updater.GroupName = e.NewValue as string;
            }
        }

        /// <summary>
        /// Identifies the Interval attached property.
        /// </summary>
        public static readonly DependencyProperty IntervalProperty = DependencyProperty.RegisterAttached(
            "Interval",
            typeof(TimeSpan),
            typeof(TimerUpdater),
            new PropertyMetadata(TimeSpan.FromSeconds(1), IntervalChanged));

        /// <summary>
        /// Gets the Interval property. 
        /// </summary>
        /// <param name="obj">DependencyObject</param>
        /// <returns>time interval for each update</returns>
        public static TimeSpan GetInterval(DependencyObject obj)
        {
            return (TimeSpan)obj.GetValue(IntervalProperty);
        }

        /// <summary>
        /// Sets the Interval property.
        /// </summary>
        /// <param name="obj">DependencyObject</param>
        /// <param name="value">Time interval for each update</param>
        public static void SetInterval(DependencyObject obj, TimeSpan value)
        {
            obj.SetValue(IntervalProperty, value);
        }

        /// <summary>
        /// Interval changed.
        /// </summary>
        /// <param name="obj">DependencyObject</param>
        /// <param name="e">EventArgs</param>
        private static void IntervalChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            // Setting Interval alone also creates the updater, so an element can hold an updater
            // with an interval before it has a group name.
            TimerUpdateBase updater = GetOrCreateTimerUpdater(obj);

            if (updater != null)
            {
                // The value is set in the property's own change callback, so it is taken as a
                // TimeSpan without a further check.
                updater.Interval = (TimeSpan)e.NewValue;
            }
        }

        /// <summary>
        /// Key of the read-only FrameworkElementUpdater attached property.
        /// </summary>
        private static readonly DependencyPropertyKey FrameworkElementUpdaterPropertyKey = DependencyProperty.RegisterAttachedReadOnly(
            "FrameworkElementUpdater",
            typeof(FrameworkElementTimerUpdater),
            typeof(TimerUpdater),
            new PropertyMetadata(null, FrameworkElementUpdaterChanged));

        /// <summary>
        /// Identifies the FrameworkElementUpdater attached property.
        /// </summary>
        public static readonly DependencyProperty FrameworkElementUpdaterProperty = FrameworkElementUpdaterPropertyKey.DependencyProperty;

        /// <summary>
        /// Gets or creates the framework element updater.
        /// </summary>
        /// <param name="obj">FrameworkElement</param>
        /// <returns>Frame work element updater</returns>
        private static FrameworkElementTimerUpdater GetOrCreateFrameworkElementUpdater(FrameworkElement obj)
        {
            // One updater per element is stored in a read-only attached property, so repeat calls
            // reuse the same instance.
            FrameworkElementTimerUpdater updater = GetFrameworkElementUpdater(obj);

            if (updater == null)
            {
                // Created lazily on the first GroupName or Interval change, not at registration,
                // so elements that never set either carry no updater.
                updater = new FrameworkElementTimerUpdater(obj);
                // Only this class holds the private key, so outside code can read the updater but
                // cannot replace it.
                SetFrameworkElementUpdater(obj, updater);
            }

            return updater;
        }

        /// <summary>
        /// Gets the FrameworkElementUpdater property.  
        /// </summary>
        /// <param name="obj">FrameworkElement </param>
        /// <returns> Returns framework element timer updater</returns>
        public static FrameworkElementTimerUpdater GetFrameworkElementUpdater(FrameworkElement obj)
        {
            // Returns null until GroupName or Interval has changed on this element.
            return obj.GetValue(FrameworkElementUpdaterProperty) as FrameworkElementTimerUpdater;
        }

        /// <summary>
        /// Sets the FrameworkElementUpdater property. 
        /// </summary>
        /// <param name="obj">FrameworkElement </param>
        /// <param name="value">FrameworkElementTimerUpdater</param>
        private static void SetFrameworkElementUpdater(FrameworkElement obj, FrameworkElementTimerUpdater value)
        {
            obj.SetValue(FrameworkElementUpdaterPropertyKey, value);
        }

        /// <summary>
        /// FrameworkElementUpdater changed.
        /// </summary>
        /// <param name="obj">DependencyObject</param>
        /// <param name="e">EventArgs</param>
        private static void FrameworkElementUpdaterChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Key of the read-only FrameworkContentElementUpdater attached property.
        /// </summary>
        private static readonly DependencyPropertyKey FrameworkContentElementUpdaterPropertyKey = DependencyProperty.RegisterAttachedReadOnly(
            "FrameworkContentElementUpdater",
            typeof(FrameworkContentElementTimerUpdater),
            typeof(TimerUpdater),
            new PropertyMetadata(null, FrameworkContentElementUpdaterChanged));

        /// <summary>
        /// Identifies the FrameworkContentElementUpdater attached property.
        /// </summary>
        public static readonly DependencyProperty FrameworkContentElementUpdaterProperty = FrameworkContentElementUpdaterPropertyKey.DependencyProperty;

        /// <summary>
        /// Gets or creates the framework content element updater.
        /// </summary>
        /// <param name="obj">FrameworkContentElement</param>
        /// <returns>Framework content element updater</returns>
        private static FrameworkContentElementTimerUpdater GetOrCreateFrameworkContentElementUpdater(FrameworkContentElement obj)
        {
            // Same lazy pattern as for FrameworkElement, since content elements do not share that
            // base class.
            FrameworkContentElementTimerUpdater updater = GetFrameworkContentElementUpdater(obj);

            if (updater == null)
            {
                // The updater keeps a reference to its element; nothing here removes it, so it
                // stays for the element's lifetime.
                updater = new FrameworkContentElementTimerUpdater(obj);
                SetFrameworkContentElementUpdater(obj, updater);
            }

            return updater;
        }

        /// <summary>
        /// Gets the FrameworkContentElementUpdater property.  
        /// </summary>
        /// <param name="obj">FrameworkContentElement </param>
        /// <returns> Returns framework content element timer updater</returns>
        public static FrameworkContentElementTimerUpdater GetFrameworkContentElementUpdater(FrameworkContentElement obj)
        {
            return obj.GetValue(FrameworkContentElementUpdaterProperty) as FrameworkContentElementTimerUpdater;
        }

        /// <summary>
        /// Sets the FrameworkContentElementUpdater property. 
        /// </summary>
        /// <param name="obj">FrameworkContentElement </param>
        /// <param name="value">FrameworkContentElementTimerUpdater</param>
        private static void SetFrameworkContentElementUpdater(FrameworkContentElement obj, FrameworkContentElementTimerUpdater value)
        {
            obj.SetValue(FrameworkContentElementUpdaterPropertyKey, value);
        }

        /// <summary>
        /// FrameworkContentElementUpdater changed.
        /// </summary>
        /// <param name="obj">DependencyObject</param>
        /// <param name="e">EventArgs</param>
        private static void FrameworkContentElementUpdaterChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Routes to the updater kind that matches the element's base class; FrameworkElement is
        /// tested first, and any other DependencyObject yields null.
        /// </summary>
        private static TimerUpdateBase GetOrCreateTimerUpdater(DependencyObject obj)
        {
            TimerUpdateBase updater = null;

            if (obj is FrameworkElement)
            {
                updater = GetOrCreateFrameworkElementUpdater(obj as FrameworkElement);
            }
            else if (obj is FrameworkContentElement)
            {
                updater = GetOrCreateFrameworkContentElementUpdater(obj as FrameworkContentElement);
            }
            return updater;
        }
    }
}
