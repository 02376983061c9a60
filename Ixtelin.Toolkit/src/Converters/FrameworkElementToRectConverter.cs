/*
 * Produces a Rect for a FrameworkElement, built from its ActualWidth and ActualHeight at origin
 * 0,0. When the parameter is a Visual, the rect is mapped into that Visual's coordinate space. A
 * value that is not a FrameworkElement throws. A parameter that is not a Visual, or a null
 * transform, returns the untransformed local rect.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace Ixtelin.Toolkit.Converters
{
    /// <summary>
    /// 计算 FrameworkElement 相对某个 Visual 控件的位置和范围
    /// </summary>
    public class FrameworkElementToRectConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            FrameworkElement element = value as FrameworkElement;
            if (element == null)
            {
                throw new Exception("Value must be FrameworkElement");
            }

            // Actual sizes are 0 before the element's first layout pass, so an early binding gets
            // an empty rect.
            Rect rect = new Rect(0, 0, element.ActualWidth, element.ActualHeight);

            Visual visual = parameter as Visual;
            if (visual == null)
            {
                return rect;
            }

            GeneralTransform transform = element.TransformToVisual(visual);
            if (transform == null)
            {
                return rect;
            }

            // TransformBounds returns the axis-aligned box around the transformed rect, so a
            // rotation or skew between the two elements enlarges the result.
            return transform.TransformBounds(rect);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
