/*
 * Drives a molecule-distribution plot for one assay: it owns one series per molecular class, asks
 * the calculation engine for each class's points, and keeps axis titles, scaling, legend and class
 * visibility in step with the ribbon selections. InitGraph is reached directly or through
 * InitPlotGraph after Restore. It resolves the assay, sets ribbon defaults, builds and styles the
 * class series, applies the saved class selection and triggers a recalculation. Each ribbon setter
 * calls UpdatePNAPlotByDispatcher, whose IsRequireUpdatePlot flag stops a second update being
 * queued while one is pending. PNAClasses is shared state: series visibility is copied from it by
 * matching the class name stored in each series tag.
 */
using BelneLia.Visualisation.Controls.Plot;
using BelneLia.TorroRex.Infrastructure;
using BelneLia.TorroRex.UI.Infrastructure;
using System;
using System.Collections.Generic;
using System.Windows;
using Unity;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Presentation.Commands;
using System.Windows.Input;
using System.Linq;
using System.Collections.ObjectModel;
using System.Windows.Media;
using BelneLia.TorroRex.Utility;
using System.Xml;
using BelneLia.TorroRex.Localization;
namespace BelneLia.TorroRex.PlotScreen
{
    /// <summary>
    /// View model for the molecule-distribution plot screen; implements IPNAClass so the
    /// class-selection dialog can bind to PNAClasses and the display-name helpers.
    /// </summary>
    public class AFAMMCMolDistPlotViewModel : VALVARIAPlotParentViewModel, IPNAClass
    {
        /// <summary>
        /// Assigning a new collection also pushes each entry's IsChecked onto the series whose tag
        /// carries the same class name, then redraws. The assignment is kept even when the graph,
        /// its series or the collection is missing or empty; only the visibility sync and refresh
        /// are skipped in those cases.
        /// </summary>
        public ObservableCollection<PNAClass> PNAClasses
        {
            get { return this._PNAClasses; }
            set
            {
                _PNAClasses = value;
                if (this.plotgraph == null)
                {
                    return;
                }
                if (this.plotgraph.DataSeriesCollection == null)
                {
                    return;
                }
                if (_PNAClasses == null)
                {
                    return;
                }
                if (_PNAClasses.Count == 0)
                {
                    return;
                }
                foreach (IDataSeries ds in this.plotgraph.DataSeriesCollection)
                {
                    DataseriesTagClass dtc = ds.Tag as DataseriesTagClass;
                    if (dtc != null)
                    {
                        // Exact, case-sensitive match on the class key. Series with no matching
                        // entry keep their current visibility.
                        PNAClass pna = this._PNAClasses.FirstOrDefault(p => String.Equals(p.Name, dtc.Name));
                        if (pna != null)
                        {
                            ds.Visible = pna.IsChecked;
                        }
                    }
                }
                this.RefreshAll();
            }
        }
        /// <summary>
        /// Maps each engine class name, such as "Phenols [O1]", to its plot series. The key is both
        /// the class argument passed to MCPlotMoleculeClass and the name stored in the series tag.
        /// </summary>
        Dictionary<string, IDataSeries> MolDistDataPoints = new Dictionary<string, IDataSeries>();
        private IValvariaAssay _currentAssay;
        public IValvariaAssay CurrentAssay
        {
            get { return _currentAssay; }
            private set { _currentAssay = value; }
        }
        private IValvariaCalculateAssay _valvariaCalculateAssay;
        /// <summary>
        /// Resolved lazily from the container on first use. It stays null, and is retried on the
        /// next access, while Container is null.
        /// </summary>
        private IValvariaCalculateAssay ValvariaCalculateAssay
        {
            get
            {
                if (_valvariaCalculateAssay == null)
                {
                    if (Container != null)
                    {
                        _valvariaCalculateAssay = Container.Resolve<IValvariaCalculateAssay>();
                    }
                }
                return _valvariaCalculateAssay;
            }
        }

        /// <summary>
        /// Starts empty and grows as FormatLineByDefault meets new class names. Entries survive
        /// graph rebuilds, so a user's checked or unchecked choice carries over to the new series.
        /// </summary>
        private ObservableCollection<PNAClass> _PNAClasses = new ObservableCollection<PNAClass>();

        private Color _ProperColor = Colors.BlueViolet;
        /// <summary>
        /// Only stores the new value when it differs. No property-changed notification is raised,
        /// so bindings do not see updates.
        /// </summary>
        public Color ProperColor
        {
            get { return _ProperColor; }
            set
            {
                if (_ProperColor != value)
                {
                    _ProperColor = value;
                }
            }
        }

        private IValvariaUnitTable _valvariaUnitTable;
        /// <summary>
        /// Resolved lazily on first access. Unlike ValvariaCalculateAssay, Container is not
        /// null-checked here.
        /// </summary>
        public IValvariaUnitTable ValvariaUnitTable
        {
            get
            {
                if (_valvariaUnitTable == null)
                {
                    _valvariaUnitTable = Container.Resolve<IValvariaUnitTable>();
                }
                return _valvariaUnitTable;
            }
        }
        private string _selectedSource;
        /// <summary>
        /// Always notifies and queues a plot update, even when the same value is assigned again.
        /// </summary>
        public string SelectedSource
        {
            get { return _selectedSource; }
            set
            {
                _selectedSource = value;
                OnPropertyChanged("SelectedSource");
                UpdatePNAPlotByDispatcher();
            }
        }

        /// <summary>
        /// Defaults to true; InitGraph sets it to false when the screen is opened from an MC result
        /// node. SID writes it into the saved XML.
        /// </summary>
        private bool _IsMCNodeMode = true;
        public bool IsMCNodeMode
        {
            get { return _IsMCNodeMode; }
            set
            {
                if (_IsMCNodeMode != value)
                {
                    _IsMCNodeMode = value;
                    OnPropertyChanged("IsMCNodeMode");
                }
            }

        }
        private string _selectedXUnit;
        /// <summary>
        /// Setting this queues a recalculation because the X unit is passed to the engine through
        /// GetCurrentUnitForX.
        /// </summary>
        public string SelectedXUnit
        {
            get { return _selectedXUnit; }
            set
            {
                _selectedXUnit = value;
                OnPropertyChanged("SelectedXUnit");
                UpdatePNAPlotByDispatcher();
            }
        }

        private List<string> _xUnits;
        public List<string> XUnits
        {
            get
            {
                return _xUnits;
            }
            set
            {
                _xUnits = value;
                OnPropertyChanged("XUnits");
            }
        }


        private bool _isXUnitsEnabled;
        public bool IsXUnitsEnabled
        {
            get { return _isXUnitsEnabled; }
            set
            {
                _isXUnitsEnabled = value;
                OnPropertyChanged("IsXUnitsEnabled");
            }
        }


        private string _selectedXType;
        /// <summary>
        /// Changing the X type first rebuilds the unit list and picks a unit, then queues the
        /// update. The unit setter also queues one, but the pending flag keeps it to a single
        /// queued run.
        /// </summary>
        public string SelectedXType
        {
            get { return _selectedXType; }
            set
            {
                _selectedXType = value;
                OnPropertyChanged("SelectedXType");
                SetXUnitAndUnits();
                UpdatePNAPlotByDispatcher();
            }
        }

        /// <summary>
        /// Carbon number has no unit, so the unit list is cleared and the combo disabled. Boiling
        /// point and density load their dimension's units and preselect the first one. Any other X
        /// type leaves units untouched.
        /// </summary>
        private void SetXUnitAndUnits()
        {
            if (SelectedXType == McXType.CarbonNumber)
            {
                XUnits = null;
                SelectedXUnit = null;
                IsXUnitsEnabled = false;
            }
            else if (SelectedXType == McXType.NormalBoilingPoint)
            {
                XUnits = FindUnits("Temperature");
                // FindUnits never returns null, so Count can be tested directly; an unknown
                // dimension gives an empty list and a null unit.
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

        private string _selectedYUnit;
        public string SelectedYUnit
        {
            get { return _selectedYUnit; }
            set
            {
                _selectedYUnit = value;
                OnPropertyChanged("SelectedYUnit");
                UpdatePNAPlotByDispatcher();
            }
        }


        private List<string> _yUnits;
        public List<string> YUnits
        {
            get
            {
                return _yUnits;
            }
            set
            {
                _yUnits = value;
                OnPropertyChanged("YUnits");
            }
        }

        private string _selectedYFormat;
        /// <summary>
        /// Mapped to an engine format by GetEngineYFormat in UpdatePNADataSeries.
        /// </summary>
        public string SelectedYFormat
        {
            get { return _selectedYFormat; }
            set
            {
                _selectedYFormat = value;
                OnPropertyChanged("SelectedYFormat");
                UpdatePNAPlotByDispatcher();
            }
        }

        private string _selectedYBasis = string.Empty;
        /// <summary>
        /// Starts as an empty string rather than null until BuildRibbon assigns the first basis
        /// from the helper list.
        /// </summary>
        public string SelectedYBasis
        {
            get { return _selectedYBasis; }
            set
            {
                _selectedYBasis = value;
                OnPropertyChanged("SelectedYBasis");
                UpdatePNAPlotByDispatcher();
            }
        }

        /// <summary>
        /// The Y axis always offers units from the "Percent" dimension. When none are found,
        /// SelectedYUnit keeps its previous value.
        /// </summary>
        private void SetYUnitAndUnits()
        {
            var units = FindUnits("Percent");
            YUnits = units;
            if (YUnits.Count > 0)
            {
                SelectedYUnit = YUnits.FirstOrDefault();
            }
        }

        /// <summary>
        /// Collects the unit names of a dimension from the unit table. It returns a new empty list
        /// when the dimension or its values are missing, so callers never receive null.
        /// </summary>
        private List<string> FindUnits(string unitDimensionName)
        {
            List<string> units = new List<string>();
            var unitDemension = ValvariaUnitTable.FindDimension(unitDimensionName);
            if (unitDemension != null && unitDemension.Values != null)
            {
                unitDemension.Values.ToList().ForEach(x => units.Add(x.Name));
            }
            return units;
        }

        /// <summary>
        /// Fixes the screen type and plot kind, then sets default axis styling; data series are
        /// only created later by InitGraph.
        /// </summary>
        public AFAMMCMolDistPlotViewModel(IUnityContainer container, IEventAggregator eventAggregator)
            : base(container, eventAggregator)
        {
            this.Type = "AFAMMCMolDistPlotViewModel";
            this.plottype = PlotType.PnA;
            this.InitBasicGraph();
        }

        /// <summary>
        /// Re-evaluates the enabled state of the four commands after the series set changes. Each
        /// command must be a DelegateCommand&lt;object&gt;, or the cast throws
        /// InvalidCastException.
        /// </summary>
        private void RaiseCanExecuteCommand()
        {
            ((DelegateCommand<object>)SelectPNAClassCommand).RaiseCanExecuteChanged();
            ((DelegateCommand<object>)SelectAssayCommand).RaiseCanExecuteChanged();
            ((DelegateCommand<object>)AddTextCommand).RaiseCanExecuteChanged();
            ((DelegateCommand<object>)EditLegendCommand).RaiseCanExecuteChanged();
        }
        protected override void InitializeCommand()
        {
            base.InitializeCommand();
            // Only this command is created here; the other three cast in RaiseCanExecuteCommand
            // come from the base InitializeCommand.
            SelectPNAClassCommand = new DelegateCommand<object>(this.ExecuteSelectPNAClassCommand, this.CanExecuteSelectPNAClassCommand);
        }

        public ICommand SelectPNAClassCommand { get; private set; }
        /// <summary>
        /// Opens the class-selection dialog modally over the main window, bound to this view model
        /// so it edits PNAClasses directly.
        /// </summary>
        private void ExecuteSelectPNAClassCommand(object args)
        {
            VALVARIASelectPNAClassDialog _plotWindow = new VALVARIASelectPNAClassDialog() { Owner = System.Windows.Application.Current.MainWindow };
            _plotWindow.DataContext = this;
            _plotWindow.ShowDialog();
        }
        /// <summary>
        /// The dialog is offered only once the graph holds at least one series, which means after
        /// InitGraph has built the class series.
        /// </summary>
        private bool CanExecuteSelectPNAClassCommand(object args)
        {
            if (this.plotgraph == null)
            {
                return false;
            }
            if (this.plotgraph.DataSeriesCollection == null)
            {
                return false;
            }
            if (this.plotgraph.DataSeriesCollection.Count == 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Default axis look before any data exists. The Y title is built from the mole basis, "%"
        /// and the class source, and RefreshAll later replaces it with the actual selections.
        /// </summary>
        private void InitBasicGraph()
        {
            IGraph molgph = this.plotgraph;
            molgph.Title = VALVARIAPlotResource.PlotGraphTitleMoleculeDistribution;
            molgph.AxesStyle = PlotAxesStyle.Normal;
            #region AxisX
            IGraphAxis axisX = molgph.Axes.GetAxis(PlotAxisID.AxisX);
            axisX.Title = McXType.CarbonNumber;
            axisX.Scaling = PlotAxisScaling.Linear;
            axisX.AxisAnnotator = new LinearAxisAnnotator();
            axisX.SetVisualElementVisibility(PlotAxisVisualElements.MinorGridLines, true);
            axisX.SetVisualElementVisibility(PlotAxisVisualElements.AxisLine, true);
            axisX.SetVisualElementColour(PlotAxisVisualElements.AxisLine, PlotPredefinedValues.ColorEdge);
            axisX.SetVisualElementColour(PlotAxisVisualElements.Labels, PlotPredefinedValues.ColorLabels);
            axisX.SetVisualElementColour(PlotAxisVisualElements.MajorGridLines, PlotPredefinedValues.ColorMajorGridLines);
            axisX.SetVisualElementColour(PlotAxisVisualElements.MajorTicks, PlotPredefinedValues.ColorMajorTicks);
            axisX.SetVisualElementColour(PlotAxisVisualElements.MinorGridLines, PlotPredefinedValues.ColorMinorGridLines);
            axisX.SetVisualElementColour(PlotAxisVisualElements.MinorTicks, PlotPredefinedValues.ColorMinorTicks);
            axisX.SetVisualElementColour(PlotAxisVisualElements.AxisTitle, PlotPredefinedValues.ColorTitle);
            #endregion

            #region AxisY
            IGraphAxis axisY = molgph.Axes.GetAxis(PlotAxisID.AxisY);
            // The format string's three slots are filled in the order basis, unit, source,
            // matching the order used in RefreshAll.
            axisY.Title = string.Format(VALVARIAPlotResource.PlotGraphYTitle, McYType.Basis.Mole, McYType.Unit.DefaultUnit, McSource.Class);
            axisY.Scaling = PlotAxisScaling.Linear;
            axisY.AxisAnnotator = new LinearAxisAnnotator();
            axisY.SetVisualElementVisibility(PlotAxisVisualElements.AxisLine, true);
            axisY.SetVisualElementColour(PlotAxisVisualElements.AxisLine, PlotPredefinedValues.ColorEdge);
            axisY.SetVisualElementColour(PlotAxisVisualElements.Labels, PlotPredefinedValues.ColorLabels);
            axisY.SetVisualElementColour(PlotAxisVisualElements.MajorGridLines, PlotPredefinedValues.ColorMajorGridLines);
            axisY.SetVisualElementColour(PlotAxisVisualElements.MajorTicks, PlotPredefinedValues.ColorMajorTicks);
            axisY.SetVisualElementColour(PlotAxisVisualElements.MinorGridLines, PlotPredefinedValues.ColorMinorGridLines);
            axisY.SetVisualElementColour(PlotAxisVisualElements.MinorTicks, PlotPredefinedValues.ColorMinorTicks);
            axisY.SetVisualElementColour(PlotAxisVisualElements.AxisTitle, PlotPredefinedValues.ColorTitle);
            #endregion
        }

        /// <summary>
        /// Applies a saved or passed-in class selection. A class is checked only if some segment
        /// has the same ClassName, and all other classes are unchecked. Series visibility is then
        /// synced. Example: segments {"Phenols [O1]"} leave only the phenols series visible. A null
        /// or empty list changes nothing, so every class keeps its current state.
        /// </summary>
        private void SetUnselectedSegmentsUnchecked(List<MCSegmentObject> selectedMcSegments)
        {
            if (selectedMcSegments != null && selectedMcSegments.Count > 0)
            {
                foreach (PNAClass pna in this.PNAClasses)
                {
                    var temp = selectedMcSegments.FirstOrDefault(x => x.ClassName == pna.Name);
                    if (temp != null)
                    {
                        pna.IsChecked = true;
                    }
                    else
                    {
                        pna.IsChecked = false;
                    }

                }
                foreach (IDataSeries ds in this.plotgraph.DataSeriesCollection)
                {
                    DataseriesTagClass dtc = ds.Tag as DataseriesTagClass;
                    if (dtc != null)
                    {
                        PNAClass pna = this.PNAClasses.FirstOrDefault(p => String.Equals(p.Name, dtc.Name));
                        if (pna != null)
                        {
                            ds.Visible = pna.IsChecked;
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Recreates the 22 class series from scratch. Clearing first matters because
        /// Dictionary.Add throws on a duplicate key when InitGraph runs again after an assay
        /// change.
        /// </summary>
        private void CreateMCClassDistributionDataSeries()
        {
            this.MolDistDataPoints.Clear();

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
        /// Black is returned when no assay is loaded. Otherwise the colour is looked up per assay
        /// uuid, series kind and class name, the same key that LegendList's setter updates.
        /// </summary>
        private Color GetColorByClassName(string classname)
        {
            if (this.CurrentAssay == null)
            {
                return Color.FromRgb(0, 0, 0);
            }
            return GetProperColor4DataSeries(this.CurrentAssay.uuid, DataSeriesType.clac, classname);

        }
        /// <summary>
        /// Styles one class series as a thin solid line without symbols, labels it with the class
        /// display string and colours it. The series is tagged with its assay and class name so
        /// later code can find its PNAClass entry. Visibility comes from an existing PNAClass entry
        /// with that name; otherwise a new checked entry is added, so a first build shows every
        /// class.
        /// </summary>
        private void FormatLineByDefault(string name, IDataSeries series)
        {
            if (series == null)
            {
                return;
            }
            series.LineStyle = LineStyle.SolidLine;
            series.SymbolStyle = SymbolStyle.NoSymbol;
            series.LineWidth = 1;
            string temp = AFAMMCClassNameUtility.GetDisplayStringByClass(name);
            series.Label = temp;
            series.LineColour = GetColorByClassName(name);
            series.SymbolColour = series.LineColour;
            (series.DataSource as IPlotDataStore).DataSourceType = PlotDataSourceType.Result;
            // The colour parameters are stored only when an assay exists; the LegendList setter
            // relies on them to save a user-chosen colour.
            DataseriesTagClass dataseriesTagClass = new DataseriesTagClass(this.CurrentAssay, name, 0);
            if (this.CurrentAssay != null)
            {
                dataseriesTagClass.colorparam = new ParamForColorsAutoAssigned()
                {
                    dst = DataSeriesType.clac,
                    para = name,
                    uuid = this.CurrentAssay.uuid
                };
            }
            else
            {
                dataseriesTagClass.colorparam = null;
            }
            series.Tag = dataseriesTagClass;
            // If duplicate names exist, the first entry decides visibility.
            if (this._PNAClasses.Count(p => p.Name == name) > 0)
            {
                series.Visible = this._PNAClasses.FirstOrDefault(p => p.Name == name).IsChecked;
            }
            else
            {
                PNAClass pNAClass = new PNAClass()
                {
                    Name = name,
                    IsChecked = true,
                };
                this._PNAClasses.Add(pNAClass);
                series.Visible = true;
            }
        }
        /// <summary>
        /// Applies the default styling to every series in MolDistDataPoints.
        /// </summary>
        private void FormatPNADataSeries()
        {
            foreach (var item in MolDistDataPoints)
            {
                this.FormatLineByDefault(item.Key, item.Value);
            }
        }


        /// <summary>
        /// Looks a unit up by exact name within a dimension. It returns null when the dimension,
        /// its values or the name is missing, for example when SelectedXUnit is null.
        /// </summary>
        private IValvariaUnitValue GetUnitByDementionAndUnitName(string demention, string unit)
        {
            var unitDemesion = ValvariaUnitTable.FindDimension(demention);
            if (unitDemesion != null && unitDemesion.Values != null)
            {
                return unitDemesion.Values.FirstOrDefault(v => v.Name == unit);
            }
            return null;
        }

        /// <summary>
        /// Returns the engine unit for the X axis. This is null for carbon number, which is
        /// unitless, and for any X type not listed, so the engine receives no unit in those cases.
        /// </summary>
        private IValvariaUnitValue GetCurrentUnitForX()
        {
            if (SelectedXType == McXType.CarbonNumber)
            {
                return null;
            }
            else if (SelectedXType == McXType.NormalBoilingPoint)
            {
                return GetUnitByDementionAndUnitName("Temperature", SelectedXUnit);
            }
            else if (SelectedXType == McXType.StandardLiquidDensity)
            {
                return GetUnitByDementionAndUnitName("Standard Density", SelectedXUnit);
            }
            else
            {
                return null;
            }
        }


        /// <summary>
        /// Replaces a series' points with the engine result, passing true with the first point
        /// added and false with the rest. A null or empty result returns before the store is
        /// cleared, so the series keeps its previous points.
        /// </summary>
        private static void AddEngineResultToDataSeries(List<System.Windows.Point> data, IDataSeries dataSeries)
        {
            if (dataSeries == null)
            {
                return;
            }

            if (data == null || data.Count == 0)
            {
                return;
            }

            IPlotDataStore plotDataStore = dataSeries.DataSource as IPlotDataStore;
            plotDataStore.Clear();
            if (plotDataStore != null)
            {
                if (data != null)
                {
                    foreach (var v in data)
                    {
                        if (plotDataStore.Count == 0)
                        {
                            plotDataStore.AddPoint(v.X, v.Y, String.Empty, true);
                        }
                        else
                        {
                            plotDataStore.AddPoint(v.X, v.Y, String.Empty, false);
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Builds the engine parameters once from the ribbon selections, then asks the engine for
        /// each class in turn and loads the result into that class's series. Nothing happens while
        /// no assay is loaded.
        /// </summary>
        public void UpdatePNADataSeries()
        {
            if (CurrentAssay == null)
            {
                return;
            }

            var engineXtype = VALVARIAMcMolDistPlotHelper.GetEngineXType(CurrentAssay, SelectedXType);

            var engineUnit = GetCurrentUnitForX();
            // Written onto the X-type object that GetEngineXType returns, so each
            // MCPlotMoleculeClass call in the loop below sees the selected X unit.
            engineXtype.UnitValue = engineUnit;

            var engineYBasis = VALVARIAMcMolDistPlotHelper.GetEngineYBasis(SelectedYBasis);
            var engineYUnit = SelectedYUnit;
            var engineYFormat = VALVARIAMcMolDistPlotHelper.GetEngineYFormat(SelectedYFormat);
            var engineSource = VALVARIAMcMolDistPlotHelper.GetEngineSource(SelectedSource);

            foreach (var item in this.MolDistDataPoints)
            {
                var result = ValvariaCalculateAssay.MCPlotMoleculeClass(CurrentAssay, item.Key, engineXtype, engineYBasis, engineYUnit, engineYFormat, engineSource, false);
                AddEngineResultToDataSeries(result, item.Value);

            }


        }

        /// <summary>
        /// Builds the whole plot for the first assay in the list, looked up in the current case of
        /// the document. Any exception ends the method silently, and the finally block puts back
        /// the cursor saved before the wait cursor was shown. Steps run in order: ribbon defaults,
        /// assay, title, a fresh set of class series, styling, saved selection, recalculation and
        /// command state.
        /// </summary>
        public void InitGraph(List<Guid> AssayUuidList, List<MCSegmentObject> selectedMcSegments, bool isCreatedFromMCResultNode = false)
        {
            Cursor oldCursor = Mouse.OverrideCursor;
            Mouse.OverrideCursor = Cursors.Wait;
            try
            {
                IValvariaDocument document = Container.Resolve<IValvariaDocument>();
                IValvariaCase iValvariaCase = document.GetCurrentCase();
                var assayUuid = AssayUuidList.First();
                IValvariaAssay assay = iValvariaCase.Assays.First(a => a.uuid == assayUuid);
                if (assay == null)
                {
                    return;
                }

                if (isCreatedFromMCResultNode == true)
                {
                    IsMCNodeMode = false;
                }

                // Each ribbon setter calls UpdatePNAPlotByDispatcher, which may set
                // IsRequireUpdatePlot before the check further down.
                this.BuildRibbon(isCreatedFromMCResultNode);
                CurrentAssay = assay;
                this.SetDataObject(CurrentAssay);

                if (String.IsNullOrEmpty(CurrentAssay.Name))
                {
                    plotgraph.Title = VALVARIAPlotResource.PlotGraphTitleMoleculeDistribution;
                }
                else
                {
                    plotgraph.Title = String.Format(VALVARIAPlotResource.PlotGraphTitleMoleculeDistributionOf, CurrentAssay.Name);
                }

                // Clears the graph's series before new ones are created, so the series list does
                // not hold series from an earlier build.
                plotgraph.DataSeriesCollection.Clear();
                this.CreateMCClassDistributionDataSeries();
                this.FormatPNADataSeries();

                SetUnselectedSegmentsUnchecked(selectedMcSegments);

                // When the ribbon setters have already queued an update, the direct call is
                // skipped so the plot is not computed twice.
                if (!IsRequireUpdatePlot)
                {
                    this.UpdatePNAPlot();
                }
                this.RaiseCanExecuteCommand();

                return;
            }
            catch (Exception)
            {
                return;
            }
            finally
            {
                Mouse.OverrideCursor = oldCursor;
            }
        }

        /// <summary>
        /// Forces linear axes and refreshes so DataRange reflects the current points, then derives
        /// the axis limits from it. When min and max differ by less than TOL, both sides are padded
        /// by TenTimesTOL*100. Example: every X value at 5 gives xmin = 5 - pad and xmax = 5 + pad,
        /// so the axis keeps a non-zero span.
        /// </summary>
        private void UpdateAxesScaling()
        {
            IGraphAxis x = plotgraph.Axes.GetAxis(PlotAxisID.AxisX);
            x.Scaling = PlotAxisScaling.Linear;

            IGraphAxis y = plotgraph.Axes.GetAxis(PlotAxisID.AxisY);
            y.Scaling = PlotAxisScaling.Linear;

            this.PlotRefresh();

            if (x.DataRange.Minimum.Valid == true)
            {
                double tol = 0;
                if (Math.Abs(x.DataRange.Minimum.Value - x.DataRange.Maximum.Value) < VALVARIAPreDefineValue.TOL)
                {
                    tol = VALVARIAPreDefineValue.TenTimesTOL * 100;
                }
                xmin = VALVARIAPlotAxisScaleViewModel.FormatDouble(x.DataRange.Minimum.Value - tol);
                xmax = VALVARIAPlotAxisScaleViewModel.FormatDouble(x.DataRange.Maximum.Value + tol);
            }

            if (y.DataRange.Minimum.Valid == true)
            {
                double tol = 0;
                if (Math.Abs(y.DataRange.Minimum.Value - y.DataRange.Maximum.Value) < VALVARIAPreDefineValue.TOL)
                {
                    tol = VALVARIAPreDefineValue.TenTimesTOL * 100;
                }
                ymin = VALVARIAPlotAxisScaleViewModel.FormatDouble(y.DataRange.Minimum.Value - tol);
                ymax = VALVARIAPlotAxisScaleViewModel.FormatDoublePositiveDigs(y.DataRange.Maximum.Value + tol);
            }
        }

        /// <summary>
        /// Reacts only while an assay is shown and only to events that list its uuid, after the
        /// base handler has run. Deleting the assay asks for this screen's pane to be closed. A
        /// modification rebuilds the plot from InitGraphParameters and marks the screen dirty.
        /// </summary>
        protected override void VALVARIAAssayChangeEventHandler(VALVARIAAssayChangeEventArgs args)
        {
            if (CurrentAssay == null)
            {
                return;
            }
            base.VALVARIAAssayChangeEventHandler(args);
            if (CurrentAssay != null && (args.AssaysID != null && args.AssaysID.Contains(CurrentAssay.uuid)))
            {
                switch (args.ChangedType)
                {
                    case VALVARIAAssayChangedType.MCAffectChanged:
                    case VALVARIAAssayChangedType.GenericMCAfffectedChanged:
                        // do nothing here
                        break;
                    case VALVARIAAssayChangedType.MCUnaffectChanged:
                    case VALVARIAAssayChangedType.Create:
                    case VALVARIAAssayChangedType.CreateGenerated:
                        break;

                    case VALVARIAAssayChangedType.Delete:
                        VALVARIACloseScreensEventArgs closeE = new VALVARIACloseScreensEventArgs();
                        // The pane name is the screen factory key plus this screen's index, passed
                        // through MakeLegalPaneName.
                        closeE.PaneNames.Add(VALVARIABasicViewModel.MakeLegalPaneName(VALVARIAScreenFactoryKeys.AFAMMCMolDistPlotScreen + this.ScreenIndex.ToString()));
                        this.EventAggregator.GetEvent<VALVARIACloseScreensEvent>().Publish(closeE);
                        break;
                    case VALVARIAAssayChangedType.Modified:
                        InitPlotGraph();
                        IsDirty = true;
                        break;
                    case VALVARIAAssayChangedType.Property:
                    default:
                        break;
                }
            }
        }


        /// <summary>
        /// Index 0 gives a line with circles, 1 a line only and 2 circles only. Symbol visibility
        /// is also set on each stored point. Any other index changes no style but still triggers a
        /// refresh, once per series.
        /// </summary>
        private void UpdateDataSeriesFormat(int index, IDataSeries dataSeries)
        {
            if (dataSeries == null)
            {
                return;
            }
            IPlotDataStore dataStore = dataSeries.DataSource as IPlotDataStore;
            if (index == 0)
            {
                dataSeries.LineStyle = LineStyle.SolidLine;
                dataSeries.SymbolStyle = SymbolStyle.Circle;
                dataStore.ToList().ForEach(p => p.HideSymbol = false);
            }
            if (index == 1)
            {
                dataSeries.LineStyle = LineStyle.SolidLine;
                dataSeries.SymbolStyle = SymbolStyle.NoSymbol;
                dataStore.ToList().ForEach(p => p.HideSymbol = true);
            }
            if (index == 2)
            {
                dataSeries.LineStyle = LineStyle.NoLine;
                dataSeries.SymbolStyle = SymbolStyle.Circle;
                dataStore.ToList().ForEach(p => p.HideSymbol = false);
            }

            this.PlotRefresh();
        }
        /// <summary>
        /// Applies the chosen curve style to every class series.
        /// </summary>
        protected override void CurveDisplayTypeSelectedIndexOnChange(int index)
        {

            foreach (var item in MolDistDataPoints)
            {
                this.UpdateDataSeriesFormat(index, item.Value);
            }

        }
        /// <summary>
        /// The getter lists only visible series, each with its label, line colour and width.
        /// </summary>
        public override List<PlotLegend> LegendList
        {
            get
            {
                List<PlotLegend> legendlist = new List<PlotLegend>();
                this.plotgraph.DataSeriesCollection.ToList().ForEach(ds =>
                {
                    if (ds.Visible)
                    {
                        PlotLegend temp = new PlotLegend() { LegendDataSeries = ds as DataSeries, LegendText = ds.Label, PlotColor = ds.LineColour, LineWidth = ds.LineWidth };
                        legendlist.Add(temp);
                    }
                });
                return legendlist;
            }
            // The setter writes edited text and colour back to each series. For tagged series that
            // carry colour parameters, the colour is also stored under the same uuid, series kind
            // and class name that GetColorByClassName reads.
            set
            {
                foreach (PlotLegend plotlgd in value)
                {
                    plotlgd.LegendDataSeries.Label = plotlgd.LegendText;
                    plotlgd.LegendDataSeries.LineColour = plotlgd.PlotColor;
                    plotlgd.LegendDataSeries.SymbolColour = plotlgd.PlotColor;

                    if (plotlgd.LegendDataSeries.Tag is DataseriesTagClass && (plotlgd.LegendDataSeries.Tag as DataseriesTagClass).colorparam != null)
                    {
                        ParamForColorsAutoAssigned param = (plotlgd.LegendDataSeries.Tag as DataseriesTagClass).colorparam;
                        this.UpdateProperColor4DataSeries(plotlgd.PlotColor, param.uuid, param.dst, param.para);
                    }
                }
            }
        }

        protected override void VALVARIAGlobalUnitSetChangedEventHandler(VALVARIAGlobalUnitSetChangedEventArgs args)
        {

        }

        /// <summary>
        /// Serialises the screen state as a Plot element. It holds the assay id under Assays, the
        /// mode flag under IsMCNodeMode and one Segment per checked class. Example: &lt;Plot
        /// Type="AFAMMCMolDistPlotViewModel"&gt;&lt;Assays&gt;&lt;Assay
        /// Id="…"/&gt;&lt;/Assays&gt;&lt;IsMCNodeMode Value="True"/&gt;&lt;Segments&gt;&lt;Segment
        /// ClassName="Phenols [O1]"/&gt;&lt;/Segments&gt;&lt;/Plot&gt;.
        /// </summary>
        public override string SID
        {
            get
            {
                VALVARIAXmlDataHelper helper = new VALVARIAXmlDataHelper();
                XmlElement rt = helper.CreateElement("Plot");
                rt.SetAttribute("Type", "AFAMMCMolDistPlotViewModel");
                XmlElement assays = helper.CreateElement("Assays");
                if (CurrentAssay != null)
                {
                    XmlElement ea = helper.CreateElement("Assay");
                    ea.SetAttribute("Id", CurrentAssay.uuid.ToString());
                    assays.AppendChild(ea);
                }
                rt.AppendChild(assays);
                
                XmlElement esIsMCNodeMode = helper.CreateElement("IsMCNodeMode");
                esIsMCNodeMode.SetAttribute("Value", IsMCNodeMode.ToString());
                rt.AppendChild(esIsMCNodeMode);

                XmlElement es = helper.CreateElement("Segments");
                foreach (var item in this.PNAClasses)
                {
                    // Unchecked classes are left out, so Restore later treats every class missing
                    // from the list as unchecked.
                    if (item.IsChecked == true)
                    {
                        XmlElement e = helper.CreateElement("Segment");
                        e.SetAttribute("ClassName", item.Name);
                        es.AppendChild(e);
                    }
                }

                rt.AppendChild(es);

                return rt.OuterXml;
            }
        }

        /// <summary>
        /// Parses the XML written by SID and only stores the results in InitGraphParameters; the
        /// plot is built when InitPlotGraph runs. Only the first string is read, and an empty array
        /// leaves the parameters untouched.
        /// </summary>
        public override void Restore(string[] sid)
        {
            List<Guid> guidList = new List<Guid>();
            if (sid.Count() > 0)
            {
                _container.Resolve<IValvariaDocument>();
                string str = sid[0];
                VALVARIAXmlDataHelper helper = new VALVARIAXmlDataHelper();
                XmlElement xe = helper.ParseElement(str);
                if (xe != null && xe.HasChildNodes == true)
                {
                    foreach (XmlNode node in xe.ChildNodes)
                    {
                        if (String.Equals(node.Name, "Assays"))
                        {
                            foreach (XmlNode item in node.ChildNodes)
                            {
                                Guid id;
                                // Assay entries whose Id does not parse as a Guid are skipped.
                                if (String.Equals(item.Name, "Assay") && Guid.TryParse(helper.GetAttributesValue(item, "Id"), out id))
                                {
                                    guidList.Add(id);
                                }
                            }
                            break;
                        }
                    }
                    bool isMCNodeMode;
                    if (!Boolean.TryParse(helper.GetAttributesValue(xe, "Value"), out isMCNodeMode))
                    {
                        isMCNodeMode = false;
                    }

                    // Each Segment node becomes an MCSegmentObject carrying only its ClassName,
                    // which is what SetUnselectedSegmentsUnchecked compares.
                    var selectedMcSegments = new List<MCSegmentObject>();
                    var xnSegments = helper.GetSubNodeByName(xe, "Segments");
                    if (xnSegments != null)
                    {
                        foreach (XmlNode node in xnSegments)
                        {
                            var item = new MCSegmentObject();
                            
                            item.ClassName = helper.GetAttributesValue(node, "ClassName"); 
                            selectedMcSegments.Add(item);
                        }
                    }

                    this.InitGraphParameters.AssayUuidList = guidList;
                    this.InitGraphParameters.IsMCNodeMode = isMCNodeMode;
                    this.InitGraphParameters.selectedMcSegments = selectedMcSegments;
                }
            }
        }

        /// <summary>
        /// Runs the base initialisation, then builds the plot from the parameters stored by Restore
        /// or elsewhere.
        /// </summary>
        public override void InitPlotGraph()
        {
            base.InitPlotGraph();

            InitGraph(this.InitGraphParameters.AssayUuidList, this.InitGraphParameters.selectedMcSegments, this.InitGraphParameters.IsMCNodeMode);
        }

        /// <summary>
        /// Gives the X type alone, or "type(unit)" when a unit is selected. Example: type T with
        /// unit U yields "T(U)".
        /// </summary>
        private string GenerateXTitile()
        {
            string result = SelectedXType;

            if (SelectedXUnit != null)
            {
                result = string.Format("{0}({1})", SelectedXType, SelectedXUnit);
            }
            return result;
        }

        /// <summary>
        /// Rewrites both axis titles from the current selections, redraws, sets legend and title
        /// visibility, then recomputes the axis limits.
        /// </summary>
        private void RefreshAll()
        {
            this.plotgraph.Axes.GetAxis(PlotAxisID.AxisX).Title = GenerateXTitile();
            this.plotgraph.Axes.GetAxis(PlotAxisID.AxisY).Title = string.Format(VALVARIAPlotResource.PlotGraphYTitle, SelectedYBasis, SelectedYUnit, SelectedSource);
            this.PlotRefresh();
            LegendPosition = GraphElementPosition.Bottom | GraphElementPosition.Middle;
            LegendPosition = GraphElementPosition.Right | GraphElementPosition.Bottom;
            IsAxisXTitleVisible = true;
            IsAxisYTitleVisible = true;
            IsGraphTitleVisible = true;
            this.UpdateAxesScaling();
        }

        /// <summary>
        /// The pending flag is cleared before recalculating, so selection changes made during or
        /// after this run can queue another update.
        /// </summary>
        private void UpdatePNAPlot()
        {
            IsRequireUpdatePlot = false;
            this.UpdatePNADataSeries();
            this.RefreshAll();
        }

        private void ForceUpdateForLiveChange()
        {
        }

        /// <summary>
        /// True while an update handed to the dispatcher has not yet run; it blocks further updates
        /// from being queued until UpdatePNAPlot clears it.
        /// </summary>
        private bool IsRequireUpdatePlot
        {
            get;
            set;
        }

        /// <summary>
        /// Every ribbon setter calls this. Only the first call after an update has run hands
        /// UpdatePNAPlot to the dispatcher; later calls return at once until the flag is cleared.
        /// </summary>
        private void UpdatePNAPlotByDispatcher()
        {
            if (!IsRequireUpdatePlot)
            {
                VALVARIAMcMolDistPlotHelper.ExecuteMethodByDispatcher(Application.Current.Dispatcher, () =>
                {
                    UpdatePNAPlot();
                });
                IsRequireUpdatePlot = true;
            }

        }

        /// <summary>
        /// Sets ribbon defaults from the helper lists. A screen opened from an MC result node
        /// starts on the last source, and other screens on the first. X type, Y format and Y basis
        /// take the first entries. The X-type setter fills the X units, and SetYUnitAndUnits fills
        /// the percent units.
        /// </summary>
        private void BuildRibbon(bool isCreatedFromMCResultNode = false)
        {
            if (isCreatedFromMCResultNode == true)
            {
                SelectedSource = VALVARIAMcMolDistPlotHelper.SourceList.Last().Name;
                SelectedXType = VALVARIAMcMolDistPlotHelper.XTypeList.FirstOrDefault().Name;
            }
            else
            {
                SelectedSource = VALVARIAMcMolDistPlotHelper.SourceList.FirstOrDefault().Name;
                SelectedXType = VALVARIAMcMolDistPlotHelper.XTypeList.FirstOrDefault().Name;
            }

            SelectedYFormat = VALVARIAMcMolDistPlotHelper.YFormatList.FirstOrDefault().Name;
            SelectedYBasis = VALVARIAMcMolDistPlotHelper.YBasisList.FirstOrDefault().Name;
            SelectedYFormat = VALVARIAMcMolDistPlotHelper.YFormatList.FirstOrDefault().Name;
            SelectedYBasis = VALVARIAMcMolDistPlotHelper.YBasisList.FirstOrDefault().Name;

            this.SetYUnitAndUnits();
        }

        /// <summary>
        /// Drops the current assay and replaces every annotation and series with a single orange
        /// notice placed at (0.3, 0.5) relative to the plot canvas. With CurrentAssay null,
        /// UpdatePNADataSeries and the assay-change handler then do nothing.
        /// </summary>
        private void OutOfDateThisScreen()
        {
            if (plotgraph == null)
            {
                return;
            }
            CurrentAssay = null;
            IGraphTextAnnotation outofTimeAnno = new GraphTextAnnotation(plotgraph);
            PlotTextBox plotTextBox = new PlotTextBox();
            plotTextBox.annotation = outofTimeAnno;

            outofTimeAnno.FontFamily = new System.Windows.Media.FontFamily("Times New Roman");
            outofTimeAnno.PointSize = 40;
            outofTimeAnno.Text = VALVARIAPlotResource.MCPropertyPlot_NoAvailbleDataString;
            outofTimeAnno.Colour = System.Windows.Media.Colors.DarkOrange;
            outofTimeAnno.Content.AddChild(plotTextBox, new Point(0, 0));
            outofTimeAnno.Content.RenderTransform = plotTextBox.RT;
            outofTimeAnno.Content.RenderTransformOrigin = new Point(0, 0);

            outofTimeAnno.ZOrder = AnnotationZOrder.AboveSeries;
            outofTimeAnno.Visible = true;
            outofTimeAnno.SetPosition(new Point(0.3, 0.5), AnnotationRelativeTo.RelativeToPlotCanvas);

            plotgraph.AnnotationCollection.Clear();
            plotgraph.DataSeriesCollection.Clear();
            plotgraph.AnnotationCollection.Add(outofTimeAnno);
            PlotRefresh();
        }

        /// <summary>
        /// Removes the series only when the graph holds it, so passing a series that was never
        /// added is harmless.
        /// </summary>
        private void RemoveDataSeries(IDataSeries dataSeries)
        {
            if (dataSeries != null && this.plotgraph != null && this.plotgraph.DataSeriesCollection != null && this.plotgraph.DataSeriesCollection.Contains(dataSeries))
            {
                this.plotgraph.DataSeriesCollection.Remove(dataSeries);
            }
        }

        private void RemovePNADataSeries()
        {
            foreach (var item in MolDistDataPoints)
            {
                RemoveDataSeries(item.Value);
            }
        }
        /// <summary>
        /// Removes every class series regardless of the assay passed, then redraws and recomputes
        /// the axis limits from what remains.
        /// </summary>
        private void RemoveDataSeriesForAssay(IValvariaAssay assay)
        {
            this.RemovePNADataSeries();

            PlotRefresh();

            UpdateAxesScaling();
        }


        private void RenameDataSeriesForAssay(IValvariaAssay assay)
        {
        }



        void UpdateDataSeriesForAssay(IValvariaAssay assay)
        {
        }


        private void RefreshDataSeriesForGlobeTemperatureUnitChange()
        {
        }


        /// <summary>
        /// Pass-throughs to AFAMMCClassNameUtility, the same utility FormatLineByDefault uses to
        /// turn class keys into series labels.
        /// </summary>
        public string GetClassNameByDisplayString(string DisplayString)
        {
            return AFAMMCClassNameUtility.GetClassNameByDisplayString(DisplayString);
        }

        public string GetDisplayStringByClass(string ClassName)
        {
            return AFAMMCClassNameUtility.GetDisplayStringByClass(ClassName);
        }

        /// <summary>
        /// Source names come from localized resources. The Class text fills the default Y title, so
        /// it changes with the current culture.
        /// </summary>
        public class McSource
        {
            public static string Class
            {
                get { return VALVARIAPlotResource.McSource_Class; }
            }
            public static string WholeCrude
            {
                get { return VALVARIAPlotResource.McSource_WholeCrude; }
            }
        }

        /// <summary>
        /// X-type names come from localized resources; SelectedXType is compared to these strings
        /// by value in SetXUnitAndUnits and GetCurrentUnitForX.
        /// </summary>
        public class McXType
        {
            public static string CarbonNumber
            {
                get { return VALVARIAPlotResource.McXType_CarbonNumber; }
            }
            public static string NormalBoilingPoint
            {
                get { return VALVARIAPlotResource.McXType_NormalBoilingPoint; }
            }
            public static string StandardLiquidDensity
            {
                get { return VALVARIAPlotResource.McXType_StandardLiquidDensity; }
            }
        }

        public class McYType
        {
            public class Format
            {
                public static string Differential
                {
                    get { return VALVARIAPlotResource.McYFormat_Differential; }
                }
                public static string Integral
                {
                    get { return VALVARIAPlotResource.McYFormat_Integral; }
                }
            }
            public class Basis
            {
                public static string Mole
                {
                    get { return VALVARIAPlotResource.McYBasis_Mole; }
                }
                public static string Mass
                {
                    get { return VALVARIAPlotResource.McYBasis_Mass; }
                }
                public static string Volume
                {
                    get { return VALVARIAPlotResource.McYBasis_Volume; }
                }
            }

            public class Unit
            {
                public static string DefaultUnit
                {
                    // Used only in the initial Y-axis title built by InitBasicGraph.
                    get { return "%"; }
                }
            }
        }

        /// <summary>
        /// Attached as each series' Tag. It links a series back to its class name for the
        /// visibility sync, and to the colour parameters that LegendList's setter stores.
        /// FormatLineByDefault always passes 0 as the series type.
        /// </summary>
        private class DataseriesTagClass
        {
            private string _Name;
            private int _SeriesType = 0;
            private IValvariaAssay _Assay;
            public ParamForColorsAutoAssigned colorparam;

            public DataseriesTagClass(IValvariaAssay assay, string seriesName, int seriesType)
            {
                _Assay = assay;
                _Name = seriesName;
                _SeriesType = seriesType;

            }

            public string Name { get { return _Name; } }
            public int SeriesType { get { return _SeriesType; } }
            public IValvariaAssay Assay { get { return _Assay; } }
        }
    }



}
