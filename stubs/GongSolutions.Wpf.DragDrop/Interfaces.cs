// Stands in for gong-wpf-dragdrop's IDropTarget, IDropInfo and IDragInfo (package not served here).
using System;
using System.Collections;
using System.Windows;

namespace GongSolutions.Wpf.DragDrop
{
    /// <summary>
    /// A drop handler: DragOver says whether (Effects) and how (DropTargetAdorner) a drop may
    /// happen, Drop does it.
    /// </summary>
    public interface IDropTarget
    {
        void DragOver(IDropInfo dropInfo);

        void Drop(IDropInfo dropInfo);
    }

    /// <summary>
    /// What is being dragged and where from.
    /// </summary>
    public interface IDragInfo
    {
        /// <summary>
        /// The dragged item, or a List of the dragged items when there are several.
        /// </summary>
        object Data { get; }

        /// <summary>
        /// The items source of the control dragged from.
        /// </summary>
        IEnumerable SourceCollection { get; }
    }

    /// <summary>
    /// Where the dragged data is over, and the handler's answer.
    /// </summary>
    public interface IDropInfo
    {
        /// <summary>
        /// The dragged data (as in IDragInfo.Data).
        /// </summary>
        object Data { get; }

        IDragInfo DragInfo { get; }

        /// <summary>
        /// The item under the mouse, or null over no item.
        /// </summary>
        object TargetItem { get; }

        /// <summary>
        /// The items source of the control under the mouse.
        /// </summary>
        IEnumerable TargetCollection { get; }

        /// <summary>
        /// Where in TargetCollection a dropped item goes: before the item under the mouse in its
        /// upper half, after it in its lower half, at the end over no item.
        /// </summary>
        int InsertIndex { get; }

        /// <summary>
        /// The control under the mouse that is a drop target.
        /// </summary>
        UIElement VisualTarget { get; }

        /// <summary>
        /// Set by DragOver: the drop allowed (None refuses it).
        /// </summary>
        DragDropEffects Effects { get; set; }

        /// <summary>
        /// Set by DragOver: the adorner type that shows the drop (DropTargetAdorners).
        /// </summary>
        Type DropTargetAdorner { get; set; }
    }
}
