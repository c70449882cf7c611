/*
 * User control that, once loaded, selects all text in its name box and focuses it, so typing
 * replaces the whole name.
 */
using System.Windows;
using System.Windows.Controls;

namespace Views
{
    public sealed partial class NameEditorControl : UserControl
    {
        public NameEditorControl()
        {
            InitializeComponent();
            Loaded += OnLoaded;
        }
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            NameBox.SelectAll();
            NameBox.Focus();
        }
    }
}
