/*
 * Builds the 2D sonar picture, with time running across and range running down. create_dx_vertices
 * keeps the index segments that overlap the visible window, which runs from Position minus
 * Width_ms up to Position. It turns each ping run of a segment into one textured four-corner
 * patch, tessellates the patches into vertex and index arrays, and hands them to the scene. The
 * two coordinate helpers map times and ranges over the whole log into the -1..1 span. The y axis
 * is negated so that MinRange lands at +1.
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
    class Sonar2DVisual : SonarVisual
    {
        internal Sonar2DVisual( SonarViewerVisual sonar_viewer, SonarViewerChannelDisplayViewModel view_model )
            : base(sonar_viewer, view_model, 2048, 512)
        { }

        /// <summary>
        /// Divides the render width by the number of pings in the visible window. For example, a
        /// width of 1000 at 10 pings per second over 5000 ms shows 50 pings, which gives 20 pixels
        /// per ping.
        /// </summary>
        protected override float pixels_per_ping()
        {
            return (float) ( RenderWidth / ( pings_per_second * _view_model.Width_ms / 1000.0 ) );
        }

        protected override IDirectXTransformHolder create_transform_holder(Rect visible_range)
        {
            return new direct_x_sonar_2d_transform_provider(
                new Rect(new Point(SonarLog.SonarIndexInfo.MinTime, SonarLog.SonarIndexInfo.MinRange), new Point(SonarLog.SonarIndexInfo.MaxTime, SonarLog.SonarIndexInfo.MaxRange)),
                visible_range );
        }

        protected override void create_dx_vertices()
        {
            var display_start_time = (int) Math.Round(_view_model.SonarViewerViewModel.Position - _view_model.Width_ms);
            var display_end_time = (int) Math.Round(_view_model.SonarViewerViewModel.Position);

            var patches = new List<Patch>();

            // Overlap is strict, so a segment that only touches an edge of the window is skipped.
            foreach( var segment in SonarLog.SonarFileIndexEntries.Where(p => p.StartTimeMs < display_end_time && p.EndTimeMs > display_start_time)) {
                float patch_height_fraction, patch_width_fraction;
                int texture_index;
                _texture_manager.texture_coordinates_for_index_entry( segment, out patch_height_fraction, out patch_width_fraction, out texture_index );
                // Only the lower limit's magnitude goes into each vertex; the side-scan view uses
                // the larger of both limits instead.
                var limits_amount = (float) Math.Abs( segment.LowerLimit );
                // Each PingTimes entry pairs a ping offset inside the segment with its time in ms.
                // A patch runs from one entry to the next, and the last patch runs to PingCount
                // and the segment's EndTimeMs.
                for( int i = 0; i < segment.PingTimes.Count; ++i ) {
                    var rel_coordinate = segment.PingTimes[ i ].Item1;
                    var start_ms = segment.PingTimes[ i ].Item2;
                    var next_rel_coordinate = segment.PingCount;
                    var end_ms = segment.EndTimeMs;
                    if( i < ( segment.PingTimes.Count - 1 ) ) {
                        next_rel_coordinate = segment.PingTimes[ i + 1 ].Item1;
                        end_ms = segment.PingTimes[ i + 1 ].Item2;
                    }
                    var start_patch_time = start_ms / 1000.0f;
                    var end_patch_time = end_ms / 1000.0f;
                    // The horizontal texture coordinate is the ping offset's share of the segment
                    // scaled by the texture width fraction. With PingCount 200, entries at 0 and
                    // 100 and a fraction of 0.5, the patches span 0 to 0.25 and 0.25 to 0.5.
                    var patch_start_index = (float)rel_coordinate / (float)segment.PingCount * patch_width_fraction;
                    var patch_index_count = (float) next_rel_coordinate / (float) segment.PingCount * patch_width_fraction;

                    // Corners go top-left, top-right, bottom-right, bottom-left. The vertical
                    // texture coordinate is 0 at UpperLimit and patch_height_fraction at
                    // LowerLimit.
                    patches.Add( new Patch( texture_index, start_patch_time, ePortStarboard.Port,
                        new QuadVertex(
                            time_to_x_dx_coord( start_ms ),
                            range_to_y_dx_coord( segment.UpperLimit ),
                            0.0f,
                            0.0f,
                            patch_start_index,
                            texture_index,
                            start_patch_time,
                            (float) segment.UpperLimit,
                            limits_amount ),
                        new QuadVertex(
                            time_to_x_dx_coord( end_ms ),
                            range_to_y_dx_coord( segment.UpperLimit ),
                            0.0f,
                            0.0f,
                            patch_index_count,
                            texture_index,
                            end_patch_time,
                            (float) segment.UpperLimit,
                            limits_amount ),
                        new QuadVertex(
                            time_to_x_dx_coord( end_ms ),
                            range_to_y_dx_coord( segment.LowerLimit ),
                            0.0f,
                            patch_height_fraction,
                            patch_index_count,
                            texture_index,
                            end_patch_time,
                            (float) segment.UpperLimit,
                            limits_amount ),
                        new QuadVertex(
                            time_to_x_dx_coord( start_ms ),
                            range_to_y_dx_coord( segment.LowerLimit ),
                            0.0f,
                            patch_height_fraction,
                            patch_start_index,
                            texture_index,
                            start_patch_time,
                            (float) segment.UpperLimit,
                            limits_amount ) ) );
                }
            }

            var quads = new List<QuadVertex>();
            var indexes = new List<UInt32>();
            // The tessellator fills both out lists from the patches, and the scene receives them
            // as arrays.
            DX10SonarViewerQuadTessellator.tessellate_patches( patches, out quads, out indexes );
            _scene.set_vertices( quads.ToArray(), indexes.ToArray() );
        }

        private float time_to_x_dx_coord( int time_ms )
        {
            // Maps MinTime to -1 and MinTime + TimeRange to +1. With MinTime 0 and TimeRange
            // 10000, 2500 ms gives 0.25 * 2 - 1 = -0.5.
            return (float)( (double)( time_ms - SonarLog.SonarIndexInfo.MinTime ) / SonarLog.SonarIndexInfo.TimeRange ) * 2.0f - 1.0f;
        }

        private float range_to_y_dx_coord( double range )
        {
            // Negation puts MinRange at +1 and MinRange + LimitsRange at -1, so range increases
            // downward in the coordinate space.
            return (float)( ( range - SonarLog.SonarIndexInfo.MinRange) / SonarLog.SonarIndexInfo.LimitsRange * 2.0 - 1.0 ) * -1.0f;
        }
    }
}
