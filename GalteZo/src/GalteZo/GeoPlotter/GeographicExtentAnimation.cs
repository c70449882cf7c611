/*
 * Animates a map extent in WPF by moving each of its four bounds from From to To. At each clock
 * tick the clock's progress is eased, then applied to the four bounds.
 */
using LorroZo.Core.Geo.Geometry;
using System;
using System.Windows;
using System.Windows.Media.Animation;

namespace GalteZo.GeoPlotter
{
  internal class GeographicExtentAnimation : AnimationTimeline
  {
    /// <summary>
    /// The static constructor registers the three dependency properties, so the property wrappers
    /// below have keys before any instance exists.
    /// </summary>
    static GeographicExtentAnimation()
    {
      FromProperty = DependencyProperty.Register("From", typeof(GeographicExtent),
        typeof(GeographicExtentAnimation));
      ToProperty = DependencyProperty.Register("To", typeof(GeographicExtent),
        typeof(GeographicExtentAnimation));
      EasingFunctionProperty = DependencyProperty.Register("EasingFunction", typeof(IEasingFunction),
        typeof(GeographicExtentAnimation));
    }

    public static readonly DependencyProperty FromProperty;
    public GeographicExtent From
    {
      get { return (GeographicExtent)GetValue(FromProperty); }
      set { SetValue(FromProperty, value); }
    }

    public static readonly DependencyProperty ToProperty;
    public GeographicExtent To
    {
      get { return (GeographicExtent)GetValue(ToProperty); }
      set { SetValue(ToProperty, value); }
    }

    public static readonly DependencyProperty EasingFunctionProperty;
    public IEasingFunction EasingFunction
    {
      get { return (IEasingFunction)GetValue(EasingFunctionProperty); }
      set { SetValue(EasingFunctionProperty, value); }
    }

    public override Type TargetPropertyType
    {
      get { return typeof(GeographicExtent); }
    }

    /// <summary>
    /// Freezable cloning and freezing call this, so it must return an instance of this same type.
    /// </summary>
    protected override Freezable CreateInstanceCore()
    {
      return new GeographicExtentAnimation();
    }

    public override object GetCurrentValue(Object default_origin_value, Object default_destination_value,
      AnimationClock animation_clock)
    {
      // Without an EasingFunction the raw clock progress is used, so the motion is linear.
      double progress = EasingFunction?.Ease((double)animation_clock.CurrentProgress) ?? (double)animation_clock.CurrentProgress;

      // Each bound moves by its own share of the change. For example, MinLongitude going from 10
      // to 20 at progress 0.5 gives 15. The default origin and destination arguments are ignored.
      double dLon = (To.MinLongitude - From.MinLongitude) * progress;
      double dLat = (To.MaxLongitude - From.MaxLongitude) * progress;
      double dMinLat = (To.MinLatitude - From.MinLatitude) * progress;
      double dMaxLat = (To.MaxLatitude - From.MaxLatitude) * progress;

      return new GeographicExtent()
      {
        MinLongitude = From.MinLongitude + dLon,
        MaxLongitude = From.MaxLongitude + dLat,
        MinLatitude = From.MinLatitude + dMinLat,
        MaxLatitude = From.MaxLatitude + dMaxLat
      };
    }
  }
}
