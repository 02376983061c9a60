// Stand-in for the host program's common types that the device plug-in (Ixtelin.Device.UI) and the
// lighting-editor canvases (Taurus, Charlotte7) are handed or call: device data, the application
// settings, the shared helper functions, the navigation history and the log.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Media;
using Ixtelin.Synapse3.Model;

namespace Ixtelin.Synapse3.Common
{
    public class DeviceInfo
    {
        public uint Product_ID { get; set; }
        public uint Edition_ID { get; set; }
        public uint Type { get; set; }
        public string Name { get; set; }
        public uint Handle { get; set; }
        public uint Layout { get; set; }
        public List<DeviceLED> LEDs { get; set; } = new List<DeviceLED>();
    }

    public class DeviceLED
    {
        public DeviceLED(int row, int column, object effect)
        {
            Row = row;
            Column = column;
            Effect = effect;
        }

        public DeviceLED(int row, int column, object effect, bool isSelected, bool isMapped)
            : this(row, column, effect)
        {
            IsSelected = isSelected;
            IsMapped = isMapped;
        }

        public int Row { get; set; }
        public int Column { get; set; }
        /// <summary>A colour or an effect object.</summary>
        public object Effect { get; set; }
        public bool IsSelected { get; set; }
        public bool IsMapped { get; set; }
    }

    /// <summary>A device's place on the editor's grid.</summary>
    public class DevPos
    {
        public int X { get; set; }
        public int Y { get; set; }
        public int Z { get; set; }
        public int Angle { get; set; }
        public int ParentProductID { get; set; }
        public int LocationID { get; set; }
    }

    public class ApplicationSetting
    {
        // Read both as the field and through GetApplicationSettingInstance, so it is set at once.
        public static ApplicationSetting _instance = new ApplicationSetting();

        public static ApplicationSetting GetApplicationSettingInstance()
        {
            return _instance;
        }

        public DeviceInfo CurrentDevice { get; set; }
        public string ActiveProfile { get; set; }
        public bool WindowsHighContrastTheme { get; set; }
    }

    /// <summary>What the host asks of a plug-in panel for back/forward navigation.</summary>
    public interface CommonNavigationalPropertiesInterface
    {
        int IsBackForward { get; set; }
        int SelectedTab { set; }
        string SelectedGrid { set; }
        bool IsMouseDown { get; set; }
        bool IsMouseUp { get; set; }
        bool IsFirstRun { get; set; }
    }

    public class UserNavigationHistory
    {
        private static readonly UserNavigationHistory instance = new UserNavigationHistory();

        public static UserNavigationHistory GetInstance()
        {
            return instance;
        }

        public bool IsHistoryUpdate { get; set; }
        internal List<UserNavigationModel> Entries { get; } = new List<UserNavigationModel>();
    }

    public static class UtilityFunctions
    {
        /// <summary>Raised by the host when the user changes the language.</summary>
        public static event Action LanguageChange;

        /// <summary>Menu name of each loaded plug-in, by its menu number; filled by the host.</summary>
        public static IDictionary<string, int> pluginListDictionary = new Dictionary<string, int>();

        /// <summary>
        /// Records a navigation step: -1 is an ordinary switch, which becomes the current entry;
        /// a back/forward step moves through entries already there, so nothing is added.
        /// </summary>
        public static void TraceAndUpdateUserNavigationHistory(UserNavigationModel model, int isBackForward)
        {
            var history = UserNavigationHistory.GetInstance();
            if (isBackForward == -1)
            {
                history.Entries.ForEach(e => e.IsCurrent = false);
                history.Entries.Add(model);
            }
        }

        public static Contract.Common.Device ConvertDevice(DeviceInfo device)
        {
            return new Contract.Common.Device { Product_ID = device.Product_ID };
        }

        /// <summary>A copy of the device without its LEDs.</summary>
        public static DeviceInfo ConvertToDeviceInfo(DeviceInfo device)
        {
            return new DeviceInfo
            {
                Product_ID = device.Product_ID,
                Edition_ID = device.Edition_ID,
                Type = device.Type,
                Name = device.Name,
                Handle = device.Handle,
                Layout = device.Layout
            };
        }

        public static Color ConvertStringToColor(string color)
        {
            return (Color)ColorConverter.ConvertFromString(color);
        }

        /// <summary>The application's string resource of that key, or the key itself.</summary>
        public static string GetLocalizedValue(string key)
        {
            return Application.Current?.TryFindResource(key) as string ?? key;
        }

        public static IEnumerable<T> FindVisualChildren<T>(DependencyObject parent) where T : DependencyObject
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                if (child is T found)
                {
                    yield return found;
                }
                foreach (var inner in FindVisualChildren<T>(child))
                {
                    yield return inner;
                }
            }
        }

        /// <summary>The nearest ancestor of type T, not the element itself.</summary>
        public static T FindParent<T>(DependencyObject child) where T : DependencyObject
        {
            var parent = VisualTreeHelper.GetParent(child);
            while (parent != null && !(parent is T))
            {
                parent = VisualTreeHelper.GetParent(parent);
            }
            return parent as T;
        }
    }
}

namespace Ixtelin.Synapse3.Model
{
    public class PluginModel
    {
        public string Name { get; set; }
    }

    public class UserNavigationModel
    {
        public string MenuItem { get; set; }
        public string SubMenuItem { get; set; }
        public int SubMenuItemIndex { get; set; }
        public bool IsCurrent { get; set; }
        public string DeviceName { get; set; }
        public Contract.Common.Device DeviceInfo { get; set; }
    }

    public class ProfileModel
    {
        public string DeviceProfile { get; set; }
    }
}

namespace Ixtelin.Synapse3.Logging
{
    public static class RzLogger
    {
        public static void WriteLine(string message)
        {
            Trace.WriteLine(message);
        }

        public static void WriteLogs(string message)
        {
            Trace.WriteLine(message);
        }
    }
}
