/*
 * Ribbon main window that restores its saved placement on load and, when closing, checks for
 * unsaved work, saves placement and settings, and frees DirectX resources. Placement travels
 * through DisplaySettings: OnWindowClosing writes it and RestoreWindowState reads it back and fits
 * it to the virtual screen. Other code drives the UI through the public helpers, which open
 * backstage pages, show a pages dock window built on first use, select ribbon tabs by header, and
 * pin an auto-hidden dock panel for a while. A cancelled close returns before any saving or
 * cleanup.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using AppViewModels;
using DevComponents.WpfDock;
using DevComponents.WpfRibbon;
using GongSolutions.Wpf.DragDrop.Utilities;
using GalteZo.UserSettings;
using SharpDX.Diagnostics;

namespace Views
{
	/// <summary>
	/// Interaction logic for MainWindow2.xaml
	/// </summary>
	public sealed partial class MainWindow2 : RibbonWindow
	{
		private ContentPresenter pagesPresenter;
		private DockWindow pagesWindow;
		/// <summary>
		/// Set by SetAutoHideState(true) and read by the matching SetAutoHideState(false) call.
		/// </summary>
		private bool wasAutoHidden;

		public MainWindow2()
		{
			InitializeComponent();
			this.Loaded += new RoutedEventHandler(this.OnLoaded);
			this.ContentRendered += OnContentRendered;
			// Runs during construction, before Loaded calls RestoreWindowState, so any settings
			// upgrade happens before placement is read.
			DisplaySettings.check_for_upgrade();
			this.Closing += new CancelEventHandler(this.OnWindowClosing);
		}

		public static string ReadResourceText(string resourceName)
		{
			// The name must match a manifest resource of this assembly; a missing name gives a
			// null stream, and the StreamReader constructor throws on null.
			return new StreamReader(Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName)).ReadToEnd();
		}

		/// <summary>
		/// When UnsavedChanges reports unsaved work, the close is confirmed first. A false result cancels, and
		/// choosing to save cancels and opens the save page. A null result lets the close go ahead.
		/// </summary>
		private void OnWindowClosing(object sender, CancelEventArgs e)
		{
			if (AssetSessionStatics.UnsavedChanges())
			{
				CloseConfirmationModel model = new CloseConfirmationModel
				{
					WindowTitle = StringResources.cfa(997673965),
					WarningMessage = StringResources.cfa(997673933),
					ProceedButtonText = StringResources.cfa(997672983)
				};
				bool? result = new HelpWindow
				{
					WindowStartupLocation = WindowStartupLocation.CenterOwner,
					Owner = this,
					DataContext = model
				}.ShowDialog();
				if (result == false)
				{
					e.Cancel = true;
					return;
				}
				if (model.ShowSaveWindowOnClose)
				{
					e.Cancel = true;
					ShowBackstageSavePage();
					return;
				}
			}
			// Placement is written only for a window that is not minimized and has a non-zero
			// size; otherwise the last saved placement is kept.
			if (WindowState != WindowState.Minimized && Width != 0d && Height != 0d)
			{
				DisplaySettings.ApplicationWindowState(new ApplicationWindowState
				{
					X = Left,
					Y = Top,
					Width = Width,
					Height = Height,
					WindowState = WindowState
				});
			}
			AssetSessionStatics.SaveSonarLogfileSettings();
			CleanupService.Instance().free_dx_assets();
			// Runs after the DirectX assets are freed, so it reports only objects that are still
			// alive at that point.
			ObjectTracker.ReportActiveObjects();
		}

		private void RestoreWindowState()
		{
			// Null when nothing has been saved, which leaves the size and position set in XAML.
			ApplicationWindowState state = DisplaySettings.ApplicationWindowState();
			if (state != null)
			{
				state.Height = Math.Min(SystemParameters.VirtualScreenHeight, state.Height);
				state.Width = Math.Min(SystemParameters.VirtualScreenWidth, state.Width);
				// Pulls the window back when its centre would lie past the screen extent: with a
				// screen height of 1080, a height of 800 and a Y of 900, 900 + 400 > 1080, so Y
				// becomes 280.
				if (state.Y + state.Height / 2d > SystemParameters.VirtualScreenHeight)
				{
					state.Y = SystemParameters.VirtualScreenHeight - state.Height;
				}
				if (state.X + state.Width / 2d > SystemParameters.VirtualScreenWidth)
				{
					state.X = SystemParameters.VirtualScreenWidth - state.Width;
				}
				state.X = Math.Max(0d, state.X);
				state.Y = Math.Max(0d, state.Y);
				Height = state.Height;
				Width = state.Width;
				Top = state.Y;
				Left = state.X;
				// These checks clamp against the virtual-screen rectangle including its origin,
				// which on multi-monitor layouts can be non-zero or negative.
				if (Top < SystemParameters.VirtualScreenTop)
				{
					Top = SystemParameters.VirtualScreenTop;
				}
				if (Left < SystemParameters.VirtualScreenLeft)
				{
					Left = SystemParameters.VirtualScreenLeft;
				}
				if (Left + Width > SystemParameters.VirtualScreenLeft + SystemParameters.VirtualScreenWidth)
				{
					Left = SystemParameters.VirtualScreenWidth + SystemParameters.VirtualScreenLeft - Width;
				}
				if (Top + Height > SystemParameters.VirtualScreenTop + SystemParameters.VirtualScreenHeight)
				{
					Top = SystemParameters.VirtualScreenHeight + SystemParameters.VirtualScreenTop - Height;
				}
				// Applied after the bounds, so the normal bounds are already set before the window
				// is maximized.
				WindowState = state.WindowState;
			}
		}

		public void ShowPagesWindow()
		{
			if (pagesWindow == null)
			{
				pagesWindow = new DockWindow
				{
					CanDockTop = false,
					CanDockBottom = false,
					CanDockLeft = false,
					CanDockRight = false,
					CloseButtonVisibility = Visibility.Collapsed,
					CanClose = false,
					CanFloat = false,
					Header = StringResources.cfa(997673058),
					Name = StringResources.cfa(997673037)
				};
				pagesPresenter = new ContentPresenter();
				// The content follows a property of the shared MapViewModel instance, with the
				// binding path taken from a resource string.
				pagesPresenter.SetBinding(ContentControl.ContentProperty, new Binding(StringResources.cfa(997673053)) { Source = MapViewModel.Instance });
				pagesWindow.Content = pagesPresenter;
				dockWindowGroup.Items.Add(pagesWindow);
				dockWindowGroup.UpdateVisibility();
			}
			// Reached on every call, so later calls reselect the existing window and switch the
			// ribbon tab.
			pagesWindow.IsSelected = true;
			SelectRibbonTab(StringResources.cfa(997673126));
		}

		private void OnLoaded(object sender, RoutedEventArgs e)
		{
			this.RestoreWindowState();
		}

		private void ShowBackstagePage(int index)
		{
			// Opens the popup first; when the backstage tab is not a Backstage, only the popup
			// opens.
			applicationMenu.IsPopupOpen = true;
			Backstage backstage = applicationMenu.BackstageTab as Backstage;
			if (backstage != null)
			{
				backstage.SelectedIndex = index;
			}
		}

		public void ShowBackstageFirstPage()
		{
			this.ShowBackstagePage(0);
		}

		public void ShowBackstageSavePage()
		{
			this.ShowBackstagePage(1);
		}

		public void ShowBackstageThirdPage()
		{
			this.ShowBackstagePage(2);
		}

		public void SetApplicationMenuOpen(bool isOpen)
		{
			applicationMenu.IsPopupOpen = isOpen;
		}

		public void SetAutoHideState(bool isActive)
		{
			if (isActive)
			{
				// Only a panel that is auto-hidden and collapsed gets pinned open, and only that
				// case is undone on the false call. For example, IsAutoHide true with AutoHideOpen
				// false becomes pinned and later returns to collapsed auto-hide. A second true
				// call before the false call overwrites the flag.
				wasAutoHidden = secondDockWindow.IsAutoHide && !secondDockWindow.AutoHideOpen;
				if (wasAutoHidden)
				{
					secondDockWindow.AutoHideOpen = true;
					secondDockWindow.IsAutoHide = false;
				}
			}
			else if (wasAutoHidden)
			{
				secondDockWindow.IsAutoHide = true;
				secondDockWindow.AutoHideOpen = false;
			}
		}

		public RibbonTab SelectRibbonTab(string header)
		{
			foreach (object item in (IEnumerable)ribbon.Items)
			{
				// Header is cast to string, so this expects string headers. The first matching tab
				// is selected; when none matches, null is returned and the selection is left as it
				// was.
				if (item is RibbonTab && (string)((RibbonTab)item).Header == header)
				{
					ItemsControlExtensions.SetSelectedItem(ribbon, item);
					return (RibbonTab)item;
				}
			}
			return null;
		}
	}
}
