/*
 * Returns the first non-null value from a WPF multi-binding, so a label can fall back through
 * several sources in order; converting back to the sources is not supported.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace BelneLia.TorroRex.PlotScreen
{
    public class ParameterLableConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            foreach (var value in values)
            {
                if (value != null)
                    return value;
            }

            // Reached when values is empty or every entry is null.
            return null;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
