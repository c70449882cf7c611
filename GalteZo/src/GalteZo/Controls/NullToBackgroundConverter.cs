/*
 * One-way background converter: any non-null value gives an opaque white brush, and null gives a
 * half-opaque light pink brush. Converting back is not supported and throws.
 */
using System;
using System.Globalization; 
using System.Windows.Data; 
using System.Windows.Media; 

namespace GalteZo.Controls
{
    public class NullToBackgroundConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value != null)
            {
                // Return white for non-null
                return new SolidColorBrush(Colors.White); //Don't use transparent
            }
            return NullBackgroundBrush;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// A new brush is created on every read, so no brush instance is shared between converted
        /// values.
        /// </summary>
        private Brush NullBackgroundBrush => new SolidColorBrush(Colors.LightPink) { Opacity = 0.5 };
    }
}
