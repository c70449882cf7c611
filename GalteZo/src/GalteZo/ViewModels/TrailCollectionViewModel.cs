/*
 * Adds trail-specific behaviour to the generic asset collection view model. Each selection change
 * rebuilds the toolbar edit view model, which is null when nothing is selected, and refreshes the
 * edit header. EditAssets shows a modal dialog and deletes the trails afterwards if the dialog
 * asked for that. Commands for converting a trail to a route and for splitting multi-segment
 * trails feed a context menu, which is wrapped in a submenu when the selection mixes asset types.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using LorroZo.Models.GPSAssets;
using LorroZo.Models.GPSAssets.Trails;
using GalteZo.Controls;
using GalteZo.Core;
using GalteZo.GeoPlotter;
using Point = LorroZo.Core.Geo.Geometry.Point;

namespace GalteZo.ViewModels
{
    public class TrailCollectionViewModel : GpsAssetCollectionViewModel<TrailViewModel>
    {
        private TrailToolbarBarEditControlViewModel _trailToolbarBarEditControlViewModel;

        public TrailToolbarBarEditControlViewModel TrailToolbarBarEditControlViewModel
        {
            get => _trailToolbarBarEditControlViewModel;
            set {
                _trailToolbarBarEditControlViewModel = value;
                NotifyPropertyChanged(nameof(TrailToolbarBarEditControlViewModel));
            }
        }

        public TrailCollectionViewModel(GpsAssetCollection trailCollection) : base(trailCollection)
        {
            AssetSelectionChanged += TrailCollectionViewModel_AssetSelectionChanged;
        }

        private void TrailCollectionViewModel_AssetSelectionChanged(object sender, AssetSelectionChangedEventArgs e)
        {
            UpdateTrailsToolbarEditControlViewModel();
        }

        /// <summary>
        /// A new toolbar view model is built each time so that its prefilled colour and visibility
        /// match the current selection.
        /// </summary>
        private void UpdateTrailsToolbarEditControlViewModel()
        {
            TrailToolbarBarEditControlViewModel = SelectedAssets.Count > 0 ? new TrailToolbarBarEditControlViewModel(this) : null;
            NotifyPropertyChanged(nameof(EditMenuBarHeader));
        }

        /// <summary>
        /// For example, this reads "1 Trail" for one trail, and "0 Trails" or "3 Trails" otherwise.
        /// </summary>
        public override string Header => $"{Assets.Count} Trail{(Assets.Count == 1 ? "" : "s")}";

        public string EditMenuBarHeader => $"{SelectedAssets.Count} Trail{(SelectedAssets.Count == 1 ? "" : "s")} Selected";

        /// <summary>
        /// The dialog is modal and owned by the main window. The trails are deleted only when
        /// ShowDialog returns true and the dialog's Deleted flag is set. The toolbar is rebuilt
        /// afterwards because the dialog may have changed the trails' values.
        /// </summary>
        public override void EditAssets(IEnumerable<TrailViewModel> assets)
        {
            // The dialog edits the same trails a delete applies to: the assets argument.
            var vm = new TrailEditDialogViewModel(assets.ToList());

            var dlg = new TrailEditDlg
            {
                DataContext = vm,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                Owner = Application.Current.MainWindow
            };

            var res = dlg.ShowDialog();
            if (res == true && vm.Deleted)
            {
                DeleteAssets(assets);
            }

            UpdateTrailsToolbarEditControlViewModel();
        }

        /// <summary>
        /// A new command is created on each read. It is enabled only when exactly one trail is
        /// selected and no route is currently being created from a trail.
        /// </summary>
        public System.Windows.Input.ICommand ConvertTrailToRouteCommand
        {
            get
            {
                return new DelegateCommand(p => { MainDisplayViewModel.Instance.ConvertTrailToRoute(SelectedAssets[0]); },
                    p => SelectedAssets.Count == 1 && !MainDisplayViewModel.Instance.IsCreatingRouteFromTrail);
            }
        }

        /// <summary>
        /// Returns no items when nothing is selected. Otherwise the items are: a Visible checkbox,
        /// a colour picker, convert to route, split (only if a selected trail has more than one
        /// segment), a separator, and then the base items.
        /// </summary>
        public override IEnumerable<object> ProvideMenuItems(Point mousePosition)
        {
            var menuItems = new List<object>();
            if (!SelectedAssets.Any())
            {
                return menuItems;
            }

            if (SelectedAssets[0] != null)
            {
                var visible = new MenuItem
                {
                    Header = "Visible",
                    IsCheckable = true
                };

                // The checkbox binds to the toolbar view model, so checking it goes through that
                // view model's Visible setter, which issues an undoable modify command.
                visible.SetBinding(MenuItem.IsCheckedProperty, new System.Windows.Data.Binding("Visible")
                {
                    Source = this.TrailToolbarBarEditControlViewModel
                });
                menuItems.Add(visible);

                // Add Colour control
                menuItems.Add(new MenuItem { Header = new TrailColourComboBox { Height = 30, Width = 150,DataContext = TrailToolbarBarEditControlViewModel?.ColourSelectorViewModel} });

                menuItems.Add(new MenuItem { Icon = new Image { Margin = new Thickness(-2), Source = new BitmapImage(new Uri("pack://application:,,,/Resources/Images/RouteIcon.png")) }, Header = Properties.Resources.Trail_ConvertToRoute, Command = ConvertTrailToRouteCommand });

                if (SelectedAssets.Count > 0)
                {
                    if (SelectedAssets.Any(r => r.TrailSegments.Count() > 1))
                    {
                        menuItems.Add(new MenuItem { Icon = new Image { Source = new BitmapImage(new Uri("pack://application:,,,/Resources/Images/Cut48.png")) }, Header = Properties.Resources.TrailCollectionViewModel_ProvideMenuItems_Split_Trail, Command = SplitTrailCommand });
                    }
                }

                menuItems.Add(new Separator());

                foreach (var menuItem in base.ProvideMenuItems(mousePosition))
                {
                    menuItems.Add(menuItem);
                }
            }

            if (mousePosition != null)
            {
                // This looks at the global selection across all asset types, not just trails. For
                // example, a trail together with a waypoint gives two distinct types, so the items
                // are grouped under "Selected Trails".
                var assetTypes =
                    MainDisplayViewModel.Instance.SelectionManager.SelectedAssets.Select(p => p.GetType()).Distinct();

                if (assetTypes.Count() > 1)
                {
                    // Means different types of assets have been selected
                    var group = new MenuItem {Header = "Selected Trails"};
                    foreach (var item in menuItems)
                    {
                        group.Items.Add(item);
                    }

                    return new List<object> {group};
                }
            }

            return menuItems;
        }
        public override void NewAsset()
        {
            throw new NotImplementedException();
        }

        public System.Windows.Input.ICommand ConvertToRouteCommand
        {
            get
            {
                // Unlike ConvertTrailToRouteCommand, this command does not check whether a route
                // is already being created from a trail.
                return new DelegateCommand(p => { MainDisplayViewModel.Instance.ConvertTrailToRoute(SelectedAssets[0]); },
                    p => SelectedAssets.Count == 1);
            }
        }

        public System.Windows.Input.ICommand SplitTrailCommand
        {
            get
            {
                return new DelegateCommand(p =>
                {
                    // The qualifying trails, those with more than one segment, are collected into
                    // a list first, and then each one is split.
                    var selectedAssets = SelectedAssets.Where(q => q.TrailSegments.Count() > 1).ToList();
                    foreach (var trailViewModel in selectedAssets)
                    {
                        trailViewModel.SplitTrail();
                    }
                }, c => SelectedAssets.Count > 0 && SelectedAssets.Any(r => r.TrailSegments.Count() > 1));
            }
        }
    }
}
