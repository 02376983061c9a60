/*
 * Formats a single byte count as a scaled number with a unit, such as "1.5 KB", for a one-way WPF
 * binding, with the converter parameter setting the decimal places.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;

namespace Ixtelin.WelmeVia
{
    public class BytesToPrettyPrintConverter: IValueConverter
    {
        /// <summary>
        /// This is used when determining the unit names
        /// </summary>
        private readonly List<string> suffixList = new List<string>{"B", "KB", "MB", "GB", "TB"};

        /// <summary>
        /// We do bytes while downloading and calculating speed, but usually
        /// sizes are displayed in thousands
        /// </summary>
        private const double Thousand = 1024;

        #region Overrides of IValueConverter

        /// <summary>
        /// int, float, double and long are widened to double; any other value, including null,
        /// gives null, and a non-integer parameter leaves precision at 0.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var precision = 0; // Default precision is 0 = a full integer
            if (parameter != null)
            {
                int.TryParse(parameter.ToString(), out precision);
            }

            if (value is int)
            {
                return ConvertValue((int) value, precision);
            }
            
            if (value is float)
            {
                return ConvertValue((float) value, precision);
            }
            
            if (value is double)
            {
                return ConvertValue((double) value, precision);
            }
            
            if (value is long)
            {
                return ConvertValue((long) value, precision);
            }

            return null;
        }

        /// <summary>
        /// Only one-way use is supported; a two-way binding reaching here throws.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion

        /// <summary>
        /// Divides by 1024 while the value is above 1024, moving one unit up each time. Example:
        /// 1536 gives 1.5 with suffix KB, so precision 1 yields "1.5 KB"; exactly 1024 stays "1024
        /// B".
        /// </summary>
        private string ConvertValue(double value, int precision)
        {
            int suffixId = 0;
            double scaled = value;
            while (scaled > Thousand)
            {
                scaled /= Thousand;
                suffixId++;
            }
            return $"{scaled.ToString($"F{precision}")} {suffixList[suffixId]}";
        }
    }
}
