/*
 * Holds the text shown in the close-confirmation dialog and offers a command that flags the save
 * window to be shown, then closes the dialog with OK.
 */
using GalteZo.Core;

namespace GalteZo.ViewModels
{
    class ConfirmApplicationCloseViewModel : DialogPopupViewModel
    {
        public string WindowTitle { get; set; }
        public string WarningMessage { get; set; }
        public string ProceedButtonText { get; set; }
        public bool ShowSaveWindowOnClose { get; set; }

        public DelegateCommand SaveWaypoints => new DelegateCommand(p =>
        {
            ShowSaveWindowOnClose = true;
            OK();
        });
    }
}
