/*
 * Drives a WPF canvas of Path shapes that stands for one lighting device: it builds selections
 * from drags, clicks and preset regions, stores effects on the shapes, and paints a live preview.
 * Each Path in Product_Taurus carries attached LED properties. Shapes with IsLEDProperty true are
 * the selectable LEDs. Shapes with it false are fill shapes that share a TagNumber and a
 * row/column with an LED and show its colour, and most lookups leave out TagNumber -1. Selection
 * state lives in IsSelectedProperty, IsMapped and CurrentEffect, and z-index follows one
 * convention: 2 for selected, 1 for mapped, 0 otherwise. While the control is loaded, a loop on
 * the UI thread polls LightingsHub for frames and repaints the fill shapes, so the editing methods
 * skip their own fills when ChromaSettings.IsPreviewEnabled is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Resources;
using System.Windows.Shapes;


using Ixtelin.Synapse3.ChromaStudio.ChromaUtilities;
using Ixtelin.Synapse3.ChromaStudio.ControlInterface;

using Ixtelin.Synapse3.CS.Common;
using Ixtelin.Synapse3.CustomProperties;
using Ixtelin.Synapse3.Common;
using Ixtelin.Synapse3.EffectPropertiesBase;
using Ixtelin.Synapse3.Logging;
using Ixtelin.Synapse3.PreviewEffectUtilities;



using Ixtelin.Synapse3.ButtonPresets;
using Ixtelin.Synapse3.PresetGroups;
using Contract.Common;
using Contract.LightingEffects;
using Contract.LightingEffectsLib;

namespace Ixtelin.Synapse3.ChromaStudio.Taurus
{
    public partial class Taurus : UserControl, ControlInterface.ControlInterface, IControlInterface2
    {
        /// <summary>
        /// Set by UpdateDeviceDetails. Most public methods compare its Product_ID with the caller's
        /// and ignore requests for other products, and GetFrame ends its loop when it is null.
        /// </summary>
        DeviceInfo device;
        /// <summary>
        /// Deferred LINQ query over Product_Taurus.Children, not a snapshot. Each enumeration
        /// rescans the canvas and yields the selectable LED shapes (IsLEDProperty true, TagNumber
        /// not -1) present at that moment. Methods that call Count() and then loop scan the canvas
        /// twice.
        /// </summary>
        IEnumerable<Path> allDeviceLED_LEDProperty;

        /// <summary>
        /// This view's source of its preview loop: Loaded cancels the previous one and replaces it,
        /// Unloaded cancels it.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();

        /// <summary>
        /// Shared client from LightingsHub.Instance(); the preview loop asks it for this device's
        /// current frame on every pass.
        /// </summary>
        private readonly LightingsHub _lightingClient;

        public Taurus(DeviceInfo deviceInfo)
        {
            // InitializeComponent must run first. UpdateDeviceDetails writes to Product_Taurus and
            // the LED query below reads its Children collection, and both need the XAML-created
            // element.
            InitializeComponent();            
              
            UpdateDeviceDetails(deviceInfo);
            // Get all LED of devices.
            allDeviceLED_LEDProperty = Product_Taurus.Children.OfType<Path>().Where(c => Convert.ToBoolean(c.GetValue(LED.IsLEDProperty)) && Convert.ToInt16(c.GetValue(LED.TagNumber)) != -1);
            
            _lightingClient = LightingsHub.Instance();

            // Preview polling follows the visual tree: Loaded starts the frame loop and Unloaded
            // cancels it, so a control that is added to the tree again resumes its preview.
            Loaded += DeviceLoaded;
            Unloaded += DeviceUnloaded;
        }

        private void DeviceUnloaded(object sender, RoutedEventArgs e)
        {
            // Cancelling lets the running GetFrame loop return at its next token check. The source
            // is then disposed and set to null, and the null-conditional Cancel in DeviceLoaded
            // tolerates that before it creates a fresh source.
            if (_cancellationTokenSource != null)
            {
                _cancellationTokenSource.Cancel();
                _cancellationTokenSource.Dispose();
                _cancellationTokenSource = null;
            }
        }

        /// <summary>
        /// Exceptions from the loop itself are handled inside GetFrame, not by this try, which only
        /// covers cancelling the old source and starting the task.
        /// </summary>
        private void DeviceLoaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // An earlier loop that was never stopped by Unloaded sees its token cancelled and
                // returns at its next pass, instead of painting alongside the new one.
                _cancellationTokenSource?.Cancel();
                _cancellationTokenSource = new CancellationTokenSource();
                CancellationToken token = _cancellationTokenSource.Token;
                // StartNew moves to a pool thread only to marshal back through Dispatcher.Invoke.
                // The async lambda then runs GetFrame on the UI thread, where the shapes' Fill can
                // be set, and Invoke returns once GetFrame first awaits.
                Task.Factory.StartNew(
                    () =>
                    {
                        // Get frames from server and fill the LEDs for preview
                        Dispatcher.Invoke(
                            async () =>
                            {
                                // token is a copied struct held in a local, so replacing
                                // _cancellationTokenSource later doesn't redirect this loop; only
                                // cancelling its own source stops it.
                                await GetFrame(token);
                            });
                    });
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Runs until cancelled. Each pass asks the server for this device's frame, paints every
        /// returned pixel onto the fill shape at the same row and column, then waits FrameTime. All
        /// of it runs on the UI thread, because DeviceLoaded starts it through the Dispatcher and
        /// each await resumes there.
        /// </summary>
        private async Task GetFrame(CancellationToken token)
        {
            var currentFrame = new List<FramePixel>();
            try
            {
                while (true)
                {
                    // Checked once per pass, so Cancel takes effect only after the current server
                    // call and delay have finished.
                    if (token.IsCancellationRequested)
                        return;

                    // UpdateDeviceDetails can replace the device between passes; the next server
                    // call uses whichever device is current.
                    if (device == null)
                        return;

                    // Get frame from server
                    currentFrame = await _lightingClient.GetFrame(UtilityFunctions.ConvertDevice(device));

                    // A null or empty frame still paints: a pixel with GetEmptyColor is built for
                    // each of the 40 cells from GetAllLEDs, so every cell is repainted rather than
                    // keeping the previous frame's colour.
                    if ((currentFrame == null) || !currentFrame.Any())
                    {
                        currentFrame = new List<FramePixel>();
                        GetAllLEDs(device).ForEach(x => { currentFrame.Add(new FramePixel { Color = ChromaUtilities.ChromaUtilities.GetEmptyColor(), Col = x.Column, Row = x.Row }); });
                    }

                    // Check got color for LEDs.
                    foreach (var frame in currentFrame)
                    {
                        // Pixels are painted onto fill shapes (IsLEDProperty false), not onto the
                        // selectable LEDs. A pixel with no matching shape at its row and column is
                        // skipped, and each pixel triggers a linear scan of Children.
                        var LedToGrab = Product_Taurus.Children.OfType<Path>().FirstOrDefault(c => !Convert.ToBoolean(c.GetValue(LED.IsLEDProperty)) &&
                                Convert.ToInt16(c.GetValue(LED.TagNumber)) != -1                                  &&
                                Convert.ToInt16(c.GetValue(LED.Row)) == frame.Row                            &&
                                Convert.ToInt16(c.GetValue(LED.Column)) == frame.Col);

                        // if Led found, fill it with the frame color.
                        if (LedToGrab != null)
                        {
                            // A new brush is created per pixel per pass. Color.FromArgb keeps the
                            // frame's alpha, whereas the Color.FromRgb fills in AssignEffectToLED
                            // are fully opaque.
                            var effectBrush = new SolidColorBrush();
                            effectBrush.Color = Color.FromArgb(frame.Color.Alpha, frame.Color.Red,
                                                               frame.Color.Green, frame.Color.Blue);

                            LedToGrab.Fill = effectBrush;
                        }
                    }

                    // Awaiting the delay instead of blocking frees the dispatcher to handle input
                    // between frames; FrameTime sets the polling rate.
                    await Task.Delay(PreviewDelegate.FrameTime);
                }
            }
            catch (Exception ex)
            {
                // Any exception from the server call or from painting ends the loop. It is logged,
                // and the preview stays still until the next Loaded starts a new loop.
                RzLogger.WriteLine("Error in Lucy device loaded:" + ex);
            }
        }

        #region Canvas selection and effect methods for this device
        /// <summary>
        /// Returns every shape to the unassigned state: effect set to the empty-string marker,
        /// unmapped and unselected, and LED shapes also drop to z-index 0. The empty string, not
        /// null, is the "no effect" value that getSelectedLEDEffect, the highlight methods and
        /// ResetCnavasDevicesOnChangeEffect test for.
        /// </summary>
        public void ResetCanvas()
        {
            // CurrentDevice comes from application settings, not from this control's device field,
            // so the log names whichever device the settings hold.
            RzLogger.WriteLogs("Device Name: " +
                               ApplicationSetting.GetApplicationSettingInstance().CurrentDevice.Name + Environment.NewLine +
                               "Operation: Resetting Chroma Studio Canvas");
            // Set IsEffectApplied pperty of LED to false and IsSelectedPorperty to false
            Product_Taurus.Children.OfType<Path>().ToList().ForEach(c =>
            {
                if (Convert.ToBoolean(c.GetValue(LED.IsLEDProperty)))
                {
                    Panel.SetZIndex(c, 0);
                }
                c.SetValue(LED.CurrentEffect, string.Empty);
                c.SetValue(LED.IsMapped, false);
                c.SetValue(LED.IsSelectedProperty, false); 
                
                // The lookup matches any Path with the same TagNumber, and c itself qualifies, so
                // FirstOrDefault is not null here. Which shape gets the fill depends on the
                // shapes' order in Children. With preview on, painting is left to the frame loop.
                if (Convert.ToBoolean(c.GetValue(LED.IsLEDProperty)) && !ChromaSettings.IsPreviewEnabled)
                {
                    Product_Taurus.Children.OfType<Path>()
                                           .Where(q => Convert.ToInt32(q.GetValue(LED.TagNumber)) == Convert.ToInt32(c.GetValue(LED.TagNumber)))
                                           .FirstOrDefault().Fill = new SolidColorBrush(UtilityFunctions.ConvertStringToColor("#474747"));
                }               
            });
        }

        /// <summary>
        /// Collects the LEDs marked CTRl_Selected by a Ctrl-drag into a DeviceInfo (row, column,
        /// current effect). It then clears CTRl_Selected and the IsControlPressed latch on every
        /// shape, so the next Ctrl-drag can toggle again. It returns null when no LED carries
        /// CTRl_Selected, and the flags are cleared either way.
        /// </summary>
        public DeviceInfo ResetKeyboardControl()
        {
            DeviceInfo deviceInfo = null;

            // Get the Devices from control.
            var deviceChildren = Product_Taurus.Children.OfType<Path>();

            // Check IsSelectedProperty because of apply to afefct only selected LED for that we have to construct objDeviceInfo object for that
            if (allDeviceLED_LEDProperty.Where(p => Convert.ToBoolean(p.GetValue(LED.CTRl_Selected))).Count() > 0)
            {
                deviceInfo = UtilityFunctions.ConvertToDeviceInfo(device);
                foreach (var objSingleLED in allDeviceLED_LEDProperty.Where(c => Convert.ToBoolean(c.GetValue(LED.CTRl_Selected))))
                {
                    // The (int) casts unbox the attached values, so Row and Column must be stored
                    // as int; other methods read them through Convert, which accepts other numeric
                    // types.
                    deviceInfo.LEDs.Add(new DeviceLED((int)objSingleLED.GetValue(LED.Row),
                                                      (int)objSingleLED.GetValue(LED.Column),
                                                      objSingleLED.GetValue(LED.CurrentEffect)));
                }
            }
            // Set IsEffectApplied pperty of LED to false and IsSelectedPorperty to false
            deviceChildren.ToList().ForEach(c =>
            {
                c.SetValue(LED.CTRl_Selected, false);
                c.SetValue(LED.IsControlPressed, false);
            });

            return deviceInfo;
        }

        // select LED by drag.
        public void SelectLED(double left, double top, Rect selectedArea)
        {
            // Get the Devices from control.           
            foreach (var itemLED in allDeviceLED_LEDProperty)
            {
                // Each LED's bounds are shifted by left and top, the device's offset, so they
                // share the coordinate space of selectedArea. Example: left 200 and an LED at
                // Canvas.Left 12 give a rectangle starting at x 212.
                var ledLeft = left + Canvas.GetLeft(itemLED);
                var ledTop = top + Canvas.GetTop(itemLED);
                var ledRect = new Rect(ledLeft, ledTop, itemLED.Width, itemLED.Height);
                // A hit counts when the drag rectangle overlaps the LED or lies wholly inside it.
                if (selectedArea.IntersectsWith(ledRect) || ledRect.Contains(selectedArea))
                {
                    // Handle multiple selection by ctrl key press
                    if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                    {
                        // IsControlPressed is a per-drag latch. The first hit during a Ctrl-drag
                        // toggles IsSelectedProperty and sets the latch, and later calls in the
                        // same drag leave that LED alone, so sweeping back and forth doesn't flip
                        // it repeatedly. ResetKeyboardControl clears the latch on all shapes.
                        if (!Convert.ToBoolean(itemLED.GetValue(LED.IsControlPressed)))
                        {
                            // Set IsSelectedProperty
                            if (Convert.ToBoolean(itemLED.GetValue(LED.IsSelectedProperty)))
                            {
                                // Deselecting restores the z-index convention: mapped LEDs fall
                                // back to 1 and others to 0, so selected LEDs stay drawn above
                                // them.
                                itemLED.SetValue(LED.IsSelectedProperty, false);
                                // check how to set zIndex for previous / next LED when we unselected.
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
                            itemLED.SetValue(LED.IsControlPressed, true);
                        }
                        // Marks the LED as touched by this Ctrl-drag whether or not it toggled on
                        // this call; ResetKeyboardControl reports exactly these LEDs.
                        itemLED.SetValue(LED.CTRl_Selected, true);
                    }
                    else
                    {
                        // Without Ctrl the drag replaces the selection: hit LEDs are selected at
                        // z-index 2, and the branch below deselects every LED outside the
                        // rectangle.
                        itemLED.SetValue(LED.IsControlPressed, false);
                        itemLED.SetValue(LED.IsSelectedProperty, true);
                        itemLED.SetValue(LED.CTRl_Selected, false);
                        Panel.SetZIndex(itemLED, 2);
                    }
                }
                else if (!Keyboard.IsKeyDown(Key.LeftCtrl) && !Keyboard.IsKeyDown(Key.RightCtrl))
                {
                    // Set IsSelectedProperty
                    itemLED.SetValue(LED.IsSelectedProperty, false);
                    // This branch runs only when Ctrl is up. With Ctrl held, LEDs outside the
                    // rectangle keep their state, so a Ctrl-drag adds to the existing selection.
                    itemLED.SetValue(LED.CTRl_Selected, false);
                    if (Convert.ToBoolean(itemLED.GetValue(LED.IsMapped)))
                    {
                        Panel.SetZIndex(itemLED, 1);
                    }
                    else
                    {
                        Panel.SetZIndex(itemLED, 0);
                    }
                }
            }
        }

        // Get the effect of the first selected LED.
        public EffectPropertiesBase.EffectPropertiesBase getSelectedLEDEffect()
        {
            // Scans all Paths, fill shapes included, in Children order and looks only at the first
            // selected one. If its CurrentEffect is the empty-string marker, or nothing is
            // selected, the result is null. Otherwise the stored value is cast to
            // EffectPropertiesBase, so it must be an effect object.
            var selectedLEDs = Product_Taurus.Children.OfType<Path>().ToList().FindAll(p => Convert.ToBoolean(p.GetValue(LED.IsSelectedProperty)));
            if (selectedLEDs.Count() > 0)
            {
                if (selectedLEDs[0].GetValue(LED.CurrentEffect).ToString() != string.Empty)
                {
                    return (EffectPropertiesBase.EffectPropertiesBase)selectedLEDs[0].GetValue(LED.CurrentEffect);
                }
            }
            return null;
        }

        /// <summary>
        /// Applies one effect to every selected LED. Each LED's fill shape is found by TagNumber
        /// and painted with effectColor unless preview is on. The LED is then marked mapped, given
        /// its own result from getDeepCopyProperties, and kept at z-index 2. LEDs without a fill
        /// shape are skipped.
        /// </summary>
        public void UpdateEffectOnLightZone(System.Windows.Media.SolidColorBrush effectColor, Object appliedEffect)
        {
            foreach (var objSingleLED in allDeviceLED_LEDProperty)
            {
                var LedToGrab = Product_Taurus.Children.OfType<Path>().FirstOrDefault(c => c.GetValue(LED.TagNumber).Equals(objSingleLED.GetValue(LED.TagNumber)) && !Convert.ToBoolean(c.GetValue(LED.IsLEDProperty)));
                if (LedToGrab != null && Convert.ToBoolean(objSingleLED.GetValue(LED.IsSelectedProperty)))
                {
                    // if preview is not enabled then only fill the color.
                    if (!ChromaSettings.IsPreviewEnabled)
                    {
                        // The same brush instance is assigned to every painted fill shape.
                        LedToGrab.Fill = effectColor;
                    }
                    objSingleLED.SetValue(LED.IsMapped, true);
                    objSingleLED.SetValue(LED.CurrentEffect, ChromaUtilities.ChromaUtilities.getDeepCopyProperties(appliedEffect));
                    Panel.SetZIndex(objSingleLED, 2);
                }
            }
        }

        // Get the selected light zones.
        public DeviceInfo getSelectedLightZones(Object appliedEffect)
        {
            // Builds the DeviceInfo that an effect change is sent with. Selected shapes carry the
            // new appliedEffect, while shapes that are only mapped carry the effect they already
            // hold, so earlier assignments on the device go out unchanged. Example: LED A
            // selected, LED B mapped with effect E, and appliedEffect F give entries (A, F) and
            // (B, E). Returns null when nothing is selected or mapped.
            DeviceInfo deviceInfo = null;

            // Get the Devices from control.
            var selectedLEDelements = Product_Taurus.Children.OfType<Path>().Where(c => Convert.ToBoolean(c.GetValue(LED.IsSelectedProperty)) || Convert.ToBoolean(c.GetValue(LED.IsMapped)));

            // Check IsSelectedProperty because of apply to afefct only selected LED for that we have to construct objDeviceInfo object for that
            if (selectedLEDelements.Count() > 0)
            {
                deviceInfo = UtilityFunctions.ConvertToDeviceInfo(device);
                foreach (var objSingleLED in selectedLEDelements)
                {
                    // if the selected LED is selected, then only apply the effect.
                    // OR whose IsMapped back ground is set.
                    // this Null means there is no effect apply and we have to remove the effect which was applied earlier.
                    if (Convert.ToBoolean(objSingleLED.GetValue(LED.IsSelectedProperty)))
                    {
                        deviceInfo.LEDs.Add(new DeviceLED((int)objSingleLED.GetValue(LED.Row),
                                                          (int)objSingleLED.GetValue(LED.Column),
                                                          appliedEffect,
                                                          Convert.ToBoolean(objSingleLED.GetValue(LED.IsSelectedProperty)),
                                                          Convert.ToBoolean(objSingleLED.GetValue(LED.IsMapped))));
                    }
                    else
                    {
                        var LedToGrab = Product_Taurus.Children.OfType<Path>().FirstOrDefault(c => c.GetValue(LED.TagNumber).Equals(objSingleLED.GetValue(LED.TagNumber)) && !Convert.ToBoolean(c.GetValue(LED.IsLEDProperty)));
                        var brushColor = LedToGrab.Fill;
                        deviceInfo.LEDs.Add(new DeviceLED((int)objSingleLED.GetValue(LED.Row),
                                                          (int)objSingleLED.GetValue(LED.Column),
                                                          objSingleLED.GetValue(LED.CurrentEffect),
                                                          Convert.ToBoolean(objSingleLED.GetValue(LED.IsSelectedProperty)),
                                                          Convert.ToBoolean(objSingleLED.GetValue(LED.IsMapped))));
                    }
                }
            }
            return deviceInfo;
        }

        /// <summary>
        /// Replays a stored effect region onto this device, but only when the incoming Product_ID
        /// matches. Every shape whose row and column appear in the cell list (TagNumber not -1)
        /// gets a copy of the effect. Fill shapes also get a colour chosen from the region's
        /// colours and effect type, and LED shapes are marked mapped and raised to z-index 1.
        /// </summary>
        public void AssignEffectToLED(KeyValuePair<Device, List<DeviceCell>> objSingleDevice, EffectRegion objRegion, EffectType objEffectType, Color defaultColor, Object effectToBeApplied)
        {
            if (device.Product_ID == objSingleDevice.Key.Product_ID)
            {
                // Cells are matched by row and column, so both the LED shape and the fill shape at
                // a listed cell are visited.
                foreach (var objLED in Product_Taurus.Children.OfType<Path>().Where(p => objSingleDevice.Value.Any(q => q.Row == Convert.ToInt32(p.GetValue(LED.Row)) && q.Col == Convert.ToInt32(p.GetValue(LED.Column))) && !(Convert.ToInt32(p.GetValue(LED.TagNumber)) == -1)))
                {
                    if (!Convert.ToBoolean(objLED.GetValue(LED.IsLEDProperty)))
                    {
                        // With colours present, Constant and Reactive show the random-colour fill
                        // when RandomColor is set. Otherwise they use the first colour, or the
                        // second when the first is blank, or transparent when there is no second.
                        // Example: Constant with colours [blank, (255,0,0)] fills with (255,0,0).
                        // Other types use the first colour, or transparent when it is blank.
                        if (objRegion.Colors.Count > 0)
                        {
                            // for constant and Reactive, set first color
                            // for Wave Or Spectrum only one color suppose to be defined and no random.
                            if (objEffectType == EffectType.Constant || objEffectType == EffectType.Reactive)
                            {
                                // Is Random on?
                                if (objRegion.RandomColor)
                                {
                                    // Every fill in this method is skipped while preview is on,
                                    // because the frame loop paints the fill shapes then; the
                                    // effect is still stored on the shape below.
                                    if (!ChromaSettings.IsPreviewEnabled)
                                    {
                                        objLED.Fill = new SolidColorBrush(UtilityFunctions.ConvertStringToColor("#00ff00"));
                                    }
                                }
                                else
                                {
                                    // Is the first color black?
                                    // Yes -- Set second color, no -- Set first color
                                    if (!objRegion.Colors[0].IsBlank)
                                    {
                                        if (!ChromaSettings.IsPreviewEnabled)
                                        {
                                            objLED.Fill = new SolidColorBrush(Color.FromRgb(objRegion.Colors[0].Red, objRegion.Colors[0].Green, objRegion.Colors[0].Blue));
                                        }
                                    }
                                    else
                                    {
                                        if (!ChromaSettings.IsPreviewEnabled)
                                        {
                                            objLED.Fill = new SolidColorBrush(objRegion.Colors.Count > 1 ? Color.FromRgb(objRegion.Colors[1].Red, objRegion.Colors[1].Green, objRegion.Colors[1].Blue) : Colors.Transparent);
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // Is the Only color black?
                                // Yes -- remove effect, no -- Set first color as the only color.
                                if (objRegion.Colors[0].IsBlank)
                                {
                                    if (!ChromaSettings.IsPreviewEnabled)
                                    {
                                        objLED.Fill = new SolidColorBrush(Colors.Transparent);
                                    }
                                }
                                else
                                {
                                    if (!ChromaSettings.IsPreviewEnabled)
                                    {
                                        objLED.Fill = new SolidColorBrush(Color.FromRgb(objRegion.Colors[0].Red, objRegion.Colors[0].Green, objRegion.Colors[0].Blue));
                                    }
                                }
                            }
                        }
                        else
                        {
                            // This is when all the colors are cleared
                            // Wave - set default color, Reactive - check for random, others - set grey
                            if (objEffectType == EffectType.Wave)
                            {
                                // With the colour list empty, Wave falls back to defaultColor.
                                // Reactive shows the random-colour fill only when RandomColor is
                                // set and otherwise keeps its current fill. Any other type gets
                                // the grey used by ResetCanvas.
                                if (!ChromaSettings.IsPreviewEnabled)
                                {
                                    objLED.Fill = new SolidColorBrush(defaultColor);
                                }
                            }
                            else if (objEffectType == EffectType.Reactive)
                            {
                                // is Random on?
                                // yes - set green.
                                if (objRegion.RandomColor && !ChromaSettings.IsPreviewEnabled)
                                {
                                    objLED.Fill = new SolidColorBrush(UtilityFunctions.ConvertStringToColor("#00ff00"));
                                }
                            }
                            else
                            {
                                if (!ChromaSettings.IsPreviewEnabled)
                                {
                                    objLED.Fill = new SolidColorBrush(UtilityFunctions.ConvertStringToColor("#474747"));
                                }
                            }
                        }
                        // Assign effect to LED tag
                        objLED.SetValue(LED.CurrentEffect, ChromaUtilities.ChromaUtilities.getDeepCopyProperties(effectToBeApplied));
                    }
                    else
                    {
                        // LED shape: mark as mapped and bring it forward
                        objLED.SetValue(LED.IsMapped, true);
                        Panel.SetZIndex(objLED, 1);
                        // The LED stays unselected, so z-index 1 matches the mapped level of the
                        // convention, below selected LEDs at 2.
                        objLED.SetValue(LED.CurrentEffect, ChromaUtilities.ChromaUtilities.getDeepCopyProperties(effectToBeApplied));
                    }
                }
            }
        }

        /// <summary>
        /// Acts only on selected shapes. Each loses its effect (back to the empty-string marker),
        /// its selection and its mapping. When preview is off, selected LED shapes also grey their
        /// first same-tag shape. Unselected shapes keep their effects, and z-index is left as it
        /// was.
        /// </summary>
        public void ClearEffects()
        {
            Product_Taurus.Children.OfType<Path>().ToList().ForEach(c =>
            {
                if (Convert.ToBoolean(c.GetValue(LED.IsSelectedProperty)))
                {
                    // Clear effect from the light zone in control
                    c.SetValue(LED.CurrentEffect, string.Empty);
                    c.SetValue(LED.IsSelectedProperty, false);
                    c.SetValue(LED.IsMapped, false);

                    if (Convert.ToBoolean(c.GetValue(LED.IsLEDProperty)) && !ChromaSettings.IsPreviewEnabled)
                    {
                        // As in ResetCanvas, c matches its own TagNumber, so FirstOrDefault finds
                        // a shape.
                        Product_Taurus.Children.OfType<Path>()
                                               .Where(q => Convert.ToInt32(q.GetValue(LED.TagNumber)) == Convert.ToInt32(c.GetValue(LED.TagNumber)))
                                               .FirstOrDefault().Fill = new SolidColorBrush(UtilityFunctions.ConvertStringToColor("#474747"));
                    }                   
                }
            });
        }

        // This method use on mouse Down event to check if user click on LED
        // if yes then return the clicked LED.
        public Path CheckClickedLED(double left, double top, Rect selectedArea)
        {
            // Get the Devices from control.
            var devices = Product_Taurus.Children.OfType<Path>().Where(c => Convert.ToBoolean(c.GetValue(LED.IsLEDProperty)));

            // Get the clicked LED
            Path selectedLED = null;
            // Returns the first LED shape in Children order whose offset bounds meet the click
            // area, or null. Unlike allDeviceLED_LEDProperty, this set doesn't exclude TagNumber
            // -1.
            foreach (var itemLED in devices)
            {
                var ledLeft = left + Canvas.GetLeft(itemLED);
                var ledTop = top + Canvas.GetTop(itemLED);
                var ledRect = new Rect(ledLeft, ledTop, itemLED.Width, itemLED.Height);
                if (selectedArea.IntersectsWith(ledRect) || ledRect.Contains(selectedArea))
                {
                    selectedLED = itemLED;
                    break;
                }
            }
            return selectedLED;
        }

        // Highlight same effect on Mouse down.
        public void HighlightSameEffectLED(Path selectedLED)
        {
            // Get the Devices from control.
            var leds = Product_Taurus.Children.OfType<Path>().Where(z => Convert.ToInt16(z.GetValue(LED.TagNumber)) != -1 && Convert.ToBoolean(z.GetValue(LED.IsLEDProperty))).ToList();
            // Get the Devices from control.           
            leds.ForEach(c =>
            {
                // LEDs holding a real effect are compared with the clicked LED's effect: matches
                // are selected and raised to 2, and other mapped ones drop to 1. LEDs with the
                // empty-string marker drop to 0. Nothing is deselected here, so earlier selections
                // remain.
                if (c.GetValue(LED.CurrentEffect).GetType() != typeof(string) && (c.GetValue(LED.CurrentEffect).ToString() != string.Empty))
                {
                    if (((EffectPropertiesBase.EffectPropertiesBase)c.GetValue(LED.CurrentEffect)).Compare(selectedLED.GetValue(LED.CurrentEffect), false))
                    {
                        c.SetValue(LED.IsSelectedProperty, true);
                        Panel.SetZIndex(c, 2);
                    }
                    else if (Convert.ToBoolean(c.GetValue(LED.IsMapped)))
                    {
                        Panel.SetZIndex(c, 1);
                    }
                }
                else
                {
                    Panel.SetZIndex(c, 0);
                }
            });
        }

        /// <summary>
        /// Returns null for another product. Otherwise it builds a PresetGroup with three presets:
        /// a logo preset with no cells, a driver region covering rows 0 to 19 of column 0, and a
        /// driver flap covering rows 0 to 19 of column 1. Together the last two cover the same 40
        /// cells as GetAllLEDs.
        /// </summary>
        public PresetGroup getQuickSelection(DeviceInfo objDeviceInfo)
        {
            if(objDeviceInfo.Product_ID != device.Product_ID)
            {
                return null;
            }
            var objInfo = UtilityFunctions.ConvertToDeviceInfo(device);
            // The display name is a resource keyed by product and edition id; product 4 with
            // edition 1, for example, looks up "4_1". A missing resource stops the
            // null-conditional chain and leaves the name null.
            objInfo.Name = Application.Current.TryFindResource(string.Format("{0}_{1}", objDeviceInfo.Product_ID, objDeviceInfo.Edition_ID))?.ToString().ToUpper();
            var objGroup = new PresetGroup
            {
                PresetDevice = objInfo
            };

            // Presets are told apart by these localized, upper-cased names. checkAllSelected and
            // CheckPreset rebuild the same strings to recognize the logo preset, so the names here
            // and there must match.
            var objChromaLogo = new Presets();
            objChromaLogo.Name = UtilityFunctions.GetLocalizedValue(MouseRegionsTypes.CHROMA_LOGO).ToUpper();
            objChromaLogo.IsSelected = false;
            objChromaLogo.LEDs = new List<DeviceLED>();

            var nataliedriverRegion = new Presets();
            nataliedriverRegion.Name = UtilityFunctions.GetLocalizedValue(NatalieRegionTypes.DRIVER_REGION).ToUpper();
            nataliedriverRegion.IsSelected = false;
            nataliedriverRegion.LEDs = new List<DeviceLED>();
            // DeviceLED takes the row first and the column second, as in ResetKeyboardControl, so
            // this list is rows 0 to 19 of column 0.
            nataliedriverRegion.LEDs.Add(new DeviceLED(0, 0, Colors.Transparent));
            nataliedriverRegion.LEDs.Add(new DeviceLED(1, 0, Colors.Transparent));
            nataliedriverRegion.LEDs.Add(new DeviceLED(2, 0, Colors.Transparent));
            nataliedriverRegion.LEDs.Add(new DeviceLED(3, 0, Colors.Transparent));
            nataliedriverRegion.LEDs.Add(new DeviceLED(4, 0, Colors.Transparent));
            nataliedriverRegion.LEDs.Add(new DeviceLED(5, 0, Colors.Transparent));
            nataliedriverRegion.LEDs.Add(new DeviceLED(6, 0, Colors.Transparent));
            nataliedriverRegion.LEDs.Add(new DeviceLED(7, 0, Colors.Transparent));
            nataliedriverRegion.LEDs.Add(new DeviceLED(8, 0, Colors.Transparent));
            nataliedriverRegion.LEDs.Add(new DeviceLED(9, 0, Colors.Transparent));
            nataliedriverRegion.LEDs.Add(new DeviceLED(10, 0, Colors.Transparent));
            nataliedriverRegion.LEDs.Add(new DeviceLED(11, 0, Colors.Transparent));
            nataliedriverRegion.LEDs.Add(new DeviceLED(12, 0, Colors.Transparent));
            nataliedriverRegion.LEDs.Add(new DeviceLED(13, 0, Colors.Transparent));
            nataliedriverRegion.LEDs.Add(new DeviceLED(14, 0, Colors.Transparent));
            nataliedriverRegion.LEDs.Add(new DeviceLED(15, 0, Colors.Transparent));
            nataliedriverRegion.LEDs.Add(new DeviceLED(16, 0, Colors.Transparent));
            nataliedriverRegion.LEDs.Add(new DeviceLED(17, 0, Colors.Transparent));
            nataliedriverRegion.LEDs.Add(new DeviceLED(18, 0, Colors.Transparent));
            nataliedriverRegion.LEDs.Add(new DeviceLED(19, 0, Colors.Transparent));

            var nataliedriverFlap = new Presets();
            nataliedriverFlap.Name = UtilityFunctions.GetLocalizedValue(NatalieRegionTypes.DRIVER_FLAP).ToUpper();
            nataliedriverFlap.IsSelected = false;
            nataliedriverFlap.LEDs = new List<DeviceLED>();
            nataliedriverFlap.LEDs.Add(new DeviceLED(0, 1, Colors.Transparent));
            nataliedriverFlap.LEDs.Add(new DeviceLED(1, 1, Colors.Transparent));
            nataliedriverFlap.LEDs.Add(new DeviceLED(2, 1, Colors.Transparent));
            nataliedriverFlap.LEDs.Add(new DeviceLED(3, 1, Colors.Transparent));
            nataliedriverFlap.LEDs.Add(new DeviceLED(4, 1, Colors.Transparent));
            nataliedriverFlap.LEDs.Add(new DeviceLED(5, 1, Colors.Transparent));
            nataliedriverFlap.LEDs.Add(new DeviceLED(6, 1, Colors.Transparent));
            nataliedriverFlap.LEDs.Add(new DeviceLED(7, 1, Colors.Transparent));
            nataliedriverFlap.LEDs.Add(new DeviceLED(8, 1, Colors.Transparent));
            nataliedriverFlap.LEDs.Add(new DeviceLED(9, 1, Colors.Transparent));
            nataliedriverFlap.LEDs.Add(new DeviceLED(10, 1, Colors.Transparent));
            nataliedriverFlap.LEDs.Add(new DeviceLED(11, 1, Colors.Transparent));
            nataliedriverFlap.LEDs.Add(new DeviceLED(12, 1, Colors.Transparent));
            nataliedriverFlap.LEDs.Add(new DeviceLED(13, 1, Colors.Transparent));
            nataliedriverFlap.LEDs.Add(new DeviceLED(14, 1, Colors.Transparent));
            nataliedriverFlap.LEDs.Add(new DeviceLED(15, 1, Colors.Transparent));
            nataliedriverFlap.LEDs.Add(new DeviceLED(16, 1, Colors.Transparent));
            nataliedriverFlap.LEDs.Add(new DeviceLED(17, 1, Colors.Transparent));
            nataliedriverFlap.LEDs.Add(new DeviceLED(18, 1, Colors.Transparent));
            nataliedriverFlap.LEDs.Add(new DeviceLED(19, 1, Colors.Transparent));

            // PresetsList keeps this order: logo, driver region, driver flap.
            objGroup.PresetsList.Add(objChromaLogo);
            objGroup.PresetsList.Add(nataliedriverRegion);
            objGroup.PresetsList.Add(nataliedriverFlap);

            return objGroup;
        }

        /// <summary>
        /// Reports whether every LED a preset covers is selected; a preset for another product
        /// returns true. For the logo preset, every LED shape, including TagNumber -1 ones, must be
        /// selected. For other presets, each listed cell's LED shape must be selected, and cells
        /// with no shape are ignored. A preset with no cells returns true.
        /// </summary>
        public bool checkAllSelected(uint productId, Presets objPreset)
        {
            if (productId != device.Product_ID)
            {
                return true;
            }

            if (objPreset.Name == UtilityFunctions.GetLocalizedValue(MouseRegionsTypes.CHROMA_LOGO).ToUpper())
            {
                var allDeviceLED = Product_Taurus.Children.OfType<Path>().Where(p => Convert.ToBoolean(p.GetValue(LED.IsLEDProperty)));
                if (allDeviceLED != null)
                {
                    foreach (var item in allDeviceLED)
                    {
                        if (!Convert.ToBoolean(item.GetValue(LED.IsSelectedProperty)))
                        {
                            return false;
                        }
                    }
                }
            }

            foreach (var objLED in objPreset.LEDs)
            {
                // Only LED shapes are checked; the fill shape at the same cell doesn't count.
                var presetLED = Product_Taurus.Children.OfType<Path>().FirstOrDefault(p => Convert.ToInt16(p.GetValue(LED.Row)) == objLED.Row &&
                                                                                            Convert.ToInt16(p.GetValue(LED.Column)) == objLED.Column &&
                                                                                            Convert.ToBoolean(p.GetValue(LED.IsLEDProperty)));
                if (presetLED != null)
                {
                    if (!Convert.ToBoolean(presetLED.GetValue(LED.IsSelectedProperty)))
                    {
                        return false;
                    }    
                }
            }
            return true;
        }
        #endregion

        public void RemoveSelection()
        {
            // Get the Devices from control.                       
            var leds = Product_Taurus.Children.OfType<Path>().Where(z => Convert.ToInt16(z.GetValue(LED.TagNumber)) != -1 && Convert.ToBoolean(z.GetValue(LED.IsLEDProperty))).ToList();
            // Ctrl is read once before the loop; while it is held, the method leaves every LED as
            // it is.
            var CTRLDown = Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl);
            // Get the Devices from control.           
            leds.ForEach(c =>
            {
                if (!CTRLDown && Convert.ToBoolean(c.GetValue(LED.IsSelectedProperty)))
                {
                    // Set IsSelectedProperty
                    c.SetValue(LED.IsSelectedProperty, false);

                    // A deselected LED returns to z-index 1 if mapped and 0 otherwise.
                    if (Convert.ToBoolean(c.GetValue(LED.IsMapped)))
                    {
                        Panel.SetZIndex(c, 1);
                    }
                    else
                    {
                        Panel.SetZIndex(c, 0);
                    }
                }
            });
        }

        /// <summary>
        /// Every shape that already holds an effect, whether LED or fill shape, gets a copy of the
        /// new effect, whether or not it is selected. Shapes with the empty-string marker or null
        /// are skipped. When preview is off, LED shapes also repaint their first same-tag shape
        /// with objBrush.
        /// </summary>
        public void ResetCnavasDevicesOnChangeEffect(object effectToBeApplied, SolidColorBrush objBrush)
        {
            Product_Taurus.Children.OfType<Path>().Where(c => c.GetValue(LED.CurrentEffect) != null).ToList().ForEach(c =>
            {
                if (c.GetValue(LED.CurrentEffect).ToString() != string.Empty)
                {
                    // if effect is already applied on the LED then only update the preview and the effectApplied property
                    c.SetValue(LED.CurrentEffect, ChromaUtilities.ChromaUtilities.getDeepCopyProperties(effectToBeApplied));
                    if(Convert.ToBoolean(c.GetValue(LED.IsLEDProperty)) && !ChromaSettings.IsPreviewEnabled)
                    {
                        Product_Taurus.Children.OfType<Path>()
                                               .Where(q => Convert.ToInt32(q.GetValue(LED.TagNumber)) == Convert.ToInt32(c.GetValue(LED.TagNumber)))
                                               .FirstOrDefault().Fill = objBrush;
                    }
                }
            });
        }

        // On Device mouse over, Add next border for device.
        public void toggleHoverStyle(bool addStyle)
        {
            // With hover on, backgroundPath takes the RectangleMosuseOver style and every LED
            // (TagNumber not -1) gets DefaultLEDMask; with hover off, both are cleared.
            // FindResource throws when the key is missing, so the null check only covers a
            // resource that isn't a Style.
            var leds = Product_Taurus.Children.OfType<Path>().Where(z => Convert.ToInt16(z.GetValue(LED.TagNumber)) != -1 && Convert.ToBoolean(z.GetValue(LED.IsLEDProperty)));
            if (addStyle)
            {
                var style = this.FindResource("RectangleMosuseOver") as Style;
                if (style != null)
                {
                    backgroundPath.Style = style;
                }

                // Get the Devices from control.
                leds.ToList().ForEach(c =>
                {
                    c.SetValue(LED.DefaultLEDMask, true);
                });
            }
            else
            {
                backgroundPath.Style = null;
                // Get the Devices from control.
                leds.ToList().ForEach(c =>
                {
                    c.SetValue(LED.DefaultLEDMask, false);
                });
            }
        }

        /// <summary>
        /// Keeps LED selection and preset checkboxes in step when a preset is ticked or unticked;
        /// groups for another product are ignored. Ticking the logo preset selects all LEDs and
        /// ticks every other preset, and unticking it clears both. Ticking any other preset selects
        /// its cells' LEDs. Unticking one deselects them and unticks the logo. selectedPreset's own
        /// IsSelected is not changed here.
        /// </summary>
        public void CheckPreset(Presets selectedPreset, PresetGroup selectedGroup, string presetName, bool isChecked)
        {
            if(selectedGroup.PresetDevice.Product_ID != device.Product_ID)
            {
                return;
            }       

            if (isChecked)
            {
                if (presetName != UtilityFunctions.GetLocalizedValue(MouseRegionsTypes.CHROMA_LOGO).ToUpper())
                {
                    // Get the Devices from control.
                    foreach (var objLED in Product_Taurus.Children.OfType<Path>().Where(p => selectedPreset.LEDs.Any(q => q.Row == Convert.ToInt32(p.GetValue(LED.Row)) && q.Column == Convert.ToInt32(p.GetValue(LED.Column))) && !(Convert.ToInt32(p.GetValue(LED.TagNumber)) == -1)))
                    {
                        // Only LED shapes are selected; the fill shapes at the same cells are
                        // matched by the query but left alone.
                        if(Convert.ToBoolean(objLED.GetValue(LED.IsLEDProperty)))
                        {
                            objLED.SetValue(LED.IsSelectedProperty, true);
                        }
                    }
                    // The preset being ticked is excluded from this test, so its own IsSelected
                    // value doesn't matter. Example: with presets logo, region and flap, ticking
                    // region while flap is already ticked marks the logo preset selected.
                    var isAllPresetSelected = true;
                    foreach (var objPreset in selectedGroup.PresetsList)
                    {
                        if (objPreset.Name != UtilityFunctions.GetLocalizedValue(MouseRegionsTypes.CHROMA_LOGO).ToUpper() && objPreset.Name != presetName)
                        {
                            if (!objPreset.IsSelected)
                            {
                                isAllPresetSelected = false;
                            }
                        }
                    }

                    if (isAllPresetSelected)
                    {
                        var PresetDefaultRegion = selectedGroup.PresetsList.Where(p => p.Name == UtilityFunctions.GetLocalizedValue(MouseRegionsTypes.CHROMA_LOGO).ToUpper()).FirstOrDefault();
                        if(PresetDefaultRegion != null)
                        {
                            PresetDefaultRegion.IsSelected = true;
                        }
                    }
                }
                else
                {
                    Product_Taurus.Children.OfType<Path>().Where(q => Convert.ToInt16(q.GetValue(LED.TagNumber)) != -1 && Convert.ToBoolean(q.GetValue(LED.IsLEDProperty))).ToList().ForEach(c =>
                    {
                        c.SetValue(LED.IsSelectedProperty, true);
                    });

                    foreach (var objPreset in selectedGroup.PresetsList)
                    {
                        if (objPreset.Name != UtilityFunctions.GetLocalizedValue(MouseRegionsTypes.CHROMA_LOGO).ToUpper())
                        {
                            objPreset.IsSelected = true;
                        }
                    }
                }
            }
            else
            {
                if (presetName != UtilityFunctions.GetLocalizedValue(MouseRegionsTypes.CHROMA_LOGO).ToUpper())
                {
                    Product_Taurus.Children.OfType<Path>().Where(p => selectedPreset.LEDs.Any(q => q.Row == Convert.ToInt32(p.GetValue(LED.Row)) && q.Column == Convert.ToInt32(p.GetValue(LED.Column))) && !(Convert.ToInt32(p.GetValue(LED.TagNumber)) == -1)).ToList().ForEach(c =>
                    {
                        // Set IsSelectedProperty
                        if (Convert.ToBoolean(c.GetValue(LED.IsLEDProperty)))
                        {
                            c.SetValue(LED.IsSelectedProperty, false);
                        }
                    });

                    // Unticking any region also unticks the logo, since not every region is
                    // selected any more.
                    foreach (var objPreset in selectedGroup.PresetsList)
                    {
                        if (objPreset.Name == UtilityFunctions.GetLocalizedValue(MouseRegionsTypes.CHROMA_LOGO).ToUpper())
                        {
                            objPreset.IsSelected = false;
                        }
                    }
                }
                else
                {
                    Product_Taurus.Children.OfType<Path>().Where(q => Convert.ToInt16(q.GetValue(LED.TagNumber)) != -1 && Convert.ToBoolean(q.GetValue(LED.IsLEDProperty))).ToList().ForEach(c =>
                    {
                        c.SetValue(LED.IsSelectedProperty, false);
                    });

                    foreach (var objPreset in selectedGroup.PresetsList)
                    {
                        if (objPreset.Name != UtilityFunctions.GetLocalizedValue(MouseRegionsTypes.CHROMA_LOGO).ToUpper())
                        {
                            objPreset.IsSelected = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sets IsSelectedProperty on every LED with TagNumber not -1: isChecked true clears the
        /// selection and false selects them all. Presets and z-index are not changed.
        /// </summary>
        public void CheckEverything(bool isChecked)
        {
            var deviceChildren = Product_Taurus.Children.OfType<Path>().Where(p => Convert.ToInt16(p.GetValue(LED.TagNumber)) != -1&& Convert.ToBoolean(p.GetValue(LED.IsLEDProperty)));
            if (isChecked)
            {
                deviceChildren.ToList().ForEach(p =>
                {
                    // Set select property
                    p.SetValue(LED.IsSelectedProperty, false);
                });
            }
            else
            {
                deviceChildren.ToList().ForEach(p =>
                {
                    // Set select property
                    p.SetValue(LED.IsSelectedProperty, true);
                });
            }
        }

        /// <summary>
        /// A fixed list of the device's 40 cells, rows 0 to 19 in columns 0 and 1, each with a
        /// transparent colour; GetFrame uses it to build a blank frame when the server sends none.
        /// </summary>
        public List<DeviceLED> GetAllLEDs(DeviceInfo objDevice)
        {
            return new List<DeviceLED>{new DeviceLED(0,0, Colors.Transparent),
            new DeviceLED(1,0, Colors.Transparent),
            new DeviceLED(2,0, Colors.Transparent),
            new DeviceLED(3,0, Colors.Transparent),
            new DeviceLED(4,0, Colors.Transparent),
            new DeviceLED(5,0, Colors.Transparent),
            new DeviceLED(6,0, Colors.Transparent),
            new DeviceLED(7,0, Colors.Transparent),
            new DeviceLED(8,0, Colors.Transparent),
            new DeviceLED(9,0, Colors.Transparent),
            new DeviceLED(10,0, Colors.Transparent),
            new DeviceLED(11,0, Colors.Transparent),
            new DeviceLED(12,0, Colors.Transparent),
            new DeviceLED(13,0, Colors.Transparent),
            new DeviceLED(14,0, Colors.Transparent),
            new DeviceLED(15,0, Colors.Transparent),
            new DeviceLED(16,0, Colors.Transparent),
            new DeviceLED(17,0, Colors.Transparent),
            new DeviceLED(18,0, Colors.Transparent),
            new DeviceLED(19,0, Colors.Transparent),

            new DeviceLED(0,1, Colors.Transparent),
            new DeviceLED(1,1, Colors.Transparent),
            new DeviceLED(2,1, Colors.Transparent),
            new DeviceLED(3,1, Colors.Transparent),
            new DeviceLED(4,1, Colors.Transparent),
            new DeviceLED(5,1, Colors.Transparent),
            new DeviceLED(6,1, Colors.Transparent),
            new DeviceLED(7,1, Colors.Transparent),
            new DeviceLED(8,1, Colors.Transparent),
            new DeviceLED(9,1, Colors.Transparent),
            new DeviceLED(10,1, Colors.Transparent),
            new DeviceLED(11,1, Colors.Transparent),
            new DeviceLED(12,1, Colors.Transparent),
            new DeviceLED(13,1, Colors.Transparent),
            new DeviceLED(14,1, Colors.Transparent),
            new DeviceLED(15,1, Colors.Transparent),
            new DeviceLED(16,1, Colors.Transparent),
            new DeviceLED(17,1, Colors.Transparent),
            new DeviceLED(18,1, Colors.Transparent),
            new DeviceLED(19,1, Colors.Transparent)};
        }

        public void IntializeDevice<T>(int counter, T strip)
        {
        }

        public PresetGroup getQuickSelection(DeviceInfo objDevice, List<int> connectedStrips)
        {
            // This method suppose to be on Fleetfoot to initialize object PresetGroup with only connected strips
            // Keep empty and return back.
            return null;
        }

        public void Rotate()
        {
            // Rotate is avaialbe for headset (Kraken, Elf ) for Blackwidow or Deathadder devices, it will not be implemnted.
        }

        /// <summary>
        /// Converts the control's canvas offset into grid units of 40 pixels, with angle 0.
        /// Convert.ToInt16 rounds to the nearest whole number (halves to even) and the integer
        /// division truncates, so a Left of 125.0 gives X 3. An unset offset reads as NaN, which
        /// Convert rejects with an exception, so the position must be set first.
        /// </summary>
        public DevPos GetPositioning()
        {
            var currentPos = new DevPos();

            currentPos.X = Convert.ToInt16(Canvas.GetLeft(this)) / 40;
            currentPos.Y = Convert.ToInt16(Canvas.GetTop(this)) / 40;
            currentPos.Angle = 0;

            return currentPos;
        }

        /// <summary>
        /// Inverse of GetPositioning: X 3 places the control at Left 120, so a round trip snaps a
        /// Left of 125 to 120.
        /// </summary>
        public void SetPositioning(DevPos objPosition)
        {
            // Set Location for device.
            this.SetValue(Canvas.LeftProperty, (double)objPosition.X * 40);
            this.SetValue(Canvas.TopProperty, (double)objPosition.Y * 40);
        }

        public List<Object> GetProperties()
        {
            return new List<Object>();
        }

        #region Methods for Paint tool, Dropper Tool and Selection Tool and Undo/ Redo selection
        /// <summary>
        /// Select the LED under the given point and unselect all others.
        /// </summary>
        /// <param name="left"></param>
        /// <param name="top"></param>
        public void SelectLEDForPenTool(double left, double top, Point selectedPoint)
        {
            // Get the Devices from control.           
            foreach (var itemLED in allDeviceLED_LEDProperty)
            {
                // Every LED whose offset bounds contain the point is selected, has its Ctrl latch
                // cleared and goes to z-index 2. Every other LED is deselected and returned to 1
                // or 0. Overlapping LEDs under one point are all selected.
                var ledLeft = left + Canvas.GetLeft(itemLED);
                var ledTop = top + Canvas.GetTop(itemLED);
                var ledRect = new Rect(ledLeft, ledTop, itemLED.Width, itemLED.Height);
                if (ledRect.Contains(selectedPoint))
                {
                    itemLED.SetValue(LED.IsControlPressed, false);
                    itemLED.SetValue(LED.IsSelectedProperty, true);
                    Panel.SetZIndex(itemLED, 2);
                }
                else
                {
                    // Set IsSelectedProperty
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
            }
        }

        /// <summary>
        /// A hit first clears the selection, which RemoveSelection skips while Ctrl is held, and
        /// then selects every LED that shares the clicked LED's effect. A point that misses every
        /// LED selects the whole device instead. The loop doesn't stop at the first hit, so
        /// overlapping LEDs each rerun the clear and highlight.
        /// </summary>
        public void SelectLEDForPaintTool(double left, double top, Point selectedPoint)
        {
            // Get the Devices from control.      
            var foundPoint = false;
            foreach (var itemLED in allDeviceLED_LEDProperty)
            {
                var ledLeft = left + Canvas.GetLeft(itemLED);
                var ledTop = top + Canvas.GetTop(itemLED);
                var ledRect = new Rect(ledLeft, ledTop, itemLED.Width, itemLED.Height);
                if (ledRect.Contains(selectedPoint))
                {
                    RemoveSelection();
                    HighlightSameEffectLEDForPaintTool(itemLED);
                    foundPoint = true;
                }
            }

            if (!foundPoint)
            {
                SelectAllLEDs();
            }
        }

        private void SelectAllLEDs()
        {
            // Get the Devices from control.           
            foreach (var itemLED in allDeviceLED_LEDProperty)
            {               
                itemLED.SetValue(LED.IsSelectedProperty, true);
                Panel.SetZIndex(itemLED, 2);
            }
        }

        /// <summary>
        /// Like HighlightSameEffectLED, but it also handles a clicked LED with no effect: then
        /// every LED still holding the empty-string marker is selected. Mapped LEDs that aren't
        /// selected drop to z-index 1. Unlike HighlightSameEffectLED, other LEDs keep their current
        /// z-index.
        /// </summary>
        public void HighlightSameEffectLEDForPaintTool(Path selectedLED)
        {
            allDeviceLED_LEDProperty.ToList().ForEach(c =>
            {
                if (selectedLED.GetValue(LED.CurrentEffect).GetType() != typeof(string) && selectedLED.GetValue(LED.CurrentEffect).ToString() != string.Empty)
                {
                    if (c.GetValue(LED.CurrentEffect).GetType() != typeof(string) && (c.GetValue(LED.CurrentEffect).ToString() != string.Empty))
                    {
                        if (((EffectPropertiesBase.EffectPropertiesBase)c.GetValue(LED.CurrentEffect)).Compare(selectedLED.GetValue(LED.CurrentEffect), false))
                        {
                            c.SetValue(LED.IsSelectedProperty, true);
                            Panel.SetZIndex(c, 2);
                        }
                        else if (Convert.ToBoolean(c.GetValue(LED.IsMapped)))
                        {
                            Panel.SetZIndex(c, 1);
                        }
                    }
                }
                else
                {
                    if (c.GetValue(LED.CurrentEffect).GetType() == typeof(string) && (c.GetValue(LED.CurrentEffect).ToString() == string.Empty))
                    {
                        c.SetValue(LED.IsSelectedProperty, true);
                        Panel.SetZIndex(c, 2);
                    }
                    else if (Convert.ToBoolean(c.GetValue(LED.IsMapped)))
                    {
                        Panel.SetZIndex(c, 1);
                    }
                }
            });
        }

        /// <summary>
        /// Flips IsSelectedProperty on each LED at a listed cell instead of setting it, so applying
        /// the same list twice restores the first state. With applySelection false, nothing
        /// happens. Example: a selected cell (3,0) becomes unselected, and the next call with the
        /// same list selects it again. Z-index is not adjusted.
        /// </summary>
        public void UndoRedoSelection(DeviceInfo objDevice, bool applySelection)
        {
            if (applySelection)
            {
                foreach (var objLED in objDevice.LEDs)
                {
                    var objPath = allDeviceLED_LEDProperty.Where(p => Convert.ToInt16(p.GetValue(LED.Row)) == objLED.Row && 
                                                                      Convert.ToInt16(p.GetValue(LED.Column)) == objLED.Column).FirstOrDefault();
                   if(objPath != null)
                    {
                        objPath.SetValue(LED.IsSelectedProperty, !Convert.ToBoolean(objPath.GetValue(LED.IsSelectedProperty)));
                    }
                }               
            }
        }

        /// <summary>
        /// Gives the same kind of result as ResetKeyboardControl, but it is driven by
        /// IsSelectedProperty and clears no flags; it returns null when nothing is selected.
        /// </summary>
        public DeviceInfo GetSelectedLEDs()
        {
            DeviceInfo deviceInfo = null;

            // Check IsSelectedProperty because of apply to afefct only selected LED for that we have to construct objDeviceInfo object for that
            if (allDeviceLED_LEDProperty.Where(p => Convert.ToBoolean(p.GetValue(LED.IsSelectedProperty))).Count() > 0)
            {
                deviceInfo = UtilityFunctions.ConvertToDeviceInfo(device);
                foreach (var objSingleLED in allDeviceLED_LEDProperty.Where(c => Convert.ToBoolean(c.GetValue(LED.IsSelectedProperty))))
                {
                    deviceInfo.LEDs.Add(new DeviceLED((int)objSingleLED.GetValue(LED.Row),
                                                      (int)objSingleLED.GetValue(LED.Column),
                                                      objSingleLED.GetValue(LED.CurrentEffect)));
                }
            }
            return deviceInfo;
        }

        /// <summary>
        /// Undo/redo form of UpdateEffectOnLightZone: the target LEDs come from objDevice instead
        /// of the current selection, and each one found is also marked selected. Cells with no LED,
        /// or with no same-tag fill shape, are skipped.
        /// </summary>
        public void UpdateEffectOnLightZone_UndoRedo(DeviceInfo objDevice, SolidColorBrush effectColor, Object appliedEffect)
        {
            foreach (var objLED in objDevice.LEDs)
            {
                var objPath = allDeviceLED_LEDProperty.Where(p => Convert.ToInt16(p.GetValue(LED.Row)) == objLED.Row && 
                                                                  Convert.ToInt16(p.GetValue(LED.Column)) == objLED.Column).FirstOrDefault();
                if(objPath != null)
                {
                    var LedToGrab = Product_Taurus.Children.OfType<Path>().FirstOrDefault(c => c.GetValue(LED.TagNumber).Equals(objPath.GetValue(LED.TagNumber)) && !Convert.ToBoolean(c.GetValue(LED.IsLEDProperty)));
                    if(LedToGrab != null)
                    {
                        // if preview is not enabled then only fill the color.
                        if (!ChromaSettings.IsPreviewEnabled)
                        {
                            LedToGrab.Fill = effectColor;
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
        /// Restores the mapped and selected flags recorded in objDevice for each listed cell.
        /// Effects, fills and z-index are left as they are, and cells without an LED are skipped.
        /// </summary>
        public void updateStateOfLEDs_UndoRedo(DeviceInfo objDevice)
        {
            foreach (var objLED in objDevice.LEDs)
            {
                var objPath = allDeviceLED_LEDProperty.Where(p => Convert.ToInt16(p.GetValue(LED.Row)) == objLED.Row && 
                                                                  Convert.ToInt16(p.GetValue(LED.Column)) == objLED.Column).FirstOrDefault();
                if(objPath != null)
                {
                    objPath.SetValue(LED.IsMapped, objLED.IsMapped);
                    objPath.SetValue(LED.IsSelectedProperty, objLED.IsSelected);
                }
            }
        }
        #endregion

        #region Update Device Details i.e when user change product from other device when both device support Taurus canvas then just update details based on new added device.
        /// <summary>
        /// Stores the device for later calls and copies its product id, edition, type, name and
        /// handle as attached LED properties onto this control and onto Product_Taurus. The values
        /// on this control are set even when Product_Taurus is still null, as it is before
        /// InitializeComponent has run.
        /// </summary>
        public void UpdateDeviceDetails(DeviceInfo deviceInfo)
        {
            device = deviceInfo;
            this.SetValue(LED.ProductId, device.Product_ID);
            this.SetValue(LED.EditionID, device.Edition_ID);
            this.SetValue(LED.ProductType, device.Type);
            this.SetValue(LED.ProductName, device.Name);
            this.SetValue(LED.ProductHandle, device.Handle);

            if(Product_Taurus == null)
            {
                return;
            }
           Product_Taurus.SetValue(LED.ProductId, device.Product_ID);
           Product_Taurus.SetValue(LED.EditionID, device.Edition_ID);
           Product_Taurus.SetValue(LED.ProductType, device.Type);
           Product_Taurus.SetValue(LED.ProductName, device.Name);
           Product_Taurus.SetValue(LED.ProductHandle, device.Handle);
        }
        #endregion
    }
}
