using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Ixtelin.Synapse3.ChromaStudio.ControlInterface;
using Ixtelin.Synapse3.ButtonPresets;
using Ixtelin.Synapse3.Common;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using Ixtelin.Synapse3.CustomProperties;
using Ixtelin.Synapse3.ChromaStudio.ChromaUtilities;
using Ixtelin.Synapse3.PresetGroups;
using Contract.Common;
using Ixtelin.Synapse3.Logging;
using Ixtelin.Synapse3.CS.Common;
using Ixtelin.Synapse3.EffectPropertiesBase;
using Ixtelin.Synapse3.ChromaStudio.LayoutInterface;
using System.Threading;
using Contract.LightingEffectsLib;
using Ixtelin.Synapse3.PreviewEffectUtilities;
using System.Threading.Tasks;

namespace Ixtelin.Synapse3.ChromaStudio.Charlotte7
{
    /// <summary>
    /// Interaction logic for Charlotte7.xaml
    /// </summary>
    public partial class Charlotte7 : UserControl, ControlInterface.ControlInterface, LayoutInterface.LayoutInterface, IControlInterface2
    {
        #region "--------------------CLASS-VARIABLES--------------------"

        /// <summary>
        /// Reference specific to LightingsHub library
        /// </summary>
        private readonly LightingsHub _lightingClient;

        /// <summary>
        /// Device info variable, contains the details regarding the device it is associated with
        /// </summary>
        private DeviceInfo device;

        /// <summary>
        /// LEDs of the currently active layout
        /// </summary>
        IEnumerable<Path> allDeviceLED_LEDProperty = null;

        /// <summary>
        /// Currently active layout canvas
        /// </summary>
        Canvas Product_Charlotte7 = null;

        /// <summary>
        /// This control's token source. Each Loaded cancels the previous one and replaces it with a
        /// fresh source, and each Unloaded cancels it, disposes it and sets it to null. The frame
        /// loop stops when the token it was handed is cancelled.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();

        #endregion

        #region "--------------------CONSTRUCTOR--------------------"

        /// <summary>
        /// Constructor for backgrounds with single canvas against a single device
        /// </summary>
        /// <param name="deviceInfo">Contains the device details for the one to one - device-background mapping</param>
        public Charlotte7(DeviceInfo deviceInfo)
        {
            InitializeComponent();
            UpdateDeviceDetails(deviceInfo);
            _lightingClient = LightingsHub.Instance();
            Loaded += DeviceLoaded;
            Unloaded += DeviceUnloaded;
        }

        #endregion

        #region "--------------------GET-FRAME--------------------"

        private void DeviceUnloaded(object sender, RoutedEventArgs e)
        {
            if (_cancellationTokenSource != null)
            {
                _cancellationTokenSource.Cancel();
                _cancellationTokenSource.Dispose();
                _cancellationTokenSource = null;
            }
        }

        private void DeviceLoaded(object sender, RoutedEventArgs e)
        {
            try
            {
                _cancellationTokenSource?.Cancel();
                _cancellationTokenSource = new CancellationTokenSource();
                CancellationToken token = _cancellationTokenSource.Token;
                // The task only marshals the work back onto the dispatcher. Because the lambda is
                // async, Invoke returns at the first await, and the frame loop then runs on the UI
                // thread between awaits. That is required because it writes Fill and Opacity on
                // WPF elements.
                Task.Factory.StartNew(() =>
                {
                    // The loop watches the token of this load, taken before the work was queued, so
                    // an Unloaded before it runs stops it at once.
                    Dispatcher.Invoke(new Action(async () =>
                    {
                        //Continuous loop to get keyboard colors.
                        await GetFrame(token);
                    }));
                });
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Continuously reads the current lighting frame of the device and paints it onto the layout
        /// </summary>
        private async Task GetFrame(CancellationToken token)
        {
            // The loop has no natural end. It exits only when the token is cancelled or the device
            // is cleared, and each exit is checked once per frame before any device call.
            while (true)
            {
                if (token.IsCancellationRequested) { return; }

                if (device == null) { return; }

                // A null or empty reply from the lighting hub is not treated as an error. It is
                // replaced below by a blank frame.
                List<FramePixel> currentFrame = await _lightingClient.GetFrame(UtilityFunctions.ConvertDevice(device));

                // On an empty frame, every position listed by GetAllLEDs is painted with the empty
                // colour. The preview then clears instead of keeping the last colours.
                if (currentFrame == null || currentFrame.Any() == false)
                {
                    currentFrame = new List<FramePixel>();
                    GetAllLEDs(device).ForEach(x =>
                    {
                        currentFrame.Add(new FramePixel()
                        {
                            Color = ChromaUtilities.ChromaUtilities.GetEmptyColor(),
                            Col = x.Column,
                            Row = x.Row
                        });
                    });
                }

                // The canvas is looked up again on every frame, so a layout change on the device
                // takes effect on the next tick without restarting the loop.
                SetCanvasBasedOnDevice();
                foreach (var frame in currentFrame)
                {
                    // Only real LED paths are painted. Paths with TagNumber -1 are excluded, and
                    // so are non-LED (mask) paths. A pixel whose row and column match no path is
                    // skipped silently.
                    var currentLED = Product_Charlotte7.Children.OfType<Path>().FirstOrDefault(c => Convert.ToBoolean(c.GetValue(LED.IsLEDProperty)) && Convert.ToInt16(c.GetValue(LED.TagNumber)) != -1 && Convert.ToInt16(c.GetValue(LED.Row)) == frame.Row && Convert.ToInt16(c.GetValue(LED.Column)) == frame.Col);
                    if (currentLED != null)
                    {
                        SolidColorBrush objBrush = new SolidColorBrush();
                        objBrush.Color = Color.FromArgb(frame.Color.Alpha, frame.Color.Red, frame.Color.Green, frame.Color.Blue);
                        currentLED.Fill = objBrush;
                        // LED paths are drawn at half opacity. The same 0.5 is used for mapped
                        // LEDs elsewhere, so the live preview and assigned effects look alike.
                        currentLED.Opacity = 0.5;
                    }
                }

                // PreviewDelegate.FrameTime sets the polling rate. Each iteration costs one device
                // read plus a scan of the canvas for every pixel.
                await Task.Delay(PreviewDelegate.FrameTime);
            }
        }

        #endregion

        #region "--------------------ABSTRACT-METHODS-AND-ASSOCIATED-METHODS--------------------"

        /// <summary>
        /// Use this method to load a layout based on the device
        /// NOTE: Layout is loaded without any color information.
        /// </summary>
        private void SetCanvasBasedOnDevice()
        {
            // Several layout IDs share one drawn canvas. The ID is reduced to its common parent
            // layout, and the canvas named "Product_Charlotte7_" plus that number is used.
            int parentLayout = TopViewLoader.GetCommonLayout(device.Layout);
            Product_Charlotte7 = UtilityFunctions.FindVisualChildren<Canvas>(stkCanvasContainer).Where(p => p.Name == "Product_Charlotte7_" + parentLayout).FirstOrDefault();
            // If no canvas exists for the parent layout, layout 1 is the fallback. As long as the
            // XAML keeps Product_Charlotte7_1, this field is never left null here.
            if(Product_Charlotte7 == null)
            {
                Product_Charlotte7 = UtilityFunctions.FindVisualChildren<Canvas>(stkCanvasContainer).Where(p => p.Name == "Product_Charlotte7_1").FirstOrDefault();
            }
            // The legend text is chosen by the device's own layout number, not the parent layout.
            // Text_8 can therefore show over the layout-1 canvas. A missing Text_ path is ignored.
            Path txt = UtilityFunctions.FindVisualChildren<Path>(stkCanvasContainer).Where(p => p.Name == string.Format("Text_{0}", device.Layout)).FirstOrDefault();

            if (txt != null)
            {
                txt.Visibility = Visibility.Visible;
            }

            // The device attached properties are copied onto whichever canvas became active, so
            // code reading them from the canvas sees the right product.
            SetLayoutDeviceDetails();
        }

        /// <summary>
        /// Use this method to load a layout based on the passed layout-ID
        /// NOTE: Layout is loaded without any color information.
        /// </summary>
        /// <param name="layout">Defines layout number based on the Topview.xml under the device directory</param>
        /// <returns>Canvas: If layout exists, the method returns a valid canvas. Else it returns a null instance</returns>
        public Canvas GetCanvasBasedOnLayout(uint layout)
        {
            // This follows the same reduce-and-fallback rule as SetCanvasBasedOnDevice but does
            // not change the active canvas or any visibility.
            int parentLayout = TopViewLoader.GetCommonLayout(layout);
            Canvas layoutElement = UtilityFunctions.FindVisualChildren<Canvas>(stkCanvasContainer).Where(p => p.Name == "Product_Charlotte7_" + parentLayout.ToString()).FirstOrDefault();
            if(layoutElement == null)
            {
                layoutElement = UtilityFunctions.FindVisualChildren<Canvas>(stkCanvasContainer).Where(p => p.Name == "Product_Charlotte7_1").FirstOrDefault();
            }
            return layoutElement;
        }

        /// <summary>
        /// Assigns Effect that is currently choosed to be assigned to Keyboard LED, based on KeyCode receieved 
        /// from Keyboard Hook translation process i.e. ListenKeyboardHook via ControlInterface
        /// </summary>
        /// <param name="objSingleDevice">Device Type and Device Cell which holds Rows and Column against which effect to be assigned</param>
        /// <param name="objRegion">Region of Effect to be applied onto Keyboard LED's - contains list of colors to be applied onto</param>
        /// <param name="objEffectType">Effect Type of Effect being choosed to be applied.</param>
        /// <param name="defaultColor">Default User choosed color, if custom effect is choosed but no color is specified,
        ///                             i.e. Blank or NULL</param>
        public void AssignEffectToLED(KeyValuePair<Device, List<DeviceCell>> objSingleDevice, EffectRegion objRegion, EffectType objEffectType, Color defaultColor, object effectToBeApplied)
        {
            // Calls for other products are ignored, so one assignment can be broadcast to every
            // device control.
            if (this.device.Product_ID == objSingleDevice.Key.Product_ID)
            {
                // Cells are matched by row and column, and TagNumber -1 paths are excluded. Both
                // masks and LEDs at a matched cell are visited: masks take the first branch, LEDs
                // the second.
                foreach (Path currentLED in Product_Charlotte7.Children.OfType<Path>().Where(p => objSingleDevice.Value.Any(q => q.Row == Convert.ToInt32(p.GetValue(LED.Row)) && q.Col == Convert.ToInt32(p.GetValue(LED.Column))) && Convert.ToInt32(p.GetValue(LED.TagNumber)) != -1))
                {
                    // Masks only receive a fill and the effect copy. They are never marked mapped
                    // and their Z-order is not changed.
                    if (Convert.ToBoolean(currentLED.GetValue(LED.IsLEDProperty)) == false)          //Mask
                    {
                        // With any colours present, a blank first colour falls back to Colors[1],
                        // or to transparent when it is the only colour.
                        if (objRegion.Colors.Count > 0)
                        {
                            if (objEffectType == EffectType.STATIC || objEffectType == EffectType.RANDOM_COLOR_PULSE)
                            {
                                if (objRegion.RandomColor == true)
                                {
                                    // While preview is enabled, no branch writes a fill; the live
                                    // frame loop owns the colours. The effect is still recorded on
                                    // the path after the branch.
                                    if(!ChromaSettings.IsPreviewEnabled)
                                    {
                                        // A random-colour region has no single colour to show, so
                                        // a fixed marker colour is painted instead.
                                        currentLED.Fill = new SolidColorBrush(UtilityFunctions.ConvertStringToColor("#00ff00"));
                                    }
                                }
                                else if (objRegion.Colors[0].IsBlank == false)
                                {
                                    if (!ChromaSettings.IsPreviewEnabled)
                                    {
                                        currentLED.Fill = new SolidColorBrush(Color.FromRgb(objRegion.Colors[0].Red, objRegion.Colors[0].Green, objRegion.Colors[0].Blue));
                                    }
                                }
                                else
                                {
                                    if (!ChromaSettings.IsPreviewEnabled)
                                    {
                                        currentLED.Fill = new SolidColorBrush(objRegion.Colors.Count > 1 ? Color.FromRgb(objRegion.Colors[1].Red, objRegion.Colors[1].Green, objRegion.Colors[1].Blue) : Colors.Transparent);
                                    }
                                }
                            }
                            else
                            {
                                // For other effect types, a blank first colour means "no colour",
                                // and the mask is made transparent rather than taking the second
                                // entry.
                                if (objRegion.Colors[0].IsBlank == true)
                                {
                                    if (!ChromaSettings.IsPreviewEnabled)
                                    {
                                        currentLED.Fill = new System.Windows.Media.SolidColorBrush(Colors.Transparent);
                                    }
                                }
                                else
                                {
                                    if (!ChromaSettings.IsPreviewEnabled)
                                    {
                                        currentLED.Fill = new SolidColorBrush(Color.FromRgb(objRegion.Colors[0].Red, objRegion.Colors[0].Green, objRegion.Colors[0].Blue));
                                    }
                                }
                            }
                        }
                        else if (objEffectType == EffectType.CUSTOM)
                        {
                            if (!ChromaSettings.IsPreviewEnabled)
                            {
                                currentLED.Fill = new SolidColorBrush(defaultColor);
                            }
                        }
                        else if (objEffectType == EffectType.RANDOM_COLOR_PULSE)
                        {
                            if (objRegion.RandomColor == true)
                            {
                                if (!ChromaSettings.IsPreviewEnabled)
                                {
                                    currentLED.Fill = new SolidColorBrush(UtilityFunctions.ConvertStringToColor("#00ff00"));
                                }
                            }
                        }
                        else
                        {
                            if (!ChromaSettings.IsPreviewEnabled)
                            {
                                currentLED.Fill = new SolidColorBrush(UtilityFunctions.ConvertStringToColor("#474747"));
                            }
                        }

                        // A deep copy is stored so that later edits to the caller's effect object
                        // do not change what this key remembers.
                        currentLED.SetValue(LED.CurrentEffect, ChromaUtilities.ChromaUtilities.getDeepCopyProperties(effectToBeApplied));
                    }
                    else        //LED
                    {
                        // Mapped LEDs sit at Z-index 1: above unmapped ones (0) and below selected
                        // ones (2). The selection methods restore this order when deselecting.
                        currentLED.SetValue(LED.IsMapped, true);
                        Panel.SetZIndex(currentLED, 1);
                        currentLED.SetValue(LED.CurrentEffect, ChromaUtilities.ChromaUtilities.getDeepCopyProperties(effectToBeApplied));
                        currentLED.Opacity = 0.5;

                        if (objRegion.Colors.Count > 0)
                        {
                            // Breathing uses the first non-blank of its two colours. It goes
                            // transparent when both are blank, or when its only colour is blank.
                            if (objEffectType == EffectType.BREATHING)
                            {
                                if (objRegion.Colors[0].IsBlank)
                                {
                                    if (objRegion.Colors.Count == 1 || objRegion.Colors[1].IsBlank)
                                    {
                                        if (!ChromaSettings.IsPreviewEnabled)
                                        {
                                            currentLED.Fill = new SolidColorBrush(Colors.Transparent);
                                        }
                                    }
                                    else
                                    {
                                        if (!ChromaSettings.IsPreviewEnabled)
                                        {
                                            currentLED.Fill = new SolidColorBrush(Color.FromRgb(objRegion.Colors[1].Red, objRegion.Colors[1].Green, objRegion.Colors[1].Blue));
                                        }
                                    }
                                }
                                else
                                {
                                    if (!ChromaSettings.IsPreviewEnabled)
                                    {
                                        currentLED.Fill = new SolidColorBrush(Color.FromRgb(objRegion.Colors[0].Red, objRegion.Colors[0].Green, objRegion.Colors[0].Blue));
                                    }
                                }
                            }
                            else if (objEffectType == EffectType.STATIC || objEffectType == EffectType.RANDOM_COLOR_PULSE)
                            {
                                if (objRegion.RandomColor == true)
                                {
                                    if (!ChromaSettings.IsPreviewEnabled)
                                    {
                                        currentLED.Fill = new SolidColorBrush(UtilityFunctions.ConvertStringToColor("#00ff00"));
                                    }
                                }
                                else if (objRegion.Colors[0].IsBlank == false)
                                {
                                    if (!ChromaSettings.IsPreviewEnabled)
                                    {
                                        currentLED.Fill = new SolidColorBrush(Color.FromRgb(objRegion.Colors[0].Red, objRegion.Colors[0].Green, objRegion.Colors[0].Blue));
                                    }
                                }
                                else
                                {
                                    if (!ChromaSettings.IsPreviewEnabled)
                                    {
                                        currentLED.Fill = new SolidColorBrush(objRegion.Colors.Count > 1 ? Color.FromRgb(objRegion.Colors[1].Red, objRegion.Colors[1].Green, objRegion.Colors[1].Blue) : Colors.Transparent);
                                    }
                                }
                            }
                            else
                            {
                                // A blank first colour means "no colour", as for masks.
                                if (objRegion.Colors[0].IsBlank == true)
                                {
                                    if (!ChromaSettings.IsPreviewEnabled)
                                    {
                                        currentLED.Fill = new SolidColorBrush(Colors.Transparent);
                                    }
                                }
                                else if (!ChromaSettings.IsPreviewEnabled)
                                {
                                    currentLED.Fill = new SolidColorBrush(Color.FromRgb(objRegion.Colors[0].Red, objRegion.Colors[0].Green, objRegion.Colors[0].Blue));
                                }
                            }
                        }
                        else if (objEffectType == EffectType.STATIC || objEffectType == EffectType.RANDOM_COLOR_PULSE)
                        {
                            if (objRegion.RandomColor == true)
                            {
                                if (!ChromaSettings.IsPreviewEnabled)
                                {
                                    currentLED.Fill = new SolidColorBrush(UtilityFunctions.ConvertStringToColor("#00ff00"));
                                }
                            }
                        }
                        else
                        {
                            // Remaining effects without colours take the caller's default colour,
                            // as the custom branch does for masks.
                            if (!ChromaSettings.IsPreviewEnabled)
                            {
                                currentLED.Fill = new SolidColorBrush(defaultColor);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Checks if all LEDs are selected within the preset passed
        /// </summary>
        /// <param name="objPreset">Preset whose all objects to be checked if all are selected or not</param>
        /// <returns>Returns true or false : Status of LED selection within preset</returns>
        public bool checkAllSelected(uint productId, Presets objPreset)
        {
            // For another product, true is returned so this device never counts as unselected when
            // results from several devices are combined.
            if (device.Product_ID != productId)
            {
                return true;
            }

            // The preset name is compared with the upper-cased localised name, because the presets
            // built in getQuickSelection are named in upper case.
            if (objPreset.Name == UtilityFunctions.GetLocalizedValue(MouseRegionsTypes.ENTIRE_TOP_PANEL).ToUpper())
            {
                // For the whole-panel preset, every LED must be selected, including TagNumber -1
                // LEDs. The check stops at the first unselected one.
                IEnumerable<Path> allDeviceLED = Product_Charlotte7.Children.OfType<Path>().Where(p => Convert.ToBoolean(p.GetValue(LED.IsLEDProperty)));
                if (allDeviceLED != null)
                {
                    foreach (Path p in allDeviceLED)
                    {
                        if (Convert.ToBoolean(p.GetValue(LED.IsSelectedProperty)) == false)
                        {
                            return false;
                        }
                    }
                }
            }

            // Preset cells with no LED on this canvas are skipped, not counted as unselected. An
            // empty preset therefore reports true.
            foreach (DeviceLED objLED in objPreset.LEDs)
            {
                var presetLED = Product_Charlotte7.Children.OfType<Path>().FirstOrDefault(p => Convert.ToInt16(p.GetValue(LED.Row)) == objLED.Row && Convert.ToInt16(p.GetValue(LED.Column)) == objLED.Column && Convert.ToBoolean(p.GetValue(LED.IsLEDProperty)));
                if (presetLED != null)
                {
                    if (Convert.ToBoolean(presetLED.GetValue(LED.IsSelectedProperty)) == false)
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Method to get LED clicked on that is present at Left, Top location
        /// </summary>
        /// <param name="left">Left of Device on screen</param>
        /// <param name="top">Top of Devic on screen</param>
        /// <param name="selectedArea">Rectangle on screen which collects information about clicked position</param>
        /// <returns>Path: Path object of LED Path LED obj is 
        ///              NULL if no LED is got at the specified click point passed
        /// </returns>
        public Path CheckClickedLED(double left, double top, Rect selectedArea)
        {
            // The LEDs are queried fresh from the active canvas, so this works even before
            // InitializeLayouts has filled the field allDeviceLED_LEDProperty.
            var layoutLEDs = Product_Charlotte7.Children.OfType<Path>().Where(c => Convert.ToBoolean(c.GetValue(LED.IsLEDProperty)));
            Path selectedLED = null;

            foreach (Path itemLED in layoutLEDs)
            {
                // The LED bounds are moved into screen space by adding the device's offset to the
                // LED's canvas position. For example, a device left of 200 and an LED left of 35
                // give 235.
                var ledLeft = left + Canvas.GetLeft(itemLED);
                var ledTop = top + Canvas.GetTop(itemLED);

                var ledRect = new Rect(ledLeft, ledTop, itemLED.Width, itemLED.Height);
                // Either test counts as a hit: touching counts, and so does a selection area lying
                // wholly inside the LED. Only the first LED in child order is returned.
                if (selectedArea.IntersectsWith(ledRect) || ledRect.Contains(selectedArea))
                {
                    selectedLED = itemLED;
                    break;
                }
            }

            return selectedLED;
        }

        /// <summary>
        /// Clears effects on the screen based on current selection
        /// </summary>
        public void ClearEffects()
        {
            // Only selected paths are cleared, masks included. The effect is reset to the
            // empty-string marker that the rest of this class treats as "no effect".
            Product_Charlotte7.Children.OfType<Path>().ToList().ForEach(c =>
            {
                if (Convert.ToBoolean(c.GetValue(LED.IsSelectedProperty)))
                {
                    c.SetValue(LED.CurrentEffect, string.Empty);
                    c.SetValue(LED.IsSelectedProperty, false);
                    c.SetValue(LED.IsMapped, false);
                    if (!ChromaSettings.IsPreviewEnabled)
                    {
                        c.Fill = new SolidColorBrush(Colors.Transparent);
                    }
                    // Cleared paths stay at half opacity here, unlike ResetCanvas, which restores
                    // full opacity.
                    c.Opacity = 0.5;
                }
            });
        }

        /// <summary>
        /// Checks if quick selection is allowed for the particular layout or not
        /// </summary>
        /// <param name="objDeviceInfo">Device info of the current device selected</param>
        /// <returns>
        /// return quick selection for a particular layout
        /// Null if Quick selection not allowed
        /// </returns>
        public PresetGroup getQuickSelection(DeviceInfo objDeviceInfo)
        {
            // For another product, null is returned, so that device offers no quick-selection
            // group.
            if (objDeviceInfo.Product_ID != device.Product_ID)
            {
                return null;
            }
            var presetDevice = UtilityFunctions.ConvertToDeviceInfo(device);
            // The device name comes from an application resource keyed as "productId_editionId". A
            // missing resource leaves the name null because of the ?. chain.
            presetDevice.Name = System.Windows.Application.Current.TryFindResource(String.Format("{0}_{1}", objDeviceInfo.Product_ID, objDeviceInfo.Edition_ID))?.ToString().ToUpper();
            PresetGroup presetGroup = new PresetGroup() { PresetDevice = presetDevice };
            // No cells are added to this preset, so it currently selects nothing.
            Presets LeftPanel = new Presets()
            {
                Name = UtilityFunctions.GetLocalizedValue(KeyboardRegionsTypes.KEYBOARD_MAIN).ToUpper(),
                IsSelected = false,
                LEDs = new List<DeviceLED>()
            };

            // The variable names differ from the localised region names they carry. The cells
            // added below are what each preset selects.
            Presets ArrowKeys = new Presets
            {
                Name = UtilityFunctions.GetLocalizedValue(KeyboardRegionsTypes.KEYBOARD_INSERT_HOME).ToUpper(),
                IsSelected = false,
                LEDs = new List<DeviceLED>()
            };

            Presets RightPanel = new Presets
            {
                Name = UtilityFunctions.GetLocalizedValue(KeyboardRegionsTypes.KEYBOARD_ARROW).ToUpper(),
                IsSelected = false,
                LEDs = new List<DeviceLED>()
            };

            Presets Indicator = new Presets()
            {
                Name = UtilityFunctions.GetLocalizedValue(KeyboardRegionsTypes.KEYBOARD_INDICATORS).ToUpper(),
                IsSelected = false,
                LEDs = new List<DeviceLED>()
            };

            Presets NumPad = new Presets
            {
                Name = UtilityFunctions.GetLocalizedValue(KeyboardRegionsTypes.KEYBOARD_NUMPAD).ToUpper(),
                IsSelected = false,
                LEDs = new List<DeviceLED>()
            };

            //Attaching Arrow Keys
            ArrowKeys.LEDs.Add(new DeviceLED(2, 2, Colors.Transparent));
            ArrowKeys.LEDs.Add(new DeviceLED(3, 1, Colors.Transparent));
            ArrowKeys.LEDs.Add(new DeviceLED(3, 2, Colors.Transparent));
            ArrowKeys.LEDs.Add(new DeviceLED(3, 3, Colors.Transparent));

            //Attaching Navigation Panel
            RightPanel.LEDs.Add(new DeviceLED(5, 12, Colors.Transparent));
            RightPanel.LEDs.Add(new DeviceLED(6, 13, Colors.Transparent));
            RightPanel.LEDs.Add(new DeviceLED(5, 14, Colors.Transparent));
            RightPanel.LEDs.Add(new DeviceLED(5, 13, Colors.Transparent));

            //Attaching Indicator
            Indicator.LEDs.Add(new DeviceLED(1, 1, Colors.Transparent));
            Indicator.LEDs.Add(new DeviceLED(1, 2, Colors.Transparent));
            Indicator.LEDs.Add(new DeviceLED(1, 3, Colors.Transparent));
            Indicator.LEDs.Add(new DeviceLED(1, 4, Colors.Transparent));
            Indicator.LEDs.Add(new DeviceLED(1, 5, Colors.Transparent));
            Indicator.LEDs.Add(new DeviceLED(1, 6, Colors.Transparent));
            Indicator.LEDs.Add(new DeviceLED(1, 7, Colors.Transparent));
            Indicator.LEDs.Add(new DeviceLED(1, 8, Colors.Transparent));
            Indicator.LEDs.Add(new DeviceLED(1, 9, Colors.Transparent));
            Indicator.LEDs.Add(new DeviceLED(1, 10, Colors.Transparent));

            //Attach Numpad
            NumPad.LEDs.Add(new DeviceLED(0, 1, Colors.Transparent));
            NumPad.LEDs.Add(new DeviceLED(0, 2, Colors.Transparent));
            NumPad.LEDs.Add(new DeviceLED(0, 3, Colors.Transparent));
            NumPad.LEDs.Add(new DeviceLED(0, 4, Colors.Transparent));
            NumPad.LEDs.Add(new DeviceLED(0, 5, Colors.Transparent));
            NumPad.LEDs.Add(new DeviceLED(0, 6, Colors.Transparent));
            NumPad.LEDs.Add(new DeviceLED(0, 7, Colors.Transparent));
            NumPad.LEDs.Add(new DeviceLED(0, 8, Colors.Transparent));
            NumPad.LEDs.Add(new DeviceLED(0, 9, Colors.Transparent));
            NumPad.LEDs.Add(new DeviceLED(0, 10, Colors.Transparent));
            NumPad.LEDs.Add(new DeviceLED(0, 11, Colors.Transparent));
            NumPad.LEDs.Add(new DeviceLED(0, 12, Colors.Transparent));

            // The presets are added in this order, which is the order the UI lists them in.
            presetGroup.PresetsList.Add(LeftPanel);
            presetGroup.PresetsList.Add(ArrowKeys);
            presetGroup.PresetsList.Add(RightPanel);
            presetGroup.PresetsList.Add(Indicator);
            presetGroup.PresetsList.Add(NumPad);

            return presetGroup;
        }

        /// <summary>
        /// Gets effect applied to the LED. Useful when selecting a LED of Background directly.
        /// </summary>
        /// <returns>
        /// EffectPropertiesBase effect if applies, Null if no effect currently present on the LED selected.
        /// </returns>
        public EffectPropertiesBase.EffectPropertiesBase getSelectedLEDEffect()
        {
            // Only the first selected path's effect is reported. When several are selected with
            // different effects, the result depends on canvas child order.
            var selectedLEDList = Product_Charlotte7.Children.OfType<Path>().ToList()
                    .FindAll(p => Convert.ToBoolean(p.GetValue(LED.IsSelectedProperty)));
            if (selectedLEDList.Count() > 0)
            {
                // The empty-string marker means "no effect". Any other value is cast to
                // EffectPropertiesBase, so only those types or the marker may be stored in
                // CurrentEffect.
                if (selectedLEDList[0].GetValue(LED.CurrentEffect).ToString() != string.Empty)
                {
                    return (EffectPropertiesBase.EffectPropertiesBase)selectedLEDList[0].GetValue(LED.CurrentEffect);
                }
            }
            return null;
        }

        /// <summary>
        /// Highlights all LED's that contain same effect as the selectedLED
        /// </summary>
        /// <param name="selectedLED">LED against whom the effect parameters need to be matched.
        ///                         based on the current effect, LEDs will be highlighted.</param>
        public void HighlightSameEffectLED(Path selectedLED)
        {
            // This adds to the current selection and never deselects. An LED is added when it
            // holds a real effect that Compare reports as equal to the given LED's effect.
            Product_Charlotte7.Children.OfType<Path>().Where(z => Convert.ToInt16(z.GetValue(LED.TagNumber)) != -1 && Convert.ToBoolean(z.GetValue(LED.IsLEDProperty))).ToList()
            .ForEach(c =>
            {
                // The type test runs first, so the empty-string marker is never cast.
                if ((c.GetValue(LED.CurrentEffect).GetType() != typeof(string) && c.GetValue(LED.CurrentEffect).ToString() != string.Empty) && ((EffectPropertiesBase.EffectPropertiesBase)c.GetValue(LED.CurrentEffect)).Compare(selectedLED.GetValue(LED.CurrentEffect), false))
                {
                    c.SetValue(LED.IsSelectedProperty, true);
                }
            });
        }

        /// <summary>
        /// Checks entire device, finds out all LEDs that are selected and highlights them & also sets the property: IsSelected = true so that new 
        /// selection process can be initialized.
        /// </summary>
        public void RemoveSelection()
        {
            var filteredLEDs = Product_Charlotte7.Children.OfType<Path>().Where(z => Convert.ToInt16(z.GetValue(LED.TagNumber)) != -1 && Convert.ToBoolean(z.GetValue(LED.IsLEDProperty)));
            // Holding Ctrl keeps the selection, so a Ctrl-click extends it instead of replacing
            // it.
            bool CTRLDown = Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl);
            filteredLEDs.ToList()
            .ForEach(c =>
            {
                if (CTRLDown == false && Convert.ToBoolean(c.GetValue(LED.IsSelectedProperty)))
                {
                    c.SetValue(LED.IsSelectedProperty, false);
                }
            });
        }

        /// <summary>
        /// Method to reset the Canvas of any effect, colors etc to the default initial state
        /// </summary>
        public void ResetCanvas()
        {
            // This needs a current device in the application settings; the reset is logged before
            // anything changes.
            RzLogger.WriteLogs("Device Name: " + ApplicationSetting.GetApplicationSettingInstance().CurrentDevice.Name + Environment.NewLine + "Operation: Resetting Chroma Studio Canvas");
            // Masks are reset too, since the filter is only TagNumber, and everything returns to
            // full opacity. This is a full reset, unlike ClearEffects.
            Product_Charlotte7.Children.OfType<Path>().Where(z => Convert.ToInt16(z.GetValue(LED.TagNumber)) != -1).ToList()
            .ForEach(c =>
            {
                c.SetValue(LED.CurrentEffect, string.Empty);
                c.SetValue(LED.IsSelectedProperty, false);
                c.SetValue(LED.IsMapped, false);
                if (!ChromaSettings.IsPreviewEnabled)
                {
                    c.Fill = new SolidColorBrush(Colors.Transparent);
                }
                c.Opacity = 1;
            });

        }

        /// <summary>
        /// Method to reset canvas when effect changes to reflect the same on all devices canvases
        /// </summary>
        /// <param name="objBrush">Color to be applied onto the canvas</param>
        public void ResetCnavasDevicesOnChangeEffect(object effectToBeApplied, SolidColorBrush objBrush)
        {
            // Only paths already carrying an effect are changed. Each receives its own deep copy
            // of the new effect, so all assigned keys follow the change.
            Product_Charlotte7.Children.OfType<Path>().Where(z => Convert.ToInt16(z.GetValue(LED.TagNumber)) != -1 && z.GetValue(LED.CurrentEffect) != null).ToList()
            .ForEach(c =>
            {
                if (c.GetValue(LED.CurrentEffect).ToString() != string.Empty)
                {
                    c.SetValue(LED.CurrentEffect, ChromaUtilities.ChromaUtilities.getDeepCopyProperties(effectToBeApplied));
                    if (!ChromaSettings.IsPreviewEnabled)
                    {
                        c.Fill = objBrush;
                    }
                    c.Opacity = 0.5;
                    // Changed paths are raised to the selected layer (Z-index 2) even though their
                    // selection flag is left as it is.
                    Panel.SetZIndex(c, 2);
                }
            });
        }

        /// <summary>
        /// Checks for LEDs collection on mouse up - selected device LEDs and highlights them as selected - IsSelected
        /// </summary>
        /// <param name="left">Left of the device on screen</param>
        /// <param name="top">Top of the device on screen</param>
        /// <param name="selectedArea">the area of selection on screen</param>
        public void SelectLED(double left, double top, Rect selectedArea)
        {
            // This uses the cached LED query, so InitializeLayouts must have run first.
            foreach (var itemLED in allDeviceLED_LEDProperty)
            {
                var ledLeft = left + Canvas.GetLeft(itemLED);
                var ledTop = top + Canvas.GetTop(itemLED);

                var ledRect = new Rect(ledLeft, ledTop, itemLED.Width, itemLED.Height);
                if (selectedArea.IntersectsWith(ledRect) || ledRect.Contains(selectedArea))
                {
                    // With Ctrl held, each LED toggles at most once per drag. IsPartofSelection
                    // marks LEDs already toggled, and ResetKeyboardControl clears it when the
                    // gesture ends.
                    if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                    {
                        //CTRL is down
                        if (!Convert.ToBoolean(itemLED.GetValue(LED.IsPartofSelection)))
                        {

                            if (Convert.ToBoolean(itemLED.GetValue(LED.IsSelectedProperty)))
                            {
                                itemLED.SetValue(LED.IsSelectedProperty, false);
                                if (Convert.ToBoolean(itemLED.GetValue(LED.IsMapped)))
                                {
                                    Panel.SetZIndex(itemLED, 1);
                                }
                                else
                                {
                                    Panel.SetZIndex(itemLED, 0);
                                }
                            }
                            else
                            {
                                itemLED.SetValue(LED.IsSelectedProperty, true);
                                Panel.SetZIndex(itemLED, 2);
                            }
                            itemLED.SetValue(LED.IsPartofSelection, true);
                        }
                    }
                    else
                    {
                        //CTRL is up
                        itemLED.SetValue(LED.IsSelectedProperty, true);
                        // Without Ctrl, the drag area replaces the selection. Hits are selected
                        // here, and everything else is cleared in the branch below.
                        Panel.SetZIndex(itemLED, 2);
                    }
                }
                else
                {
                    //Remove previous selection
                    if (Keyboard.IsKeyDown(Key.LeftCtrl) == false && Keyboard.IsKeyDown(Key.RightCtrl) == false)
                    {
                        //ctrl up and not part of previous selection
                        itemLED.SetValue(LED.IsSelectedProperty, false);
                        if (Convert.ToBoolean(itemLED.GetValue(LED.IsMapped)))
                        {
                            Panel.SetZIndex(itemLED, 1);
                        }
                        else
                        {
                            Panel.SetZIndex(itemLED, 0);
                        }
                    }
                    else
                    {
                        // With Ctrl held, an LED toggled earlier in this drag but now outside the
                        // area is toggled back to its state before the drag and unmarked.
                        if (Convert.ToBoolean(itemLED.GetValue(LED.IsPartofSelection)))
                        {
                            itemLED.SetValue(LED.IsSelectedProperty, !Convert.ToBoolean(itemLED.GetValue(LED.IsSelectedProperty)));
                            if (Convert.ToBoolean(itemLED.GetValue(LED.IsSelectedProperty)))
                            {
                                Panel.SetZIndex(itemLED, 2);
                            }
                            else if (Convert.ToBoolean(itemLED.GetValue(LED.IsMapped)))
                            {
                                Panel.SetZIndex(itemLED, 1);
                            }
                            else
                            {
                                Panel.SetZIndex(itemLED, 0);
                            }
                            itemLED.SetValue(LED.IsPartofSelection, false);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Method: used to select LED on the screen
        /// </summary>
        /// <param name="left">contains the position left of the parent window</param>
        /// <param name="top">contains the position top of the parent window</param>
        /// <param name="selectedPoint"></param>
        public void SelectLEDForPenTool(double left, double top, Point selectedPoint)
        {
            // The pen selects only the LED under the point and clears all others. Its hit test is
            // point-in-rectangle, not area intersection.
            foreach (var objPath in allDeviceLED_LEDProperty)
            {
                var ledLeft = left + Canvas.GetLeft(objPath);
                var ledTop = top + Canvas.GetTop(objPath);

                var ledRect = new Rect(ledLeft, ledTop, objPath.Width, objPath.Height);
                if (ledRect.Contains(selectedPoint))
                {
                    // The pen sets IsControlPressed to false on the hit LED, leaving that flag
                    // cleared for whatever reads it.
                    objPath.SetValue(LED.IsControlPressed, false);
                    objPath.SetValue(LED.IsSelectedProperty, true);
                    Panel.SetZIndex(objPath, 2);
                }
                else
                {
                    objPath.SetValue(LED.IsSelectedProperty, false);
                    if (Convert.ToBoolean(objPath.GetValue(LED.IsMapped)))
                    {
                        Panel.SetZIndex(objPath, 1);
                    }
                    else
                    {
                        Panel.SetZIndex(objPath, 0);
                    }
                }
            }
        }

        /// <summary>
        /// Method: used to select LED on the screen
        /// </summary>
        /// <param name="left">contains the position left of the parent window</param>
        /// <param name="top">contains the position top of the parent window</param>
        /// <param name="selectedPoint"></param>
        public void SelectLEDForPaintTool(double left, double top, Point selectedPoint)
        {
            // The paint tool selects by effect. A click on an LED selects every LED sharing that
            // LED's effect, and a click on empty space selects the whole device.
            bool bolFound = false;

            foreach (var objPath in allDeviceLED_LEDProperty)
            {
                var ledLeft = left + Canvas.GetLeft(objPath);
                var ledTop = top + Canvas.GetTop(objPath);

                var ledRect = new Rect(ledLeft, ledTop, objPath.Width, objPath.Height);
                if (ledRect.Contains(selectedPoint))
                {
                    // RemoveSelection keeps the old selection while Ctrl is held, so painting with
                    // Ctrl adds to it.
                    RemoveSelection();
                    HighlightSameEffectLEDForPaintTool(objPath);
                    bolFound = true;
                }
            }

            if (!bolFound)
            {
                // The working area is the control's own screen rectangle, built from the same
                // offset and its rendered size.
                var workingArea = new Rect(left, top, this.ActualWidth, this.ActualHeight);
                RemoveSelection();
                // A device placed inside another device's placement canvas selects everything only
                // when the point falls inside its own area. A top-level device does so on any
                // miss. This expects the parent to be a Canvas.
                if (!((Canvas)this.Parent).Name.StartsWith("cnvChildPlacement_") || workingArea.Contains(selectedPoint))
                {
                    SelectAllLEDs();
                }
            }
        }

        /// <summary>
        /// Highlight ALL the LEDs containing the device to the screen
        /// </summary>
        private void SelectAllLEDs()
        {
            // Every LED in the cached query is selected and raised; masks and TagNumber -1 paths
            // are not included.
            foreach (var itemLED in allDeviceLED_LEDProperty)
            {
                itemLED.SetValue(LED.IsSelectedProperty, true);
                Panel.SetZIndex(itemLED, 2);
            }
        }

        /// <summary>
        /// Checks for all LEDs that has same effect as of the current LED, selects them
        /// </summary>
        /// <param name="selectedLED">LED to check against</param>
        public void HighlightSameEffectLEDForPaintTool(Path selectedLED)
        {
            allDeviceLED_LEDProperty.ToList()
                .ForEach(c =>
                {
                    // If the clicked LED has a real effect, LEDs with an equal effect are
                    // selected. If it has none, every LED with no effect is selected, so paint
                    // fills the unassigned keys.
                    if ((selectedLED.GetValue(LED.CurrentEffect).GetType() != typeof(string) && selectedLED.GetValue(LED.CurrentEffect).ToString() != string.Empty))
                    {
                        if ((c.GetValue(LED.CurrentEffect).GetType() != typeof(string) && c.GetValue(LED.CurrentEffect).ToString() != string.Empty) && ((EffectPropertiesBase.EffectPropertiesBase)c.GetValue(LED.CurrentEffect)).Compare(selectedLED.GetValue(LED.CurrentEffect), false))
                        {
                            c.SetValue(LED.IsSelectedProperty, true);
                        }
                        else
                        {
                            //Blank so ignoring
                        }
                    }
                    else if ((c.GetValue(LED.CurrentEffect).GetType() == typeof(string) && c.GetValue(LED.CurrentEffect).ToString() == string.Empty))
                    {
                        c.SetValue(LED.IsSelectedProperty, true);
                    }
                });
        }

        /// <summary>
        /// Method to toggle the hover style for an entire Device - Background
        /// </summary>
        /// <param name="addStyle">Add hover style while mouse over or remove when out.</param>
        public void toggleHoverStyle(bool addStyle)
        {
            // Only LEDs that are selected or mapped get the hover mask, so unassigned keys look
            // unchanged on hover.
            var objLEDs = Product_Charlotte7.Children.OfType<Path>().Where(z => Convert.ToInt16(z.GetValue(LED.TagNumber)) != -1 && Convert.ToBoolean(z.GetValue(LED.IsLEDProperty)) && (Convert.ToBoolean(z.GetValue(LED.IsSelectedProperty)) || Convert.ToBoolean(z.GetValue(LED.IsMapped))));
            // The first Rectangle on the canvas is treated as the background; InitializeLayouts
            // adds it.
            Rectangle backgroundObj = Product_Charlotte7.Children.OfType<Rectangle>().FirstOrDefault();
            if (addStyle)
            {
                // The hover style resource is looked up by this exact key, and FindResource throws
                // if it is not found.
                var style = FindResource("RectangleMosuseOver") as Style;
                if (style != null && backgroundObj != null)
                {
                    backgroundObj.Style = style;
                }
                objLEDs.ToList().ForEach(c =>
                {
                    c.SetValue(LED.DefaultLEDMask, true);
                });
            }
            else
            {
                if (backgroundObj != null)
                {
                    backgroundObj.Style = null;
                }
                objLEDs.ToList().ForEach(c =>
                {
                    c.SetValue(LED.DefaultLEDMask, false);
                });
            }
        }

        /// <summary>
        /// This method is triggered when ever the apply effect triggers/used for and individual backgrounds, since the logic requires the backgrounds devices that has the
        /// effect to have info what effect has been applied to it in order to detect what devices can be mapped, to when the same effect is selected for another device.
        /// </summary>
        /// <param name="effectColor">Color collection to be applied onto the UI</param>
        /// <param name="appliedEffect">Effect applied, to be saved against the LED as current Effect</param>
        public void UpdateEffectOnLightZone(SolidColorBrush effectColor, object appliedEffect)
        {
            // The effect is applied to the currently selected LEDs. Each one is marked mapped,
            // given its own effect copy and kept on the selected layer.
            foreach (var objSingleLED in allDeviceLED_LEDProperty)
            {
                if (Convert.ToBoolean(objSingleLED.GetValue(LED.IsSelectedProperty)))
                {
                    objSingleLED.SetValue(LED.IsMapped, true);
                    objSingleLED.SetValue(LED.CurrentEffect, ChromaUtilities.ChromaUtilities.getDeepCopyProperties(appliedEffect));
                    if (!ChromaSettings.IsPreviewEnabled)
                    {
                        objSingleLED.Fill = effectColor;
                    }
                    objSingleLED.Opacity = 0.5;
                    Panel.SetZIndex(objSingleLED, 2);
                }
            }
        }

        /// <summary>
        /// Method to check or uncheck presets for checkboxes or presets applied to the opposite backgrounds
        /// </summary>
        /// <param name="selectedPreset">Preset selected which contains the logic to select or deselect the LEDs</param>
        /// <param name="presetName">Name of the preset to be selected or deselected</param>
        /// <param name="isChecked">State to be set to select or deselect</param>
        public void CheckPreset(Presets selectedPreset, PresetGroup selectedGroup, string presetName, bool isChecked)
        {
            // Presets for another product are ignored.
            if (selectedGroup.PresetDevice.Product_ID != device.Product_ID)
            {
                return;
            }
            else
            {
                if (isChecked == true)
                {
                    // Named presets only add their own LEDs. The whole-panel preset selects every
                    // LED and ticks all other presets.
                    if (presetName != UtilityFunctions.GetLocalizedValue(MouseRegionsTypes.ENTIRE_TOP_PANEL).ToUpper())
                    {
                        Product_Charlotte7.Children.OfType<Path>().Where(p => selectedPreset.LEDs.Any(q => q.Row == Convert.ToInt32(p.GetValue(LED.Row)) && q.Column == Convert.ToInt32(p.GetValue(LED.Column))) && Convert.ToInt32(p.GetValue(LED.TagNumber)) != -1).ToList().ForEach(p =>
                        {
                            if (Convert.ToBoolean(p.GetValue(LED.IsLEDProperty)))
                            {
                                p.SetValue(LED.IsSelectedProperty, true);
                            }
                        });
                        // The loop returns as soon as any other named preset is not ticked. When
                        // all are ticked it finishes without changing anything.
                        foreach (Presets objPreset in selectedGroup.PresetsList)
                        {
                            if (objPreset.Name != UtilityFunctions.GetLocalizedValue(MouseRegionsTypes.ENTIRE_TOP_PANEL).ToUpper() && objPreset.Name != presetName)
                            {
                                if (!objPreset.IsSelected)
                                {
                                    return;
                                }
                            }
                        }
                    }
                    else
                    {
                        Product_Charlotte7.Children.OfType<Path>().Where(z => Convert.ToInt16(z.GetValue(LED.TagNumber)) != -1 && Convert.ToBoolean(z.GetValue(LED.IsLEDProperty))).ToList()
                       .ForEach(c => { c.SetValue(LED.IsSelectedProperty, true); });
                        foreach (Presets objPreset in selectedGroup.PresetsList)
                        {
                            if (objPreset.Name != UtilityFunctions.GetLocalizedValue(MouseRegionsTypes.ENTIRE_TOP_PANEL).ToUpper())
                            {
                                objPreset.IsSelected = true;
                            }
                        }
                    }
                }
                else
                {
                    // Set the checkbox to unchecked
                    if (presetName != UtilityFunctions.GetLocalizedValue(MouseRegionsTypes.ENTIRE_TOP_PANEL).ToUpper())
                    {
                        // Unticking one named preset also unticks the whole-panel preset, since
                        // the panel is no longer fully selected.
                        Product_Charlotte7.Children.OfType<Path>().Where(p => selectedPreset.LEDs.Any(q => q.Row == Convert.ToInt32(p.GetValue(LED.Row)) && q.Column == Convert.ToInt32(p.GetValue(LED.Column))) && Convert.ToInt32(p.GetValue(LED.TagNumber)) != -1).ToList().ForEach(p =>
                        {
                            if (Convert.ToBoolean(p.GetValue(LED.IsLEDProperty)))
                            {
                                p.SetValue(LED.IsSelectedProperty, false);
                            }
                        });

                        foreach (Presets objPreset in selectedGroup.PresetsList)
                        {
                            if (objPreset.Name == UtilityFunctions.GetLocalizedValue(MouseRegionsTypes.ENTIRE_TOP_PANEL).ToUpper())
                            {
                                objPreset.IsSelected = false;
                            }
                        }
                    }
                    else
                    {
                        // Unticking the whole panel clears every LED and every named preset.
                        Product_Charlotte7.Children.OfType<Path>().Where(z => Convert.ToInt16(z.GetValue(LED.TagNumber)) != -1 && Convert.ToBoolean(z.GetValue(LED.IsLEDProperty))).ToList()
                       .ForEach(c => { c.SetValue(LED.IsSelectedProperty, false); });
                        foreach (Presets objPreset in selectedGroup.PresetsList)
                        {
                            if (objPreset.Name != UtilityFunctions.GetLocalizedValue(MouseRegionsTypes.ENTIRE_TOP_PANEL).ToUpper())
                            {
                                objPreset.IsSelected = false;
                            }
                        }
                    }
                }

            }

        }


        /// <summary>
        /// Method to check or uncheck everything
        /// </summary>
        /// <param name="isChecked">State to be set to select or deselect</param>
        public void CheckEverything(bool isChecked)
        {
            // The flag is applied inverted: true deselects every LED and false selects every one.
            // Callers pass the state as it was before the toggle.
            var objLEDs = Product_Charlotte7.Children.OfType<Path>().Where(p => Convert.ToInt16(p.GetValue(LED.TagNumber)) != -1 && Convert.ToBoolean(p.GetValue(LED.IsLEDProperty)));
            if (isChecked)
            {
                objLEDs.ToList().ForEach(p => p.SetValue(LED.IsSelectedProperty, false));
            }
            else
            {
                objLEDs.ToList().ForEach(p => p.SetValue(LED.IsSelectedProperty, true));
            }
        }

        /// <summary>
        /// Method to set all LEDs to be selected upon load - used in case of static or selected effect
        /// </summary>
        /// <returns></returns>
        public List<DeviceLED> GetAllLEDs(DeviceInfo objDevice)
        {
            // This is the fixed LED grid for this model, listed by row and column. It has 89
            // cells: rows 0 to 4 have 15 each, row 5 has 13 with no 5,5 or 5,7, and row 6 has only
            // 6,13. The blank-frame fallback in GetFrame uses this list, so it must match the
            // drawn LEDs.
            var DeviceLEDList = new List<DeviceLED>();

            //Add all LEDs within the list
            DeviceLEDList.Add(new DeviceLED(0, 0, Colors.Transparent));
            DeviceLEDList.Add(new DeviceLED(0, 1, Colors.Transparent));
            DeviceLEDList.Add(new DeviceLED(0, 2, Colors.Transparent));
            DeviceLEDList.Add(new DeviceLED(0, 3, Colors.Transparent));
            DeviceLEDList.Add(new DeviceLED(0, 4, Colors.Transparent));
            DeviceLEDList.Add(new DeviceLED(0, 5, Colors.Transparent));
            DeviceLEDList.Add(new DeviceLED(0, 6, Colors.Transparent));
            DeviceLEDList.Add(new DeviceLED(0, 7, Colors.Transparent));
            DeviceLEDList.Add(new DeviceLED(0, 8, Colors.Transparent));
            DeviceLEDList.Add(new DeviceLED(0, 9, Colors.Transparent));
            DeviceLEDList.Add(new DeviceLED(0, 10, Colors.Transparent));
            DeviceLEDList.Add(new DeviceLED(0, 11, Colors.Transparent));
            DeviceLEDList.Add(new DeviceLED(0, 12, Colors.Transparent));
            DeviceLEDList.Add(new DeviceLED(0, 13, Colors.Transparent));
            DeviceLEDList.Add(new DeviceLED(0, 14, Colors.Transparent));

            DeviceLEDList.Add(new DeviceLED(1, 0, Colors.Transparent));
            DeviceLEDList.Add(new DeviceLED(1, 1, Colors.Transparent));
            DeviceLEDList.Add(new DeviceLED(1, 2, Colors.Transparent));
            DeviceLEDList.Add(new DeviceLED(1, 3, Colors.Transparent));
            DeviceLEDList.Add(new DeviceLED(1, 4, Colors.Transparent));
            DeviceLEDList.Add(new DeviceLED(1, 5, Colors.Transparent));
            DeviceLEDList.Add(new DeviceLED(1, 6, Colors.Transparent));
            DeviceLEDList.Add(new DeviceLED(1, 7, Colors.Transparent));
            DeviceLEDList.Add(new DeviceLED(1, 8, Colors.Transparent));
            DeviceLEDList.Add(new DeviceLED(1, 9, Colors.Transparent));
            DeviceLEDList.Add(new DeviceLED(1, 10, Colors.Transparent));
            DeviceLEDList.Add(new DeviceLED(1, 11, Colors.Transparent));
            DeviceLEDList.Add(new DeviceLED(1, 12, Colors.Transparent));
            DeviceLEDList.Add(new DeviceLED(1, 13, Colors.Transparent));
            DeviceLEDList.Add(new DeviceLED(1, 14, Colors.Transparent));

            DeviceLEDList.Add(new DeviceLED(2, 0, Colors.Transparent));
            DeviceLEDList.Add(new DeviceLED(2, 1, Colors.Transparent));
            DeviceLEDList.Add(new DeviceLED(2, 2, Colors.Transparent));
            DeviceLEDList.Add(new DeviceLED(2, 3, Colors.Transparent));
            DeviceLEDList.Add(new DeviceLED(2, 4, Colors.Transparent));
            DeviceLEDList.Add(new DeviceLED(2, 5, Colors.Transparent));
            DeviceLEDList.Add(new DeviceLED(2, 6, Colors.Transparent));
            DeviceLEDList.Add(new DeviceLED(2, 7, Colors.Transparent));
            DeviceLEDList.Add(new DeviceLED(2, 8, Colors.Transparent));
            DeviceLEDList.Add(new DeviceLED(2, 9, Colors.Transparent));
            DeviceLEDList.Add(new DeviceLED(2, 10, Colors.Transparent));
            DeviceLEDList.Add(new DeviceLED(2, 11, Colors.Transparent));
            DeviceLEDList.Add(new DeviceLED(2, 12, Colors.Transparent));
            DeviceLEDList.Add(new DeviceLED(2, 13, Colors.Transparent));
            DeviceLEDList.Add(new DeviceLED(2, 14, Colors.Transparent));

            DeviceLEDList.Add(new DeviceLED(3, 0, Colors.Transparent));
            DeviceLEDList.Add(new DeviceLED(3, 1, Colors.Transparent));
            DeviceLEDList.Add(new DeviceLED(3, 2, Colors.Transparent));
            DeviceLEDList.Add(new DeviceLED(3, 3, Colors.Transparent));
            DeviceLEDList.Add(new DeviceLED(3, 4, Colors.Transparent));
            DeviceLEDList.Add(new DeviceLED(3, 5, Colors.Transparent));
            DeviceLEDList.Add(new DeviceLED(3, 6, Colors.Transparent));
            DeviceLEDList.Add(new DeviceLED(3, 7, Colors.Transparent));
            DeviceLEDList.Add(new DeviceLED(3, 8, Colors.Transparent));
            DeviceLEDList.Add(new DeviceLED(3, 9, Colors.Transparent));
            DeviceLEDList.Add(new DeviceLED(3, 10, Colors.Transparent));
            DeviceLEDList.Add(new DeviceLED(3, 11, Colors.Transparent));
            DeviceLEDList.Add(new DeviceLED(3, 12, Colors.Transparent));
            DeviceLEDList.Add(new DeviceLED(3, 13, Colors.Transparent));
            DeviceLEDList.Add(new DeviceLED(3, 14, Colors.Transparent));

            DeviceLEDList.Add(new DeviceLED(4, 0, Colors.Transparent));
            DeviceLEDList.Add(new DeviceLED(4, 1, Colors.Transparent));
            DeviceLEDList.Add(new DeviceLED(4, 2, Colors.Transparent));
            DeviceLEDList.Add(new DeviceLED(4, 3, Colors.Transparent));
            DeviceLEDList.Add(new DeviceLED(4, 4, Colors.Transparent));
            DeviceLEDList.Add(new DeviceLED(4, 5, Colors.Transparent));
            DeviceLEDList.Add(new DeviceLED(4, 6, Colors.Transparent));
            DeviceLEDList.Add(new DeviceLED(4, 7, Colors.Transparent));
            DeviceLEDList.Add(new DeviceLED(4, 8, Colors.Transparent));
            DeviceLEDList.Add(new DeviceLED(4, 9, Colors.Transparent));
            DeviceLEDList.Add(new DeviceLED(4, 10, Colors.Transparent));
            DeviceLEDList.Add(new DeviceLED(4, 11, Colors.Transparent));
            DeviceLEDList.Add(new DeviceLED(4, 12, Colors.Transparent));
            DeviceLEDList.Add(new DeviceLED(4, 13, Colors.Transparent));
            DeviceLEDList.Add(new DeviceLED(4, 14, Colors.Transparent));

            DeviceLEDList.Add(new DeviceLED(5, 0, Colors.Transparent));
            DeviceLEDList.Add(new DeviceLED(5, 1, Colors.Transparent));
            DeviceLEDList.Add(new DeviceLED(5, 2, Colors.Transparent));
            DeviceLEDList.Add(new DeviceLED(5, 3, Colors.Transparent));
            DeviceLEDList.Add(new DeviceLED(5, 4, Colors.Transparent));
            DeviceLEDList.Add(new DeviceLED(5, 6, Colors.Transparent));
            DeviceLEDList.Add(new DeviceLED(5, 8, Colors.Transparent));
            DeviceLEDList.Add(new DeviceLED(5, 9, Colors.Transparent));
            DeviceLEDList.Add(new DeviceLED(5, 10, Colors.Transparent));
            DeviceLEDList.Add(new DeviceLED(5, 11, Colors.Transparent));
            DeviceLEDList.Add(new DeviceLED(5, 12, Colors.Transparent));
            DeviceLEDList.Add(new DeviceLED(5, 13, Colors.Transparent));
            DeviceLEDList.Add(new DeviceLED(5, 14, Colors.Transparent));

            DeviceLEDList.Add(new DeviceLED(6, 13, Colors.Transparent));
            return DeviceLEDList;
        }

        #endregion

        #region "--------------------IMPLEMENTED-LAYOUT-INTERFACE-METHODS--------------------"

        /// <summary>
        /// Used to modify the device layout when required.
        /// </summary>
        /// <param name="counter">Number to be used for identification within the respective device - strip number</param>
        /// <param name="strip">The segement/strip to be added to a single device and display the visuals</param>
        public void IntializeDevice<T>(int counter, T strip)
        {

        }

        /// <summary>
        /// used to get the quick selection enabled for a particular layout out of the devices in the list provided
        /// </summary>
        /// <param name="objDevice">The device on which the quick selection is based</param>
        /// <param name="connectedStrips">The list of strips to check which edition strip to be used</param>
        /// <returns>Preset Group containing the quick selection</returns>
        public PresetGroup getQuickSelection(DeviceInfo objDevice, List<int> connectedStrips)
        {
            // Strip-based quick selection does not apply to this device, so no group is offered.
            return null;
        }

        /// <summary>
        /// Used to rotate the device on user request
        /// </summary>
        public void Rotate()
        {

        }

        /// <summary>
        /// Used to get the positional data for the
        /// </summary>
        /// <returns>Device position structure containing details for position and mounting detail</returns>
        public DevPos GetPositioning()
        {
            DevPos currentPos = new DevPos();
            // The control is expected to sit directly on a Canvas. A device inside another
            // device's placement canvas is positioned relative to that device.
            Canvas parentCanvas = this.Parent as Canvas;
            if (parentCanvas.Name.StartsWith("cnvChildPlacement_"))
            {
                UserControl objParent = UtilityFunctions.FindParent<UserControl>(this);
                // The position is in grid cells of 40 pixels, truncated by integer division. For
                // example, a parent left of 200 plus a child left of 120 gives 320 / 40 = 8.
                currentPos.X = (Convert.ToInt16(Canvas.GetLeft(objParent)) + Convert.ToInt16(Canvas.GetLeft(this))) / 40;
                // The child is shifted by half the width difference between the outer canvas and
                // the placement canvas, plus 2 cells. For example, widths 1000 and 600 give (500 −
                // 300) / 40 + 2 = 7.
                currentPos.X += Convert.ToInt16(Convert.ToInt16(((Canvas)parentCanvas.Parent).Width / 2 - Convert.ToInt16(parentCanvas.Width / 2)) / 40) + 2;
                currentPos.Y = (Convert.ToInt16(Canvas.GetTop(objParent)) + Convert.ToInt16(Canvas.GetTop(parentCanvas))) / 40;
                // The same fixed 2-cell offset is added vertically.
                currentPos.Y += 2;
                // Z 1 marks a device mounted on another device, and Z 0 marks a top-level one. The
                // parent's product ID is read from the enclosing user control.
                currentPos.Z = 1;
                currentPos.Angle = 0;
                currentPos.ParentProductID = Convert.ToInt32(objParent.GetValue(LED.ProductId));
                // The location ID is the last character of the placement canvas name parsed as a
                // number. For example, "cnvChildPlacement_3" gives 3. Only the final digit is
                // read, so a name ending in "12" yields 2.
                currentPos.LocationID = Convert.ToInt32(parentCanvas?.Name.Substring(parentCanvas.Name.Length - 1));
            }
            else
            {
                // A top-level device maps pixels straight to cells. For example, left 360 gives X
                // 9.
                currentPos.X = Convert.ToInt16(Canvas.GetLeft(this)) / 40;
                currentPos.Y = Convert.ToInt16(Canvas.GetTop(this)) / 40;
                currentPos.Z = 0;
                currentPos.Angle = 0;
            }
            return currentPos;
        }

        /// <summary>
        /// Used to set the positional data
        /// </summary>
        /// <param name="objPosition">Device position structure containing details for position and mounting detail</param>
        public void SetPositioning(DevPos objPosition)
        {
            // This is the inverse of GetPositioning for a top-level device: cells times 40 give
            // pixels. The offsets used for child placement are not reversed here.
            SetValue(Canvas.LeftProperty, (objPosition.X * 40d));
            SetValue(Canvas.TopProperty, (objPosition.Y * 40d));
        }

        /// <summary>
        /// Used to return back all the utilities required to construct the user profiles information
        /// </summary>
        /// <returns>Returns a generic list containing the list of items</returns>
        public List<object> GetProperties()
        {
            return new List<object>();
        }

        #endregion

        #region "-------------------UTILITES-------------------"


        /// <summary>
        /// Initializes layout to be highlighted
        /// </summary>
        /// <param name="objDevice">The device for which the layout has to be defined</param>
        public void InitializeLayouts(DeviceInfo objDevice)
        {
            // Requests for other products are ignored.
            if (objDevice.Product_ID != device.Product_ID)
            {
                return;
            }

            // All layout canvases and legend texts are hidden first, so only the canvas chosen for
            // this device becomes visible.
            RemoveLayout();
            SetCanvasBasedOnDevice();
            Product_Charlotte7.Visibility = Visibility.Visible;
            // This query is lazy and is re-run on every enumeration, so it follows later changes
            // to the LED flags. It stays null until this method runs, and the selection methods
            // depend on it.
            allDeviceLED_LEDProperty = Product_Charlotte7.Children.OfType<Path>().Where(c => Convert.ToBoolean(c.GetValue(LED.IsLEDProperty)) && !(Convert.ToInt16(c.GetValue(LED.TagNumber)) == -1));
            // The shared background rectangle is a resource instance, and an element may have only
            // one parent. It is detached from its current canvas before being added here.
            Rectangle background = (Rectangle)TryFindResource("backgroundPathCharlotte4");
            if (background != null)
            {
                Canvas backgroundParent = VisualTreeHelper.GetParent(background) as Canvas;
                if (backgroundParent != null)
                {
                    backgroundParent.Children.Remove(background);
                }
                Product_Charlotte7.Children.Add(background);
            }
        }

        /// <summary>
        /// Removes the layout to be highlighted
        /// </summary>
        private void RemoveLayout()
        {
            // Any canvas whose name starts with "Product_Charlotte7_" is hidden. New layout
            // canvases need to follow that prefix.
            IEnumerable<Canvas> arrCanvas = UtilityFunctions.FindVisualChildren<Canvas>(stkCanvasContainer).Where(p => p.Name.StartsWith("Product_Charlotte7_"));
            if (arrCanvas.Count() > 0)
            {
                foreach (Canvas objCanvas in arrCanvas)
                {
                    objCanvas.Visibility = Visibility.Collapsed;
                }
            }

            IEnumerable<Path> arrText = UtilityFunctions.FindVisualChildren<Path>(stkCanvasContainer).Where(p => p.Name.StartsWith("Text_"));
            if (arrText != null && arrText.Count() > 0)
            {
                foreach (Path objPath in arrText)
                {
                    objPath.Visibility = Visibility.Collapsed;
                }
            }
        }

        #endregion

        #region "--------------------CROSSCHECK-IMPLEMENTATION-METHODS--------------------"

        /// <summary>
        /// Removes selection if control Down is false and check all LEDs
        /// </summary>
        /// <returns>
        /// Device info structure containing information for selection detail/NULL or no selection/ Null and Device.LEDs List(0) if INVALID device has been selected
        /// </returns>
        DeviceInfo ControlInterface.ControlInterface.ResetKeyboardControl()
        {
            // The end of a keyboard or drag gesture clears the once-per-drag toggle marker used by
            // SelectLED. Null is always returned.
            Product_Charlotte7.Children.OfType<Path>().ToList().ForEach(c =>
            {
                c.SetValue(LED.IsPartofSelection, false);
            });
            return null;
        }

        /// <summary>
        /// This method is used to perform the undo/redo operations directly on the selection
        /// </summary>
        /// <param name="objDevice">Corresponding device object for the type of LED being worked upon - Bulk Process</param>
        /// <param name="applySelection">Used to apply new selection on a background - continuous flow of operation</param>
        public void UndoRedoSelection(DeviceInfo objDevice, bool applySelection)
        {

        }

        /// <summary>
        /// Gets selected LEDs to maintain as a snapshot logic as selected LEDs
        /// </summary>
        /// <returns>Device object updated with all the selected LEDs information, or null if nothing is selected</returns>
        public DeviceInfo GetSelectedLEDs()
        {
            DeviceInfo objDevice = null;
            // Only selected LEDs are captured, with their current effects. Null means nothing was
            // selected.
            var selectedLEDs = allDeviceLED_LEDProperty.Where(p => Convert.ToBoolean(p.GetValue(LED.IsSelectedProperty)));
            if (selectedLEDs.Count() > 0)
            {
                objDevice = UtilityFunctions.ConvertToDeviceInfo(device);
                foreach (var objSingleLED in allDeviceLED_LEDProperty.Where(c => Convert.ToBoolean(c.GetValue(LED.IsSelectedProperty))))
                {
                    // A direct int cast is used here, so LED.Row and LED.Column must hold boxed
                    // ints for this to succeed.
                    objDevice.LEDs.Add(new DeviceLED((int)objSingleLED.GetValue(LED.Row), (int)objSingleLED.GetValue(LED.Column), objSingleLED.GetValue(LED.CurrentEffect)));
                }
            }
            return objDevice;
        }

        /// <summary>
        /// This method is triggered when ever the apply effect triggers/used for the UNDO/REDO of effects
        /// </summary>
        /// <param name="objDevice">UNDO/REDO's DeviceInfo</param>
        /// <param name="effectColor">Color collection to be applied onto the UI</param>
        /// <param name="appliedEffect">Effect applied, to be saved against the LED as current Effect</param>
        public void UpdateEffectOnLightZone_UndoRedo(DeviceInfo objDevice, SolidColorBrush effectColor, object appliedEffect)
        {
            foreach (var objLED in objDevice.LEDs)
            {
                // Entries for cells this layout does not draw are skipped.
                var objPath = allDeviceLED_LEDProperty.Where(p => Convert.ToInt16(p.GetValue(LED.Row)) == objLED.Row && Convert.ToInt16(p.GetValue(LED.Column)) == objLED.Column).FirstOrDefault();
                if (objPath != null)
                {
                    // A mask is linked to its LED by an equal TagNumber. The LED's state is
                    // restored only when such a mask exists, and the colour goes onto the mask,
                    // not the LED.
                    var objMask = Product_Charlotte7.Children.OfType<Path>().Where(c => c.GetValue(LED.TagNumber).Equals(objPath.GetValue(LED.TagNumber)) && (Convert.ToBoolean(c.GetValue(LED.IsLEDProperty)) == false)).FirstOrDefault();
                    if (objMask != null)
                    {
                        if (!ChromaSettings.IsPreviewEnabled)
                        {
                            objMask.Fill = effectColor;
                        }
                        objPath.SetValue(LED.IsSelectedProperty, true);
                        objPath.SetValue(LED.IsMapped, true);
                        objPath.SetValue(LED.CurrentEffect, ChromaUtilities.ChromaUtilities.getDeepCopyProperties(appliedEffect));
                        Panel.SetZIndex(objPath, 2);
                    }
                }
            }
        }

        /// <summary>
        /// Used to get all the selected light zones, which will be selected when the effect is applied
        /// </summary>
        /// <returns>Device information containing light zone</returns>
        public DeviceInfo getSelectedLightZones(object appliedEffect)
        {
            DeviceInfo objDevice = null;
            // Mapped LEDs are included even when unselected, so the snapshot also covers keys that
            // already carry an effect.
            var selectedLEDs = Product_Charlotte7.Children.OfType<Path>().Where(c => (Convert.ToBoolean(c.GetValue(LED.IsSelectedProperty))) || Convert.ToBoolean(c.GetValue(LED.IsMapped)));
            if (selectedLEDs.Count() > 0)
            {
                objDevice = UtilityFunctions.ConvertToDeviceInfo(device);
                foreach (Path objSingleLED in selectedLEDs)
                {
                    // Selected LEDs are recorded with the effect being applied. Mapped but
                    // unselected ones keep their existing effect.
                    if (Convert.ToBoolean(objSingleLED.GetValue(LED.IsSelectedProperty)))
                    {
                        objDevice.LEDs.Add(new DeviceLED((int)objSingleLED.GetValue(LED.Row), (int)objSingleLED.GetValue(LED.Column), appliedEffect, Convert.ToBoolean(objSingleLED.GetValue(LED.IsSelectedProperty)), Convert.ToBoolean(objSingleLED.GetValue(LED.IsMapped))));
                    }
                    else
                    {
                        objDevice.LEDs.Add(new DeviceLED((int)objSingleLED.GetValue(LED.Row), (int)objSingleLED.GetValue(LED.Column), objSingleLED.GetValue(LED.CurrentEffect), Convert.ToBoolean(objSingleLED.GetValue(LED.IsSelectedProperty)), Convert.ToBoolean(objSingleLED.GetValue(LED.IsMapped))));
                    }
                }
            }
            return objDevice;
        }

        /// <summary>
        /// Updates information of the LED's from those passed in the respective device object 
        /// and applies it directly to the UI
        /// </summary>
        /// <param name="objDevice">Device to pull information from for the LEDs</param>
        public void updateStateOfLEDs_UndoRedo(DeviceInfo objDevice)
        {
            foreach (DeviceLED objLED in objDevice.LEDs)
            {
                Path objPath = allDeviceLED_LEDProperty.Where(p => Convert.ToInt16(p.GetValue(LED.Row)) == objLED.Row && Convert.ToInt16(p.GetValue(LED.Column)) == objLED.Column).FirstOrDefault();
                if (objPath != null)
                {
                    // The Z-index is set for mapped first and then for selected, so a key that is
                    // both ends up on the selected layer (2). Unmapped, unselected keys keep their
                    // current Z-index and opacity.
                    if (objLED.IsMapped)
                    {
                        Panel.SetZIndex(objPath, 1);
                        objPath.Opacity = 0.5;
                    }
                    if (objLED.IsSelected)
                    {
                        Panel.SetZIndex(objPath, 2);
                    }
                    objPath.SetValue(LED.IsMapped, objLED.IsMapped);
                    objPath.SetValue(LED.IsSelectedProperty, objLED.IsSelected);
                }
            }
        }

        #endregion

        #region "--------------------HELPER-FUNCTIONS--------------------"

        /// <summary>
        /// Method used to set device details from the details provided to the device object so that that based on these details, 
        /// further processing can be made possible.
        /// </summary>
        /// <param name="deviceInfo">Device device object containing information detils for the device</param>
        public void UpdateDeviceDetails(DeviceInfo deviceInfo)
        {
            // This is called from the constructor before the lighting client is assigned, so it
            // must not depend on that client. The device attached properties on the control let
            // other code identify it.
            device = deviceInfo;
            SetValue(LED.ProductId, device.Product_ID);
            SetValue(LED.EditionID, device.Edition_ID);
            SetValue(LED.ProductType, device.Type);
            SetValue(LED.ProductName, device.Name);
            SetValue(LED.ProductHandle, device.Handle);
        }

        /// <summary>
        /// Method used to set device details on the active layout canvas so that based on these details, 
        /// further processing can be made possible.
        /// </summary>
        private void SetLayoutDeviceDetails()
        {
            // Before any canvas has been chosen there is nothing to tag, so the call is skipped.
            if (Product_Charlotte7 == null)
            {
                return;
            }
            Product_Charlotte7.SetValue(LED.ProductId, device.Product_ID);
            Product_Charlotte7.SetValue(LED.EditionID, device.Edition_ID);
            Product_Charlotte7.SetValue(LED.ProductType, device.Type);
            Product_Charlotte7.SetValue(LED.ProductName, device.Name);
            Product_Charlotte7.SetValue(LED.ProductHandle, device.Handle);
        }

        #endregion
    }

}
