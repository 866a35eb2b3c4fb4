/*
 * Shows a zoom value as a whole-number percentage, so 87.6 becomes "88%". Input that is not a
 * double shows "0%", and converting back is not supported.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace lanbevo
{
	public class ZoomSlideDisplayConverter : IValueConverter
	{
		#region IValueConverter Members

		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			double? d = value as double?;
			if(d != null)
				return String.Format("{0:0.}%", d);
			return "0%";
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotSupportedException("unexpected Convertback");
		}

		#endregion
	}
}
