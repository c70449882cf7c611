/*
 * Defines the application's shared routed UI commands and their keyboard shortcuts. Each command
 * is created once in a static field, and its property hands back that same instance, so any input
 * binding or handler that uses a property refers to one shared object. The static constructor then
 * adds key gestures to four of the commands: Return for Edit and CommitEdit, Ctrl+G for GoToAsset,
 * and Escape for CancelEdit.
 */
using GalteZo.Properties;
using System.Windows.Input;

namespace GalteZo.Commands
{
    public static class RoutedUICommands
    {
        /// <summary>
        /// The display text comes from the localized resources, while the second argument is the
        /// fixed command name.
        /// </summary>
        private static RoutedUICommand edit = new RoutedUICommand(Resources.Menu_Edit, "Edit", typeof(RoutedUICommands));
        public static RoutedUICommand Edit
        {
            get
            {
                return edit;
            }
        }

        private static RoutedUICommand goto_ = new RoutedUICommand(Resources.Menu_go_to, "Goto", typeof(RoutedUICommands));
        public static RoutedUICommand GoToAsset
        {
            get
            {
                return goto_;
            }
        }

        private static RoutedUICommand cancel = new RoutedUICommand("Cancel Edit", "CancelEdit", typeof(RoutedUICommands));
        public static RoutedUICommand CancelEdit
        {
            get
            {
                return cancel;
            }
        }

        private static RoutedUICommand forward = new RoutedUICommand("Move Forward", "MoveForward", typeof(RoutedUICommands));
        public static RoutedUICommand MoveForward
        {
            get
            {
                return forward;
            }
        }

        private static RoutedUICommand back = new RoutedUICommand("Move Back", "MoveBack", typeof(RoutedUICommands));
        public static RoutedUICommand MoveBack
        {
            get
            {
                return back;
            }
        }
        /// <summary>
        /// The text shown for this command is the same resource string Edit uses, so both appear
        /// with the same label.
        /// </summary>
        private static RoutedUICommand commit = new RoutedUICommand(Resources.Menu_Edit, "Commit Edit", typeof(RoutedUICommands));
        public static RoutedUICommand CommitEdit
        {
            get
            {
                return commit;
            }
        }


        private static RoutedUICommand crop = new RoutedUICommand("Crop", "Crop", typeof(RoutedUICommands));
        public static RoutedUICommand Crop
        {
            get
            {
                return crop;
            }
        }

        /// <summary>
        /// Static field initializers run before this body, so every field is already constructed
        /// when its gestures are added. Edit and CommitEdit both get Return, so which one acts
        /// depends on which command bindings are active where the key is pressed.
        /// </summary>
        static RoutedUICommands()
        {
            edit.InputGestures.Add(new KeyGesture(Key.Return));
            commit.InputGestures.Add(new KeyGesture(Key.Return));
            goto_.InputGestures.Add(new KeyGesture(Key.G, ModifierKeys.Control));
            cancel.InputGestures.Add(new KeyGesture(Key.Escape, ModifierKeys.None));
        }
    }
}
