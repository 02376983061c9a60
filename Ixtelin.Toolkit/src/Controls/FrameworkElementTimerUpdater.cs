/*
 * Ties a FrameworkElement's registration with its nearest IUpdaterTimer ancestor to its load
 * state. Registration happens immediately when the element is already loaded, or on the first
 * Loaded otherwise. Unloaded unregisters, clears the cached timer and hooks Loaded again. The two
 * handlers hand off to each other, so at most one is subscribed at any moment.
 */
namespace Ixtelin.Toolkit.Controls
{
  using System.Windows;
  using Ixtelin.Toolkit.Common;

  public class FrameworkElementTimerUpdater : TimerUpdateBase
  {
    public FrameworkElementTimerUpdater(FrameworkElement element)
    {
      AttachedObject = element;
      if (element.IsLoaded)
      {
        RegisterToTimer();
      }
      else
      {
        element.Loaded += Element_Loaded;
      }
    }

    private void Element_Loaded(object sender, RoutedEventArgs e)
    {
      var element = sender as FrameworkElement;
      element.Loaded -= Element_Loaded;

      RegisterToTimer();
    }

    private void RegisterToTimer()
    {
      var element = AttachedObject as FrameworkElement;
      // A null result leaves both events unsubscribed, so a later load does not register this
      // updater.
      _timer = VisualHelper.FindAncestor(element, typeof(IUpdaterTimer)) as IUpdaterTimer;
      if (_timer != null)
      {
        _timer.RegisterTimerUpdater(this);
        element.Unloaded += Element_Unloaded;
      }
      else
      {
        _timer = null;
      }
    }

    private void Element_Unloaded(object sender, RoutedEventArgs e)
    {
      var element = sender as FrameworkElement;
      element.Unloaded -= Element_Unloaded;
      // A later Loaded, e.g. when a tab is shown again, registers the element anew.
      element.Loaded += Element_Loaded;

      if (_timer != null)
      {
        _timer.UnregisterTimerUpdater(this);
        _timer = null;
      }
    }

    private IUpdaterTimer _timer;
  }
}
