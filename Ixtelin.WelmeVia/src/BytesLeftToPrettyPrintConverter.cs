/*
 * Formats two byte counts as one string such as "2.5/5.0 MB" for a WPF multi-binding. The unit is
 * picked from the second value (the total) alone, and the first value is divided the same number
 * of times so both numbers share that unit. The converter parameter, if given, sets the number of
 * decimal places.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;

namespace Ixtelin.WelmeVia
{
    public class BytesLeftToPrettyPrintConverter: IMultiValueConverter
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

        #region Overrides of IMultiValueConverter

        /// <summary>
        /// values[0] decides which numeric type both values are unboxed as, so values[1] must be
        /// boxed as the same type or the cast throws; any other type, including null, gives null.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            var precision = 0; // Default precision is 0 = a full integer
            if (parameter != null)
            {
                // A parameter that is not an integer leaves precision at 0, since TryParse writes
                // 0 on failure.
                int.TryParse(parameter.ToString(), out precision);
            }

            var valueLeft = values[0];
            var valueTotal = values[1];

            if (valueLeft is int)
            {
                return ConvertValue((int) valueLeft, (int) valueTotal, precision);
            }
            
            if (valueLeft is float)
            {
                return ConvertValue((float) valueLeft, (float) valueTotal, precision);
            }
            
            if (valueLeft is double)
            {
                return ConvertValue((double) valueLeft, (double) valueTotal, precision);
            }
            
            if (valueLeft is long)
            {
                return ConvertValue((long) valueLeft, (long) valueTotal, precision);
            }

            return null;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion

        /// <summary>
        /// Example: a total of 5242880 divides to 5120 and then 5, giving suffix MB; a left value
        /// of 2621440 divides twice to 2.5, and precision 1 yields "2.5/5.0 MB". The loop uses a
        /// strict &gt;, so a total of exactly 1024 stays "1024 B".
        /// </summary>
        private string ConvertValue(double valueLeft, double valueTotal, int precision)
        {
            var suffixId = 0;
            var total = valueTotal;
            while (total > Thousand)
            {
                total /= Thousand;
                suffixId++;
            }

            var left = valueLeft;
            for (var i = 0; i < suffixId; i++)
            {
                left /= Thousand;
            }

            return $"{left.ToString($"F{precision}")}/{total.ToString($"F{precision}")} {suffixList[suffixId]}";
        }
    }
}
