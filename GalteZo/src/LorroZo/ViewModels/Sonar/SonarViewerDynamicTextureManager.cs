/*
 * Keeps sonar segments as patches in a fixed number of texture slots of a DirectX 10 scene.
 * load_texture_for_range starts a background read for each segment overlapping the range that is
 * neither resident nor already loading. Finished bytes wait in pending_updates until
 * upload_pending_updates gives each one a slot, taken from the free list or from the least
 * recently used patch, and writes it to the scene. texture_coordinates_for_index_entry tells the
 * renderer where a segment sits and marks it as used. One lock guards pending data and another
 * guards slot assignment.
 */
namespace LorroZo.ViewModels.Sonar
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using LorroZo.FileHandling.SonarDB;
    using LegacySonarViewer;
    using LorroZo.Models.Sonar;
    using GalteZo.DirectX10;

    public class SonarViewerDynamicTextureManager
    {
        public delegate void PatchLoadedEventHandler(object sender, EventArgs e);

        /// <summary>
        /// Every segment the manager can load; range requests filter this list.
        /// </summary>
        private readonly List<SonarDBSegmentInfo> index_entries;
        private readonly LRU lru;
        private readonly object patch_list_lock = new object();
        private readonly object pending_update_lock = new object();
        private readonly int max_entries;
        private readonly int patch_height;
        private readonly int patch_width;
        /// <summary>
        /// Per segment: null while its read is running, then the bytes waiting for upload. An entry
        /// here prevents a second read of the same segment.
        /// </summary>
        private readonly Dictionary<SonarDBSegmentInfo, byte[]> pending_updates;
        private readonly GalteZo.DirectX10.DX10SonarViewerScene scene;
        private bool _double_pass;
        private bool _noise_reduction;
        /// <summary>
        /// Slot indexes in 0..max_entries-1 not yet assigned; once this is empty, uploads reuse
        /// evicted slots.
        /// </summary>
        private LinkedList<int> free_list;
        private int _current_end_time = int.MaxValue;
        private int _current_start_time = int.MinValue;
        /// <summary>
        /// Maps each resident patch to its slot index. Every key here is also in the LRU list, and
        /// eviction relies on that.
        /// </summary>
        private Dictionary<SonarDBSegmentInfo, int> patches;
        private readonly LorroZo.Models.Sonar.SonarLog _sonarLog;

        public SonarViewerDynamicTextureManager(LorroZo.Models.Sonar.SonarLog sonarLog, int max_number_of_entries, int patch_width,
            int patch_height, List<SonarDBSegmentInfo> index_entries, GalteZo.DirectX10.DX10SonarViewerScene scene)
        {
            _sonarLog = sonarLog;
            max_entries = max_number_of_entries;
            this.patch_height = patch_height;
            this.patch_width = patch_width;
            this.scene = scene;
            free_list = new LinkedList<int>();
            // All slots start free, in ascending order.
            for (int i = 0; i < max_number_of_entries; ++i)
            {
                free_list.AddLast(i);
            }

            lru = new LRU();
            // Allocates one texture array sized for max_entries patches of patch_width by
            // patch_height.
            create_texture_resource();
            pending_updates = new Dictionary<SonarDBSegmentInfo, byte[]>();
            this.index_entries = index_entries;
        }

        private Dictionary<SonarDBSegmentInfo, int> Patches
        {
            get { return patches ?? (patches = new Dictionary<SonarDBSegmentInfo, int>()); }
        }

        public event PatchLoadedEventHandler PatchLoaded;

        private void create_texture_resource()
        {
            this.scene.create_texture_resource(max_entries, patch_width, patch_height);
        }

        internal void load_texture_for_range(int start_time, int end_time, bool noise_reduction, bool double_pass)
        {
            // Noise reduction and double pass are applied when a patch is uploaded. Changing
            // either drops all resident patches so they are uploaded again with the new settings.
            if (noise_reduction != _noise_reduction || double_pass != _double_pass)
            {
                reset();
            }

            _noise_reduction = noise_reduction;
            _double_pass = double_pass;
            _current_start_time = start_time;
            _current_end_time = end_time;
            List<SonarDBSegmentInfo> patchesToLoad = new List<SonarDBSegmentInfo>();
            IEnumerable<SonarDBSegmentInfo> PatchesRequired = this.index_entries.Where(p => p.StartTimeMs <= end_time && p.EndTimeMs >= start_time);

            foreach (var patch in PatchesRequired)
            {
                if (this.Patches.ContainsKey(patch))
                {
                    continue; /* already loaded */
                }

                lock (this.pending_update_lock)
                {
                    if (!this.pending_updates.ContainsKey(patch))
                    {
                        // The null value marks the segment as loading, so a later call skips it.
                        this.pending_updates[patch] = null;
                    }
                    else
                    {
                        /* patch is already loading in a previous task */
                        continue;
                    }
                }

                patchesToLoad.Add(patch);

                Task.Factory.StartNew(() =>
                {
                    this.update_patch_list(patch);
                }).ContinueWith( p =>
                {
                    // The continuation runs on the caller's synchronization context, so
                    // PatchLoaded is raised on that thread. It is raised whether or not the read
                    // produced data.
                    if (this.PatchLoaded != null)
                    {
                        // start_time and end_time are the values captured from this call.
                        if (patch.StartTimeMs <= end_time && patch.EndTimeMs >= start_time)
                        {
                            this.PatchLoaded(this, new EventArgs());
                        }
                    }
                }, TaskScheduler.FromCurrentSynchronizationContext());
            }
        }

        public void reset()
        {
            lock (this.patch_list_lock)
            {
                Patches.Clear();
                lru.Reset();
                // Every slot goes back on the free list. Pending data is kept and is uploaded into
                // fresh slots later.
                free_list = new LinkedList<int>();
                for (int i = 0; i < max_entries; ++i)
                {
                    free_list.AddLast(i);
                }
            }
        }

        public bool texture_coordinates_for_index_entry(SonarDBSegmentInfo entry, out float max_x, out float max_y,
            out int array_index)
        {
            lock (patch_list_lock)
            {
                if (Patches.TryGetValue(entry, out array_index))
                {
                    max_x = 1.0f;
                    // max_y is the used fraction of the patch height: 150 pings in a 200-row patch
                    // gives 0.75. The width always fills the patch.
                    max_y = entry.PingCount / (float)patch_height;
                    // A lookup counts as a use, so patches that are being drawn stay resident.
                    lru.Used(entry);
                    return true;
                }
            }

            max_x = 0.0f;
            max_y = 0.0f;
            // A segment that is not resident gives -1 and zero extents.
            array_index = -1;
            return false;
        }

        private void update_patch_list(SonarDBSegmentInfo entry)
        {
            byte[] data = load_patch_data(entry);
            lock (pending_update_lock)
            {
                if (data == null)
                {
                    this.pending_updates.Remove(entry);
                }
                else
                {
                    this.pending_updates[entry] = data;
                }
            }
        }

        /// <summary>
        /// Entries still loading stay in pending_updates for a later call.
        /// </summary>
        internal bool upload_pending_updates()
        {
            bool retval = false;
            lock (this.pending_update_lock)
            {
                List<SonarDBSegmentInfo> uploadedItems = new List<SonarDBSegmentInfo>();
                foreach (var pending_patch in this.pending_updates)
                {
                    if (this.Patches.ContainsKey(pending_patch.Key))
                    {
                        continue; // already added, don't try to add again
                    }

                    if (pending_patch.Value == null)
                    {
                        continue; // still loading - not ready for upload yet
                    }

                    int array_index;
                    if (this.free_list.Count > 0)
                    {
                        array_index = this.free_list.First.Value;
                        this.free_list.RemoveFirst();
                    }
                    else
                    {
                        // With no free slot, the least recently used patch gives up its slot. The
                        // exception guards the rule that every LRU entry has a slot.
                        SonarDBSegmentInfo lru_entry = lru.least_recently_used(true);
                        if (!this.Patches.TryGetValue(lru_entry, out array_index))
                        {
                            throw new Exception("lru entry not in patch list");
                        }

                        lock (this.patch_list_lock)
                        {
                            this.Patches.Remove(lru_entry);
                        }
                    }

                    this.lru.Used(pending_patch.Key);
                    lock (this.patch_list_lock)
                    {
                        this.Patches[pending_patch.Key] = array_index;
                        uploadedItems.Add(pending_patch.Key);
                    }

                    // The current noise reduction and double-pass flags are applied when the bytes
                    // are written into the claimed slot.
                    this.scene.update_texture_patch(pending_patch.Value, this.patch_width, this.patch_height,
                        array_index, this._noise_reduction, this._double_pass);
                    retval = true;
                }

                // Removal waits until after the loop because the dictionary cannot change while it
                // is being enumerated.
                foreach (SonarDBSegmentInfo item in uploadedItems)
                {
                    this.pending_updates.Remove(item);
                }
            }

            // True when at least one patch was written to the scene.
            return retval;
        }

        private byte[] load_patch_data(SonarDBSegmentInfo patch)
        {
            // Gives null when no reader is found. The entry is then dropped from pending_updates so
            // a later request loads it again.
            return sonar_image_reader_manager.get_image_reader(patch.Channel,_sonarLog.FullFilename)?.read_bytes_for_segment(patch, patch_width, patch_height);
        }
    }
}
