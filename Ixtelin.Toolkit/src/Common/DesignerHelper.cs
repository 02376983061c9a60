namespace Ixtelin.Toolkit.Common
{
    using System.ComponentModel;
    using System.Windows;

    /// <summary>
    /// Tells whether the code runs inside a XAML designer. The designer changes the default value
    /// of DesignerProperties.IsInDesignMode, which is read once and kept.
    /// </summary>
    public static class DesignerHelper
    {
        private static bool? _isDesignMode;

        public static bool IsDesignMode
        {
            get
            {
                if (!_isDesignMode.HasValue)
                {
                    _isDesignMode = (bool)DependencyPropertyDescriptor
                        .FromProperty(DesignerProperties.IsInDesignModeProperty, typeof(FrameworkElement))
                        .Metadata.DefaultValue;
                }
                return _isDesignMode.Value;
            }
        }
    }
}
