/*
 * Turns a bound double into display text: negative values become one fixed resource string, and
 * others are formatted with a resource format string.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Views
{
	public sealed class DoubleFormatConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			double number = (double)value;
			if (number < 0d)
			{
				return StringResources.cfa(997680334);
			}
			return string.Format(StringResources.cfa(997680326), number);
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
