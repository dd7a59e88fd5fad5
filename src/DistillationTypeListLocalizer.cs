/*
 * Turns a list of distillation method codes into a list of localized display names for a bound
 * combo box, one name per input item and in the same order. Items are matched by exact code,
 * unmatched items show as TBP, and any failure yields a fixed list of all four names.
 */
using BelneLia.TorroRex.Localization;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;

namespace BelneLia.TorroRex.PlotScreen
{
    /// <summary>
    /// The converter is used to converts DistillationType list bind to combobox. 
    /// </summary>
    [ValueConversion(typeof(List<string>), typeof(List<string>))]
    public class DistillationTypeListLocalizer : IValueConverter
    {
        public object Convert(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            try
            {
                List<string> lst = new List<string>();
                List<string> originalLst = value as List<string>;
                // If the bound value is null or not a List<string>, originalLst is null and this
                // foreach throws, so the catch returns the default list.
                foreach (string item in originalLst)
                {
                    if (item == "D86")
                    {
                        lst.Add(VALVARIAPlotResource.DistillationTypeList_D86);
                    }
                    else if (item == "D2887")
                    {
                        lst.Add(VALVARIAPlotResource.DistillationTypeList_D2887);
                    }
                    else if (item == "D1160")
                    {
                        lst.Add(VALVARIAPlotResource.DistillationTypeList_D1160);
                    }
                    else
                    {
                        // Both "TBP" and any unknown or null item land here, so ["D86", "XYZ"]
                        // becomes the D86 name followed by the TBP name.
                        lst.Add(VALVARIAPlotResource.DistillationTypeList_TBP);
                    }
                }
                return lst;
            }
            catch
            {
                return DefualtRes;
            }
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            // Converting back throws, so this converter only serves source-to-target updates.
            throw new NotImplementedException();
        }

        /// <summary>
        /// Built once per instance at construction, always in the order TBP, D86, D2887, D1160,
        /// whatever the input order was.
        /// </summary>
        private List<string> DefualtRes = new List<string>()
        {
            VALVARIAPlotResource.DistillationTypeList_TBP,
            VALVARIAPlotResource.DistillationTypeList_D86,
            VALVARIAPlotResource.DistillationTypeList_D2887,
            VALVARIAPlotResource.DistillationTypeList_D1160

        };
    }
}
