// Stand-in for the lighting editor's types that its device canvases (Taurus,
// Charlotte7) implement or call: the canvas interfaces, the effect base class, the
// presets, the editor settings and the region names.
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using Contract.Common;
using Contract.LightingEffects;
using Ixtelin.Synapse3.ButtonPresets;
using Ixtelin.Synapse3.Common;
using Ixtelin.Synapse3.PresetGroups;

namespace Ixtelin.Synapse3.ChromaStudio.ControlInterface
{
    /// <summary>What the editor asks of every device canvas.</summary>
    public interface ControlInterface
    {
        void UpdateDeviceDetails(DeviceInfo deviceInfo);
        void ResetCanvas();
        DeviceInfo ResetKeyboardControl();
        void SelectLED(double left, double top, Rect selectedArea);
        Path CheckClickedLED(double left, double top, Rect selectedArea);
        void HighlightSameEffectLED(Path selectedLED);
        void RemoveSelection();
        EffectPropertiesBase.EffectPropertiesBase getSelectedLEDEffect();
        DeviceInfo getSelectedLightZones(object appliedEffect);
        void UpdateEffectOnLightZone(SolidColorBrush effectColor, object appliedEffect);
        void AssignEffectToLED(KeyValuePair<Device, List<DeviceCell>> objSingleDevice, EffectRegion objRegion, EffectType objEffectType, Color defaultColor, object effectToBeApplied);
        void ClearEffects();
        void ResetCnavasDevicesOnChangeEffect(object effectToBeApplied, SolidColorBrush objBrush);
        void toggleHoverStyle(bool addStyle);
        PresetGroup getQuickSelection(DeviceInfo objDeviceInfo);
        PresetGroup getQuickSelection(DeviceInfo objDevice, List<int> connectedStrips);
        bool checkAllSelected(uint productId, Presets objPreset);
        void CheckPreset(Presets selectedPreset, PresetGroup selectedGroup, string presetName, bool isChecked);
        void CheckEverything(bool isChecked);
        List<DeviceLED> GetAllLEDs(DeviceInfo objDevice);
        void IntializeDevice<T>(int counter, T strip);
        void Rotate();
        DevPos GetPositioning();
        void SetPositioning(DevPos objPosition);
        List<object> GetProperties();
    }

    /// <summary>The pen and paint tools and undo/redo.</summary>
    public interface IControlInterface2
    {
        void SelectLEDForPenTool(double left, double top, Point selectedPoint);
        void SelectLEDForPaintTool(double left, double top, Point selectedPoint);
        void HighlightSameEffectLEDForPaintTool(Path selectedLED);
        void UndoRedoSelection(DeviceInfo objDevice, bool applySelection);
        DeviceInfo GetSelectedLEDs();
        void UpdateEffectOnLightZone_UndoRedo(DeviceInfo objDevice, SolidColorBrush effectColor, object appliedEffect);
        void updateStateOfLEDs_UndoRedo(DeviceInfo objDevice);
    }
}

namespace Ixtelin.Synapse3.ChromaStudio.LayoutInterface
{
    /// <summary>A canvas that draws several keyboard layouts.</summary>
    public interface LayoutInterface
    {
        void InitializeLayouts(DeviceInfo objDevice);
        Canvas GetCanvasBasedOnLayout(uint layout);
    }
}

namespace Ixtelin.Synapse3.EffectPropertiesBase
{
    /// <summary>Base of the editor's effects.</summary>
    public class EffectPropertiesBase
    {
        /// <summary>Same effect type with the same public property values.</summary>
        public virtual bool Compare(object other, bool flag)
        {
            if (other == null || other.GetType() != GetType())
            {
                return false;
            }
            return GetType().GetProperties().Where(p => p.CanRead && p.GetIndexParameters().Length == 0)
                            .All(p => Equals(p.GetValue(this), p.GetValue(other)));
        }

        public EffectPropertiesBase Copy()
        {
            return (EffectPropertiesBase)MemberwiseClone();
        }
    }
}

namespace Ixtelin.Synapse3.ChromaStudio.ChromaUtilities
{
    public static class ChromaUtilities
    {
        public static LedColor GetEmptyColor()
        {
            return new LedColor();
        }

        /// <summary>A copy of an effect, so that LEDs don't share one; other values as they are.</summary>
        public static object getDeepCopyProperties(object effect)
        {
            return (effect as EffectPropertiesBase.EffectPropertiesBase)?.Copy() ?? effect;
        }
    }
}

namespace Ixtelin.Synapse3.PreviewEffectUtilities
{
    public static class PreviewDelegate
    {
        /// <summary>Milliseconds between preview frames.</summary>
        public static int FrameTime { get; set; } = 50;
    }
}

namespace Ixtelin.Synapse3.CS.Common
{
    public static class ChromaSettings
    {
        /// <summary>When on, the live preview owns the LED colours.</summary>
        public static bool IsPreviewEnabled { get; set; }
    }

    public static class TopViewLoader
    {
        /// <summary>The layout whose drawing a layout uses; here each layout is its own.</summary>
        public static int GetCommonLayout(uint layout)
        {
            return (int)layout;
        }
    }

    // Region names, looked up through UtilityFunctions.GetLocalizedValue.
    public static class MouseRegionsTypes
    {
        public const string CHROMA_LOGO = "CHROMA_LOGO";
        public const string ENTIRE_TOP_PANEL = "ENTIRE_TOP_PANEL";
    }

    public static class NatalieRegionTypes
    {
        public const string DRIVER_REGION = "DRIVER_REGION";
        public const string DRIVER_FLAP = "DRIVER_FLAP";
    }

    public static class KeyboardRegionsTypes
    {
        public const string KEYBOARD_MAIN = "KEYBOARD_MAIN";
        public const string KEYBOARD_INSERT_HOME = "KEYBOARD_INSERT_HOME";
        public const string KEYBOARD_ARROW = "KEYBOARD_ARROW";
        public const string KEYBOARD_INDICATORS = "KEYBOARD_INDICATORS";
        public const string KEYBOARD_NUMPAD = "KEYBOARD_NUMPAD";
    }
}

namespace Ixtelin.Synapse3.ButtonPresets
{
    public class Presets
    {
        public string Name { get; set; }
        public bool IsSelected { get; set; }
        public List<DeviceLED> LEDs { get; set; } = new List<DeviceLED>();
    }
}

namespace Ixtelin.Synapse3.PresetGroups
{
    public class PresetGroup
    {
        public DeviceInfo PresetDevice { get; set; }
        public List<Presets> PresetsList { get; } = new List<Presets>();
    }
}
