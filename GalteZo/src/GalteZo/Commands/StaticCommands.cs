/*
 * Offers application-level commands that open the About box, the Settings dialog and the import
 * and export backstage tabs. Each getter builds a new DelegateCommand on every access, and every
 * handler ignores its parameter. The dialogs open modally, owned by and centered over the
 * application's main window. The import and export commands act only when the main window is a
 * MainWindow and do nothing otherwise.
 */
using GalteZo.Controls;
using GalteZo.Core;
using GalteZo.ViewModels;
using System.Windows;
using Views;

namespace GalteZo.Commands
{
    public class StaticCommands
    {
        public static DelegateCommand ShowAboutBoxCommand
        {
            get
            {
                return new DelegateCommand(
                (p) =>
                {
                    // A fresh view model is created on each invocation, so the dialog never
                    // carries over state from an earlier showing.
                    AboutBoxViewModel dataContext = new AboutBoxViewModel();
                    Window aboutBox = new AboutWindow()
                    {
                        DataContext = dataContext,
                        WindowStartupLocation = WindowStartupLocation.CenterOwner,
                        Owner = System.Windows.Application.Current.MainWindow,
                    };
                    // ShowDialog blocks until the About window is closed.
                    aboutBox.ShowDialog();
                }
                );
            }
        }

        public static DelegateCommand ShowImportCommand
        {
            get
            {
                return new DelegateCommand(
                (p) =>
                {
                    // The "as" cast yields null when no main window exists or it is some other
                    // type, and the null check then skips the call.
                    MainWindow mw = System.Windows.Application.Current.MainWindow as MainWindow;
                    if (mw != null)
                        mw.OpenImportBackstageTab();
                }
                );
            }
        }

        public static DelegateCommand ShowExportCommand
        {
            get
            {
                return new DelegateCommand(
                (p) =>
                {
                    MainWindow mw = System.Windows.Application.Current.MainWindow as MainWindow;
                    if (mw != null)
                        mw.OpenExportBackstageTab();
                }
                );
            }
        }

        public static DelegateCommand ShowSettingsCommand
        {
            get
            {
                return new DelegateCommand(
                (p) =>
                {
                    SettingsDialogViewModel dataContext = new SettingsDialogViewModel();
                    Window aboutBox = new SettingsWindow()
                    {
                        DataContext = dataContext,
                        WindowStartupLocation = WindowStartupLocation.CenterOwner,
                        Owner = System.Windows.Application.Current.MainWindow,
                    };
                    aboutBox.ShowDialog();
                }
                );
            }
        }
    }
}
