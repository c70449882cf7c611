// Stand-in for GongSolutions.Wpf.DragDrop (IDropTarget, IDropInfo, DropTargetAdorner): what a drop handler is told and can answer.
using System;
using System.Windows;
using System.Windows.Documents;

namespace GongSolutions.Wpf.DragDrop
{
    /// <summary>Decides on and performs drops; DragOver sets Effects (None refuses the drop).</summary>
    public interface IDropTarget
    {
        void DragOver(IDropInfo dropInfo);
        void Drop(IDropInfo dropInfo);
    }

    public interface IDropInfo
    {
        /// <summary>The dragged item.</summary>
        object Data { get; }
        /// <summary>The item under the mouse in the target, or the target's DataContext when it is no ItemsControl.</summary>
        object TargetItem { get; }
        /// <summary>The element showing TargetItem.</summary>
        UIElement VisualTargetItem { get; }
        /// <summary>An adorner type deriving from DropTargetAdorner, shown over the target while dragging.</summary>
        Type DropTargetAdorner { get; set; }
        DragDropEffects Effects { get; set; }
    }

    internal class DropInfo : IDropInfo
    {
        public object Data { get; set; }
        public object TargetItem { get; set; }
        public UIElement VisualTargetItem { get; set; }
        public Type DropTargetAdorner { get; set; }
        public DragDropEffects Effects { get; set; }
    }

    /// <summary>Base of the highlight drawn over a drop target; DropInfo is set before it renders.</summary>
    public abstract class DropTargetAdorner : Adorner
    {
        protected DropTargetAdorner(UIElement adornedElement) : base(adornedElement)
        {
            IsHitTestVisible = false;
        }

        public IDropInfo DropInfo { get; set; }
    }
}
