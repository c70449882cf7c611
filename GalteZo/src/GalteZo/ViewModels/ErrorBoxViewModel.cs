/*
 * View model for the error dialog. It can expand the message to include the details, copy the
 * combined text to the clipboard, or open a mail client with a prefilled report. FullMessage
 * builds the combined text once and caches it; ShowDetails replaces Message with that text, then
 * disables itself.
 */
using GalteZo.ViewModels;
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using GalteZo.Core;


namespace GalteZo.ViewModels
{
    public class ErrorBoxViewModel : DialogPopupViewModel
    {
        /// <summary>
        /// Set by show_details and read by the CanExecute of ShowDetails.
        /// </summary>
        private bool details_shown = false;

        public string Title { get; set; } // The title of the popup box
        public string Header { get; set; }
        public string Message { get; set; }

        public string HelpLink { get; set; }

        public string CloseButtonText { get; set; } // The text placed in the close button of the dialog.
        public bool ShowCancelButton { get; set; } // Show or hide the Cancel button on the dialog.
        
        public bool ShowErrorTools { get; set; }

        public string Details { get; set; }
        public bool ShowDetailsButton => Details != null;

        private string _fullMessage = string.Empty;

        /// <summary>
        /// Built on first read and cached. For Message "Load failed" and Details "trace" it gives
        /// "Load failed\ntrace". Because it is cached, show_details assigning it back to Message
        /// does not append the details twice.
        /// </summary>
        private string FullMessage
        {
            get
            {
                if (_fullMessage == string.Empty)
                {
                    _fullMessage = Message;
                    if (Details != null)
                    {
                        _fullMessage += "\n";
                        _fullMessage += Details;
                    }
                }
                return _fullMessage;
            }
        }

        private void MailErrorReport()
        {
            var uri = "mailto:support@errorreports.example" + "?subject=LorroZo Error Report" + "&body=If you have a moment, please include a short comment describing what you were doing within LorroZo when the error ocurred." + "\n\n\n" + FullMessage;

            try
            {
                // Newlines are encoded as %0D%0A for the mailto body; any failure to start a mail
                // client is swallowed.
                Process.Start(uri.Replace("\n", "%0D%0A"));
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Each of these command properties returns a new command on every read.
        /// </summary>
        public ICommand MailReport => new DelegateCommand(p => MailErrorReport());

        public DelegateCommand ShowDetails => new DelegateCommand(p => show_details(), p => details_shown == false);

        public ICommand CopyDetails => new DelegateCommand(p => Clipboard.SetText(FullMessage) );

        private void show_details()
        {
            details_shown = true;
            Message = FullMessage;
            // Message is an auto-property, so the view is notified by hand.
            NotifyPropertyChanged("Message");
        }
    }
}
