/*
 * Immutable data for a message dialog: a title, the message text, and whether to show a Cancel
 * button, which is shown unless the caller passes false.
 */
namespace GalteZo.ViewModels
{
    public class MessageWindowViewModel : DialogPopupViewModel
    {
        public bool ShowCancelButton { get; }
        public string MessageText { get; }
        public string Title { get; }

        public MessageWindowViewModel(string title, string message, bool showCancel = true)
        {
            Title = title;
            MessageText = message;
            ShowCancelButton = showCancel;
        }
    }
}
