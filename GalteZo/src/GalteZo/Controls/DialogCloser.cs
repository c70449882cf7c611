/*
 * Lets bindings close a dialog through an attached bool? DialogResult, which is copied onto the
 * owning Window whenever it changes.
 */
using System.Windows;

namespace GalteZo.Controls
{
    public static class DialogCloser
    {
        public static readonly DependencyProperty DialogResultProperty = DependencyProperty.RegisterAttached(
            "DialogResult",
            typeof(bool?),
            typeof(DialogCloser),
            new PropertyMetadata(DialogResultChanged));

        /// <summary>
        /// Targets that are not a Window are ignored; assigning DialogResult closes a window shown
        /// with ShowDialog.
        /// </summary>
        private static void DialogResultChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is Window window)
                window.DialogResult = e.NewValue as bool?;
        }
        public static void SetDialogResult(Window target, bool? value)
        {
            target.SetValue(DialogResultProperty, value);
        }
    }
}
