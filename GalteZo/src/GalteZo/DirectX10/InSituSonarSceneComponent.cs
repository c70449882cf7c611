/*
 * Draws sonar image patches with Direct3D 11 as indexed triangles, textured from a mip-mapped
 * texture array and shaded with depth, palette and auto-gain lookup textures. Attach compiles both
 * shaders from an embedded HLSL resource and creates two constant buffers. The set_* methods then
 * build the GPU resources, and set_texture_array_manager must come before set_texture and Render,
 * since both read it. Per-frame values collect in a CPU-side struct that only reaches the GPU
 * inside Render, once per array slice, while per-scene values are uploaded at once by
 * attach_track. The file also holds a sortable Patch record, vertex layouts, a track-point
 * transform and a circle tessellator.
 */
using LorroZo.Core;
using LorroZo.Models;
using LorroZo.Models.Sonar;
using SharpDX;
using SharpDX.D3DCompiler;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using SharpDX.Utils;
using SharpDX.WPF;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media;
using Buffer = SharpDX.Direct3D11.Buffer;
using Device = SharpDX.Direct3D11.Device;
using Color = System.Windows.Media.Color;
using Matrix = SharpDX.Matrix;

namespace GalteZo.DirectX10
{
    /// <summary>
    /// Scene component whose GPU resources are rebuilt by its setters and drawn slice by slice in
    /// Render; the texture array manager's slice table decides which index ranges each slice's
    /// texture views are used for.
    /// </summary>
    internal class InSituSonarSceneComponent : ISceneComponent
    {
        /// <summary>
        /// Kept only to hand to DX10TextureArrayMipManager and SonarNoiseReduction, which
        /// set_texture creates on its first call.
        /// </summary>
        readonly D3D11 _renderer;
        SharpDX.Direct3D11.Device _device;
        TextureArrayManager _texture_array_manager;
        SharpDX.Direct3D11.Texture2D auto_gain_texture;
        SamplerState auto_gain_texture_sampler;
        ShaderResourceView auto_gain_texture_view;
        SharpDX.Direct3D11.Texture2D depth_texture;
        SharpDX.Direct3D11.SamplerState depth_texture_sampler;
        SharpDX.Direct3D11.ShaderResourceView depth_texture_view;
        int index_count;
        Buffer indices_buffer;
        InputLayout layout;
        SonarNoiseReduction noise_reduction;
        SharpDX.Direct3D11.Texture1D palette_texture;
        SharpDX.Direct3D11.SamplerState palette_texture_sampler;
        SharpDX.Direct3D11.ShaderResourceView palette_texture_view;
        Buffer per_frame_buffer;
        /// <summary>
        /// CPU copy of the per-frame constants; setters change it freely, and Render uploads it
        /// before every draw call.
        /// </summary>
        PerFrame per_frame_object;
        Buffer per_scene_buffer;
        /// <summary>
        /// CPU copy of the per-scene constants; only attach_track uploads it.
        /// </summary>
        PerScene per_scene_object;
        PixelShader pixel_shader;
        DX10TextureArrayMipManager texture_manager;
        SamplerState texture_sampler;
        VertexShader vertex_shader;
        Buffer vertices_buffer;

        internal InSituSonarSceneComponent(D3D11 renderer)
        {
            _renderer = renderer;
        }

        /// <summary>
        /// Passed to the mip manager in Render to choose texture views and the effective zoom level
        /// for each slice.
        /// </summary>
        internal float pixels_per_metre { get; set; }

        #region ISceneComponent

        public void Attach(Device device)
        {
            _device = device;

            // Starting values: zoom 1, brightness 0, contrast 1, full opacity, and range bounds at
            // the widest float values, so nothing set before the first setter call is left at
            // zero.
            per_frame_object = new PerFrame()
            {
                WorldViewTransform = Matrix.Identity,
                ZoomLevel = 1.0f,
                Brightness = 0.0f,
                Contrast = 1.0f,
                Opacity = 1.0f,
                RangeStart = float.MinValue,
                RangeEnd = float.MaxValue,
            };

            DeviceContext context = _device.ImmediateContext;

            string HLSL = MainWindow.GetFromResources("GalteZo.SharpDX.Shaders.in_situ_shader.hlsl");

            using (var vertex_shader_byte_code = ShaderBytecode.Compile(HLSL, "VS", "vs_4_0"))
            {
                vertex_shader = new VertexShader(_device, vertex_shader_byte_code);

                // Offsets follow QuadVertex field by field: a float4 position of 16 bytes at 0, a
                // float3 at 16 (12 bytes, ends at 28), a float2 at 28 (8 bytes, ends at 36) and a
                // float at 36, giving a 40-byte vertex. Changing the struct means changing these
                // offsets too.
                layout = new InputLayout(_device, ShaderSignature.GetInputSignature(vertex_shader_byte_code), new[]
                    {
                        new InputElement("POSITION", 0, SharpDX.DXGI.Format.R32G32B32A32_Float, 0, 0),
                        new InputElement("TEXCOORD", 0, SharpDX.DXGI.Format.R32G32B32_Float, 16, 0),
                        new InputElement("TEXCOORD", 1, SharpDX.DXGI.Format.R32G32_Float, 28 , 0),
                        new InputElement("TEXCOORD", 2, SharpDX.DXGI.Format.R32_Float, 36, 0)
                    }
                );
            }

            using (var pixel_shader_byte_code = ShaderBytecode.Compile(HLSL, "PS", "ps_4_0"))
                pixel_shader = new PixelShader(_device, pixel_shader_byte_code);

            // create the constants buffer (per_frame_buffer)
            per_frame_buffer = new Buffer(_device, Utilities.SizeOf<PerFrame>(), ResourceUsage.Default, BindFlags.ConstantBuffer, CpuAccessFlags.None, ResourceOptionFlags.None, 0);
            // Both constant buffers use Default usage with no CPU access, so their contents change
            // only through UpdateSubresource in Render and attach_track.
            per_scene_buffer = new Buffer(_device, Utilities.SizeOf<PerScene>(), ResourceUsage.Default, BindFlags.ConstantBuffer, CpuAccessFlags.None, ResourceOptionFlags.None, 0);
        }

        public void Detach()
        {
            // Views and samplers are released before the textures they refer to; _device and
            // _texture_array_manager are not passed to D3D.Set here, as this component only
            // received them.
            D3D.Set(ref texture_sampler, null);
            D3D.Set(ref vertices_buffer, null);
            D3D.Set(ref indices_buffer, null);

            D3D.Set(ref depth_texture_sampler, null);
            D3D.Set(ref depth_texture_view, null);
            D3D.Set(ref depth_texture, null);

            D3D.Set(ref palette_texture_sampler, null);
            D3D.Set(ref palette_texture_view, null);
            D3D.Set(ref palette_texture, null);

            D3D.Set(ref auto_gain_texture_sampler, null);
            D3D.Set(ref auto_gain_texture_view, null);
            D3D.Set(ref auto_gain_texture, null);

            D3D.Set(ref per_scene_buffer, null);
            D3D.Set(ref per_frame_buffer, null);
            D3D.Set(ref pixel_shader, null);
            D3D.Set(ref layout, null);
            D3D.Set(ref vertex_shader, null);

            D3D.Set(ref texture_manager, null);

            D3D.Set(ref noise_reduction, null);
        }

        public void Render()
        {
            // Needs Attach, set_vertices, set_texture_array_manager and set_texture to have run,
            // since it reads the layout, buffers, texture manager and slice table they set up.
            DeviceContext context = _device.ImmediateContext;

            context.InputAssembler.InputLayout = layout;
            context.InputAssembler.PrimitiveTopology = PrimitiveTopology.TriangleList;

            context.VertexShader.Set(vertex_shader);
            context.PixelShader.Set(pixel_shader);

            // Both constant buffers go to both stages: slot 0 holds per-frame values and slot 1
            // per-scene values.
            context.VertexShader.SetConstantBuffer(0, per_frame_buffer);
            context.PixelShader.SetConstantBuffer(0, per_frame_buffer);
            context.VertexShader.SetConstantBuffer(1, per_scene_buffer);
            context.PixelShader.SetConstantBuffer(1, per_scene_buffer);

            // The stride is the 40-byte QuadVertex, matching the input layout built in Attach.
            context.InputAssembler.SetVertexBuffers(0, new VertexBufferBinding(vertices_buffer, Utilities.SizeOf<QuadVertex>(), 0));
            context.InputAssembler.SetIndexBuffer(indices_buffer, SharpDX.DXGI.Format.R32_UInt, 0);
            // Fixed slots: t3/s3 depth, t4/s4 palette, t5/s5 auto gain. Slots t0 and t1 are set
            // per slice in the loop, and sampler 0 serves the image texture.
            context.PixelShader.SetShaderResource(3, depth_texture_view);
            context.PixelShader.SetSampler(3, depth_texture_sampler);
            context.PixelShader.SetShaderResource(4, palette_texture_view);
            context.PixelShader.SetSampler(4, palette_texture_sampler);
            context.PixelShader.SetShaderResource(5, auto_gain_texture_view);
            context.PixelShader.SetSampler(5, auto_gain_texture_sampler);
            context.PixelShader.SetSampler(0, texture_sampler);

            // One draw per texture-array slice, because each slice can have its own mip views and
            // effective zoom level.
            for (int i = 0; i < _texture_array_manager.NumberOfArraySlices; i++)
            {
                ShaderResourceView texture, precomputed;
                float effective_zoom_level;
                // The mip manager picks the image view, a precomputed view and the zoom level that
                // fits the current pixels_per_metre for slice i.
                texture_manager.view_for_zoom_level(this.pixels_per_metre, out texture, out precomputed, out effective_zoom_level, i);
                per_frame_object.ZoomLevel = effective_zoom_level;
                // Re-uploads the whole per-frame struct each iteration, which is also how
                // viewport, range and image attribute changes reach the GPU.
                context.UpdateSubresource(ref per_frame_object, per_frame_buffer);
                context.PixelShader.SetShaderResource(0, texture);
                context.PixelShader.SetShaderResource(1, precomputed);

                // indices_to_texture_chunks holds cumulative start offsets and needs
                // NumberOfArraySlices + 1 entries. For example, with [0, 600, 1500], slice 0 draws
                // 600 indices from 0 and slice 1 draws 900 from 600.
                int start_index = _texture_array_manager.indices_to_texture_chunks[i];
                int this_index_count = _texture_array_manager.indices_to_texture_chunks[i + 1] - start_index;

                context.DrawIndexed(this_index_count, start_index, 0);
            }
        }

        /// <summary>
        /// Only changes the CPU copy; the GPU sees it at the next Render.
        /// </summary>
        public void set_viewport_dimensions(int width, int height)
        {
            per_frame_object.ViewPortWidthPixels = width;
            per_frame_object.ViewPortHeightPixels = height;
        }


        #endregion ISceneComponent
        /// <summary>
        /// Replaces both geometry buffers. The vertex buffer is dynamic and CPU-writable, filled
        /// through a WriteDiscard map one vertex at a time, and the index buffer is created
        /// straight from the 32-bit index array.
        /// </summary>
        internal void set_vertices(QuadVertex[] vertices, UInt32[] indices)
        {
            Disposer.SafeDispose(ref vertices_buffer);
            Disposer.SafeDispose(ref indices_buffer);

            vertices_buffer = new Buffer(_device, new BufferDescription(vertices.Length * Marshal.SizeOf<QuadVertex>(), ResourceUsage.Dynamic, BindFlags.VertexBuffer, CpuAccessFlags.Write, ResourceOptionFlags.None, Marshal.SizeOf<QuadVertex>()));
            DataStream stream;
            _device.ImmediateContext.MapSubresource(vertices_buffer, MapMode.WriteDiscard, MapFlags.None, out stream);
            foreach (QuadVertex v in vertices)
                stream.Write<QuadVertex>(v);
            // The stream is disposed before unmapping, so no write happens after the mapping is
            // released.
            stream.Dispose();
            _device.ImmediateContext.UnmapSubresource(vertices_buffer, 0);
            index_count = indices.Length;
            indices_buffer = Buffer.Create(_device, BindFlags.IndexBuffer, indices);
        }

        /// <summary>
        /// Packs the depths row-major into a fixed 1024×1024 float texture: depth k lands at row k
        /// / 1024, column k % 1024, so depth 1500 is at row 1, column 476.
        /// </summary>
        internal void set_depths(float[] depths)
        {
            depth_texture = new Texture2D(_device, new Texture2DDescription
            {
                Width = 1024,
                Height = 1024,
                MipLevels = 1,
                Format = SharpDX.DXGI.Format.R32_Float,
                BindFlags = BindFlags.ShaderResource,
                Usage = ResourceUsage.Default,
                CpuAccessFlags = CpuAccessFlags.None,
                OptionFlags = ResourceOptionFlags.None,
                ArraySize = 1,
                SampleDescription = new SharpDX.DXGI.SampleDescription(1, 0)
            });

            unsafe
            {
                // The new array starts at zero, so shorter inputs are padded with zeros; more than
                // 1,048,576 values throws.
                float[] resized_depths = new float[1024 * 1024];
                if (depths.GetLength(0) > 1024 * 1024)
                    throw new Exception("Too many depth points for texture size");
                for (int i = 0; i < depths.GetLength(0); i++)
                    resized_depths[i] = depths[i];
                fixed (float* p = resized_depths)
                    _device.ImmediateContext.UpdateSubresource(new SharpDX.DataBox((IntPtr)p, sizeof(float) * 1024, sizeof(float) * 1024), depth_texture, 0);
            }

            depth_texture_view = new ShaderResourceView(_device, depth_texture);

            // Point filtering keeps stored depths from being blended; reads outside the texture
            // return 0 through the border colour.
            depth_texture_sampler = new SamplerState(_device, new SamplerStateDescription()
            {
                AddressU = TextureAddressMode.Border,
                AddressV = TextureAddressMode.Border,
                AddressW = TextureAddressMode.Border,
                BorderColor = new SharpDX.Color4(0.0f, 0.0f, 0.0f, 0.0f),
                ComparisonFunction = Comparison.Never,
                Filter = SharpDX.Direct3D11.Filter.MinMagMipPoint,
                MaximumAnisotropy = 16,
                MaximumLod = float.MaxValue,
                MinimumLod = 0.0f,
                MipLodBias = 0.0f
            });
        }

        /// <summary>
        /// Builds a 1D RGBA texture with one texel per colour, replacing any earlier palette.
        /// </summary>
        internal void set_palette(Color[] palette)
        {
            Disposer.SafeDispose(ref palette_texture_sampler);
            Disposer.SafeDispose(ref palette_texture_view);
            Disposer.SafeDispose(ref palette_texture);

            using (DataStream ds = new DataStream(palette.Length * 4, true, true))
            {
                // Bytes are written in R, G, B, A order to match R8G8B8A8_UNorm, which reads each
                // byte as 0..1 (for example, 255 becomes 1.0).
                foreach (Color c in palette)
                {
                    ds.Write<byte>(c.R);
                    ds.Write<byte>(c.G);
                    ds.Write<byte>(c.B);
                    ds.Write<byte>(c.A);
                }

                palette_texture = new SharpDX.Direct3D11.Texture1D(_device,
                new SharpDX.Direct3D11.Texture1DDescription()
                {
                    Width = palette.Length,
                    MipLevels = 1,
                    Format = SharpDX.DXGI.Format.R8G8B8A8_UNorm,
                    BindFlags = SharpDX.Direct3D11.BindFlags.ShaderResource,
                    Usage = SharpDX.Direct3D11.ResourceUsage.Default,
                    CpuAccessFlags = SharpDX.Direct3D11.CpuAccessFlags.None,
                    OptionFlags = SharpDX.Direct3D11.ResourceOptionFlags.None,
                    ArraySize = 1
                }, new DataStream[] { ds }
                    );
            }

            palette_texture_view = new SharpDX.Direct3D11.ShaderResourceView(_device, palette_texture);

            // Linear filtering blends neighbouring palette entries when the shader samples between
            // texels.
            palette_texture_sampler = new SharpDX.Direct3D11.SamplerState(_device,
                new SharpDX.Direct3D11.SamplerStateDescription()
                {
                    AddressU = SharpDX.Direct3D11.TextureAddressMode.Border,
                    AddressV = SharpDX.Direct3D11.TextureAddressMode.Border,
                    AddressW = SharpDX.Direct3D11.TextureAddressMode.Border,
                    BorderColor = new SharpDX.Color4(0.0f, 0.0f, 0.0f, 0.0f),
                    ComparisonFunction = SharpDX.Direct3D11.Comparison.Never,
                    Filter = SharpDX.Direct3D11.Filter.MinMagMipLinear,
                    MaximumAnisotropy = 16,
                    MaximumLod = float.MaxValue,
                    MinimumLod = 0.0f,
                    MipLodBias = 0.0f
                });
        }

        /// <summary>
        /// Copies a 50×256 lookup table into a float texture; the table must have at least 50
        /// entries in its first dimension and 256 in its second.
        /// </summary>
        internal void set_auto_gain(LorroZo.Models.Sonar.sidescan_auto_gain auto_gain)
        {
            int width = 50, height = 256;
            auto_gain_texture = new Texture2D(_device, new Texture2DDescription
            {
                Width = width,
                Height = height,
                MipLevels = 1,
                Format = SharpDX.DXGI.Format.R32_Float,
                BindFlags = BindFlags.ShaderResource,
                Usage = ResourceUsage.Default,
                CpuAccessFlags = CpuAccessFlags.None,
                OptionFlags = ResourceOptionFlags.None,
                ArraySize = 1,
                SampleDescription = new SharpDX.DXGI.SampleDescription(1, 0)
            });


            unsafe
            {
                // Entry [i, j] goes to column i of row j: entry [3, 2] lands at index 50 × 2 + 3 =
                // 103.
                float[] g_table = new float[width * height];
                for (int j = 0; j < height; j++)
                    for (int i = 0; i < width; i++)
                        g_table[width * j + i] = auto_gain.normalized_value_lookup_table[i, j];

                fixed (float* p = g_table)
                    _device.ImmediateContext.UpdateSubresource(new SharpDX.DataBox((IntPtr)p, sizeof(float) * width, sizeof(float) * height), auto_gain_texture, 0);
            }

            auto_gain_texture_view = new ShaderResourceView(_device, auto_gain_texture);

            auto_gain_texture_sampler = new SamplerState(_device, new SamplerStateDescription()
            {
                AddressU = TextureAddressMode.Border,
                AddressV = TextureAddressMode.Border,
                AddressW = TextureAddressMode.Border,
                BorderColor = new SharpDX.Color4(0.0f, 0.0f, 0.0f, 0.0f),
                ComparisonFunction = Comparison.Never,
                Filter = SharpDX.Direct3D11.Filter.MinMagMipLinear,
                MaximumAnisotropy = 16,
                MaximumLod = float.MaxValue,
                MinimumLod = 0.0f,
                MipLodBias = 0.0f
            });
        }

        /// <summary>
        /// Must run before set_texture and Render, which both read this manager.
        /// </summary>
        internal void set_texture_array_manager(TextureArrayManager texture_array_manager)
        {
            _texture_array_manager = texture_array_manager;
        }

        /// <summary>
        /// Uploads each image into its slice of the texture array, optionally through noise
        /// reduction, then builds that patch's mip levels and a new anisotropic sampler.
        /// </summary>
        internal void set_texture(List<byte[]> image_data, int full_width, int full_height, bool nr, SonarViewer.eNoiseReduction passes)
        {
            Disposer.SafeDispose(ref texture_sampler);

            //
            // TEXTURE ARRAY TIME!
            //
            if (texture_manager == null)
                texture_manager = new DX10TextureArrayMipManager(_renderer, _texture_array_manager, image_data.Count, 3, full_width, full_height, 2, 2, new float[] { 8.0f, 3.0f, 1.5f });

            // noise reduction
            if (noise_reduction == null)
                noise_reduction = new SonarNoiseReduction(this._renderer);

            for (int index = 0; index < image_data.Count; index++)
            {
                // Each image's original index is mapped separately to an array slice and to a
                // modified index, which the write and the mip step use as the patch position.
                int texture_array_slice = _texture_array_manager.original_array_ix_to_array_slice(index);
                if (nr)
                    noise_reduction.update_texture_patch(image_data[index], texture_manager.texture_for_mip_level(0, texture_array_slice), full_width, full_height, _texture_array_manager.original_array_ix_to_modified_ix(index), passes == SonarViewer.eNoiseReduction.x2);
                else
                {
                    texture_manager.update_texture_patch(image_data[index], _texture_array_manager.original_array_ix_to_modified_ix(index), texture_array_slice);
                }
                // Runs after either upload path, so the mip levels come from the data just written
                // to level 0.
                texture_manager.create_patch_mip_levels(_texture_array_manager.original_array_ix_to_modified_ix(index), texture_array_slice);
            }

            texture_sampler = new SamplerState(_device, new SamplerStateDescription()
            {
                AddressU = TextureAddressMode.Border,
                AddressV = TextureAddressMode.Border,
                AddressW = TextureAddressMode.Border,
                BorderColor = new SharpDX.Color4(0.0f, 0.0f, 0.0f, 0.0f),
                ComparisonFunction = Comparison.Never,
                Filter = Filter.Anisotropic,
                MaximumAnisotropy = 16,
                MaximumLod = float.MaxValue,
                MinimumLod = 0.0f,
                MipLodBias = 0.0f
            }
            );
        }

        /// <summary>
        /// Unlike the per-frame setters, this uploads the per-scene buffer at once.
        /// </summary>
        internal void attach_track(float segment_start_time, float segment_end_time, float max_depth, float min_depth, LorroZo.Models.Sonar.sidescan_auto_gain auto_gain)
        {
            per_scene_object.SegmentStartTime = segment_start_time;
            per_scene_object.SegmentEndTime = segment_end_time;
            per_scene_object.MinDepth = min_depth;
            per_scene_object.MaxDepth = max_depth;
            // With no auto gain given, AutoGainDepthLimit keeps its earlier value. The factor 50
            // equals the table width in set_auto_gain, so a depth_multiplier of 0.4 gives 20.
            if (auto_gain != null)
                per_scene_object.AutoGainDepthLimit = auto_gain.depth_multiplier * 50.0f;
            _device.ImmediateContext.UpdateSubresource(ref per_scene_object, per_scene_buffer);
        }

        public void set_scale_and_translate(float scale_x, float scale_y, float translate_x, float translate_y)
        {
            // Forwards to PerFrame; the result is uploaded at the next Render.
            per_frame_object.set_scale_and_translate(scale_x, scale_y, translate_x, translate_y);
        }

        public void set_start_and_end_ranges(float start_range, float end_range)
        {
            per_frame_object.RangeStart = start_range;
            per_frame_object.RangeEnd = end_range;
        }

        public void set_image_attributes(float brightness, float contrast, float opacity, bool slant_range_correct, float ag_influence, float gamma)
        {
            per_frame_object.Brightness = brightness;
            per_frame_object.Contrast = contrast;
            per_frame_object.Opacity = opacity;
            per_frame_object.AGInfluence = ag_influence;
            // The bool is stored as 1 or 0.
            per_frame_object.SlantRangeCorrect = slant_range_correct ? 1 : 0;
            per_frame_object.Gamma = gamma;
        }

        public void set_range(float range)
        {
            // Stored in RangeLower, separate from the RangeStart and RangeEnd pair.
            per_frame_object.RangeLower = range;
        }
    }

    /// <summary>
    /// Patch records sort by index_entry first, then by start_time.
    /// </summary>
    internal class Patch : IComparable
    {
        internal int index_entry;
        internal LorroZo.Core.ePortStarboard port_starboard;
        internal float start_time;

        internal Patch(int index_entry, float start_time, LorroZo.Core.ePortStarboard port_starboard, QuadVertex top_left, QuadVertex top_right, QuadVertex bottom_right, QuadVertex bottom_left)
        {
            this.index_entry = index_entry;
            this.start_time = start_time;
            this.port_starboard = port_starboard;
            TopLeft = top_left;
            TopRight = top_right;
            BottomLeft = bottom_left;
            BottomRight = bottom_right;
        }

        internal QuadVertex TopLeft { get; private set; }
        internal QuadVertex TopRight { get; private set; }
        internal QuadVertex BottomLeft { get; private set; }
        internal QuadVertex BottomRight { get; private set; }

        public int CompareTo(object obj)
        {
            // obj must be a Patch; any other object gives a null from the as-cast and then a
            // NullReferenceException.
            if (this.index_entry != (obj as Patch).index_entry)
                return this.index_entry.CompareTo((obj as Patch).index_entry);

            return this.start_time.CompareTo((obj as Patch).start_time);
        }
    }

    /// <summary>
    /// Field order and sizes make up the 40-byte vertex that Attach's input layout and Render's
    /// stride depend on.
    /// </summary>
    public struct QuadVertex
    {
        public Vector4 Position;
        public Vector3 Texture;
        public Vector2 Limits;
        public float Time;

        public QuadVertex(float X, float Y, float Z, float U, float V, float W, float time, float lower_limit, float upper_limit)
        {
            this.Position = new Vector4(X, Y, Z, 1.0f);
            this.Texture = new Vector3(U, V, W);
            this.Limits = new Vector2(lower_limit, upper_limit);
            this.Time = time;
        }

        /// <summary>
        /// Blends position and texture coordinates, but copies Time and Limits from this vertex.
        /// For example, x of 0 and 8 at distance 0.25 gives 2.
        /// </summary>
        public QuadVertex Lerp(QuadVertex rhs, float distance)
        {
            return new QuadVertex()
            {
                Position = Vector4.Lerp(this.Position, rhs.Position, distance),
                Texture = Vector3.Lerp(this.Texture, rhs.Texture, distance),
                Time = this.Time,
                Limits=this.Limits,
            };
        }
    }

    public struct InstanceVertex
    {
        public Vector4 Position;

        public InstanceVertex(float X, float Y)
        {
            // z is fixed at 0.999999 and w at 1; only x and y vary.
            this.Position = new Vector4(X, Y, 0.999999f, 1.0f);
        }
    }

    public struct InstanceData
    {
        public Vector4 Location;
        public float Depth;

        public InstanceData(float X, float Y, float depth)
        {
            // Same fixed z and w as InstanceVertex, plus a depth value per instance.
            this.Location = new Vector4(X, Y, 0.999999f, 1.0f);
            this.Depth = depth;
        }
    }

    public struct TrackPointsComponentPerFrame
    {
        public Matrix WorldViewTransform;
        public Matrix Scale;

        internal void set_scale_and_translate(float scale_x, float scale_y, float translate_x, float translate_y, float pixel_width, float pixel_height)
        {
            // Scales first, then translates.
            this.WorldViewTransform = Matrix.Scaling(scale_x, scale_y, 1.0f) * Matrix.Translation(translate_x, translate_y, 0.0f);
            // Rotates 45° about Z, then scales by 9 over the pixel size; a pixel_width of 900
            // gives an x factor of 0.01.
            this.Scale = Matrix.RotationZ((float)Math.PI / 4) * Matrix.Scaling((3.0f * 3.0f) / pixel_width, (3.0f * 3.0f) / pixel_height, 1.0f);
            // Both matrices are transposed, the usual step before SharpDX's row-major matrices go
            // into HLSL constant buffers, which pack column-major by default.
            this.WorldViewTransform.Transpose();
            this.Scale.Transpose();
        }
    }

    internal class circle_tessellator
    {
        /// <summary>
        /// Makes a triangle fan: vertex 0 at the centre and num_segments rim vertices at angles 2πi
        /// / num_segments. The default of 30 gives 31 vertices and 93 indices.
        /// </summary>
        internal static void tessellate_circle(out List<InstanceVertex> vertices, out List<UInt32> indices, float radius, UInt32 num_segments = 30)
        {
            vertices = new List<InstanceVertex>();
            indices = new List<UInt32>();

            var inc = 2 * Math.PI / num_segments;
            // Central vertex
            vertices.Add(new InstanceVertex(0, 0));

            for (var i = 0; i < num_segments; i++)
            {
                vertices.Add(new InstanceVertex(
                    (float)(Math.Cos(inc * i) * radius), (float)(Math.Sin(inc * i) * radius)));
            }

            // This first triangle joins rim vertex 1 to the last rim vertex, closing the ring.
            indices.Add(0);
            indices.Add(1);
            indices.Add((UInt32)(vertices.Count - 1));

            // Walks from the last rim vertex down to 1, emitting (0, i, i - 1). Every triangle
            // turns by decreasing angle, matching the first one's winding, and the final pass (0,
            // 1, 0) covers no area.
            for (var i = vertices.Count - 1; i > 0 ; i--)
            {
                indices.Add(0);
                indices.Add((UInt32)i);
                indices.Add((UInt32)(i - 1));
            }
        }
    }
}
