/*
 * Draws a translucent rectangle over the adorned element between a start point and an end point,
 * clamped to an optional clipping rectangle. SetStartPoint, SetEndPoint and Move each store the
 * new point, recompute both the unclipped and the clipped bounds through UpdateSelectionBounds,
 * and then call InvalidateVisual so OnRender paints the clipped rectangle. Move shifts only the
 * start point and leaves the end point where it was.
 */
using System;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace ObbeZa
{
    public class SelectionBoxAdorner : Adorner
    {
        private Point startPoint = new Point(0, 0);
        private Point endPoint = new Point(0, 0);

        public Brush SelectionBrush { get; set; }
        /// <summary>
        /// Setting this does not recompute the bounds; the new clipping takes effect at the next
        /// SetStartPoint, SetEndPoint or Move call.
        /// </summary>
        public Rect SelectionClippingBounds { get; set; }
        public Rect RenderedSelectionBounds { get; private set; }
        public Rect RawSelectionBounds { get; private set; }

        public SelectionBoxAdorner(UIElement adornedElement) : base(adornedElement)
        {
            this.IsHitTestVisible = false; // Needed to make the adorner pass mouse events to the ListView underneath
            
            this.SelectionBrush = new SolidColorBrush(Colors.LightBlue) { Opacity = 0.5 };
            // Freezing makes the default brush unmodifiable, so a different look has to be set by
            // assigning a new brush to SelectionBrush.
            this.SelectionBrush.Freeze();
            this.SelectionClippingBounds = Rect.Empty;
        }

        public void SetStartPoint(Point point)
        {
            this.startPoint = point;
            this.UpdateSelectionBounds();
            this.InvalidateVisual();
        }

        public void SetEndPoint(Point point)
        {
            this.endPoint = point;
            this.UpdateSelectionBounds();
            this.InvalidateVisual();
        }

        public void Move(double horizontalOffset, double verticalOffset)
        {
            this.startPoint.Offset(horizontalOffset, verticalOffset);
            this.UpdateSelectionBounds();
            this.InvalidateVisual();
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            drawingContext.DrawRectangle(this.SelectionBrush, null, this.RenderedSelectionBounds);
        }

        /// <summary>
        /// Points inside the clipping rectangle are kept and the others are pulled onto its edge.
        /// new Rect(Point, Point) orders the corners, so any drag direction works: start (50,40)
        /// and end (10,20) give X 10, Y 20, width 40, height 20.
        /// </summary>
        private Rect CalculateClippedSelectionBounds()
        {
            var clippedStart = this.SelectionClippingBounds.Contains(this.startPoint)
                ? this.startPoint
                : this.ClipLocation(this.startPoint);

            var clippedEnd = this.SelectionClippingBounds.Contains(this.endPoint)
                ? this.endPoint
                : this.ClipLocation(this.endPoint);

            return new Rect(clippedStart, clippedEnd);
        }

        private void UpdateSelectionBounds()
        {
            this.RawSelectionBounds = new Rect(this.startPoint, this.endPoint);
            this.RenderedSelectionBounds = this.CalculateClippedSelectionBounds();
        }

        /// <summary>
        /// Clamps X and Y separately between the clip rectangle's left and right and its top and
        /// bottom; with a clip of (0,0,100,100), the point (150,-20) becomes (100,0).
        /// </summary>
        private Point ClipLocation(Point point)
        {
            var clippedX = point.X;
            clippedX = Math.Max(this.SelectionClippingBounds.X, clippedX);
            clippedX = Math.Min(this.SelectionClippingBounds.Right, clippedX);

            var clippedY = point.Y;
            clippedY = Math.Max(this.SelectionClippingBounds.Y, clippedY);
            clippedY = Math.Min(this.SelectionClippingBounds.Bottom, clippedY);

            return new Point(clippedX, clippedY);
        }
    }
}
