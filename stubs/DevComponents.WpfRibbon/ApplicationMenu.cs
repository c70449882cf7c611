// Stand-in for DevComponents.WpfRibbon (ApplicationMenu, Backstage, BackstageTab): the File button that opens a backstage over the window.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace DevComponents.WpfRibbon
{
    /// <summary>The backstage pages: tabs listed on the left, the selected page's content on the right.</summary>
    public class Backstage : TabControl
    {
        public Backstage()
        {
            TabStripPlacement = Dock.Left;
        }

        protected override bool IsItemItsOwnContainerOverride(object item) => item is TabItem;

        protected override DependencyObject GetContainerForItemOverride() => new BackstageTab();
    }

    public class BackstageTab : TabItem
    {
        public BackstageTab()
        {
            MinWidth = 120;
            Padding = new Thickness(12, 6, 12, 6);
        }
    }

    /// <summary>
    /// While IsPopupOpen, BackstageTab (usually a Backstage) covers the window's content, under a
    /// back button; the back button or Esc closes it.
    /// </summary>
    public class ApplicationMenu : ButtonDropDown
    {
        public static readonly DependencyProperty BackstageTabProperty = DependencyProperty.Register(
            "BackstageTab", typeof(FrameworkElement), typeof(ApplicationMenu), new PropertyMetadata(null, OnBackstageTabChanged));

        private BackstageOverlay _overlay;

        public ApplicationMenu()
        {
            Header = "File";
        }

        public FrameworkElement BackstageTab
        {
            get => (FrameworkElement)GetValue(BackstageTabProperty);
            set => SetValue(BackstageTabProperty, value);
        }

        protected override bool HasDropDownPopup => false;

        private static void OnBackstageTabChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var menu = (ApplicationMenu)d;
            menu.IsPopupOpen = false;
            if (e.OldValue != null) menu.RemoveLogicalChild(e.OldValue);
            if (e.NewValue != null) menu.AddLogicalChild(e.NewValue);
        }

        protected override IEnumerator LogicalChildren
        {
            get
            {
                var children = new List<object>();
                for (var e = base.LogicalChildren; e != null && e.MoveNext();) children.Add(e.Current);
                if (BackstageTab != null) children.Add(BackstageTab);
                return children.GetEnumerator();
            }
        }

        protected override void OnIsPopupOpenChanged(bool isOpen)
        {
            if (_overlay != null)
            {
                AdornerLayer.GetAdornerLayer(_overlay.AdornedElement)?.Remove(_overlay);
                _overlay.Detach();
                _overlay = null;
            }
            if (!isOpen || BackstageTab == null) return;
            var root = Window.GetWindow(this)?.Content as UIElement;
            var layer = root == null ? null : AdornerLayer.GetAdornerLayer(root);
            if (layer == null)
            {
                IsPopupOpen = false;
                return;
            }
            _overlay = new BackstageOverlay(root, this);
            layer.Add(_overlay);
            BackstageTab.Focus();
        }

        /// <summary>Draws an opaque page over the adorned content and hosts the back button and the backstage.</summary>
        private class BackstageOverlay : Adorner
        {
            private const double BarHeight = 32;
            private readonly ApplicationMenu _menu;
            private readonly Button _back = new Button { Content = "\u2190", Width = 40, Margin = new Thickness(4), Focusable = false };

            public BackstageOverlay(UIElement adornedElement, ApplicationMenu menu) : base(adornedElement)
            {
                _menu = menu;
                _back.Click += (s, e) => _menu.IsPopupOpen = false;
                AddVisualChild(_back);
                AddVisualChild(menu.BackstageTab);
            }

            public void Detach()
            {
                RemoveVisualChild(_back);
                RemoveVisualChild(_menu.BackstageTab);
            }

            protected override int VisualChildrenCount => 2;

            protected override Visual GetVisualChild(int index) => index == 0 ? (Visual)_back : _menu.BackstageTab;

            protected override Size MeasureOverride(Size constraint)
            {
                var size = AdornedElement.RenderSize;
                _back.Measure(new Size(size.Width, BarHeight));
                _menu.BackstageTab.Measure(new Size(size.Width, Math.Max(0, size.Height - BarHeight)));
                return size;
            }

            protected override Size ArrangeOverride(Size finalSize)
            {
                var size = AdornedElement.RenderSize;
                _back.Arrange(new Rect(0, 0, _back.DesiredSize.Width, BarHeight));
                _menu.BackstageTab.Arrange(new Rect(0, BarHeight, size.Width, Math.Max(0, size.Height - BarHeight)));
                return size;
            }

            protected override void OnRender(DrawingContext drawingContext)
            {
                drawingContext.DrawRectangle(SystemColors.WindowBrush, null, new Rect(AdornedElement.RenderSize));
            }

            protected override void OnKeyDown(KeyEventArgs e)
            {
                base.OnKeyDown(e);
                if (e.Key == Key.Escape)
                {
                    _menu.IsPopupOpen = false;
                    e.Handled = true;
                }
            }
        }
    }
}
