// Stands in for gong-wpf-dragdrop's DragInfo and DropInfo (package not served here).
using System;
using System.Collections;
using System.Windows;

namespace GongSolutions.Wpf.DragDrop
{
    public class DragInfo : IDragInfo
    {
        public object Data { get; set; }

        public IEnumerable SourceCollection { get; set; }
    }

    public class DropInfo : IDropInfo
    {
        public object Data { get; set; }

        public IDragInfo DragInfo { get; set; }

        public object TargetItem { get; set; }

        public IEnumerable TargetCollection { get; set; }

        public int InsertIndex { get; set; }

        public UIElement VisualTarget { get; set; }

        /// <summary>
        /// The item container under the mouse, which the adorners mark.
        /// </summary>
        public UIElement VisualTargetItem { get; set; }

        public DragDropEffects Effects { get; set; }

        public Type DropTargetAdorner { get; set; }
    }
}
