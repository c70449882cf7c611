// Stand-in for DevComponents.WpfRibbon.ButtonDropDown: a button (Header) whose items drop down in a popup while IsPopupOpen.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;

namespace DevComponents.WpfRibbon
{
    /// <summary>Clicking the button toggles IsPopupOpen; clicking an item, or outside, closes it.</summary>
    public class ButtonDropDown : HeaderedItemsControl
    {
        public static readonly DependencyProperty IsPopupOpenProperty = DependencyProperty.Register(
            "IsPopupOpen", typeof(bool), typeof(ButtonDropDown),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((ButtonDropDown)d).OnIsPopupOpenChanged((bool)e.NewValue)));

        public bool IsPopupOpen
        {
            get => (bool)GetValue(IsPopupOpenProperty);
            set => SetValue(IsPopupOpenProperty, value);
        }

        public ButtonDropDown()
        {
            Template = BuildTemplate(HasDropDownPopup);
            AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler((s, e) =>
            {
                if (ContainerFromElement((DependencyObject)e.OriginalSource) != null) IsPopupOpen = false;
            }));
        }

        /// <summary>False where opening shows something other than the item popup.</summary>
        protected virtual bool HasDropDownPopup => true;

        protected virtual void OnIsPopupOpenChanged(bool isOpen)
        {
        }

        private static ControlTemplate BuildTemplate(bool withPopup)
        {
            var root = new FrameworkElementFactory(typeof(Grid));
            var button = new FrameworkElementFactory(typeof(ToggleButton));
            button.SetValue(ContentControl.ContentProperty, new TemplateBindingExtension(HeaderProperty));
            button.SetValue(Control.PaddingProperty, new Thickness(10, 2, 10, 2));
            button.SetBinding(ToggleButton.IsCheckedProperty, new Binding("IsPopupOpen") { RelativeSource = RelativeSource.TemplatedParent, Mode = BindingMode.TwoWay });
            root.AppendChild(button);
            if (withPopup)
            {
                var popup = new FrameworkElementFactory(typeof(Popup));
                popup.SetValue(Popup.StaysOpenProperty, false);
                popup.SetValue(Popup.PlacementProperty, PlacementMode.Bottom);
                popup.SetBinding(Popup.IsOpenProperty, new Binding("IsPopupOpen") { RelativeSource = RelativeSource.TemplatedParent, Mode = BindingMode.TwoWay });
                var border = new FrameworkElementFactory(typeof(Border));
                border.SetValue(Border.BackgroundProperty, SystemColors.MenuBrush);
                border.SetValue(Border.BorderBrushProperty, Brushes.Gray);
                border.SetValue(Border.BorderThicknessProperty, new Thickness(1));
                border.AppendChild(new FrameworkElementFactory(typeof(ItemsPresenter)));
                popup.AppendChild(border);
                root.AppendChild(popup);
            }
            return new ControlTemplate(typeof(ButtonDropDown)) { VisualTree = root };
        }
    }
}
