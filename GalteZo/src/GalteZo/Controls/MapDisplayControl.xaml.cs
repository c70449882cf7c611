/*
 * User control that, once constructed, subscribes to property changes of the shared main display
 * view model. Its handler takes no action when those changes arrive.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using GalteZo.ViewModels;

namespace GalteZo.Controls
{
    public partial class MapDisplayControl : UserControl
    {
        private readonly GridLength[] _gridWidths = new GridLength[2];
        public MapDisplayControl()
        {
            InitializeComponent();
            MainDisplayViewModel.Instance.PropertyChanged += OnMainDisplayPropertyChanged;
        }

        private void OnMainDisplayPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
        }

    }

}
