/*
 * Main ribbon window: it restores its saved position and size on load, runs an update check once
 * its content is on screen, and on closing asks about unsaved workspace changes before it stores
 * the window state, sonar log settings and background images and frees DirectX assets. Other code
 * drives it through public methods that open backstage pages of the file menu, add or reselect the
 * single sonar document window, switch ribbon tabs by header text and expand or re-collapse the
 * routes panel. Showing or hiding the map follows the ShowMap property of the shared
 * MainDisplayViewModel instance. TogglePanel(true) and TogglePanel(false) share one flag and work
 * as a pair.
 */
using GalteZo.DirectX10;
using GalteZo.GeoPlotter;
using GalteZo.Models;
using GalteZo.UserSettings;
using GalteZo.ViewModels;
using DevComponents.WpfDock;
using DevComponents.WpfRibbon;
using GongSolutions.Wpf.DragDrop.Utilities;
using SharpDX.Diagnostics;
using System;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Windows.Controls.Primitives;

namespace GalteZo
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : RibbonWindow
    {
        private Controls.PanelCloser _panel_closer;

        /// <summary>
        /// Page positions that OpenBackStageTab assigns to Backstage.SelectedIndex, so they must
        /// follow the order in which the backstage pages are laid out.
        /// </summary>
        private const int BackStageImport = 0;
        private const int BackStageExport = 1;
        private const int BackStageSettings = 2;

        /// <summary>
        /// Set by TogglePanel(true) when the routes panel was auto-hidden and collapsed, and read
        /// by TogglePanel(false) to decide whether to collapse it again.
        /// </summary>
        private bool _routesPanelWasHidden;

        public MainWindow()
        {
            InitializeComponent();
            // Loaded fires before the first render, so the restored bounds are in place before the
            // window is seen; the update check waits for ContentRendered, when the window is
            // already on screen.
            this.Loaded += MainWindow_Loaded;
            this.ContentRendered += MainWindow_ContentRendered;
            this.Closing += MainWindow_Closing;
            // The sonar tab's Show map (MainDisplayViewModel.ShowMap) hides or shows the map window.
            MainDisplayViewModel.Instance.PropertyChanged += (s, e) => { if (e.PropertyName == "ShowMap") show_map(MainDisplayViewModel.Instance.ShowMap); };
        }

        /// <summary>Hiding the map leaves the sonar view alone in the document group.</summary>
        private void show_map(bool show)
        {
            MapDockWindow.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
            // The map is selected only when it is shown, so hiding it leaves the current document
            // selection as it is.
            if (show)
                MapDockWindow.IsSelected = true;
            DocumentGroup.UpdateVisibility();
        }

        /// <summary>
        /// Reads a whole embedded resource of this assembly as text, where resource is the full
        /// manifest name. An unknown name gives a null stream, and the StreamReader constructor
        /// rejects it with an exception.
        /// </summary>
        public static string GetFromResources(string resource)
        {
            Assembly assembly = Assembly.GetExecutingAssembly();
            using (StreamReader reader = new StreamReader(assembly.GetManifestResourceStream(resource)))
            {
                return reader.ReadToEnd();
            }
        }

        private void MainWindow_Closing(object sender, CancelEventArgs e)
        {
            // The confirmation dialog appears only when there are unsaved changes; with none, the
            // close goes straight on to saving settings.
            if (WorkspaceViewModel.Instance.UnsavedChanges())
            {
                var viewModel = new ConfirmApplicationCloseViewModel
                {
                    WindowTitle = "Confirm Application Close",
                    WarningMessage = "Warning: Changes have not been saved. Close the LorroZo Waypoint Manager anyway?",
                    ProceedButtonText = " Close Anyway "
                };
                var window = new Controls.CloseApplicationWarningWindow
                {
                    WindowStartupLocation = WindowStartupLocation.CenterOwner,
                    Owner = this,
                    DataContext = viewModel
                };
                var result = window.ShowDialog();
                // ShowDialog also returns false when the dialog is closed without a DialogResult,
                // so that case cancels the close as well.
                if (result == false)
                {
                    e.Cancel = true;
                    return;
                }
                // The user chose to save first: the close is cancelled and the Export page opens
                // instead, so none of the saving below runs until a later close.
                if (viewModel.ShowSaveWindowOnClose)
                {
                    e.Cancel = true;
                    OpenExportBackstageTab();
                    return;
                }
            }

            // A minimized window or one of zero size would store unusable bounds, so in those
            // cases the last stored bounds are kept.
            if (WindowState != WindowState.Minimized && Width != 0 && Height != 0)
            {
                UserSettingsSerializer.ApplicationWindowState = new ApplicationWindowState
                {
                    X = Left,
                    Y = Top,
                    Width = Width,
                    Height = Height,
                    WindowState = WindowState
                };
            }

            WorkspaceViewModel.Instance.SaveSonarLogfileSettings();

            UserSettingsSerializer.SetBackgroundImages(WorkspaceModel.Instance.BackgroundImages);
            // DirectX assets are freed first, so SharpDX's object tracker then reports only the
            // objects that are still alive.
            DXAssetManager.Instance.free_dx_assets();
            ObjectTracker.ReportActiveObjects();
        }

        private void restore_window_state()
        {
            var windowState = UserSettingsSerializer.ApplicationWindowState;
            if (windowState != null)
            {
                // Ensure the restored window is visible on the main desktop. If part of the
                // window is not on the desktop, expand the window to use up that space.
                windowState.Height = Math.Min(SystemParameters.VirtualScreenHeight, windowState.Height);
                windowState.Width = Math.Min(SystemParameters.VirtualScreenWidth, windowState.Width);
                // A window whose vertical midpoint lies below the screen is moved up to sit on the
                // bottom edge: on a 1080-high screen, Y=900 with Height=400 gives 900+200=1100 >
                // 1080, so Y becomes 680.
                if (windowState.Y + windowState.Height / 2.0 > SystemParameters.VirtualScreenHeight)
                {
                    windowState.Y = SystemParameters.VirtualScreenHeight - windowState.Height;
                }
                // The same rule applies horizontally. A window that is at most half past the right
                // side passes this test and is moved later by the edge checks against the virtual
                // screen.
                if (windowState.X + windowState.Width / 2.0 > SystemParameters.VirtualScreenWidth)
                {
                    windowState.X = SystemParameters.VirtualScreenWidth - windowState.Width;
                }
                // This clamps to 0. The checks after the assignments then align the window against
                // the real virtual screen origin, which is negative when monitors sit left of or
                // above the primary one.
                windowState.X = Math.Max(0, windowState.X);
                windowState.Y = Math.Max(0, windowState.Y);
                Height = windowState.Height;
                Width = windowState.Width;
                Top = windowState.Y;
                Left = windowState.X;
                if (Top < SystemParameters.VirtualScreenTop)
                    Top = SystemParameters.VirtualScreenTop;
                if (Left < SystemParameters.VirtualScreenLeft)
                    Left = SystemParameters.VirtualScreenLeft;
                // Example on a 1920-wide screen at left 0: Left=1500 with Width=800 passes the
                // midpoint test (1500+400 ≤ 1920) but ends at 2300, so Left becomes 1120.
                if (Left + Width > SystemParameters.VirtualScreenLeft + SystemParameters.VirtualScreenWidth)
                    Left = SystemParameters.VirtualScreenWidth + SystemParameters.VirtualScreenLeft - Width;
                if (Top + Height > SystemParameters.VirtualScreenTop + SystemParameters.VirtualScreenHeight)
                    Top = SystemParameters.VirtualScreenHeight + SystemParameters.VirtualScreenTop - Height;
                WindowState = windowState.WindowState;
            }
        }

        /// <summary>
        /// Created once by AddSonarView and kept for the life of the window; a non-null
        /// _sonarViewWindow means the sonar document is already in DocumentGroup.
        /// </summary>
        private ContentPresenter _sonarViewerOuterContentPresenter;
        private DockWindow _sonarViewWindow;

        public void AddSonarView()
        {
            // The window is built only on the first call. It cannot dock, float or close, so it
            // stays in the document group from then on.
            if (_sonarViewWindow == null)
            {
                _sonarViewWindow = new DockWindow
                {
                    CanDockTop = false,
                    CanDockBottom = false,
                    CanDockLeft = false,
                    CanDockRight = false,
                    CloseButtonVisibility = Visibility.Hidden,
                    CanClose = false,
                    CanFloat = false,
                    Header = "Sonar View",
                    Name = "SonarView"
                };

                _sonarViewerOuterContentPresenter = new ContentPresenter();
                // The presenter's content is bound to
                // MainDisplayViewModel.Instance.SonarViewerViewModel, so the displayed sonar view
                // follows that property and this window does not have to be rebuilt.
                _sonarViewerOuterContentPresenter.SetBinding(ContentControl.ContentProperty, new System.Windows.Data.Binding("SonarViewerViewModel") { Source = MainDisplayViewModel.Instance });
                _sonarViewWindow.Content = _sonarViewerOuterContentPresenter;

                DocumentGroup.Items.Add(_sonarViewWindow);
                DocumentGroup.UpdateVisibility();
            }
            // Every call, the first or a later one, brings the sonar document to the front and
            // switches the ribbon to the SONAR tab.
            _sonarViewWindow.IsSelected = true;

            SetSelectedTab("SONAR");
        }

        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            restore_window_state();
        }

        private void MainWindow_ContentRendered(object sender, EventArgs e)
        {
            // Without the updater next to the program this returns false at once.
            if (CheckForUpdates.check_for_updates())
                Close();
        }


        /// <summary>
        /// Opens the application menu popup first, then picks the backstage page; if the menu's
        /// BackstageTab is not a Backstage, only the popup opens.
        /// </summary>
        private void OpenBackStageTab(int index)
        {
            (AppMenu as ButtonDropDown).IsPopupOpen = true;
            if (AppMenu.BackstageTab is Backstage backstage)
            {
                backstage.SelectedIndex = index;
            }
        }

        public void OpenImportBackstageTab()
        {
            OpenBackStageTab(BackStageImport);
        }

        public void OpenExportBackstageTab()
        {
            OpenBackStageTab(BackStageExport);
        }

        public void OpenSettingsBackstageTab()
        {
            OpenBackStageTab(BackStageSettings);
        }

        public void ToggleFileMenu(bool open)
        {
            (AppMenu as ButtonDropDown).IsPopupOpen = open;
        }

        /// <summary>
        /// Example: the routes panel is auto-hidden and collapsed; TogglePanel(true) pins it open
        /// and sets the flag, and TogglePanel(false) returns it to auto-hide. If the panel was
        /// already visible, neither call changes it.
        /// </summary>
        public void TogglePanel(bool open)
        {
            if (open)
            {
                // Handles the toggling of the Move Routes panel, which is sometimes hidden in
                // a collapsed area when the sonar viewer is opened
                _routesPanelWasHidden = RoutesDockWindow.IsAutoHide && !RoutesDockWindow.AutoHideOpen;
                if (_routesPanelWasHidden)
                {
                    RoutesDockWindow.AutoHideOpen = true;
                    RoutesDockWindow.IsAutoHide = false;
                }
            }
            else
            {
                if (_routesPanelWasHidden)
                {
                    RoutesDockWindow.IsAutoHide = true;
                    RoutesDockWindow.AutoHideOpen = false;
                }
            }
        }

        /// <summary>
        /// Selects the first ribbon tab whose Header is exactly the given string (case-sensitive)
        /// and returns it; with no match it returns null and leaves the selection as it is.
        /// </summary>
        public RibbonTab SetSelectedTab(string header)
        {
            foreach (var item in AppRibbon.Items)
            {
                if (item is RibbonTab tab && (string)tab.Header == header)
                {
                    AppRibbon.SetSelectedItem(tab);
                    return tab;
                }
            }
            return null;
        }
    }
}
