/*
 * Manages a delayed tooltip for one visual asset on the map. MouseOver creates the tooltip and a
 * 250 ms timer. When the timer fires, the tooltip opens if tooltips are enabled in settings and
 * the asset is neither selected nor being dragged. MouseLeave cancels the timer and closes the
 * tooltip, and a weak listener on the asset's State closes it as soon as the asset becomes
 * selected or dragged.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using GalteZo.Annotations;
using GalteZo.ViewModels;
using GalteZo.WeakEventListeners;

namespace GalteZo.GeoPlotter.DrawingVisuals
{
    public class DrawingVisualToolTip
    {
        private ToolTip _toolTip;
        private DispatcherTimer _toolTipTimer;

        private readonly
            WeakEventListener<PropertyChangedEventArgs>
            _assetPropertyChangedListener;

        private readonly VisualAsset _asset;

        public DrawingVisualToolTip(VisualAsset asset)
        {
            _asset = asset;
            _assetPropertyChangedListener =
                new WeakEventListener<PropertyChangedEventArgs>((sender, args) =>
                {
                    if (_asset.State == VisualAsset.SelectedState.Dragging ||
                        _asset.State == VisualAsset.SelectedState.Selected)
                    {
                        MouseLeave();
                        return;
                    }
                });
            // Subscribes only to State changes. Because the listener is weak, the asset does not
            // keep this object alive.
            PropertyChangedEventManager.AddListener(_asset, _assetPropertyChangedListener, "State");
        }

        public void MouseOver(object content)
        {
            // Does nothing while a tooltip already exists, so repeated mouse moves over the asset
            // do not restart the delay.
            if (_toolTip == null && ShouldOpenToolTip())
            {
                _toolTip = new ToolTip
                {
                    Content = content,
                    Placement = PlacementMode.Mouse,
                };

                // start timer to check if we should open the tool tip 
                _toolTipTimer?.Stop();
                // This DispatcherTimer constructor starts the timer at once, so no Start call
                // follows.
                _toolTipTimer = new DispatcherTimer(
                    TimeSpan.FromMilliseconds(250),
                    DispatcherPriority.Normal,
                    OnToolTipTimer,
                    Application.Current.MainWindow.Dispatcher);
            }
        }

        public void MouseLeave()
        {
            // stop tool tip timer if running
            _toolTipTimer?.Stop();
            _toolTipTimer = null;

            // close current tool tip if definitely open
            if (_toolTip?.IsOpen ?? false) _toolTip.IsOpen = false;

            // Dropping the tooltip lets the next MouseOver build a fresh one with new content.
            _toolTip = null;
        }

        private void OnToolTipTimer(object sender, EventArgs args)
        {
            // stop timer
            _toolTipTimer?.Stop();

            // should this tool tip be open
            if (_toolTip != null && !_toolTip.IsOpen && ShouldOpenToolTip()) _toolTip.IsOpen = true;

            _toolTipTimer = null;
        }

        private bool ShouldOpenToolTip()
        {
            return
                ApplicationSettingsViewModel.Instance.ShowMapViewToolTips &&
                (_asset.State != VisualAsset.SelectedState.Dragging &&
                 _asset.State != VisualAsset.SelectedState.Selected);
        }
    }
}
