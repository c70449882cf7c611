/*
 * Provides the view models used to edit trail properties from the toolbar and from the edit
 * dialog. The colour selector maps between a palette index and a colour, and when it persists, it
 * issues an undoable modify command for the trails selected in the workspace. The toolbar view
 * model applies colour and visibility changes immediately through the undo manager. The dialog
 * view model holds name, description, colour, visibility and recording values and applies them in
 * a single command on OK. Both view models prefill a field only when every trail has the same
 * value for it, and leave the field null otherwise.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using LorroZo.Models.GPSAssets.Trails;
using GalteZo.Core;
using GalteZo.GeoPlotter;
using GalteZo.ViewModels.Commands;
using Color = System.Windows.Media.Color;

namespace GalteZo.ViewModels
{
    public class TrailColourSelectorViewModel : ObservableObject
    {
        private readonly bool _persistChanges;
        private Color? _selectedColour;

        /// <summary>
        /// A null or out-of-range id leaves no colour selected. For example, an id of -1, or one
        /// equal to Colours.Count, gives a SelectedColour of null.
        /// </summary>
        public TrailColourSelectorViewModel(int? colourId, bool persistChanges)
        {
            if (colourId.HasValue &&
                colourId.Value >= 0 && colourId.Value < Colours.Count)
            {
                _selectedColour = Colours[colourId.Value];
            }

            _persistChanges = persistChanges;
        }

        /// <summary>
        /// This is the colour's position in the shared palette. A colour that is not in the palette
        /// gives -1 through IndexOf.
        /// </summary>
        public int? ColourId => SelectedColour == null ? default(int?) : Colours.IndexOf(SelectedColour.Value);

        public List<Color> Colours => TrailViewModel.Colours;

        public Color? SelectedColour
        {
            get { return _selectedColour; }
            set
            {
                _selectedColour = value;
                // The colour is stored in every case, but the command and the notification happen
                // only when persisting a non-null colour. The command targets whatever trails the
                // workspace collection currently has selected.
                if (_persistChanges && value != null)
                {
                    var modifyCommand = new ModifyTrailsCommand(
                        WorkspaceViewModel.Instance.TrailCollectionViewModel,
                        WorkspaceViewModel.Instance.TrailCollectionViewModel.SelectedAssets.Select(p => p.Model).ToList(),
                        null,
                        null,
                        null,
                        ColourId, null);

                    UndoManager.Instance.ExecuteCommand(modifyCommand);

                    NotifyPropertyChanged(nameof(SelectedColour));
                }
            }
        }
    }

    public class TrailToolbarBarEditControlViewModel : ObservableObject
    {
        private readonly TrailCollectionViewModel _viewModel;
        private int? _colourId;
        private bool? _visible;

        /// <summary>
        /// For example, one selected trail gives "Edit 1 Trail" and three give "Edit 3 Trails".
        /// </summary>
        public string Title => $"Edit {_viewModel.SelectedAssets.Count} Trail{(_viewModel.SelectedAssets?.Count > 1 ? "s" : string.Empty)}";

        public bool ShowCreateRoute { get; }

        public TrailColourSelectorViewModel ColourSelectorViewModel { get; }

        public TrailToolbarBarEditControlViewModel(TrailCollectionViewModel viewModel)
        {
            _viewModel = viewModel;
            ShowCreateRoute = _viewModel.SelectedAssets.Count == 1;

            // The fields are filled before the selector is created, so the selector starts on the
            // colour all selected trails share, or on none.
            PopulateFields();

            ColourSelectorViewModel = new TrailColourSelectorViewModel(ColourId, true);
        }

        public int? ColourId
        {
            get { return _colourId; }
            // Every assignment issues a modify command, even one that repeats the current value.
            // No change notification is raised.
            set
            {
                _colourId = value;
                var modifyCommand = new ModifyTrailsCommand(
                    WorkspaceViewModel.Instance.TrailCollectionViewModel,
                    _viewModel.SelectedAssets.Select(p => p.Model).ToList(),
                    null,
                    null,
                    null,
                    _colourId, 
                    null);

                UndoManager.Instance.ExecuteCommand(modifyCommand);
            }
        }

        public bool? Visible
        {
            get { return _visible; }
            set
            {
                _visible = value;
                // Visible was just assigned, so the command carries the new value in its first
                // value argument and null for the others.
                var modifyCommand = new ModifyTrailsCommand(
                    WorkspaceViewModel.Instance.TrailCollectionViewModel,
                    _viewModel.SelectedAssets.Select(p => p.Model).ToList(),
                    Visible,
                    null,
                    null,
                    null,
                    null);

                UndoManager.Instance.ExecuteCommand(modifyCommand);

                NotifyPropertyChanged(nameof(Visible));
            }
        }

        /// <summary>
        /// The backing fields are written directly so that the setters, which issue commands, do
        /// not run. For example, colour ids 2 and 2 give 2, while 2 and 5 leave the field null.
        /// </summary>
        private void PopulateFields()
        {
            // Populate the edit fields from the current trail
            // Only if there is no ambiguity in the values
            if (_viewModel.SelectedAssets.Select(p => p.ColourId).Distinct().Count() == 1)
            {
                _colourId = _viewModel.SelectedAssets[0].ColourId;
            }

            if (_viewModel.SelectedAssets.Select(p => p.Visible).Distinct().Count() == 1)
            {
                _visible = _viewModel.SelectedAssets[0].Visible;
            }
        }
    }

    public class TrailEditDialogViewModel : DialogPopupViewModel
    {
        private readonly List<TrailViewModel> _trails;
        private string _name;
        private string _description;
        private int? _colourId;
        private bool? _recording;
        private bool? _visible;

        /// <summary>
        /// For example, this reads "Edit 1 Trail" for one trail and "Edit 4 Trails" for four.
        /// </summary>
        public string Title => $"Edit {_trails.Count} Trail{(_trails?.Count > 1 ? "s" : string.Empty)}";

        public bool ShowCreateRoute { get; }

        public TrailColourSelectorViewModel ColourSelectorViewModel { get; }

        public TrailEditDialogViewModel(List<TrailViewModel> trails)
        {
            _trails = trails;
            ShowCreateRoute = trails.Count == 1;

            PopulateFields();

            // This selector does not persist, so picking a colour in the dialog only records it.
            // OK reads the colour from this selector, not from this view model's ColourId
            // property.
            ColourSelectorViewModel = new TrailColourSelectorViewModel(ColourId, false);
        }

        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
                NotifyPropertyChanged(nameof(Name));
            }
        }

        public string Description
        {
            get { return _description; }
            set
            {
                _description = value;
            }
        }

        public int? ColourId
        {
            get { return _colourId; }
            set
            {
                _colourId = value;
            }
        }

        public bool? Recording
        {
            get { return _recording; }
            set
            {
                _recording = value;
            }
        }

        public bool? Visible
        {
            get { return _visible; }
            set
            {
                _visible = value;
            }
        }

        /// <summary>
        /// The same rule applies to all five fields: a field is set only when every trail has the
        /// same value for it. Otherwise the field keeps its default, null.
        /// </summary>
        private void PopulateFields()
        {
            // Populate the edit fields from the current trail
            // Only if there is no ambiguity in the values
            if (_trails.Select(p => p.Name).Distinct().Count() == 1)
            {
                _name = _trails[0].Name;
            }

            if (_trails.Select(p => p.Description).Distinct().Count() == 1)
            {
                _description = _trails[0].Description;
            }

            if (_trails.Select(p => p.ColourId).Distinct().Count() == 1)
            {
                _colourId = _trails[0].ColourId;
            }

            if (_trails.Select(p => p.Visible).Distinct().Count() == 1)
            {
                _visible = _trails[0].Visible;
            }

            if (_trails.Select(p => p.Recording).Distinct().Count() == 1)
            {
                _recording = _trails[0].Recording;
            }
        }

        /// <summary>
        /// All of the dialog's values are sent together as one command, together with the colour
        /// from the selector, before the base class closes the dialog.
        /// </summary>
        protected override void OK()
        {
            var modifyCommand = new ModifyTrailsCommand(
                WorkspaceViewModel.Instance.TrailCollectionViewModel, _trails.Select(p => p.Model).ToList(),
                Visible, Recording, Name, ColourSelectorViewModel.ColourId, Description);

            UndoManager.Instance.ExecuteCommand(modifyCommand);

            base.OK();
        }

        public DelegateCommand DeleteCommand
        {
            get
            {
                return new DelegateCommand(p =>
                {
                    Delete();
                });
            }
        }

        public bool Deleted { get; private set; }

        /// <summary>
        /// Deleted is set before DialogResult so that it is already true when ShowDialog returns to
        /// EditAssets.
        /// </summary>
        private void Delete()
        {
            Deleted = true;

            DialogResult = true;
        }
    }
}
