/*
 * Supplies default values for the plot screen: template distillation cuts, a whole-crude cut,
 * distillation type and basis names, axis and fill colours, and a default temperature and range.
 * Cut templates live in private static fields and are handed out only through the Clone methods.
 * Those methods also rewrite the decimal point in temperature strings to the current culture's
 * separator. Colour and temperature members are plain getters, except PredefinedFillBrushs, which
 * is one static collection shared by all callers.
 */
using BelneLia.TorroRex.Infrastructure;
using BelneLia.TorroRex.Localization;
using BelneLia.TorroRex.UI.Infrastructure;
using BelneLia.Visualisation.Controls.Plot;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Windows.Media;

namespace BelneLia.TorroRex.PlotScreen {
    public class PlotPredefinedValues {

        #region define cut

        /// <summary>
        /// This is read on every call, so a culture change between calls shows up in later clones.
        /// </summary>
        private static string CurrentDecimalSymbol {
            get {
                // The number separator, the one double.Parse uses.
                return NumberFormatInfo.CurrentInfo.NumberDecimalSeparator;
            }
        }

        private static PlotCut PredefinedWholeCrude = new PlotCut {
            Name = "Whole Crude",
            LowerTemperature = "IBP",
            UpperTemperature = "FBP",
            Unit = "C"
        };

        /// <summary>
        /// The template cuts are written with "." as the decimal point. Each cut's upper bound
        /// equals the next cut's lower bound, so the seven cuts run from IBP to FBP with no gaps.
        /// </summary>
        private static ObservableCollection<PlotCut> PredefinedCuts = new ObservableCollection<PlotCut> {
            new PlotCut("Off Gases", "IBP", "70", "C"),
            new PlotCut("Light Naphtha", "70", "110", "C"),
            new PlotCut("Heavy Naphtha", "110", "221.1", "C"),
            new PlotCut("Light Distillate", "221.1", "304.4", "C"),
            new PlotCut("Heavy Distillate", "304.4", "371.1", "C"),
            new PlotCut("Gas Oil", "371.1", "537.8", "C"),
            new PlotCut("Residue", "537.8", "FBP","C")
        };

        /// <summary>
        /// Example: where the separator is ",", "221.1" becomes "221,1", while "IBP" and "FBP"
        /// contain no "." and stay as they are. The rewrite is applied to the object that Clone
        /// returns, not to the entry in PredefinedCuts.
        /// </summary>
        public static ObservableCollection<PlotCut> ClonePredefinedCuts() {
            ObservableCollection<PlotCut> list = new ObservableCollection<PlotCut>();
            foreach(PlotCut cut in PredefinedCuts) {
                PlotCut item = cut.Clone();
                item.LowerTemperature = item.LowerTemperature.Replace(".", CurrentDecimalSymbol);
                item.UpperTemperature = item.UpperTemperature.Replace(".", CurrentDecimalSymbol);
                list.Add(item);
            }

            return list;

        }

        /// <summary>
        /// Same steps as ClonePredefinedCuts, but the result is a List instead of an
        /// ObservableCollection.
        /// </summary>
        public static List<PlotCut> ClonePredefinedCutsList() {
            List<PlotCut> list = new List<PlotCut>();
            foreach(PlotCut cut in PredefinedCuts) {
                PlotCut item = cut.Clone();
                item.LowerTemperature = item.LowerTemperature.Replace(".", CurrentDecimalSymbol);
                item.UpperTemperature = item.UpperTemperature.Replace(".", CurrentDecimalSymbol);
                list.Add(item);
            }

            return list;

        }


        /// <summary>
        /// Clones the PredefinedDistillationType
        /// </summary>
        /// <returns></returns>
        public static List<string> ClonePredefinedDistillationType() {
            // A new list is built on each call, so a caller may change it without affecting later
            // calls.
            return new List<string> { "TBP", "D86", "D2887", "D1160" };
        }

        public static List<string> ClonePredefinedBasisList() {
            // Both entries are read from VALVARIAPlotResource on each call.
            return new List<string> { VALVARIAPlotResource.BasisStrList_Weight, VALVARIAPlotResource.BasisStrList_Volume };
        }

        /// <summary>
        /// Unlike the cut list, the whole-crude bounds are IBP and FBP with no decimal point, so no
        /// separator rewrite is done here.
        /// </summary>
        public static PlotCut ClonePredefinedWholeCrude() {
            return PredefinedWholeCrude.Clone();
        }

        #endregion

        #region define color

        public static Color ColorEdge {
            get { return Colors.Black; }
        }

        public static Color ColorLabels {
            get { return Colors.Black; }
        }

        public static Color ColorMajorGridLines {
            get { return Colors.LightGray; }
        }

        public static Color ColorMajorTicks {
            get { return Colors.Black; }
        }

        public static Color ColorMinorGridLines {
            get { return Colors.LightGray; }
        }

        public static Color ColorMinorTicks {
            get { return Colors.Black; }
        }

        public static Color ColorTitle {
            get { return Colors.Black; }
        }

        /// <summary>
        /// This collection is public, static and mutable, so a change made by one caller is seen by
        /// every later caller. The last entry, built from explicit RGBA values, is marked as the
        /// default colour.
        /// </summary>
        public static ObservableCollection<Color> PredefinedFillBrushs = new ObservableCollection<Color> {
            Colors.DeepSkyBlue,
            Colors.Chocolate,
            Colors.DarkSeaGreen,
            Colors.CadetBlue,
            Colors.Cyan,
            Colors.BlueViolet,
            Colors.HotPink,
            Colors.Aqua,
            Colors.DarkGray,
            Colors.Firebrick,
            Colors.GreenYellow,
            Colors.Blue,
            Colors.MediumSpringGreen,
            Colors.Coral,
            Colors.DarkSalmon,
            Colors.Tomato,
            Colors.LimeGreen,
            Colors.DarkOrchid,
            Colors.RoyalBlue,
            //default color
            new Color {R=255,G=180,B=170,A=255}
        };

        #endregion

        #region property

        /// <summary>
        /// Predefined temperature that used to extrapolation
        /// </summary>
        public static double PredefinedTemperature {
            get { return 30; }
        }

        /// <summary>
        /// Predefined temperature range
        /// </summary>
        public static PlotTemperatureRange PredefinedTemperatureRange {
            // A new PlotTemperatureRange is built on each read, with Min and Max as strings and
            // Unit "C". Changing the returned object therefore never alters the predefined range.
            get { return new PlotTemperatureRange { Min = "30", Max = "60", Unit = "C" }; }
        }
        #endregion

    }
}
