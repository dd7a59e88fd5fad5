namespace BelneLia.TorroRex.PlotScreen
{
    using System;
    using System.Windows;
    using System.Windows.Data;

    /// <summary>
    /// Defines class for bool visibility convertor
    /// </summary>
    public class BoolVisibilityConvertor : IValueConverter
    {
        /// <summary>
        /// Convert Method - false to collapsed, true to visible
        /// </summary>
        /// <param name="value">value to be converted</param>
        /// <param name="targetType">target object type</param>
        /// <param name="parameter">passed in parameters</param>
        /// <param name="culture">culture information</param>
        /// <returns> converted value </returns>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Anything that is not a bool, including null, collapses the element.
            bool? v = value as bool?;
            if (v.HasValue && v.Value)
            {
                return Visibility.Visible;
            }

            return Visibility.Collapsed;
        }

        /// <summary>
        /// Convert back Method - not supported
        /// </summary>
        /// <param name="value">value to be converted</param>
        /// <param name="targetType">target object type</param>
        /// <param name="parameter">passed in parameters</param>
        /// <param name="culture">culture information</param>
        /// <returns> converted value </returns>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
