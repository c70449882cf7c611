/*
 * Gives dialog view models shared OK and Cancel commands that set DialogResult and IsOpen. Derived
 * classes override OK, Cancel or CanExecuteOK to add work or checks. Both commands are created on
 * first read and then reused.
 */
using GalteZo.Core;

namespace GalteZo.ViewModels
{
    /// <summary>
    /// Class provides basis to setup OK/Cancel button functionality in derived classes when used with Window classes 
    /// and Window.ShowDialog
    /// </summary>
    public class DialogPopupViewModel : ObservableObject
    {
        private DelegateCommand _cancel_command;
        private bool? _dialog_result;
        private bool _is_open;

        private DelegateCommand _ok_command;

        public DelegateCommand CancelCommand
        {
            get
            {
                if (_cancel_command == null)
                {
                    _cancel_command = new DelegateCommand((p) => Cancel());
                }
                return _cancel_command;
            }
        }

        public DelegateCommand OKCommand
        {
            get
            {
                // OK is enabled through CanExecuteOK, which allows it unless a derived class
                // overrides it.
                if (_ok_command == null) _ok_command = new DelegateCommand(p => OK(), p => CanExecuteOK());
                return _ok_command;
            }
        }

        public bool? DialogResult
        {
            get => _dialog_result;
            set
            {
                _dialog_result = value;
                NotifyPropertyChanged(nameof(DialogResult));
            }
        }

        public bool IsOpen
        {
            get => _is_open;
            set
            {
                _is_open = value;
                NotifyPropertyChanged(nameof(IsOpen));
            }
        }

        protected virtual void OK()
        {
            DialogResult = true;
            IsOpen = false;
        }

        protected virtual bool CanExecuteOK()
        {
            return true;
        }

        protected virtual void Cancel()
        {
            // Cancel clears IsOpen before setting DialogResult false, the reverse of the order
            // used by OK.
            IsOpen = false;
            DialogResult = false;
        }
    }
}
