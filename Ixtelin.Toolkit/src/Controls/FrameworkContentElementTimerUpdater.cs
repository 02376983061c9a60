/*
 * Registers a FrameworkContentElement with the nearest ancestor that implements IUpdaterTimer
 * while the element is loaded, and unregisters it on Unloaded. The constructor registers at once
 * if the element is already loaded, and otherwise waits for Loaded. Each handler unsubscribes
 * itself before it subscribes the other, so at most one of the two events is hooked at any time.
 */
namespace Ixtelin.Toolkit.Controls
{
  using System.Windows;
  using Ixtelin.Toolkit.Common;

  public class FrameworkContentElementTimerUpdater : TimerUpdateBase
  {
    public FrameworkContentElementTimerUpdater(FrameworkContentElement element)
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
      var element = sender as FrameworkContentElement;
      element.Loaded -= Element_Loaded;

      RegisterToTimer();
    }

    private void RegisterToTimer()
    {
      var element = AttachedObject as FrameworkContentElement;
      // If no ancestor timer is found, Unloaded is not subscribed and Loaded is already detached,
      // so this class makes no further attempt to register for this element.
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
      var element = sender as FrameworkContentElement;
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
