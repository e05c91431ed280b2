/*
 * Turns a bool into one of two shared brushes, white for true and mid-grey for false. ConvertBack
 * maps the white brush back to true.
 */
using System;
using System.Text;
using System.Windows.Data;
using System.Windows.Media;

namespace UniversalPatchFinder.TagManager
{
    public class RelevantColorConverter : IValueConverter
    {
        private static Brush RelevantBrush = new SolidColorBrush(Color.FromRgb(255, 255, 255));
        private static Brush IrrelevantBrush = new SolidColorBrush(Color.FromRgb(127, 127, 127));

        object IValueConverter.Convert(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            // If value is not a bool, the as-cast gives null, and casting a null bool? to bool
            // throws InvalidOperationException.
            bool b = (bool)(value as bool?);
            if (b)
                return RelevantBrush;
            else
                return IrrelevantBrush;
        }

        Object IValueConverter.ConvertBack(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            // The comparison is by reference, so only the shared RelevantBrush instance gives
            // true. Any other brush gives false, even another white one.
            if (value == RelevantBrush)
                return true;
            else
                return false;

        }
    }
}
