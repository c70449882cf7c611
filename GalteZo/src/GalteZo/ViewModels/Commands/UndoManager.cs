/*
 * Keeps the application's single undo history. Each recorded command sits on the undo stack; Undo
 * calls Restore and moves the command to the redo stack, and Redo calls Execute and moves it back.
 * A temporary pair of stacks can be swapped in and later swapped out, and the outer history stays
 * untouched in between. The save flag on the top undo command marks the saved state, and
 * HasUnsavedChanges is computed from it. Each change to the stacks raises a change notification
 * for HasUnsavedChanges.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using GalteZo.Core;

namespace GalteZo.ViewModels.Commands
{
    public class UndoManager : ObservableObject
    {
        #region Static members

        private static UndoManager _instance;

        #endregion

        #region Members

        /// <summary>
        /// Holds the outer history while a temporary pair is active; null otherwise.
        /// </summary>
        private Stack<ModelCommand> _cachedRedoStack;

        private Stack<ModelCommand> _cachedUndoStack;


        private Stack<ModelCommand> _redoStack;

        private Stack<ModelCommand> _undoStack;

        #endregion

        #region Properties

        public static UndoManager Instance => _instance ?? (_instance = new UndoManager());
       
        #endregion

        #region Constructor

        private UndoManager()
        {
        }

        #endregion

        /// <summary>
        /// Sets the current stacks aside and starts empty ones. PopTemporaryUndoStack must follow
        /// to get the outer stacks back, and whatever is on the temporary stacks is dropped at that
        /// point.
        /// </summary>
        public void PushTemporaryUndoStack()
        {
            _cachedRedoStack = _redoStack;

            _cachedUndoStack = _undoStack;

            _undoStack = new Stack<ModelCommand>();

            _redoStack = new Stack<ModelCommand>();
        }

        public void PopTemporaryUndoStack()
        {
            _redoStack = _cachedRedoStack;

            _undoStack = _cachedUndoStack;

            _cachedUndoStack = null;

            _cachedRedoStack = null;
        }

        /// <summary>
        /// Created on first access, so callers get a stack even before any command runs or after an
        /// empty cache is popped.
        /// </summary>
        public Stack<ModelCommand> UndoStack => _undoStack ?? (_undoStack = new Stack<ModelCommand>());

        public Stack<ModelCommand> RedoStack => _redoStack ?? (_redoStack = new Stack<ModelCommand>());

        public string UndoString => UndoStack.Count > 0 ? UndoStack.Peek().Description : string.Empty;

        public string RedoString => RedoStack.Count > 0 ? RedoStack.Peek().Description : string.Empty;

        public bool CanUndo => UndoStack.Count > 0;

        public bool CanRedo => RedoStack.Count > 0;

        #region Functions

        /// <summary>
        /// A command without Restore is run but not recorded, and the redo stack is cleared either
        /// way.
        /// </summary>
        public void ExecuteCommand(ModelCommand command)
        {
            command.Execute();

            if (command.Restore != null)
                UndoStack.Push(command);

            RedoStack.Clear();

            NotifyPropertyChanged(nameof(HasUnsavedChanges));
        }

        public void Undo()
        {
            if (UndoStack.Count <= 0)
            {
                return;
            }

            ModelCommand lastCommand = UndoStack.Pop();

            lastCommand.Restore();

            RedoStack.Push(lastCommand);

            NotifyPropertyChanged(nameof(HasUnsavedChanges));
        }

        public void Redo()
        {
            if (RedoStack.Count <= 0)
            {
                return;
            }

            ModelCommand lastCommand = RedoStack.Pop();

            lastCommand.Execute();

            UndoStack.Push(lastCommand);

            NotifyPropertyChanged(nameof(HasUnsavedChanges));
        }


        /// <summary>
        /// Menu items bound to the WPF routed Undo and Redo commands, each with a 16 by 16 icon
        /// loaded from the application's resources.
        /// </summary>
        public IEnumerable<object> ProvideMenuItems()
        {
            return new List<object>
            {
                new MenuItem
                {
                    Command = ApplicationCommands.Undo,
                    Icon = new Image
                    {
                        Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Resources/Images/Undo.png")),
                        Height = 16,
                        Width = 16
                    }
                },
                new MenuItem
                {
                    Command = ApplicationCommands.Redo,
                    Icon = new Image
                    {
                        Source =
                            new System.Windows.Media.Imaging.BitmapImage(
                                new Uri("pack://application:,,,/Resources/Images/Redo.png")),
                        Height = 16,
                        Width = 16
                    }
                },
            };
        }

        /// <summary>
        /// &amp;&amp; binds before ||, so changes are unsaved when the top undo command is not the
        /// saved one, or when a set-aside outer history is not empty. CanUndo reads UndoStack
        /// first, which creates _undoStack, so the direct Peek is never on a null stack.
        /// </summary>
        public bool HasUnsavedChanges => CanUndo && !_undoStack.Peek().SaveFlag || _cachedUndoStack?.Any() ==
                                         true;

        public void SetSaveFlag()
        {
            // Marks the current top command and clears any mark an earlier save left on another;
            // after undoing past it or doing new work the top differs, so changes show as unsaved again.
            foreach (var command in UndoStack.Concat(RedoStack))
            {
                command.SaveFlag = false;
            }

            if (CanUndo)
            {
                _undoStack.Peek().SaveFlag = true;
            }

            NotifyPropertyChanged(nameof(HasUnsavedChanges));
        }

        #endregion
    }
}
