/*
 * Draws cut-crude distillation curves for the selected assays as a line graph: one
 * yield-versus-temperature curve per assay in sharp separation mode, or one stacked curve per
 * distillate cut of the selected tower in overlaps mode. Recut data comes from the cut-crudes view
 * model when one is found, and otherwise from the mapping and Overlaps helper stored by
 * Initialize. It is computed into per-assay DataSets and then copied into plot series. InitGraph
 * must complete before UpdateSelectedAssays rebuilds anything. Assay change events are merged into
 * AssayChangeTypeDictionary and applied by ForceUpdateForLiveChange once the control is loaded,
 * and SID and Restore carry assays, property and tower through XML.
 */
using BelneLia.TorroRex.Infrastructure;
using BelneLia.TorroRex.Localization;
using BelneLia.TorroRex.UI.Infrastructure;
using BelneLia.TorroRex.Utility;
using BelneLia.Visualisation.Controls.Plot;
using Microsoft.Practices.Composite.Events;
using Unity;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml;

namespace BelneLia.TorroRex.PlotScreen
{
    /// <summary>
    /// The class is used to display the overlap info of cut crudes.
    /// </summary>
    public class VALVARIACutQualityPlotViewModel : VALVARIAPlotParentViewModel
    {
        #region Private Fields
        /// <summary>
        /// This field defines whether the graph will be flipped (X and Y coordinate exchange).
        /// </summary>
        bool _IsFlipCoordinates = false;

        /// <summary>
        /// Define the type of distillation, by default is TBP
        /// </summary>
        private string _DistillationType = "TBP";

        /// <summary>
        /// Define the distillation Data for cut crudes tags, previously it was defined in plotcontrol.
        /// </summary>
        private List<string> _AvailableCutTagList = new List<string>(); 

        /// <summary>
        /// The yield points (in percent) at which the distillation temperatures are evaluated.
        /// </summary>
        private double[] YieldPoints31 = new double[] { 0, 1, 2, 3.5, 5, 7.5, 10, 12.5, 15, 17.5, 20, 25, 30, 35, 40, 45, 50, 55, 60, 65, 70, 75, 80, 85, 90, 92.5, 95, 96.5, 98, 99, 100 };

        /// <summary>
        /// The number of yield points.
        /// </summary>
        private int numYield = 31;

        /// <summary>
        /// Tower names found in the current case for the assay branch. SetTowerList appends to this
        /// list without duplicates, and the constructor selects its first entry.
        /// </summary>
        private List<string> _towerList = new List<string>();

        /// <summary>
        /// Collapsed in sharp separation mode and Visible in overlaps mode, as set by
        /// SetSelectTowerVisivility. It starts Collapsed until the constructor decides.
        /// </summary>
        private Visibility _isSelectTowerVisible = Visibility.Collapsed;

        /// <summary>
        /// Written directly by SetSelectedTower, which skips the property's change notification, so
        /// GetProductTagList can read the new tower at once.
        /// </summary>
        private string _selectedTowerItem = string.Empty;

        /// <summary>
        /// Column name of the temperature in the curve data tables.
        /// </summary>
        private readonly string TEMPERATURE = "temperature";

        /// <summary>
        /// Column name of the value in the curve data tables.
        /// </summary>
        private readonly string VALUE = "value";

        /// <summary>
        /// Pending change per assay id since the last live update. VALVARIAAssayChangeEventHandler
        /// merges incoming events into it, and ForceUpdateForLiveChange applies and clears it.
        /// </summary>
        private Dictionary<Guid, VALVARIAAssayChangedType> _AssayChangeTypeDictionary = new Dictionary<Guid, VALVARIAAssayChangedType>();

        /// <summary>
        /// The data series of each assay, keyed by property or cut tag.
        /// </summary>
        private Dictionary<IValvariaAssay, Dictionary<string, IDataSeries>> AssayDataSeriesDict = new Dictionary<IValvariaAssay, Dictionary<string, IDataSeries>>();

        /// <summary>
        /// Computed curve tables per assay. In sharp mode there is one table named CurvePrefixStr
        /// plus the selected property name; in overlaps mode there is one table per cut tag. Each
        /// table has the double columns TEMPERATURE and VALUE.
        /// </summary>
        private Dictionary<IValvariaAssay, DataSet> _AssayDataSetDict = new Dictionary<IValvariaAssay, DataSet>();
        #endregion

        #region Public Fields
        /// <summary>
        /// The cut-crudes view model found for the current branch, or null. When it is null, the
        /// private helpers at the end of the class fall back to the mapping data and the Overlaps
        /// object prepared by Initialize.
        /// </summary>
        public IValvariaPlotsForRecut _plotsForRecut;
        /// <summary>
        /// true is for sharp separation
        /// </summary>
        public bool IsSharpSeparation = false;

        /// <summary>
        /// The flag indicates whether the plot control is initialized or not.
        /// </summary>
        bool isInitialized = false;

        /// <summary>
        /// Minimum X value for data series
        /// </summary>
        double minimumX = 0; 
        #endregion

        #region Public Properties
        /// <summary>
        /// True only when SelectedBasisItem equals the weight basis text. Any other value,
        /// including an overlap unit passed to Initialize that matches neither resource text,
        /// counts as volume.
        /// </summary>
        public bool IsByWt
        {
            get
            {
                if (SelectedBasisItem.Equals(VALVARIAPlotResource.BasisStrList_Weight)) { return true; }
                else { return false; }
            }
        }

        /// <summary>
        /// The distillation method assigned to every property instance in
        /// GetSharpDistTempForCutTag. It defaults to TBP.
        /// </summary>
        public string DistillationType
        {
            get
            {
                return this._DistillationType;
            }
            set
            {
                _DistillationType = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the coordinate should be flipped.
        /// If the value is true, the line graph will take the Y axis as X axis, and the X axis as Y axis.
        /// The styles of annotations and data series will be changed accordingly.
        /// </summary>
        public bool IsFlipCoordinates
        {
            get
            {
                return _IsFlipCoordinates;
            }
            set
            {
                // Returning on an unchanged value matters. UpdateFlipCoordinatesStatus swaps each
                // label's X and Y position, so running it twice for the same state would leave the
                // labels in the wrong place.
                if (_IsFlipCoordinates == value)
                {
                    return;
                }
                this._IsFlipCoordinates = value;
                // Axis titles, series axis mapping and labels are updated before listeners are
                // notified.
                UpdateFlipCoordinatesStatus();
                this.OnPropertyChanged("IsFlipCoordinates");
            }
        }

        /// <summary>
        /// Gets or sets the tag list of the cut crudes.
        /// For example: "LSR, C5C7HVRN, IRON, KERO, LVO, HGO, VAC RESID, CHEMAL, BTMS", etc.
        /// </summary>
        public List<string> AvailableCutTagList
        {
            get
            {
                return this._AvailableCutTagList;
            }
            // A plain assignment with no change notification. SetSelectedTower,
            // PrepareDecoratePoints and Initialize replace the list as a whole, and the series and
            // table loops iterate whatever list is current when they run.
            set
            {
                _AvailableCutTagList = value;
            }
        }

        /// <summary>
        /// Visible only in sharp mode. Otherwise the value is Hidden, which in WPF keeps the
        /// control's layout space without drawing it. Initialize raises the change for this
        /// property after setting IsSharpSeparation.
        /// </summary>
        public Visibility IsBasisAvailable
        {
            get
            {
                if (IsSharpSeparation)
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Hidden;
                }
            }
        }

        /// <summary>
        /// Builds a new PlotProperty on each read and names the mass or volume distillation curve
        /// according to IsByWt, with a parameter of 100 %. Its Property text is the key of the
        /// sharp-mode series dictionary and part of the table name, so after a basis change those
        /// entries are looked up under a different key and must be rebuilt.
        /// </summary>
        public PlotProperty SelectedProperty
        {
            get
            {
                if (IsByWt == true)
                {
                    return new PlotProperty()
                    {
                        Property = "Distillation Mass @ X Pct",
                        ParaUnitValue = DefaultUnitString,
                        ParaValue = "100"
                    };
                }
                else
                {
                    return new PlotProperty()
                    {
                        Property = "Distillation Vol @ X Pct",
                        ParaUnitValue = DefaultUnitString,
                        ParaValue = "100"
                    };
                }
            }
        }

        /// <summary>
        /// Parameter unit written into each PlotProperty returned by SelectedProperty.
        /// </summary>
        private string DefaultUnitString = "%";

        public string SelectedBasisItem
        {
            get
            {
                return _SelectedBasisItem;
            }
            // The setter only notifies listeners. The graph is recomputed for the new basis when
            // OnBasisItemChanged is called.
            set
            {
                _SelectedBasisItem = value;
                OnPropertyChanged("SelectedBasisItem");
            }
        }

        /// <summary>
        /// Starts as weight, but the constructor sets volume at once and then picks the basis again
        /// from the overlap unit.
        /// </summary>
        private string _SelectedBasisItem = VALVARIAPlotResource.BasisStrList_Weight;

        /// <summary>
        /// Recomputes all selected assays for the current basis under a wait cursor. Any exception
        /// is swallowed, and the previous cursor is restored in the finally block. Before InitGraph
        /// has completed once, UpdateSelectedAssays returns at once, so this call has no effect.
        /// </summary>
        public void OnBasisItemChanged()
        {
            // The current override, which may be null, is saved so it can be restored exactly.
            var cursor = Mouse.OverrideCursor;
            Mouse.OverrideCursor = Cursors.Wait;
            try
            {
                UpdateSelectedAssays(SelectedAssays);
            }
            catch (Exception)
            {

            }
            finally
            {
                Mouse.OverrideCursor = cursor;
            }
        }

        /// <summary>
        /// Basis choices shown to the user. The constructor fills it from
        /// PlotPredefinedValues.ClonePredefinedBasisList.
        /// </summary>
        public List<string> BasisStrList
        {
            get { return _BasisStrList; }
            set
            {
                _BasisStrList = value;
                OnPropertyChanged("BasisStrList");
            }
        }

        private List<string> _BasisStrList = new List<string>();

        /// <summary>
        /// Tower names offered for selection. SetTowerList adds to the same list instance, so
        /// filling it raises no property change.
        /// </summary>
        public List<string> TowerList
        {
            get { return this._towerList; }
            set
            {
                this._towerList = value;
                this.OnPropertyChanged("TowerList");
            }
        }

        /// <summary>
        /// Gets or sets SelectTowerIsVisible.
        /// </summary>
        public Visibility IsSelectTowerVisible
        {
            get
            {
                return this._isSelectTowerVisible;
            }
            set
            {
                this._isSelectTowerVisible = value;
                this.OnPropertyChanged("IsSelectTowerVisible");
            }
        }

        /// <summary>
        /// Setting the name alone rebuilds nothing. Callers follow it with SetSelectedTower, and
        /// RunCommand "OnTowerItemChanged" then calls UpdateSelectedAssays.
        /// </summary>
        public string SelectedTowerItem
        {
            get
            {
                return this._selectedTowerItem;
            }
            set
            {
                this._selectedTowerItem = value;
                this.OnPropertyChanged("SelectedTowerItem");
            }
        }

        /// <summary>
        /// Get the color for a data series of an assay.
        /// </summary>
        public Color ProperColor(Guid uuid, DataSeriesType dst, string para)
        {
            // Reads the color cached for the assay id, series type and key text.
            // DefaultLineSettings passes the assay id text as the key in sharp mode and the cut
            // tag in overlaps mode, and the LegendList setter writes user choices back under the
            // same key.
            return GetProperColor4DataSeries(uuid, dst, para);
        }

        /// <summary>
        /// Gets or sets the legends of the visible data series, decorate lines excluded.
        /// </summary>
        public override List<PlotLegend> LegendList
        {
            get
            {
                var list = new List<PlotLegend>();
                DataSeriesCollection.ToList().ForEach(ds =>
                {
                    // Series whose tag text equals "decorateline", ignoring case, are helper lines
                    // and get no legend entry. Invisible series are also left out.
                    if (!string.Equals(ds.Tag.ToString().ToLowerInvariant(), "decorateline"))
                    {
                        var legend = new PlotLegend()
                        {
                            LegendDataSeries = ds as DataSeries,
                            LegendText = ds.Label,
                            PlotColor = ds.LineColour,
                            LineWidth = ds.LineWidth
                        };
                        if (ds.Visible)
                        {
                            list.Add(legend);
                        }
                    }
                });
                return list;
            }
            set
            {
                // Applies each edited legend to its series: label, line and symbol color, and fill
                // brush.
                foreach (PlotLegend legend in value)
                {
                    legend.LegendDataSeries.Label = legend.LegendText;
                    legend.LegendDataSeries.LineColour = legend.PlotColor;
                    legend.LegendDataSeries.SymbolColour = legend.PlotColor;
                    legend.LegendDataSeries.FillBrush = new SolidColorBrush(legend.PlotColor);
                    // Only curve series created by DefaultLineSettings carry a SeriesTagObject
                    // with colorparam. Their new color is stored in the shared cache, so series
                    // rebuilt later by DefaultLineSettings get the same color.
                    if (legend.LegendDataSeries.Tag is SeriesTagObject && (legend.LegendDataSeries.Tag as SeriesTagObject).colorparam != null)
                    {
                        var colorparam = (legend.LegendDataSeries.Tag as SeriesTagObject).colorparam;
                        UpdateProperColor4DataSeries(legend.PlotColor, colorparam.uuid, colorparam.dst, colorparam.para);
                    }
                }
            }
        }

        /// <summary>
        /// The event handler and ForceUpdateForLiveChange both work on whatever dictionary this
        /// property holds.
        /// </summary>
        public Dictionary<Guid, VALVARIAAssayChangedType> AssayChangeTypeDictionary
        {
            get
            {
                return _AssayChangeTypeDictionary;
            }
            set
            {
                _AssayChangeTypeDictionary = value;
            }
        }

        /// <summary>
        /// UpdateCurveData recreates the dictionary if it was set to null.
        /// </summary>
        public Dictionary<IValvariaAssay, DataSet> AssayDataSetDict
        {
            get
            {
                return _AssayDataSetDict;
            }
            set
            {
                _AssayDataSetDict = value;
                OnPropertyChanged("AssayDataSetDict");
            }
        }
        #endregion

        #region Constructor
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="container">The unity container</param>
        /// <param name="eventAggregator">Microsoft Composite eventAggregator</param>
        public VALVARIACutQualityPlotViewModel(IUnityContainer container,
            IEventAggregator eventAggregator) : base(container, eventAggregator)
        {
            // Type and plottype identify this view model. SID writes the same type text into its
            // XML.
            this.Type = "VALVARIACutQualityPlotViewModel";
            this.plottype = PlotType.LineGraph;
            this.GridTypeSelectedIndex = 3;
            this.BasisStrList = PlotPredefinedValues.ClonePredefinedBasisList();

            // Volume is selected for now. The last step of the constructor chooses the basis again
            // from the overlap unit.
            this.SelectedBasisItem = VALVARIAPlotResource.BasisStrList_Volume;
            // The cut-crudes view model for the current branch is looked up once. If it does not
            // implement IValvariaPlotsForRecut, the cast gives null and every later recut call
            // uses the fallback path.
            var options = this.Container.Resolve<IValvariaOptions>();
            var cutcrudesviewmodel = VALVARIAUtility.FindCutCrudesViewModel(Container, options.CurrentPimsBranch);
            this._plotsForRecut = cutcrudesviewmodel as IValvariaPlotsForRecut;
            // The tower list must exist before its first entry is selected, and SetSelectedTower
            // needs that tower to build AvailableCutTagList. With no towers, FirstOrDefault gives
            // null and GetProductTagList returns an empty list.
            SetTowerList();
            SetSelectedTower(TowerList.FirstOrDefault());
            // With no recut provider this keeps the current value, false, until Initialize sets
            // the mode from the mapping.
            this.IsSharpSeparation = SetIsSharpSeparation();

            // The tower selector's visibility and the graph title both depend on
            // IsSharpSeparation, so they are set after it.
            SetSelectTowerVisivility();
            SetGraphTitle();

            // Axis styling is applied here, and Initialize applies it again.
            InitBasicGraph();
            // The overlap unit comes from the provider when there is one and from _overYUnit
            // otherwise. Only an exact match with the volume text plus " %" selects volume, so an
            // empty or unknown unit gives weight. Without a provider, _overYUnit still holds its
            // default volume text, so volume is chosen.
            if (_plotsForRecut == null ? GetOverlapYUnit() == VALVARIAPlotResource.BasisStrList_Volume + " %" : GetOverlapUnit() == VALVARIAPlotResource.BasisStrList_Volume + " %")
            {
                SelectedBasisItem = VALVARIAPlotResource.BasisStrList_Volume;
            }
            else
            {
                SelectedBasisItem = VALVARIAPlotResource.BasisStrList_Weight;
            }
        }
        #endregion

        /// <summary>
        /// Collapsed in sharp mode, where RunCommand also ignores tower changes, and Visible in
        /// overlaps mode.
        /// </summary>
        private void SetSelectTowerVisivility()
        {
            if (IsSharpSeparation)
            {
                IsSelectTowerVisible = Visibility.Collapsed;
            }
            else
            {
                IsSelectTowerVisible = Visibility.Visible;
            }
        }

        /// <summary>
        /// The title text comes from resources and is chosen by the separation mode.
        /// </summary>
        private void SetGraphTitle()
        {
            if (IsSharpSeparation)
            {
                this.plotgraph.Title = VALVARIAPlotResource.PlotGraphTitleOverlaps_SharpBase;
            }
            else
            {
                this.plotgraph.Title = VALVARIAPlotResource.PlotGraphTitleOverlaps_DistillationBase;
            }
        }

        /// <summary>
        /// Initiate the basic elements of plot graph, like the format of left and right Axis, legend color and font, etc.
        /// </summary>
        private void InitBasicGraph()
        {
            // Both axes use logarithmic scaling with a linear annotator and the predefined colors.
            // Only the X axis also shows minor grid lines.
            var graph = this.plotgraph;
            graph.AxesStyle = PlotAxesStyle.X1Y1;

            var xaxis = graph.Axes.GetAxis(PlotAxisID.X1);
            
            // Titles are left empty here. SetAxisTitle fills them once data has been loaded.
            xaxis.Title = string.Empty;
            xaxis.Scaling = PlotAxisScaling.Logarithmic;
            xaxis.AxisAnnotator = new LinearAxisAnnotator();
            xaxis.SetVisualElementVisibility(PlotAxisVisualElements.MinorGridLines, true);
            xaxis.SetVisualElementVisibility(PlotAxisVisualElements.Edge, true);
            xaxis.SetVisualElementColour(PlotAxisVisualElements.Edge, PlotPredefinedValues.ColorEdge);
            xaxis.SetVisualElementColour(PlotAxisVisualElements.Labels, PlotPredefinedValues.ColorLabels);
            xaxis.SetVisualElementColour(PlotAxisVisualElements.MajorGridLines, PlotPredefinedValues.ColorMajorGridLines);
            xaxis.SetVisualElementColour(PlotAxisVisualElements.MajorTicks, PlotPredefinedValues.ColorMajorTicks);
            xaxis.SetVisualElementColour(PlotAxisVisualElements.MinorGridLines, PlotPredefinedValues.ColorMinorGridLines);
            xaxis.SetVisualElementColour(PlotAxisVisualElements.MinorTicks, PlotPredefinedValues.ColorMinorTicks);
            xaxis.SetVisualElementColour(PlotAxisVisualElements.Title, PlotPredefinedValues.ColorTitle);

            var yaxis = graph.Axes.GetAxis(PlotAxisID.Y1);
            yaxis.Title = string.Empty;
            yaxis.Scaling = PlotAxisScaling.Logarithmic;
            yaxis.AxisAnnotator = new LinearAxisAnnotator();
            yaxis.SetVisualElementVisibility(PlotAxisVisualElements.Edge, true);
            yaxis.SetVisualElementColour(PlotAxisVisualElements.Edge, PlotPredefinedValues.ColorEdge);
            yaxis.SetVisualElementColour(PlotAxisVisualElements.Labels, PlotPredefinedValues.ColorLabels);
            yaxis.SetVisualElementColour(PlotAxisVisualElements.MajorGridLines, PlotPredefinedValues.ColorMajorGridLines);
            yaxis.SetVisualElementColour(PlotAxisVisualElements.MajorTicks, PlotPredefinedValues.ColorMajorTicks);
            yaxis.SetVisualElementColour(PlotAxisVisualElements.MinorGridLines, PlotPredefinedValues.ColorMinorGridLines);
            yaxis.SetVisualElementColour(PlotAxisVisualElements.MinorTicks, PlotPredefinedValues.ColorMinorTicks);
            yaxis.SetVisualElementColour(PlotAxisVisualElements.Title, PlotPredefinedValues.ColorTitle);

            // The legend sits inside the top right until InitGraph moves it.
            LegendPosition = GraphElementPosition.InsideTopRight;
        }
        
        /// <summary>
        /// The function to update the plot graph after client performed some operation.
        /// </summary>
        /// <param name="AssayUuidList">The uuid list of the assays to be plotted.</param>
        /// <param name="Proplist">The property type which will be plotted.</param>
        public void InitGraph(List<Guid> AssayUuidList, List<PlotProperty> Proplist)
        {
            // The current cursor override is kept and restored in the finally block, even when a
            // step throws.
            var cursor = Mouse.OverrideCursor;
            Mouse.OverrideCursor = Cursors.Wait;
            try
            {
                // Assays are resolved from the document's current case at call time, so ids of
                // assays no longer in the case are dropped.
                var doc = this.Container.Resolve<IValvariaDocument>();
                var currentcase = doc.GetCurrentCase();

                // SelectedAssays is cleared and refilled in the order of AssayUuidList. A repeated
                // id adds the same assay twice.
                this.SelectedAssays.Clear();
                //Get all IValvariaAssays by the uuid list. Usually it won't take a long time to loop in this way since there won't 
                //be too many assays in the case.
                foreach (Guid id in AssayUuidList)
                {
                    // An id missing from the case gives null and is skipped.
                    var assay = currentcase.Assays.FirstOrDefault(a => a.uuid == id);
                    if (assay != null && assay.uuid == id)
                    {
                        this.SelectedAssays.Add(assay);
                    }
                }

                //if SelectedAssays is empty, add first active assay
                if (this.SelectedAssays == null || this.SelectedAssays.Count == 0)
                {
                    // When no id matched, the first assay with Active status is plotted. If no
                    // assay is active, the graph stays empty.
                    foreach (var assay in currentcase.Assays)
                    {
                        if (assay.Description.Status == ValvariaAssayStatus.Active)
                        {
                            this.SelectedAssays.Add(assay);
                            break;
                        }
                    }
                }

                foreach (var assay in this.SelectedAssays)
                {
                    // Sharp mode keys its single series by SelectedProperty.Property, the same key
                    // that AddRealDataToGraphForAssays and RenameDataSeriesForAssay look up.
                    if (IsSharpSeparation) //sharp cut, create one IDataSeries for each assay
                    {
                        //create a dictionary of <PropertyName, IDataSeries> for each assay
                        var dict = new Dictionary<string, IDataSeries>();

                        var ds = plotgraph.NewDataSeries();
                        // The assay id text is both the color cache key and the colorparam stored
                        // in the series tag.
                        DefaultLineSettings(ds, assay, assay.uuid.ToString());
                        dict.Add(SelectedProperty.Property, ds);

                        //add data series dictionary to Dictionary<assay, dictionary<property, IDataSeries>> for each assay
                        if (!AssayDataSeriesDict.ContainsKey(assay))
                        {
                            AssayDataSeriesDict.Add(assay, dict);
                        }
                        else
                        {
                            // An assay seen before gets a fresh dictionary, so the map keeps one
                            // entry per assay.
                            AssayDataSeriesDict[assay] = dict;
                        }
                    }
                    else if (!IsSharpSeparation) //overlaps, create multiple IDataSeries for each assay
                    {
                        //create a dictionary of <cut, IDataSeries> for each assay
                        var dict = new Dictionary<string, IDataSeries>();
                        // Creates one series per cut tag in the current AvailableCutTagList, each
                        // labelled and colored by its tag. A tag repeated in the list would make
                        // dict.Add throw, and the catch would then end the whole initialisation.
                        foreach (string strCut in AvailableCutTagList)
                        {
                            var ds = plotgraph.NewDataSeries();
                            DefaultLineSettings(ds, assay, strCut);
                            dict.Add(strCut, ds);
                        }

                        //add data series dictionary to Dictionary<assay, dictionary<property, IDataSeries>> for each assay
                        if (!AssayDataSeriesDict.ContainsKey(assay))
                        {
                            AssayDataSeriesDict.Add(assay, dict);
                        }
                        else
                        {
                            AssayDataSeriesDict[assay] = dict;
                        }
                    }   
                } //foreach (var assay in this.SelectedAssays)

                //Check if the data needed for IDatasSeries is prepared in memory
                PrepareDataForAssays(this.SelectedAssays);
                // Decorate points are prepared only in sharp mode, after the curve data.
                // AddRealDataToGraphForAssays draws them.
                if (IsSharpSeparation)
                {
                    //decorate points include every min and max temperature of all fractions and tower top and bottom temperatures
                    PrepareDecoratePoints();
                }

                //Update data series with the data
                AddRealDataToGraphForAssays(SelectedAssays);

                //This draw the legend box
                LegendPosition = GraphElementPosition.OutsideTopCenter | GraphElementPosition.OutsideTopRight;
                // This is the legend position that takes effect.
                LegendPosition = GraphElementPosition.InsideLeftTop;

                // Axis titles depend on the current basis, flip state and temperature unit.
                SetAxisTitle();

                //Display the Axis View. NOTE: The AxisView is actually included in plot.UI.control
                IsAxisXTitleVisible = true;
                IsAxisYTitleVisible = true;
                IsGraphTitleVisible = true;

                // Axis limits are recomputed from the data range now plotted.
                UpdateAxesScaling();

                // Reached only when no step above threw. A first call that throws leaves
                // isInitialized false, so UpdateSelectedAssays and UpdateDataSeriesForAssay keep
                // returning early.
                this.isInitialized = true;
            }
            catch (Exception)
            {
            }
            finally
            {
                Mouse.OverrideCursor = cursor;
            }
        }

        /// <summary>
        /// This function is called when cut tag list changes.
        /// </summary>
        /// <param name="towername"></param>
        private void SetSelectedTower(string towername)
        {
            //each tower has different distillation defs, update needed every time it changes.
            _selectedTowerItem = towername;
            // The backing field is set first because GetProductTagList reads SelectedTowerItem.
            // The new list holds the names of that tower's Distillate cuts.
            AvailableCutTagList = GetProductTagList();
        }

        /// <summary>
        /// Initialize the tower list.
        /// </summary>
        private void SetTowerList()
        {
            // Reads the PIMS tables of the current case. When there are none, TowerList is left
            // unchanged.
            var currentPimsTables = this.Container.Resolve<IValvariaDocument>().GetCurrentCase().PIMSTables;
            if (currentPimsTables.PIMSTableAssays==null || currentPimsTables.PIMSTableAssays.Count == 0)
            {
                return;
            }
            foreach (var table in currentPimsTables.PIMSTableAssays)
            {
                // Only the table whose name equals AssayBranchName contributes. Names are compared
                // exactly, including case.
                if (string.Equals(table.PIMSTableAssayName,AssayBranchName))
                {
                    var currentassay = table.CutCrudes;
                    int towercount = currentassay.TowerList.Towers.Count();
                    for (int i = 0; i < towercount; i++)
                    {
                        var currentTower = currentassay.TowerList.Towers.ElementAt(i);
                        // Names already present are skipped, so repeated calls add no duplicates.
                        if (!TowerList.Contains(currentTower.Name))
                        {
                            TowerList.Add(currentTower.Name);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Initialize the tag list for 31 products. The tags are defined in def set for each tower.
        /// </summary>
        private List<String> GetProductTagList()
        {
            List<String> productTagList = new List<string>();
            // With no tower selected, the result is an empty list.
            if (string.IsNullOrEmpty(SelectedTowerItem))
            {
                return productTagList;
            }
            var TowerCutInfo = GetTowerCutInfo();
            // The result is empty when the branch has no tower data at all.
            if (TowerCutInfo.Count == 0)
            {
                return productTagList;
            }
            var Info = new Dictionary<string, VALVARIACutCrudesTowerCutType>();
            // A tower name not found in the data falls back to the cuts of the first tower in the
            // dictionary.
            if (string.IsNullOrEmpty(SelectedTowerItem) || !TowerCutInfo.Keys.Contains(SelectedTowerItem))
            {
                if (TowerCutInfo.Count != 0)
                {
                Info = TowerCutInfo.First().Value;
                }
            }
            else
            {
            Info = TowerCutInfo[SelectedTowerItem];
            }
            foreach (var item in Info)
            {
                // Only cuts of type Distillate are returned. Feed and other cut types are left
                // out.
                if (item.Value == VALVARIACutCrudesTowerCutType.Distillate)
                {
                    productTagList.Add(item.Key);
                }
            }
            return productTagList;
        }

        public string AssayBranchName
        {
            get
            {
                var options = Container.Resolve<IValvariaOptions>();
                // The branch from the options is used whenever it is non-empty. The value set by
                // Initialize is used only when the options have no branch.
                if (!string.IsNullOrEmpty(options.CurrentPimsBranch)) { return options.CurrentPimsBranch; }
                return _assayBranchName;
            }
            set
            {
                _assayBranchName = value;
            }
        }

        private string _assayBranchName = string.Empty;

        /// <summary>
        /// Builds a map from tower name to a map of cut name to cut type, from the table that
        /// matches AssayBranchName. The document is read again on each call. Dictionary.Add throws
        /// on a repeated cut name within a tower or on a repeated tower name.
        /// </summary>
        private Dictionary<string, Dictionary<string, VALVARIACutCrudesTowerCutType>> GetTowerCutInfo()
        {
            var rc = new Dictionary<string, Dictionary<string, VALVARIACutCrudesTowerCutType>>();
            var currentPimsTables = this.Container.Resolve<IValvariaDocument>().GetCurrentCase().PIMSTables;
            if (currentPimsTables.PIMSTableAssays == null || currentPimsTables.PIMSTableAssays.Count == 0)
            {
                return rc;
            }
            foreach(var table in currentPimsTables.PIMSTableAssays)
            {
                if (string.Equals(table.PIMSTableAssayName, AssayBranchName))
                {
                    var currentassay = table.CutCrudes;
                    int towercount = currentassay.TowerList.Towers.Count();
                    for (int i = 0; i < towercount; i++)
                    {
                        var currentTower = currentassay.TowerList.Towers.ElementAt(i);
                        var dict = new Dictionary<string, VALVARIACutCrudesTowerCutType>();
                        foreach (var cut in currentTower.CutList.Cuts)
                        {
                            dict.Add(cut.Name, cut.Type);
                        }
                        rc.Add(currentTower.Name, dict);
                    }
                }
            }
            return rc;
        }

        /// <summary>
        /// The default line color settings for each line in current plot graph.
        /// </summary>
        /// <param name="ds">The line to be set.</param>
        /// <param name="assay">The assay it belongs to.</param>
        /// <param name="ColorParaString">The identifier to get color from cache dictionary.</param>
        private void DefaultLineSettings(IDataSeries ds, IValvariaAssay assay, string ColorParaString)
        {
            string DSLabel = String.Empty;
            // The color is read from the cache first, so a color chosen earlier through LegendList
            // is reused for a rebuilt series.
            var ColorFromCache = this.ProperColor(assay.uuid, DataSeriesType.curve, ColorParaString);
            // Sharp mode labels the curve with the assay name. Overlaps mode uses the pattern cut
            // plus " in " plus assay; for example, cut KERO of assay A1 gives "KERO in A1".
            if (IsSharpSeparation)
            {
                DSLabel = assay.Name;
            }
            else
            {
                DSLabel = ColorParaString + " in " + assay.Name;
            }
            ds.Label = DSLabel;
            // The tag carries the color key so the LegendList setter can store user changes.
            // CurveDisplayTypeSelectedIndexOnChange and RunCommand recognise curve series by this
            // tag type.
            var tempstruct = new SeriesTagObject();
            tempstruct.colorparam = new ParamForColorsAutoAssigned()
            {
                dst = DataSeriesType.curve,
                para = ColorParaString,
                uuid = assay.uuid
            };
            ds.Tag = tempstruct;

            ds.LineStyle = LineStyle.Solid;
            ds.LineColour = ColorFromCache;
            ds.FillBrush = new SolidColorBrush(ColorFromCache);
            ds.SymbolColour = ColorFromCache;
            ds.SymbolStyle = SymbolStyle.Round;
            ds.Visible = true;
            (ds.DataSource as IPlotDataStore).DataSourceType = PlotDataSourceType.Functional;
        }

        /// <summary>
        /// Update the curve data for SELECTED assays according to the specified property.
        /// This function will NOT actually add the data to data series, instead just update the data memory.
        /// </summary>
        /// <param name="assaylist"></param>
        private void PrepareDataForAssays(List<IValvariaAssay> assaylist)
        {
            // Only delegates to UpdateCurveData. It fills tables and touches no series.
            UpdateCurveData(assaylist);
        }

        /// <summary>
        /// Update the curve data for SELECTED assays according to the specified property.
        /// This function will NOT actually add the data to data series, instead just update the data memory.
        /// </summary>
        private void UpdateCurveData(List<IValvariaAssay> assaylist)
        {
            // A null or empty list computes nothing and leaves AssayDataSetDict untouched.
            if (assaylist == null || assaylist.Count == 0)
            {
                return;
            }
            // The dictionary is recreated if a caller set the property to null.
            if (this.AssayDataSetDict == null)
            {
                this.AssayDataSetDict = new Dictionary<IValvariaAssay, DataSet>();
            }
            // SelectedProperty builds a new object on each read, so it is read once and reused for
            // every assay.
            PlotProperty SelectedPropertyToPlot = this.SelectedProperty;
            if (!IsSharpSeparation)
            {
                // In overlaps mode the recut runs once for the whole list, before the per-assay
                // loop reads distillation temperatures through GetDistTemp.
                UpdateCuttingResult(assaylist); //it is far more effcient to recut all assays at one time.
            }
            foreach (var assay in assaylist)
            {
                // Each assay gets its own DataSet on first use. Later calls reuse it and overwrite
                // tables by name.
                if (!AssayDataSetDict.ContainsKey(assay))
                {
                    AssayDataSetDict.Add(assay, new DataSet());
                }
                if (IsSharpSeparation)
                {
                    // An existing table for the property is refilled in place. Otherwise a new
                    // table is filled first and then added to the DataSet.
                    if (AssayDataSetDict[assay].Tables != null && AssayDataSetDict[assay].Tables.Contains(CurvePrefixStr + SelectedPropertyToPlot.Property))
                    {
                        var selectedTable = AssayDataSetDict[assay].Tables[CurvePrefixStr + SelectedPropertyToPlot.Property];
                        FillCurveDataForProperty_SharpDistillation(assay, selectedTable);
                    }
                    else
                    {
                        var newTable = new DataTable(CurvePrefixStr + SelectedPropertyToPlot.Property);
                        FillCurveDataForProperty_SharpDistillation(assay, newTable);
                        AssayDataSetDict[assay].Tables.Add(newTable);
                    }
                }
                else
                {
                    FillCurveDataForProperty_DistillationBased(assay);
                }
            }
        }

        /// <summary>
        /// The function is used to Fill the Curve Data For a specified assay and a specified property, will create a new table if the specified table name doesn't exist.
        /// The returned "DataTable" consists of two columns, the 1st column is "Temperature", the 2nd column is "Value".
        /// </summary>
        /// <param name="assay">The assay which the curve data is from.</param>
        /// <param name="Table">The data table for storing the data.</param>
        private void FillCurveDataForProperty_SharpDistillation(IValvariaAssay assay, DataTable Table)
        {
            // A null assay or table leaves everything unchanged.
            if (assay == null || Table == null)
            {
                return;
            }
            // Rows are removed first so the table holds only this computation. Columns are created
            // only on a table that has none.
            Table.Clear();
            //Create the column for the new table
            if (Table.Columns != null && Table.Columns.Count == 0)
            {
                DataColumn column = new DataColumn(TEMPERATURE, typeof(double));
                Table.Columns.Add(column);
                column = new DataColumn(VALUE, typeof(double));
                Table.Columns.Add(column);
            }

            IValvariaUnitTable unitTable = this.Container.Resolve<IValvariaUnitTable>();
            var _case = this.Container.Resolve<IValvariaDocument>().GetCurrentCase();

            var tunit = unitTable.FindDimension("Temperature").FindValue("C");
            var pUnit = unitTable.FindDimension("Temperature").FindValue(DefinedCut.Unit);
            var TemperatureUnit = _case.CurrentUnits.GetUnitValueForDimension("Temperature");
            var PercentUnit = unitTable.FindDimension("Percent").FindValue("%");
            // Temperatures are converted to the cut temperature unit when one is known, and
            // otherwise to the case's current temperature unit. SetAxisTitle makes the same
            // choice.
            string tempUnit = GetCutTemperatureUnit();
            IValvariaUnitValue convertUnit;
            if (string.IsNullOrEmpty(tempUnit))
            {
                convertUnit = TemperatureUnit;
            }
            else
            {
                convertUnit = unitTable.FindDimension("Temperature").FindValue(tempUnit);
            }
            // A cuts table with a new unique name is created on each call, so repeated calls never
            // collide on the table name.
            IValvariaPropertiesForCutsTable tempcurves = assay.CreatePropertiesForCutsTable("recuttable" + Guid.NewGuid().ToString());
            IValvariaCutDescription tempcut = tempcurves.Cuts.CreateCut();
            // The cut is configured from DefinedCut and the property from SelectedProperty, so the
            // curve follows the current basis.
            ConfigureCutDescription(tempcut, DefinedCut);
            IValvariaPropertyInstance prop = CreatePropInstance(tempcurves, SelectedProperty);
            try
            {
                // Any exception from the plot request or from unit conversion is swallowed,
                // leaving whatever rows were already added.
                IValvariaPlot plot = assay.PlotCutProperty(prop, tempcut);
                if (plot != null && plot.NumberOfPoints > 0)
                {
                    foreach (IValvariaGuidePoint point in plot.Values)
                    {
                        var temp = point.Temperature.GetValueInUnits(convertUnit);
                        var value = point.Value.GetValueInUnits(PercentUnit);
                        // A point is kept only when both numbers are finite, neither equals
                        // -32767, and the temperature lies strictly between
                        // VALVARIAPreDefineValue.IBP and FBP.
                        if (double.IsNaN(temp) == false && double.IsNaN(value) == false
                            && double.IsInfinity(temp) == false && double.IsInfinity(value) == false
                            && temp != -32767
                            && value != -32767
                            && temp > VALVARIAPreDefineValue.IBP
                            && temp < VALVARIAPreDefineValue.FBP
                            )
                        {
                            DataRow row = Table.NewRow();
                            row[TEMPERATURE] = temp;
                            row[VALUE] = value;
                            Table.Rows.Add(row);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The function is used to update the curve data of the specified property for a specified assay.
        /// The original curve data will be replaced.
        /// The curve data consists of two columns, including the TBP Temperature and the Yield Value.
        /// </summary>
        /// <param name="assay">The assay which the curve data is from.</param>
        private void FillCurveDataForProperty_DistillationBased(IValvariaAssay assay)
        {
            if (assay == null)
            {
                return;
            }
            // prevFBP carries the last yield of one cut into the next, so cut curves are stacked
            // on the yield axis in the order of AvailableCutTagList.
            double prevFBP = 0;

            // An exception stops the remaining cuts of this assay. Tables already filled keep
            // their rows.
            try
            {
                //loop through tags
                foreach (string strCut in AvailableCutTagList)
                {
                    // The 31 yield percentages are passed for this assay and cut before
                    // GetDataCurveForEachCutTag reads their temperatures.
                    SetDistYield(assay.Name, strCut, YieldPoints31, numYield);
                    double TDefault = 900.0;
                    int index = 0;


                    // Entries 2 and 3 are parsed with the current culture as the cut's start and
                    // end temperatures. A list shorter than four entries, or an entry that does
                    // not parse, keeps the defaults 0 and 900.
                    var tempList = FindCutTemperatureRangeByTag(strCut);
                    double Ticks = 0.0;
                    double Tickf = 900.0;
                    double tmp1, tmp2;
                    if (tempList != null && tempList.Count >= 4)
                    {
                        if (Double.TryParse(tempList[2], out tmp1))
                        {
                            Ticks = tmp1;
                        }
                        if (Double.TryParse(tempList[3], out tmp2))
                        {
                            Tickf = tmp2;
                        }
                    }

                    List<Point> cutTagCurveData = new List<Point>();

                    
                    double LastYieldPoint = 0;
                    // This cut's yields start where the previous cut ended. For the first cut that
                    // is 0.
                    double FirstYieldPoint = prevFBP;
                    if (index != 0 && Ticks < TDefault && Math.Abs(Ticks - TDefault) > 10)
                    {
                        FirstYieldPoint = 0;
                    }
                    // Example: with FirstYieldPoint 20 and a cut fraction of 15, the 50 % point
                    // gets yield 27.5 and the 100 % point gets 35, which becomes prevFBP for the
                    // next cut.
                    GetDataCurveForEachCutTag(assay, strCut, out cutTagCurveData, FirstYieldPoint, out LastYieldPoint);

                    // Only a non-empty curve touches the DataSet. An empty result leaves any table
                    // stored earlier for this cut as it was.
                    if (cutTagCurveData != null && cutTagCurveData.Count > 0)
                    {
                        //Get DataTable from DataSet
                        if (AssayDataSetDict[assay].Tables != null && AssayDataSetDict[assay].Tables.Contains(strCut))
                        {
                            DataTable Table = AssayDataSetDict[assay].Tables[strCut];

                            // The existing table is cleared and refilled. Columns are added only
                            // if it has none.
                            Table.Clear();

                            //Create the column for the new Table
                            if (Table.Columns != null && Table.Columns.Count == 0)
                            {
                                DataColumn column = new DataColumn(TEMPERATURE, typeof(double));
                                Table.Columns.Add(column);
                                column = new DataColumn(VALUE, typeof(double));
                                Table.Columns.Add(column);
                            }
                            cutTagCurveData.ForEach(p =>
                            {
                                DataRow row = Table.NewRow();
                                row[TEMPERATURE] = p.X;
                                row[VALUE] = p.Y;
                                Table.Rows.Add(row);
                            });
                        }
                        else
                        {
                            // A new table takes the cut tag as its name, which is the name
                            // AddRealDataToGraphForAssays looks up.
                            DataTable Table = new DataTable(strCut);

                            DataColumn column = new DataColumn(TEMPERATURE, typeof(double));
                            Table.Columns.Add(column);
                            column = new DataColumn(VALUE, typeof(double));
                            Table.Columns.Add(column);
                            cutTagCurveData.ForEach(p =>
                            {
                                DataRow row = Table.NewRow();
                                row[TEMPERATURE] = p.X;
                                row[VALUE] = p.Y;
                                Table.Rows.Add(row);
                            });
                            AssayDataSetDict[assay].Tables.Add(Table);
                        }
                    }
                    // If the 100 % point was missing, LastYieldPoint is 0 and the next cut starts
                    // from zero again.
                    prevFBP = LastYieldPoint;
                    TDefault = Tickf;
                } //foreach(string strCut in AvailableCutTagList)
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Turns the 31 distillation temperatures of one cut into points of temperature and
        /// cumulative yield, and reports the yield at the 100 % point.
        /// </summary>
        void GetDataCurveForEachCutTag(
            IValvariaAssay assay, 
            string cutTagName, 
            out List<Point> cutTagCurveData,
            double firstYieldPoint,
            out double lastYieldPoint
            )
        {
            // Outputs are set first, so an early return gives an empty list and a last yield of 0.
            cutTagCurveData = new List<Point>();
            double CutFraction = 0;
            lastYieldPoint = 0;
            double[] tempRange = null;
            try
            {
                // If the selected tower is missing from GetTowerCutInfo, this line throws. The
                // catch then leaves tempRange null and no points are returned.
                var cutsByPname = GetTowerCutInfo()[SelectedTowerItem];
                string feedname = string.Empty;
                // The feed name comes from a cut of type Feed. If several exist, the one
                // enumerated last wins, and the name stays empty when there is none.
                foreach (var cut in cutsByPname)
                {
                    if (cut.Value == VALVARIACutCrudesTowerCutType.Feed)
                    {
                        feedname = cut.Key;
                    }
                }
                // CutFraction receives the value returned as wtFlow. It scales every yield of this
                // cut.
                GetDistTemp(assay.Name, cutTagName, feedname, out tempRange, out CutFraction);
            }
            catch (Exception)
            {
            }
            // A result that does not hold exactly one temperature per yield point is discarded.
            if (tempRange == null || YieldPoints31.Count() != tempRange.Count())
            {
                return;
            }

            //The number of YieldPoints is fixed with 31, while the logic is not
            for (int i = 0; i < YieldPoints31.Count(); i++)
            {
                // A temperature that is NaN, or within TOL of FEMPTY, is skipped and leaves a gap
                // instead of a point.
                if (!double.IsNaN(tempRange[i]) && Math.Abs(tempRange[i] - VALVARIAPreDefineValue.FEMPTY) > VALVARIAPreDefineValue.TOL)
                {
                    try
                    {
                        Point cutTagCurvePoint = new Point();
                        cutTagCurvePoint.X = tempRange[i];
                        // The yield is offset by firstYieldPoint and scaled by CutFraction/100.
                        // For example, yield point 50 with CutFraction 15 and offset 20 gives 20 +
                        // 50 × 15 / 100 = 27.5.
                        cutTagCurvePoint.Y = firstYieldPoint + YieldPoints31[i] * CutFraction / 100;
                        cutTagCurveData.Add(cutTagCurvePoint);
                        // lastYieldPoint is set only from the final 100 % point, so it stays 0
                        // when that temperature is missing.
                        if (i == YieldPoints31.Count() - 1) //i==30
                        {
                            lastYieldPoint = cutTagCurvePoint.Y;
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        private void AddRealDataToGraphForAssays(List<IValvariaAssay> assaylist)
        {
            // Read once, so the sharp-mode dictionary key and table name match those built under
            // the same basis.
            PlotProperty SelectedPropertyToPlot = this.SelectedProperty;
            if (IsSharpSeparation)
            {
                // Vertical boundary lines are drawn before the curves, from the
                // DecorateLineDataPoint list filled by PrepareDecoratePoints.
                DrawDecorateLines(); //reuse decorate line to mark IBP and FBP for fraction
                //Sharp Separation, one curve for one assay.
                foreach (IValvariaAssay assay in assaylist)
                {
                    // Both lookups use indexers, so the series and the table must already exist
                    // for this assay and property, as InitGraph and UpdateSelectedAssays ensure.
                    var tempDS = AssayDataSeriesDict[assay][SelectedPropertyToPlot.Property].DataSource as IPlotDataStore;
                    // Old points are cleared, then the table rows are copied in order.
                    tempDS.Clear();
                    foreach (DataRow row in AssayDataSetDict[assay].Tables[CurvePrefixStr + SelectedPropertyToPlot.Property].Rows)
                    {
                        double temp = (double)row[TEMPERATURE];
                        double value = (double)row[VALUE];
                        tempDS.AddPoint(temp, value);
                    }
                    // OnDataPointsLack is told whether fewer than two points were added.
                    OnDataPointsLack(tempDS.Count < 2, AssayDataSeriesDict[assay][SelectedPropertyToPlot.Property]);
                }//foreach (IValvariaAssay assay in assaylist)
            }
            if(!IsSharpSeparation)
            {
                //Overlaps, one curve for one cut of one assay.
                foreach (IValvariaAssay assay in assaylist)
                {
                    // This first pass over all cut tables only finds the lowest temperature.
                    // minimumX starts at 0, never increases, and keeps its value across calls.
                    foreach (string strCut in AvailableCutTagList)
                    {
                        if (AssayDataSeriesDict[assay].ContainsKey(strCut)
                            && AssayDataSetDict[assay].Tables != null
                            && AssayDataSetDict[assay].Tables.Contains(strCut))
                        {
                            foreach (DataRow row in AssayDataSetDict[assay].Tables[strCut].Rows)
                            {
                                double temp = (double)row[TEMPERATURE];
                                double value = (double)row[VALUE];
                                if (minimumX > temp)
                                {
                                    minimumX = temp;
                                }
                            }
                        }
                    }

                    foreach (string strCut in AvailableCutTagList)
                    {
                        if (AssayDataSeriesDict[assay].ContainsKey(strCut))
                        {
                            //Clear the old data
                            var tempDS = AssayDataSeriesDict[assay][strCut].DataSource as IPlotDataStore;

                            tempDS.Clear();

                            // With no table for this cut, the series stays empty and is reported
                            // as lacking points.
                            if (!(AssayDataSetDict[assay].Tables != null && AssayDataSetDict[assay].Tables.Contains(strCut)))
                            {
                                OnDataPointsLack(tempDS.Count < 2, AssayDataSeriesDict[assay][strCut]);
                            }
                            else
                            {
                                foreach (DataRow row in AssayDataSetDict[assay].Tables[strCut].Rows)
                                {
                                    double temp = (double)row[TEMPERATURE];
                                    double value = (double)row[VALUE];

                                    tempDS.AddPoint(temp, value);


                                }
                                OnDataPointsLack(tempDS.Count < 2, AssayDataSeriesDict[assay][strCut]);
                                // For each non-empty cut curve, an extra series is added at the
                                // cut's last yield. It runs from min(minimumX, 0) to 20
                                // temperature units past the cut's last temperature. For example,
                                // a last point of (350, 42) with minimumX 0 gives the points (0,
                                // 42) and (370, 42).
                                if (tempDS != null && tempDS.Count > 0)
                                {
                                    var ptutext = plotgraph.NewDataSeries();
                                    // The DecorateLine tag keeps this helper series out of
                                    // LegendList and IsLegendVisibleOnChange.
                                    ptutext.Tag = "DecorateLine";
                                    var ptuTempDS = ptutext.DataSource as IPlotDataStore;
                                    ptutext.LineStyle = LineStyle.Solid;
                                    ptutext.LineColour = PredefinedDataSeriesColor.RawcutDataSeriesColor;
                                    ptutext.FillBrush = new SolidColorBrush(ptutext.LineColour);
                                    ptutext.SymbolColour = ptutext.LineColour;
                                    ptutext.SymbolStyle = SymbolStyle.Round;
                                    ptutext.LineWidth = 0.5;
                                    ptutext.SetVisualElementVisibility(PlotSeriesVisualElements.Line, false);
                                    ptuTempDS.DataSourceType = PlotDataSourceType.Functional;
                                    var usingX = minimumX < 0 ? minimumX : 0;
                                    ptuTempDS.AddPoint(usingX, (double)tempDS.Last().Y, string.Empty, true, null, true);
                                    ptuTempDS.AddPoint((double)tempDS.Last().X + 20, (double)tempDS.Last().Y);
                                    ptutext.SetVisualElementVisibility(PlotSeriesVisualElements.Symbol, false);
                                }

                            }
                        }
                    }
                } //foreach (IValvariaAssay assay in assaylist)
            } //if(!IsSharpSeparation)
        }

        private void PrepareDecoratePoints()
        {
            // Numbers are parsed with en-GB and AllowDecimalPoint only, so a sign, spaces or a
            // thousands separator make parsing fail and that boundary adds no point. The empty
            // strings stored for light-end tags add none either.
            var nfo = NumberStyles.AllowDecimalPoint;
            var provider = CultureInfo.CreateSpecificCulture("en-GB");
            // Points from earlier runs are removed first.
            DecoratePointClear();
            if (IsSharpSeparation)
            {
                // Sharp mode uses all available cut tags, while overlaps mode uses the selected
                // tower's distillate tags. The chosen list also replaces AvailableCutTagList.
                AvailableCutTagList = GetAvailableCutTagList();
            }
            else
            {
                AvailableCutTagList = GetProductTagList();
            }
            foreach (var tag in AvailableCutTagList)
            {
                var templist = FindCutTemperatureRangeByTag(tag);
                // Entries 2 and 3 are the lower and upper temperatures. Each becomes a point at
                // yield 0.
                if (double.TryParse(templist[2], nfo, provider, out double lowtemp))
                {
                    var newpoint = new Point(lowtemp, 0);
                    // A temperature already present is not added again, so adjacent cuts that
                    // share a boundary produce one line.
                    if (!DecoratePointExist(newpoint))
                    {
                        DecorateLineDataPoint.Add(newpoint);
                    }
                }
                if (double.TryParse(templist[3], nfo, provider, out double hightmp))
                {
                    var newpoint = new Point(hightmp, 0);
                    if (!DecoratePointExist(newpoint))
                    {
                        DecorateLineDataPoint.Add(newpoint);
                    }
                }
            }
        }

        /// <summary>
        /// Compares X only, with exact equality. Y is always 0 for these points.
        /// </summary>
        private bool DecoratePointExist(Point point)
        {
            if (DecorateLineDataPoint == null || DecorateLineDataPoint.Count == 0)
            {
                return false;
            }
            foreach (Point temppoint in DecorateLineDataPoint)
            {
                if (temppoint.X == point.X)
                {
                    return true;
                }
            }
            return false;
        }

        private void DecoratePointClear()
        {
            if (DecorateLineDataPoint != null && DecorateLineDataPoint.Count > 0)
            {
                DecorateLineDataPoint.Clear();
            }
        }

        /// <summary>
        /// Boundary temperatures of the cuts, each stored as (temperature, 0). DrawDecorateLines
        /// turns each one into a vertical line with labels.
        /// </summary>
        private List<Point> DecorateLineDataPoint = new List<Point>();

        private void DrawDecorateLines()
        {
            // Nothing is drawn when there are no boundary points.
            if (DecorateLineDataPoint != null && DecorateLineDataPoint.Count > 0)
            {
                var tempplot = plotgraph;
                IDataSeries ptutext;
                IPlotDataStore ptuTempDS;

                if (DataSeriesCollection != null)
                {
                    // An existing DecorateLine series is reused and cleared, so repeated calls
                    // keep all vertical lines in a single series.
                    var theds = DataSeriesCollection.FirstOrDefault(d => d.Tag as string == "DecorateLine");
                    if (theds != null)
                    {
                        ptutext = theds;
                    }
                    else
                    {
                        ptutext = tempplot.NewDataSeries();
                        ptutext.Tag = "DecorateLine";
                    }
                }
                else
                {
                    ptutext = tempplot.NewDataSeries();
                    ptutext.Tag = "DecorateLine";
                }
                ptuTempDS = ptutext.DataSource as IPlotDataStore;
                ptuTempDS.Clear();
                ptutext.LineStyle = LineStyle.Solid;
                ptutext.LineColour = PredefinedDataSeriesColor.RawcutDataSeriesColor;
                ptutext.FillBrush = new SolidColorBrush(ptutext.LineColour);
                ptutext.SymbolColour = ptutext.LineColour;
                ptutext.SymbolStyle = SymbolStyle.Round;
                ptutext.LineWidth = 0.5;
                ptutext.SetVisualElementVisibility(PlotSeriesVisualElements.Line, false);
                ptuTempDS.DataSourceType = PlotDataSourceType.Functional;
                foreach (var point in DecorateLineDataPoint)
                {
                    // Each boundary adds two points, from yield 0 to 100, so after n boundaries
                    // the store holds 2n points. The branches below use that count to tell the
                    // first and last boundary apart.
                    ptuTempDS.AddPoint(point.X, 0.0, string.Empty, true, null, true);
                    ptuTempDS.AddPoint(point.X, 100.0);
                    // A count of 2 means the first boundary. It gets one label at the bottom,
                    // rotated −90° and tagged 1stVLineLow. With a single boundary, only this
                    // branch runs.
                    if (ptuTempDS.Count == 2) //VerticalLine
                    {
                        var brTemper = new GraphTextAnnotation(tempplot);
                        var testRT = new PlotTextBox();
                        testRT.annotation = (GraphTextAnnotation)brTemper;
                        testRT.RT.Angle = -90;
                        // UpdateFlipCoordinatesStatus matches these tag texts to re-anchor and
                        // rotate the labels, so renaming them changes flipping.
                        testRT.Tag = "1stVLineLow";
                        brTemper.Content.RenderTransform = testRT.RT;
                        // The label text is the temperature, formatted with the current culture,
                        // followed by a space.
                        brTemper.Text = point.X.ToString() + " ";
                        brTemper.PointSize = 10.0;
                        brTemper.Content.RenderTransformOrigin = new Point(0, 0);
                        brTemper.Content.AddChild(testRT, new Point(0, 0));
                        brTemper.Content.Tag = testRT;
                        brTemper.SetPosition(point.X, 0, PlotAxisID.X1, PlotAxisID.Y1);
                        brTemper.ContentAnchor = GraphElementPosition.InsideBottomRight;
                        brTemper.ZOrder = AnnotationZOrder.Back;
                        brTemper.FontFamily = new FontFamily("Times New Roman");
                        tempplot.AnnotationCollection.Add(brTemper);
                    }
                    else if (ptuTempDS.Count / 2 == DecorateLineDataPoint.Count) //VerticalLine
                    {
                        // Reached for the last boundary, once the store holds two points per
                        // boundary. It gets one label at the top, offset 2.5 to the right, rotated
                        // 90° and tagged LastVLineUp.
                        var brTemper = new GraphTextAnnotation(tempplot);
                        var testRT = new PlotTextBox();
                        testRT.annotation = (GraphTextAnnotation)brTemper;
                        testRT.RT.Angle = 90;
                        testRT.Tag = "LastVLineUp";
                        brTemper.PointSize = 10.0;
                        brTemper.Text = point.X.ToString() + " ";
                        brTemper.Content.RenderTransform = testRT.RT;
                        brTemper.Content.RenderTransformOrigin = new Point(0, 0);
                        brTemper.ContentAnchor = GraphElementPosition.InsideBottomRight;
                        brTemper.Content.AddChild(testRT, new Point(0, 0));
                        brTemper.Content.Tag = testRT;
                        brTemper.SetPosition(point.X + 2.5, 100.0, PlotAxisID.X1, PlotAxisID.Y1);
                        brTemper.Content.RenderTransformOrigin = new Point(0, 0);
                        brTemper.ContentAnchor = GraphElementPosition.InsideBottomRight;
                        brTemper.ZOrder = AnnotationZOrder.Back;
                        brTemper.FontFamily = new FontFamily("Times New Roman");
                        tempplot.AnnotationCollection.Add(brTemper);
                    }
                    else //VerticalLine
                    {
                        // Boundaries between the first and the last get both a bottom label
                        // (VLineLow, −90°) and a top label (VLineUp, 90°, offset 2.5). For
                        // example, boundaries 100, 200 and 300 give 1stVLineLow at 100, VLineLow
                        // and VLineUp at 200, and LastVLineUp at 300.
                        var brTemper = new GraphTextAnnotation(tempplot);
                        var testRT = new PlotTextBox();
                        testRT.annotation = (GraphTextAnnotation)brTemper;
                        testRT.RT.Angle = -90;
                        testRT.Tag = "VLineLow";
                        brTemper.PointSize = 10.0;
                        brTemper.Text = point.X.ToString() + " ";
                        brTemper.Content.RenderTransform = testRT.RT;
                        brTemper.Content.RenderTransformOrigin = new Point(0, 0);
                        brTemper.Content.AddChild(testRT, new Point(0, 0));
                        brTemper.Content.Tag = testRT;
                        brTemper.SetPosition(point.X, 0, PlotAxisID.X1, PlotAxisID.Y1);
                        brTemper.ContentAnchor = GraphElementPosition.InsideBottomRight;
                        brTemper.ZOrder = AnnotationZOrder.Back;
                        brTemper.FontFamily = new FontFamily("Times New Roman");
                        tempplot.AnnotationCollection.Add(brTemper);
                        var brTemper2 = new GraphTextAnnotation(tempplot);
                        var testRT2 = new PlotTextBox();
                        testRT2.annotation = (GraphTextAnnotation)brTemper2;
                        testRT2.RT.Angle = 90;
                        testRT2.Tag = "VLineUp";
                        brTemper2.PointSize = 10.0;
                        brTemper2.Text = point.X.ToString() + " ";
                        brTemper2.Content.RenderTransform = testRT2.RT;
                        brTemper2.Content.AddChild(testRT2, new Point(0, 0));
                        brTemper2.Content.Tag = testRT2;
                        brTemper2.SetPosition(point.X + 2.5, 100, PlotAxisID.X1, PlotAxisID.Y1);
                        brTemper2.Content.RenderTransformOrigin = new Point(0, 0);
                        brTemper2.ContentAnchor = GraphElementPosition.InsideBottomRight;
                        brTemper2.ZOrder = AnnotationZOrder.Back;
                        brTemper2.FontFamily = new FontFamily("Times New Roman");
                        tempplot.AnnotationCollection.Add(brTemper2);
                    }
                }
                // Point symbols of the boundary series are hidden after all points are added.
                ptutext.SetVisualElementVisibility(PlotSeriesVisualElements.Symbol, false);
            }
        }

        public void LiveUpdateWhenRecutChange()
        {
        }

        /// <summary>
        /// For an assay cut bounded by Tlower and Tupper, computes the distillation temperature at
        /// each of the 31 yield points and the cut's yield fraction by weight or volume.
        /// </summary>
        private void GetSharpDistTempForCutTag(IValvariaAssay assay, string CutTagName, double Tlower, double Tupper, out List<double> TempPoints, out double CutFraction)
        {
            TempPoints = new List<double>();
            CutFraction = 0;
            IValvariaUnitTable unitTable = this.Container.Resolve<IValvariaUnitTable>();
            var _case = this.Container.Resolve<IValvariaDocument>().GetCurrentCase();
            IValvariaUnitValue TemperatureUnit = _case.CurrentUnits.GetUnitValueForDimension("Temperature");
            // The cut temperature unit is preferred. When it is empty, the case's current
            // temperature unit is used for both the bounds and the results.
            string tempUnit = GetCutTemperatureUnit();
            IValvariaUnitValue convertUnit;
            if (string.IsNullOrEmpty(tempUnit))
            {
                convertUnit = TemperatureUnit;
            }
            else
            {
                convertUnit = unitTable.FindDimension("Temperature").FindValue(tempUnit);
            }
            // A cuts table named SharpDistillation holds one cut bounded by the given temperatures
            // in the chosen unit.
            IValvariaPropertiesForCutsTable tempcurves = assay.CreatePropertiesForCutsTable("SharpDistillation");
            IValvariaCutDescription tempcut = tempcurves.Cuts.CreateCut();
            tempcut.LowerTemperature.SetValueInUnits(Tlower, convertUnit);
            tempcut.UpperTemperature.SetValueInUnits(Tupper, convertUnit);
            string strTemp = string.Empty;
            if (IsByWt == true)
            {
                strTemp = "Distillation Mass @ X Pct";
            }
            else
            {
                strTemp = "Distillation Vol @ X Pct";
            }
            // One property instance is created per yield point, with its parameter set in percent.
            // An invalid result is stored as FEMPTY, so the list holds exactly numYield entries.
            for (int i = 0; i < numYield; ++i)
            {
                IValvariaPropertyInstance property = tempcurves.Properties.CreatePropertyInstance(strTemp);
                double value = YieldPoints31[i];
                string v2 = "%";
                // Each instance uses the method held in DistillationType.
                property.Method = DistillationType;
                IValvariaUnitValue unitvalue = unitTable.FindDimension(property.Property.ParameterUnitDimensionName).FindValue(v2);
                property.Parameter.SetValueInUnits(value, unitvalue);
                IValvariaPropertyValue workValue = assay.CutProperty(property, tempcut);
                double TempValue = VALVARIAPreDefineValue.FEMPTY;
                if (workValue.VType == ValvariaValueType.Valid)
                {
                    TempValue = workValue.GetValueInUnits(convertUnit);
                }
                TempPoints.Add(TempValue);
            }
            var cutFractionName = string.Empty;
            if (IsByWt)
            {
                cutFractionName = "CutYieldByWt";
            }
            else
            {
                cutFractionName = "CutYieldByVol";
            }
            // The cut yield is taken by weight or by volume according to IsByWt, in SI units.
            // CutFraction stays 0 unless the value is valid.
            IValvariaPropertyInstance fractionmass = tempcurves.Properties.CreatePropertyInstance(cutFractionName);
            IValvariaPropertyValue CutFractionValue = assay.CutProperty(fractionmass, tempcut);
            if (CutFractionValue.VType == ValvariaValueType.Valid)
            {
                CutFraction = CutFractionValue.ValueSI;
            }
        }

        /// <summary>
        /// Builds one cut's yield curve from GetSharpDistTempForCutTag, using the same offset and
        /// scaling rules as GetDataCurveForEachCutTag.
        /// </summary>
        private void GetSharpDistDataCurveForEachCutTag(IValvariaAssay assay, string CutTagName, double NewIBP, double NewFBP, out List<Point> CutTagCurveData, double FirstYieldPoint, out double LastYieldPoint)
        {
            CutTagCurveData = new List<Point>();
            LastYieldPoint = 0;
            List<double> tempRange = new List<double>();
            double CutFraction = 0;
            GetSharpDistTempForCutTag(assay, CutTagName, NewIBP, NewFBP, out tempRange, out CutFraction);

            //The number of YieldPoints is fixed with 31, while the logic is not
            if (tempRange == null || YieldPoints31.Count() != tempRange.Count())
            {
                return;
            }
            // If the first and last temperatures differ by less than 0.1, all temperatures are
            // replaced by an even spread from NewIBP to NewFBP. For example, 100 to 160 over 31
            // points gives steps of 2, so point 0 is 100 and point 30 is 160.
            var ifAllTempsAllTheSame = tempRange.First();
            var allother = tempRange.Last();
            if (Math.Abs(ifAllTempsAllTheSame - allother) < 0.1)
            {
                var newTempDelta = NewFBP - NewIBP;
                for (int y = 0; y < tempRange.Count(); y++)
                {
                    var newdtemp = NewIBP + y * (newTempDelta / (tempRange.Count() - 1));
                    tempRange[y] = newdtemp;
                }
            }
            for (int i = 0; i < YieldPoints31.Count(); i++)
            {
                // NaN or FEMPTY temperatures are skipped, and only a valid 100 % point sets
                // LastYieldPoint.
                if (!double.IsNaN(tempRange[i]) && Math.Abs(tempRange[i] - VALVARIAPreDefineValue.FEMPTY) > VALVARIAPreDefineValue.TOL)
                {
                    try
                    {
                        Point cutTagCurvePoint = new Point();
                        cutTagCurvePoint.X = tempRange[i];
                        cutTagCurvePoint.Y = FirstYieldPoint + YieldPoints31[i] * CutFraction / 100;
                        CutTagCurveData.Add(cutTagCurvePoint);
                        if (i == YieldPoints31.Count() - 1) //i==30
                        {
                            LastYieldPoint = cutTagCurvePoint.Y;
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Set axis titles according to Flip Coordinates, Sharpseparation status and unit settings.
        /// </summary>
        private void SetAxisTitle()
        {
            IValvariaUnitTable unitTable = this.Container.Resolve<IValvariaUnitTable>();
            var _case = this.Container.Resolve<IValvariaDocument>().GetCurrentCase();
            
            var tunit = _case.CurrentUnits.GetUnitValueForDimension("Temperature");
            // The cut temperature unit is preferred. When it is empty, the name of the case's
            // current temperature unit is used.
            string tempUnit = GetCutTemperatureUnit();
            if (string.IsNullOrEmpty(tempUnit))
            {
                tempUnit = tunit.Name;
            }
            var unittext = string.Empty;
            IGraphAxis x1axis = plotgraph.Axes.GetAxis(PlotAxisID.X1);
            IGraphAxis y1axis = plotgraph.Axes.GetAxis(PlotAxisID.Y1);
            string proptitle = SelectedProperty.Property;
            var byvol = VALVARIAPlotResource.BasisStrList_Volume;
            // The basis text is the volume or weight resource plus " %". Any SelectedBasisItem
            // other than the volume text gives weight.
            unittext = SelectedBasisItem == byvol ? VALVARIAPlotResource.BasisStrList_Volume + " %" : VALVARIAPlotResource.BasisStrList_Weight + " %";

            // When flipped, temperature goes on Y and the basis on X; otherwise it is the reverse.
            // Both separation modes get the same titles. For example, volume basis and unit C,
            // unflipped, gives X = TemperatureString + " (C)" and Y = the volume text + " %".
            if (IsFlipCoordinates)
            {
                if (IsSharpSeparation)
                {
                    y1axis.Title = VALVARIAPlotResource.TemperatureString + " (" + tempUnit + ")";
                    x1axis.Title = unittext;
                }
                else
                {
                    y1axis.Title = VALVARIAPlotResource.TemperatureString + " (" + tempUnit + ")";
                    x1axis.Title = unittext;
                }
            }
            else
            {
                if (IsSharpSeparation)
                {
                    y1axis.Title = unittext;
                    x1axis.Title = VALVARIAPlotResource.TemperatureString + " (" + tempUnit + ")";
                }
                else
                {
                    y1axis.Title = unittext;
                    x1axis.Title = VALVARIAPlotResource.TemperatureString + " (" + tempUnit + ")";
                }
            }
        }

        /// <summary>
        /// Return the OverlapYUnit
        /// </summary>
        /// <returns>Weight percent or volume percent.</returns>
        private string GetOverlapUnit()
        {
            // Looks up the cut-crudes view model again on each call. The result is empty when that
            // view model is missing or does not implement IValvariaPlotsForRecut.
            string rc = string.Empty;
            var options = Container.Resolve<IValvariaOptions>();
            var cutcrudesviewmodel = VALVARIAUtility.FindCutCrudesViewModel(Container, options.CurrentPimsBranch);
            if (cutcrudesviewmodel != null)
            {
                if (cutcrudesviewmodel is IValvariaPlotsForRecut)
                {
                    rc = (cutcrudesviewmodel as IValvariaPlotsForRecut).GetOverlapUnit();
                }
            }
            return rc;
        }

        /// <summary>
        /// Change the axes titles, axes layout, series layout and dropline layout according to current flip coordinates status.
        /// </summary>
        private void UpdateFlipCoordinatesStatus()
        {
            // Titles are updated first to match the new orientation.
            SetAxisTitle();
            if (IsFlipCoordinates) //exchange coordinates
            {
                // Every series, decorate lines included, is mapped to swapped axes.
                foreach (IDataSeries dataSeries in plotgraph.DataSeriesCollection)
                {
                    dataSeries.SetAxisMapping(PlotAxisID.Y1, PlotAxisID.X1, PlotAxisID.XAndYAxesInEveryX1Y1GraphView);
                }
            }
            else //reset coordinates
            {
                foreach (IDataSeries dataSeries in plotgraph.DataSeriesCollection)
                {
                    dataSeries.SetAxisMapping(PlotAxisID.X1, PlotAxisID.Y1, PlotAxisID.XAndYAxesInEveryX1Y1GraphView);
                }
            }

            //update annotations according to flip coordinates
            foreach (IGraphAnnotation annotation in plotgraph.AnnotationCollection)
            {
                // Only annotations with child content are handled. Their Content.Tag is expected
                // to be the PlotTextBox set by DrawDecorateLines.
                if (annotation.Content != null && annotation.Content.Children != null && annotation.Content.Children.Count != 0)
                {
                    var trans = annotation.Content.Tag as PlotTextBox;
                    // Tags containing "vline", ignoring case, select the boundary labels.
                    if (!string.IsNullOrEmpty(trans.Tag.ToString()) && trans.Tag.ToString().ToLowerInvariant().Contains("vline"))
                    {
                        if (IsFlipCoordinates)
                        {
                            if (string.Equals(trans.Tag.ToString(), "1stVLineLow"))
                            {
                                annotation.ContentAnchor = GraphElementPosition.InsideTopLeft;
                            }
                            else if (string.Equals(trans.Tag.ToString(), "LastVLineUp"))
                            {
                                annotation.ContentAnchor = GraphElementPosition.InsideTopRight;
                                annotation.Content.RenderTransformOrigin = new Point(1, 0);
                            }
                            else if (string.Equals(trans.Tag.ToString(), "VLineUp"))
                            {
                                annotation.ContentAnchor = GraphElementPosition.InsideTopRight;
                                annotation.Content.RenderTransformOrigin = new Point(1, 0);
                            }
                            else if (string.Equals(trans.Tag.ToString(), "VLineLow"))
                            {
                                annotation.ContentAnchor = GraphElementPosition.InsideTopLeft;
                            }
                            // Flipped labels are drawn unrotated, with anchors chosen by whether
                            // they belong to the low or high end of a line.
                            trans.RT.Angle = 0;
                            // The position is swapped, X for Y, in both directions. This restores
                            // the original place only because the IsFlipCoordinates setter calls
                            // this method once per actual change.
                            annotation.SetPosition(annotation.PositionInfo.YValue, annotation.PositionInfo.XValue, PlotAxisID.X1, PlotAxisID.Y1);
                        }
                        else
                        {
                            if (string.Equals(trans.Tag.ToString(), "VLineUp") || string.Equals(trans.Tag.ToString(), "LastVLineUp"))
                            {
                                trans.RT.Angle = 90;
                                annotation.Content.RenderTransformOrigin = new Point(0, 0);
                                annotation.ContentAnchor = GraphElementPosition.InsideBottomRight;
                            }
                            if (string.Equals(trans.Tag.ToString(), "VLineLow") || string.Equals(trans.Tag.ToString(), "1stVLineLow"))
                            {
                                trans.RT.Angle = -90;
                                annotation.ContentAnchor = GraphElementPosition.InsideBottomRight;
                            }
                            annotation.SetPosition(annotation.PositionInfo.YValue, annotation.PositionInfo.XValue, PlotAxisID.X1, PlotAxisID.Y1);
                        }
                    }
                }
            }
            // The plot is refreshed before the axis limits are read from the new layout.
            PlotRefresh();
            UpdateAxesScaling();
        }

        /// <summary>
        /// Update xmin, xmax, ymin, ymax for plot axes, it will also force plot refresh and set axes scaling to logarithmic.
        /// </summary>
        private void UpdateAxesScaling()
        {
            // The plot is refreshed once with linear axes and then once with logarithmic axes
            // before the data ranges are read.
            IGraphAxis xaxis = plotgraph.Axes.GetAxis(PlotAxisID.X1);
            xaxis.Scaling = PlotAxisScaling.Linear;
            IGraphAxis yaxis = plotgraph.Axes.GetAxis(PlotAxisID.Y1);
            yaxis.Scaling = PlotAxisScaling.Linear;
            PlotRefresh();
            xaxis.Scaling = PlotAxisScaling.Logarithmic;
            yaxis.Scaling = PlotAxisScaling.Logarithmic;
            PlotRefresh();
            // Limits are updated only when the axis reports a valid data range.
            if (xaxis.DataRange.Minimum.Valid)
                {
                var timestoadd = 0.0;
                // A range narrower than TOL is widened by TenTimesTOL × 100 on each side. For
                // example, min = max = 50 gives xmin = 50 − TenTimesTOL × 100 and xmax = 50 +
                // TenTimesTOL × 100.
                if (Math.Abs(xaxis.DataRange.Minimum.Value - xaxis.DataRange.Maximum.Value) < VALVARIAPreDefineValue.TOL)
                {
                    timestoadd = VALVARIAPreDefineValue.TenTimesTOL * 100;
                }
                xmin = VALVARIAPlotAxisScaleViewModel.FormatDouble(xaxis.DataRange.Minimum.Value - timestoadd);
                xmax = VALVARIAPlotAxisScaleViewModel.FormatDouble(xaxis.DataRange.Maximum.Value + timestoadd);
                }
            if (yaxis.DataRange.Minimum.Valid)
                {
                var timestoadd = 0.0;
                // The same widening rule applies to the Y range.
                if (Math.Abs(yaxis.DataRange.Minimum.Value - yaxis.DataRange.Maximum.Value) < VALVARIAPreDefineValue.TOL)
                {
                    timestoadd = VALVARIAPreDefineValue.TenTimesTOL * 100;
                }
                ymin = VALVARIAPlotAxisScaleViewModel.FormatDouble(yaxis.DataRange.Minimum.Value - timestoadd);
                ymax = VALVARIAPlotAxisScaleViewModel.FormatDouble(yaxis.DataRange.Maximum.Value + timestoadd);
            }
        }

        /// <summary>
        /// This function updates the PlotViewModel according to the updated assays. It will NOT change the settings of the plot control. 
        /// RePlot the distillation quality curve if assays added or deleted or assays names are changed
        /// </summary>
        /// <param name="assays">Updated assays</param>
        public override void UpdateSelectedAssays(List<IValvariaAssay> assays)
        {
            // Does nothing until InitGraph has completed once.
            if (!isInitialized) { return; }
            this.SelectedAssays = assays;
            base.UpdateSelectedAssays(assays);
            // All series and annotations are removed, so curves, decorate lines and labels are all
            // rebuilt below.
            DataSeriesCollection.Clear();
            plotgraph.AnnotationCollection.Clear();
            {
                // Flip is switched off while rebuilding, so new series and labels are created in
                // normal orientation. Restoring the saved state then remaps and swaps them
                // together. Setting false when it is already false does nothing, because the
                // setter returns early.
                var tempflipcoordinates = IsFlipCoordinates;
                IsFlipCoordinates = false;
                //Check if the data needed for IDatasSeries is prepared in memory
                PrepareDataForAssays(assays);
                //Add new Data series if any assay is added, update existing data series if any assay is updated
                AddOrRefreshDataSeriesForAssays(assays);
                // In sharp mode the boundary lines are redrawn from the existing
                // DecorateLineDataPoint list.
                AddRealDataToGraphForAssays(assays);
                // Reapplies the current line and symbol style to the new series.
                CurveDisplayTypeSelectedIndexOnChange(CurveDisplayTypeSelectedIndex);
                IsFlipCoordinates = tempflipcoordinates;
            }
            SetAxisTitle();
            // Titles are set after the flip state is restored, so they match the final
            // orientation.
            PlotRefresh(); //even though we did curve display update above, we need to make sure the plot refreshes
        }

        /// <summary>
        /// This function will update the DataSeriesCollection, add new DataSeries for newly added assay if any is detected.
        /// </summary>
        /// <param name="AssayList">Updated assays</param>
        private void AddOrRefreshDataSeriesForAssays(List<IValvariaAssay> AssayList)
        {
            // Works like the series setup in InitGraph, except that a known assay's old series are
            // first taken out of DataSeriesCollection before the new dictionary replaces them.
            foreach (IValvariaAssay assay in AssayList)
            {
                if (IsSharpSeparation)
                {
                    //Sharp separation, one data series for one assay.
                    var dict = new Dictionary<string, IDataSeries>();

                    var ds = plotgraph.NewDataSeries();
                    DefaultLineSettings(ds, assay, assay.uuid.ToString());
                    dict.Add(SelectedProperty.Property, ds);

                    // Old series are looked up through the dictionary kept from the previous build
                    // and removed only if the collection still holds them.
                    if (AssayDataSeriesDict.ContainsKey(assay))
                    {
                        foreach (KeyValuePair<string, IDataSeries> item in AssayDataSeriesDict[assay])
                        {
                            //remove old datasereis
                            if (DataSeriesCollection.Contains(item.Value))
                            {
                                DataSeriesCollection.Remove(item.Value);
                            }
                        }
                        AssayDataSeriesDict[assay] = dict;
                    }
                    else
                    {
                        AssayDataSeriesDict.Add(assay, dict);
                    }
                }//if (IsSharpSeparation)
                else if (!IsSharpSeparation)
                {
                    //Overlaps, one curve for one cut of one assay.
                    //create a dictionary of <cut, IDataSeries> for each assay
                    var dict = new Dictionary<string, IDataSeries>();

                    foreach (string strCut in AvailableCutTagList)
                    {
                        var ds = plotgraph.NewDataSeries();
                        DefaultLineSettings(ds, assay, strCut);
                        dict.Add(strCut, ds);
                    }
                    if (AssayDataSeriesDict.ContainsKey(assay))
                    {
                        foreach (KeyValuePair<string, IDataSeries> item in AssayDataSeriesDict[assay])
                        {
                            //remove old data series
                            if (DataSeriesCollection.Contains(item.Value))
                            {
                                DataSeriesCollection.Remove(item.Value);
                            }
                        }
                        AssayDataSeriesDict[assay] = dict;
                    }
                    //add data series dictionary to Dictionary<assay, dictionary<property, IDataSeries>> for each assay
                    else
                    {
                        AssayDataSeriesDict.Add(assay, dict);
                    }
                }//if (!IsSharpSeparation)
            }
        }

        /// <summary>
        /// Handle IsLegendVisible in derived class.
        /// </summary>
        protected override void IsLegendVisibleOnChange()
        {
            // Symbols of visible curve series follow IsLegendVisible. DecorateLine series and
            // series with no tag are skipped, and with no series at all nothing is refreshed.
            if (DataSeriesCollection.Count > 0)
            {
                DataSeriesCollection.ToList().ForEach(ds =>
                {
                    if (ds.Visible && ds.Tag != null && ds.Tag.ToString() != "DecorateLine")
                        {
                            ds.SetVisualElementVisibility(PlotSeriesVisualElements.Symbol, IsLegendVisible);
                        }
                    
                }
                );
                PlotRefresh();
            }
        }

        /// <summary>
        /// Set symbol display for active data series when curve display type selection is changed.
        /// </summary>
        protected override void CurveDisplayTypeSelectedIndexOnChange(int index)
        {

            foreach (IDataSeries dataSeries in plotgraph.DataSeriesCollection)
            {
                // Only curve series tagged with SeriesTagObject are restyled.
                if (dataSeries.Tag != null && dataSeries.Tag is SeriesTagObject)
                {
                    var TempDS = dataSeries.DataSource as IPlotDataStore;
                    // Index 0 shows lines and symbols, 1 shows lines only with per-point symbols
                    // hidden, and 2 shows symbols only. Any other index changes no style but still
                    // refreshes.
                    if (index == 0)
                    {
                        dataSeries.LineStyle = LineStyle.Solid;
                        dataSeries.SymbolStyle = SymbolStyle.RoundWithLine;
                        TempDS.ToList().ForEach(p =>
                        {
                            p.HideSymbol = false;
                        });

                    }
                    if (index == 1)
                    {
                        dataSeries.LineStyle = LineStyle.Solid;
                        dataSeries.SymbolStyle = SymbolStyle.Round;
                        TempDS.ToList().ForEach(p =>
                        {
                            p.HideSymbol = true;
                        });

                    }
                    if (index == 2)
                    {
                        dataSeries.LineStyle = LineStyle.HiddenLine;
                        dataSeries.SymbolStyle = SymbolStyle.RoundWithLine;
                        TempDS.ToList().ForEach(p =>
                        {
                            p.HideSymbol = false;
                        });

                    }
                }

            }
            PlotRefresh();
        }

        /// <summary>
        /// This function is called when an assay is deleted. 
        /// </summary>
        /// <param name="assay">The assay which is deleted</param>
        private void RemoveDataSeriesForAssay(IValvariaAssay assay)
        {
            // Assays not in the series map are ignored.
            if (!AssayDataSeriesDict.ContainsKey(assay))
            {
                return;
            }
            //Remove old data series
            foreach (KeyValuePair<string, IDataSeries> item in AssayDataSeriesDict[assay])
            {
                //remove old data series
                if (DataSeriesCollection.Contains(item.Value))
                {
                    // Only the plot collection changes. The dictionaries keep the assay's entries.
                    DataSeriesCollection.Remove(item.Value);
                }
            }
            PlotRefresh();
            UpdateAxesScaling();
        }

        /// <summary>
        /// Rename data series for an assay whose name is changed.
        /// </summary>
        private void RenameDataSeriesForAssay(IValvariaAssay assay)
        {
            if (!AssayDataSeriesDict.ContainsKey(assay))
            {
                return;
            }
            // Labels follow the same patterns as DefaultLineSettings. Data is not recomputed.
            PlotProperty SelectedPropertyToPlot = this.SelectedProperty;
            if (IsSharpSeparation)
            {
                if (AssayDataSeriesDict[assay].ContainsKey(SelectedPropertyToPlot.Property))
                {
                    IDataSeries ds = AssayDataSeriesDict[assay][SelectedPropertyToPlot.Property];
                    var tempDS = ds.DataSource as IPlotDataStore;
                    string DSLabel = assay.Name;
                    ds.Label = DSLabel;
                    OnDataPointsLack(tempDS.Count < 2, ds);
                }
            }
            else
            {
                foreach (string strCut in AvailableCutTagList)
                {
                    if (AssayDataSeriesDict[assay].ContainsKey(strCut))
                    {
                        IDataSeries ds = AssayDataSeriesDict[assay][strCut];
                        var tempDS = ds.DataSource as IPlotDataStore;
                        string DSLabel = strCut + " in " + assay.Name;
                        ds.Label = DSLabel;
                        OnDataPointsLack(tempDS.Count < 2, ds);
                    }
                }
            }
            PlotRefresh();
        }

        /// <summary>
        /// Update data series for an assay whose data is changed.
        /// </summary>
        private void UpdateDataSeriesForAssay(IValvariaAssay assay)
        {
            // Runs the same pipeline as UpdateSelectedAssays, but for one assay and without
            // clearing the plot, so other assays' series stay. In overlaps mode only this assay is
            // recut.
            if (!isInitialized) { return; }
            var AssayList = new List<IValvariaAssay>() { assay };
            PrepareDataForAssays(AssayList);
            AddOrRefreshDataSeriesForAssays(AssayList);
            AddRealDataToGraphForAssays(AssayList);
            PlotRefresh();
            UpdateAxesScaling();
        }

        #region Event Handler
        protected override void VALVARIAAssayChangeEventHandler(VALVARIAAssayChangeEventArgs args)
        {
            base.VALVARIAAssayChangeEventHandler(args);
            //Check if this is the type of Assay we have
            List<Guid> list = new List<Guid>();
            // Only ids among SelectedAssays are kept. An event for other assays returns before any
            // state changes.
            args.AssaysID.ForEach(id =>
            {
                if (SelectedAssays.Count(assay => assay.uuid == id) > 0)
                {
                    list.Add(id);
                }
            });

            if (list.Count == 0)
            {
                return;
            }
            // Both flags are raised, so ForceUpdateForLiveChange takes one of its selected-assay
            // branches.
            IsDirty = true;
            IsSelectedAssayChanged = true;
            foreach (var id in list)
            {
                switch (args.ChangedType)
                {
                    case VALVARIAAssayChangedType.Renamed:
                        // Renamed is recorded only for an id with no entry yet, since the four
                        // tested types are the only ones ever stored. A pending stronger change is
                        // not downgraded.
                        if (!(AssayChangeTypeDictionary.ContainsKey(id) && AssayChangeTypeDictionary[id] == VALVARIAAssayChangedType.Renamed) &&
                            !(AssayChangeTypeDictionary.ContainsKey(id) && AssayChangeTypeDictionary[id] == VALVARIAAssayChangedType.Deleted) &&
                            !(AssayChangeTypeDictionary.ContainsKey(id) && AssayChangeTypeDictionary[id] == VALVARIAAssayChangedType.DeleteAndRenamed) &&
                            !(AssayChangeTypeDictionary.ContainsKey(id) && AssayChangeTypeDictionary[id] == VALVARIAAssayChangedType.Characterized))
                        {
                            AssayChangeTypeDictionary.Add(id, VALVARIAAssayChangedType.Renamed);
                        }
                        break;
                    case VALVARIAAssayChangedType.Characterized:
                        // Characterized replaces a pending Renamed or DeleteAndRenamed and is
                        // ignored after Deleted. For example, Renamed followed by Characterized
                        // leaves Characterized, and its full series rebuild also applies the new
                        // name.
                        if (!(AssayChangeTypeDictionary.ContainsKey(id) && AssayChangeTypeDictionary[id] == VALVARIAAssayChangedType.Characterized) &&
                            !(AssayChangeTypeDictionary.ContainsKey(id) && AssayChangeTypeDictionary[id] == VALVARIAAssayChangedType.Deleted))
                        {
                            if (AssayChangeTypeDictionary.ContainsKey(id) && AssayChangeTypeDictionary[id] == VALVARIAAssayChangedType.Renamed)
                            {
                                AssayChangeTypeDictionary[id] = VALVARIAAssayChangedType.Characterized;
                            }
                            else if (AssayChangeTypeDictionary.ContainsKey(id) && AssayChangeTypeDictionary[id] == VALVARIAAssayChangedType.DeleteAndRenamed)
                            {
                                AssayChangeTypeDictionary[id] = VALVARIAAssayChangedType.Characterized;
                            }
                            else
                            {
                                AssayChangeTypeDictionary.Add(id, VALVARIAAssayChangedType.Characterized);
                            }
                        }
                        break;
                    case VALVARIAAssayChangedType.DeleteAndRenamed:
                        // DeleteAndRenamed replaces a pending Renamed or Characterized and is
                        // ignored after Deleted.
                        if (!(AssayChangeTypeDictionary.ContainsKey(id) && AssayChangeTypeDictionary[id] == VALVARIAAssayChangedType.DeleteAndRenamed) &&
                            !(AssayChangeTypeDictionary.ContainsKey(id) && AssayChangeTypeDictionary[id] == VALVARIAAssayChangedType.Deleted))
                        {
                            if (AssayChangeTypeDictionary.ContainsKey(id) && AssayChangeTypeDictionary[id] == VALVARIAAssayChangedType.Characterized)
                            {
                                AssayChangeTypeDictionary[id] = VALVARIAAssayChangedType.DeleteAndRenamed;
                            }
                            else if (AssayChangeTypeDictionary.ContainsKey(id) && AssayChangeTypeDictionary[id] == VALVARIAAssayChangedType.Renamed)
                            {
                                AssayChangeTypeDictionary[id] = VALVARIAAssayChangedType.DeleteAndRenamed;
                            }
                            else
                            {
                                AssayChangeTypeDictionary.Add(id, VALVARIAAssayChangedType.DeleteAndRenamed);
                            }
                        }
                        break;
                    case VALVARIAAssayChangedType.Deleted:
                        // Deleted overrides any pending type.
                        if (AssayChangeTypeDictionary.ContainsKey(id))
                        {
                            AssayChangeTypeDictionary[id] = VALVARIAAssayChangedType.Deleted;
                        }
                        else
                        {
                            AssayChangeTypeDictionary.Add(id, VALVARIAAssayChangedType.Deleted);
                        }
                        break;
                    // Created and Duplicated leave the map unchanged, although the dirty flags
                    // above are already set.
                    case VALVARIAAssayChangedType.Created:
                        break;
                    case VALVARIAAssayChangedType.Duplicated:
                        break;
                    default:
                        break;
                }
            }

            //Only execute the actual update when we are focused at this plot window
            //otherwise just do nothing as this can be done when the user activated this plot
            if (plotctrl.IsLoaded && IsDirty)
            {
                // When the control is not loaded, the update waits until plotctrl_Loaded runs.
                ForceUpdateForLiveChange();
            }
        }

        protected override void plotctrl_Loaded(object sender, RoutedEventArgs e)
        {
            // Base handling runs first, then pending changes are applied. ForceUpdateForLiveChange
            // returns at once when nothing is dirty.
            base.plotctrl_Loaded(sender, e);

            //When plot window get focus, update changes to plot
            ForceUpdateForLiveChange();
        }

        /// <summary>
        /// Force an update, either automatically or through dialog prompt
        /// </summary>
        private void ForceUpdateForLiveChange()
        {
            if (!IsDirty) { return; }
            // Dirty with no assay or unit change only clears the flag. The change map is kept.
            if (IsDirty && !IsGlobeUnitChanged && !IsSelectedAssayChanged) //LiveUpdate not applied to unit change for Overlaps
            {
                IsDirty = false;
            }
            else if (IsSelectedAssayChanged && !IsGlobeUnitChanged) //change of selected assays and no unitChange
            {
                // For assay changes without a unit change, deletions are applied first, then
                // renames, then characterizations, and the map is cleared last.
                IsSelectedAssayChanged = false;
                IsDirty = false;
                //Remove Deleted
                List<IValvariaAssay> deletedAssays = new List<IValvariaAssay>();
                // Candidates are collected first and removed afterwards, so SelectedAssays is not
                // modified while ForEach enumerates it.
                SelectedAssays.ForEach(assay =>
                {
                    if (AssayChangeTypeDictionary.ContainsKey(assay.uuid))
                    {
                        if (AssayChangeTypeDictionary[assay.uuid] == VALVARIAAssayChangedType.Deleted ||
                    AssayChangeTypeDictionary[assay.uuid] == VALVARIAAssayChangedType.DeleteAndRenamed)
                        {
                            deletedAssays.Add(assay);
                        }

                    }
                });
                if (deletedAssays.Count > 0)
                {
                    deletedAssays.ForEach(assay =>
                    {
                        RemoveDataSeriesForAssay(assay);
                        SelectedAssays.Remove(assay);
                    });
                }

                //Rename changed assays
                List<IValvariaAssay> renamedAssays = new List<IValvariaAssay>();
                // Deleted assays are already gone from SelectedAssays, so only the remaining
                // assays can be renamed or updated.
                SelectedAssays.ForEach(assay =>
                {
                    if (AssayChangeTypeDictionary.ContainsKey(assay.uuid) && AssayChangeTypeDictionary[assay.uuid] == VALVARIAAssayChangedType.Renamed)
                        {
                        renamedAssays.Add(assay);
                    }
                });
                if (renamedAssays.Count > 0)
                {
                    renamedAssays.ForEach(assay =>
                    {
                        RenameDataSeriesForAssay(assay);
                    });
                }
                //Update characterized assays
                List<IValvariaAssay> CharacterizedAssays = new List<IValvariaAssay>();
                SelectedAssays.ForEach(assay =>
                {
                    if (AssayChangeTypeDictionary.ContainsKey(assay.uuid) && AssayChangeTypeDictionary[assay.uuid] == VALVARIAAssayChangedType.Characterized)
                        {
                        CharacterizedAssays.Add(assay);
                    }
                });
                if (CharacterizedAssays.Count > 0)
                {
                    CharacterizedAssays.ForEach(assay =>
                    {
                        UpdateDataSeriesForAssay(assay);
                    });
                }

                AssayChangeTypeDictionary.Clear();
            }
            else if (IsSelectedAssayChanged && IsGlobeUnitChanged)  //change of selected assays and unitChange
            {
                // When the units changed as well, only deletions are applied. Renames and
                // characterizations are dropped along with the map.
                IsSelectedAssayChanged = false;
                IsGlobeUnitChanged = false;
                IsDirty = false;
                //Remove Deleted
                List<IValvariaAssay> deletedAssays = new List<IValvariaAssay>();
                SelectedAssays.ForEach(assay =>
                {
                    if (AssayChangeTypeDictionary.ContainsKey(assay.uuid))
                    {
                        if (AssayChangeTypeDictionary[assay.uuid] == VALVARIAAssayChangedType.Deleted ||
                    AssayChangeTypeDictionary[assay.uuid] == VALVARIAAssayChangedType.DeleteAndRenamed)
                        {
                            deletedAssays.Add(assay);
                        }

                    }
                });
                if (deletedAssays.Count > 0)
                {
                    deletedAssays.ForEach(assay =>
                    {
                        RemoveDataSeriesForAssay(assay);
                        SelectedAssays.Remove(assay);
                    });
                }
                AssayChangeTypeDictionary.Clear();
            }
            // A unit change alone clears the flags and the map without redrawing. After the branch
            // above, this condition is false because IsGlobeUnitChanged was already reset.
            if (!IsSelectedAssayChanged && IsGlobeUnitChanged) //no selected assay changes but changes in unit
            {
                IsGlobeUnitChanged = false;
                IsDirty = false;
                AssayChangeTypeDictionary.Clear();
            }
        }

        public override string SID
        {
            get
            {
                //Generate the xml code for creating PlotViewModel
                var SID = new VALVARIAXmlDataHelper();
                // The root element Plot carries Type. Under it are Assays, with one Assay Id per
                // selected assay in order; Properties, with one Property holding eight attributes
                // from SelectedProperty; and Tower, with TowerName. Restore reads the same names
                // back.
                XmlElement root = SID.CreateElement("Plot");
                root.SetAttribute("Type", "VALVARIACutQualityPlotViewModel");

                //assays
                XmlElement assayelement = SID.CreateElement("Assays");
                foreach (var assay in SelectedAssays)
                {
                    XmlElement assay1 = SID.CreateElement("Assay");
                    assay1.SetAttribute("Id", assay.uuid.ToString());
                    assayelement.AppendChild(assay1);
                }
                root.AppendChild(assayelement);

                //Properties which are currently been plotted
                XmlElement proplist = SID.CreateElement("Properties");
                XmlElement prop1 = SID.CreateElement("Property");
                prop1.SetAttribute("DimensionName", this.SelectedProperty.DimensionName);
                prop1.SetAttribute("Group", this.SelectedProperty.Group);
                prop1.SetAttribute("Method", this.SelectedProperty.Method);
                prop1.SetAttribute("ParaName", this.SelectedProperty.ParaName);
                prop1.SetAttribute("ParaUnitValue", this.SelectedProperty.ParaUnitValue);
                prop1.SetAttribute("ParaValue", this.SelectedProperty.ParaValue);
                prop1.SetAttribute("Property", this.SelectedProperty.Property);
                prop1.SetAttribute("Unit", this.SelectedProperty.Unit);
                proplist.AppendChild(prop1);
                root.AppendChild(proplist);

                //selected tower
                XmlElement towerbranch = SID.CreateElement("Tower");
                towerbranch.SetAttribute("TowerName", this.SelectedTowerItem);
                root.AppendChild(towerbranch);

                return root.OuterXml;
            }
        }

        public override void Restore(string[] sid)
        {
            // Only the first string is read, and an empty array leaves the state unchanged.
            List<Guid> AssayUuidList = new List<Guid>();
            //Add restoring property codes here if you defined new properties
            if (sid.Count() > 0)
            {
                var xml = sid[0];
                VALVARIAXmlDataHelper doc2 = new VALVARIAXmlDataHelper();
                var currentElement = doc2.ParseElement(xml);
                // A null element, or one without children, ends the restore without setting
                // InitGraphParameters.
                if (currentElement == null || !currentElement.HasChildNodes)
                {
                    return;
                }
                foreach (XmlNode node in currentElement.ChildNodes)
                {
                    // Only the first Assays element is read. Ids that are not valid GUIDs are
                    // skipped.
                    if (string.Equals(node.Name, "Assays"))
                    {
                        foreach (XmlNode subnode in node.ChildNodes)
                        {
                            if (string.Equals(subnode.Name, "Assay"))
                            {
                                Guid outVal;
                                if (Guid.TryParse(doc2.GetAttributesValue(subnode, "Id"), out outVal))
                                {
                                    AssayUuidList.Add(outVal);
                                }
                            }
                        }
                        break;
                    }
                }
                List<PlotProperty> Proplist = new List<PlotProperty>();
                XmlNode propsnode = doc2.GetSubNodeByName(currentElement, "Properties");
                if (propsnode != null)
                {
                    // Each child of Properties becomes a PlotProperty whose public fields are set
                    // by reflection from the attribute names. Every attribute must therefore name
                    // a public field of PlotProperty, and values are stored as strings.
                    foreach (XmlNode subnode in propsnode)
                    {
                        PlotProperty tempprop = new PlotProperty();
                        var type = tempprop.GetType();
                        Proplist.Add(tempprop);
                        foreach (XmlAttribute cutattrib in subnode.Attributes)
                        {
                            var pname = cutattrib.Name;
                            var pvalue = cutattrib.Value;
                            type.GetField(pname).SetValue(tempprop, pvalue);
                        }
                    }
                }

                XmlNode towerinfo = doc2.GetSubNodeByName(currentElement, "Tower");
                // The Tower element is required. Each of its attribute values is taken as the
                // tower name, and the last one wins.
                foreach (XmlAttribute att in towerinfo.Attributes)
                {
                    var argname = att.Name;
                    var argvalue = att.Value;
                    this.SelectedTowerItem = argvalue;
                }
                // Rebuilds the cut tags for the restored tower.
                SetSelectedTower(SelectedTowerItem);
                // Building the graph is deferred: InitPlotGraph later passes these lists to
                // InitGraph.
                InitGraphParameters.AssayUuidList = AssayUuidList;
                InitGraphParameters.Proplist = Proplist;
            }
            return;
        }

        public override void InitPlotGraph()
        {
            // Base setup runs before InitGraph uses the parameters stored by Restore or
            // RunCommand.
            base.InitPlotGraph();
            InitGraph(InitGraphParameters.AssayUuidList, InitGraphParameters.Proplist);
        }

        public override void RunCommand(string commandname, object args)
        {
            // args is read per command: a VALVARIACommandComplexResult for Initialize and
            // GetDataSeriesCollection, and a string for OnTowerItemChanged.
            var param = args as VALVARIACommandComplexResult;
            if(commandname == "Initialize")
            {
                // The parameters are, in order: assay ids, properties, new mapping, old mapping,
                // recut results, overlap Y unit and tower name. With fewer than seven, Initialize
                // is skipped, but InitGraph still runs with the parameters stored earlier.
                if(param.Parameters.Count >= 7)
                {
                    InitGraphParameters.AssayUuidList = param.Parameters[0] as List<Guid>;
                    InitGraphParameters.Proplist = param.Parameters[1] as List<PlotProperty>;
                    this.Initialize(param.Parameters[2] as VALVARIAServiceMapping,
                        param.Parameters[3] as VALVARIAServiceMapping,
                        param.Parameters[4] as VALVARIARecuttingResultList,
                        param.Parameters[5] as string,
                        param.Parameters[6] as string);
                }
                InitGraph(InitGraphParameters.AssayUuidList, InitGraphParameters.Proplist);
            }
            else if(commandname == "GetDataSeriesCollection")
            {
                // Exports each series, decorate lines included, with its label, visibility, axis
                // titles and points.
                var result = new PlotData();
                result.PlotType = plottype.ToString();
                var retrievedseries = plotgraph.DataSeriesCollection as BelneLia.Visualisation.Controls.Plot.DataSeriesCollection;
                for (int i = 0; i < retrievedseries.Count; i++)
                {
                    var line = new PlotLine();
                    line.Label = retrievedseries[i].Label;
                    line.Visible = retrievedseries[i].Visible;
                    line.XaxisName = plotgraph.Axes.GetAxis(PlotAxisID.X1).Title;
                    //symbol colors/properties
                    if (retrievedseries[i].Tag is SeriesTagObject)
                    {
                        // The Y axis title follows the series' AxisYNumber. A SeriesTagObject with
                        // any other number leaves YaxisName unset, and other tags use Y1.
                        if ((retrievedseries[i].Tag as SeriesTagObject).AxisYNumber == 1)
                        {
                            line.YaxisName = plotgraph.Axes.GetAxis(PlotAxisID.Y1).Title;
                        }
                        else if ((retrievedseries[i].Tag as SeriesTagObject).AxisYNumber == 2)
                        {
                            line.YaxisName = plotgraph.Axes.GetAxis(PlotAxisID.Y2).Title;
                        }
                    }
                    else
                    {
                        line.YaxisName = plotgraph.Axes.GetAxis(PlotAxisID.Y1).Title;
                    }
                    for (int j = 0; j < retrievedseries[i].DataSource.Count; j++)
                    {
                        // An X value not stored as a double becomes null.
                        double? xvalue = retrievedseries[i].DataSource[j].X as double?;
                        double? yvalue;
                        // Integer Y values are converted through their text so they export as
                        // doubles. Other values that are not doubles become null.
                        if (retrievedseries[i].DataSource[j].Y is int)
                        {
                            double yasdouble = 0;
                            double.TryParse(retrievedseries[i].DataSource[j].Y.ToString(), out yasdouble);
                            yvalue = yasdouble as double?;
                        }
                        else
                        {
                            yvalue = retrievedseries[i].DataSource[j].Y as double?;
                        }
                        line.Points.Add(new PlotPoint() { X = xvalue, Y = yvalue, NewSegment = retrievedseries[i].DataSource[j].NewSegment });
                    }
                    result.PlotLineSeries.Add(line);
                }
                (param.Results as List<object>).Add(result);
            }
            else if(commandname == "OnTowerItemChanged")
            {
                // Tower changes are ignored in sharp mode and for empty names.
                if (IsSharpSeparation) { return; }
                var tower = args as string;
                if (string.IsNullOrEmpty(tower)) return;
                // Sets the tower, recomputes the product tags from it, then rebuilds every series.
                this.SelectedTowerItem = tower;
                SetSelectedTower(SelectedTowerItem);
                UpdateSelectedAssays(SelectedAssays);
            }
            else if(commandname == "UpdateCuttingResult")
            {
                // Asks the cut-crudes view model of the current branch to run
                // CalculatePreviewResults.
                var options = Container.Resolve<IValvariaOptions>();
                VALVARIAUtility.FindCutCrudesViewModel(Container, options.CurrentPimsBranch)
                    .RunCommand("CalculatePreviewResults", null);
            }
        }

        #endregion

        #region Initialize
        public void Initialize(VALVARIAServiceMapping newMapping, VALVARIAServiceMapping oldMapping,
            VALVARIARecuttingResultList resutList,string overlapYUnit, string selectedTowerName
            )
        {
            // Without recut results or a new mapping, nothing is changed.
            if (resutList==null || newMapping == null) return;
            //get overlap yunit
            if (!string.IsNullOrEmpty(overlapYUnit))
            {
                // _overYUnit stores the unit with " %" appended, matching the constructor's
                // comparison, while SelectedBasisItem takes the bare text. An empty unit selects
                // volume.
                _overYUnit = overlapYUnit + " %";
                SelectedBasisItem = overlapYUnit;
            }
            else
            {
                SelectedBasisItem = VALVARIAPlotResource.BasisStrList_Volume;
            }
            _recuttingResultList = resutList;
            _branchName = "";
            // The branch name also feeds AssayBranchName, which is used when the options have no
            // current branch.
            if (!string.IsNullOrEmpty(newMapping.BranchName))
            {
                _branchName = newMapping.BranchName;
                AssayBranchName = newMapping.BranchName;
            }
            // The mode is set first, then the views that depend on it are updated.
            IsSharpSeparation = newMapping.IsSharpSeparation;
            SetSelectTowerVisivility();
            OnPropertyChanged("IsBasisAvailable");
            _availableCutTagList = new List<string>();
            // Cut tags are gathered in mapping order, without duplicates.
            newMapping.CutMap.Items.ToList().ForEach(x =>
            {
                if (!_availableCutTagList.Contains(x.Tag))
        {
                    _availableCutTagList.Add(x.Tag);
                }
            });
            _cutTemperatureUnit = "";
            // The last mapping item with a non-null unit sets the cut temperature unit.
            newMapping.CutMap.Items.ToList().ForEach(x =>
            {
                if ((object)x != null && x.Unit != null)
                {
                    _cutTemperatureUnit = x.Unit;
                }
            });
            // Items described as METHANE, ETHANE, PROPANE, I-BUTANE or N-BUTANE get four empty
            // range strings. Other items get IBP, FBP, IBP, FBP, so entries 2 and 3 read by
            // callers of FindCutTemperatureRangeByTag are the bounds. A repeated tag is skipped
            // for other items but makes Add throw for these five.
            List<string> NC1ToNC4 = new List<string>();
            NC1ToNC4.Add("METHANE");
            NC1ToNC4.Add("ETHANE");
            NC1ToNC4.Add("PROPANE");
            NC1ToNC4.Add("i-Butane".ToUpperInvariant());
            NC1ToNC4.Add("n-Butane".ToUpperInvariant());
            _tempRangeDic = new Dictionary<string, List<string>>();
            newMapping.CutMap.Items.ToList().ForEach(x =>
            {
                if (NC1ToNC4.Contains(x.Description.ToUpperInvariant()))
                {
                    _tempRangeDic.Add(x.Tag, new List<string> { string.Empty, string.Empty, string.Empty, string.Empty });
                }
                if (!_tempRangeDic.ContainsKey(x.Tag) && !NC1ToNC4.Contains(x.Description.ToUpperInvariant()))
                {
                    _tempRangeDic.Add(x.Tag, new List<string> { x.IBP, x.FBP, x.IBP, x.FBP });
                }
            });
            _propInfo = new Dictionary<string, string>();
            // The first property name for each tag wins.
            resutList.Results.ForEach(x =>
            {
                if (!_propInfo.ContainsKey(x.PropTag))
                {
                    _propInfo.Add(x.PropTag, x.PropName);
                }
            });
            // Set from the mapping here, then replaced at the end by SetSelectedTower with the
            // tower's distillate tags.
            this.AvailableCutTagList = GetAvailableCutTagList();
            SetGraphTitle();

            InitBasicGraph();
            // The Overlaps helper is built only in overlaps mode, the only mode that calls
            // UpdateCuttingResult, GetDistTemp and SetDistYield.
            if (!IsSharpSeparation)
            {
                _overlaps = new Overlaps(Container, _branchName);
                _overlaps.Mapping = newMapping;
                _overlaps.AllCutTagList = _availableCutTagList;
                _overlaps.MappedPropertyTags = _propInfo.Keys.ToList();
                    _overlaps.PropInfo = _propInfo;
            }
            //set tower to display
            if (selectedTowerName != null)
            {
                // A null tower name takes the first tower of the mapping. An empty TowerMap then
                // throws.
                SelectedTowerItem = selectedTowerName;
            }
            else
            {
                SelectedTowerItem = newMapping.TowerMap.Items[0].TowerName;
            }

            SetSelectedTower(SelectedTowerItem);
            }
        private Overlaps _overlaps;

        private string _branchName;

        #endregion
        
        #region Temp Solutions
        /// <summary>
        /// Maps property tag to property name, taken from the recut results in Initialize.
        /// </summary>
        private Dictionary<string, string> _propInfo;
        private VALVARIARecuttingResultList _recuttingResultList;
        private List<string> _availableCutTagList;
        private string _cutTemperatureUnit;
        /// <summary>
        /// C1-C4 don't have mapped temperature, so only pass the initial mapping here.
        /// </summary>
        private Dictionary<string, List<string>> _tempRangeDic;
        /// <summary>
        /// The default is the volume text plus " %". The constructor compares against it when there
        /// is no recut provider.
        /// </summary>
        private string _overYUnit = VALVARIAPlotResource.BasisStrList_Volume + " %";

        private string GetOverlapYUnit()
        {
            return _overYUnit;
        }

        /// <summary>
        /// With a provider, its ranges are used. Otherwise the result is the mapping's four-entry
        /// list, or an empty list for an empty or unknown tag. The dictionary's own list is
        /// returned, not a new one.
        /// </summary>
        private List<string> FindCutTemperatureRangeByTag(string cutTag)
        {
            if(_plotsForRecut == null)
            {
                var rc = new List<string>();
                if(string.IsNullOrEmpty(cutTag)) { return rc; }
                if(!_tempRangeDic.Keys.Contains(cutTag)) { return rc; }
                rc = _tempRangeDic[cutTag];
                return rc;
            }
            return _plotsForRecut.FindCutTemperatureRangeByTag(cutTag);
        }

        private string GetCutTemperatureValue(double x)
        {
            // Formats x as text: NaN gives an empty string, and two specific texts are replaced by
            // fixed strings.
            var rc = x.Equals(double.NaN) ? "" : x.ToString();
            rc = rc.Equals("-1000") ? "31.0964000000001" : rc;
            rc = rc.Equals("12345") ? "FVT" : rc;
            return rc;
        }

        private bool SetIsSharpSeparation()
        {
            // Without a provider, the current value is kept, which is false before Initialize
            // runs.
            if (_plotsForRecut == null)
            {
                return IsSharpSeparation;
            }
            return _plotsForRecut.IsSharpSeparation();
        }

        private string GetCutTemperatureUnit()
        {
            // Without a provider, the unit taken from the mapping in Initialize is used, and it
            // may be empty.
            if (_plotsForRecut == null)
            {
                return _cutTemperatureUnit;
            }
            return _plotsForRecut.GetCutTemperatureUnit();
        }

        private List<string> GetAvailableCutTagList()
        {
            // Without a provider, the tag list built by Initialize is returned.
            if(_plotsForRecut == null)
            {
                return _availableCutTagList;
            }
            return _plotsForRecut.GetAvailableCutTagList();
        }

        private void UpdateCuttingResult(List<IValvariaAssay> assaylist)
        {
            // Without a provider, the Overlaps helper recuts all assays in the list. It exists
            // only after Initialize has run in overlaps mode.
            if(_plotsForRecut == null)
            {
                _overlaps.ShortCutDistillationForAMInWorkThreadFromOOMF_MultiTower(assaylist);
            }
            else
            {
                _plotsForRecut.UpdateCuttingResult(assaylist);
            }
        }

        private void GetDistTemp(string assayName, string cutTagName, string feedName, out double[] disTemp, out double wtFlow)
        {
            // feedName is passed only to the provider. The Overlaps helper takes no feed.
            if(_plotsForRecut == null)
            {
                _overlaps.GetDistTemp(assayName, cutTagName, out disTemp, out wtFlow);
            }
            else
            {
                _plotsForRecut.GetDistTemp(assayName, cutTagName, feedName, out disTemp, out wtFlow);
            }
        }

        private void SetDistYield(string assayName, string prodName, double[] distYield, int numDist)
        {
            // Both paths receive the same yield points and count, which must agree with the 31
            // temperatures expected back.
            if(_plotsForRecut == null)
            {
                _overlaps.SetDistYield(assayName, prodName, distYield, numDist);
            }
            else
            {
                _plotsForRecut.SetDistYield(assayName, prodName, distYield, numDist);
            }
        }
        #endregion
    }
}
