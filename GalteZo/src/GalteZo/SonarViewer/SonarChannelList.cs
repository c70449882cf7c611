/*
 * Builds the ordered list of sonar channel items shown to the user, keeps one item selected, and
 * lets the user reorder items by drag and drop. The constructor reads the saved channel layout and
 * sorts its entries by their stored index. It adds one item per entry, using the matching display
 * view model when one is available and a not-available placeholder otherwise. Selection flows both
 * ways: SelectChannel marks an item, and an item that reports IsSelected itself becomes
 * SelectedChannel through the collection's item-change event. Drop swaps two items and raises
 * SonarChannelListPositionChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using LorroZo.Core;
using GalteZo.Core;
using GongSolutions.Wpf.DragDrop;
using GalteZo.UserSettings;

namespace GalteZo.SonarViewer
{
    public class SonarChannelList : ObservableObject, IDropTarget
    {
        private ObservableNotifiableCollection<SonarChannelListItem> _channels;
        private SonarChannelListItem _selectedChannel;

        public SonarViewerViewModel SonarViewerViewModel { get; }

        public SonarChannelList(SonarViewerViewModel sonarViewerViewModel, List<SonarViewerChannelDisplayViewModel> available_channels)
        {
            SonarViewerViewModel = sonarViewerViewModel;

            SonarLayoutSettings SonarLayoutSettings = new SonarLayoutSettings();
            // Keyed by the saved Index so channels are added in ascending index order; an entry
            // whose Index was already seen replaces the earlier one instead of throwing.
            SortedList<int, SonarChannelLayoutSettings> sorted_list = new SortedList<int, SonarChannelLayoutSettings>();
            foreach (SonarChannelLayoutSettings entry in SonarLayoutSettings.SonarChannelLayoutSettings)
            {
                sorted_list[entry.Index] = entry;
            }
            foreach (KeyValuePair<int, SonarChannelLayoutSettings> kvp in sorted_list)
            {
                add_channel(kvp.Value.Channel, available_channels, kvp.Value.Visibile);
            }
            // Hooked up only after all items are added.
            Channels.ItemPropertyChanged += channel_item_property_changed;

            // The first visible channel in list order becomes the initial selection; if no channel
            // is visible, nothing is selected.
            var checkedchannel = Channels.FirstOrDefault(p => p.Visible);
            if (checkedchannel != null)
            {
                SelectChannel(checkedchannel.Channel);
            }
        }

        /// <summary>
        /// Clears IsSelected on the old item and sets it on the new one. Reselecting the current
        /// item does nothing, and a channel not in the list clears the old item and leaves
        /// SelectedChannel null.
        /// </summary>
        public void SelectChannel(eSonarChannel channel)
        {
            var newChannel = Channels.FirstOrDefault(p => p.Channel == channel);
            if (SelectedChannel == newChannel)
            {
                return;
            }
            if (SelectedChannel != null)
            {
                SelectedChannel.IsSelected = false;
            }
            SelectedChannel = Channels.FirstOrDefault(p => p.Channel == channel);
            if (SelectedChannel != null)
            {
                SelectedChannel.IsSelected = true;
            }
        }

        public SonarChannelListItem SelectedChannel
        {
            get { return _selectedChannel; }
            set
            {
                _selectedChannel = value;
                NotifyPropertyChanged(nameof(SelectedChannel));
            }
        }

        public ObservableNotifiableCollection<SonarChannelListItem> Channels
        {
            get
            {
                if (_channels == null)
                {
                    _channels = new ObservableNotifiableCollection<SonarChannelListItem>();
                }
                return _channels;
            }
        }

        public void DragOver(IDropInfo dropInfo)
        {
            var sourceItem = dropInfo.Data as SonarChannelListItem;
            var targetItem = dropInfo.TargetItem as SonarChannelListItem;

            // Hovering an item over itself shows no move effect.
            if (sourceItem != targetItem)
            {
                dropInfo.DropTargetAdorner = typeof(MyDropTargetHighlightAdorner);
                dropInfo.Effects = DragDropEffects.Move;
            }
        }

        public void Drop(IDropInfo dropInfo)
        {
            var sourceItem = dropInfo.Data as SonarChannelListItem;
            var targetItem = dropInfo.TargetItem as SonarChannelListItem;

            // Swaps the two positions rather than inserting: dragging A onto C in [A, B, C] gives
            // [C, B, A].
            if (sourceItem != null && targetItem != null && sourceItem != targetItem)
            {
                int sourceIndex = Channels.IndexOf(sourceItem);
                int targetIndex = Channels.IndexOf(targetItem);

                Channels[sourceIndex] = targetItem;
                Channels[targetIndex] = sourceItem;
                if (SonarChannelListPositionChanged!=null)
                {
                    SonarChannelListPositionChanged(this, new EventArgs());
                }
            }
        }
        public event SonarChannelListPositionChanged SonarChannelListPositionChanged;

        private void channel_item_property_changed(object sender, ItemPropertyChangedEventArgs args)
        {
            // Only an item turning selected updates SelectedChannel. The check against
            // SelectedChannel skips a repeat assignment and notification when SelectChannel has
            // already set it before raising IsSelected.
            if (args.PropertyName == "IsSelected")
            {
                var channel = args.Item as SonarChannelListItem;
                if (channel == null)
                {
                    return;
                }
                if (channel.IsSelected && SelectedChannel != channel)
                {
                    SelectedChannel = channel;
                }
            }
        }

        private void add_channel(eSonarChannel channel, List<SonarViewerChannelDisplayViewModel> available_channels, bool visible)
        {
            var view_model = available_channels.FirstOrDefault(p => p.Channel == channel);
            if (view_model != null)
            {
                Channels.Add(new SonarChannelListItem(channel, this, view_model) { Visible = visible });
                return;
            }

            // A channel with no display view model still keeps its slot in the saved order, as a
            // placeholder item.
            Channels.Add(new NotAvailableSonarChannelListItem(channel, this));
        }

        /// <summary>
        /// Tests Visible, not IsSelected. It returns true as soon as any visible item has a
        /// different channel, and false for an empty list.
        /// </summary>
        public bool at_least_one_other_channel_selected(eSonarChannel channel)
        {
            foreach (SonarChannelListItem item in Channels)
            {
                if (item.Visible && item.Channel != channel)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
