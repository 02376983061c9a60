/*
 * Shows an element (Visible) when the bound value equals the converter parameter, and otherwise
 * collapses it so it takes no layout space. Null equals only a null parameter. If the types
 * differ, the parameter is changed into the value's type first: enums by a case-insensitive name
 * parse, everything else by Convert.ChangeType. A failed conversion is treated as not equal and
 * gives Collapsed. For example, a bool true with the parameter "True" converts and gives Visible.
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
    /// 跟参数的值相等的值Visible, 否则Collapsed
    /// </summary>
    public class EqualToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return parameter == null ? Visibility.Visible : Visibility.Collapsed;
            }

            if (parameter == null)
            {
                return Visibility.Collapsed;
            }

            Type type = value.GetType();

            // Two values of the same runtime type are compared with Equals and no conversion.
            if (type == parameter.GetType())
            {
                return value.Equals(parameter) ? Visibility.Visible : Visibility.Collapsed;
            }

            object comparand;
            if (type.IsEnum)
            {
                try
                {
                    // A numeric string is also accepted here and matched against the enum member
                    // with that underlying value.
                    comparand = Enum.Parse(type, parameter.ToString(), true);
                }
                catch
                {
                    return Visibility.Collapsed;
                }
            }
            else
            {
                try
                {
                    // Any exception from ChangeType, such as a format or cast failure, falls
                    // through to Collapsed.
                    comparand = System.Convert.ChangeType(parameter, type);
                }
                catch
                {
                    return Visibility.Collapsed;
                }
            }

            return value.Equals(comparand) ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
