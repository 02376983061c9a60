using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace Ixtelin.WelmeVia
{
    public class OptionalModulesToVisibilityConverter: IMultiValueConverter
    {
        #region Overrides of IMultiValueConverter

        /// <summary>
        /// Visible only when the flag is true and at least one module is not hidden.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values.Length != 2)
            {
                // Any other number of bound values collapses the element.
                return Visibility.Collapsed;
            }

            // A value that is not a bool, such as an unset binding, counts as false.
            var showVisibility = values[0] is bool show && show;
            // Only an ObservableCollection of this exact element type is accepted; any other
            // collection collapses.
            var viewmodels = values[1] as ObservableCollection<ISoftwareModuleViewModel>;
            Visibility returnVisibility;

            if (viewmodels != null)
            {
                // We only want to show it if we have none "hidden" elements
                returnVisibility = viewmodels.Any(o => !o.SoftwareModule.IsHiddenModule) & showVisibility ? Visibility.Visible : Visibility.Collapsed;
            }
            else
            {
                returnVisibility = Visibility.Collapsed;
            }

            return returnVisibility;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
        #endregion
    }
}
