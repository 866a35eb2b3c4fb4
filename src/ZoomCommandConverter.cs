/*
 * Turns a command name string from a binding into one of ZoomBoxPanel's two rotation commands.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace lanbevo
{
    /// <summary>
    /// Converts command names coming from XAML into the matching
    /// ZoomBoxPanel rotation commands.
    /// </summary>
    public class ZoomCommandConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A value that is not a string becomes null here and, like any unmatched name, falls
            // through to return null.
            string commandName = value as string;

            switch (commandName)
            {
                case "RotateClockwise":
                    return ZoomBoxPanel.RotateClockwise;
                case "RotateCounterclockwise":
                    return ZoomBoxPanel.RotateCounterclockwise;
                    
            }
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Converting a command back to a name is not supported and throws.
            throw new NotImplementedException();
        }
    }
}
