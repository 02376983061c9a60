/*
 * Turns a number of bytes, or of a larger unit, into a short size text such as "1.5KB" for a WPF
 * binding. The optional parameter is split on spaces and can override, in order, the null text,
 * the zero text, the number format, the unit of the incoming value, and the unit shown with the
 * null or zero text. A bad format or an unknown unit returns "Error:" followed by the token that
 * failed. The value is first scaled to bytes and rounded, then divided by 1024 until it falls
 * below a step taken from the format's integer digits.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace Ixtelin.Toolkit.Converters
{
    /// <summary>
    /// 数值转换为文件大小文本
    /// 默认'smallUnit' is 'B'
    /// </summary>
    [ValueConversion(typeof(object), typeof(string))]
    public class ByteToTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string nullText = "-";//值为null时的显示Text
            string zeroText = "0";//值为0时的显示Text
            string format = "####.##"; //最后一个单位的格式化字符串
            int step = 1024;  //进位的步长
            string bigUnit = Units[0]; //值为null或0时显示的单位
            string smallUnit = Units[0]; //原始数据的单位

            double byteSize = 0.0;

            // Empty entries are removed, so runs of spaces act as one separator, and no single
            // setting can contain a space.
            if (parameter != null)  //参数解释：null时显示文本 0时显示文本 格式化字符串 smallUnit bigUnit
            {
                string[] parts = parameter.ToString().Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length >= 1) nullText = parts[0].ToString();
                if (parts.Length >= 2) zeroText = parts[1].ToString();
                if (parts.Length >= 3)
                {
                    format = parts[2].ToString();
                    // Only '.', '#' and '0' are allowed, so a format such as "#,##" returns
                    // "Error:#,##".
                    if (format.Any(c => c != '.' && c != '#' && c != '0')) return "Error:" + format;
                    string[] formatParts = format.Split(new char[] { '.' });
                    if (formatParts.Length > 2) return "Error:" + format;
                    string integerPart = formatParts[0] ?? string.Empty;
                    // Four or more integer characters keep the step at 1024. Fewer give a step of
                    // 10 to the power of their count, so "##.#" gives 100, and a value of 500
                    // becomes 500/1024, printed as ".5KB".
                    if (integerPart.Length >= 4)  //1024 
                        step = 1024;
                    else          // 10 1OO 1000
                    {
                        step = 1;
                        for (int i = 0; i < integerPart.Length; i++)
                            step *= 10;
                    }
                }

                if (parts.Length >= 4)
                {
                    // The unit is upper-cased before the lookup, so "kb" is accepted as "KB".
                    smallUnit = parts[3].ToString().ToUpperInvariant();
                    if (!Units.Contains(smallUnit)) return "Error:" + parts[3];
                }

                if (parts.Length >= 5)
                {
                    // This unit appears only in the null and zero results; other values pick their
                    // unit in the loop below.
                    bigUnit = parts[4].ToString().ToUpperInvariant();
                    if (!Units.Contains(bigUnit)) return "Error:" + parts[4];
                }

            }

            // The null text is joined to the unit with no space, for example "-B" with the
            // defaults.
            if (value == null) return nullText + bigUnit;
            else if (!Double.TryParse(value.ToString(), out byteSize))  return "Error:" + (value == null ? null : value.ToString());
            else
            {
                // The value is scaled to bytes using the unit's index in Units as the power of
                // 1024, so 2 with unit "MB" (index 2) becomes 2 * 1024^2 = 2097152.
                byteSize *= Math.Pow(1024.0, Units.IndexOf(smallUnit));
                // Rounding to whole bytes makes a fraction such as 0.4 B take the zero path below.
                byteSize = Math.Round(byteSize);

                if (byteSize == 0.0) return zeroText + " " + bigUnit;
                else
                {
                    // Each pass either returns with unit i or divides by 1024 and moves up one
                    // unit. With the defaults, 1536 is not below 1024, becomes 1.5 and returns
                    // "1.5KB".
                    for (int i = 0; i < Units.Count - 1; i++)  //0:B, 1:KB, 2:MB, ...
                    {
                        if (byteSize < step)
                            return byteSize.ToString(format, System.Globalization.CultureInfo.InvariantCulture) + Units[i];
                        else
                            byteSize = byteSize / 1024;
                    }
                    // A value still at or above the step after the next-to-last unit is shown in
                    // the last unit, with no further division.
                    return byteSize.ToString(format, System.Globalization.CultureInfo.InvariantCulture) + Units.Last();
                }
            }
        }

        /// <summary>
        /// The order matters: an entry's index is both the power of 1024 used to convert to bytes
        /// and the position the loop reaches after that many divisions.
        /// </summary>
        static List<string> Units = new List<string>() { "B", "KB", "MB", "GB", "TB", "PB", "EB", "ZB", "YB", "BB" };

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
