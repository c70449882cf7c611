// Stand-in for VMCommanding (CommandSinkBinding): the XAML side that forwards CommandBindings to an ICommandSink.
using System.Windows;
using System.Windows.Input;

namespace VMCommanding
{
    /// <summary>
    /// A CommandBinding whose CanExecute and Executed ask an ICommandSink. The sink is either set on
    /// the binding itself or, through the attached CommandSinkBinding.CommandSink, on the element
    /// that holds the binding in its CommandBindings. A sink that does not know the command leaves
    /// the event unhandled, so it routes on to the next binding up the tree.
    /// </summary>
    public class CommandSinkBinding : CommandBinding
    {
        public CommandSinkBinding()
        {
            CanExecute += OnCanExecute;
            Executed += OnExecuted;
        }

        public ICommandSink CommandSink { get; set; }

        private ICommandSink SinkFor(object sender)
        {
            return CommandSink ?? (sender is DependencyObject d ? GetCommandSink(d) : null);
        }

        private void OnCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            var sink = SinkFor(sender);
            if (sink == null) return;
            e.CanExecute = sink.CanExecuteCommand(e.Command, e.Parameter, out bool handled);
            e.Handled = handled;
        }

        private void OnExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            var sink = SinkFor(sender);
            if (sink == null) return;
            sink.ExecuteCommand(e.Command, e.Parameter, out bool handled);
            e.Handled = handled;
        }

        public static readonly DependencyProperty CommandSinkProperty = DependencyProperty.RegisterAttached(
            "CommandSink", typeof(ICommandSink), typeof(CommandSinkBinding), new UIPropertyMetadata(null, OnCommandSinkChanged));

        public static ICommandSink GetCommandSink(DependencyObject obj) => (ICommandSink)obj.GetValue(CommandSinkProperty);

        public static void SetCommandSink(DependencyObject obj, ICommandSink value) => obj.SetValue(CommandSinkProperty, value);

        /// <summary>Hands the new sink to every CommandSinkBinding already in the element's CommandBindings.</summary>
        private static void OnCommandSinkChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            CommandBindingCollection bindings = (d as UIElement)?.CommandBindings ?? (d as ContentElement)?.CommandBindings;
            if (bindings == null) return;
            foreach (var binding in bindings)
            {
                if (binding is CommandSinkBinding sinkBinding) sinkBinding.CommandSink = e.NewValue as ICommandSink;
            }
            CommandManager.InvalidateRequerySuggested();
        }
    }
}
