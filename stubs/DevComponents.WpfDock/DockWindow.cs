// Stand-in for DevComponents.WpfDock (DockWindowGroup, DockWindow): tabbed dock windows that close, auto-hide to their header and open again.
using System.Collections;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace DevComponents.WpfDock
{
    /// <summary>Shows its DockWindows as tabs; the selected one's content fills the group.</summary>
    public class DockWindowGroup : TabControl
    {
        private FrameworkElement _contentHost;

        /// <summary>True when the selected window is auto-hidden and not opened: only the tab headers show.</summary>
        public bool ShowsHeadersOnly => SelectedItem is DockWindow w && w.IsAutoHide && !w.AutoHideOpen;

        protected override bool IsItemItsOwnContainerOverride(object item) => item is DockWindow;

        protected override DependencyObject GetContainerForItemOverride() => new DockWindow();

        /// <summary>Hides the group when none of its windows is visible, and shows it again otherwise.</summary>
        public void UpdateVisibility()
        {
            Visibility = Items.OfType<UIElement>().Any(w => w.Visibility == Visibility.Visible) ? Visibility.Visible : Visibility.Collapsed;
            if (SelectedItem is UIElement selected && selected.Visibility != Visibility.Visible)
                SelectedItem = Items.OfType<UIElement>().FirstOrDefault(w => w.Visibility == Visibility.Visible);
            UpdateContentVisibility();
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            var presenter = GetTemplateChild("PART_SelectedContentHost") as FrameworkElement;
            _contentHost = presenter?.Parent as Border ?? presenter;
            UpdateContentVisibility();
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            UpdateContentVisibility();
        }

        internal void UpdateContentVisibility()
        {
            if (_contentHost != null) _contentHost.Visibility = ShowsHeadersOnly ? Visibility.Collapsed : Visibility.Visible;
            (Parent as UIElement)?.InvalidateMeasure();
        }
    }

    /// <summary>
    /// A tab of a DockWindowGroup. Its header carries an auto-hide toggle and, when CanClose, a
    /// close button (CloseButtonVisibility). An auto-hidden window shows only its header until
    /// AutoHideOpen is set or the header is clicked. Docking sides and floating are recorded but
    /// windows stay in their group.
    /// </summary>
    public class DockWindow : TabItem
    {
        public static readonly DependencyProperty CloseButtonVisibilityProperty = DependencyProperty.Register(
            "CloseButtonVisibility", typeof(Visibility), typeof(DockWindow), new PropertyMetadata(Visibility.Visible));
        public static readonly DependencyProperty IsAutoHideProperty = DependencyProperty.Register(
            "IsAutoHide", typeof(bool), typeof(DockWindow), new PropertyMetadata(false, OnAutoHideChanged));
        public static readonly DependencyProperty AutoHideOpenProperty = DependencyProperty.Register(
            "AutoHideOpen", typeof(bool), typeof(DockWindow), new PropertyMetadata(false, OnAutoHideChanged));

        public Visibility CloseButtonVisibility { get => (Visibility)GetValue(CloseButtonVisibilityProperty); set => SetValue(CloseButtonVisibilityProperty, value); }
        public bool IsAutoHide { get => (bool)GetValue(IsAutoHideProperty); set => SetValue(IsAutoHideProperty, value); }
        public bool AutoHideOpen { get => (bool)GetValue(AutoHideOpenProperty); set => SetValue(AutoHideOpenProperty, value); }
        public bool CanClose { get; set; } = true;
        public bool CanFloat { get; set; } = true;
        public bool CanDockTop { get; set; } = true;
        public bool CanDockBottom { get; set; } = true;
        public bool CanDockLeft { get; set; } = true;
        public bool CanDockRight { get; set; } = true;

        public DockWindow()
        {
            HeaderTemplate = BuildHeaderTemplate();
            AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler(OnHeaderButtonClick));
        }

        private static DataTemplate BuildHeaderTemplate()
        {
            var panel = new FrameworkElementFactory(typeof(StackPanel));
            panel.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
            var text = new FrameworkElementFactory(typeof(ContentPresenter));
            text.SetBinding(ContentPresenter.ContentProperty, new Binding());
            text.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
            panel.AppendChild(text);
            panel.AppendChild(HeaderButton("AutoHide", "\u25AD", null));
            panel.AppendChild(HeaderButton("Close", "\u2715", "CloseButtonVisibility"));
            return new DataTemplate { VisualTree = panel };
        }

        private static FrameworkElementFactory HeaderButton(string tag, string glyph, string visibilityPath)
        {
            var button = new FrameworkElementFactory(typeof(Button));
            button.SetValue(FrameworkElement.TagProperty, tag);
            button.SetValue(ContentControl.ContentProperty, glyph);
            button.SetValue(FrameworkElement.MarginProperty, new Thickness(4, 0, 0, 0));
            button.SetValue(Control.PaddingProperty, new Thickness(2, 0, 2, 0));
            button.SetValue(Control.FocusableProperty, false);
            if (visibilityPath != null)
                button.SetBinding(UIElement.VisibilityProperty, new Binding(visibilityPath) { RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(DockWindow), 1) });
            return button;
        }

        private void OnHeaderButtonClick(object sender, RoutedEventArgs e)
        {
            var tag = (e.OriginalSource as FrameworkElement)?.Tag as string;
            if (tag == "AutoHide")
            {
                IsAutoHide = !IsAutoHide;
                AutoHideOpen = false;
                e.Handled = true;
            }
            else if (tag == "Close")
            {
                if (CanClose) Close();
                e.Handled = true;
            }
        }

        /// <summary>Hides the window; its group hides too when nothing is left in it.</summary>
        public void Close()
        {
            Visibility = Visibility.Collapsed;
            IsSelected = false;
            (ItemsControl.ItemsControlFromItemContainer(this) as DockWindowGroup)?.UpdateVisibility();
        }

        protected override void OnMouseLeftButtonDown(System.Windows.Input.MouseButtonEventArgs e)
        {
            bool wasSelected = IsSelected, fromButton = e.Handled;
            base.OnMouseLeftButtonDown(e);
            if (IsAutoHide && !fromButton) AutoHideOpen = !wasSelected || !AutoHideOpen;
        }

        private static void OnAutoHideChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (ItemsControl.ItemsControlFromItemContainer(d) as DockWindowGroup)?.UpdateContentVisibility();
        }
    }
}
