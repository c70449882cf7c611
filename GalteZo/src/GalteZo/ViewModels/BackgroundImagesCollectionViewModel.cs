/*
 * Keeps an ordered, selectable list of background image view models that mirrors
 * WorkspaceModel.Instance.BackgroundImages, and supports delete, move back and move forward
 * through routed commands. There is a single lazily created instance, and its constructor wraps
 * each image already in the workspace. Every add, delete or reorder updates both the workspace
 * list and the view-model list, so they keep the same order. Command availability comes from the
 * current selection: delete needs at least one selected image, and moves need exactly one.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows.Input;
using Microsoft.Win32;
using GalteZo.Commands;
using GalteZo.Core;
using GalteZo.Models;
using VMCommanding;
using System.IO;

namespace GalteZo.ViewModels
{
    public class BackgroundImagesCollectionViewModel : ObservableObject
    {
        private static BackgroundImagesCollectionViewModel _instance;
        public static BackgroundImagesCollectionViewModel Instance => (_instance ?? (_instance = new BackgroundImagesCollectionViewModel()));

        public ObservableNotifiableCollection<BackgroundImageViewModel> BackgroundImages { get; }
        public CommandSink CommandSink { get; }
        /// <summary>
        /// This is a computed property, so SelectedImagesOnCollectionChanged raises its
        /// notification by hand whenever the selection changes.
        /// </summary>
        public bool AssetsSelected=>SelectedImages?.Count>0;


        public ObservableCollection<BackgroundImageViewModel> SelectedImages { get; }

        private BackgroundImagesCollectionViewModel()
        {
            BackgroundImages = new ObservableNotifiableCollection<BackgroundImageViewModel>();
            foreach (BackgroundImage image in WorkspaceModel.Instance.BackgroundImages)
            {
                BackgroundImages.Add(new BackgroundImageViewModel(image));
            }
            SelectedImages = new ObservableNotifiableCollection<BackgroundImageViewModel>();
            SelectedImages.CollectionChanged+=SelectedImagesOnCollectionChanged;
            CommandSink = new CommandSink();
            // Each registration pairs a can-execute test with an action, so the UI disables Delete
            // with nothing selected and disables moving when the selected image is already at the
            // relevant end of the list.
            CommandSink.RegisterCommand(ApplicationCommands.Delete, p => AssetsSelected, p => DeleteSelectedAssets());
            CommandSink.RegisterCommand(RoutedUICommands.MoveBack, p => CanMoveBack, p => MoveBack());
            CommandSink.RegisterCommand(RoutedUICommands.MoveForward, p => CanMoveForwards, p => MoveForward());
        }

        public bool CanMoveBack
        {
            get
            {
                // This test is false at index 0, which keeps MoveSelectedImageByIndex(-1) from
                // inserting at -1. Example: with [A,B,C] and A selected, the index is 0, so the
                // test fails.
                return ((SelectedImages?.Count == 1) && (BackgroundImages.IndexOf(SelectedImages[0])!=0));
            }
        }

        public bool CanMoveForwards
        {
            // This test is false at the last index, which keeps MoveSelectedImageByIndex(1) from
            // inserting past the end. Example: with [A,B,C] and C selected, the index is 2 and
            // Count-1 is 2.
            get { return (SelectedImages?.Count == 1) && (BackgroundImages.IndexOf(SelectedImages[0]) != BackgroundImages.Count-1); }
        }

        private void SelectedImagesOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            NotifyPropertyChanged("AssetsSelected");
        }

        /// <summary>
        /// Removes every given image from both lists and then appends them back in the given order,
        /// so both collections end up in that order. Reordering by this route only works when the
        /// argument holds every image.
        /// </summary>
        private void ReplaceImages(IEnumerable<BackgroundImageViewModel> images)
        {
            foreach (var image in images)
            {
                BackgroundImages.Remove(image);
                WorkspaceModel.Instance.BackgroundImages.Remove(image.Image);
            }
            foreach (var image in images)
            {
                WorkspaceModel.Instance.BackgroundImages.Add(image.Image);
                BackgroundImages.Add(image);
            }
        }

        private void MoveSelectedImageByIndex(int distance)
        {
            if (SelectedImages.Count != 1)
                return;
            // The new order is built on a copy, so the live collection is only changed once, in
            // ReplaceImages. Example: [A,B,C] with B selected and distance 1 gives index 1, then
            // [A,C] after the remove, then [A,C,B] after inserting at 2.
            List<BackgroundImageViewModel> list = new List<BackgroundImageViewModel>(BackgroundImages);

            BackgroundImageViewModel item = SelectedImages[0];
            int index = list.IndexOf(item);
            list.Remove(item);
            list.Insert(index + distance, item);
            ReplaceImages(list);
            // The moved item is added to the selection again after the rebuild, so it stays
            // selected for the next move.
            SelectedImages.Add(item);
        }
        private void MoveForward()
        {
            MoveSelectedImageByIndex(1);
        }

        private void MoveBack()
        {
                MoveSelectedImageByIndex(-1);
        }
        
        private void DeleteSelectedAssets()
        {
            // Works on a copy of the selection, so removing items during the loop never changes
            // the collection being enumerated; the selection is then cleared.
            var tempSelectedItems = new List<BackgroundImageViewModel>(SelectedImages);
            foreach (var deleteItem in tempSelectedItems)
            {
                WorkspaceModel.Instance.BackgroundImages.Remove(deleteItem.Image);
                BackgroundImages.Remove(deleteItem);
            }
            SelectedImages.Clear();
        }
    
        public ICommand LoadImageCommand
        {
            get
            {
                return new DelegateCommand(p =>
                {
                    LoadImage();
                });
            }
        }
        private void LoadImage()
        {
            OpenFileDialog file = new OpenFileDialog
            {
                // Set filter for file extension 
                Filter = "MBTiles (*.mbtiles)|*.mbtiles|All files (*.*)|*.*",
                FilterIndex = 1,
                RestoreDirectory = true,
                Multiselect = false
            };
            var rval = file.ShowDialog();
            // A file is accepted only if it has an .mbtiles extension in any letter case, even
            // when the All files filter is used; cancelling or choosing another type adds nothing.
            if (rval == true && System.IO.Path.GetExtension(file.FileName).ToLower()==".mbtiles")
            {
                AddBackgroundImage(new BackgroundImage(file.FileName));
            }

        }

        /// <summary>
        /// Adds to the workspace model first and then appends a wrapper, so the new image goes at
        /// the end of both lists.
        /// </summary>
        public void AddBackgroundImage(BackgroundImage image)
        {
            WorkspaceModel.Instance.BackgroundImages.Add(image);
            BackgroundImages.Add(new BackgroundImageViewModel(image));
        }
    }
}
