// Stands in for gong-wpf-dragdrop's DragDrop attached properties (package not served here).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace GongSolutions.Wpf.DragDrop
{
    /// <summary>
    /// dd:DragDrop.IsDragSource lets the items of an items control be dragged (the selected items
    /// when the drag starts on one of them); dd:DragDrop.IsDropTarget makes a control accept drops,
    /// asking its dd:DragDrop.DropHandler in DragOver and handing the drop to its Drop.
    /// </summary>
    public static class DragDrop
    {
        public static readonly DependencyProperty IsDragSourceProperty = DependencyProperty.RegisterAttached(
            "IsDragSource", typeof(bool), typeof(DragDrop), new UIPropertyMetadata(false, OnIsDragSourceChanged));

        public static readonly DependencyProperty IsDropTargetProperty = DependencyProperty.RegisterAttached(
            "IsDropTarget", typeof(bool), typeof(DragDrop), new UIPropertyMetadata(false, OnIsDropTargetChanged));

        public static readonly DependencyProperty DropHandlerProperty = DependencyProperty.RegisterAttached(
            "DropHandler", typeof(IDropTarget), typeof(DragDrop), new PropertyMetadata(null));

        private const string DataFormat = "GongSolutions.Wpf.DragDrop";

        private static Point _dragStart;
        private static DragInfo _pendingDrag;
        private static DragInfo _currentDrag;
        private static DropTargetAdorner _adorner;
        private static DragDropEffects _lastEffects;

        public static bool GetIsDragSource(UIElement target)
        {
            return (bool)target.GetValue(IsDragSourceProperty);
        }

        public static void SetIsDragSource(UIElement target, bool value)
        {
            target.SetValue(IsDragSourceProperty, value);
        }

        public static bool GetIsDropTarget(UIElement target)
        {
            return (bool)target.GetValue(IsDropTargetProperty);
        }

        public static void SetIsDropTarget(UIElement target, bool value)
        {
            target.SetValue(IsDropTargetProperty, value);
        }

        public static IDropTarget GetDropHandler(UIElement target)
        {
            return (IDropTarget)target.GetValue(DropHandlerProperty);
        }

        public static void SetDropHandler(UIElement target, IDropTarget value)
        {
            target.SetValue(DropHandlerProperty, value);
        }

        private static void OnIsDragSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is UIElement element))
            {
                return;
            }
            element.PreviewMouseLeftButtonDown -= DragSource_PreviewMouseLeftButtonDown;
            element.PreviewMouseMove -= DragSource_PreviewMouseMove;
            if ((bool)e.NewValue)
            {
                element.PreviewMouseLeftButtonDown += DragSource_PreviewMouseLeftButtonDown;
                element.PreviewMouseMove += DragSource_PreviewMouseMove;
            }
        }

        private static void OnIsDropTargetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is UIElement element))
            {
                return;
            }
            element.PreviewDragOver -= DropTarget_PreviewDragOver;
            element.PreviewDragLeave -= DropTarget_PreviewDragLeave;
            element.PreviewDrop -= DropTarget_PreviewDrop;
            element.AllowDrop = (bool)e.NewValue;
            if ((bool)e.NewValue)
            {
                element.PreviewDragOver += DropTarget_PreviewDragOver;
                element.PreviewDragLeave += DropTarget_PreviewDragLeave;
                element.PreviewDrop += DropTarget_PreviewDrop;
            }
        }

        private static void DragSource_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _pendingDrag = null;
            var itemsControl = sender as ItemsControl;
            var source = e.OriginalSource as DependencyObject;
            if (itemsControl == null || source == null || FindAncestor<ScrollBar>(source, itemsControl) != null)
            {
                return;
            }

            var container = ItemsControl.ContainerFromElement(itemsControl, source);
            if (container == null)
            {
                return;
            }

            var item = itemsControl.ItemContainerGenerator.ItemFromContainer(container);
            var selected = SelectedItems(itemsControl);
            var items = selected.Count > 1 && selected.Contains(item) ? selected : new List<object> { item };

            _dragStart = e.GetPosition(itemsControl);
            _pendingDrag = new DragInfo
            {
                SourceCollection = itemsControl.ItemsSource ?? itemsControl.Items,
                Data = items.Count == 1 ? items[0] : TypedList(items)
            };
        }

        private static void DragSource_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            var itemsControl = sender as ItemsControl;
            if (_pendingDrag == null || itemsControl == null || e.LeftButton != MouseButtonState.Pressed)
            {
                return;
            }

            var moved = e.GetPosition(itemsControl) - _dragStart;
            if (Math.Abs(moved.X) < SystemParameters.MinimumHorizontalDragDistance &&
                Math.Abs(moved.Y) < SystemParameters.MinimumVerticalDragDistance)
            {
                return;
            }

            _currentDrag = _pendingDrag;
            _pendingDrag = null;
            try
            {
                System.Windows.DragDrop.DoDragDrop(itemsControl, new DataObject(DataFormat, _currentDrag),
                    DragDropEffects.Copy | DragDropEffects.Move | DragDropEffects.Link);
            }
            finally
            {
                _currentDrag = null;
                RemoveAdorner();
            }
        }

        private static void DropTarget_PreviewDragOver(object sender, DragEventArgs e)
        {
            var dropInfo = CreateDropInfo((UIElement)sender, e);
            var handler = GetDropHandler((UIElement)sender);
            // With no DropHandler set, nothing is asked and Effects stays None, so the control
            // refuses every drop. gong-wpf-dragdrop instead falls back to its default drop handler
            // when none is attached, and that handler moves or copies the items itself.
            if (handler != null && dropInfo.Data != null)
            {
                handler.DragOver(dropInfo);
            }

            _lastEffects = dropInfo.Effects;
            e.Effects = dropInfo.Effects;
            ShowAdorner(dropInfo.Effects == DragDropEffects.None ? null : dropInfo);
            e.Handled = true;
        }

        private static void DropTarget_PreviewDragLeave(object sender, DragEventArgs e)
        {
            RemoveAdorner();
            e.Handled = true;
        }

        private static void DropTarget_PreviewDrop(object sender, DragEventArgs e)
        {
            RemoveAdorner();
            var dropInfo = CreateDropInfo((UIElement)sender, e);
            // The drop is made only where the handler's last DragOver allowed one.
            dropInfo.Effects = _lastEffects;
            var handler = GetDropHandler((UIElement)sender);
            if (handler != null && dropInfo.Data != null && dropInfo.Effects != DragDropEffects.None)
            {
                handler.Drop(dropInfo);
            }
            e.Effects = dropInfo.Effects;
            e.Handled = true;
        }

        private static DropInfo CreateDropInfo(UIElement target, DragEventArgs e)
        {
            var dragInfo = _currentDrag ?? e.Data.GetData(DataFormat) as DragInfo;
            var dropInfo = new DropInfo
            {
                DragInfo = dragInfo,
                Data = dragInfo?.Data,
                VisualTarget = target,
                Effects = DragDropEffects.None
            };

            var itemsControl = target as ItemsControl ?? FindAncestor<ItemsControl>(e.OriginalSource as DependencyObject, null);
            if (itemsControl == null)
            {
                return dropInfo;
            }

            dropInfo.TargetCollection = itemsControl.ItemsSource ?? itemsControl.Items;
            dropInfo.InsertIndex = itemsControl.Items.Count;
            if (e.OriginalSource is DependencyObject source &&
                ItemsControl.ContainerFromElement(itemsControl, source) is UIElement container)
            {
                var index = itemsControl.ItemContainerGenerator.IndexFromContainer(container);
                dropInfo.TargetItem = itemsControl.ItemContainerGenerator.ItemFromContainer(container);
                dropInfo.VisualTargetItem = container;
                if (index >= 0)
                {
                    // This stub only compares the mouse with the upper and lower halves of the
                    // container, so items laid out side by side are still split top and bottom.
                    // The library checks the orientation of the items panel and uses the left and
                    // right halves for a horizontal panel.
                    var lowerHalf = e.GetPosition(container).Y > container.RenderSize.Height / 2;
                    dropInfo.InsertIndex = lowerHalf ? index + 1 : index;
                }
            }
            return dropInfo;
        }

        private static void ShowAdorner(DropInfo dropInfo)
        {
            var adornerType = dropInfo?.DropTargetAdorner;
            if (adornerType == null)
            {
                RemoveAdorner();
                return;
            }

            if (_adorner == null || _adorner.GetType() != adornerType || _adorner.AdornedElement != dropInfo.VisualTarget)
            {
                RemoveAdorner();
                var layer = AdornerLayer.GetAdornerLayer(dropInfo.VisualTarget);
                if (layer == null)
                {
                    return;
                }
                _adorner = (DropTargetAdorner)Activator.CreateInstance(adornerType, dropInfo.VisualTarget);
                layer.Add(_adorner);
            }
            _adorner.DropInfo = dropInfo;
            _adorner.InvalidateVisual();
        }

        private static void RemoveAdorner()
        {
            if (_adorner == null)
            {
                return;
            }
            AdornerLayer.GetAdornerLayer(_adorner.AdornedElement)?.Remove(_adorner);
            _adorner = null;
        }

        private static List<object> SelectedItems(ItemsControl itemsControl)
        {
            switch (itemsControl)
            {
                case MultiSelector multiSelector:
                    return multiSelector.SelectedItems.Cast<object>().ToList();
                case ListBox listBox:
                    return listBox.SelectedItems.Cast<object>().ToList();
                default:
                    return new List<object>();
            }
        }

        /// <summary>
        /// The dragged items as a List of their common type, so a handler can take them as a
        /// List&lt;TItem&gt;.
        /// </summary>
        private static IList TypedList(List<object> items)
        {
            var itemType = items[0]?.GetType() ?? typeof(object);
            while (items.Any(i => i != null && !itemType.IsInstanceOfType(i)))
            {
                itemType = itemType.BaseType ?? typeof(object);
            }
            var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(itemType));
            foreach (var item in items)
            {
                list.Add(item);
            }
            return list;
        }

        private static T FindAncestor<T>(DependencyObject element, DependencyObject stopAt) where T : DependencyObject
        {
            for (var current = element; current != null && current != stopAt; current = Parent(current))
            {
                if (current is T found)
                {
                    return found;
                }
            }
            return null;
        }

        private static DependencyObject Parent(DependencyObject element)
        {
            return element is Visual || element is System.Windows.Media.Media3D.Visual3D
                ? VisualTreeHelper.GetParent(element) ?? LogicalTreeHelper.GetParent(element)
                : LogicalTreeHelper.GetParent(element);
        }
    }
}
