/*
 * Supplies the text box and search-type picker that the asset list controls read when they filter.
 * The lists hook FilterTextBox and SearchTypeComboBox themselves, so this control only decides
 * whether the picker is shown and clears the text on request.
 */
using System.Windows;
using System.Windows.Controls;

namespace GalteZo.Controls.AssetListControls
{
    public partial class QuickSearchControl : UserControl
    {
        /// <summary>
        /// A bool registered without metadata defaults to false, so the picker stays hidden unless
        /// a host sets this in XAML before Loaded runs.
        /// </summary>
        public static readonly DependencyProperty IncludeCommentSearchProperty = 
            DependencyProperty.Register(nameof(IncludeCommentSearch), typeof(bool), typeof(QuickSearchControl));

        public QuickSearchControl()
        {
            InitializeComponent();

            Loaded += (sender, args) =>
            {
                if (!IncludeCommentSearch)
                {
                    // With the picker hidden and nothing selected, SelectedIndex stays -1,
                    // which the route list's filter reads as name search.
                    SearchTypeComboBox.Visibility = Visibility.Collapsed;
                    return;
                }
                // Starting at index 0 gives the lists a real search mode; at -1 the trail and
                // waypoint filters fall to their default case and let everything through.
                SearchTypeComboBox.SelectedIndex = 0;
            };
        }

        public bool IncludeCommentSearch
        {
            get => (bool)GetValue(IncludeCommentSearchProperty);
            set => SetValue(IncludeCommentSearchProperty, value);
        }


        private void ClearTextButton_OnClick(object sender, RoutedEventArgs e)
        {
            // Clearing the text raises TextChanged, which the lists use to refresh, so every item
            // they would otherwise show reappears.
            FilterTextBox.Clear();
        }
    }
}
