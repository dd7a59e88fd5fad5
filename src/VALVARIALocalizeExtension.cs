/*
 * Converts the plot screen's option lists and selected options between fixed English keys and
 * display text from VALVARIAPlotResource for WPF bindings. List converters rebuild the list item
 * by item: each known English key maps to its resource text, and every other item maps to a
 * fallback option. They work one way only and throw NotSupportedException from ConvertBack.
 * Selected-item converters also convert localized text back to the English key, so bound values
 * stay English while the view shows localized text. Each Convert, and each ConvertBack that
 * converts, catches any exception and returns a default held in a field.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Globalization;
using BelneLia.TorroRex.Localization;

namespace BelneLia.TorroRex.PlotScreen
{
    [ValueConversion(typeof(List<ObjectWrapper>), typeof(List<ObjectWrapper>))]
    public class PlotTypeListWrapperLocalizer : IValueConverter
    {
        /// <summary>
        /// Fallback for a failed conversion. For example, when value is null or not a
        /// List&lt;ObjectWrapper&gt;, the as-cast yields null and the foreach throws. The same list
        /// instance is returned on every failure.
        /// </summary>
        private List<ObjectWrapper> DefualtRes = new List<ObjectWrapper>
            {
                new ObjectWrapper(VALVARIAPlotResource.PlotTypeList_Line),
                new ObjectWrapper(VALVARIAPlotResource.PlotTypeList_Area)
            };

        public object Convert(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            try
            {
                List<ObjectWrapper> PlotTypeLists = value as List<ObjectWrapper>;
                List<ObjectWrapper> res = new List<ObjectWrapper>();

                foreach (var item in PlotTypeLists)
                {
                    // Only the exact key "Area" becomes the Area text; any other display name
                    // becomes Line. The output keeps one entry per input, in input order.
                    if (item.DisplayName == "Area")
                    {
                        res.Add(new ObjectWrapper(VALVARIAPlotResource.PlotTypeList_Area));
                    }
                    else
                    {
                        res.Add(new ObjectWrapper(VALVARIAPlotResource.PlotTypeList_Line));
                    }
                }
                return res;
            }
            catch
            {
                return DefualtRes;
            }

        }

        public object ConvertBack(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    [ValueConversion(typeof(List<ObjectWrapper>), typeof(List<ObjectWrapper>))]
    public class AreaPlotTypeListWrapperLocalizer : IValueConverter
    {
        /// <summary>
        /// Fallback list, Total PNA first, returned whenever Convert throws.
        /// </summary>
        private List<ObjectWrapper> DefualtRes = new List<ObjectWrapper>
            {
                new ObjectWrapper(VALVARIAPlotResource.AreaPlotTypeList_TotalPN),
                new ObjectWrapper(VALVARIAPlotResource.AreaPlotTypeList_SubClass)
            };

        public object Convert(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            try
            {
                List<ObjectWrapper> AreaPlotTypeLists = value as List<ObjectWrapper>;
                List<ObjectWrapper> res = new List<ObjectWrapper>();

                foreach (var item in AreaPlotTypeLists)
                {
                    // Only "Sub Class" maps to the sub-class text; every other entry becomes the
                    // Total PNA text.
                    if (item.DisplayName == "Sub Class")
                    {
                        res.Add(new ObjectWrapper(VALVARIAPlotResource.AreaPlotTypeList_SubClass));
                    }
                    else
                    {
                        res.Add(new ObjectWrapper(VALVARIAPlotResource.AreaPlotTypeList_TotalPN));
                    }
                }
                return res;
            }
            catch
            {
                return DefualtRes;
            }

        }

        public object ConvertBack(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    [ValueConversion(typeof(ObjectWrapper), typeof(string))]
    public class SelectedAreaPlotTypeListWrapperItemLocalizer : IValueConverter
    {
        /// <summary>
        /// DefCvtRes covers unknown keys and failures in Convert. DefCvtBackRes holds the English
        /// key that ConvertBack returns for unrecognised text.
        /// </summary>
        private ObjectWrapper DefCvtRes = new ObjectWrapper(VALVARIAPlotResource.AreaPlotTypeList_TotalPN);
        private ObjectWrapper DefCvtBackRes = new ObjectWrapper("Total PNA");

        public object Convert(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            try
            {
                // The direct cast throws InvalidCastException for other types, and a null value
                // makes ToString throw. Both land in the catch and give the Total PNA default.
                var model = (ObjectWrapper)value;

                ObjectWrapper res = null;

                switch (model.ToString())
                {
                    case "Total PNA":
                        res = new ObjectWrapper(VALVARIAPlotResource.AreaPlotTypeList_TotalPN);
                        break;
                    case "Sub Class":
                        res = new ObjectWrapper(VALVARIAPlotResource.AreaPlotTypeList_SubClass);
                        break;
                    default:
                        res = DefCvtRes;
                        break;
                }
                return res;
            }
            catch
            {
                return DefCvtRes;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            try
            {
                // Compares the text against the resource strings as they are at call time, e.g.
                // the Sub Class text gives "Sub Class". Unmatched text, null included, gives
                // "Total PNA". The result is returned as a plain string, not a wrapper.
                var model = (string)value;
                ObjectWrapper w = null;
                if (model == VALVARIAPlotResource.AreaPlotTypeList_TotalPN)
                {
                    w = new ObjectWrapper("Total PNA");
                }
                else if (model == VALVARIAPlotResource.AreaPlotTypeList_SubClass)
                {
                    w = new ObjectWrapper("Sub Class");
                }
                else
                {
                    w = DefCvtBackRes;
                }

                return w.DisplayName;
            }
            catch
            {
                return DefCvtBackRes.DisplayName;
            }
        }
    }

    [ValueConversion(typeof(List<ObjectWrapper>), typeof(List<ObjectWrapper>))]
    public class IsAxisX_TBPLocalizer : IValueConverter
    {
        /// <summary>
        /// Fallback list with TBP first, then carbon number, returned whenever Convert throws.
        /// </summary>
        private List<ObjectWrapper> DefualtRes = new List<ObjectWrapper>
            {
                new ObjectWrapper(VALVARIAPlotResource.XAxisList_TBP),
                new ObjectWrapper(VALVARIAPlotResource.XAxisList_CarbonNb)
            };
        public object Convert(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            try
            {
                List<ObjectWrapper> XList = value as List<ObjectWrapper>;
                List<ObjectWrapper> res = new List<ObjectWrapper>();
                foreach (var item in XList)
                {
                    // Only the key "Carbon Number" maps to the carbon-number text; every other
                    // entry becomes TBP.
                    if (item.DisplayName == "Carbon Number")
                    {
                        res.Add(new ObjectWrapper(VALVARIAPlotResource.XAxisList_CarbonNb));
                    }
                    else
                    {
                        res.Add(new ObjectWrapper(VALVARIAPlotResource.XAxisList_TBP));
                    }
                }
                return res;
            }
            catch
            {
                return DefualtRes;
            }
        }
        public object ConvertBack(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    [ValueConversion(typeof(ObjectWrapper), typeof(string))]
    public class SelectedIsAxisX_TBPItemLocalizer : IValueConverter
    {
        private ObjectWrapper DefCvtRes = new ObjectWrapper(VALVARIAPlotResource.XAxisList_TBP);
        /// <summary>
        /// English key returned by ConvertBack for unrecognised text or a failed cast.
        /// </summary>
        private ObjectWrapper DefCvtBackRes = new ObjectWrapper("TBP");
        public object Convert(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            try
            {
                var model = (ObjectWrapper)value;

                ObjectWrapper res = null;

                // Selected-item form of the list mapping: "TBP" and "Carbon Number" are
                // translated, and any other key gives the TBP default.
                switch (model.ToString())
                {
                    case "TBP":
                        res = new ObjectWrapper(VALVARIAPlotResource.XAxisList_TBP);
                        break;
                    case "Carbon Number":
                        res = new ObjectWrapper(VALVARIAPlotResource.XAxisList_CarbonNb);
                        break;
                    default:
                        res = DefCvtRes;
                        break;
                }
                return res;
            }
            catch
            {
                return DefCvtRes;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            try
            {
                // Localized text back to English key: the TBP text gives "TBP" and the
                // carbon-number text gives "Carbon Number". Anything else, or a non-string value
                // whose cast throws, gives "TBP".
                var model = (string)value;
                ObjectWrapper w = null;
                if (model == VALVARIAPlotResource.XAxisList_TBP)
                {
                    w = new ObjectWrapper("TBP");
                }
                else if (model == VALVARIAPlotResource.XAxisList_CarbonNb)
                {
                    w = new ObjectWrapper("Carbon Number");
                }
                else
                {
                    w = DefCvtBackRes;
                }

                return w.DisplayName;
            }
            catch
            {
                return DefCvtBackRes.DisplayName;
            }
        }

    }

    [ValueConversion(typeof(List<ObjectWrapper>), typeof(List<ObjectWrapper>))]
    public class BasisStringLocalizer : IValueConverter
    {
        /// <summary>
        /// Fallback in Mole, Weight, Volume order for a failed conversion.
        /// </summary>
        private List<ObjectWrapper> DefualtRes = new List<ObjectWrapper>
            {
                new ObjectWrapper(VALVARIAPlotResource.BasisStringList_Mole),
                new ObjectWrapper(VALVARIAPlotResource.BasisStringList_Weight),
                new ObjectWrapper(VALVARIAPlotResource.BasisStringList_Volume)
            };
        public object Convert(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            try
            {
                List<ObjectWrapper> BasisStringLists = value as List<ObjectWrapper>;
                List<ObjectWrapper> res = new List<ObjectWrapper>();

                foreach (var item in BasisStringLists)
                {
                    // Entries already equal to a localized basis text are passed to a new
                    // ObjectWrapper as they are. Because this test comes first, converting an
                    // already converted list gives the same names back.
                    if (string.Equals(item.DisplayName, VALVARIAPlotResource.BasisStringList_Weight)
                     || string.Equals(item.DisplayName, VALVARIAPlotResource.BasisStringList_Volume)
                     || string.Equals(item.DisplayName, VALVARIAPlotResource.BasisStringList_Mole))
                    {
                        res.Add(new ObjectWrapper(item));
                    }
                    else if (item.DisplayName == "Weight")
                    {
                        res.Add(new ObjectWrapper(VALVARIAPlotResource.BasisStringList_Weight));
                    }
                    else if (item.DisplayName == "Volume")
                    {
                        res.Add(new ObjectWrapper(VALVARIAPlotResource.BasisStringList_Volume));
                    }
                    else
                    {
                        // Everything else, including the English "Mole" and unknown names, maps to
                        // the Mole text, making Mole the catch-all basis.
                        res.Add(new ObjectWrapper(VALVARIAPlotResource.BasisStringList_Mole));
                    }
                }
                return res;
            }
            catch
            {
                return DefualtRes;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    [ValueConversion(typeof(ObjectWrapper), typeof(string))]
    public class SelectedBasisStringItemLocalizer : IValueConverter
    {
        /// <summary>
        /// Both defaults are the Mole text. This converter translates nothing; it only replaces
        /// null or empty names with that default.
        /// </summary>
        private ObjectWrapper DefCvtRes = new ObjectWrapper(VALVARIAPlotResource.BasisStringList_Mole);
        private ObjectWrapper DefCvtBackRes = new ObjectWrapper(VALVARIAPlotResource.BasisStringList_Mole);
        public object Convert(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            try
            {
                var model = value as ObjectWrapper;
                // A null model, from a null binding or a value that is not an ObjectWrapper, makes
                // ToString throw, and the catch returns the default. A non-empty name is passed on
                // in a new wrapper.
                if (!string.IsNullOrEmpty(model.ToString()))
                {
                    return new ObjectWrapper(model.ToString());
                }
                return DefCvtRes;
            }
            catch
            {
                return DefCvtRes;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            try
            {
                // The direct cast throws for a non-string value, which the catch handles. A
                // non-empty string is wrapped and its DisplayName returned, while null or empty
                // gives the Mole text.
                var model = (string)value;
                if (!string.IsNullOrEmpty(model))
                {
                    return new ObjectWrapper(model).DisplayName;
                }
                return DefCvtBackRes.DisplayName;
            }
            catch
            {
                return DefCvtBackRes.DisplayName;
            }
        }
    }
}
