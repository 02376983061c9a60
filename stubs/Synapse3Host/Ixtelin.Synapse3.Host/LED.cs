// Stand-in for the lighting editor's LED attached properties, which the canvases (Taurus, Charlotte7)
// read and write on their shapes and which their XAML sets on the placeholder LED shapes.
using System.Windows;

namespace Ixtelin.Synapse3.CustomProperties
{
    public static class LED
    {
        public static readonly DependencyProperty IsLEDProperty = Register("IsLED", typeof(bool), false);
        public static readonly DependencyProperty IsSelectedProperty = Register("IsSelected", typeof(bool), false);
        public static readonly DependencyProperty IsMapped = Register("IsMapped", typeof(bool), false);
        public static readonly DependencyProperty CTRl_Selected = Register("CTRl_Selected", typeof(bool), false);
        public static readonly DependencyProperty IsControlPressed = Register("IsControlPressed", typeof(bool), false);
        public static readonly DependencyProperty IsPartofSelection = Register("IsPartofSelection", typeof(bool), false);
        public static readonly DependencyProperty DefaultLEDMask = Register("DefaultLEDMask", typeof(bool), false);
        // -1 marks a shape that is no LED.
        public static readonly DependencyProperty TagNumber = Register("TagNumber", typeof(int), -1);
        public static readonly DependencyProperty Row = Register("Row", typeof(int), -1);
        public static readonly DependencyProperty Column = Register("Column", typeof(int), -1);
        // An empty string means "no effect"; otherwise an effect object.
        public static readonly DependencyProperty CurrentEffect = Register("CurrentEffect", typeof(object), string.Empty);
        public static readonly DependencyProperty ProductId = Register("ProductId", typeof(uint), 0u);
        public static readonly DependencyProperty EditionID = Register("EditionID", typeof(uint), 0u);
        public static readonly DependencyProperty ProductType = Register("ProductType", typeof(uint), 0u);
        public static readonly DependencyProperty ProductName = Register("ProductName", typeof(string), null);
        public static readonly DependencyProperty ProductHandle = Register("ProductHandle", typeof(uint), 0u);

        private static DependencyProperty Register(string name, System.Type type, object defaultValue)
        {
            return DependencyProperty.RegisterAttached(name, type, typeof(LED), new PropertyMetadata(defaultValue));
        }

        // Accessors for the properties the XAML sets.
        public static bool GetIsLED(DependencyObject d) { return (bool)d.GetValue(IsLEDProperty); }
        public static void SetIsLED(DependencyObject d, bool value) { d.SetValue(IsLEDProperty, value); }
        public static int GetTagNumber(DependencyObject d) { return (int)d.GetValue(TagNumber); }
        public static void SetTagNumber(DependencyObject d, int value) { d.SetValue(TagNumber, value); }
        public static int GetRow(DependencyObject d) { return (int)d.GetValue(Row); }
        public static void SetRow(DependencyObject d, int value) { d.SetValue(Row, value); }
        public static int GetColumn(DependencyObject d) { return (int)d.GetValue(Column); }
        public static void SetColumn(DependencyObject d, int value) { d.SetValue(Column, value); }
    }
}
