/*
 * Code-behind for the MCPNA plot ribbon, plus the static option lists and value converters its
 * combo editors bind to. The constructor gives three converters on the combo editors' Value
 * bindings their localizer objects, applies an error-tip style to the four axis-limit editors, and
 * keeps the Format tab selected whenever it becomes visible. A value picked from an open drop-down
 * queues the view model's StartToPlot at background priority. MCPNA_UIDataHelper keeps paired
 * string and ObjectWrapper lists in a fixed order, and the converters map booleans or strings to
 * positions in those lists and back, so the entries of each pair must stay in the same order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Infragistics.Windows.Ribbon.Events;
using Infragistics.Windows.Editors.Events;
using System.Threading;
using BelneLia.TorroRex.Localization;

namespace BelneLia.TorroRex.PlotScreen
{
    // MCPNA related.
    public partial class MCPNAPlotRibbon
    {
        /// <summary>
        /// Registered with a null default so the view model can be supplied through a XAML binding;
        /// cet_ValueChanged does not use it and reads the view model from lt_ViewModelHolder's
        /// DataContext instead.
        /// </summary>
        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register("ViewModel", 
                                                                                                  typeof(AFAMMCPNAPlotViewModel), 
                                                                                                  typeof(MCPNAPlotRibbon),
                                                                                                  new UIPropertyMetadata(null));
        public AFAMMCPNAPlotViewModel ViewModel
        {
            get { return (AFAMMCPNAPlotViewModel)GetValue(ViewModelProperty); }
            set { SetValue(ViewModelProperty, value); }
        }

        public MCPNAPlotRibbon()
        {
            // Must run first, because the named controls and their bindings used below are created
            // by it.
            InitializeComponent();

            // Set Text Localiser.
            var binding = this.cet_AreaPlotType.GetBindingExpression(Infragistics.Windows.Editors.ValueEditor.ValueProperty);
            // The converter is type-checked before the cast, so if the XAML binds a different
            // converter its localizer is simply not assigned; the three converters call their
            // localizer without a null check.
            if (binding.ParentBinding.Converter is AreaPlotTypeBoolConverter)
            {
                (binding.ParentBinding.Converter as AreaPlotTypeBoolConverter).localizer = new SelectedAreaPlotTypeListWrapperItemLocalizer();
            }
            var binding2 = this.cet_XaxisType.GetBindingExpression(Infragistics.Windows.Editors.ValueEditor.ValueProperty);
            if (binding2.ParentBinding.Converter is IsAxisX_TBPBoolConverter)
            {
                (binding2.ParentBinding.Converter as IsAxisX_TBPBoolConverter).localizer = new SelectedIsAxisX_TBPItemLocalizer();
            }
            var binding3 = this.cet_YaxisType.GetBindingExpression(Infragistics.Windows.Editors.ValueEditor.ValueProperty);
            if (binding3.ParentBinding.Converter is BasisStringConverter)
            {
                (binding3.ParentBinding.Converter as BasisStringConverter).localizer = new SelectedBasisStringItemLocalizer();
            }

            // For when return key pressed, lose focus for XMin..?, and show error tool tips.
            this.XMin.SetValue(FrameworkElement.StyleProperty, this.FindResource("ErrorTipsStyle"));
            this.XMax.SetValue(FrameworkElement.StyleProperty, this.FindResource("ErrorTipsStyle"));
            this.YMin.SetValue(FrameworkElement.StyleProperty, this.FindResource("ErrorTipsStyle"));
            this.YMax.SetValue(FrameworkElement.StyleProperty, this.FindResource("ErrorTipsStyle"));

            // Needed to keep ribbon tab open.
            this.Format.IsVisibleChanged += new DependencyPropertyChangedEventHandler(Format_IsVisibleChanged);
        }
        /// <summary>
        /// Selects the Format tab each time it turns visible; when it turns hidden nothing is
        /// changed.
        /// </summary>
        void Format_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.Format.IsVisible)
                this.Format.IsSelected = true;
        }

        /// <summary>
        /// Handles value changes on the ribbon combo editors and starts a replot for them.
        /// </summary>
        private void cet_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            Infragistics.Windows.Ribbon.ComboEditorTool comboEditor = sender as Infragistics.Windows.Ribbon.ComboEditorTool;
            if (comboEditor == null)
            {
                return;
            }

            // Changes made while the list is closed, such as values set through the binding, are
            // ignored, so only a pick from the open drop-down triggers a replot.
            if (!comboEditor.IsDropDownOpen)
            {
                return;
            }

            AFAMMCPNAPlotViewModel viewModel = this.lt_ViewModelHolder.DataContext as AFAMMCPNAPlotViewModel;
            if (viewModel == null)
            {
                return;
            }

            // ThreadStart is only used as the delegate type here; no thread is created, and the
            // lambda runs on the application's dispatcher thread.
            ThreadStart threadStart = () =>
            {
                viewModel.StartToPlot();
            };
            // Background priority is below data binding and rendering, so StartToPlot runs after
            // that pending work rather than inside this value-changed handler.
            System.Windows.Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, threadStart);
        }

        /// <summary>
        /// On Return, focus goes back to the text editor tool that raised the event, and marking
        /// the key handled stops later handlers along the route from also acting on it.
        /// </summary>
        private void Enter_KeyDown(object sender, KeyEventArgs e)
        {
            var cnt = sender as Infragistics.Windows.Ribbon.TextEditorTool;
            if (e.Key == Key.Return)
            {
                cnt.Focus();
                e.Handled = true;
            }
        }
    }

    public class MCPNA_UIDataHelper
    {
        /// <summary>
        /// A shared mutable field, unlike the properties below; it holds the same six units in the
        /// same order as UnitListWrapper.
        /// </summary>
        public static List<string> UnitList = new List<string>()
        {
            "%",
            "fract.",
            "ppm",
            "ppb",
            "g/kg",
            "mg/kg"
        };
        /// <summary>
        /// Each getter in this class builds a new list, so changing a returned list does not affect
        /// later reads.
        /// </summary>
        public static List<ObjectWrapper> PlotTypeListWrapper
        {
            get
            {
                List<ObjectWrapper> PlotTypeListWrapper = new List<ObjectWrapper>()
                {
                    new ObjectWrapper("Line"),
                    new ObjectWrapper("Area"),
                };
                return PlotTypeListWrapper;
            }
        }
        public static List<string> PlotTypeList
        {
            get
            {
                List<string> PlotTypeList = new List<string>()
                {
                    "Line",
                    "Area"
                };
                return PlotTypeList;
            }

        }
        /// <summary>
        /// Maps true to 0 and false to 1, the positions of "Line" and "Area" in PlotTypeList.
        /// </summary>
        public static int GetPlotTypeIndex(bool IsLineTypePlot)
        {
            if (IsLineTypePlot)
            {
                return 0;
            }
            else
            {
                return 1;
            }
        }
        /// <summary>
        /// Inverse of GetPlotTypeIndex, with every index other than 1 treated as a line plot; for
        /// example, 2 or -1 both give true.
        /// </summary>
        public static bool IsLineTypePlot(int PlotTypeIndex)
        {
            if (PlotTypeIndex == 0)
            {
                return true;
            }
            else if (PlotTypeIndex == 1)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        public static List<ObjectWrapper> AreaPlotTypeListWrapper
        {
            get
            {
                List<ObjectWrapper> AreaPlotTypeListWrapper = new List<ObjectWrapper>()
                {
                    new ObjectWrapper("Total PNA"),
                    new ObjectWrapper("Sub Class"),
                };
                return AreaPlotTypeListWrapper;
            }
        }
        public static List<string> AreaPlotTypeList
        {
            get
            {
                List<string> AreaPlotTypeList = new List<string>()
                {
                    "Total PNA",
                    "Sub Class"
                };
                return AreaPlotTypeList;
            }

        }
        /// <summary>
        /// Relies on list order: First is "Total PNA" and Last is "Sub Class".
        /// </summary>
        public static ObjectWrapper GetAreaPlotType(bool IsTotalPNA)
        {
            if (IsTotalPNA)
            {
                return AreaPlotTypeListWrapper.First();
            }
            else
            {
                return AreaPlotTypeListWrapper.Last();
            }
        }
        /// <summary>
        /// Ordinal, case-sensitive comparison, so only the exact text "Total PNA" gives true; "Sub
        /// Class", "total pna" and null all give false.
        /// </summary>
        public static bool GetIsTotalPNAByAreaPlotType(string AreaPlotType)
        {
            if (String.Equals("Total PNA", AreaPlotType))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public static List<ObjectWrapper> XAxisListWrapper
        {
            get
            {
                List<ObjectWrapper> XAxisListWrapper = new List<ObjectWrapper>()
                {
                    new ObjectWrapper("TBP"),
                    new ObjectWrapper("Carbon Number"),
                };
                return XAxisListWrapper;
            }
        }
        public static List<string> XAxisList
        {
            get
            {
                List<string> XAxisList = new List<string>()
                {
                    "TBP",
                    "Carbon Number"
                };
                return XAxisList;
            }
        }
        /// <summary>
        /// True gives the "TBP" wrapper and false the "Carbon Number" wrapper, by list position.
        /// </summary>
        public static ObjectWrapper GetXAxisString(bool IsAxisX_TBP)
        {
            if (IsAxisX_TBP)
            {
                return XAxisListWrapper.First();
            }
            else
            {
                return XAxisListWrapper.Last();
            }
        }
        /// <summary>
        /// Only the exact, case-sensitive text "TBP" gives true.
        /// </summary>
        public static bool GetIsAxisX_TBPByXAxisString(string XAxisString)
        {
            if (String.Equals("TBP", XAxisString))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Built from the resource strings in the same Mole, Weight, Volume order as
        /// BasisStringList, so an index found in one list selects the matching entry in the other.
        /// </summary>
        public static List<ObjectWrapper> BasisStringListWrapper
        {
            get
            {
                List<ObjectWrapper> basisStringTypeListWrapper = new List<ObjectWrapper>()
                {
                    new ObjectWrapper(VALVARIAPlotResource.BasisStringList_Mole),
                    new ObjectWrapper(VALVARIAPlotResource.BasisStringList_Weight),
                    new ObjectWrapper(VALVARIAPlotResource.BasisStringList_Volume),
                };
                return basisStringTypeListWrapper;
            }
        }
        public static List<string> BasisStringList
        {
            get
            {
                List<string> BasisStringList = new List<string>()
                {
                    VALVARIAPlotResource.BasisStringList_Mole,
                    VALVARIAPlotResource.BasisStringList_Weight,
                    VALVARIAPlotResource.BasisStringList_Volume
                };
                return BasisStringList;
            }
        }

        public static List<ObjectWrapper> UnitListWrapper
        {
            get
            {
                List<ObjectWrapper> UnitListWrapper = new List<ObjectWrapper>()
                {
                    new ObjectWrapper("%"),
                    new ObjectWrapper("fract."),
                    new ObjectWrapper("ppm"),
                    new ObjectWrapper("ppb"),
                    new ObjectWrapper("g/kg"),
                    new ObjectWrapper("mg/kg")
                };
                return UnitListWrapper;
            }
        }
    }

    #region Converter
    /// <summary>
    /// Converts between the line-plot flag and a combo index; a null or non-bool value converts to
    /// index 0, the "Line" entry.
    /// </summary>
    public class LineTypeIndexBoolConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            bool? lineTypePlot = value as bool?;
            if (lineTypePlot.HasValue)
            {
                return MCPNA_UIDataHelper.GetPlotTypeIndex((bool)lineTypePlot);
            }
            else
            {
                return MCPNA_UIDataHelper.GetPlotTypeIndex(true);
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The value is cast straight to int; for example, 1 gives false (Area), and any index
            // other than 1 gives true.
            return MCPNA_UIDataHelper.IsLineTypePlot((int)value);
        }
    }

    public class AreaPlotTypeBoolConverter : System.Windows.Data.IValueConverter
    {
        /// <summary>
        /// Assigned by the MCPNAPlotRibbon constructor after InitializeComponent.
        /// </summary>
        public SelectedAreaPlotTypeListWrapperItemLocalizer localizer { get; set; }
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The value is cast directly to bool, so true gives the "Total PNA" wrapper, which is
            // then passed to the localizer.
            var AreaPlotType = MCPNA_UIDataHelper.GetAreaPlotType((bool)value);
            return localizer.Convert(AreaPlotType, targetType, parameter, culture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The localizer's result is expected to be a string; a null or empty result falls back
            // to true, meaning Total PNA.
            value = localizer.ConvertBack(value, targetType, parameter, culture);
            string str = (string)value;
            if (String.IsNullOrEmpty(str))
            {
                return true;
            }
            else
            {
                return MCPNA_UIDataHelper.GetIsTotalPNAByAreaPlotType(str);
            }
        }
    }

    public class IsAxisX_TBPBoolConverter : System.Windows.Data.IValueConverter
    {
        public SelectedIsAxisX_TBPItemLocalizer localizer { get; set; }
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // True passes the "TBP" wrapper to the localizer, and false passes the "Carbon Number"
            // wrapper.
            var XAxisString = MCPNA_UIDataHelper.GetXAxisString((bool)value);
            return localizer.Convert(XAxisString, targetType, parameter, culture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            value = localizer.ConvertBack(value, targetType, parameter, culture);
            string str = (string)value;
            // A null or empty string from the localizer defaults to true, meaning the TBP axis.
            if (String.IsNullOrEmpty(str))
            {
                return true;
            }
            else
            {
                return MCPNA_UIDataHelper.GetIsAxisX_TBPByXAxisString(str);
            }
        }
    }

    public class BasisStringConverter : System.Windows.Data.IValueConverter
    {
        public SelectedBasisStringItemLocalizer localizer { get; set; }
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string BasisStringValue = (string)value;
            // A null or empty basis returns the first wrapper, the Mole entry, directly, without
            // passing it through the localizer.
            if (String.IsNullOrEmpty(BasisStringValue))
            {
                ObjectWrapper FirstBasisStringTypeWrapper = MCPNA_UIDataHelper.BasisStringListWrapper.First();
                return FirstBasisStringTypeWrapper;
            }
            else
            {
                // An exact match is looked up in BasisStringList and its index used in
                // BasisStringListWrapper; for example, the Weight resource string gives index 1
                // and the Weight wrapper.
                int index = MCPNA_UIDataHelper.BasisStringList.FindIndex(s => s.Equals(BasisStringValue));
                ObjectWrapper BasisStringTypeWrapper = MCPNA_UIDataHelper.BasisStringListWrapper[index];
                return localizer.Convert(BasisStringTypeWrapper, targetType, parameter, culture);
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            value = localizer.ConvertBack(value, targetType, parameter, culture);
            // Uses as rather than a cast, so a non-string result is treated like an empty one and
            // falls back to the first basis string, the Mole resource text.
            string BasisStringValue = value as string;
            if (String.IsNullOrEmpty(BasisStringValue))
            {
                return MCPNA_UIDataHelper.BasisStringList.First();
                
            }
            else
            {
                return BasisStringValue;
            }
        }
    }
    #endregion
}
