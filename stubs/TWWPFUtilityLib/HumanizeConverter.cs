// Stands in for the outside library TWWPFUtilityLib: turns identifiers and enum names into display text and back.
using System;
using System.Globalization;
using System.Text;
using System.Windows.Data;

namespace TWWPFUtilityLib
{
    public class HumanizeConverter : IValueConverter
    {
        /// <summary>
        /// "Square_20mm" gives "Square 20mm", "MoveAndTurn" gives "Move And Turn"
        /// </summary>
        public string Humanize(string s)
        {
            if (string.IsNullOrEmpty(s))
                return s;
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                if (c == '_')
                {
                    sb.Append(' ');
                    continue;
                }
                if (i > 0 && char.IsUpper(c) && char.IsLower(s[i - 1]))
                    sb.Append(' ');
                sb.Append(c);
            }
            return sb.ToString();
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return null;
            return Humanize(value.ToString());
        }

        /// <summary>
        /// Back to the enum member whose humanized name is the value
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            Type enumType = Nullable.GetUnderlyingType(targetType) ?? targetType;
            if (value == null || !enumType.IsEnum)
                return value;
            foreach (string name in Enum.GetNames(enumType))
            {
                if (Humanize(name) == value.ToString())
                    return Enum.Parse(enumType, name);
            }
            return Binding.DoNothing;
        }
    }
}
