/*
 * Plots the molecule class distribution of one assay as a fixed set of 22 line series, one per
 * class name, with points computed by the assay calculation engine. InitGraph builds the plot; it
 * is reached through RunCommand "Initialize", or through InitPlotGraph using parameters that
 * Restore stored. InitGraph sets ribbon defaults, recreates and formats the series, applies the
 * saved class selection, computes the points and refreshes axes and titles. Afterwards, each
 * change to a ribbon selection property recomputes every series through the application
 * dispatcher. The PNAClasses collection holds one checked flag per class name; it drives series
 * visibility and is written into the SID string.
 */
using BelneLia.TorroRex.Infrastructure;
using BelneLia.TorroRex.Localization;
using BelneLia.TorroRex.UI.Infrastructure;
using BelneLia.TorroRex.Utility;
using BelneLia.Visualisation.Controls.Plot;
using Infrastructure;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Presentation.Commands;
using Unity;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using System.Xml;
using WPFCore;

namespace BelneLia.TorroRex.PlotScreen
{
    /// <summary>
    /// View model for the molecule-distribution plot screen; it builds on the shared plot base
    /// class and exposes the PNAClasses selection through the IPNAClass interface.
    /// </summary>
    public class AFAMMCMolDistResultPlotViewModel : VALVARIAPlotParentViewModel, IPNAClass
    {
        #region fileds

        /// <summary>
        /// Maps each class name to its plot series. Each key is passed unchanged to the engine as
        /// the class to compute, and FormatLineByDefault uses it as the PNAClass name, so the key
        /// ties engine data, visibility and color together.
        /// </summary>
        Dictionary<string, IDataSeries> MolDistDataPoints = new Dictionary<string, IDataSeries>();

        /// <summary>
        /// Backing value for ProperColor; nothing else in this class reads it.
        /// </summary>
        private Color _ProperColor = Colors.BlueViolet;

        /// <summary>
        /// One entry per class name, created on demand by FormatLineByDefault. Each IsChecked flag
        /// decides whether the matching series is visible, and SID saves the names whose flag is
        /// set.
        /// </summary>
        private ObservableCollection<PNAClass> _PNAClasses = new ObservableCollection<PNAClass>();

        /// <summary>
        /// Starts as true. InitGraph only ever sets it to true, and SID writes it out.
        /// </summary>
        private bool _IsMCNodeMode = true;

        #endregion

        #region Constructor

        /// <summary>
        /// The base constructor runs before the body, so the container and event aggregator are
        /// already available when InitBasicGraph styles plotgraph.
        /// </summary>
        public AFAMMCMolDistResultPlotViewModel(IUnityContainer container, IEventAggregator eventAggregator) : base(container, eventAggregator)
        {
            base.Type = "AFAMMCMolDistResultPlotViewModel";

            this.plottype = BelneLia.TorroRex.UI.Infrastructure.PlotType.AFAMMCMolDistResultPlotViewModel;

            // Gives the empty graph its title, boxed axes, default axis titles and colours before
            // any assay is loaded.
            this.InitBasicGraph();
        }

        #endregion

        #region Properties

        /// <summary>
        /// The single assay being plotted. Methods that compute or colour series return early or
        /// fall back to black while it is null, and OutOfDateThisScreen resets it to null.
        /// </summary>
        public IValvariaAssay CurrentAssay { get; private set; }
        IValvariaCalculateAssay _valvariaCalculateAssay = null;

        /// <summary>
        /// Resolves the engine service from the container on first use and caches it. If Container
        /// is null it returns null, and nothing is cached.
        /// </summary>
        IValvariaCalculateAssay ValvariaCalculateAssay
        {
            get
            {
                if (null == _valvariaCalculateAssay && null != Container)
                {
                    _valvariaCalculateAssay = Container.Resolve<IValvariaCalculateAssay>();
                }
                return _valvariaCalculateAssay;
            }
        }

        /// <summary>
        /// The setter only stores a changed value and raises no change notification.
        /// </summary>
        public Color ProperColor
        {
            get
            {
                return _ProperColor;
            }
            set
            {
                if (_ProperColor != value)
                {
                    _ProperColor = value;
                }
            }
        }

        IValvariaUnitTable _valvariaUnitTable = null;

        /// <summary>
        /// Resolves the unit table on first use and caches it. Unlike ValvariaCalculateAssay, it
        /// does not check Container for null first.
        /// </summary>
        public IValvariaUnitTable ValvariaUnitTable
        {
            get
            {
                if (null == _valvariaUnitTable)
                {
                    _valvariaUnitTable = Container.Resolve<IValvariaUnitTable>();
                }

                return _valvariaUnitTable;
            }
        }

        /// <summary>
        /// Assigning a collection, even the same instance, re-applies every checked flag to the
        /// series whose tag name matches and then refreshes titles and axes. The refresh is skipped
        /// entirely when there is no graph or series collection, or when the collection is null or
        /// empty.
        /// </summary>
        public ObservableCollection<PNAClass> PNAClasses
        {
            get
            {
                return _PNAClasses;
            }
            set
            {
                _PNAClasses = value;

                // These early returns happen after the field is stored, so the new collection is
                // kept even when no series are updated.
                if (null == plotgraph)
                    return;

                if (null == plotgraph.DataSeriesCollection)
                    return;

                if (null == _PNAClasses)
                    return;

                if (_PNAClasses.Count == 0)
                    return;

                // Only series tagged by FormatLineByDefault carry a DataseriesTagClass; other
                // series are left untouched.
                foreach (IDataSeries ds in plotgraph.DataSeriesCollection)
                {
                    DataseriesTagClass dtc = ds.Tag as DataseriesTagClass;
                    if (null == dtc)
                        continue;

                    // Matching is by exact, case-sensitive string equality between the class name
                    // and the series tag name.
                    PNAClass pna = _PNAClasses.FirstOrDefault(p => string.Equals(p.Name, dtc.Name));

                    if (null != pna)
                    {
                        ds.Visible = pna.IsChecked;

                        // Keeps each series' legend marker in step with the current legend
                        // setting, the same way IsLegendVisibleOnChange does.
                        if (this.IsLegendVisible)
                        {
                            ds.SetVisualElementVisibility(PlotSeriesVisualElements.ElementLegendEntryMarker, true);
                        }
                        else
                        {
                            ds.SetVisualElementVisibility(PlotSeriesVisualElements.ElementLegendEntryMarker, false);
                        }
                    }
                }

                // Visibility changes affect the data range, so titles and axis limits are
                // recomputed here.
                RefreshAll();
            }
        }

        /// <summary>
        /// Raises a change notification only when the value actually changes.
        /// </summary>
        public bool IsMCNodeMode
        {
            get
            {
                return _IsMCNodeMode;
            }
            set
            {
                if (_IsMCNodeMode != value)
                {
                    _IsMCNodeMode = value;
                    this.OnPropertyChanged("IsMCNodeMode");
                }
            }
        }
        /// <summary>
        /// Localized labels for the data source choices. McSource.Class is also used in the default
        /// y-axis title.
        /// </summary>
        public class McSource
        {
            public static string Class
            {
                get
                {
                    return VALVARIAPlotResource.McSource_Class;
                }
            }

            public static string WholeCrude
            {
                get
                {
                    return VALVARIAPlotResource.McSource_WholeCrude;
                }
            }


        }
        /// <summary>
        /// Localized labels for the x-axis quantities. SetXUnitAndUnits and GetCurrentUnitForX
        /// compare SelectedXType against these strings to decide which unit dimension applies.
        /// </summary>
        public class McXType
        {
            public static string CarbonNumber
            {
                get
                {
                    return VALVARIAPlotResource.McXType_CarbonNumber;
                }
            }
            public static string NormalBoilingPoint
            {
                get
                {
                    return VALVARIAPlotResource.McXType_NormalBoilingPoint;
                }
            }
            public static string StandardLiquidDensity
            {
                get
                {
                    return VALVARIAPlotResource.McXType_StandardLiquidDensity;
                }
            }




        }
        /// <summary>
        /// Localized labels for the y-axis format and basis, plus the literal unit used in the
        /// default y-axis title.
        /// </summary>
        public class McYType
        {
            public class Format
            {
                public static string Differential
                {
                    get
                    {
                        return VALVARIAPlotResource.McYFormat_Differential;
                    }
                }
                public static string Integral
                {
                    get
                    {
                        return VALVARIAPlotResource.McYFormat_Integral;
                    }
                }
            }
            public class Basis
            {
                public static string Mole
                {
                    get
                    {
                        return VALVARIAPlotResource.McYBasis_Mole;
                    }
                }
                public static string Mass
                {
                    get
                    {
                        return VALVARIAPlotResource.McYBasis_Mass;
                    }
                }
                public static string Volume
                {
                    get
                    {
                        return VALVARIAPlotResource.McYBasis_Volume;
                    }
                }



            }
            /// <summary>
            /// DefaultUnit is the literal "%" and is used only by InitBasicGraph.
            /// </summary>
            public class Unit
            {
                public static string DefaultUnit
                {
                    get
                    {
                        return "%";
                    }
                }

            }


        }

        #endregion

        #region private propertied

        private string _selectedSource;

        private string _selectedYFormat;


        private string _selectedXUnit;



        private List<string> _xUnits;


        private bool _isXUnitsEnabled;

        private string _selectedXType;

        /// <summary>
        /// Starts as an empty string, while the other selection fields start as null; BuildRibbon
        /// replaces it.
        /// </summary>
        private string _selectedYBasis = string.Empty;

        private string _selectedYUnit;

        private List<string> _yUnits;



        #endregion

        #region Properties binding to UI

        /// <summary>
        /// Each ribbon selection setter stores the value, raises a notification and queues a full
        /// recompute. Setting several selections in a row, as BuildRibbon does, therefore queues
        /// several recomputes.
        /// </summary>
        public string SelectedSource
        {
            get
            {
                return _selectedSource;
            }
            set
            {
                _selectedSource = value;
                this.OnPropertyChanged("SelectedSource");
                this.UpdatePNAPlotByDispatcher();
            }
        }

        public string SelectedYFormat
        {
            get
            {
                return _selectedYFormat;
            }
            set
            {
                _selectedYFormat = value;
                this.OnPropertyChanged("SelectedYFormat");
                this.UpdatePNAPlotByDispatcher();
            }
        }


        public string SelectedYBasis
        {
            get
            {
                return _selectedYBasis;
            }
            set
            {
                _selectedYBasis = value;
                this.OnPropertyChanged("SelectedYBasis");
                this.UpdatePNAPlotByDispatcher();
            }
        }

        /// <summary>
        /// Also set indirectly by SetXUnitAndUnits, so changing the x type recomputes once for the
        /// unit and once more for the type itself.
        /// </summary>
        public string SelectedXUnit
        {
            get
            {
                return _selectedXUnit;
            }
            set
            {
                _selectedXUnit = value;
                this.OnPropertyChanged("SelectedXUnit");
                this.UpdatePNAPlotByDispatcher();

            }
        }

        /// <summary>
        /// List of units offered for the x axis. It is null while the x type is carbon number.
        /// </summary>
        public List<string> XUnits
        {
            get
            {
                return _xUnits;
            }
            set
            {
                _xUnits = value;
                this.OnPropertyChanged("XUnits");
            }
        }

        /// <summary>
        /// Bound to whether the x-unit picker can be used. It is false only for carbon number.
        /// </summary>
        public bool IsXUnitsEnabled
        {
            get
            {
                return _isXUnitsEnabled;
            }
            set
            {
                _isXUnitsEnabled = value;
                this.OnPropertyChanged("IsXUnitsEnabled");
            }
        }

        /// <summary>
        /// The unit list must be rebuilt before the recompute so that GetCurrentUnitForX finds a
        /// unit that belongs to the new dimension.
        /// </summary>
        public string SelectedXType
        {
            get
            {
                return _selectedXType;
            }
            set
            {
                _selectedXType = value;
                this.OnPropertyChanged("SelectedXType");

                // Runs before UpdatePNAPlotByDispatcher so that the queued recompute sees the new
                // SelectedXUnit.
                this.SetXUnitAndUnits();
                this.UpdatePNAPlotByDispatcher();
            }

        }

        /// <summary>
        /// Chooses the unit list for the current x type: none for carbon number, the "Temperature"
        /// dimension for boiling point, and the "Standard Density" dimension for liquid density.
        /// The first unit in the list is selected. If the x type matches none of the three labels,
        /// units and selection are left as they were.
        /// </summary>
        private void SetXUnitAndUnits()
        {
            // Compares against the localized resource strings, so SelectedXType must hold exactly
            // one of the McXType values to take a branch.
            if (SelectedXType == McXType.CarbonNumber)
            {
                XUnits = null;
                SelectedXUnit = null;
                IsXUnitsEnabled = false;
            }
            else if (SelectedXType == McXType.NormalBoilingPoint)
            {
                // FindUnits returns an empty list, never null, when the dimension is missing, so
                // the Count check below is always safe.
                XUnits = FindUnits("Temperature");
                if (XUnits.Count > 0)
                {
                    SelectedXUnit = XUnits.FirstOrDefault();
                }
                else
                {
                    SelectedXUnit = null;
                }
                IsXUnitsEnabled = true;

            }
            else if (SelectedXType == McXType.StandardLiquidDensity)
            {
                XUnits = FindUnits("Standard Density");
                if (XUnits.Count > 0)
                {
                    SelectedXUnit = XUnits.FirstOrDefault();
                }
                else
                {
                    SelectedXUnit = null;
                }
                IsXUnitsEnabled = true;
            }
        }


        /// <summary>
        /// Passed unchanged to the engine as the y unit basis and shown in the y-axis title.
        /// </summary>
        public string SelectedYUnit
        {
            get
            {
                return _selectedYUnit;
            }
            set
            {
                _selectedYUnit = value;
                this.OnPropertyChanged("SelectedYUnit");
                this.UpdatePNAPlotByDispatcher();

            }

        }



        /// <summary>
        /// Filled by SetYUnitAndUnits from the "Percent" dimension.
        /// </summary>
        public List<string> YUnits
        {
            get
            {
                return _yUnits;
            }
            set
            {
                _yUnits = value;
                this.OnPropertyChanged("YUnits");
            }
        }

        #endregion

        /// <summary>
        /// Collects the unit names of the named dimension in the table's order. It returns an empty
        /// list when the dimension or its value list is missing.
        /// </summary>
        private List<string> FindUnits(string unitDimensionName)

        {
            List<string> units = new List<string>();
            IValvariaUnitDimension dimension = ValvariaUnitTable.FindDimension(unitDimensionName);
            if (dimension != null && dimension.Values != null)
            {
                dimension.Values.ToList().ForEach(x => { units.Add(x.Name); });
            }
            return units;
        }

        /// <summary>
        /// Loads the "Percent" units into YUnits. If the list is non-empty, the first unit becomes
        /// SelectedYUnit and queues a recompute; if it is empty, the previous SelectedYUnit is
        /// kept.
        /// </summary>
        private void SetYUnitAndUnits()
        {

            List<string> curves = FindUnits("Percent");

            YUnits = curves;
            if (YUnits.Count > 0)
            {
                SelectedYUnit = YUnits.FirstOrDefault();
            }

        }

        #region Plot refresh commands

        /// <summary>
        /// Opens the class-selection dialog. It is enabled only once the graph holds at least one
        /// series.
        /// </summary>
        public ICommand SelectPNAClassCommand { get; private set; }

        /// <summary>
        /// The dialog is modal, owned by the main window, and bound directly to this view model, so
        /// it works on the same PNAClasses instance.
        /// </summary>
        private void ExecuteSelectPNAClassCommand(object args)
        {
            VALVARIASelectPNAClassDialog selectPNAClassesDialog = new VALVARIASelectPNAClassDialog() { Owner = System.Windows.Application.Current.MainWindow };
            selectPNAClassesDialog.DataContext = this;

            selectPNAClassesDialog.ShowDialog();
        }

        /// <summary>
        /// Returns false while no series exist, which is the state before InitGraph or after
        /// OutOfDateThisScreen clears the graph.
        /// </summary>
        private bool CanExecuteSelectPNAClassCommand(object args)
        {
            if (null == plotgraph)
                return false;

            if (null == plotgraph.DataSeriesCollection)
                return false;

            if (plotgraph.DataSeriesCollection.Count == 0)
                return false;

            return true;
        }

        /// <summary>
        /// Asks WPF to re-query this command and three base commands after the series collection
        /// changes. Each command must be a DelegateCommand&lt;object&gt;, or the cast yields null
        /// and the call throws.
        /// </summary>
        private void RaiseCanExecuteCommand()
        {
            (SelectPNAClassCommand as DelegateCommand<object>).RaiseCanExecuteChanged();
            (SelectAssayCommand as DelegateCommand<object>).RaiseCanExecuteChanged();
            (this.AddTextCommand as DelegateCommand<object>).RaiseCanExecuteChanged();
            (this.EditLegendCommand as DelegateCommand<object>).RaiseCanExecuteChanged();
        }

        /// <summary>
        /// The base commands are created first; this class then adds its own class-selection
        /// command.
        /// </summary>
        protected override void InitializeCommand()
        {
            base.InitializeCommand();
            this.SelectPNAClassCommand = new DelegateCommand<object>(this.ExecuteSelectPNAClassCommand, this.CanExecuteSelectPNAClassCommand);

        }

        #endregion

        /// <summary>
        /// Called from the constructor. It sets the default title, boxed linear axes and the shared
        /// colour scheme, so the plot looks finished even before data arrives.
        /// </summary>
        private void InitBasicGraph()
        {
            Graph graph = this.plotgraph;

            graph.Title = VALVARIAPlotResource.PlotGraphTitleMoleculeDistribution;
            graph.AxesStyle = PlotAxesStyle.AxesStyleBoxed;

            IGraphAxis axisX = graph.Axes.GetAxis(PlotAxisID.AxisA1);
            // The default x title is carbon number, without a unit, matching the x type that
            // BuildRibbon selects first.
            axisX.Title = McXType.CarbonNumber;
            axisX.Scaling = PlotAxisScaling.AxisScalingLinear;
            axisX.AxisAnnotator = new LinearAxisAnnotator();
            axisX.SetVisualElementVisibility(PlotAxisVisualElements.ElementMinorGridLines, true);
            axisX.SetVisualElementVisibility(PlotAxisVisualElements.ElementFrame, true);

            axisX.SetVisualElementColour(PlotAxisVisualElements.ElementFrame, PlotPredefinedValues.ColorEdge);
            axisX.SetVisualElementColour(PlotAxisVisualElements.ElementLabelGlyphs, PlotPredefinedValues.ColorLabels);
            axisX.SetVisualElementColour(PlotAxisVisualElements.ElementMajorGridLines, PlotPredefinedValues.ColorMajorGridLines);
            axisX.SetVisualElementColour(PlotAxisVisualElements.ElementMajorTicks, PlotPredefinedValues.ColorMajorTicks);
            axisX.SetVisualElementColour(PlotAxisVisualElements.ElementMinorGridLines, PlotPredefinedValues.ColorMinorGridLines);
            axisX.SetVisualElementColour(PlotAxisVisualElements.ElementMinorTicks, PlotPredefinedValues.ColorMinorTicks);
            axisX.SetVisualElementColour(PlotAxisVisualElements.ElementTitleGlyphs, PlotPredefinedValues.ColorTitle);

            IGraphAxis axisY = graph.Axes.GetAxis(PlotAxisID.AxisA2);
            // Formats PlotGraphYTitle with basis, unit and source in that order, the same argument
            // order RefreshAll uses later.
            axisY.Title = string.Format(VALVARIAPlotResource.PlotGraphYTitle, McYType.Basis.Mole, McYType.Unit.DefaultUnit, McSource.Class);
            axisY.Scaling = PlotAxisScaling.AxisScalingLinear;
            axisY.AxisAnnotator = new LinearAxisAnnotator();
            axisY.SetVisualElementVisibility(PlotAxisVisualElements.ElementFrame, true);

            axisY.SetVisualElementColour(PlotAxisVisualElements.ElementFrame, PlotPredefinedValues.ColorEdge);
            axisY.SetVisualElementColour(PlotAxisVisualElements.ElementLabelGlyphs, PlotPredefinedValues.ColorLabels);
            axisY.SetVisualElementColour(PlotAxisVisualElements.ElementMajorGridLines, PlotPredefinedValues.ColorMajorGridLines);
            axisY.SetVisualElementColour(PlotAxisVisualElements.ElementMajorTicks, PlotPredefinedValues.ColorMajorTicks);
            axisY.SetVisualElementColour(PlotAxisVisualElements.ElementMinorGridLines, PlotPredefinedValues.ColorMinorGridLines);
            axisY.SetVisualElementColour(PlotAxisVisualElements.ElementMinorTicks, PlotPredefinedValues.ColorMinorTicks);
            axisY.SetVisualElementColour(PlotAxisVisualElements.ElementTitleGlyphs, PlotPredefinedValues.ColorTitle);
        }

        /// <summary>
        /// Applies a saved or passed-in class selection. Each class is checked exactly when some
        /// segment has the same ClassName, and the matching series visibility follows. With a null
        /// or empty list, every flag is kept as FormatLineByDefault left it. For example, a list
        /// holding only "Phenols [O1]" leaves only that series visible.
        /// </summary>
        private void SetUnselectedSegmentsUnchecked(List<MCSegmentObject> selectedMcSegments)
        {
            if (null != selectedMcSegments && selectedMcSegments.Count > 0)
            {


                // Class names found in the segment list but with no PNAClass entry are ignored.
                foreach (PNAClass pna in this.PNAClasses)
                {
                    MCSegmentObject mcSegment = selectedMcSegments.FirstOrDefault(x => x.ClassName == pna.Name);

                    if (mcSegment != null)
                        pna.IsChecked = true;
                    else
                        pna.IsChecked = false;
                }


                // Unlike the PNAClasses setter, this loop does not refresh the plot; InitGraph
                // refreshes right afterwards through UpdatePNAPlot.
                foreach (IDataSeries ds in this.plotgraph.DataSeriesCollection)
                {
                    DataseriesTagClass dtc = ds.Tag as DataseriesTagClass;
                    if (null == dtc)
                        continue;

                    PNAClass pna = this.PNAClasses.FirstOrDefault(p => string.Equals(p.Name, dtc.Name));

                    if (null != pna)
                    {
                        ds.Visible = pna.IsChecked;
                    }
                }






            }
        }

        #region MC Class Distribution

        /// <summary>
        /// Tag attached to each class series. It carries the assay, the class name used to match
        /// PNAClasses, and the colour key that the LegendList setter uses to persist colour
        /// changes.
        /// </summary>
        private class DataseriesTagClass
        {
            private string _Name;
            private int _SeriesType;
            private IValvariaAssay _Assay;

            /// <summary>
            /// Null when the series was formatted without an assay; in that case legend colour
            /// edits are not persisted.
            /// </summary>
            public ParamForColorsAutoAssigned colorparam;

            /// <summary>
            /// FormatLineByDefault always passes 0 as the series type.
            /// </summary>
            public DataseriesTagClass(IValvariaAssay assay, string seriesName, int seriesType)
            {
                _Assay = assay;
                _Name = seriesName;
                _SeriesType = seriesType;
            }

            public string Name
            {
                get
                {
                    return _Name;
                }
            }

            public int SeriesType
            {
                get
                {
                    return _SeriesType;
                }
            }

            public IValvariaAssay Assay
            {
                get
                {
                    return _Assay;
                }
            }
        }

        /// <summary>
        /// Rebuilds the class-to-series map with 22 fixed class names, each with a new series from
        /// plotgraph.
        /// </summary>
        private void CreateMCClassDistributionDataSeries()
        {
            // Dictionary.Add throws on a duplicate key, so the map must be emptied before a repeat
            // InitGraph adds the same names again.
            MolDistDataPoints.Clear();

            // Each key is sent verbatim to the engine and passed through AFAMMCClassNameUtility
            // for display, so the strings must match what both expect.
            MolDistDataPoints.Add("Paraffins [HC]", plotgraph.NewDataSeries());
            MolDistDataPoints.Add("Naphthenes [HC]", plotgraph.NewDataSeries());
            MolDistDataPoints.Add("Aromatics [HC]", plotgraph.NewDataSeries());
            MolDistDataPoints.Add("Olefins [HC]", plotgraph.NewDataSeries());

            MolDistDataPoints.Add("Mercaptans [S1]", plotgraph.NewDataSeries());
            MolDistDataPoints.Add("Thiophene/Sulfide [S1]", plotgraph.NewDataSeries());
            MolDistDataPoints.Add("Thiophene/Sulfide [S2]", plotgraph.NewDataSeries());
            MolDistDataPoints.Add("Sulfoxide [SOx]", plotgraph.NewDataSeries());
            MolDistDataPoints.Add("Sulfur/Oxygen [SOx]", plotgraph.NewDataSeries());

            MolDistDataPoints.Add("Neutral Nitrogen [N1]", plotgraph.NewDataSeries());
            MolDistDataPoints.Add("Neutral Nitrogen [N2]", plotgraph.NewDataSeries());
            MolDistDataPoints.Add("Neutral Nitrogen/Sulfur [N1S1]", plotgraph.NewDataSeries());
            MolDistDataPoints.Add("Neutral Nitrogen/Oxygen [N1Ox]", plotgraph.NewDataSeries());


            MolDistDataPoints.Add("Basic Nitrogen [N1]", plotgraph.NewDataSeries());
            MolDistDataPoints.Add("Basic Nitrogen [N2]", plotgraph.NewDataSeries());
            MolDistDataPoints.Add("Basic Nitrogen/Sulfur [N1S1]", plotgraph.NewDataSeries());
            MolDistDataPoints.Add("Basic Nitrogen/Oxygen [N1Ox]", plotgraph.NewDataSeries());

            MolDistDataPoints.Add("Phenols [O1]", plotgraph.NewDataSeries());
            MolDistDataPoints.Add("Paraffinic Acids [O2]", plotgraph.NewDataSeries());
            MolDistDataPoints.Add("Aromatic Acids [O2]", plotgraph.NewDataSeries());

            MolDistDataPoints.Add("Nickel Porphyrins [Ni]", plotgraph.NewDataSeries());
            MolDistDataPoints.Add("Vanadium Porphyrins [VO]", plotgraph.NewDataSeries());
        }

        /// <summary>
        /// Replaces the points of one series with the engine result. Null or empty data returns
        /// before clearing, so a class with no result keeps whatever points it had from the
        /// previous computation.
        /// </summary>
        private static void AddEngineResultToDataSeries(List<Point> data, IDataSeries dataSeries)
        {
            if (null == dataSeries)
                return;

            // This check runs before the store is cleared, which is what preserves the old points.
            if (null == data || data.Count == 0)
                return;

            IPlotDataStore ds = dataSeries.DataSource as IPlotDataStore;
            ds.Clear();

            if (null != ds && null != data)
            {
                foreach (Point p in data)
                {
                    // The fourth argument is true only for the first point and false for the rest.
                    // For example, three points are added as true, false, false.
                    if (ds.Count == 0)
                    {
                        ds.AddPoint(p.X, p.Y, string.Empty, true);
                    }
                    else
                    {
                        ds.AddPoint(p.X, p.Y, string.Empty, false);
                    }
                }
            }
        }


        /// <summary>
        /// Looks up a unit by name within a dimension. It returns null when the dimension, its
        /// values or a matching name is missing.
        /// </summary>
        private IValvariaUnitValue GetUnitByDementionAndUnitName(string demention, string unit)
        {
            IValvariaUnitDimension valvariaUnitDimension = ValvariaUnitTable.FindDimension(demention);
            if (valvariaUnitDimension != null && valvariaUnitDimension.Values != null)
            {
                // Matching is by exact, case-sensitive name equality.
                return valvariaUnitDimension.Values.FirstOrDefault(v => v.Name == unit);
            }
            return null;
        }

        /// <summary>
        /// Returns the engine unit for the current x selection. Carbon number and any unrecognised
        /// x type get null, meaning no unit is applied.
        /// </summary>
        private IValvariaUnitValue GetCurrentUnitForX()
        {
            if (this.SelectedXType == McXType.CarbonNumber)
            {
                return null;
            }
            else if (this.SelectedXType == McXType.NormalBoilingPoint)
            {
                return GetUnitByDementionAndUnitName("Temperature", this.SelectedXUnit);
            }
            else if (this.SelectedXType == McXType.StandardLiquidDensity)
            {
                return GetUnitByDementionAndUnitName("Standard Density", this.SelectedXUnit);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Recomputes every class series for CurrentAssay from the current ribbon selections, with
        /// one engine call per class name. It does nothing while no assay is set.
        /// </summary>
        public void UpdatePNADataSeries()
        {
            if (null == CurrentAssay)
                return;

            // The helper methods translate the localized ribbon strings into engine arguments.
            IValvariaPropertyInstance valvariaPropertyInstance = VALVARIAMcMolDistPlotHelper.GetEngineXType(this.CurrentAssay, this.SelectedXType);
            // One property instance is shared by all 22 engine calls, so its unit is set once here
            // before the loop.
            valvariaPropertyInstance.UnitValue = GetCurrentUnitForX();
            string byBasis = VALVARIAMcMolDistPlotHelper.GetEngineYBasis(this.SelectedYBasis);
            string unitBasis = this.SelectedYUnit;
            bool byDifferential = VALVARIAMcMolDistPlotHelper.GetEngineYFormat(this.SelectedYFormat);
            bool wholeCurve = VALVARIAMcMolDistPlotHelper.GetEngineSource(this.SelectedSource);

            // Recalculates all 22 classes, including hidden ones, so toggling visibility later
            // needs no recompute.
            foreach (KeyValuePair<string, IDataSeries> kvp in this.MolDistDataPoints)
            {
                // The final argument is fixed to false for every class.
                List<Point> pzesult = this.ValvariaCalculateAssay.MCPlotMoleculeClass(this.CurrentAssay, kvp.Key, valvariaPropertyInstance,
                    byBasis, unitBasis, byDifferential, wholeCurve, false);
                AddEngineResultToDataSeries(pzesult, kvp.Value);
            }
        }

        /// <summary>
        /// Applies default styling, tag, colour and visibility to every class series.
        /// </summary>
        private void FormatPNADataSeries()
        {
            foreach (KeyValuePair<string, IDataSeries> kvp in this.MolDistDataPoints)
            {
                FormatLineByDefault(kvp.Key, kvp.Value);
            }
        }

        /// <summary>
        /// Looks up the colour stored for this assay and class under the clac series type. It
        /// returns black when no assay is set.
        /// </summary>
        private Color GetColorByClassName(string classname)
        {
            if (null == CurrentAssay)
                return Color.FromRgb(0, 0, 0);
            // Uses the same key, assay uuid, DataSeriesType.clac and class name, that the
            // LegendList setter writes through UpdateProperColor4DataSeries, so edited colours
            // come back on rebuild.
            Color resultcolor = base.GetProperColor4DataSeries(CurrentAssay.uuid, DataSeriesType.clac, classname);
            return resultcolor;
        }

        /// <summary>
        /// Gives one class series a 1.0-wide single line with no symbols, a display label, its
        /// stored colour and a tag. Visibility comes from the matching PNAClass entry; a new entry
        /// is created, checked, when the name is seen for the first time.
        /// </summary>
        private void FormatLineByDefault(string name, IDataSeries series)
        {
            if (null == series)
                return;

            series.LineStyle = LineStyle.LineStyleSingle;
            series.SymbolStyle = SymbolStyle.SymbolNone;
            series.LineWidth = 1.0;

            // The label shows the display form of the class name, while the tag and dictionary
            // keep the raw name.
            string classnameforshow = AFAMMCClassNameUtility.GetDisplayStringByClass(name);
            series.Label = classnameforshow;

            series.LineColour = GetColorByClassName(name);
            series.SymbolColour = series.LineColour;

            (series.DataSource as IPlotDataStore).DataSourceType = PlotDataSourceType.DataSourceMassFlow;

            // The tag is rebuilt on each call, so the colour key always reflects the current
            // assay.
            DataseriesTagClass dtc = new DataseriesTagClass(this.CurrentAssay, name, 0);

            // Without an assay there is no uuid to key the colour on, so legend colour edits are
            // not saved.
            if (null != CurrentAssay)
            {
                ParamForColorsAutoAssigned colorparam = new ParamForColorsAutoAssigned();
                colorparam.dst = DataSeriesType.clac;
                colorparam.para = name;
                colorparam.uuid = CurrentAssay.uuid;
                dtc.colorparam = colorparam;
            }
            else
            {
                dtc.colorparam = null;
            }
            series.Tag = dtc;

            // An existing entry keeps the user's choice across rebuilds such as a gravity change.
            if (this._PNAClasses.Count(p => p.Name == name) > 0)
            {
                series.Visible = this._PNAClasses.FirstOrDefault(p => p.Name == name).IsChecked;
            }
            else
            {
                // New names start checked and visible; SetUnselectedSegmentsUnchecked can uncheck
                // them afterwards.
                PNAClass pna = new PNAClass();
                pna.Name = name;

                pna.IsChecked = true;

                this._PNAClasses.Add(pna);

                series.Visible = true;
            }
        }
        #endregion

        #region implementing interface function

        /// <summary>
        /// Loads the first assay in the list from the current case and rebuilds the whole plot in a
        /// fixed order: ribbon defaults, series creation, styling, selection, computation and
        /// command refresh. Any exception ends the build silently, and the previous cursor is
        /// restored in the finally block.
        /// </summary>
        public void InitGraph(List<Guid> AssayUuidList, bool isCreatedFromMCResultNode = false, List<MCSegmentObject> selectedMcSegments = null)
        {
            // The wait cursor is shown for the whole rebuild, which makes 22 engine calls.
            Cursor OldCursor = Mouse.OverrideCursor;
            Mouse.OverrideCursor = Cursors.Wait;
            try
            {
                var documet = Container.Resolve<IValvariaDocument>();
                IValvariaCase theCase = documet.GetCurrentCase();
                // Only the first uuid is used. An empty list, or a uuid with no matching assay in
                // the case, throws here and the build stops inside the catch.
                Guid AssayUUid = AssayUuidList.First();
                IValvariaAssay CurrentAssay = theCase.Assays.First(a => (a.uuid == AssayUUid));
                if (null == CurrentAssay)
                {
                    return;
                }

                // A false argument leaves IsMCNodeMode at its current value.
                if (isCreatedFromMCResultNode)
                {
                    this.IsMCNodeMode = true;
                }

                // Chooses the default source from the creation mode, then sets the x type, y
                // format, basis and unit. Each of these setters queues a recompute.
                this.BuildRibbon(isCreatedFromMCResultNode);

                // The property is assigned from the local of the same name only after BuildRibbon
                // has run.
                this.CurrentAssay = CurrentAssay;

                this.SetDataObject(this.CurrentAssay);

                // An unnamed assay gets the generic title; a named one gets it inserted into the
                // formatted title.
                if (string.IsNullOrEmpty(this.CurrentAssay.Name))
                {
                    plotgraph.Title = VALVARIAPlotResource.PlotGraphTitleMoleculeDistribution;
                }
                else
                {
                    plotgraph.Title = string.Format(VALVARIAPlotResource.PlotGraphTitleMoleculeDistributionOf, this.CurrentAssay.Name);
                }

                // Old series are removed before new ones are built, so a second InitGraph (for
                // example after a gravity change) rebuilds the plot instead of adding duplicates.
                plotgraph.DataSeriesCollection.Clear();
                this.CreateMCClassDistributionDataSeries();

                // Must follow series creation and come before the segment selection, because it
                // creates the PNAClasses entries that the selection then unchecks.
                this.FormatPNADataSeries();

                // A null list passed in from InitPlotGraph leaves every class checked.
                this.SetUnselectedSegmentsUnchecked(selectedMcSegments);

                // Computes the points and then recomputes titles and axis ranges from the new
                // data.
                this.UpdatePNAPlot();

                // Series now exist, so the class-selection command can become enabled.
                this.RaiseCanExecuteCommand();
            }
            catch (Exception)
            {
            }
            finally
            {
                // Restored even when the build failed or returned early.
                Mouse.OverrideCursor = OldCursor;
            }
        }

        #endregion

        #region handle the global unit changed
        /// <summary>
        /// Forces linear scaling on both axes, refreshes, and copies the resulting data ranges into
        /// the base xmin, xmax, ymin and ymax values. A range whose ends differ by less than TOL is
        /// widened by TenTimesTOL*100 on each side, so a flat series does not produce a zero-height
        /// axis.
        /// </summary>
        private void UpdateAxesScaling()
        {
            IGraphAxis xAxis = plotgraph.Axes.GetAxis(PlotAxisID.AxisA1);
            xAxis.Scaling = PlotAxisScaling.AxisScalingLinear;
            IGraphAxis yAxis = plotgraph.Axes.GetAxis(PlotAxisID.AxisA2);
            yAxis.Scaling = PlotAxisScaling.AxisScalingLinear;

            // The refresh must come first so that DataRange reflects the current points before it
            // is read.
            this.PlotRefresh();

            // An invalid minimum means no data; in that case the stored limits are left as they
            // were.
            if (xAxis.DataRange.Minimum.Valid)
            {
                double xTol = 0;
                // For example, a range from 5 to 5 differs by 0, which is below TOL, so the
                // minimum becomes 5 minus the padding and the maximum 5 plus it.
                if (System.Math.Abs(xAxis.DataRange.Minimum.Value - xAxis.DataRange.Maximum.Value) < VALVARIAPreDefineValue.TOL)
                {
                    xTol = VALVARIAPreDefineValue.TenTimesTOL * 100;
                }
                xmin = VALVARIAPlotAxisScaleViewModel.FormatDouble(xAxis.DataRange.Minimum.Value - xTol);
                xmax = VALVARIAPlotAxisScaleViewModel.FormatDouble(xAxis.DataRange.Maximum.Value + xTol);
            }
            if (yAxis.DataRange.Minimum.Valid)
            {
                double yTol = 0;
                if (System.Math.Abs(yAxis.DataRange.Minimum.Value - yAxis.DataRange.Maximum.Value) < VALVARIAPreDefineValue.TOL)
                {
                    yTol = VALVARIAPreDefineValue.TenTimesTOL * 100;
                }
                ymin = VALVARIAPlotAxisScaleViewModel.FormatDouble(yAxis.DataRange.Minimum.Value - yTol);
                // The y maximum uses the PositiveDigs formatter, unlike the other three limits.
                ymax = VALVARIAPlotAxisScaleViewModel.FormatDoublePositiveDigs(yAxis.DataRange.Maximum.Value + yTol);
            }
        }
        #endregion

        #region handle the changing event

        /// <summary>
        /// Reacts to assay changes only while an assay is loaded. A null AssaysID counts as
        /// affecting every assay.
        /// </summary>
        protected override void VALVARIAAssayChangeEventHandler(VALVARIAAssayChangeEventArgs args)
        {
            // This check runs before the base handler, so the base does not see events once the
            // screen has no assay.
            if (null == this.CurrentAssay)
                return;

            base.VALVARIAAssayChangeEventHandler(args);

            if (this.CurrentAssay != null && (args.AssaysID == null || args.AssaysID.Contains(this.CurrentAssay.uuid)))
            {

                switch (args.ChangedType)
                {
                    // Removing the assay closes this screen by publishing a close request with its
                    // pane name.
                    case VALVARIAAssayChangedType.Removed:
                        {
                            VALVARIACloseScreensEventArgs argsClose = new VALVARIACloseScreensEventArgs();
                            // The pane name is the screen key followed by ScreenIndex, made legal
                            // by MakeLegalPaneName, so it has to match the name used when the
                            // screen was opened.
                            argsClose.PaneNames.Add(VALVARIABasicViewModel.MakeLegalPaneName(
                                BelneLia.TorroRex.UI.Infrastructure.VALVARIAScreenFactoryKeys.AFAMMCMolDistResultPlotScreen+ ScreenIndex.ToString()));
                            this.EventAggregator.GetEvent<VALVARIACloseScreensEvent>().Publish(argsClose);
                            break;
                        }
                    // The screen is also marked dirty so that the rebuilt state counts as a
                    // change.
                    case VALVARIAAssayChangedType.GravityChanged:
                        {
                            // Rebuilding calls InitGraph again, which recreates all class series.
                            InitPlotGraph();
                            IsDirty = true;
                            break;
                        }
                }

            }
        }
        #endregion



        /// <summary>
        /// Applies a curve display mode to one series: 0 shows a line with diamond symbols, 1 a
        /// line only, and 2 symbols only. Any other index changes nothing but still refreshes the
        /// plot.
        /// </summary>
        private void UpdateDataSeriesFormat(int index, IDataSeries dataSeries)
        {
            if (null == dataSeries)
                return;

            IPlotDataStore dataStore = dataSeries.DataSource as IPlotDataStore;

            // Each point's HideSymbol flag is set too, so per-point symbols agree with the series
            // symbol style.
            if (index == 0)
            {
                dataSeries.LineStyle = LineStyle.LineStyleSingle;
                dataSeries.SymbolStyle = SymbolStyle.SymbolDiamond;

                dataStore.ToList().ForEach((p) => p.HideSymbol = false);
            }

            if (index == 1)
            {
                dataSeries.LineStyle = LineStyle.LineStyleSingle;
                dataSeries.SymbolStyle = SymbolStyle.SymbolNone;

                dataStore.ToList().ForEach((p) => p.HideSymbol = true);
            }

            if (index == 2)
            {
                dataSeries.LineStyle = LineStyle.LineStyleNone;
                dataSeries.SymbolStyle = SymbolStyle.SymbolDiamond;

                dataStore.ToList().ForEach((p) => p.HideSymbol = false);
            }

            // Refreshes after each series, so one mode change causes 22 refreshes.
            this.PlotRefresh();
        }

        /// <summary>
        /// Applies the chosen curve display mode to every class series.
        /// </summary>
        protected override void CurveDisplayTypeSelectedIndexOnChange(int index)
        {
            foreach (KeyValuePair<string, IDataSeries> kvp in this.MolDistDataPoints)
            {
                this.UpdateDataSeriesFormat(index, kvp.Value);
            }
        }


        #region Overrride  base functions

        /// <summary>
        /// The getter returns one legend entry per visible series, in series-collection order.
        /// Hidden classes do not appear.
        /// </summary>
        public override List<PlotLegend> LegendList
        {
            get
            {
                List<PlotLegend> LegendList = new List<PlotLegend>();

                // Reads the graph's series collection rather than MolDistDataPoints, so any other
                // series in the graph are listed too.
                foreach (IDataSeries ds in plotgraph.DataSeriesCollection)
                {
                    if (ds.Visible)
                    {
                        PlotLegend objPlotLegend = new PlotLegend()
                        {
                            LegendDataSeries = ds as DataSeries,
                            LegendText = ds.Label,
                            PlotColor = ds.LineColour,                            
                            LineWidth = ds.LineWidth
                        };
                        LegendList.Add(objPlotLegend);
                    }
                }
                return LegendList;
            }

            // Writes edited labels and colours back to the series. For class series with a colour
            // key, it also stores the colour so GetColorByClassName returns it after a rebuild.
            set
            {


                foreach (PlotLegend legend in value)
                {
                    legend.LegendDataSeries.Label = legend.LegendText;
                    legend.LegendDataSeries.LineColour = legend.PlotColor;
                    legend.LegendDataSeries.SymbolColour = legend.PlotColor;
                    // Series whose tag is not a DataseriesTagClass, or whose tag has no colour
                    // key, only have their colour changed in place.
                    if (legend.LegendDataSeries.Tag is DataseriesTagClass &&
                        (legend.LegendDataSeries.Tag as DataseriesTagClass).colorparam != null)
                    {
                        ParamForColorsAutoAssigned param = (legend.LegendDataSeries.Tag as DataseriesTagClass).colorparam;
                        this.UpdateProperColor4DataSeries(legend.PlotColor, param.uuid, param.dst, param.para);
                    }
                }
            }
        }

        /// <summary>
        /// Left empty, and the base handler is not called, so a global unit-set change does not
        /// alter this plot.
        /// </summary>
        protected override void VALVARIAGlobalUnitSetChangedEventHandler(VALVARIAGlobalUnitSetChangedEventArgs args)
        {

        }

        /// <summary>
        /// Serialises the screen state as XML: the assay id, the IsMCNodeMode value and one Segment
        /// element for each checked class. Restore reads this shape.
        /// </summary>
        public override string SID
        {
            get
            {
                VALVARIAXmlDataHelper valvariaXmlDataHelper = new VALVARIAXmlDataHelper();
                XmlElement sidElement = valvariaXmlDataHelper.CreateElement("Plot");
                sidElement.SetAttribute("Type", "AFAMMCMolDistResultPlotViewModel");
                XmlElement assaysElement = valvariaXmlDataHelper.CreateElement("Assays");


                if (null != this.CurrentAssay)
                {
                    XmlElement assayElement = valvariaXmlDataHelper.CreateElement("Assay");
                    assayElement.SetAttribute("Id", CurrentAssay.uuid.ToString());
                    assaysElement.AppendChild(assayElement);
                }


                sidElement.AppendChild(assaysElement);

                // bool.ToString writes "True" or "False".
                XmlElement IsMCNodeModeElement = valvariaXmlDataHelper.CreateElement("IsMCNodeMode");
                IsMCNodeModeElement.SetAttribute("Value", this.IsMCNodeMode.ToString());
                sidElement.AppendChild(IsMCNodeModeElement);

                // Only checked classes are saved. On restore, these become the segment list that
                // SetUnselectedSegmentsUnchecked uses to uncheck every other class.
                XmlElement segmentsElement = valvariaXmlDataHelper.CreateElement("Segments");
                foreach (var item in this.PNAClasses)
                {
                    if (item.IsChecked)
                    {
                        XmlElement segmentElement = valvariaXmlDataHelper.CreateElement("Segment");
                        segmentElement.SetAttribute("ClassName", item.Name);
                        segmentsElement.AppendChild(segmentElement);
                    }
                }

                sidElement.AppendChild(segmentsElement);

                // Returns the XML text of the Plot element, with the Type attribute and the three
                // child groups.
                return sidElement.OuterXml;
            }
        }

        /// <summary>
        /// Parses the first SID string and stores the assay ids, mode and segment list in
        /// InitGraphParameters. It does not build the plot; InitPlotGraph does that later using the
        /// stored values.
        /// </summary>
        public override void Restore(string[] sid)
        {
            List<Guid> AssayListGuid = new List<Guid>();

            // An empty array leaves InitGraphParameters unchanged.
            if (sid.Count() > 0)
            {
                IValvariaDocument theDocument = _container.Resolve<IValvariaDocument>();
                string sidString = sid[0];
                VALVARIAXmlDataHelper valvariaXmlDataHelper = new VALVARIAXmlDataHelper();
                XmlElement xmlElement = valvariaXmlDataHelper.ParseElement(sidString);

                if (null != xmlElement && xmlElement.HasChildNodes == true)
                {
                    foreach (XmlNode xmlNode in xmlElement.ChildNodes)
                    {
                        // Ids that do not parse as Guid are skipped. Only the first Assays element
                        // is read, because the loop breaks after it.
                        if (string.Equals(xmlNode.Name, "Assays"))
                        {
                            foreach (XmlNode assayNode in xmlNode.ChildNodes)
                            {
                                if (string.Equals(assayNode.Name, "Assay"))
                                {
                                    Guid assayguid;
                                    if (Guid.TryParse(valvariaXmlDataHelper.GetAttributesValue(assayNode, "Id"), out assayguid))
                                    {
                                        AssayListGuid.Add(assayguid);
                                    }
                                }
                            }
                            break;
                        }
                    }


                    XmlNode IsMCNodeModeNode = valvariaXmlDataHelper.GetSubNodeByName(xmlElement, "IsMCNodeMode");
                    bool IsMCNodeMode;
                    if (!bool.TryParse(valvariaXmlDataHelper.GetAttributesValue(xmlElement, "Value"), out IsMCNodeMode))
                    {
                        IsMCNodeMode = true;
                    }
                    else
                    {
                        IsMCNodeMode = !IsMCNodeMode;
                    }

                    // Every child node of Segments becomes a segment, whatever its element name,
                    // taking its ClassName attribute.
                    List<MCSegmentObject> selectedMcSegments = new List<MCSegmentObject>();
                    XmlNode segmentsNode = valvariaXmlDataHelper.GetSubNodeByName(xmlElement, "Segments");
                    if (null != segmentsNode)
                    {
                        foreach (XmlNode segmentNode in segmentsNode)
                        {
                            MCSegmentObject newMcSegment = new MCSegmentObject();

                            newMcSegment.ClassName = valvariaXmlDataHelper.GetAttributesValue(segmentNode, "ClassName");

                            selectedMcSegments.Add(newMcSegment);
                        }
                    }
                    // These stored values are read back in InitPlotGraph.
                    InitGraphParameters.AssayUuidList = AssayListGuid;
                    InitGraphParameters.IsMCNodeMode = IsMCNodeMode;
                    InitGraphParameters.selectedMcSegments = selectedMcSegments;
                }
            }
        }

        /// <summary>
        /// Lets the base prepare the graph, then rebuilds from the parameters that Restore or
        /// RunCommand stored.
        /// </summary>
        public override void InitPlotGraph()
        {
            base.InitPlotGraph();
            // The stored IsMCNodeMode is passed as the creation-mode flag, which decides in
            // BuildRibbon whether the last or the first source is selected.
            this.InitGraph(InitGraphParameters.AssayUuidList, InitGraphParameters.IsMCNodeMode,
                InitGraphParameters.selectedMcSegments);
        }

        /// <summary>
        /// Shows or hides the legend marker of every series before the base reacts to the change.
        /// </summary>
        protected override void IsLegendVisibleOnChange()
        {
            foreach (IDataSeries ds in plotgraph.DataSeriesCollection)
            {
                if (IsLegendVisible)
                {
                    ds.SetVisualElementVisibility(PlotSeriesVisualElements.ElementLegendEntryMarker, true);
                }
                else
                {
                    ds.SetVisualElementVisibility(PlotSeriesVisualElements.ElementLegendEntryMarker, false);
                }
            }

            base.IsLegendVisibleOnChange();
        }

        #region Refresh Options #region Private methods

        /// <summary>
        /// Builds the x title from the type and, when one is selected, the unit. For example, type
        /// "T" with unit "K" gives "T(K)", while carbon number, which has a null unit, shows only
        /// the type.
        /// </summary>
        private string GenerateXTitile()
        {
            string xTitle = SelectedXType;
            if (null != SelectedXUnit)
            {
                xTitle = string.Format("{0}({1})", SelectedXType, SelectedXUnit);
            }

            return xTitle;
        }

        /// <summary>
        /// Rewrites both axis titles from the current selections, refreshes, positions the legend,
        /// makes all titles visible, and recomputes the axis limits.
        /// </summary>
        private void RefreshAll()
        {
            plotgraph.Axes.GetAxis(PlotAxisID.AxisA1).Title = GenerateXTitile();
            // Uses the same argument order as InitBasicGraph: basis, unit, source.
            plotgraph.Axes.GetAxis(PlotAxisID.AxisA2).Title = string.Format(VALVARIAPlotResource.PlotGraphYTitle, this.SelectedYBasis, this.SelectedYUnit, this.SelectedSource);
            this.PlotRefresh();
            // The second assignment wins, so the legend ends up at the right-centre position.
            this.LegendPosition = GraphElementPosition.GraphElementPositionWithinBottomRight;
            this.LegendPosition = GraphElementPosition.GraphElementPositionWithinRightCenter;

            IsAxisXTitleVisible = true;
            IsAxisYTitleVisible = true;
            IsGraphTitleVisible = true;

            // Runs last because it depends on the refreshed data range.
            this.UpdateAxesScaling();

        }

        /// <summary>
        /// Recomputes the engine data first and then refreshes, so titles and ranges describe the
        /// new points.
        /// </summary>
        private void UpdatePNAPlot()
        {
            this.UpdatePNADataSeries();

            this.RefreshAll();
        }

        private void ForceUpdateForLiveChange()
        {

        }

        /// <summary>
        /// Routes the recompute through the helper together with the application dispatcher, so
        /// changes made from bindings run against the WPF thread's graph.
        /// </summary>
        private void UpdatePNAPlotByDispatcher()
        {
            VALVARIAMcMolDistPlotHelper.ExecuteMethodByDispatcher(Application.Current.Dispatcher,
                new Action(() =>
                {
                    this.UpdatePNAPlot();
                }));
        }

        #endregion

        #region UI building methods

        /// <summary>
        /// Sets default ribbon selections. Plots opened from an MC result node start on the last
        /// source in the list; all others start on the first. The x type, y format and y basis take
        /// the first entry of their lists.
        /// </summary>
        private void BuildRibbon(bool isCreatedFromMCResultNode = false)
        {

            // Sources are set before the x type, so the x-unit setup in the SelectedXType setter
            // runs with the chosen source already in place.
            if (isCreatedFromMCResultNode)
            {
                this.SelectedSource = VALVARIAMcMolDistPlotHelper.SourceList.Last().Name;
                this.SelectedXType = VALVARIAMcMolDistPlotHelper.XTypeList.FirstOrDefault().Name;
            }
            else
            {
                this.SelectedSource = VALVARIAMcMolDistPlotHelper.SourceList.FirstOrDefault().Name;
                this.SelectedXType = VALVARIAMcMolDistPlotHelper.XTypeList.FirstOrDefault().Name;
            }
            // FirstOrDefault followed by Name requires each helper list to contain at least one
            // entry.
            this.SelectedYFormat = VALVARIAMcMolDistPlotHelper.YFormatList.FirstOrDefault().Name;
            this.SelectedYBasis = VALVARIAMcMolDistPlotHelper.YBasisList.FirstOrDefault().Name;
            this.SetYUnitAndUnits();//Default yUnit will be set & binded here

        }

        /// <summary>
        /// Public pass-throughs to AFAMMCClassNameUtility, converting between raw class names and
        /// their displayed form.
        /// </summary>
        public string GetClassNameByDisplayString(string DisplayString)
        {
            return AFAMMCClassNameUtility.GetClassNameByDisplayString(DisplayString);
        }

        public string GetDisplayStringByClass(string ClassName)
        {
            return AFAMMCClassNameUtility.GetDisplayStringByClass(ClassName);
        }


        #endregion

        private void RefreshDataSeriesForGlobeTemperatureUnitChange()
        {
        }

        #endregion

        private void UpdateDataSeriesForAssay(IValvariaAssay assay)
        {

        }

        private void RenameDataSeriesForAssay(IValvariaAssay assay)
        {

        }

        /// <summary>
        /// Takes every class series off the graph, refreshes, and recomputes the axis limits for
        /// what remains.
        /// </summary>
        private void RemoveDataSeriesForAssay(IValvariaAssay assay)
        {
            this.RemovePNADataSeries();

            this.PlotRefresh();
            //Update xy axes
            this.UpdateAxesScaling();
        }

        private void RemovePNADataSeries()
        {
            foreach (KeyValuePair<string, IDataSeries> kvp in this.MolDistDataPoints)
            {
                this.RemoveDataSeries(kvp.Value);
            }
        }



        /// <summary>
        /// Removes a series only when it is present in the graph's collection; otherwise it does
        /// nothing.
        /// </summary>
        private void RemoveDataSeries(IDataSeries dataSeries)
        {
            if (dataSeries != null && plotgraph != null && plotgraph.DataSeriesCollection != null && plotgraph.DataSeriesCollection.Contains(dataSeries))
            {
                plotgraph.DataSeriesCollection.Remove(dataSeries);
            }
        }

        /// <summary>
        /// Replaces the plot with a single orange "no available data" message. It clears
        /// CurrentAssay first, so later recomputes and assay events return early. Nothing happens
        /// if there is no graph.
        /// </summary>
        private void OutOfDateThisScreen()
        {
            var graph = this.plotgraph;
            if (graph is null)
            {
                return;
            }
            // Clearing the assay is what stops UpdatePNADataSeries and the assay change handler
            // from acting on this screen afterwards.
            this.CurrentAssay = null;
            IGraphTextAnnotation text = new GraphTextAnnotation(this.plotgraph);
            PlotTextBox plotTextBox = new PlotTextBox();
            plotTextBox.annotation = text;

            text.FontFamily = new FontFamily("Times New Roman");
            text.Text = VALVARIAPlotResource.MCPropertyPlot_NoAvailbleDataString;
            text.Colour = Colors.DarkOrange;
            text.PointSize = 40;
            // The text box is attached to the annotation and shares its render transform.
            text.Content.AddChild(plotTextBox, new Point(0, 0));
            text.Content.RenderTransform = plotTextBox.RT;
            text.Content.RenderTransformOrigin = new Point(0, 0);
            text.ZOrder = AnnotationZOrder.ZOrderLegend;
            text.Visible = true;
            // The position is relative to the plot area: 30% across and halfway down.
            text.SetPosition(new Point(0.3, 0.5), AnnotationRelativeTo.AnnotationRelativeToPlotArea);

            // All previous annotations and series are dropped, so the message is the only thing
            // drawn.
            graph.AnnotationCollection.Clear();
            graph.DataSeriesCollection.Clear();

            graph.AnnotationCollection.Add(text);

            this.PlotRefresh();
        }
        #region VALVARIAPlotViewModelCommand
        /// <summary>
        /// Handles commands sent by name with a VALVARIACommandGeneralResult argument; unknown
        /// names are ignored.
        /// </summary>
        public override void RunCommand(string commandname, object args)
        {
            VALVARIACommandGeneralResult generalobject = args as VALVARIACommandGeneralResult;
            switch (commandname)
            {
                // The parameter carries the assay id list and the result carries the segment
                // selection.
                case "Initialize":
                    this.InitGraphParameters.AssayUuidList = generalobject.Parameter as List<Guid>;
                    // Always passes true as the creation-mode flag, so the plot starts on the last
                    // source entry.
                    this.InitGraph(this.InitGraphParameters.AssayUuidList, true, generalobject.Result as List<MCSegmentObject>);
                    break;
                // Exports every series in the graph as label, visibility, axis titles and points,
                // and returns them in the argument's Result.
                case "GetDataSeriesCollection":
                    PlotData plotdata = new PlotData();
                    plotdata.PlotType = this.plottype.ToString();
                    var DataSeriesCollection = this.plotgraph.DataSeriesCollection as DataSeriesCollection;
                    for (int i = 0; i < DataSeriesCollection.Count; i++)
                    {
                        PlotLine plotline = new PlotLine();
                        plotline.Label = DataSeriesCollection[i].Label;
                        plotline.Visible = DataSeriesCollection[i].Visible;
                        plotline.XaxisName = this.plotgraph.Axes.GetAxis(PlotAxisID.AxisA1).Title;
                        // The class series here carry DataseriesTagClass tags, so they take the
                        // else branch and use the A2 title. A SeriesTagObject with an axis number
                        // other than 1 or 2 leaves YaxisName unset.
                        if (DataSeriesCollection[i].Tag is SeriesTagObject)
                        {
                            if ((DataSeriesCollection[i].Tag as SeriesTagObject).AxisYNumber == 1)
                            {
                                plotline.YaxisName = this.plotgraph.Axes.GetAxis(PlotAxisID.AxisA2).Title;
                            }
                            else if ((DataSeriesCollection[i].Tag as SeriesTagObject).AxisYNumber == 2)
                            {
                                plotline.YaxisName = this.plotgraph.Axes.GetAxis(PlotAxisID.AxisTopAndRight2).Title;
                            }
                        }
                        else
                        {
                            // Any series whose tag is not a SeriesTagObject is reported against
                            // the primary y axis.
                            plotline.YaxisName = this.plotgraph.Axes.GetAxis(PlotAxisID.AxisA2).Title;
                        }

                        for (int j = 0; j < DataSeriesCollection[i].DataSource.Count; j++)
                        {
                            // The as cast yields null for any X or Y value that is not a boxed
                            // double, so such points are exported with a missing coordinate.
                            double? x = DataSeriesCollection[i].DataSource[j].X as double?;
                            double? y = DataSeriesCollection[i].DataSource[j].Y as double?;
                            plotline.Points.Add(new PlotPoint() { X = x, Y = y, NewSegment = DataSeriesCollection[i].DataSource[j].NewSegment });
                        }
                        plotdata.PlotLineSeries.Add(plotline);
                    }

                    generalobject.Result = plotdata;
                    break;

            }
        }
        #endregion



    }
}
