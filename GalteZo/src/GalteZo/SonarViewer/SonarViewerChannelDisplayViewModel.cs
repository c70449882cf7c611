/*
 * Holds the display state of one sonar channel: a vertical window from UpperLimit to LowerLimit,
 * the horizontal scale, and image settings that can be saved to and restored from
 * SonarChannelSettings. Each limit setter clamps its value between the log's MinRange and MaxRange
 * and keeps MinVerticalDistance from the other limit. While AutoFit is on, a change of the parent
 * viewer's Position, of the render width or of the horizontal scale refits the window to the
 * segments visible in the time span ending at Position. The refit animates the visual attached
 * through SetVisual, if one is attached. A static factory picks a subclass by channel; the side
 * imaging subclass keeps a range that is symmetric around zero and can swap port and starboard
 * segments.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using LorroZo.Models.Sonar;
using LorroZo.Core.Geo.Geometry;
using GalteZo.Core;
using GalteZo.ViewModels;
using LorroZo.Core;
using LorroZo.Core.Utils;
using System.Windows.Media.Animation;
using System.Windows;
using System.Windows.Input;
using GalteZo.UserSettings;
using Point = LorroZo.Core.Geo.Geometry.Point;
using Size = System.Windows.Size;

namespace GalteZo.SonarViewer
{
    public class SonarViewerChannelDisplayViewModel : ObservableObject
    {
		/// <summary>
		/// True only when DirectX is available and the user setting for hardware graphics is on.
		/// </summary>
		public bool HasHardwareGraphics { get { return App.HasDirectX && ApplicationSettingsViewModel.Instance.UseHardwareGraphics; } }
		public bool ShowControlPanelPopup { get { return true; } }
        private float _brightness;
        private bool _gain_by_dist_correction;
        private double _lower_limit;
        private double _max_lower_limit;
        private double _min_upper_limit;
        private bool _noise_reduction;
        private eNoiseReduction _noise_reduction_passes;
        private Size _render_size;
        protected Palette _selected_palette;
        private bool _show_depth_scale;
        protected SonarViewerVisual _sonar_visual;
        private double _upper_limit;
        /// <summary>
        /// Starts true, so a new model fits its window to the visible segments until a slider or
        /// VerticalPosition turns it off.
        /// </summary>
        private bool _auto_fit = true;
        private float _contrast = 1;
        /// <summary>
        /// Initial scale; later values pass through the setter, which clamps them between
        /// MinHorizontalScale and MaxHorizontalScale.
        /// </summary>
        private double _horizontal_scale = 80;
        /// <summary>
        /// set_limits runs before the handler is attached to the parent view model, so the log's
        /// range is in place before any Position change can trigger a refit.
        /// </summary>
        public SonarViewerChannelDisplayViewModel(SonarLogChannel sonarLog, eSonarChannel channel, SonarViewerViewModel view_model)
        {
            SonarLogChannel = sonarLog;

			SonarViewerViewModel = view_model;
			Channel = channel;
			set_limits();
			view_model.PropertyChanged += on_viewer_view_model_property_changed;
			Contrast = 1.0f;
			Brightness = 0.0f;
			ShowDepthScale = true;
        }

		public SonarViewerVisual Visual { get { return _sonar_visual; } }
		public eSonarChannel Channel { get; private set; }
		public SonarLogChannel SonarLogChannel { get; private set; }
		public SonarViewerViewModel SonarViewerViewModel { get; private set; }
		public int MinTimeMS { get; private set; }
		public int MaxTimeMS { get; private set; }
		public List<Palette> Palettes { get { return PaletteServer.Instance.Palettes; } }
		/// <summary>
		/// Lazily falls back to the palette the palette server assigns to this channel when none
		/// has been chosen or restored.
		/// </summary>
		public Palette SelectedPalette
		{
			get
			{
				if (_selected_palette == null)
				{
					_selected_palette = PaletteServer.Instance.palette_for_sonar_channel(Channel);
				}

				return _selected_palette;
			}
			set
			{
				_selected_palette = value;
				NotifyPropertyChanged("SelectedPalette");
			}
		}

		public static double MinVerticalDistance
		{
			get
			{
				return SonarViewerViewModel.MinVerticalDistance;
			}
		}

		public static double MinHorizontalScale
		{
			get
			{
				return SonarViewerViewModel.MinHorizontalScale;
			}
		}

		public static double MaxHorizontalScale
		{
			get
			{
				return SonarViewerViewModel.MaxHorizontalScale;
			}
		}

		public double HorizontalScale
		{
			get
			{
				return _horizontal_scale;
			}
			set
			{
				// The value is clamped, then the window refits because Width_ms, and so the set of
				// visible segments, follows the scale; the clamped value is then pushed to the
				// parent viewer model.
				if (value != _horizontal_scale)
				{
					_horizontal_scale = Math.Max(Math.Min(MaxHorizontalScale, value), MinHorizontalScale);
					auto_adjust_limits();
					SonarViewerViewModel.HorizontalScale = _horizontal_scale;
					NotifyPropertyChanged("HorizontalScale");
					NotifyPropertyChanged("Width_ms");
				}
			}
		}

		/// <summary>
		/// Height and VerticalScale both give the span of the window, LowerLimit minus UpperLimit;
		/// for example, limits 5 and 45 give 40.
		/// </summary>
		public double Height
		{
			get
			{
				return LowerLimit - UpperLimit;
			}
		}

		public double VerticalScale
		{
			get
			{
				return LowerLimit - UpperLimit;
			}
		}

		public float Contrast
		{
			get
			{
				return _contrast;
			}

			set
			{
				_contrast = value;
				NotifyPropertyChanged("Contrast");
			}
		}

		public float Brightness
		{
			get
			{
				return (_brightness);
			}

			set
			{
				_brightness = value;
				NotifyPropertyChanged("Brightness");
			}
		}

		public bool NoiseReduction
		{
			get
			{
				return _noise_reduction;
			}

			set
			{
				_noise_reduction = value;
				NotifyPropertyChanged("NoiseReduction");
			}
		}

		public eNoiseReduction NoiseReductionPasses
		{
			get
			{
				return _noise_reduction_passes;
			}

			set
			{
				_noise_reduction_passes = value;
				NotifyPropertyChanged("NoiseReductionPasses");
			}
		}

		public Size RenderSize
		{
			get
			{
				return _render_size;
			}

			set
			{
				_render_size = value;
				
				// A zero width means there is no layout yet; only a real width raises
				// notifications and refits, since Width_ms is derived from it.
				if (_render_size.Width != 0)
				{
					NotifyPropertyChanged("Width_ms");
					NotifyPropertyChanged("MaxVerticalPosition");
					auto_adjust_limits();
				}
			}
		}

		/// <summary>
		/// Time span covered by the view: render width times the visual's HorizontalScale, for
		/// example 800 × 80 = 64000. It is 0 until SetVisual attaches a visual, which narrows
		/// get_displayed_limits to segments that contain Position.
		/// </summary>
		public virtual double Width_ms
		{
			get
			{
				if(_sonar_visual != null)
				{
					return RenderSize.Width * _sonar_visual.HorizontalScale;
				}

				return 0;
			}
		}

		/// <summary>
		/// Slider setters turn AutoFit off first, so the next Position change does not overwrite
		/// the value the user dragged.
		/// </summary>
		public double SliderUpperLimit
		{
			get
			{
				return UpperLimit;
			}

			set
			{
				AutoFit = false;
				UpperLimit = value;
			}
		}

		public double SliderLowerLimit
		{
			get
			{
				return LowerLimit;
			}

			set
			{
				AutoFit = false;
				LowerLimit = value;
			}
		}

		public string UpperLimitString
		{
			get
			{
				return ("upper limit");
			}
		}

		public string LowerLimitString
		{
			get
			{
				return ("lower limit");
			}
		}

		public double UpperLimit
        {
            get
            {
                return (_upper_limit);
            }
            set
            {
				if(_upper_limit != value)
				{
					// Clamps to at least MinUpperLimit and at most LowerLimit minus
					// MinVerticalDistance; Math.Min runs last, so the gap to LowerLimit wins. For
					// example, LowerLimit 50 with a gap of 2 turns 49 into 48.
					_upper_limit = Math.Min(Math.Max(MinUpperLimit, value), (LowerLimit - MinVerticalDistance));
					NotifyPropertyChanged("UpperLimit");
					NotifyPropertyChanged("Height");
					NotifyPropertyChanged("VerticalPosition");
					NotifyPropertyChanged("SliderUpperLimit");
					NotifyPropertyChanged("MaxVerticalPosition");
					NotifyPropertyChanged("UpperLimitString");
                }
            }
        }

		/// <summary>
		/// The largest top position the window can scroll to while keeping its height; for example,
		/// MaxLowerLimit 100 and Height 30 give 70. It is 0 while no visual is attached.
		/// </summary>
		public double MaxVerticalPosition
		{
			get
			{
				if(_sonar_visual != null)
				{
					return MaxLowerLimit - Height;
				}

				return 0;
			}
		}

		public double VerticalPosition
		{
			get
			{
				return _upper_limit;
			}

			set
			{
				double upper_limit;
                double lower_limit;

				// The first out value is the largest segment LowerLimit and the second the
				// smallest segment UpperLimit, so the window moves within that span and keeps
				// Height. For example, span 0 to 100, Height 30 and value 90: desired_lower 120
				// reaches 100, so desired_upper becomes 70 and the window is 70 to 100. Without
				// visible segments nothing changes.
				if (get_displayed_limits(out upper_limit, out lower_limit))
				{
					double desired_upper = Math.Min(Math.Max(value, lower_limit), upper_limit);
					double desired_lower = desired_upper + Height;

					if (desired_lower >= upper_limit)
					{
						desired_upper = upper_limit - Height;
					}

					double new_lower = Math.Min(upper_limit, desired_lower);
					double new_upper = Math.Max(lower_limit, desired_upper);
					// The fields are written directly, without the setters' gap clamp, and AutoFit
					// turns off only when a limit actually moves.
					if (new_lower != _lower_limit || new_upper != _upper_limit)
					{
						AutoFit = false;
                        _lower_limit = new_lower;
						_upper_limit = new_upper;
						NotifyPropertyChanged("UpperLimit");
						NotifyPropertyChanged("LowerLimit");
						NotifyPropertyChanged("VerticalPosition");
						NotifyPropertyChanged("SliderUpperLimit");
						NotifyPropertyChanged("SliderLowerLimit");
                    }
				}
			}
		}

		public double MinUpperLimit
		{
			get
			{
				return (_min_upper_limit);
			}

			set
			{
				if (_min_upper_limit != value)
				{
					_min_upper_limit = value;
					NotifyPropertyChanged("MinUpperLimit");
				}
			}
		}

		public double MaxLowerLimit
		{
			get
			{
				return (_max_lower_limit);
			}

			set
			{
				if (_max_lower_limit != value)
				{
					_max_lower_limit = value;
					NotifyPropertyChanged("MaxLowerLimit");
				}
			}
		}

		public bool GainByDistCorrection
		{
			get
			{
				return (_gain_by_dist_correction);
			}
			set
			{
				_gain_by_dist_correction = value;
				NotifyPropertyChanged("GainByDistCorrection");
			}
		}

		/// <summary>
		/// Clamping and notifications live in set_lower_limit so subclasses can raise notifications
		/// of their own.
		/// </summary>
		public double LowerLimit
		{
			get
			{
				return (_lower_limit);
			}
			set
			{
				if (_lower_limit != value)
				{
					set_lower_limit(value);
				}
			}
		}

		public bool ShowDepthScale
		{
			get
			{
				return (_show_depth_scale);
			}
			set
			{
				_show_depth_scale = value;
				NotifyPropertyChanged("ShowDepthScale");
			}
		}

		public bool AutoFit
		{
			get
			{
				return (_auto_fit);
			}
			set
			{
				_auto_fit = value;
				NotifyPropertyChanged("AutoFit");

				// Turning AutoFit back on refits at once instead of waiting for the next Position
				// change.
				if (value)
				{
					auto_adjust_limits();
				}
			}
		}

		/// <summary>
		/// Left, right and unknown channels get the 2D model, side_down_imaging gets the side
		/// imaging model, and any other channel yields null.
		/// </summary>
		public static SonarViewerChannelDisplayViewModel create_view_model_for_channel(eSonarChannel channel, SonarLogChannel sonarLog, SonarViewerViewModel view_model)
		{
			switch (channel)
			{
				case eSonarChannel.left:
				case eSonarChannel.right:
				case eSonarChannel.unknown:
					return new _2DSonarViewerVisualViewModel(sonarLog, channel, view_model);

				case eSonarChannel.side_down_imaging:
					return (new SISonarViewerVisualViewModel(sonarLog, view_model));
			}

			return (null);
		}

		public virtual void RestoreChannelSettings(SonarChannelSettings settings)
		{
			Contrast = settings.Contrast;
			Brightness = settings.Brightness;
			NoiseReduction = settings.NoiseReduction;
			NoiseReductionPasses = settings.NoiseReductionPasses;
			SelectedPalette = PaletteServer.Instance.palette_for_identifier(settings.PaletteIdentifier, Channel);
			// HorizontalScale is restored last; its setter refits the window and pushes the scale
			// to the parent viewer model.
			HorizontalScale = settings.HorizontalZoom;
		}

		/// <summary>
		/// Reading SelectedPalette here also fills in the channel's default palette when none was
		/// set, before its Identifier is taken.
		/// </summary>
		public virtual SonarChannelSettings SonarChannelSettings()
		{
			return (new SonarChannelSettings()
			{
				Channel = Channel,
				Contrast = Contrast,
				Brightness = Brightness,
				NoiseReduction = NoiseReduction,
				NoiseReductionPasses = NoiseReductionPasses,
				PaletteIdentifier = SelectedPalette.Identifier,
				HorizontalZoom = HorizontalScale
			});
		}

		public bool SamplerMode { get { return this.SonarViewerViewModel.SamplerMode; } }
		public ICommand FitToVerticalLimitsCommand
		{
			get
			{
				// A new command is built on each read; executing it sets AutoFit, which refits at
				// once.
				return new DelegateCommand((object p) =>
				{
					AutoFit = true;
				});
			}
		}
		/// <summary>
		/// A Position change moves the visible time span, so the window refits; SamplerMode is
		/// relayed because this model's SamplerMode just reads the parent's.
		/// </summary>
		private void on_viewer_view_model_property_changed(object sender, PropertyChangedEventArgs args)
		{
			if(args.PropertyName == "Position")
			{
				auto_adjust_limits();
			}

			if (args.PropertyName == "SamplerMode")
				NotifyPropertyChanged("SamplerMode");
		}

		/// <summary>
		/// Takes the time and range bounds from the log's index info. UpperLimit is set before
		/// LowerLimit, and each setter clamps against the other's current value and skips a value
		/// equal to its field, so the resulting window depends on this order.
		/// </summary>
		protected virtual void set_limits()
		{
			MinTimeMS = SonarLogChannel.SonarIndexInfo.MinTime;
			MaxTimeMS = SonarLogChannel.SonarIndexInfo.MaxTime;
			MaxLowerLimit = SonarLogChannel.SonarIndexInfo.MaxRange;
			MinUpperLimit = SonarLogChannel.SonarIndexInfo.MinRange;
			UpperLimit = MinUpperLimit;
			LowerLimit = MaxLowerLimit;
		}

		// finds the zoomed in limits for what is displayed within the current view
		internal bool get_displayed_limits(out double max_lower_limit, out double min_upper_limit)
		{
            // Sentinels: the largest LowerLimit starts at double.MinValue and the smallest
            // UpperLimit at double.MaxValue.
            max_lower_limit = double.MinValue;
            min_upper_limit = double.MaxValue;
			// A segment counts as shown when its time span overlaps Position minus Width_ms up to
			// Position. For example, Position 10000 and Width_ms 4000 keep segments that start at
			// or before 10000 and end at or after 6000.
			var displayed_channels = from p in SonarLogChannel.SonarFileIndexEntries
									 where p.StartTimeMs <= SonarViewerViewModel.Position && p.EndTimeMs >= (SonarViewerViewModel.Position - Width_ms)
									 select p;
			foreach (SonarDBSegmentInfo channel_file_info in displayed_channels)
			{
                max_lower_limit = Math.Max(channel_file_info.LowerLimit, max_lower_limit);
                min_upper_limit = Math.Min(channel_file_info.UpperLimit, min_upper_limit);
			}

            // If both sentinels are untouched, no segment matched; callers then leave the limits
            // unchanged.
            if(max_lower_limit.within_epsilon(double.MinValue, 1e-07) && min_upper_limit.within_epsilon(double.MaxValue, 1e-07))
                return false;

			return true;
		}

		public void auto_adjust_limits()
		{
			if(!AutoFit)
			{
				return;
			}

			double upper_limit;
            double lower_limit;

			// The first out value, the largest segment LowerLimit, becomes LowerLimit; the second,
			// the smallest segment UpperLimit, becomes UpperLimit.
			if (get_displayed_limits(out upper_limit, out lower_limit))
			{
				if (upper_limit != LowerLimit)
				{
					if(_sonar_visual != null)
					{
						// The visual animates from the old value to the new one over 0.25 s.
						// FillBehavior.Stop drops the animated value at the end, and
						// SnapshotAndReplace starts from wherever a running animation currently
						// is.
						var animation = new DoubleAnimation()
						{
							From = LowerLimit,
							To = upper_limit,
							Duration = TimeSpan.FromSeconds(0.25),
							FillBehavior = FillBehavior.Stop
						};
						_sonar_visual.BeginAnimation(SonarViewerVisual.LowerLimitProperty, animation, HandoffBehavior.SnapshotAndReplace);
					}
					
					// LowerLimit is set before UpperLimit because each setter clamps against the
					// other's current value. For example, moving window 0 to 10 to 20 to 50 with a
					// gap of 1: LowerLimit becomes 50 first, then UpperLimit 20 fits under 49,
					// whereas the reverse order would cap UpperLimit at 9.
					LowerLimit = upper_limit;
				}

				if (lower_limit != UpperLimit)
				{
                    if(_sonar_visual != null)
					{
						var animation = new DoubleAnimation()
						{
							From = UpperLimit,
							To = lower_limit,
							Duration = TimeSpan.FromSeconds(0.25),
							FillBehavior = FillBehavior.Stop
						};
						_sonar_visual.BeginAnimation(SonarViewerVisual.UpperLimitProperty, animation, HandoffBehavior.SnapshotAndReplace);
					}
					
					UpperLimit = lower_limit;
				}
			}
		}

		/// <summary>
		/// Until this is called, Width_ms and MaxVerticalPosition return 0 and refits change the
		/// values without animation.
		/// </summary>
		public void SetVisual(SonarViewerVisual visual)
		{
			_sonar_visual = visual;
		}

		protected virtual void set_lower_limit(double value)
		{
			// Clamps to at most MaxLowerLimit and at least UpperLimit plus MinVerticalDistance;
			// Math.Max runs last, so the gap wins. For example, UpperLimit 10 with a gap of 2
			// turns 5 into 12.
			_lower_limit = Math.Max(Math.Min(MaxLowerLimit, value), (UpperLimit + MinVerticalDistance));
			NotifyPropertyChanged("LowerLimit");
			NotifyPropertyChanged("Height");
			NotifyPropertyChanged("VerticalPosition");
			NotifyPropertyChanged("SliderLowerLimit");
			NotifyPropertyChanged("MaxVerticalPosition");
			NotifyPropertyChanged("LowerLimitString");
		}

		/// <summary>
		/// Slider limits in tenths as long: the getter truncates, so 12.37 gives 123, and the
		/// setter divides back, so 123 sets 12.3. Writes go through the slider setters and so turn
		/// AutoFit off.
		/// </summary>
		public long RangeSliderUpperLimit
		{
			get
			{
				return ((long)(SliderUpperLimit * 10));
			}

			set
			{
				SliderUpperLimit = value / 10.0;
			}
		}

		public long RangeSliderLowerLimit
		{
			get
			{
				return ((long)(SliderLowerLimit * 10));
			}

			set
			{
				SliderLowerLimit = value / 10.0;
			}
		}

		public long RangeSliderMaxLowerLimit
		{
			get
			{
				return ((long)(MaxLowerLimit * 10));
			}
		}

		public long RangeSliderMinUpperLimit
		{
			get
			{
				return ((long)(MinUpperLimit * 10));
			}
		}

		/// <summary>
		/// Delegates to the parent viewer model; subclasses append their own items.
		/// </summary>
		public virtual IEnumerable<object> ProvideMenuItems(Point mousePosition)
		{
			return SonarViewerViewModel.ProvideMenuItems(mousePosition);
		}
	}

	public class SISonarViewerVisualViewModel : SonarViewerChannelDisplayViewModel
	{
		/// <summary>
		/// Saved as the settings' AutoGain value and restored from it; 0.8 until then.
		/// </summary>
		private float _ag_influence = 0.8f;

		public SISonarViewerVisualViewModel(SonarLogChannel sonarLog, SonarViewerViewModel view_model)
			: base(sonarLog, eSonarChannel.side_down_imaging, view_model)
		{
			// Side imaging turns distance gain correction on by default.
			GainByDistCorrection = true;
		}

		public double MinRange
		{
			get
			{
				return (SonarViewerChannelDisplayViewModel.MinVerticalDistance);
			}
		}

		public double Range
		{
			get
			{
				return (this.LowerLimit);
			}
			set
			{
				// Makes the window symmetric around zero: LowerLimit is set to the value, then
				// UpperLimit to its negative, so 30 gives -30 to 30. Both still pass through the
				// clamping setters, so MinUpperLimit and MaxLowerLimit can cut either side.
				AutoFit = false;
				this.LowerLimit = value;
				this.UpperLimit = -value;
				NotifyPropertyChanged("RangeString");
			}
		}

		public float AGInfluence
		{
			get
			{
				return (_ag_influence);
			}
			set
			{
				_ag_influence = value;
				NotifyPropertyChanged("AGInfluence");
			}
		}

		public string RangeString
		{
			get
			{
				return ("range");
			}
		}

		/// <summary>
		/// Side imaging takes the time span from the render height instead of the width, using the
		/// same scale multiplication.
		/// </summary>
		public override double Width_ms
		{
			get
			{
				if (_sonar_visual != null)
				{
					return RenderSize.Height * _sonar_visual.HorizontalScale;
				}

				return 0;
			}
		}

		public override void RestoreChannelSettings(SonarChannelSettings settings)
		{
			base.RestoreChannelSettings(settings);
			this.AGInfluence = settings.AutoGain;
		}

		public override SonarChannelSettings SonarChannelSettings()
		{
			SonarChannelSettings settings = base.SonarChannelSettings();
			settings.AutoGain = this.AGInfluence;

			return (settings);
		}

		/// <summary>
		/// Range reads LowerLimit, so every lower limit change also raises Range and RangeString.
		/// </summary>
		protected override void set_lower_limit(double value)
		{
			base.set_lower_limit(value);
			NotifyPropertyChanged("Range");
			NotifyPropertyChanged("RangeString");
		}

		/// <summary>
		/// Mirrors each segment's limits across zero: a negative UpperLimit, as in -40 to 0, gives
		/// 0 to 40; otherwise a positive LowerLimit, as in 0 to 40, gives -40 to 0. A segment
		/// spanning zero keeps its limits. Expects SetVisual to have been called, since the visual
		/// is rebuilt afterwards.
		/// </summary>
		public void SwapSides()
		{
			//change the channel id for the index object
			foreach (SonarDBSegmentInfo segment in SonarLogChannel.SonarFileIndexEntries)
            {
                if (segment.Channel == eSonarChannel.sidescan_starboard)
                    segment.Channel = eSonarChannel.sidescan_port;
                else if (segment.Channel == eSonarChannel.sidescan_port)
                    segment.Channel = eSonarChannel.sidescan_starboard;

                if (segment.UpperLimit < 0)
                {
                    segment.LowerLimit = segment.UpperLimit * -1;
                    segment.UpperLimit = 0;
                }
                else if (segment.LowerLimit > 0)
                {
                    segment.UpperLimit = segment.LowerLimit * -1;
                    segment.LowerLimit = 0;
                }
            }

            // refreshes the visual with the new segments
            _sonar_visual.ReplaceSegmentVisuals();
            _sonar_visual.invalidate();
        }

        public override IEnumerable<object> ProvideMenuItems(Point mousePosition)
		{
			// The added item is bound to the parent viewer model's SwapSidescanChannelsCommand,
			// and its icon comes from an application resource pack URI.
			var menu_items = base.ProvideMenuItems(mousePosition).ToList();
			menu_items.Add(new System.Windows.Controls.MenuItem()
			{
				Header = "Swap Sidescan Sides",
				Command = SonarViewerViewModel.SwapSidescanChannelsCommand,
				Icon = new System.Windows.Controls.Image() { Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Resources/Images/RefreshN50.png")) },
			});
			return (menu_items);
		}
	}

	/// <summary>
	/// Adds nothing to the base; it gives left, right and unknown channels a concrete type from the
	/// factory.
	/// </summary>
	public class _2DSonarViewerVisualViewModel : SonarViewerChannelDisplayViewModel
	{
		public _2DSonarViewerVisualViewModel(SonarLogChannel sonarLog, eSonarChannel channel, SonarViewerViewModel view_model)
			: base(sonarLog, channel, view_model)
		{

		}
	}
}
