using SharpDX;
using SharpDX.D3DCompiler;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using SharpDX.Utils;
using GalteZo;
using System;
using System.Reflection;
using LorroZo.Core;
using LorroZo.Models.Sonar;
using SharpDX.WPF;
using Buffer = SharpDX.Direct3D11.Buffer;
using Matrix = SharpDX.Matrix;

namespace GalteZo.DirectX10
{
    /// <summary>
    /// Field order and types mirror the per-frame constant buffer in the shader. The matrix is 64
    /// bytes and the fourteen 4-byte fields add 56, for 120 bytes; the two padding ints bring it to
    /// 128, the next multiple of 16 that constant buffers require.
    /// </summary>
    public struct PerFrame
    {
	    public Matrix WorldViewTransform;
	    public float ZoomLevel;
	    public float RangeLower;
	    public float RangeUpper;
	    public float Brightness;
	    public float Contrast;
	    public float Opacity;
	    public float RangeStart;
	    public float RangeEnd;
	    public float AGInfluence;
	    public int DisplayMode;
	    public int SlantRangeCorrect;
	    public float Gamma;
	    public int ViewPortWidthPixels;
	    public int ViewPortHeightPixels;
	    /// <summary>
	    /// Padding only. Removing it or adding fields changes the buffer size, which must stay a
	    /// multiple of 16 bytes.
	    /// </summary>
	    private readonly int d1;
        private readonly int d2;

		internal void set_scale_and_translate (float scale_x, float scale_y, float translate_x, float translate_y)
		{
			// SharpDX uses row vectors, so points are scaled first and then translated. For
			// example, scale 2 and translate 10 map x = 3 to 16.
			WorldViewTransform = Matrix.Scaling(scale_x, scale_y, 1.0f) * Matrix.Translation(translate_x, translate_y, 0.0f);
			// HLSL packs matrices column-major by default, so the row-major SharpDX matrix is
			// transposed before upload.
			WorldViewTransform.Transpose();
		}
    }

	/// <summary>
	/// Draws one sonar channel as an indexed triangle list. Textures and buffers are created by the
	/// set_ and create_ methods, and RenderScene binds everything and uploads the per-frame values
	/// each draw.
	/// </summary>
	public class DX10SonarViewerScene : SceneBase<D3D11> {
		private Texture2D auto_gain_texture;
		private SamplerState auto_gain_texture_sampler;
		private ShaderResourceView auto_gain_texture_view;
		private Texture1D depth_texture;
		private SamplerState depth_texture_sampler;
		private ShaderResourceView depth_texture_view;
		private int index_count;
		private Buffer indices_buffer;
		private InputLayout layout;
		private SonarNoiseReduction noise_reduction;
		private Texture1D palette_texture;
		private SamplerState palette_texture_sampler;
		private ShaderResourceView palette_texture_view;
		private Buffer per_frame_buffer;
		private PerFrame per_frame_object;
		private Buffer per_scene_buffer;
		private PerScene per_scene_object;
		private PixelShader pixel_shader;
		private DX10TextureArrayMipManager texture_manager;
		private SamplerState texture_patches_sampler;
		private VertexBufferBinding vertex_buffer_binding;
		private VertexShader vertex_shader;
		private Buffer vertices_buffer;

		private readonly string pixel_shader_function = "PS";

		/// <summary>
		/// Port, starboard and photosweep channels compile the side-scan entry point PS_SS. Every
		/// other channel uses PS.
		/// </summary>
		public DX10SonarViewerScene (eSonarChannel channel)
		{
			if (channel == eSonarChannel.PORT ||
				channel == eSonarChannel.STARBOARD ||
				channel == eSonarChannel.PHOTOSWEEP)
			{
				pixel_shader_function = "PS_SS";
			}
			else
			{
				pixel_shader_function = "PS";
			}
		}

		public double pixels_per_ping { get; set; }

		public float SegmentStartTime { get; set; }

		internal void attach_track (float segment_start_time, float segment_end_time,
		                            float max_depth, float min_depth, sidescan_auto_gain auto_gain)
		{
			// Scene values reach the GPU only through the UpdateSubresource call below, so this
			// must run after Attach has created per_scene_buffer.
			per_scene_object.SegmentStartTime = segment_start_time;
			per_scene_object.SegmentEndTime = segment_end_time;

			per_scene_object.MinDepth = min_depth;
			per_scene_object.MaxDepth = max_depth;
			if (auto_gain != null)
			{
				// The limit is only overwritten when a gain table is supplied; otherwise the
				// previous value stays. For example, a multiplier of 2 gives 100.
				per_scene_object.AutoGainDepthLimit = auto_gain.depth_multiplier*50.0f;
			}

			// Update the scene properties stored in GPU memory.
			Renderer.Device.ImmediateContext.UpdateSubresource(ref per_scene_object, per_scene_buffer);
		}

		public void set_scale_and_translate (float scale_x, float scale_y, float translate_x, float translate_y)
		{
			per_frame_object.set_scale_and_translate(scale_x, scale_y, translate_x, translate_y);
		}

		public void set_start_and_end_ranges (float start_range, float end_range)
		{
			per_frame_object.RangeStart = start_range;
			per_frame_object.RangeEnd = end_range;
		}

		internal void set_depths (float[] depths)
		{
			// Create a per-pixel depth texture
			using (var stream = new DataStream(depths.Length*4, true, true))
			{
				stream.WriteRange(depths);
				var texture_description = new Texture1DDescription
				{
					Width = depths.Length,
					MipLevels = 1,
					Format = Format.R32_Float,
					BindFlags = BindFlags.ShaderResource,
					Usage = ResourceUsage.Default,
					CpuAccessFlags = CpuAccessFlags.None,
					OptionFlags = ResourceOptionFlags.None,
					ArraySize = 1
				};
				depth_texture = new Texture1D(Renderer.Device, texture_description, new[] {stream});
			}

			depth_texture_view = new ShaderResourceView(Renderer.Device, depth_texture);
			// Clamp addressing makes lookups past either end return the first or last depth.
			var sampler_state_properties = new SamplerStateDescription
			{
				AddressU = TextureAddressMode.Clamp,
				AddressV = TextureAddressMode.Clamp,
				AddressW = TextureAddressMode.Clamp,
				BorderColor = new Color4(0, 0, 0, 0),
				ComparisonFunction = Comparison.Never,
				Filter = Filter.MinMagMipLinear,
				MaximumAnisotropy = 16,
				MaximumLod = float.MaxValue,
				MinimumLod = 0f,
				MipLodBias = 0f
			};
			depth_texture_sampler = new SamplerState(Renderer.Device, sampler_state_properties);
		}

		internal void set_auto_gain (sidescan_auto_gain auto_gain)
		{
			// Create a texture so we can do a lookup at the gain value we should be
			// applying for the given sample.  Number of rows can be thought of as the number
			// of gain levels we are providing.
			var rows = 50;

			// Columns consist of the depth!
			var columns = 256;

			// Create the auto gain lookup texture
			var texture_description = new Texture2DDescription
			{
				Width = rows,
				Height = columns,
				MipLevels = 1,
				Format = Format.R32_Float,
				BindFlags = BindFlags.ShaderResource,
				Usage = ResourceUsage.Default,
				CpuAccessFlags = CpuAccessFlags.None,
				OptionFlags = ResourceOptionFlags.None,
				ArraySize = 1,
				SampleDescription = new SampleDescription(1, 0)
			};
			auto_gain_texture = new Texture2D(Renderer.Device, texture_description);

			// Push the data into a single flat float array.
			var data = new float[rows*columns];
			// The outer loop walks texture rows (the 256 heights) and the inner loop walks the 50
			// texels across. So data[50*row + col] takes table[col, row]: the table's first index
			// runs along the texture's x axis. For example, row 3, col 7 lands at index 157.
			for (var row = 0; row < columns; row++)
			for (var col = 0; col < rows; col++)
			{
				data[rows*row + col] = auto_gain.normalized_value_lookup_table[col, row];
			}

			unsafe
			{
				// The array is pinned only for this call. UpdateSubresource copies the data before
				// returning.
				fixed (float* ptr = &data[0])
				{
					// The row pitch is 50 floats * 4 = 200 bytes, matching the Width of the
					// texture description.
					Renderer.Device.ImmediateContext.UpdateSubresource(new DataBox((IntPtr) ptr, rows*4, columns*4), auto_gain_texture, 0);
				}
			}

			auto_gain_texture_view = new ShaderResourceView(Renderer.Device, auto_gain_texture);
			var sampler_state_properties = new SamplerStateDescription
			{
				AddressU = TextureAddressMode.Clamp,
				AddressV = TextureAddressMode.Clamp,
				AddressW = TextureAddressMode.Clamp,
				BorderColor = new Color4(0, 0, 0, 0),
				ComparisonFunction = Comparison.Never,
				Filter = Filter.MinMagMipLinear,
				MaximumAnisotropy = 16,
				MaximumLod = float.MaxValue,
				MinimumLod = 0f,
				MipLodBias = 0f
			};
			auto_gain_texture_sampler = new SamplerState(Renderer.Device, sampler_state_properties);
		}

		public void set_image_attributes (float brightness, float contrast, float ag_influence)
		{
			// These setters only change the CPU copy. The values reach the GPU on the next
			// RenderScene.
			per_frame_object.Brightness = brightness; 
			per_frame_object.Contrast = contrast; 
			per_frame_object.AGInfluence = ag_influence; 
		}

		public void set_viewport_dimensions (int width, int height)
		{
			per_frame_object.ViewPortWidthPixels = width;
			per_frame_object.ViewPortHeightPixels = height; 
		}

		public void set_range (float range_lower, float range_upper)
		{
			per_frame_object.RangeLower = range_lower;
			per_frame_object.RangeUpper = range_upper;
		}

		static string GetFromResources(string resource)
		{
			var assembly = Assembly.GetExecutingAssembly();
			// This returns null when the resource name does not match an embedded resource, and
			// the reader then throws.
			var resourceStream = assembly.GetManifestResourceStream(resource);
			return new System.IO.StreamReader(resourceStream).ReadToEnd();
		}

		protected override void Attach ()
		{
			// The defaults are set before the Renderer check so the per-frame values are valid
			// even when no device is attached. The float.MinValue to float.MaxValue range leaves
			// the start/end range unrestricted.
			per_frame_object = new PerFrame
			{
				WorldViewTransform = Matrix.Identity,
				ZoomLevel = 1.0f,
				Brightness = 0.0f,
				Contrast = 1.0f,
				Opacity = 1.0f,
				RangeStart = float.MinValue,
				RangeEnd = float.MaxValue
			};

			if (Renderer == null)
			{
				return;
			}

			// The Direct3D target device and the immediate context.
			var device = Renderer.Device;
			var immediate_context = device.ImmediateContext;

			// Compile the vertex shader from its source code.
			var source = GetFromResources("GalteZo.SharpDX.Shaders.sonar_viewer_shader.hlsl");
			using (var bytecode = ShaderBytecode.Compile(source, "VS", "vs_4_0"))
			{
				// Create the vertex shader.
				vertex_shader = new VertexShader(device, bytecode);

				// Create the input layout.
				layout = new InputLayout (device, ShaderSignature.GetInputSignature(bytecode), new[]
				{ 
					new InputElement("POSITION", 0, Format.R32G32B32A32_Float, 0, 0),
					new InputElement("TEXCOORD", 0, Format.R32G32B32_Float, 16, 0),
					new InputElement("TEXCOORD", 1, Format.R32G32_Float, 28, 0),
					new InputElement("TEXCOORD", 2, Format.R32_Float, 36, 0),
				});
			}

			// Compile the pixel shader from its source code.
			using (var pixel_shader_bytecode = ShaderBytecode.Compile(source, pixel_shader_function, "ps_4_0"))
			{
				// Create the pixel shader.
				pixel_shader = new PixelShader(device, pixel_shader_bytecode);
			}

			// Allocate the GPU resource for the per-frame constant buffer using the size of the object we defined.
			per_frame_buffer = new Buffer(device, Utilities.SizeOf<PerFrame>(), ResourceUsage.Default, BindFlags.ConstantBuffer, CpuAccessFlags.None, ResourceOptionFlags.None, 0);

			// Allocate the GPU resource for the per-scene constant buffer using the size of the object we defined.
			per_scene_buffer = new Buffer(device, Utilities.SizeOf<PerScene>(), ResourceUsage.Default, BindFlags.ConstantBuffer, CpuAccessFlags.None, ResourceOptionFlags.None, 0);

			// Make the scene constant buffer available to the pixel shader stage.
			immediate_context.PixelShader.SetConstantBuffer(1, per_scene_buffer);
		}

		/// <summary>
		/// This replaces any earlier geometry. Without a device or with no vertices, the buffers
		/// stay unset, but index_count still takes indices.Length.
		/// </summary>
		internal unsafe void set_vertices (QuadVertex[] vertices, uint[] indices)
		{
			// Dispose of any previously created vertices and index buffers.
			Disposer.SafeDispose(ref indices_buffer);
			Disposer.SafeDispose(ref vertices_buffer);

			if (Renderer?.Device != null && vertices.Length > 0)
			{
				vertices_buffer = new Buffer(Renderer.Device,
					new BufferDescription(vertices.Length*sizeof (QuadVertex),
						ResourceUsage.Dynamic,
						BindFlags.VertexBuffer,
						CpuAccessFlags.Write,
						ResourceOptionFlags.None,
						sizeof (QuadVertex)));

				DataStream stream;
				// WriteDiscard needs the Dynamic usage and CPU Write access given above.
				Renderer.Device.ImmediateContext.MapSubresource(vertices_buffer,
					MapMode.WriteDiscard,
					SharpDX.Direct3D11.MapFlags.None,
					out stream);
				foreach (var v in vertices)
					stream.Write(v);
				// The stream is disposed before Unmap so no writes happen after the mapping is
				// released.
				stream.Dispose();

				Renderer.Device.ImmediateContext.UnmapSubresource(vertices_buffer, 0);

				vertex_buffer_binding = new VertexBufferBinding(vertices_buffer, Utilities.SizeOf<QuadVertex>(), 0);

				Renderer.Device.ImmediateContext.InputAssembler.SetVertexBuffers(0, vertex_buffer_binding);

				indices_buffer = Buffer.Create(Renderer.Device, BindFlags.IndexBuffer, indices);
				Renderer.Device.ImmediateContext.InputAssembler.SetIndexBuffer(indices_buffer, Format.R32_UInt, 0);
			}
			// This count is what RenderScene passes to DrawIndexed.
			index_count = indices.Length;
		}

		internal void set_palette (System.Windows.Media.Color[] palette)
		{
			// The old sampler, view and texture are released before the new ones replace them.
			Disposer.SafeDispose(ref palette_texture_sampler);
			Disposer.SafeDispose(ref palette_texture_view);
			Disposer.SafeDispose(ref palette_texture);

			using (var stream = new DataStream(palette.Length*4, true, true))
			{
				foreach (var color in palette)
				{
					// The byte order R, G, B, A matches R8G8B8A8_UNorm, at 4 bytes per palette
					// entry.
					stream.Write(color.R);
					stream.Write(color.G);
					stream.Write(color.B);
					stream.Write(color.A);
				}

				var texture_description = new Texture1DDescription
				{
					Width = palette.Length,
					MipLevels = 1,
					Format = Format.R8G8B8A8_UNorm,
					BindFlags = BindFlags.ShaderResource,
					Usage = ResourceUsage.Default,
					CpuAccessFlags = CpuAccessFlags.None,
					OptionFlags = ResourceOptionFlags.None,
					ArraySize = 1
				};


				palette_texture = new Texture1D(Renderer.Device, texture_description, new[] {stream});

			}

			palette_texture_view = new ShaderResourceView(Renderer.Device, palette_texture);

			var sampler_state_properties = new SamplerStateDescription
			{
				AddressU = TextureAddressMode.Clamp,
				AddressV = TextureAddressMode.Clamp,
				AddressW = TextureAddressMode.Clamp,
				BorderColor = new Color4(0, 0, 0, 0),
				ComparisonFunction = Comparison.Never,
				Filter = Filter.MinMagMipLinear,
				MaximumAnisotropy = 16,
				MaximumLod = float.MaxValue,
				MinimumLod = 0f,
				MipLodBias = 0f
			};

			palette_texture_sampler = new SamplerState(Renderer.Device, sampler_state_properties);
		}

		internal void set_texture_sample_mode (Filter filter)
		{
			// The previous patch sampler is released so a filter change does not leak the old
			// state.
			Disposer.SafeDispose(ref texture_patches_sampler);

			var sampler_state_properties = new SamplerStateDescription
			{
				AddressU = TextureAddressMode.Clamp,
				AddressV = TextureAddressMode.Clamp,
				AddressW = TextureAddressMode.Clamp,
				BorderColor = new Color4(0, 0, 0, 0),
				ComparisonFunction = Comparison.Never,
				Filter = filter,
				MaximumAnisotropy = 16,
				MaximumLod = float.MaxValue,
				MinimumLod = 0f,
				MipLodBias = 0f
			};

			texture_patches_sampler = new SamplerState(Renderer.Device, sampler_state_properties);
		}

		internal void create_texture_resource (int array_size, int patch_width, int patch_height)
		{
			// Each texture in the array gets three mip levels, with the high-resolution level
			// split 2 by 2.
			texture_manager = new DX10TextureArrayMipManager(Renderer,
				new TextureArrayManager(array_size), // create the manager to store the gpu texture resource in
				array_size, // number of textures in the array
				3, // create three mip levels on each texture
				patch_width, // width of each texture (in pixels)
				patch_height, // height of each texture (in pixels)
				2, // number of subdivisions x for the high res level
				2, // number of subdivisions y for the high res level
				new float[] {1.5f, 0.8f, 0.5f});

			noise_reduction = new SonarNoiseReduction(Renderer);
		}

		internal void update_texture_patch (byte[] image_data, int width, int height, int index, bool nr, bool double_pass)
		{
			// A null image leaves the patch and its mips unchanged.
			if (image_data != null)
			{
				if (nr)
				{
					// With noise reduction on, the filtered result is written straight into the
					// level-0 texture.
					noise_reduction.update_texture_patch(image_data, texture_manager.texture_for_mip_level(0, 0), width, height, index, double_pass);
				}
				else
				{
					texture_manager.update_texture_patch(image_data, index, 0);
				}

				// Lower mips are rebuilt from level 0 after either path, so they never show stale
				// data.
				texture_manager.create_patch_mip_levels(index, 0);
			}
		}

		protected override void Detach ()
		{
			// It is good practice to null objects in DisposeAndNull to avoid unwanted NullReferenceException.
			D3D.Set(ref texture_patches_sampler, null);
			D3D.Set(ref texture_manager, null);
			D3D.Set(ref noise_reduction, null);
			D3D.Set(ref auto_gain_texture_sampler, null);
			D3D.Set(ref auto_gain_texture_view, null);
			D3D.Set(ref auto_gain_texture, null);
			D3D.Set(ref depth_texture_sampler, null);
			D3D.Set(ref depth_texture_view, null);
			D3D.Set(ref depth_texture, null);
			D3D.Set(ref palette_texture_sampler, null);
			D3D.Set(ref palette_texture_view, null);
			D3D.Set(ref palette_texture, null);
			D3D.Set(ref per_scene_buffer, null);
			D3D.Set(ref per_frame_buffer, null);
			D3D.Set(ref vertices_buffer, null);
			D3D.Set(ref indices_buffer, null);
			D3D.Set(ref pixel_shader, null);
			D3D.Set(ref layout, null);
			D3D.Set(ref vertex_shader, null);
		}

		public override void RenderScene (DrawEventArgs args)
		{
			// Get the texture resource corresponding to the zoom level we are currently examining.
			texture_manager.view_for_zoom_level((float)pixels_per_ping, out ShaderResourceView texture_view, out var spillover_texture_view, out var zoom, 0);

			// The zoom picked by the manager must be stored before the per-frame upload below, or
			// the shader sees the previous frame's value.
			per_frame_object.ZoomLevel = zoom;

			// Bind the texture views and samplers to the pixel shader
			Renderer.Device.ImmediateContext.PixelShader.SetShaderResource(0, texture_view);
			Renderer.Device.ImmediateContext.PixelShader.SetShaderResource(1, spillover_texture_view);
			Renderer.Device.ImmediateContext.PixelShader.SetSampler(0, texture_patches_sampler);
			Renderer.Device.ImmediateContext.PixelShader.SetShaderResource(2, depth_texture_view);
			Renderer.Device.ImmediateContext.PixelShader.SetSampler(2, depth_texture_sampler);
			Renderer.Device.ImmediateContext.PixelShader.SetShaderResource(3, palette_texture_view);
			Renderer.Device.ImmediateContext.PixelShader.SetSampler(3, palette_texture_sampler);
			Renderer.Device.ImmediateContext.PixelShader.SetShaderResource(4, auto_gain_texture_view);
			Renderer.Device.ImmediateContext.PixelShader.SetSampler(4, auto_gain_texture_sampler);

			// Put the input layout for each vertex object into the Input Assembly stage
			Renderer.Device.ImmediateContext.InputAssembler.InputLayout = layout;

			// Define the primitive type that should be used to draw (i.e. not polygon, point, or triangle strip etc.)
			Renderer.Device.ImmediateContext.InputAssembler.PrimitiveTopology = PrimitiveTopology.TriangleList;

			// Set the vertex shader to the device object
			Renderer.Device.ImmediateContext.VertexShader.Set(vertex_shader);

			// Set the pixel shader to the device object
			Renderer.Device.ImmediateContext.PixelShader.Set(pixel_shader);

			// Update the per frame properties stored in GPU memory.
			Renderer.Device.ImmediateContext.UpdateSubresource(ref per_frame_object, per_frame_buffer);

			// Make the per frame constant buffer available to both the vertex and pixel shader stages.
			Renderer.Device.ImmediateContext.VertexShader.SetConstantBuffer(0, per_frame_buffer);
			// The per-frame buffer is bound to slot 0 of both stages, and the pixel shader reads
			// the scene buffer from slot 1.
			Renderer.Device.ImmediateContext.PixelShader.SetConstantBuffer(0, per_frame_buffer);

			// Clear the render target to white
			Renderer.Device.ImmediateContext.ClearRenderTargetView(Renderer.RenderTargetView, (Color4)SharpDX.Color.White);

			// The target is cleared to white first, so areas the geometry does not cover stay
			// white.
			Renderer.Device.ImmediateContext.DrawIndexed(index_count, 0, 0);
		}
	}
}
