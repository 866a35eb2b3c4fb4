// Stands in for the outside library TWWPFUtilityLib: shows a bound value after a fixed prefix.
using System;
using System.Globalization;
using System.Windows.Data;

namespace TWWPFUtilityLib
{
    public class StringAppenderConverter : IValueConverter
    {
        public string PrependString { get; set; }
        public bool AddDash { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string s = PrependString ?? "";
            if (AddDash)
                s += " - ";
            return s + value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
