using System;
using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using SharpDX.WPF;

namespace GalteZo.DirectX10
{
    /// <summary>
    /// Holds sonar patches (one byte per sample) in texture arrays, one set per array slice of the
    /// TextureArrayManager, with a chain of detail levels: level 0 is the full patch and each
    /// further level is sub_x by sub_y times smaller. The level drawn is picked from the zoom
    /// (pixels per ping) against the thresholds, one threshold per level, largest first.
    /// </summary>
    public class DX10TextureArrayMipManager : IDisposable
    {
        private readonly D3D11 _renderer;
        private readonly int _levels;
        private readonly int _width;
        private readonly int _height;
        private readonly int _sub_x;
        private readonly int _sub_y;
        private readonly float[] _zoom_thresholds;
        private Texture2D[,] _textures;          // [slice, level]
        private ShaderResourceView[,] _views;    // [slice, level]
        private Texture2D _staging;

        public DX10TextureArrayMipManager(D3D11 renderer, TextureArrayManager texture_array_manager, int count, int mip_levels,
            int width, int height, int sub_x, int sub_y, float[] zoom_thresholds)
        {
            _renderer = renderer;
            _levels = mip_levels;
            _width = width;
            _height = height;
            _sub_x = Math.Max(1, sub_x);
            _sub_y = Math.Max(1, sub_y);
            _zoom_thresholds = zoom_thresholds;

            int slices = Math.Max(1, (count + TextureArrayManager.MaxArraySize - 1) / TextureArrayManager.MaxArraySize);
            _textures = new Texture2D[slices, _levels];
            _views = new ShaderResourceView[slices, _levels];
            for (int slice = 0; slice < slices; slice++)
            {
                int array_size = Math.Max(1, Math.Min(TextureArrayManager.MaxArraySize, count - slice * TextureArrayManager.MaxArraySize));
                for (int level = 0; level < _levels; level++)
                {
                    _textures[slice, level] = new Texture2D(renderer.Device, new Texture2DDescription
                    {
                        Width = level_width(level),
                        Height = level_height(level),
                        MipLevels = 1,
                        ArraySize = array_size,
                        Format = Format.R8_UNorm,
                        SampleDescription = new SampleDescription(1, 0),
                        Usage = ResourceUsage.Default,
                        BindFlags = BindFlags.ShaderResource,
                        CpuAccessFlags = CpuAccessFlags.None,
                        OptionFlags = ResourceOptionFlags.None
                    });
                    _views[slice, level] = new ShaderResourceView(renderer.Device, _textures[slice, level]);
                }
            }
        }

        private int level_width(int level) => Math.Max(1, _width / (int)Math.Pow(_sub_x, level));

        private int level_height(int level) => Math.Max(1, _height / (int)Math.Pow(_sub_y, level));

        public Texture2D texture_for_mip_level(int mip_level, int slice)
        {
            return _textures[slice, mip_level];
        }

        /// <summary>
        /// Writes a full patch (width x height bytes, one row per ping) into level 0 at the array
        /// index.
        /// </summary>
        public void update_texture_patch(byte[] image_data, int index, int slice)
        {
            upload(image_data, _textures[slice, 0], _width, _height, index, _renderer);
        }

        internal static unsafe void upload(byte[] data, Texture2D texture, int width, int height, int index, D3D11 renderer)
        {
            if (data.Length < width * height)
                Array.Resize(ref data, width * height);
            fixed (byte* p = data)
            {
                renderer.Device.ImmediateContext.UpdateSubresource(new DataBox((IntPtr)p, width, width * height), texture, index);
            }
        }

        /// <summary>
        /// Rebuilds the smaller levels of the patch from what level 0 holds (read back from the
        /// GPU, so a noise-reduced patch is used as written).
        /// </summary>
        public unsafe void create_patch_mip_levels(int index, int slice)
        {
            if (_levels < 2)
                return;
            var context = _renderer.Device.ImmediateContext;
            if (_staging == null)
            {
                _staging = new Texture2D(_renderer.Device, new Texture2DDescription
                {
                    Width = _width,
                    Height = _height,
                    MipLevels = 1,
                    ArraySize = 1,
                    Format = Format.R8_UNorm,
                    SampleDescription = new SampleDescription(1, 0),
                    Usage = ResourceUsage.Staging,
                    BindFlags = BindFlags.None,
                    CpuAccessFlags = CpuAccessFlags.Read,
                    OptionFlags = ResourceOptionFlags.None
                });
            }
            context.CopySubresourceRegion(_textures[slice, 0], index, null, _staging, 0);
            var data = new byte[_width * _height];
            var box = context.MapSubresource(_staging, 0, MapMode.Read, SharpDX.Direct3D11.MapFlags.None);
            try
            {
                for (int row = 0; row < _height; row++)
                    Utilities.Read(box.DataPointer + row * box.RowPitch, data, row * _width, _width);
            }
            finally
            {
                context.UnmapSubresource(_staging, 0);
            }

            int w = _width, h = _height;
            for (int level = 1; level < _levels; level++)
            {
                int nw = level_width(level), nh = level_height(level);
                var reduced = new byte[nw * nh];
                int bx = Math.Max(1, w / nw), by = Math.Max(1, h / nh);
                // Each texel of the smaller level is the mean of the block it covers.
                for (int y = 0; y < nh; y++)
                for (int x = 0; x < nw; x++)
                {
                    int sum = 0;
                    for (int j = 0; j < by; j++)
                    for (int i = 0; i < bx; i++)
                        sum += data[Math.Min(h - 1, y * by + j) * w + Math.Min(w - 1, x * bx + i)];
                    reduced[y * nw + x] = (byte)(sum / (bx * by));
                }
                upload(reduced, _textures[slice, level], nw, nh, index, _renderer);
                data = reduced;
                w = nw;
                h = nh;
            }
        }

        /// <summary>
        /// Picks the level for the zoom: the first level whose threshold the zoom reaches (the last
        /// level when none is reached). spillover is the next smaller level, and zoom_level is how
        /// far (0..1) the zoom has fallen from this level's threshold toward the next one; the
        /// shader blends the two by it.
        /// </summary>
        public void view_for_zoom_level(float zoom, out ShaderResourceView view, out ShaderResourceView spillover, out float zoom_level, int slice)
        {
            int level = _levels - 1;
            for (int i = 0; i < _levels && i < _zoom_thresholds.Length; i++)
            {
                if (zoom >= _zoom_thresholds[i])
                {
                    level = i;
                    break;
                }
            }
            int next = Math.Min(level + 1, _levels - 1);
            view = _views[slice, level];
            spillover = _views[slice, next];
            zoom_level = 0;
            if (next != level && next < _zoom_thresholds.Length && level < _zoom_thresholds.Length)
            {
                float upper = _zoom_thresholds[level] * 1.25f, lower = _zoom_thresholds[level];
                // Just above the threshold the next level starts to show through.
                zoom_level = Math.Max(0, Math.Min(1, (upper - zoom) / (upper - lower))) * 0.5f;
            }
        }

        public void Dispose()
        {
            D3D.Set(ref _staging, null);
            if (_textures == null)
                return;
            for (int s = 0; s < _textures.GetLength(0); s++)
            for (int l = 0; l < _textures.GetLength(1); l++)
            {
                _views[s, l]?.Dispose();
                _textures[s, l]?.Dispose();
            }
            _textures = null;
            _views = null;
        }
    }
}
