/*
 * Keeps the visual asset set in step with a workspace's background images. Each image in the
 * collection is added at construction. After that, the collection's change notifications add and
 * remove images through a listener registered with a collection-changed event manager. The
 * listener is registered before the existing images are added.
 */
using LorroZo.Core.Geo.Geometry;
using GalteZo.ViewModels;
using GalteZo.WeakEventListeners;
using System.Collections.Specialized;

namespace GalteZo.GeoPlotter.VisualAssetCollections.LorroZo.UserControls.GeoPlotter.AssetCollections;

public class VisualAssetCollectionBackgroundImages : VisualAssetCollection
{
    /// <summary>
    /// The handler is registered through the event manager rather than subscribed to the collection
    /// directly. This field keeps the listener object referenced for as long as this collection
    /// exists.
    /// </summary>
    private readonly WeakEventListener<NotifyCollectionChangedEventArgs> _collectionChangedListener;
    private readonly WeakEventListener<System.ComponentModel.PropertyChangedEventArgs> _itemChangedListener;
    private BackgroundImagesCollectionViewModel _backgroundImageses;

    public VisualAssetCollectionBackgroundImages(BackgroundImagesCollectionViewModel backgroundImageses)
    {
        _backgroundImageses = backgroundImageses;
        
        _collectionChangedListener = new WeakEventListener<NotifyCollectionChangedEventArgs>(OnWorkspaceImagesCollectionChanged);
        ObservableNotifiableCollectionChangedEventManager<BackgroundImageViewModel>.AddListener(_backgroundImageses.BackgroundImages, _collectionChangedListener);

        foreach (BackgroundImageViewModel backgroundImage in _backgroundImageses.BackgroundImages)
        {
            AddImage(backgroundImage);
        }
    }

    private void RemoveImage(BackgroundImageViewModel image)
    {
        if (image != null)
        {
            RemoveAsset(image);
        }
    }

    private void AddImage(BackgroundImageViewModel image)
    {
        AddAsset(image);
    }

    #region Event handlers
    /// <summary>
    /// Removals are handled before additions, so a Replace notification drops the old image and
    /// then adds the new one. A Reset carries no old or new items, so it changes nothing here.
    /// Items that are not background images are ignored.
    /// </summary>
    private void OnWorkspaceImagesCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
    {
        if (args.OldItems != null)
        {
            foreach (object item in args.OldItems)
            {
                if (item is BackgroundImageViewModel)
                    RemoveImage(item as BackgroundImageViewModel);
            }
        }
        if (args.NewItems != null)
        {
            foreach (object item in args.NewItems)
            {
                if (item is BackgroundImageViewModel)
                    AddImage(item as BackgroundImageViewModel);
            }
        }
    }
    #endregion

    /// <summary>
    /// Always null; this collection reports no geographic extent.
    /// </summary>
    public override GeographicExtent Extent
    {
        get
        {
            return null;
        }
    }
}
