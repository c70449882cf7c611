// Stand-in for GongSolutions.Wpf.DragDrop (DragDrop attached properties IsDragSource, IsDropTarget, DropHandler): drag an item, drop it through an IDropTarget.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace GongSolutions.Wpf.DragDrop
{
    /// <summary>
    /// On a drag source, a left-button drag past the system distance starts a drag of the item
    /// under the mouse (ItemsControl) or of the element's DataContext. On a drop target, DragOver
    /// and Drop go to the element's DropHandler, or to its DataContext when that is an IDropTarget.
    /// </summary>
    public static class DragDrop
    {
        private const string Format = "GongSolutions.Wpf.DragDrop";
        private static Point _downPosition;
        private static object _downItem;
        private static Adorner _adorner;

        public static readonly DependencyProperty IsDragSourceProperty = DependencyProperty.RegisterAttached(
            "IsDragSource", typeof(bool), typeof(DragDrop), new UIPropertyMetadata(false, OnIsDragSourceChanged));
        public static readonly DependencyProperty IsDropTargetProperty = DependencyProperty.RegisterAttached(
            "IsDropTarget", typeof(bool), typeof(DragDrop), new UIPropertyMetadata(false, OnIsDropTargetChanged));
        public static readonly DependencyProperty DropHandlerProperty = DependencyProperty.RegisterAttached(
            "DropHandler", typeof(IDropTarget), typeof(DragDrop));

        public static bool GetIsDragSource(UIElement target) => (bool)target.GetValue(IsDragSourceProperty);
        public static void SetIsDragSource(UIElement target, bool value) => target.SetValue(IsDragSourceProperty, value);
        public static bool GetIsDropTarget(UIElement target) => (bool)target.GetValue(IsDropTargetProperty);
        public static void SetIsDropTarget(UIElement target, bool value) => target.SetValue(IsDropTargetProperty, value);
        public static IDropTarget GetDropHandler(UIElement target) => (IDropTarget)target.GetValue(DropHandlerProperty);
        public static void SetDropHandler(UIElement target, IDropTarget value) => target.SetValue(DropHandlerProperty, value);

        private static void OnIsDragSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var element = (UIElement)d;
            element.PreviewMouseLeftButtonDown -= SourceMouseDown;
            element.PreviewMouseMove -= SourceMouseMove;
            if (!(bool)e.NewValue) return;
            element.PreviewMouseLeftButtonDown += SourceMouseDown;
            element.PreviewMouseMove += SourceMouseMove;
        }

        private static void OnIsDropTargetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var element = (UIElement)d;
            element.AllowDrop = (bool)e.NewValue;
            element.DragOver -= TargetDragOver;
            element.DragLeave -= TargetDragLeave;
            element.Drop -= TargetDrop;
            if (!(bool)e.NewValue) return;
            element.DragOver += TargetDragOver;
            element.DragLeave += TargetDragLeave;
            element.Drop += TargetDrop;
        }

        /// <summary>The item under the point and the element that shows it.</summary>
        private static object ItemAt(UIElement element, DependencyObject hit, out UIElement visual)
        {
            if (element is ItemsControl itemsControl && hit != null && itemsControl.ContainerFromElement(hit) is UIElement container)
            {
                visual = container;
                return itemsControl.ItemContainerGenerator.ItemFromContainer(container);
            }
            visual = element;
            return (element as FrameworkElement)?.DataContext;
        }

        private static void SourceMouseDown(object sender, MouseButtonEventArgs e)
        {
            _downPosition = e.GetPosition(null);
            _downItem = ItemAt((UIElement)sender, e.OriginalSource as DependencyObject, out _);
        }

        private static void SourceMouseMove(object sender, MouseEventArgs e)
        {
            if (_downItem == null || e.LeftButton != MouseButtonState.Pressed) return;
            Vector moved = e.GetPosition(null) - _downPosition;
            if (Math.Abs(moved.X) < SystemParameters.MinimumHorizontalDragDistance && Math.Abs(moved.Y) < SystemParameters.MinimumVerticalDragDistance) return;
            var item = _downItem;
            _downItem = null;
            System.Windows.DragDrop.DoDragDrop((DependencyObject)sender, new DataObject(Format, item), DragDropEffects.Copy | DragDropEffects.Move | DragDropEffects.Link);
            RemoveAdorner();
        }

        private static DropInfo Ask(object sender, DragEventArgs e)
        {
            var element = (UIElement)sender;
            // With no DropHandler set, this stub uses the target's DataContext when it is an
            // IDropTarget and otherwise refuses the drop; GongSolutions instead falls back to its
            // DefaultDropHandler, which moves or copies items between collections.
            var handler = GetDropHandler(element) ?? (element as FrameworkElement)?.DataContext as IDropTarget;
            if (handler == null || !e.Data.GetDataPresent(Format)) return null;
            var hit = element.InputHitTest(e.GetPosition(element)) as DependencyObject;
            var info = new DropInfo { Data = e.Data.GetData(Format) };
            info.TargetItem = ItemAt(element, hit, out UIElement visual);
            info.VisualTargetItem = visual;
            handler.DragOver(info);
            e.Effects = info.Effects & e.AllowedEffects;
            e.Handled = true;
            return info;
        }

        private static void TargetDragOver(object sender, DragEventArgs e)
        {
            var info = Ask(sender, e);
            RemoveAdorner();
            if (info?.DropTargetAdorner == null || info.Effects == DragDropEffects.None) return;
            var layer = AdornerLayer.GetAdornerLayer((UIElement)sender);
            if (layer == null) return;
            var adorner = (DropTargetAdorner)Activator.CreateInstance(info.DropTargetAdorner, (UIElement)sender);
            adorner.DropInfo = info;
            layer.Add(adorner);
            _adorner = adorner;
        }

        private static void TargetDragLeave(object sender, DragEventArgs e)
        {
            RemoveAdorner();
        }

        private static void TargetDrop(object sender, DragEventArgs e)
        {
            RemoveAdorner();
            var info = Ask(sender, e);
            if (info == null || e.Effects == DragDropEffects.None) return;
            var element = (UIElement)sender;
            (GetDropHandler(element) ?? (element as FrameworkElement)?.DataContext as IDropTarget).Drop(info);
        }

        private static void RemoveAdorner()
        {
            if (_adorner == null) return;
            AdornerLayer.GetAdornerLayer(_adorner.AdornedElement)?.Remove(_adorner);
            _adorner = null;
        }
    }
}
