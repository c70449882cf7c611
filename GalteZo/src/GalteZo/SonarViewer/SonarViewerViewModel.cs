/*
 * Builds one display view model per channel of a sonar log, merging the port and starboard
 * low-quality channels into a single combined channel, and keeps one shared time position that the
 * displayed channels and the data panel follow. The constructor fills the channel list, shows the
 * channels marked visible, wires weak listeners for visibility, width and settings changes,
 * computes the time span over all channels and then restores the saved per-file settings. Position
 * is clamped between the earliest point at which a full display width fits and the latest sample
 * time. Playback and panning run as WPF animations on the primary visual's position property, and
 * scrollbar moves pause and resume playback around the change. Data panel strings are refreshed
 * from track metrics when the position has moved more than a second or when forced, and snapshots
 * render the channel grid at double size to the clipboard or to a PNG or JPEG file.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using Microsoft.Win32;
using LorroZo.Core.Geo.Geometry;
using LorroZo.Core.Utils;
using LorroZo.FileHandling.SonarDB;
using LorroZo.Models.Sonar;
using GalteZo.Core;
using GalteZo.UserSettings;
using GalteZo.ViewModels;
using GalteZo.WeakEventListeners;
using LorroZo.Core.Geo.Display;
using FillBehavior = System.Windows.Media.Animation.FillBehavior;
using Point = LorroZo.Core.Geo.Geometry.Point;

namespace GalteZo.SonarViewer
{
	public class SonarViewerViewModel : ObservableObject
	{
		public bool ShowSnapshotDataPanel { get; set; } = true;
		public SonarViewerViewModel(SonarLog sonarLog)
		{
			SonarLog = sonarLog;
			// Registered through PropertyChangedEventManager in select_channel, so displayed
			// channel view models reach this object only through the weak event pattern.
			_displayed_channel_property_changed_listener =
				new WeakEventListener<PropertyChangedEventArgs>((sender, args) =>
				{
					on_displayed_channel_property_changed(sender, args);
				});
			// The two low-quality side channels get no view model of their own; these flags record
			// that each has been seen, in either order, so the merged channel is built on the
			// iteration that sees the second one.
			var skipNext = false;
			var createChannel = false;
			List<SonarViewerChannelDisplayViewModel> viewModels = new List<SonarViewerChannelDisplayViewModel>();

			foreach (KeyValuePair<LorroZo.Core.eSonarChannel, SonarLogChannel> channelKeyValuePair in
				 SonarLog.TrackChannels)
			{
				try
				{
					if (channelKeyValuePair.Key == LorroZo.Core.eSonarChannel.TrackPortLowQuality)
					{
						skipNext = true;
					}
					else if (channelKeyValuePair.Key == LorroZo.Core.eSonarChannel.TrackStbdLowQuality)
					{
						createChannel = true;
					}
					else
					{
						var viewModel = SonarViewerChannelDisplayViewModel.create_view_model_for_channel(channelKeyValuePair.Key, channelKeyValuePair.Value, this);
						if (viewModel != null)
						{
							SonarChannelViewModels.Add(viewModel);
							viewModels.Add(viewModel);
						}
					}

					if (createChannel && skipNext)
					{
						var tc = SonarLog.TrackChannels[LorroZo.Core.eSonarChannel.TrackPortLowQuality];

						var targetSegments = new List<SonarDBSegmentInfo>();
						targetSegments.AddRange(SonarLog.TrackChannels[LorroZo.Core.eSonarChannel.TrackStbdLowQuality].SonarFileIndexEntries.Select(p => p.Clone()));

						foreach (var seg in SonarLog.TrackChannels[LorroZo.Core.eSonarChannel.TrackPortLowQuality].SonarFileIndexEntries)
						{
							var newSeg = seg.Clone();
							// Port ranges are mirrored below zero: a port segment with LowerLimit
							// 30 becomes UpperLimit -30 and LowerLimit 0, while the cloned
							// starboard segments keep their positive range.
							newSeg.UpperLimit = newSeg.LowerLimit * -1;
							newSeg.LowerLimit = 0;
							targetSegments.Add(newSeg);
						}

						// Sorting uses the segment type's own comparison and interleaves both
						// sides into one ordered list.
						targetSegments.Sort();

						// The merged channel takes the port channel's frequency, track points,
						// headings and gain, with id -1; its segments are clones, so the source
						// channels' index entries are left as they were.
						var tempTimelessChannel =
							new SonarLogChannel(-1, LorroZo.Core.eSonarChannel.TrackConcentrationLowQuality, tc.Frequency,
								tc.TrackPoints, targetSegments,
								 tc.Headings, tc.AutoGain, true);

						var newDisplayVM =
							SonarViewerChannelDisplayViewModel.create_view_model_for_channel(
								LorroZo.Core.eSonarChannel.TrackConcentrationLowQuality, tempTimelessChannel, this);

						SonarChannelViewModels.Add(newDisplayVM);
						viewModels.Add(newDisplayVM);

						// Clearing both flags stops the merge from running again on later
						// iterations.
						skipNext = false;
						createChannel = false;
					}
				}
				catch (Exception e)
				{
				}
			}
				// The channel list, the visible selections and the list and units listeners are
				// built once, after every channel has its view model.
				this.SonarChannelList = new SonarChannelList(this, viewModels);

				// Each list item's Visible flag decides whether its channel starts in
				// DisplayedChannelViewModels.
				foreach (var channel in this.SonarChannelList.Channels)
				{
					select_channel(channel.Channel, channel.Visible);
				}


				_sonarChannelListItemChangedListener = new WeakEventListener<ItemPropertyChangedEventArgs>((sender, args) =>
				{
					sonar_channel_list_item_property_changed(sender, args);
				});

#pragma warning disable CS0618 // Type or member is obsolete
				// Item changes reach sonar_channel_list_item_property_changed, which reacts only
				// to Visible.
				ItemPropertyChangedEventManager<SonarChannelListItem>.AddListener(this.SonarChannelList.Channels, _sonarChannelListItemChangedListener);
#pragma warning restore CS0618 // Type or member is obsolete

				update_data_panel_strings();

				_units_changed_listener = new WeakEventListener<PropertyChangedEventArgs>((p, v) =>
				{
					update_data_panel_strings(true);
				});
				// An empty property name subscribes to every property of the application settings,
				// so any change, units included, forces a data panel refresh.
				PropertyChangedEventManager.AddListener(ApplicationSettingsViewModel.Instance, _units_changed_listener, string.Empty);

			if (this.SonarChannelViewModels.Count > 0)
			{
				var ordered = this.SonarChannelViewModels.OrderBy(p => p.Channel).ToList();

				// Starting from the int extremes, the loop widens to the earliest MinTimeMS and
				// latest MaxTimeMS over all channels; channels spanning 500–60000 and 0–59000 give
				// MinTime 0 and MaxTime 60000. With no channels both stay 0.
				MinTime = int.MaxValue;
				MaxTime = int.MinValue;
				foreach (var vm in ordered)
				{
					MaxTime = Math.Max(MaxTime, vm.MaxTimeMS);
					MinTime = Math.Min(MinTime, vm.MinTimeMS);
				}
			}

			// Restoring runs last so the saved position goes through the Position setter's clamp
			// against the span computed above.
			RestoreSonarChannelSettings(UserSettingsSerializer.SettingsForFile(this.SonarLog.FullFilename));
		}

		public SonarLog SonarLog { get; private set; }
		public SonarChannelList SonarChannelList { get; private set; }

		public bool HasMoreThanOneChannel
		{
			get => SonarChannelViewModels != null && SonarChannelViewModels.Count > 1;
		}

		public List<SonarViewerChannelDisplayViewModel> SonarChannelViewModels
		{
			get
			{
				if (_sonar_channel_view_models == null)
				{
					_sonar_channel_view_models = new List<SonarViewerChannelDisplayViewModel>();
				}

				return _sonar_channel_view_models;
			}
		}

		public ObservableCollection<SonarViewerChannelDisplayViewModel> DisplayedChannelViewModels
		{
			get
			{
				if (_displayed_channel_view_models == null)
				{
					_displayed_channel_view_models = new ObservableCollection<SonarViewerChannelDisplayViewModel>();
				}

				return _displayed_channel_view_models;
			}
		}

		public bool SamplerMode
		{
			get => UserSettingsSerializer.SonarSamplerMode;
			set
			{
				UserSettingsSerializer.SonarSamplerMode = value;
				NotifyPropertyChanged("SamplerMode");
			}
		}

		public bool HasHardwareGraphics =>
			App.HasDirectX && ApplicationSettingsViewModel.Instance.UseHardwareGraphics;

		public double Width_ms
		{
			get
			{
				// Appending double.MaxValue keeps Min from throwing on an empty collection;
				// displayed widths 12000 and 9000 give 9000, and no displayed channels give 0.
				var width = DisplayedChannelViewModels.Select(vm => vm.Width_ms).Concat(new double[] { double.MaxValue }).Min();
				return width == double.MaxValue ? 0 : width;
			}
		}

		public bool LockHorizontalZoom
		{
			get => _lock_horizontal_zoom;
			set
			{
				_lock_horizontal_zoom = value;
				NotifyPropertyChanged("LockHorizontalZoom");
			}
		}

		public static double MinVerticalDistance => 1;
		public static double MinHorizontalScale => 8;
		public static double MaxHorizontalScale => 240;

		public double HorizontalScale
		{
			get => _horizontal_scale;
			set
			{
				_horizontal_scale = value;
				// When unlocked, the value is only stored and each channel keeps its own scale.
				if (LockHorizontalZoom)
				{
					foreach (var vm in DisplayedChannelViewModels)
					{
						vm.HorizontalScale = value;
					}
				}

				update_data_panel_strings();
				NotifyPropertyChanged("HorizontalScale");
			}
		}

		public int MaxTime { get; private set; }
		public int MaxTimePosition => MaxTime;
		/// <summary>
		/// The lowest position at which a full display width of data fits after MinTime; MinTime
		/// 1000 with Width_ms 9000 gives 10000.
		/// </summary>
		public int MinTimePosition => MinTime + (int)Width_ms;
		public int MinTime { get; private set; }
		public bool ShowBoatPosition { get; set; }
		public string TimeString => TimeSpan.FromMilliseconds(Position).ToString(@"hh\:mm\:ss") ?? "";

		public double Position
		{
			get
			{
				// Zero is treated as unset, so the first read adopts MinTimePosition.
				if (_position == 0)
				{
					_position = MinTimePosition;
				}

				return _position;
			}
			set
			{
				if (value != _position)
				{
					// Math.Max is applied last, so the lower bound wins if the range is inverted;
					// with MaxTime 60000, setting 70000 stores 60000.
					_position = Math.Max(Math.Min(MaxTimePosition, value), MinTimePosition);
					update_data_panel_strings();
					NotifyPropertyChanged("Position");
					NotifyPropertyChanged("TimeString");
					NotifyPropertyChanged("ScrollbarPosition");
				}
			}
		}

		public double ScrollbarPosition
		{
			get => Position;
			set
			{
				// A user scroll stops running playback, moves, and then restarts playback from the
				// new position.
				suspend_playback();
				Position = value;
				resume_playback();
			}
		}

		/// <summary>
		/// The speed is truncated for display, so 2.5 shows as "2 x".
		/// </summary>
		public string PlaybackSpeedString => string.Format("{0} x", (int) _playback_speed);

		public double PlaybackSpeed
		{
			get => _playback_speed;
			set
			{
				_playback_speed = value;
				// While playing, toggling to false and then to true restarts playback, which
				// rebuilds the animation with a duration for the new speed; stopped stays stopped.
				if (StopPlay)
				{
					StopPlay = false;
					StopPlay = true;
				}
				NotifyPropertyChanged("PlaybackSpeed");
				NotifyPropertyChanged("PlaybackSpeedString");
			}
		}

		SonarViewerVisual PrimaryVisual
		{
			get
			{
				if (_primary_visual == null && _sonar_channel_view_models != null)
				{
					// The loop does not break, so the last channel with a visual becomes the
					// primary one; while no channel has a visual the lookup is retried on each
					// read.
					foreach (var model in _sonar_channel_view_models.Where(m => m.Visual != null))
					{
						_primary_visual = model.Visual;
					}
				}

				return _primary_visual;
			}
		}

		public string LatitudeString { get; set; }
		public string LongitudeString { get; set; }
		public string DepthString { get; set; }
		public string SpeedString { get; set; }
		public string HeadingString { get; set; }
		public string CourseString { get; set; }
		public void RestoreSonarChannelSettings(PerFileSettings settings)
		{
			// Saved settings for channels this log does not have are ignored.
			foreach (var channelSetting in settings.SonarChannelSettings)
			{
				var vm =
					SonarChannelViewModels.FirstOrDefault(p => p.Channel == channelSetting.Channel);
				vm?.RestoreChannelSettings(channelSetting);
			}
			this.Position = settings.SonarFilePositionMs;
		}

		public void SaveSonarChannelSettings()
		{
			var settings = UserSettingsSerializer.SettingsForFile(this.SonarLog.FullFilename);
			settings.SonarChannelSettings =
				this.SonarChannelViewModels.Select(vm => vm.SonarChannelSettings()).ToList();
			settings.SonarFilePositionMs = this.Position;
			UserSettingsSerializer.SaveSettingsForFile(settings);
		}

		public ICommand UseSettingsAsDefaultCommand
		{
			get
			{
				return new DelegateCommand(p =>
				{
					SaveCurrentSettingsAsDefault();
				});
			}
		}

		void SaveCurrentSettingsAsDefault()
		{
			// Defaults are stored under a fixed key in place of a file name, and unlike
			// SaveSonarChannelSettings no position is stored.
			var settings = UserSettingsSerializer.SettingsForFile("_default_track_settings_");
			settings.SonarChannelSettings =
				this.SonarChannelViewModels.Select(vm => vm.SonarChannelSettings()).ToList();
			UserSettingsSerializer.SaveSettingsForFile(settings);
		}

		void sonar_channel_list_item_property_changed(object sender, ItemPropertyChangedEventArgs args)
		{
			if (args.Item is SonarChannelListItem vm)
			{
				if (args.PropertyName == "Visible")
				{
					select_channel(vm.Channel, vm.Visible);
				}
			}
		}

		public void select_channel(LorroZo.Core.eSonarChannel channel, bool select)
		{
			// Adding or removing is skipped when the channel is already in the requested state, so
			// repeated calls do not add duplicates or double-subscribe.
			var currentModel =
				DisplayedChannelViewModels.FirstOrDefault(p => p.Channel == channel);
			if (select && currentModel == null)
			{
				currentModel = SonarChannelViewModels.FirstOrDefault(p => p.Channel == channel);

				if (currentModel != null)
				{
					DisplayedChannelViewModels.Add(currentModel);
					PropertyChangedEventManager.AddListener(currentModel, _displayed_channel_property_changed_listener, string.Empty);
				}
			}
			else if (!select && currentModel != null)
			{
				DisplayedChannelViewModels.Remove(currentModel);
				PropertyChangedEventManager.RemoveListener(currentModel, _displayed_channel_property_changed_listener, string.Empty);
			}
		}

		private void on_displayed_channel_property_changed(object sender, PropertyChangedEventArgs args)
		{
			if (args.PropertyName == "Width_ms")
			{
				NotifyPropertyChanged("Width_ms");
				NotifyPropertyChanged("MaxTimePosition");
				NotifyPropertyChanged("MinTimePosition");
				// A width change moves MinTimePosition, so Position is pulled up to the new lower
				// bound when it falls below it.
				this.Position = Math.Max(MinTimePosition, this.Position);
			}
		}

		private void on_opacity_animation_complete(object sender, EventArgs args)
		{
			// The playback animation uses FillBehavior.Stop, which releases the animated value at
			// the end; setting Position to MaxTimePosition keeps the view at the end of the log.
			_playing = false;
			Position = MaxTimePosition;
		}

		private void _Rendering(object sender, EventArgs e)
		{
			var ms = rsw.ElapsedMilliseconds;
			long diffInMs = Math.Min(1000, ms - last_time);
			Position += 20;

			last_time = ms;
		}

		/// <summary>
		/// True starts playback through play() and false stops it through stop(); setting the
		/// current value again does nothing.
		/// </summary>
		public bool StopPlay
		{
			get => _stopPlay;
			set
			{
				if (value != _stopPlay)
				{
					_stopPlay = value;
					if (_stopPlay)
					{
						play();
					}
					else
					{
						stop();
					}
					NotifyPropertyChanged("StopPlay");
				}
			}
		}

		void play()
		{
			stop();
			// The duration is the remaining time divided by the speed; Position 10000,
			// MaxTimePosition 70000 and speed 2 give a 30000 ms animation.
			var time = MaxTimePosition - Position;
			_playback_animation = new DoubleAnimation
			{
				From = this.Position,
				To = MaxTimePosition,
				Duration = TimeSpan.FromMilliseconds((int)time / PlaybackSpeed),
				FillBehavior = FillBehavior.Stop
			};

			// Without a primary visual nothing is animated and _playing stays false.
			if (PrimaryVisual != null)
			{
				PrimaryVisual.BeginAnimation(SonarViewerVisual.PositionProperty, null);

				_playback_animation.Completed += on_opacity_animation_complete;
				// SnapshotAndReplace starts from the current animated value and replaces any
				// animation already on the property, such as a pan.
				PrimaryVisual.BeginAnimation(SonarViewerVisual.PositionProperty, _playback_animation, HandoffBehavior.SnapshotAndReplace);
				_playing = true;
			}

			// This handler is added after on_opacity_animation_complete, so on completion _playing
			// is already false and the stop() reached through StopPlay does nothing more.
			_playback_animation.Completed += (object sender, EventArgs eArgs) =>
			{
				StopPlay = false;
			};
		}

		public void stop_animate_pan()
		{
			if (_pan_animation != null)
			{
				PrimaryVisual.BeginAnimation(SonarViewerVisual.PositionProperty, null);
				_pan_animation = null;
			}
		}

		public void animate_pan(double time_ms)
		{
			// Panning is ignored during playback so it cannot fight the playback animation.
			if (_playing) return;

			if (_pan_animation != null)
			{
				PrimaryVisual.BeginAnimation(SonarViewerVisual.PositionProperty, null);
				_pan_animation = null;
			}

			// The target is Position plus time_ms, kept between Width_ms and MaxTimePosition, and
			// reached in 750 ms with a cubic ease; Position 20000, time_ms -15000 and Width_ms
			// 9000 target 9000.
			_pan_animation = new DoubleAnimation
			{
				From = this.Position,
				To = Math.Min(MaxTimePosition, Math.Max(Width_ms, this.Position + (time_ms))),
				Duration = new Duration(TimeSpan.FromMilliseconds(750)),
				EasingFunction = new CubicEase()
			};
			_pan_animation.Completed += on_pan_animation_completed;
			PrimaryVisual.BeginAnimation(SonarViewerVisual.PositionProperty, _pan_animation, HandoffBehavior.Compose);
		}

		private void on_pan_animation_completed(object sender, EventArgs arg)
		{
			stop_animate_pan();
		}

		void stop()
		{
			// Only an animation started by play() is undone here, which is why _playing is set
			// only after one begins.
			if (_playing && PrimaryVisual != null)
			{
				_playing = false;
				// Detaching this handler keeps the jump to MaxTimePosition from running for an
				// animation that was stopped.
				_playback_animation.Completed -= on_opacity_animation_complete;
				// The position reached is read before the animation is removed and written back
				// afterwards, so stopping leaves the view where playback was.
				var pos = this.Position;
				PrimaryVisual.BeginAnimation(SonarViewerVisual.PositionProperty, null);
				this.Position = pos;
			}
		}

		public void suspend_playback()
		{
			// Remembers that playback was running so resume_playback restarts it; when nothing is
			// playing, the pair does nothing.
			if (_playing)
			{
				StopPlay = false;
				_was_playing = true;
			}
		}

		public void resume_playback()
		{
			if (_was_playing)
			{
				StopPlay = true;
				_was_playing = false;
			}
		}

		public bool ShowDataPanel
		{
			get => UserSettingsSerializer.SonarShowDataPanel;
			set
			{
				UserSettingsSerializer.SonarShowDataPanel = value;
				NotifyPropertyChanged("ShowDataPanel");
			}
		}

		public bool ShowDepthScale
		{
			get => UserSettingsSerializer.SonarShowDepthScale;
			set
			{
				// The flag is pushed to every channel view model, displayed or not, only when it
				// changes; the notification is raised either way.
				if (UserSettingsSerializer.SonarShowDepthScale != value)
				{
					UserSettingsSerializer.SonarShowDepthScale = value;
					foreach (var vm in this.SonarChannelViewModels)
					{
						vm.ShowDepthScale = value;
					}
				}
				NotifyPropertyChanged("ShowDepthScale");
			}
		}

		void update_data_panel_strings(bool force = false)
		{
			// Without force, strings are rebuilt only when Position has moved more than 1000 ms
			// from the last update; the int.MinValue start value makes the first call always pass.
			if (force || Math.Abs(Position - _last_data_panel_update) > 1000)
			{
				_last_data_panel_update = (int)Math.Round(Position);
				var latlon = SonarLog?.PrimarySonarLog?.TrackMetrics?.PositionAtTime(_last_data_panel_update);
				// The update timestamp has already moved, so with no position metrics the strings
				// stay as they were until the position moves another second.
				if (latlon == null) return;

				var heading = SonarLog.PrimarySonarLog.TrackMetrics.HeadingAtTime(_last_data_panel_update);
				var cog = SonarLog.PrimarySonarLog.TrackMetrics.CogAtTime(_last_data_panel_update);
				var speed = SonarLog.PrimarySonarLog.TrackMetrics.SpeedAtTime(_last_data_panel_update);
				var depth = SonarLog.PrimarySonarLog.TrackMetrics.DepthAtTime(_last_data_panel_update);

				LatitudeString = LorroZo.Core.Geo.Display.GPSCoordinateConverter.DecimalLatitudeToString(latlon.Latitude, ApplicationSettingsViewModel.Instance.GPSDisplaySetting);

				LongitudeString = LorroZo.Core.Geo.Display.GPSCoordinateConverter.DecimalLongitudeToString(latlon.Longitude, ApplicationSettingsViewModel.Instance.GPSDisplaySetting);

				DepthString = UnitsFormatter.FormatDepth(depth, true, ApplicationSettingsViewModel.Instance.DepthDisplaySetting);

				SpeedString = string.Format("{0:F1} {1}"
					, LorroZo.Core.Utils.UnitsConversion.speed_metres_per_second_to_speed_in_units(speed,
						ApplicationSettingsViewModel.Instance.SpeedDisplaySetting)
					, UnitsFormatter.speed_units_string(ApplicationSettingsViewModel.Instance.SpeedDisplaySetting)
				);
				// A NaN heading is shown as a placeholder, while course is always formatted.
				HeadingString = double.IsNaN(heading) ? "---.-- " : string.Format("{0:000.00}°", heading);
				CourseString = string.Format("{0:000.00}°", cog);

				NotifyPropertyChanged("LatitudeString");
				NotifyPropertyChanged("LongitudeString");
				NotifyPropertyChanged("DepthString");
				NotifyPropertyChanged("SpeedString");
				NotifyPropertyChanged("HeadingString");
				NotifyPropertyChanged("CourseString");
			}
		}

		public ICommand SwapSidescanChannelsCommand
		{
			get
			{
				return new DelegateCommand(x =>
					{
						SwapSonarSides();
					}
				);
			}
		}

		public void SwapSonarSides()
		{
			// Only a log with both side-scan halves has sides to swap (the merged channel).
			if (!SonarLog.TrackChannels.ContainsKey(LorroZo.Core.eSonarChannel.TrackPortLowQuality) || !SonarLog.TrackChannels.ContainsKey(LorroZo.Core.eSonarChannel.TrackStbdLowQuality)) return;
			string sonarFileName = this.SonarLog.FullFilename;
			// The index file is the log's path with ".idx" appended unless it already ends in
			// .idx, compared case-insensitively; "log.dat" gives "log.dat.idx".
			if (System.IO.Path.GetExtension(sonarFileName)?.ToLower() != ".idx") sonarFileName = sonarFileName + ".idx";

			// Only the merged channel is swapped on screen, and only when its view model is an
			// SISonarViewerVisualViewModel.
			if (this.SonarChannelViewModels.FirstOrDefault(p => p.Channel == LorroZo.Core.eSonarChannel.TrackConcentrationLowQuality) is
				SISonarViewerVisualViewModel visualVM)
			{
				visualVM.SwapSides();
			}

			// The swap is written to the index file only when that file exists, while the
			// on-screen swap above happens regardless.
			if (File.Exists(sonarFileName))
			{
				SonarDBSerializer serializer = new SonarDBSerializer(sonarFileName, false);
				serializer.SwapSidescanChannels();
			}

		}

		private FrameworkElement _grid;
		/// <summary>
		/// The element given here is what snapshots render; until it is set, CreateImageSnapshot
		/// returns null.
		/// </summary>
		public void SetChannelGrid(FrameworkElement grid)
		{
			_grid = grid;
		}

		public ICommand SaveImageSnapshotCommand
		{
			get
			{
				return new DelegateCommand(p =>
				{
					this.SaveImageSnapshot();
				});
			}
		}

		public ICommand CopyImageSnapshotCommand
		{
			get
			{
				return new DelegateCommand(p =>
				{
					this.CopyImageSnapshot();
				});
			}
		}

		void CopyImageSnapshot()
		{
			Clipboard.SetImage(CreateImageSnapshot());
		}

		void SaveImageSnapshot()
		{
			SaveFileDialog saveFileDialog1 = new SaveFileDialog
			{
				Filter = "png files (*.png)|*.png|jpg files (*.jpg)|*.jpg|All files (*.*)|*.*",
				FilterIndex = 1,
				RestoreDirectory = true,
				FileName = Path.GetFileNameWithoutExtension(this.SonarLog.FullFilename) + ".png"
			};

			if (saveFileDialog1.ShowDialog() == true)
			{
				try
				{
					var ext = Path.GetExtension(saveFileDialog1.FileName);
					var image = CreateImageSnapshot();
					// The encoder follows the chosen extension: .jpg or .jpeg in any case gives
					// JPEG, and every other extension gives PNG.
					BitmapEncoder encoder = string.Equals(ext, ".jpg", StringComparison.OrdinalIgnoreCase) || string.Equals(ext, ".jpeg", StringComparison.OrdinalIgnoreCase)
						? (BitmapEncoder)new JpegBitmapEncoder() : new PngBitmapEncoder();
					encoder.Frames.Add(BitmapFrame.Create(image));
					using (var stream = File.Create(saveFileDialog1.FileName))
						encoder.Save(stream);
				}
				catch (Exception e)
				{
					// Any failure while rendering, encoding or writing the file is reported in a
					// message box and not rethrown.
					MessageBox.Show(e.Message);
				}
			}
		}

		RenderTargetBitmap CreateImageSnapshot()
		{
			if (_grid == null)
			{
				return null;
			}

			// A forced refresh makes the data panel show the current position in the image even
			// when the one-second throttle would skip it.
			this.update_data_panel_strings(true);

			var normalSize = new Size(_grid.RenderSize.Width, _grid.RenderSize.Height);
			// The bitmap is twice the on-screen size at 96 DPI, so an 800 x 600 grid gives a 1600
			// x 1200 image.
			var imageSize = new Size(_grid.RenderSize.Width * 2, _grid.RenderSize.Height * 2);

			var hScale = this.HorizontalScale;
			// The horizontal scale is halved while the grid is laid out at double size and
			// restored afterwards.
			this.HorizontalScale = this.HorizontalScale / 2;
			var rtb = new RenderTargetBitmap(
		  (int)imageSize.Width, (int)imageSize.Height,
		  96,
		  96,
		  PixelFormats.Pbgra32);

			_grid.Measure(imageSize);
			_grid.Arrange(new Rect(imageSize));

			rtb.Render(_grid);

			// Measuring and arranging again at the original size puts the on-screen layout back
			// after rendering.
			_grid.Measure(normalSize);
			_grid.Arrange(new Rect(normalSize));
			this.HorizontalScale = hScale;
			return rtb;

		}

		public IEnumerable<object> ProvideMenuItems(LorroZo.Core.Geo.Geometry.Point mousePosition)
		{

			var showDepthScaleMenuItem = new MenuItem
			{
				Header = "Show Depth Scale",
				IsCheckable = true,
				Icon = new Image
				{
					Source = new BitmapImage(new Uri("pack://application:,,,/Resources/Images/ShowDepthScale16.png")),
					Width = 20
				}
			};
			// MenuItem.IsChecked binds two-way by default, so toggling the item writes back
			// through ShowDepthScale and the bindings below.
			showDepthScaleMenuItem.SetBinding(MenuItem.IsCheckedProperty, new Binding("ShowDepthScale") { Source = this });

			var showDataPanelMenuItem = new MenuItem
			{
				Header = "Show Data Panel",
				IsCheckable = true,
				Icon = new Image
				{
					Source = new BitmapImage(new Uri("pack://application:,,,/Resources/Images/ShowDataPanel16.png"))
				}
			};
			showDataPanelMenuItem.SetBinding(MenuItem.IsCheckedProperty, new Binding("ShowDataPanel") { Source = this });

			var sampleModeMenuItem = new MenuItem()
			{
				Header = "Sample Mode",
				IsCheckable = true,
				Icon = new Image()
				{
					Source = new BitmapImage(new Uri("pack://application:,,,/Resources/Images/SamplerMode20.png")),
				}
			};
			sampleModeMenuItem.SetBinding(MenuItem.IsCheckedProperty, new Binding("SamplerMode") { Source = this });

			// A new list of items is built on each call, with the waypoint item using the mouse
			// position captured for this menu.
			return new List<object>
			{
				new MenuItem
				{
					Header = Properties.Resources.ContextMenu_create_waypoint,
					Command =new DelegateCommand(p=>
					{
						// The pin is placed at the latitude and longitude of the right-clicked
						// point.
						WorkspaceViewModel.Instance.WaypointCollectionViewModel.DropPin(mousePosition.Latitude,mousePosition.Longitude, 0);
					}),
					Icon = new Image{
						Source = new BitmapImage(new Uri("pack://application:,,,/Resources/Images/WaypointControlBar/PushPin30.png")),
					},
				},
				new Separator(),
				showDataPanelMenuItem,
				showDepthScaleMenuItem,
				sampleModeMenuItem,
				new Separator(),
				// Menu item to save snapshot of image
				new MenuItem
				{
					Header = "Take Snapshot",
					Command = this.SaveImageSnapshotCommand,
					Icon = new Image
					{
						Source = new BitmapImage(new Uri("pack://application:,,,/Resources/Images/Camera35.png")),
					}
				},
				new Separator(),
				new MenuItem
				{
					Header = "Save Settings as Default",
					Command = this.UseSettingsAsDefaultCommand,
					Icon = new Image
					{
						Source = new BitmapImage(new Uri("pack://application:,,,/Resources/Images/Settings50.png")),
					}
				}
			};
		}

		private readonly WeakEventListener<PropertyChangedEventArgs> _displayed_channel_property_changed_listener;
		private readonly WeakEventListener<ItemPropertyChangedEventArgs> _sonarChannelListItemChangedListener;
		private ObservableCollection<SonarViewerChannelDisplayViewModel> _displayed_channel_view_models;
		/// <summary>
		/// Starting horizontal scale, which is also pushed to every displayed channel whenever it
		/// is set while the zoom is locked.
		/// </summary>
		private double _horizontal_scale = 80;
		private int _last_data_panel_update = int.MinValue;
		private bool _lock_horizontal_zoom = true;
		private DoubleAnimation _pan_animation;
		private DoubleAnimation _playback_animation;
		private bool _playing = false;
		private double _playback_speed = 1;
		/// <summary>
		/// Zero means no position has been set; the Position getter replaces it with
		/// MinTimePosition.
		/// </summary>
		private double _position = 0;
		private SonarViewerVisual _primary_visual = null;
		private List<SonarViewerChannelDisplayViewModel> _sonar_channel_view_models;
		private readonly WeakEventListener<PropertyChangedEventArgs> _units_changed_listener;
		private bool _was_playing = false;

		private double last_ms = 0;
		private long last_time = 0;
		private Stopwatch rsw;
		/// <summary>
		/// The requested playback state behind StopPlay, which can be true while _playing is false
		/// when there was no visual to animate.
		/// </summary>
		private bool _stopPlay;
	}
}
