// Stand-in for VMCommanding (CommandSink, ICommandSink): view models register routed commands with a predicate and an action.
using System;
using System.Collections.Generic;
using System.Windows.Input;

namespace VMCommanding
{
    /// <summary>Something that can decide on and run commands routed to it by a CommandSinkBinding.</summary>
    public interface ICommandSink
    {
        bool CanExecuteCommand(ICommand command, object parameter, out bool handled);
        void ExecuteCommand(ICommand command, object parameter, out bool handled);
    }

    /// <summary>Keeps, per command, the predicate and the action a view model registered.</summary>
    public class CommandSink : ICommandSink
    {
        private readonly Dictionary<ICommand, Predicate<object>> _canExecute = new Dictionary<ICommand, Predicate<object>>();
        private readonly Dictionary<ICommand, Action<object>> _execute = new Dictionary<ICommand, Action<object>>();

        public void RegisterCommand(ICommand command, Predicate<object> canExecute, Action<object> execute)
        {
            if (command == null) throw new ArgumentNullException(nameof(command));
            _canExecute[command] = canExecute;
            _execute[command] = execute;
        }

        public bool CanExecuteCommand(ICommand command, object parameter, out bool handled)
        {
            handled = command != null && _canExecute.ContainsKey(command);
            if (!handled) return false;
            var predicate = _canExecute[command];
            return predicate == null || predicate(parameter);
        }

        public void ExecuteCommand(ICommand command, object parameter, out bool handled)
        {
            handled = command != null && _execute.ContainsKey(command);
            if (handled) _execute[command]?.Invoke(parameter);
        }
    }
}
