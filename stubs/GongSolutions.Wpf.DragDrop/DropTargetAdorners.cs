// Stands in for gong-wpf-dragdrop's drop target adorners (package not served here).
using System;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace GongSolutions.Wpf.DragDrop
{
    /// <summary>
    /// The adorners a drop handler may choose in DragOver.
    /// </summary>
    public static class DropTargetAdorners
    {
        /// <summary>
        /// Outlines the item under the mouse.
        /// </summary>
        public static Type Highlight => typeof(DropTargetHighlightAdorner);

        /// <summary>
        /// Draws a line where the dropped item will go.
        /// </summary>
        public static Type Insert => typeof(DropTargetInsertionAdorner);
    }

    /// <summary>
    /// Base of the adorners: drawn over the drop target control, for one DropInfo at a time.
    /// </summary>
    public abstract class DropTargetAdorner : Adorner
    {
        protected DropTargetAdorner(UIElement adornedElement)
            : base(adornedElement)
        {
            IsHitTestVisible = false;
        }

        public DropInfo DropInfo { get; set; }

        protected static readonly Pen Pen = CreatePen();

        /// <summary>
        /// The bounds of the item under the mouse, in the target control's coordinates.
        /// </summary>
        protected Rect? TargetItemBounds()
        {
            var item = DropInfo?.VisualTargetItem;
            if (item == null || !item.IsVisible)
            {
                return null;
            }
            return item.TransformToAncestor(AdornedElement).TransformBounds(new Rect(item.RenderSize));
        }

        private static Pen CreatePen()
        {
            var pen = new Pen(SystemColors.HighlightBrush, 2);
            pen.Freeze();
            return pen;
        }
    }

    public class DropTargetHighlightAdorner : DropTargetAdorner
    {
        public DropTargetHighlightAdorner(UIElement adornedElement)
            : base(adornedElement)
        {
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            var bounds = TargetItemBounds() ?? new Rect(AdornedElement.RenderSize);
            drawingContext.DrawRectangle(null, Pen, bounds);
        }
    }

    public class DropTargetInsertionAdorner : DropTargetAdorner
    {
        public DropTargetInsertionAdorner(UIElement adornedElement)
            : base(adornedElement)
        {
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            var bounds = TargetItemBounds();
            double y;
            double left = 0;
            double right = AdornedElement.RenderSize.Width;
            if (bounds == null)
            {
                // Over no item the drop goes at the end.
                y = AdornedElement.RenderSize.Height - 1;
            }
            else
            {
                left = bounds.Value.Left;
                right = bounds.Value.Right;
                y = DropInfo.TargetItem != null && DropInfo.InsertIndex > IndexOfTarget()
                    ? bounds.Value.Bottom
                    : bounds.Value.Top;
            }
            drawingContext.DrawLine(Pen, new Point(left, y), new Point(right, y));
        }

        private int IndexOfTarget()
        {
            var index = 0;
            foreach (var item in DropInfo.TargetCollection ?? new object[0])
            {
                if (Equals(item, DropInfo.TargetItem))
                {
                    return index;
                }
                index++;
            }
            return -1;
        }
    }
}
