/*
 * Changes one or more properties on a set of trails as one undoable step. The constructor
 * snapshots all five editable properties of each given trail, keyed by GUID. It also stores the
 * requested values, where null means leave that property unchanged. Execute applies every non-null
 * value to each trail still in the collection. Restore writes back from the snapshot only the
 * properties Execute sets, so other properties changed in the meantime are left alone.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LorroZo.Models.GPSAssets.Trails;
using GalteZo.Properties;

namespace GalteZo.ViewModels.Commands
{
    /// <summary>
    /// Holds the values a trail had when the command was built. Restore returns trails to these
    /// values, not to the values they had just before Execute ran.
    /// </summary>
    internal class OriginalTrailFeatures
    {
        internal OriginalTrailFeatures(Trail trail)
        {
            Visible = trail.Visible;
            Name = trail.Name;
            ColourId = trail.Colour;
            Description = trail.Description;
            Recording = trail.Recording;
        }

        internal bool Visible { get; }

        internal string Name { get; }

        internal int ColourId { get; }

        internal string Description { get; }

        internal bool Recording { get; }
    }

    public class ModifyTrailsCommand : ModelCommand
    {
        private readonly bool? _visible;

        private readonly bool? _recording;

        private readonly string _name;

        private readonly int? _colourId;

        private readonly string _description;

        private readonly TrailCollectionViewModel _trailCollection;

        /// <summary>
        /// Keyed by trail GUID. A trail listed twice keeps the snapshot taken last, which holds the
        /// same values.
        /// </summary>
        private readonly Dictionary<Guid, OriginalTrailFeatures> _originalTrailFeatures;

        /// <summary>
        /// An empty string for name or description counts as a value and is applied; only null
        /// leaves the property as it is.
        /// </summary>
        public ModifyTrailsCommand(TrailCollectionViewModel trailCollection, List<Trail> originalTrails, bool? visible = null, bool? recording = null, string name = null, int? colourId = null, string description = null)
        {
            _trailCollection = trailCollection;

            _originalTrailFeatures = new Dictionary<Guid, OriginalTrailFeatures>();

            foreach (Trail trail in originalTrails)
            {
                _originalTrailFeatures[trail.GUID] = new OriginalTrailFeatures(trail);
            }

            _visible = visible;
            _recording = recording;
            _name = name;
            _colourId = colourId;
            _description = description;
            
            Description = Resources.TrailEdit_modify_trails;

            Execute = delegate
            {
                // Trails are looked up by GUID on each run, and any that are no longer in the
                // collection are dropped.
                IEnumerable<TrailViewModel> trails = _originalTrailFeatures.Select(
                    p => _trailCollection.Assets.FirstOrDefault(q => q.Model.GUID == p.Key)).Where(r => r != null);

                foreach (TrailViewModel trail in trails)
                {
                    if (_visible != null)
                    {
                        trail.Visible = _visible.Value;
                    }

                    if (_recording != null)
                    {
                        trail.Recording = _recording.Value;
                    }

                    if (_colourId != null)
                    {
                        trail.ColourId = _colourId.Value;
                    }

                    if (_name != null)
                    {
                        trail.Name = _name;
                    }

                    if (_description != null)
                    {
                        trail.Description = _description;
                    }
                }
            };

            Restore = delegate
            {
                foreach (var kvp in _originalTrailFeatures)
                {
                    var trail =
                        _trailCollection.Assets.FirstOrDefault(
                            p => p.Model.GUID == kvp.Key);

                    if (trail != null)
                    {
                        // Each check tests the command's requested value, not the snapshot, to
                        // decide whether this command touched the property.
                        if (_visible != null)
                        {
                            trail.Visible = kvp.Value.Visible;
                        }

                        if (_recording != null)
                        {
                            trail.Recording = kvp.Value.Recording;
                        }

                        if (_colourId != null)
                        {
                            trail.ColourId = kvp.Value.ColourId;
                        }

                        if (_name != null)
                        {
                            trail.Name = kvp.Value.Name;
                        }

                        if (_description != null)
                        {
                            trail.Description = kvp.Value.Description;
                        }
                    }
                }
            };
        }
    }
}
