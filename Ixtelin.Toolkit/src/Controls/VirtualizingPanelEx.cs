/*
 * Declares two boolean attached flags that default to false. Their change callbacks are empty, so
 * setting either flag only stores the value on the target object.
 */
namespace Ixtelin.Toolkit.Controls
{
  using System.Windows;
  using System.Windows.Controls;

  public static class VirtualizingPanelEx
  {

    /// <summary>
    /// Registration accepts any DependencyObject as the target; nothing here limits the flag to
    /// virtualizing panels.
    /// </summary>
    public static readonly DependencyProperty IsPreMeasureProperty =
      DependencyProperty.RegisterAttached("IsPreMeasure", typeof(bool), typeof(VirtualizingPanelEx), new PropertyMetadata(false, IsPreMeasureChanged));

    public static bool GetIsPreMeasure(DependencyObject obj)
    {
      return (bool)obj.GetValue(IsPreMeasureProperty);
    }

    public static void SetIsPreMeasure(DependencyObject obj, bool value)
    {
      obj.SetValue(IsPreMeasureProperty, value);
    }

    private static void IsPreMeasureChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
    {
    }

    /// <summary>
    /// Same form as IsPreMeasure: the default is false and a change triggers no action here.
    /// </summary>
    public static readonly DependencyProperty IsEmptyMeasureProperty =
      DependencyProperty.RegisterAttached("IsEmptyMeasure", typeof(bool), typeof(VirtualizingPanelEx), new PropertyMetadata(false, IsEmptyMeasureChanged));

    public static bool GetIsEmptyMeasure(DependencyObject obj)
    {
      return (bool)obj.GetValue(IsEmptyMeasureProperty);
    }

    public static void SetIsEmptyMeasure(DependencyObject obj, bool value)
    {
      obj.SetValue(IsEmptyMeasureProperty, value);
    }

    private static void IsEmptyMeasureChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
    {
    }
  }
}
