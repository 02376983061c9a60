using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Ixtelin.Toolkit.Common;

namespace Ixtelin.Toolkit.Controls
{
    /// <summary>
    /// Shows Popup.Content in a callout next to the element, built from the Popup attached
    /// properties. The callout sits on the Position side, lined up by Alignment, moved by the
    /// offsets; with IsAutoAjustForEdge it goes to the opposite side when the screen edge leaves
    /// no room, and its arrow follows and points at the element's centre. OpenMode MouseOver opens
    /// it while the mouse is over the element or the callout, MouseClick toggles it on a click, and
    /// Manual leaves it to IsOpen and Open/Close. With EnableClosePopup a click elsewhere closes
    /// it. Opening fades it in over OpenDuring. The element's IsOpen value follows the real state.
    /// </summary>
    internal class UIElementPopupPlugin : IPopupPlugin
    {
        private readonly UIElement _target;
        private readonly System.Windows.Controls.Primitives.Popup _popup;
        private readonly PopupArrowBorder _border;
        private bool _isNeedUpdate;

        public UIElementPopupPlugin(UIElement target)
        {
            if (target == null) throw new ArgumentNullException("target");

            _target = target;
            _border = new PopupArrowBorder();
            _popup = new System.Windows.Controls.Primitives.Popup
            {
                AllowsTransparency = true,
                PlacementTarget = target,
                Placement = PlacementMode.Custom,
                CustomPopupPlacementCallback = PlacePopup,
                Child = _border,
            };
            // The popup is in no tree of its own, so the content gets the element's data context.
            if (target is FrameworkElement)
                _popup.SetBinding(FrameworkElement.DataContextProperty, new Binding("DataContext") { Source = target });

            _popup.Opened += Popup_Opened;
            _popup.Closed += Popup_Closed;
            _border.MouseLeave += Element_MouseLeave;

            target.MouseEnter += Target_MouseEnter;
            target.MouseLeave += Element_MouseLeave;
            // Controls such as buttons mark clicks handled, so handled events are wanted too.
            target.AddHandler(UIElement.MouseLeftButtonDownEvent, new MouseButtonEventHandler(Target_MouseLeftButtonDown), true);
            target.AddHandler(UIElement.MouseLeftButtonUpEvent, new MouseButtonEventHandler(Target_MouseLeftButtonUp), true);
        }

        public bool IsOpen
        {
            get { return _popup.IsOpen; }
        }

        public void Invalid()
        {
            if (!_target.Dispatcher.CheckAccess())
            {
                throw new Exception("Must be call on UI thread.");
            }

            if (_isNeedUpdate)
            {
                return;
            }
            _isNeedUpdate = true;

            _target.Dispatcher.BeginInvoke((Action)Update);
        }

        public void Update()
        {
            _isNeedUpdate = false;

            var target = _target;
            var content = Popup.GetContent(target);
            if (_border.Child != content)
                _border.Child = content;

            _border.Background = Popup.GetBackground(target);
            _border.BorderBrush = Popup.GetBorderBrush(target);
            _border.BorderThickness = Popup.GetBorderThickness(target);
            _border.CornerRadius = Popup.GetCornerRadius(target);
            _border.ArrowWidth = Popup.GetArrowWidth(target);
            _border.ArrowHeight = Popup.GetArrowHeight(target);
            _border.ArrowLocation = GetArrowLocation(Popup.GetPosition(target));
            _border.ArrowOffset = double.NaN;

            _popup.StaysOpen = !Popup.GetEnableClosePopup(target);
            // Changing an offset also makes the popup run the placement again.
            _popup.HorizontalOffset = Popup.GetLeftOffset(target);
            _popup.VerticalOffset = Popup.GetTopOffset(target);

            if (DesignerHelper.IsDesignMode)
            {
                _popup.IsOpen = Popup.GetDesignModeIsOpen(target) && content != null;
            }
            else if (_popup.IsOpen)
            {
                _target.Dispatcher.BeginInvoke(DispatcherPriority.Loaded, (Action)UpdateArrow);
            }
        }

        public void Open()
        {
            if (_popup.IsOpen)
                return;
            if (_isNeedUpdate)
                Update();
            if (_border.Child == null)
                return;

            _popup.IsOpen = true;

            var during = Popup.GetOpenDuring(_target);
            if (during > TimeSpan.Zero)
                _border.BeginAnimation(UIElement.OpacityProperty, new DoubleAnimation(0.0, 1.0, during));
        }

        public void Close()
        {
            if (_popup.IsOpen)
                _popup.IsOpen = false;
        }

        private void Popup_Opened(object sender, EventArgs e)
        {
            Popup.SetIsOpenCurrentValue(_target, true);
            _target.Dispatcher.BeginInvoke(DispatcherPriority.Loaded, (Action)UpdateArrow);
        }

        private void Popup_Closed(object sender, EventArgs e)
        {
            Popup.SetIsOpenCurrentValue(_target, false);
        }

        private void Target_MouseEnter(object sender, MouseEventArgs e)
        {
            if (Popup.GetOpenMode(_target) == PopupOpenModes.MouseOver)
                Open();
        }

        /// <summary>
        /// Leaving the element for the callout, or the callout for the element, keeps it open;
        /// the check waits until the mouse has entered the other one.
        /// </summary>
        private void Element_MouseLeave(object sender, MouseEventArgs e)
        {
            if (Popup.GetOpenMode(_target) != PopupOpenModes.MouseOver)
                return;

            _target.Dispatcher.BeginInvoke(DispatcherPriority.Input, (Action)(() =>
            {
                if (!_target.IsMouseOver && !_border.IsMouseOver)
                    Close();
            }));
        }

        private void Target_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (Popup.GetOpenMode(_target) != PopupOpenModes.MouseClick)
                return;

            if (_popup.IsOpen)
                Close();
            else
                Open();
        }

        private void Target_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount != 2)
                return;

            var command = Popup.GetParentDoubleClickCommand(_target);
            var parameter = Popup.GetParentDoubleClickCommandParameter(_target);
            if (command != null && command.CanExecute(parameter))
                command.Execute(parameter);
        }

        private CustomPopupPlacement[] PlacePopup(Size popupSize, Size targetSize, Point offset)
        {
            var position = Popup.GetPosition(_target);
            var alignment = Popup.GetAlignment(_target);
            var placement = GetPlacement(position, alignment, popupSize, targetSize, offset);

            if (!Popup.GetIsAutoAjustForEdge(_target))
                return new[] { placement };

            // The popup takes the first placement that fits on the screen.
            return new[] { placement, GetPlacement(GetOpposite(position), alignment, popupSize, targetSize, offset) };
        }

        private static CustomPopupPlacement GetPlacement(PopupPositions position, PopupAlignments alignment, Size popupSize, Size targetSize, Point offset)
        {
            double x, y;
            bool horizontal = position == PopupPositions.Top || position == PopupPositions.Bottom;
            if (horizontal)
            {
                y = position == PopupPositions.Top ? -popupSize.Height : targetSize.Height;
                x = alignment == PopupAlignments.Left ? 0.0
                    : alignment == PopupAlignments.Right ? targetSize.Width - popupSize.Width
                    : (targetSize.Width - popupSize.Width) / 2;
            }
            else
            {
                x = position == PopupPositions.Left ? -popupSize.Width : targetSize.Width;
                y = alignment == PopupAlignments.Top ? 0.0
                    : alignment == PopupAlignments.Bottom ? targetSize.Height - popupSize.Height
                    : (targetSize.Height - popupSize.Height) / 2;
            }

            return new CustomPopupPlacement(new Point(x + offset.X, y + offset.Y), horizontal ? PopupPrimaryAxis.Horizontal : PopupPrimaryAxis.Vertical);
        }

        /// <summary>
        /// Once the popup is placed, turns the arrow to the side facing the element (the popup may
        /// have moved to the opposite side) and moves it in front of the element's centre.
        /// </summary>
        private void UpdateArrow()
        {
            if (!_popup.IsOpen || PresentationSource.FromVisual(_border) == null || PresentationSource.FromVisual(_target) == null)
                return;

            var size = _target.RenderSize;
            var centre = _border.PointFromScreen(_target.PointToScreen(new Point(size.Width / 2, size.Height / 2)));
            var position = Popup.GetPosition(_target);
            if (position == PopupPositions.Top || position == PopupPositions.Bottom)
            {
                _border.ArrowLocation = centre.Y < _border.ActualHeight / 2 ? PopupBorderArrowLocations.Top : PopupBorderArrowLocations.Bottom;
                _border.ArrowOffset = centre.X;
            }
            else
            {
                _border.ArrowLocation = centre.X < _border.ActualWidth / 2 ? PopupBorderArrowLocations.Left : PopupBorderArrowLocations.Right;
                _border.ArrowOffset = centre.Y;
            }
        }

        private static PopupBorderArrowLocations GetArrowLocation(PopupPositions position)
        {
            switch (position)
            {
                case PopupPositions.Top: return PopupBorderArrowLocations.Bottom;
                case PopupPositions.Left: return PopupBorderArrowLocations.Right;
                case PopupPositions.Right: return PopupBorderArrowLocations.Left;
                default: return PopupBorderArrowLocations.Top;
            }
        }

        private static PopupPositions GetOpposite(PopupPositions position)
        {
            switch (position)
            {
                case PopupPositions.Top: return PopupPositions.Bottom;
                case PopupPositions.Left: return PopupPositions.Right;
                case PopupPositions.Right: return PopupPositions.Left;
                default: return PopupPositions.Top;
            }
        }
    }
}
