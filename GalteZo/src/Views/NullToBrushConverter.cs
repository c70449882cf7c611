/*
 * One-way binding converter that paints a field white when its bound value is present and
 * half-transparent light pink when it is null, flagging missing values.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace Views
{
    public sealed class NullToBrushConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value != null) return new SolidColorBrush(Colors.White);
            return CreateMissingValueBrush();
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
        /// <summary>
        /// A new brush is built on each call.
        /// </summary>
        private Brush CreateMissingValueBrush() => new SolidColorBrush(Colors.LightPink) { Opacity = 0.5 };
    }
}
