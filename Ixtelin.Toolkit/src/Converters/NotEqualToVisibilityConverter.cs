/*
 * Collapses an element when the bound value equals the converter parameter, and otherwise shows
 * it, so an equal value also gives up its layout space. Null versus null counts as equal; a null
 * on only one side counts as different and gives Visible. When the types differ, the parameter is
 * converted to the value's type: enums by case-insensitive name, other types by
 * Convert.ChangeType. If the conversion fails, the values count as different. For example, an int
 * 0 with the parameter "0" converts and gives Collapsed.
 */
using System;
using System.Drawing.Imaging;
using System.Globalization;
using System.Security.Principal;
using System.Windows;
using System.Windows.Data;

namespace Ixtelin.Toolkit.Converters
{
    /// <summary>
    /// 跟参数的值不相等的值Visible, 否则Collapsed
    /// </summary>
    public class NotEqualToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return parameter == null ? Visibility.Collapsed : Visibility.Visible;
            }

            if (parameter == null)
            {
                return Visibility.Visible;
            }

            Type type = value.GetType();

            // Values of the same runtime type are compared with Equals and no conversion.
            if (type == parameter.GetType())
            {
                return value.Equals(parameter) ? Visibility.Collapsed : Visibility.Visible;
            }

            object comparand;
            if (type.IsEnum)
            {
                try
                {
                    // Numeric strings parse too, so "2" matches the enum member whose underlying
                    // value is 2.
                    comparand = Enum.Parse(type, parameter.ToString(), true);
                }
                catch
                {
                    return Visibility.Visible;
                }
            }
            else
            {
                try
                {
                    // A failed ChangeType counts as "not equal", so the element stays Visible.
                    comparand = System.Convert.ChangeType(parameter, type);
                }
                catch
                {
                    return Visibility.Visible;
                }
            }

            return value.Equals(comparand) ? Visibility.Collapsed : Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
