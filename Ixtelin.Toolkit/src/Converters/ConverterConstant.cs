/*
 * Defines the "inverse" keyword for converters. IsInverse is true only for a string equal to it
 * ignoring case, so null and non-string arguments give false.
 */
using System;

namespace Ixtelin.Toolkit.Converters
{
    public static class ConverterConstant
    {
        public const string Inverse = "inverse";

        public static bool IsInverse(object parameter)
        {
            if (!(parameter is string))
                return false;
            return string.Equals(Inverse, parameter as string, StringComparison.InvariantCultureIgnoreCase);
        }

    }
}
