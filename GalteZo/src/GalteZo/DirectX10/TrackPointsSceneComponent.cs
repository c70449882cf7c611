/*
 * Draws track points as instanced circles with Direct3D 11: one circle mesh is drawn once per
 * InstanceData entry and colored through a 1D palette texture. Attach compiles the vertex and
 * pixel shaders from an embedded HLSL resource, builds the input layout and both constant buffers,
 * and uploads the circle mesh. set_track_point_instances, set_palette and attach_track then supply
 * the instance data, the palette and the depth range. Render binds all of it and issues one
 * instanced draw. Scale and translation changes sit in per_frame_object until the next Render,
 * while attach_track uploads the depth range at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using SharpDX;
using SharpDX.D3DCompiler;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using SharpDX.WPF;
using Buffer = SharpDX.Direct3D11.Buffer;
using DataStream = SharpDX.DataStream;
using Device = SharpDX.Direct3D11.Device;
using Matrix = SharpDX.Matrix;


namespace GalteZo.DirectX10
{
    class TrackPointsSceneComponent : ISceneComponent
    {
        private Device _device;
        private Buffer indices_buffer;
        private Buffer instance_buffer;
        private InputLayout layout;
        /// <summary>
        /// Builds the shared circle mesh with circle_tessellator and keeps its index count, which
        /// Render draws for every instance.
        /// </summary>
        private void create_quad_vertices_and_indices()
        {
            
            circle_tessellator.tessellate_circle(out List<InstanceVertex> list_verts, out List<uint> indices, 1, 15);

            vertices_buffer = SharpDX.Direct3D11.Buffer.Create(
               _device, SharpDX.Direct3D11.BindFlags.VertexBuffer, list_verts.ToArray());
            indices_buffer = SharpDX.Direct3D11.Buffer.Create(
               _device, SharpDX.Direct3D11.BindFlags.IndexBuffer, indices.ToArray());
            num_indices = indices.Count;
        }
        private int num_indices;
        /// <summary>
        /// num_instances stays 0 until set_track_point_instances runs, so a Render before that
        /// draws no instances.
        /// </summary>
        private int num_instances;
        private Texture1D palette_texture;
        private SamplerState palette_texture_sampler;
        private ShaderResourceView palette_texture_view;
        private Buffer per_frame_buffer;

        /// <summary>
        /// set_scale_and_translate rewrites per_frame_object, and Render copies it to
        /// per_frame_buffer on every frame. per_scene_object is copied to per_scene_buffer only by
        /// attach_track.
        /// </summary>
        private TrackPointsComponentPerFrame per_frame_object;
        private Buffer per_scene_buffer;
        private TrackPointsComponentPerScene per_scene_object;
        private PixelShader pixel_shader;
        private VertexShader vertex_shader;
        private Buffer vertices_buffer;

        /// <summary>
        /// Must run before every other method, because they all use _device or the objects created
        /// here.
        /// </summary>
        public void Attach(Device device)
        {
            try
            {
                _device = device;

                per_frame_object = new TrackPointsComponentPerFrame
                {
                    WorldViewTransform = Matrix.Identity
                };

                var context = _device.ImmediateContext;

                // Both entry points, VS and PS, are compiled from this one source against shader
                // model 4.0 profiles.
                var shaderSource = MainWindow.GetFromResources(@"GalteZo.SharpDX.Shaders.track_point_shader.hlsl");
                
                using (var vsb = ShaderBytecode.Compile(shaderSource, "VS", "vs_4_0", ShaderFlags.None, EffectFlags.None))
                {
                    vertex_shader = new VertexShader(_device, vsb);

                    // Slot 0 carries the per-vertex circle positions and slot 1 the per-instance
                    // data, stepping once per instance. The instance offsets 0 and 16 bytes must
                    // match the InstanceData field order: a float4, then a float, 20 bytes in all.
                    layout = new InputLayout(_device, ShaderSignature.GetInputSignature(vsb),
                                         new[]
                                             {
                                                 new InputElement("POSITION", 0, SharpDX.DXGI.Format.R32G32B32A32_Float, 0, 0, InputClassification.PerVertexData, 0),
                                                 new InputElement("INSTANCE", 0, SharpDX.DXGI.Format.R32G32B32A32_Float, 0, 1, InputClassification.PerInstanceData, 1),
                                                 new InputElement("INSTANCE", 1, SharpDX.DXGI.Format.R32_Float, 4*4, 1, InputClassification.PerInstanceData, 1),
                                             });
                }
                using (var psb = ShaderBytecode.Compile(shaderSource, "PS", "ps_4_0", ShaderFlags.None, EffectFlags.None))
                {
                    pixel_shader = new PixelShader(_device, psb);
                }

                // The constant buffers are sized from TrackPointsComponentPerFrame and
                // TrackPointsComponentPerScene, the objects written into them.
                per_frame_buffer = new Buffer(_device, Utilities.SizeOf<TrackPointsComponentPerFrame>(), ResourceUsage.Default, BindFlags.ConstantBuffer, CpuAccessFlags.None, ResourceOptionFlags.None, 0);

                per_scene_buffer = new Buffer(_device, Utilities.SizeOf<TrackPointsComponentPerScene>(), ResourceUsage.Default, BindFlags.ConstantBuffer, CpuAccessFlags.None, ResourceOptionFlags.None, 0);

                create_quad_vertices_and_indices();
            }
            catch (Exception e)
            {
                // A failure anywhere above shows the message and stack trace and closes the main
                // window. Any fields created before the failure are left as they are.
                System.Windows.MessageBox.Show(e.Message + "\n" + e.StackTrace);
                Application.Current.MainWindow.Close();
            }
        }

        public void Detach()
        {
            // Clears every resource field through D3D.Set with null, including the instance buffer
            // and the palette objects that the setters create.
            D3D.Set(ref instance_buffer, null);
            D3D.Set(ref palette_texture_sampler, null);
            D3D.Set(ref palette_texture_view, null);
            D3D.Set(ref palette_texture, null);
            D3D.Set(ref indices_buffer, null);
            D3D.Set(ref vertices_buffer, null);
            D3D.Set(ref per_scene_buffer, null);
            D3D.Set(ref per_frame_buffer, null);
            D3D.Set(ref pixel_shader, null);
            D3D.Set(ref layout, null);
            D3D.Set(ref vertex_shader, null);
        }
        public void Render()
        {
            var context = _device.ImmediateContext;

            context.InputAssembler.InputLayout = layout;
            // Indices are read as 32-bit values in Render, matching the uint list kept from the
            // circle tessellator.
            context.InputAssembler.PrimitiveTopology = SharpDX.Direct3D.PrimitiveTopology.TriangleList;

            context.VertexShader.Set(vertex_shader);
            context.PixelShader.Set(pixel_shader);

            // The per-frame buffer is bound only to vertex shader slot 0, and the per-scene buffer
            // only to pixel shader slot 1. These slots must agree with the register numbers
            // declared in track_point_shader.hlsl.
            context.VertexShader.SetConstantBuffer(0, per_frame_buffer);
            context.PixelShader.SetConstantBuffer(1, per_scene_buffer);

            // Strides come from the sizes of InstanceVertex and InstanceData, so changing either
            // struct changes how the GPU steps through its buffer.
            context.InputAssembler.SetVertexBuffers(0, new VertexBufferBinding(vertices_buffer, Utilities.SizeOf<InstanceVertex>(), 0));
            context.InputAssembler.SetVertexBuffers(1, new VertexBufferBinding(instance_buffer, Utilities.SizeOf<InstanceData>(), 0));
            context.InputAssembler.SetIndexBuffer(indices_buffer, SharpDX.DXGI.Format.R32_UInt, 0);

            context.PixelShader.SetShaderResource(0, palette_texture_view);
            context.PixelShader.SetSampler(0, palette_texture_sampler);

            // Uploading here means scale and translate changes made between frames take effect on
            // this draw.
            context.UpdateSubresource(ref per_frame_object, per_frame_buffer);

            // Draws num_indices indices of the circle for each of num_instances instances,
            // starting at index 0 and vertex 0.
            context.DrawIndexedInstanced(num_indices, num_instances, 0, 0, 0);
        }

        internal void set_track_point_instances(InstanceData[] track_points)
        {
            // Disposes the previous instance buffer before a new one sized to the array replaces
            // it. The array length becomes the instance count used by Render.
            SharpDX.Utils.Disposer.SafeDispose(ref instance_buffer);
            instance_buffer = SharpDX.Direct3D11.Buffer.Create(
                _device, SharpDX.Direct3D11.BindFlags.VertexBuffer, track_points);
            num_instances = track_points.Length;
        }

        internal void set_palette(System.Windows.Media.Color[] palette)
        {
            SharpDX.Utils.Disposer.SafeDispose(ref palette_texture_view);

            // Four bytes per color, written in R, G, B, A order, match the R8G8B8A8_UNorm format.
            // For example, 256 colors give a 1024-byte stream and a texture 256 texels wide.
            var palette_stream = new DataStream(4 * palette.Length, canRead: true, canWrite: true);
            foreach (var p in palette)
            {
                palette_stream.Write(p.R);
                palette_stream.Write(p.G);
                palette_stream.Write(p.B);
                palette_stream.Write(p.A);
            }


            palette_texture = new Texture1D(_device, new Texture1DDescription()
            {
                Width = palette.Length,
                MipLevels = 1,
                Format = Format.R8G8B8A8_UNorm,
                BindFlags = BindFlags.ShaderResource,
                Usage = ResourceUsage.Default,
                CpuAccessFlags = CpuAccessFlags.None,
                OptionFlags = ResourceOptionFlags.None,
                ArraySize = 1
            }, new[] { palette_stream });



            // Render binds this view and the sampler below to pixel shader slot 0. The sampler
            // filters linearly and clamps, so a lookup between texels blends neighboring colors
            // and a lookup outside 0 to 1 takes the end color.
            palette_texture_view = new ShaderResourceView(_device, palette_texture);



            // Create Sampler State



            palette_texture_sampler = new SamplerState(_device, new SamplerStateDescription

            {

                AddressU = TextureAddressMode.Clamp,

                AddressV = TextureAddressMode.Clamp,

                AddressW = TextureAddressMode.Clamp,

                BorderColor = new SharpDX.Color4(0, 0, 0, 0),

                ComparisonFunction = Comparison.Never,

                Filter = Filter.MinMagMipLinear,

                MaximumAnisotropy = 16,

                MaximumLod = float.MaxValue,

                MinimumLod = 0,

                MipLodBias = 0

            });
        }

        /// <summary>
        /// Writes the depth range into the per-scene constant buffer at once, unlike the per-frame
        /// data, which waits for Render.
        /// </summary>
        internal void attach_track(float min_depth, float max_depth)
        {
            per_scene_object.MinDepth = min_depth;
            per_scene_object.MaxDepth = max_depth;
            _device.ImmediateContext.UpdateSubresource(ref per_scene_object, per_scene_buffer);
        }

        /// <summary>
        /// Only updates the CPU-side per_frame_object; the values reach the vertex shader on the
        /// next Render.
        /// </summary>
        public void set_scale_and_translate(float scale_x, float scale_y, float translate_x, float translate_y, float pixel_width, float pixel_height)
        {
            per_frame_object.set_scale_and_translate(scale_x, scale_y, translate_x, translate_y, pixel_width, pixel_height);
        }
    }
}
