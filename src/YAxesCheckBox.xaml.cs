/*
 * Value converters for Y-axis bindings. They localize the decimal point of numbers, turn a bool
 * into a visibility, widen a length by 2 and choose between Y1 and Y2 range text.
 * YRangeMultiConvertor keeps the mode and axis id from its last Convert call in fields. Its
 * ConvertBack routes edited text by those fields, so it relies on Convert having run first on the
 * same instance.
 */
namespace BelneLia.TorroRex.PlotScreen
{
    using System;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Data;

    [ValueConversion(typeof(double), typeof(string))]
    public class DoubleLocalizeConvertor : IValueConverter
    {
        /// <summary>
        /// fix 39166: rounding off after change the locale windows setting.
        /// note change the decimal separator according to the local windows setting
        /// the actural value will be updated after pull out the dropdown ,clicl the update button.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The binding's culture argument is ignored; NumberFormatInfo.CurrentInfo decides the
            // separator. Example: "30.5" becomes "30,5" where the separator is ",". A null value
            // throws here.
            NumberFormatInfo nfi = NumberFormatInfo.CurrentInfo;        
            return value.ToString().Replace(".", nfi.NumberDecimalSeparator);
        }
        /// <summary>
        /// Convert the user input value and transfer into double format.
        /// The value was stored into history recordd.
        /// The user could drag it again to replot the curve.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // double.Parse uses the current culture, as Convert does, so "30,5" reads back as 30.5
            // under that culture. Text that does not parse gives NaN instead of an error. A null
            // value throws on this line, which is outside the try.
            String strvalue = value.ToString();
            double dbvalue = double.NaN;
            try
            {
                dbvalue = double.Parse(strvalue);
                return dbvalue;
            }
            catch
            {
                return double.NaN;
            }
        }
    }
    [ValueConversion(typeof(bool), typeof(Visibility))]
    public class YAxesModeConvertor : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The value must be a boxed bool or the cast throws. A true value shows the element
            // unless the parameter is "SingleYAxis"; a false value shows it only when the
            // parameter is "SingleYAxis".
            bool b = (bool)value;
            string c = parameter as string;
            if (b)
            {
                if ("SingleYAxis" == c)
                {
                    return Visibility.Collapsed;
                }
                else
                {
                    return Visibility.Visible;
                }
            }
            else
            {
                if ("SingleYAxis" == c)
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    [ValueConversion(typeof(double), typeof(double))]
    public class YAxesWidthConvertor : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            double v = (double)value;           
            // Example: 40 becomes 42. The value must be a boxed double, so an int throws on the
            // cast.
            return 2 + v;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    public class YRangeMultiConvertor : IMultiValueConverter
    {
        bool y2mode;
        int yid;
        /// <summary>
        /// Expects four values: Y1 text, Y2 text, a bool Y2 mode and an int axis id. A wrong count
        /// or any unset value returns an empty string before the fields are updated.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (values == null || values.Length != 4)
            {
                return "";
            }
            foreach (object o in values)
            {
                if (o == DependencyProperty.UnsetValue)
                {
                    return "";
                }
            }
            if (values[2] == DependencyProperty.UnsetValue)
            {
                return null;
            }
            // These are kept in fields so that ConvertBack can send edited text back to the slot
            // it was shown from.
            y2mode = (bool)values[2];
            yid = (int)values[3];

            string v = values[0] as string;
            string v2 = values[1] as string;
            // Example: with Y2 mode on and id 1, the Y2 text is shown. With Y2 mode off, the Y1
            // text is shown whatever the id.
            if (y2mode)
            {
                if (yid == 0)
                {
                    return v;
                }
                else
                {
                    return v2;
                }
            }
            else
            {
                return v;
            }
        }



        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only the slot chosen by the last Convert gets the new text; Binding.DoNothing leaves
            // the other three sources unchanged.
            object[] r = new object[] { Binding.DoNothing, Binding.DoNothing, Binding.DoNothing, Binding.DoNothing };
            if (y2mode)
            {
                if (yid == 0)
                {
                    r[0] = value as string;
                }
                else
                {
                    r[1] = value as string;
                }
            }
            else
            {
                r[0] = value as string;
            }
            return r;
        }
    }
}
