/*
 * Base for undoable edits. Each subclass here sets Execute, Restore and a Description in its
 * constructor, and callers invoke the two delegates to do and undo the change.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using LorroZo.Models.GPSAssets;

namespace GalteZo.ViewModels.Commands
{
    public class ModelCommand
    {
        public virtual ExecuteDelegate Execute { get; set; }

        public virtual RestoreDelegate Restore { get; set; }

        public virtual string Description { get; set; }

        public bool SaveFlag { get; set; }

        public delegate void ExecuteDelegate();

        public delegate void RestoreDelegate();
    }
}
