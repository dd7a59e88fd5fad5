/*
 * Maps a single distillation method code to its localized display name for the selected combo box
 * item, and maps the chosen name back to a code. Convert and ConvertBack together round-trip the
 * four codes TBP, D86, D2887 and D1160. Both directions fall back to TBP for unknown input or on
 * any exception.
 */
using BelneLia.TorroRex.Localization;
using Infragistics.Windows.Ribbon;
using System;
using System.Globalization;
using System.Windows.Data;

namespace BelneLia.TorroRex.PlotScreen
{
    /// <summary>
    /// The converter is used to converts the selected DistillationType item bind to combobox. 
    /// </summary>
    [ValueConversion(typeof(string), typeof(string))]
    public class SelectedDistillationTypeListItemLocalizer : IValueConverter
    {
        public ComboEditorTool ComboEditorToolObj { get; set; }

        /// <summary>
        /// These are the fallbacks for each direction: the localized TBP name going to the view and
        /// the raw code "TBP" going to the source. The localized text is read when the converter is
        /// constructed.
        /// </summary>
        private string DefCvtRes = VALVARIAPlotResource.DistillationTypeList_TBP;
        private string DefCvtBackRes = "TBP";

        public object Convert(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            try
            {
                string originalData = value as string;
                string rtnVal = "";

                // A null or non-string value makes originalData null, which a C# string switch
                // sends to the default branch, so it shows as the TBP name. For example, "D2887"
                // gives its localized name and "XYZ" gives the TBP name.
                switch (originalData)
                {
                    case "TBP":
                        rtnVal = VALVARIAPlotResource.DistillationTypeList_TBP;
                        break;
                    case "D86":
                        rtnVal = VALVARIAPlotResource.DistillationTypeList_D86;
                        break;
                    case "D2887":
                        rtnVal = VALVARIAPlotResource.DistillationTypeList_D2887;
                        break;
                    case "D1160":
                        rtnVal = VALVARIAPlotResource.DistillationTypeList_D1160;
                        break;
                    default:
                        rtnVal = DefCvtRes;
                        break;
                }
                return rtnVal;
            }
            catch
            {
                return DefCvtRes;
            }
        }

        /// <summary>
        /// Accepts a method code or its localized name; exact codes TBP, D86, D2887 or D1160
        /// pass through and localized names map back to their codes.
        /// </summary>
        public object ConvertBack(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            try
            {
                string originalData = value as string;
                string rtnVal = "";
                switch (originalData)
                {
                    case "TBP":
                        rtnVal = "TBP";
                        break;
                    case "D86":
                        rtnVal = "D86";
                        break;
                    case "D2887":
                        rtnVal = "D2887";
                        break;
                    case "D1160":
                        rtnVal = "D1160";
                        break;
                    // A localized name maps to its code; anything else, including null,
                    // is stored as TBP.
                    default:
                        // The localized TBP name needs no check here because the else branch
                        // already returns "TBP". A localized name equal to one of the raw codes is
                        // matched by the case labels above instead.
                        if (originalData == VALVARIAPlotResource.DistillationTypeList_D86)
                            rtnVal = "D86";
                        else if (originalData == VALVARIAPlotResource.DistillationTypeList_D2887)
                            rtnVal = "D2887";
                        else if (originalData == VALVARIAPlotResource.DistillationTypeList_D1160)
                            rtnVal = "D1160";
                        else
                            rtnVal = DefCvtBackRes;
                        break;
                }

                return rtnVal;
            }
            catch
            {
                // On any exception the source receives the TBP code, the same result as an
                // unrecognized name.
                return DefCvtBackRes;
            }
        }

    }
}
