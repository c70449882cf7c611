/*
 * Mirrors the selection between the ImageList control and the shared view-model collection: a
 * user's selection change edits SelectedImages item by item, while any change to SelectedImages
 * rebuilds the list's selection from scratch. The _syncing flag stops each handler from reacting
 * to the change the other one makes.
 */
using System.Collections.Specialized;
using System.Windows.Controls;
using GalteZo.ViewModels;

namespace GalteZo.Controls
{
    /// <summary>
    /// Keeps the list's selection and BackgroundImagesCollectionViewModel.SelectedImages the same,
    /// both ways (moving an image re-adds it to SelectedImages).
    /// </summary>
    public partial class BackgroundImagesControl : UserControl
    {
        private bool _syncing;

        public BackgroundImagesControl()
        {
            InitializeComponent();
            BackgroundImagesCollectionViewModel.Instance.SelectedImages.CollectionChanged += SelectedImages_OnCollectionChanged;
        }

        private void ImageList_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Edits to SelectedImages below raise CollectionChanged at once, which re-enters this
            // class; leaving early here keeps that from looping back.
            if (_syncing) return;
            _syncing = true;
            var selected = BackgroundImagesCollectionViewModel.Instance.SelectedImages;
            foreach (BackgroundImageViewModel item in e.RemovedItems) selected.Remove(item);
            // The Contains check keeps an item that is already in SelectedImages from being added
            // twice.
            foreach (BackgroundImageViewModel item in e.AddedItems)
                if (!selected.Contains(item)) selected.Add(item);
            _syncing = false;
        }

        private void SelectedImages_OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (_syncing) return;
            _syncing = true;
            // Clearing and re-adding makes the list's selection match SelectedImages exactly,
            // including items that were removed.
            ImageList.SelectedItems.Clear();
            foreach (var item in BackgroundImagesCollectionViewModel.Instance.SelectedImages) ImageList.SelectedItems.Add(item);
            _syncing = false;
        }
    }
}
