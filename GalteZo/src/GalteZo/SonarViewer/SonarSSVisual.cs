/*
 * Builds the side-scan sonar picture. Range runs along x and time along y, and neither axis is
 * negated. When the channel has auto gain, the constructor passes the gain to the scene and
 * samples track depth across the whole log for the scene. create_dx_vertices uses the same window
 * filter as the 2D view. create_patches emits one quad per ping run and flips the texture's
 * vertical coordinate between Starboard and Port segments, so the two sides mirror.
 * set_image_attributes adds the auto-gain influence to brightness and contrast.
 */
using LorroZo;
using LorroZo.Core;
using LorroZo.Models.Sonar;
using GalteZo.DirectX10;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace GalteZo.SonarViewer
{
    class SonarSSVisual : SonarVisual
    {
        internal SonarSSVisual(SonarViewerVisual sonar_viewer, SonarViewerChannelDisplayViewModel view_model)
            : base(sonar_viewer, view_model, 2048, 512)
        {
            // Depth samples are built only when auto gain exists; without it the scene gets
            // neither.
            if (view_model.SonarLogChannel.AutoGain != null)
            {
                _scene.set_auto_gain(view_model.SonarLogChannel.AutoGain);
                create_dx_depths(view_model.SonarLogChannel, _scene);
            }
        }

        private void create_dx_depths(SonarLogChannel sonarLog, DX10SonarViewerScene scene)
        {
            // The step is at least 500 ms and otherwise aims at about 8000 samples. For a
            // 3,600,000 ms log, 450 is raised to 500, giving 7201 samples with both ends included.
            // For 8,000,000 ms the step is 1000, giving 8001 samples. If EndTimeMs is before
            // StartTimeMs, the array is empty.
            var offset = Math.Max(500, (sonarLog.EndTimeMs - sonarLog.StartTimeMs) / 8000);
            var depths = new List<float>();
            for (var time = sonarLog.StartTimeMs; time <= sonarLog.EndTimeMs; time += offset)
            {
                // The track depth at each sample time is divided by 100 before it is handed to the
                // scene.
                depths.Add((float)sonarLog.TrackMetrics.DepthAtTime(time) / 100.0f);
            }

            scene.set_depths(depths.ToArray());
        }

        protected override float pixels_per_ping()
        {
            // Uses the render height instead of the width and doubles the result. For example, 512
            // rows at 10 pings per second over 5000 ms shows 50 pings, so 10.24 * 2 = 20.48.
            return (float)(RenderHeight / (pings_per_second * _view_model.Width_ms / 1000.0) * 2.0);
        }

        protected override void set_image_attributes()
        {
            // The view model must be an SISonarViewerVisualViewModel; otherwise the as-cast gives
            // null and reading AGInfluence throws.
            _scene.set_image_attributes(_view_model.Brightness, _view_model.Contrast, (_view_model as SISonarViewerVisualViewModel).AGInfluence);
        }

        protected override IDirectXTransformHolder create_transform_holder(Rect visible_range)
        {
            return new direct_x_sonar_ss_transform_provider(
                new Rect(new Point(SonarLog.SonarIndexInfo.MinTime, SonarLog.SonarIndexInfo.MinRange), new Point(SonarLog.SonarIndexInfo.MaxTime, SonarLog.SonarIndexInfo.MaxRange)),
                visible_range);
        }

        protected override void create_dx_vertices()
        {
            var display_start_time = (int)Math.Round(_view_model.SonarViewerViewModel.Position - _view_model.Width_ms);
            var display_end_time = (int)Math.Round(_view_model.SonarViewerViewModel.Position);

            var patches = new List<Patch>();

            foreach (var segment in SonarLog.SonarFileIndexEntries.Where(p => p.StartTimeMs < display_end_time && p.EndTimeMs > display_start_time))
            {
                patches.AddRange(create_patches(segment));
            }

            var quads = new List<QuadVertex>();
            var indexes = new List<UInt32>();
            DX10SonarViewerQuadTessellator.tessellate_patches(patches, out quads, out indexes);
            _scene.set_vertices(quads.ToArray(), indexes.ToArray());
        }

        private List<Patch> create_patches(SonarDBSegmentInfo segment)
        {
            float patch_height_fraction, patch_width_fraction;
            int texture_index;
            _texture_manager.texture_coordinates_for_index_entry(segment, out patch_height_fraction, out patch_width_fraction, out texture_index);
            // Takes the larger limit magnitude, so Lower -30 and Upper 20 give 30. The value goes
            // into every vertex of the segment, with 0 in the last slot.
            var limits_amount = (float)Math.Max(Math.Abs(segment.LowerLimit), Math.Abs(segment.UpperLimit));
            var result = new List<Patch>();
            // Ping runs are split exactly as in the 2D view: each PingTimes entry runs to the next
            // one, and the last runs to PingCount and EndTimeMs.
            for (int i = 0; i < segment.PingTimes.Count; ++i)
            {
                var rel_coordinate = segment.PingTimes[i].Item1;
                var start_ms = segment.PingTimes[i].Item2;
                var next_rel_coordinate = segment.PingCount;
                var end_ms = segment.EndTimeMs;
                if (i < (segment.PingTimes.Count - 1))
                {
                    next_rel_coordinate = segment.PingTimes[i + 1].Item1;
                    end_ms = segment.PingTimes[i + 1].Item2;
                }
                var start_patch_time = start_ms / 1000.0f;
                var end_patch_time = end_ms / 1000.0f;
                var patch_start_index = (float)rel_coordinate / (float)segment.PingCount * patch_width_fraction;
                var patch_index_count = (float)next_rel_coordinate / (float)segment.PingCount * patch_width_fraction;

                // Only Starboard and Port segments produce patches; any other channel value adds
                // nothing. Both cases tag the patch ePortStarboard.Port.
                switch (segment.Channel)
                {
                    case eSonarChannel.Starboard:
                        // Corners go end-upper, end-lower, start-lower, start-upper. Starboard
                        // puts texture v = 0 at UpperLimit and patch_height_fraction at
                        // LowerLimit.
                        result.Add(new Patch(texture_index, start_patch_time, ePortStarboard.Port,
                            new QuadVertex(
                                range_to_x_dx_coord(segment.UpperLimit),
                                time_to_y_dx_coord(end_ms),
                                0.0f,
                                0.0f,
                                patch_index_count,
                                texture_index,
                                end_patch_time,
                                limits_amount,
                                0.0f),
                            new QuadVertex(
                                range_to_x_dx_coord(segment.LowerLimit),
                                time_to_y_dx_coord(end_ms),
                                0.0f,
                                patch_height_fraction,
                                patch_index_count,
                                texture_index,
                                end_patch_time,
                                limits_amount,
                                0.0f),
                            new QuadVertex(
                                range_to_x_dx_coord(segment.LowerLimit),
                                time_to_y_dx_coord(start_ms),
                                0.0f,
                                patch_height_fraction,
                                patch_start_index,
                                texture_index,
                                start_patch_time,
                                limits_amount,
                                0.0f),
                            new QuadVertex(
                                range_to_x_dx_coord(segment.UpperLimit),
                                time_to_y_dx_coord(start_ms),
                                0.0f,
                                0.0f,
                                patch_start_index,
                                texture_index,
                                start_patch_time,
                                limits_amount,
                                0.0f)));
                        break;
                    case eSonarChannel.Port:
                        // Same corner positions as Starboard, but the vertical texture coordinates
                        // are swapped, so the image is mirrored along the range axis.
                        result.Add(new Patch(texture_index, start_patch_time, ePortStarboard.Port,
                            new QuadVertex(
                                range_to_x_dx_coord(segment.UpperLimit),
                                time_to_y_dx_coord(end_ms),
                                0.0f,
                                patch_height_fraction,
                                patch_index_count,
                                texture_index,
                                end_patch_time,
                                limits_amount,
                                0.0f),
                            new QuadVertex(
                                range_to_x_dx_coord(segment.LowerLimit),
                                time_to_y_dx_coord(end_ms),
                                0.0f,
                                0.0f,
                                patch_index_count,
                                texture_index,
                                end_patch_time,
                                limits_amount,
                                0.0f),
                            new QuadVertex(
                                range_to_x_dx_coord(segment.LowerLimit),
                                time_to_y_dx_coord(start_ms),
                                0.0f,
                                0.0f,
                                patch_start_index,
                                texture_index,
                                start_patch_time,
                                limits_amount,
                                0.0f),
                            new QuadVertex(
                                range_to_x_dx_coord(segment.UpperLimit),
                                time_to_y_dx_coord(start_ms),
                                0.0f,
                                patch_height_fraction,
                                patch_start_index,
                                texture_index,
                                start_patch_time,
                                limits_amount,
                                0.0f)));
                        break;
                }
            }

            return result;
        }

        private float time_to_y_dx_coord(int time_ms)
        {
            // Maps MinTime to -1 and MinTime + TimeRange to +1 with no negation; this matches the
            // 2D view's x mapping.
            return (float)((double)(time_ms - SonarLog.SonarIndexInfo.MinTime) / SonarLog.SonarIndexInfo.TimeRange) * 2.0f - 1.0f;
        }

        private float range_to_x_dx_coord(double range)
        {
            // Maps MinRange to -1 and MinRange + LimitsRange to +1. Unlike the 2D view's y
            // mapping, it has no sign flip.
            return (float)(((range - SonarLog.SonarIndexInfo.MinRange) / SonarLog.SonarIndexInfo.LimitsRange * 2.0 - 1.0));
        }
    }
}
