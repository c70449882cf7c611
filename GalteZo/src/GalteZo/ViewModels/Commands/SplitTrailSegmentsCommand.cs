/*
 * Replaces a trail with one new trail per non-empty segment, as one undoable step built from a
 * delete command and an add command that run in sequence.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LorroZo.Models.GPSAssets.GPSAssetSourceInformation;
using LorroZo.Models.GPSAssets.Trails;
using GalteZo.Properties;

namespace GalteZo.ViewModels.Commands
{
    public class SplitTrailSegmentsCommand : ModelCommand
    {
        private readonly AddAssetsCommand _addTrailsCommand;

        private readonly DeleteAssetsCommand _deleteOriginalTrailCommand;

        public SplitTrailSegmentsCommand(
            TrailViewModel trail)
        {
            _deleteOriginalTrailCommand = new DeleteAssetsCommand(
                WorkspaceViewModel.Instance.TrailCollectionViewModel,
                new List<LorroZo.Models.GPSAssets.GPSAsset> { trail.Model });

            // The counter advances only inside Select, after empty segments are filtered out.
            // Segment sizes [5,0,3] on a trail named Run therefore give Run-1 and Run-2. ToList
            // runs the query once, which fixes the names.
            int segmentCount = 1;

            List<LorroZo.Models.GPSAssets.GPSAsset> newTrails = trail.TrailSegments.Where(p => p.Count > 0).Select(segment => new Trail(
                $"{trail.Name}-{segmentCount++}", Guid.NewGuid(), 
                new List<List<TrailPoint>> { segment }, (IGPSAssetSourceInformation)null)
                {
                    // Each new trail copies the visibility, colour and description, is not
                    // recording, and takes its time from the segment's first point. The Count
                    // filter guarantees that point exists.
                    Visible = trail.Visible,
                    Colour = trail.ColourId,
                    Description = trail.Description,
                    Recording = false,
                    Time = segment[0].Time
                }).ToList<LorroZo.Models.GPSAssets.GPSAsset>();


            _addTrailsCommand = new AddAssetsCommand(WorkspaceViewModel.Instance.TrailCollectionViewModel, newTrails);

            // The delete runs first and the add second; Restore undoes them in reverse order.
            Execute = delegate
            {
                _deleteOriginalTrailCommand.Execute();

                _addTrailsCommand.Execute();
            };

            Restore = delegate
            {
                _addTrailsCommand.Restore();

                _deleteOriginalTrailCommand.Restore();
            };
        }
    }
}
