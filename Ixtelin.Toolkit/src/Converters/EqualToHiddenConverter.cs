/*
 * Shows an element (Visible) when the bound value equals the converter parameter, and otherwise
 * returns Hidden, which keeps its layout space. A null value matches only a null parameter. When
 * the types differ, the parameter is first converted to the value's type. Enums are parsed by
 * name, ignoring case; other types go through Convert.ChangeType. If that conversion fails, the
 * result is Hidden. For example, an int 3 with the parameter "3" converts to 3 and gives Visible.
 */
using Microsoft.Win32;
using System;
using System.Drawing.Imaging;
using System.Globalization;
using System.Security.Principal;
using System.Windows;
using System.Windows.Data;

namespace Ixtelin.Toolkit.Converters
{
    /// <summary>
    /// 跟参数的值相等的值Visible, 否则Hidden
    /// </summary>
    public class EqualToHiddenConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return parameter == null ? Visibility.Visible : Visibility.Hidden;
            }

            if (parameter == null)
            {
                return Visibility.Hidden;
            }

            Type type = value.GetType();

            // When the runtime types are the same, the values are compared directly without any
            // conversion.
            if (type == parameter.GetType())
            {
                return value.Equals(parameter) ? Visibility.Visible : Visibility.Hidden;
            }

            object comparand;
            if (type.IsEnum)
            {
                try
                {
                    // Enum.Parse also accepts numeric strings, so "1" matches the enum member
                    // whose value is 1.
                    comparand = Enum.Parse(type, parameter.ToString(), true);
                }
                catch
                {
                    return Visibility.Hidden;
                }
            }
            else
            {
                try
                {
                    // ChangeType uses the parameter's IConvertible support, so a string such as
                    // "abc" aimed at an int throws and ends up Hidden.
                    comparand = System.Convert.ChangeType(parameter, type);
                }
                catch
                {
                    return Visibility.Hidden;
                }
            }

            return value.Equals(comparand) ? Visibility.Visible : Visibility.Hidden;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
