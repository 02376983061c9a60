/*
 * A WPF shape that draws one straight line across its arranged width or height, with
 * StrokeThickness as its size on the other axis. Measuring asks only for a stroke-sized square.
 * Arranging stretches along Orientation and rebuilds the stored line geometry, which rendering
 * then draws. When SnapsToDevicePixels is set, rendering scales the pen by the device transform
 * and pushes guidelines so the line lands on whole pixels.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Controls;

namespace Ixtelin.Toolkit.Controls
{
    public class SplitLine : Shape
    {
        /// <summary>
        /// Changing Orientation forces a new arrange, which rebuilds the line along the new axis.
        /// </summary>
        public static readonly DependencyProperty OrientationProperty =
            DependencyProperty.Register("Orientation", typeof(Orientation), typeof(SplitLine),
                new FrameworkPropertyMetadata(Orientation.Horizontal, FrameworkPropertyMetadataOptions.AffectsArrange | FrameworkPropertyMetadataOptions.AffectsRender, OrientationChanged));

        public Orientation Orientation
        {
            get { return (Orientation) GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }

        private static void OrientationChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            ((SplitLine) obj).OnOrientationChanged((Orientation) e.NewValue, (Orientation) e.OldValue);
        }

        /// <summary>
        /// Empty hook that subclasses can override; it runs after the new value is stored.
        /// </summary>
        protected virtual void OnOrientationChanged(Orientation newValue, Orientation oldValue)
        {

        }

        /// <summary>
        /// Replaced on every arrange; until the first arrange it is a zero-length line at the
        /// origin.
        /// </summary>
        private LineGeometry _line;

        public SplitLine()
        {
            _line = new LineGeometry();
        }

        public override Geometry RenderedGeometry
        {
            get { return _line; }
        }

        protected override Geometry DefiningGeometry
        {
            get { return _line; }
        }

        protected override Size MeasureOverride(Size constraint)
        {
            // The line's length comes only from the size the parent passes to arrange, not from
            // measuring.
            Size size = new Size(StrokeThickness, StrokeThickness);

            return size;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            var size = new Size();

            // Example: horizontal, finalSize 200x40, StrokeThickness 2 returns 200x2 with a line
            // from (0,0) to (200,0).
            if (Orientation == Orientation.Horizontal)
            {
                size.Height = StrokeThickness;
                size.Width = finalSize.Width;

                _line = new LineGeometry(new Point(0, 0), new Point(size.Width, 0));
            }
            else
            {
                size.Height = finalSize.Height;
                size.Width = StrokeThickness;

                _line = new LineGeometry(new Point(0, 0), new Point(0, size.Height));
            }

            return size;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            var pen = new Pen(Stroke, StrokeThickness);
            // Snapping edits this copy, so the stored line that DefiningGeometry returns keeps its
            // arranged end point.
            var line = _line.Clone();

            if (this.SnapsToDevicePixels)
            {
                double dpiX = 1;
                double dpiY = 1;

                var source = PresentationSource.FromVisual(this);

                if (source != null)
                {
                    // These stay 1 when the control has no presentation source.
                    dpiX = source.CompositionTarget.TransformToDevice.M11;
                    dpiY = source.CompositionTarget.TransformToDevice.M22;
                }

                double offset;

                if (Orientation == Orientation.Horizontal)
                {
                    // Example: StrokeThickness 3 at a device scale of 1.5 gives a pen 2 units wide
                    // and an offset of 1.
                    pen.Thickness = pen.Thickness/dpiY;
                    offset = pen.Thickness/2;

                    // The end point moves back by half the pen width, clamped at 0 so a very short
                    // line does not reverse.
                    line.EndPoint = new Point(Math.Max(0, line.EndPoint.X - offset), line.EndPoint.Y);
                }
                else
                {
                    pen.Thickness = pen.Thickness/dpiX;
                    offset = pen.Thickness/2;
                    line.EndPoint = new Point(line.EndPoint.X, Math.Max(0, line.EndPoint.Y - offset));
                }

                var guidelineSet = new GuidelineSet();

                guidelineSet.GuidelinesX.Add(line.StartPoint.X + offset);

                // A second guideline is added only on an axis where the line has length.
                if (line.EndPoint.X != line.StartPoint.X)
                {
                    guidelineSet.GuidelinesX.Add(line.EndPoint.X + offset);
                }

                guidelineSet.GuidelinesY.Add(line.StartPoint.Y + offset);

                if (line.EndPoint.Y != line.StartPoint.Y)
                {
                    guidelineSet.GuidelinesY.Add(line.EndPoint.Y + offset);
                }

                // Nothing pops this set, so it applies to the draw call below.
                drawingContext.PushGuidelineSet(guidelineSet);
            }

            drawingContext.DrawGeometry(null, pen, line);
        }
    }
}
