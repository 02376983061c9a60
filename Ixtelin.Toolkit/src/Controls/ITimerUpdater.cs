/*
 * Periodic updater giving its attached DependencyObject, its group name and its tick interval.
 */
namespace Ixtelin.Toolkit.Controls
{
    using System.Windows;
    using System;

    public interface ITimerUpdater
    {
        DependencyObject AttachedObject { get; }
        string GroupName { get; }
        TimeSpan Interval { get; }
    }
}
