/*
 * Attaches a configurable popup to any UIElement through attached properties, keeping one
 * UIElementPopupPlugin per element in a hidden attached property. Setting Content creates that
 * plugin. Changes to content, arrow size, position, alignment, offsets, edge adjustment, border,
 * corner radius, background and DesignModeIsOpen then call Invalid, which forwards to the plugin.
 * The IsOpen property opens or closes the popup only when OpenMode is Manual and the designer is
 * not running. Until Content has been set on an element, Invalid, Update, Open and Close do
 * nothing for it, and IsOpen(obj) returns false.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Ixtelin.Toolkit.Common;

namespace Ixtelin.Toolkit.Controls
{
    public static class Popup
    {

        /// <summary>
        /// Content has the only change handler here that creates the plugin. Setting it to any
        /// value, even null, gives the element a plugin and then invalidates it. Changes to the
        /// other appearance properties made before Content is set find no plugin and are not
        /// applied until something invalidates the plugin later.
        /// </summary>
        public static readonly DependencyProperty ContentProperty =
            DependencyProperty.RegisterAttached("Content", typeof(UIElement), typeof(Popup), new PropertyMetadata(null, ContentChanged));

        public static UIElement GetContent(DependencyObject obj)
        {
            // The `as` cast returns null if no content is set. The property is registered as
            // UIElement, so a set value is always a UIElement.
            return obj.GetValue(ContentProperty) as UIElement;
        }

        public static void SetContent(DependencyObject obj, UIElement value)
        {
            obj.SetValue(ContentProperty, value);
        }

        private static void ContentChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            // The plugin must exist before Invalid runs. Otherwise the first Content assignment
            // would reach no plugin, and the new content would not be applied.
            CreatePlugin(obj);
            Invalid(obj);
        }


        /// <summary>
        /// The default arrow width is 16. A change only invalidates an existing plugin.
        /// </summary>
        public static readonly DependencyProperty ArrowWidthProperty =
            DependencyProperty.RegisterAttached("ArrowWidth", typeof(double), typeof(Popup), new PropertyMetadata(16.0, ArrowWidthChanged));

        public static double GetArrowWidth(DependencyObject obj)
        {
            return (double)obj.GetValue(ArrowWidthProperty);
        }

        public static void SetArrowWidth(DependencyObject obj, double value)
        {
            obj.SetValue(ArrowWidthProperty, value);
        }

        private static void ArrowWidthChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            Invalid(obj);
        }

        /// <summary>
        /// The default arrow height is 8. As with the width, a change only invalidates an existing
        /// plugin.
        /// </summary>
        public static readonly DependencyProperty ArrowHeightProperty =
            DependencyProperty.RegisterAttached("ArrowHeight", typeof(double), typeof(Popup), new PropertyMetadata(8.0, ArrowHeightChanged));

        public static double GetArrowHeight(DependencyObject obj)
        {
            return (double)obj.GetValue(ArrowHeightProperty);
        }

        public static void SetArrowHeight(DependencyObject obj, double value)
        {
            obj.SetValue(ArrowHeightProperty, value);
        }

        private static void ArrowHeightChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            Invalid(obj);
        }

        /// <summary>
        /// The popup is placed at Bottom unless another PopupPositions value is set.
        /// </summary>
        public static readonly DependencyProperty PositionProperty =
            DependencyProperty.RegisterAttached("Position", typeof(PopupPositions), typeof(Popup), new PropertyMetadata(PopupPositions.Bottom, PositionChanged));

        public static PopupPositions GetPosition(DependencyObject obj)
        {
            return (PopupPositions)obj.GetValue(PositionProperty);
        }

        public static void SetPosition(DependencyObject obj, PopupPositions value)
        {
            obj.SetValue(PositionProperty, value);
        }

        private static void PositionChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            Invalid(obj);
        }


        /// <summary>
        /// The default alignment along the chosen side is Center.
        /// </summary>
        public static readonly DependencyProperty AlignmentProperty =
            DependencyProperty.RegisterAttached("Alignment", typeof(PopupAlignments), typeof(Popup), new PropertyMetadata(PopupAlignments.Center, AlignmentChanged));

        public static PopupAlignments GetAlignment(DependencyObject obj)
        {
            return (PopupAlignments)obj.GetValue(AlignmentProperty);
        }

        public static void SetAlignment(DependencyObject obj, PopupAlignments value)
        {
            obj.SetValue(AlignmentProperty, value);
        }

        private static void AlignmentChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            Invalid(obj);
        }


        /// <summary>
        /// The horizontal offset defaults to 0, so there is no shift unless one is set.
        /// </summary>
        public static readonly DependencyProperty LeftOffsetProperty =
            DependencyProperty.RegisterAttached("LeftOffset", typeof(double), typeof(Popup), new PropertyMetadata(0.0, LeftOffsetChanged));

        public static double GetLeftOffset(DependencyObject obj)
        {
            return (double)obj.GetValue(LeftOffsetProperty);
        }

        public static void SetLeftOffset(DependencyObject obj, double value)
        {
            obj.SetValue(LeftOffsetProperty, value);
        }

        private static void LeftOffsetChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            Invalid(obj);
        }


        /// <summary>
        /// The vertical offset defaults to 0, matching LeftOffset.
        /// </summary>
        public static readonly DependencyProperty TopOffsetProperty =
            DependencyProperty.RegisterAttached("TopOffset", typeof(double), typeof(Popup), new PropertyMetadata(0.0, TopOffsetChanged));

        public static double GetTopOffset(DependencyObject obj)
        {
            return (double)obj.GetValue(TopOffsetProperty);
        }

        public static void SetTopOffset(DependencyObject obj, double value)
        {
            obj.SetValue(TopOffsetProperty, value);
        }

        private static void TopOffsetChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            Invalid(obj);
        }

        /// <summary>
        /// Edge adjustment is on by default (true). Toggling it invalidates the plugin like the
        /// layout properties do.
        /// </summary>
        public static readonly DependencyProperty IsAutoAjustForEdgeProperty =
            DependencyProperty.RegisterAttached("IsAutoAjustForEdge", typeof(bool), typeof(Popup), new PropertyMetadata(true, IsAutoAjustForEdgeChanged));

        public static bool GetIsAutoAjustForEdge(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsAutoAjustForEdgeProperty);
        }

        public static void SetIsAutoAjustForEdge(DependencyObject obj, bool value)
        {
            obj.SetValue(IsAutoAjustForEdgeProperty, value);
        }

        private static void IsAutoAjustForEdgeChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            Invalid(obj);
        }


        /// <summary>
        /// The default border brush is Brushes.Black. The getter's `as` cast yields null only if no
        /// brush is stored.
        /// </summary>
        public static readonly DependencyProperty BorderBrushProperty =
             DependencyProperty.RegisterAttached("BorderBrush", typeof(Brush), typeof(Popup), new PropertyMetadata(Brushes.Black, BorderBrushChanged));

        public static Brush GetBorderBrush(DependencyObject obj)
        {
            return obj.GetValue(BorderBrushProperty) as Brush;
        }

        public static void SetBorderBrush(DependencyObject obj, Brush value)
        {
            obj.SetValue(BorderBrushProperty, value);
        }

        private static void BorderBrushChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            Invalid(obj);
        }

        /// <summary>
        /// The default border thickness is 1.0, stored as a single double rather than a Thickness.
        /// </summary>
        public static readonly DependencyProperty BorderThicknessProperty =
            DependencyProperty.RegisterAttached("BorderThickness", typeof(double), typeof(Popup), new PropertyMetadata(1.0, BorderThicknessChanged));

        public static double GetBorderThickness(DependencyObject obj)
        {
            return (double)obj.GetValue(BorderThicknessProperty);
        }

        public static void SetBorderThickness(DependencyObject obj, double value)
        {
            obj.SetValue(BorderThicknessProperty, value);
        }

        private static void BorderThicknessChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            Invalid(obj);
        }

        /// <summary>
        /// The corner radius is a single double, so all corners share one value. It defaults to 0.
        /// </summary>
        public static readonly DependencyProperty CornerRadiusProperty =
           DependencyProperty.RegisterAttached("CornerRadius", typeof(double), typeof(Popup), new PropertyMetadata(0.0, CornerRadiusChanged));

        public static double GetCornerRadius(DependencyObject obj)
        {
            return (double)obj.GetValue(CornerRadiusProperty);
        }

        public static void SetCornerRadius(DependencyObject obj, double value)
        {
            obj.SetValue(CornerRadiusProperty, value);
        }

        private static void CornerRadiusChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            Invalid(obj);
        }


        /// <summary>
        /// The default fill is Brushes.White.
        /// </summary>
        public static readonly DependencyProperty BackgroundProperty =
            DependencyProperty.RegisterAttached("Background", typeof(Brush), typeof(Popup), new PropertyMetadata(Brushes.White, BackgroundChanged));

        public static Brush GetBackground(DependencyObject obj)
        {
            return obj.GetValue(BackgroundProperty) as Brush;
        }

        public static void SetBackground(DependencyObject obj, Brush value)
        {
            obj.SetValue(BackgroundProperty, value);
        }

        private static void BackgroundChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            Invalid(obj);
        }

        /// <summary>
        /// Defaults to 400 milliseconds. Its change handler is empty, so a new value does not
        /// invalidate the plugin.
        /// </summary>
        public static readonly DependencyProperty OpenDuringProperty =
            DependencyProperty.RegisterAttached("OpenDuring", typeof(TimeSpan), typeof(Popup), new PropertyMetadata(TimeSpan.FromMilliseconds(400), OpenDuringChanged));

        public static TimeSpan GetOpenDuring(DependencyObject obj)
        {
            return (TimeSpan)obj.GetValue(OpenDuringProperty);
        }

        public static void SetOpenDuring(DependencyObject obj, TimeSpan value)
        {
            obj.SetValue(OpenDuringProperty, value);
        }

        private static void OpenDuringChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Defaults to MouseOver. IsOpenChanged reads this value when IsOpen changes. Only the
        /// Manual mode lets the IsOpen property open or close the popup. Changing the mode itself
        /// triggers nothing.
        /// </summary>
        public static readonly DependencyProperty OpenModeProperty =
            DependencyProperty.RegisterAttached("OpenMode", typeof(PopupOpenModes), typeof(Popup), new PropertyMetadata(PopupOpenModes.MouseOver, OpenModeChanged));

        public static PopupOpenModes GetOpenMode(DependencyObject obj)
        {
            return (PopupOpenModes)obj.GetValue(OpenModeProperty);
        }

        public static void SetOpenMode(DependencyObject obj, PopupOpenModes value)
        {
            obj.SetValue(OpenModeProperty, value);
        }

        private static void OpenModeChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
        }


        /// <summary>
        /// IsOpen is a request, not a report. Its handler acts only in Manual mode. Use the
        /// IsOpen(DependencyObject) method to learn whether the plugin is actually open.
        /// </summary>
        public static readonly DependencyProperty IsOpenProperty =
            DependencyProperty.RegisterAttached("IsOpen", typeof(bool), typeof(Popup), new PropertyMetadata(false, IsOpenChanged));

        public static bool GetIsOpen(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsOpenProperty);
        }

        public static void SetIsOpen(DependencyObject obj, bool value)
        {
            obj.SetValue(IsOpenProperty, value);
        }

        /// <summary>
        /// SetCurrentValue changes the effective value without replacing a binding or local value
        /// on the property. That makes it suitable for syncing IsOpen from the plugin side while
        /// keeping a binding intact.
        /// </summary>
        public static void SetIsOpenCurrentValue(DependencyObject obj, bool value)
        {
            obj.SetCurrentValue(IsOpenProperty, value);
        }

        /// <summary>
        /// For example, with OpenMode Manual outside the designer, setting IsOpen to true while the
        /// plugin is closed calls Open. Setting it to false while open calls Close. In any other
        /// open mode, or in design mode, the change is stored but nothing happens.
        /// </summary>
        private static void IsOpenChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            PopupOpenModes openMode = GetOpenMode(obj);
            if (openMode == PopupOpenModes.Manual)
            { 
                if (!DesignerHelper.IsDesignMode)
                {
                    if ((bool)e.NewValue)
                    {
                        // This compares against the plugin's own state so an already open popup is
                        // not opened again. With no plugin, IsOpen(obj) is false and Open(obj)
                        // does nothing.
                        if (!IsOpen(obj))
                        {
                            Open(obj);
                        }
                    }
                    else
                    {
                        // This mirrors the open branch: Close runs only if the plugin reports it
                        // is open.
                        if (IsOpen(obj))
                        {
                            Close(obj);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Defaults to false. A change only invalidates the plugin, with no open or close call.
        /// This class does not read the value itself.
        /// </summary>
        public static readonly DependencyProperty DesignModeIsOpenProperty =
            DependencyProperty.RegisterAttached("DesignModeIsOpen", typeof(bool), typeof(Popup), new PropertyMetadata(false, DesignModeIsOpenChanged));

        public static bool GetDesignModeIsOpen(DependencyObject obj)
        {
            return (bool)obj.GetValue(DesignModeIsOpenProperty);
        }

        public static void SetDesignModeIsOpen(DependencyObject obj, bool value)
        {
            obj.SetValue(DesignModeIsOpenProperty, value);
        }

        private static void DesignModeIsOpenChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            Invalid(obj);
        }



        /// <summary>
        /// Lazily creates at most one plugin per element. Repeated calls return the stored
        /// instance, so calling this again on each Content change does not replace the plugin.
        /// </summary>
        internal static UIElementPopupPlugin GetOrCreateUIElementPlugin(UIElement obj)
        {
            UIElementPopupPlugin plugin = GetUIElementPlugin(obj);
            if (plugin == null)
            {
                plugin = new UIElementPopupPlugin(obj);
                SetUIElementPlugin(obj, plugin);
            }
            return plugin;
        }

        /// <summary>
        /// Returns null when the element has no plugin yet. Every forwarding method below treats
        /// that as "do nothing".
        /// </summary>
        internal static UIElementPopupPlugin GetUIElementPlugin(UIElement obj)
        {
            return obj.GetValue(UIElementPluginProperty) as UIElementPopupPlugin;
        }

        internal static void SetUIElementPlugin(UIElement obj, UIElementPopupPlugin value)
        {
            obj.SetValue(UIElementPluginProperty, value);
        }

        /// <summary>
        /// Internal storage slot tying each element to its plugin. The plugin is created in code,
        /// not set from XAML, and its change handler is empty.
        /// </summary>
        internal static readonly DependencyProperty UIElementPluginProperty =
            DependencyProperty.RegisterAttached("UIElementPlugin", typeof(UIElementPopupPlugin), typeof(Popup), new PropertyMetadata(null, UIElementPluginChanged));

        private static void UIElementPluginChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
        }


        /// <summary>
        /// Defaults to true. Unlike most accessors here, its getter and setter take a UIElement, so
        /// they cannot be called on a plain DependencyObject.
        /// </summary>
        public static readonly DependencyProperty EnableClosePopupProperty =
           DependencyProperty.RegisterAttached("EnableClosePopup", typeof(bool), typeof(Popup), new PropertyMetadata(true, EnableClosePopupChanged));

        public static bool GetEnableClosePopup(UIElement obj)
        {
            return (bool)obj.GetValue(EnableClosePopupProperty);
        }

        public static void SetEnableClosePopup(UIElement obj, bool value)
        {
            obj.SetValue(EnableClosePopupProperty, value);
        }

        private static void EnableClosePopupChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
        }


        /// <summary>
        /// Holds an ICommand per element, null by default. Its change handler is empty, so setting
        /// it does not invalidate the plugin.
        /// </summary>
        public static readonly DependencyProperty ParentDoubleClickCommandProperty =
            DependencyProperty.RegisterAttached("ParentDoubleClickCommand", typeof(ICommand), typeof(Popup), new PropertyMetadata(null, ParentDoubleClickCommandChanged));

        public static ICommand GetParentDoubleClickCommand(UIElement obj)
        {
            return (ICommand)obj.GetValue(ParentDoubleClickCommandProperty);
        }

        public static void SetParentDoubleClickCommand(UIElement obj, ICommand cmd)
        {
            obj.SetValue(ParentDoubleClickCommandProperty, cmd);
        }

        private static void ParentDoubleClickCommandChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// The companion parameter for ParentDoubleClickCommand. It accepts any object and defaults
        /// to null.
        /// </summary>
        public static readonly DependencyProperty ParentDoubleClickCommandParameterProperty =
            DependencyProperty.RegisterAttached("ParentDoubleClickCommandParameter", typeof(object), typeof(Popup), new PropertyMetadata(null, ParentDoubleClickCommandParameterChanged));

        public static object GetParentDoubleClickCommandParameter(DependencyObject obj)
        {
            return obj.GetValue(ParentDoubleClickCommandParameterProperty);
        }

        public static  void SetParentDoubleClickCommandParameter(DependencyObject obj, object value)
        {
            obj.SetValue(ParentDoubleClickCommandParameterProperty, value);
        }

        private static void ParentDoubleClickCommandParameterChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Anything that is not a UIElement is ignored, so attaching Content to a non-UIElement
        /// DependencyObject creates no plugin.
        /// </summary>
        internal static void CreatePlugin(DependencyObject obj)
        {
            if (obj is UIElement)
            {
                GetOrCreateUIElementPlugin(obj as UIElement);
            }
        }

        /// <summary>
        /// Non-UIElement targets and elements without a plugin are skipped silently. This is why
        /// most property change handlers can call it unconditionally.
        /// </summary>
        public static void Invalid(DependencyObject obj)
        {
            IPopupPlugin plugin = null;
            if (obj is UIElement)
            {
                plugin = GetUIElementPlugin(obj as UIElement);
            }
            if (plugin != null)
            {
                plugin.Invalid();
            }
        }

        /// <summary>
        /// No change handler in this class calls Update. It is exposed only for callers outside the
        /// class, and follows the same null-safe lookup as Invalid.
        /// </summary>
        public static void Update(DependencyObject obj)
        {
            IPopupPlugin plugin = null;
            if (obj is UIElement)
            {
                plugin = GetUIElementPlugin(obj as UIElement);
            }
            if (plugin != null)
            {
                plugin.Update();
            }
        }

        /// <summary>
        /// Reports the plugin's state, not the IsOpen attached property, so the two can differ, for
        /// example in MouseOver mode. It returns false when no plugin exists.
        /// </summary>
        public static bool IsOpen(DependencyObject obj)
        {
            IPopupPlugin plugin = null;
            if (obj is UIElement)
            {
                plugin = GetUIElementPlugin(obj as UIElement);
            }
            if (plugin != null)
            {
                return plugin.IsOpen;
            }

            return false;
        }

        /// <summary>
        /// Opens through the plugin regardless of OpenMode. It does nothing for non-UIElements or
        /// elements without Content set.
        /// </summary>
        public static void Open(DependencyObject obj)
        {
            IPopupPlugin plugin = null;
            if (obj is UIElement)
            {
                plugin = GetUIElementPlugin(obj as UIElement);
            }
            if (plugin != null)
            {
                plugin.Open();
            }
        }

        /// <summary>
        /// Closes through the plugin regardless of OpenMode or EnableClosePopup. It does nothing
        /// when there is no plugin.
        /// </summary>
        public static void Close(DependencyObject obj)
        {
            IPopupPlugin plugin = null;
            if (obj is UIElement)
            {
                plugin = GetUIElementPlugin(obj as UIElement);
            }
            if (plugin != null)
            {
                plugin.Close();
            }
        }
    }
}
