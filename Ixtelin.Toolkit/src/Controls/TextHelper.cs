namespace Ixtelin.Toolkit.Controls
{
    using System;
    using System.Globalization;
    using System.Text;

    /// <summary>
    /// Format strings here know one placeholder form, "{n}" with n a decimal index; every other
    /// character, braces included, is literal text.
    /// </summary>
    internal static class TextHelper
    {
        /// <summary>
        /// Replaces each "{n}" by parameters[n]. An index past the array or a null parameter
        /// leaves the placeholder as written, so the gap stays visible.
        /// </summary>
        public static string FormatString(string format, object[] parameters)
        {
            if (string.IsNullOrEmpty(format))
                return format;

            var builder = new StringBuilder();
            AnalyzeFormatString(format, (isParameter, parameterIndex, text) =>
            {
                if (isParameter && parameters != null && parameterIndex < parameters.Length && parameters[parameterIndex] != null)
                    builder.Append(parameters[parameterIndex]);
                else
                    builder.Append(text);
            });
            return builder.ToString();
        }

        /// <summary>
        /// Calls the action once per segment, in order: literal text with index -1, or a
        /// placeholder with its index and its own text ("{2}"). Empty segments are not reported.
        /// </summary>
        public static void AnalyzeFormatString(string format, AnalyzeFormatStringAction action)
        {
            if (action == null) throw new ArgumentNullException("action");
            if (string.IsNullOrEmpty(format))
                return;

            int literalStart = 0;
            int i = 0;
            while (i < format.Length)
            {
                int end = i + 1;
                if (format[i] == '{')
                {
                    while (end < format.Length && char.IsDigit(format[end]))
                        end++;
                }

                int index;
                if (format[i] == '{' && end > i + 1 && end < format.Length && format[end] == '}'
                    && int.TryParse(format.Substring(i + 1, end - i - 1), NumberStyles.None, CultureInfo.InvariantCulture, out index))
                {
                    if (i > literalStart)
                        action(false, -1, format.Substring(literalStart, i - literalStart));
                    action(true, index, format.Substring(i, end - i + 1));
                    i = end + 1;
                    literalStart = i;
                }
                else
                {
                    i++;
                }
            }

            if (literalStart < format.Length)
                action(false, -1, format.Substring(literalStart));
        }

        /// <summary>
        /// Changes the letter case with the current culture's rules; Title capitalises the first
        /// letter of each word and leaves words written all in capitals as they are.
        /// </summary>
        public static string ApplyTextCase(string text, TextCases textCase)
        {
            if (string.IsNullOrEmpty(text))
                return text;

            var culture = CultureInfo.CurrentCulture;
            switch (textCase)
            {
                case TextCases.Upper:
                    return text.ToUpper(culture);
                case TextCases.Lower:
                    return text.ToLower(culture);
                case TextCases.Title:
                    return culture.TextInfo.ToTitleCase(text);
                default:
                    return text;
            }
        }
    }
}
