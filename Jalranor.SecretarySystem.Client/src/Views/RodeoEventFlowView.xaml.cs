/*
 * Code-behind for a user control that auto-scrolls a ScrollViewer while something is dragged over
 * it. The preview drag-over handler moves the view 20 units toward any edge the pointer is within
 * 60 units of, and vertical and horizontal scrolling can both happen at a corner. Because
 * drag-over events repeat while the pointer rests near an edge, the view keeps scrolling until it
 * reaches its limit.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Jalranor.SecretarySystem.Client.Views
{
    /// <summary>
    /// Interaction logic for RodeoEventFlowView.xaml
    /// </summary>
    public partial class RodeoEventFlowView : UserControl
    {
        public RodeoEventFlowView()
        {
            InitializeComponent();
        }

        // Scroll the bracket view during drag events when at the limits.
        private void ScrollViewer_PreviewDragOver(object sender, DragEventArgs e)
        {
            // The handler is a no-op unless the event comes from a ScrollViewer.
            ScrollViewer viewer = sender as ScrollViewer;
            if (viewer == null) return;

            Point mousePosition = e.GetPosition(viewer);
            double scrollMargin = 60.0;

            // Scroll Vertical
            if (mousePosition.Y < scrollMargin)
            {
                // The offset is clamped at 0, so offset 12 minus 20 gives 0, not -8.
                viewer.ScrollToVerticalOffset(Math.Max(0, viewer.VerticalOffset - 20));
            }
            else if (mousePosition.Y > viewer.ActualHeight - scrollMargin)
            {
                viewer.ScrollToVerticalOffset(Math.Min(viewer.ScrollableHeight, viewer.VerticalOffset + 20));
            }

            // Scroll Horizontal
            if (mousePosition.X < scrollMargin)
            {
                viewer.ScrollToHorizontalOffset(Math.Max(0, viewer.HorizontalOffset - 20));
            }
            else if (mousePosition.X > viewer.ActualWidth - scrollMargin)
            {
                viewer.ScrollToHorizontalOffset(Math.Min(viewer.ScrollableWidth, viewer.HorizontalOffset + 20));
            }
        }
    }
}
