using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml;
using BelneLia.TorroRex.Infrastructure;
using BelneLia.TorroRex.Localization;
using BelneLia.TorroRex.UI.Infrastructure;
using BelneLia.TorroRex.Utility;
using BelneLia.Visualisation.Controls.Plot;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Presentation.Commands;
using Unity;

namespace BelneLia.TorroRex.PlotScreen
{
    /// <summary>
    /// Plots the PNA composition of one molecular-characterised assay against TBP or carbon number:
    /// either the three total classes (aromatics, naphthenes, paraffins) or the eight sub-classes,
    /// as lines or as stacked areas, on a mole, weight or volume basis. The curves come from the
    /// engine's molecule-class distribution, as for the mol-dist plots; with Show Input Data the
    /// measured aromatics/naphthenes/paraffins of the input cuts are added as points.
    /// </summary>
    public class AFAMMCPNAPlotViewModel : VALVARIAPlotParentViewModel
    {
        private readonly MCPNA_VMDataHelper _DataHelper = new MCPNA_VMDataHelper();
        private IValvariaAssay _Assay;
        private IValvariaCalculateAssay _valvariaCalculateAssay;
        private IValvariaUnitTable _valvariaUnitTable;

        private bool _IsLineTypePlot = true;
        private bool _IsTotalPNA = true;
        private bool _IsAxisX_TBP = true;
        private string _BasisString = VALVARIAPlotResource.BasisStringList_Mole;
        private string _PropertyUnit = "%";
        private bool _ShowInputData = false;

        /// <summary>
        /// Curve and input series of the current plot, by class name, in the order of the class
        /// list.
        /// </summary>
        private Dictionary<string, IDataSeries> _CurveSeries = new Dictionary<string, IDataSeries>();
        private Dictionary<string, IDataSeries> _InputSeries = new Dictionary<string, IDataSeries>();
        private IGraphTextAnnotation _MessageAnnotation;

        public AFAMMCPNAPlotViewModel(IUnityContainer container, IEventAggregator eventAggregator)
            : base(container, eventAggregator)
        {
            this.Type = "AFAMMCPNAPlotViewModel";
            this.plottype = PlotType.MCPNAPlot;
            this.InitBasicGraph();
        }

        #region Properties

        /// <summary>
        /// The plotted assay: the first of InitGraphParameters.AssayUuidList, found when plotting.
        /// </summary>
        public IValvariaAssay Assay
        {
            get { return _Assay; }
        }

        /// <summary>
        /// True for lines, false for stacked areas.
        /// </summary>
        public bool IsLineTypePlot
        {
            get { return _IsLineTypePlot; }
            set
            {
                _IsLineTypePlot = value;
                OnPropertyChanged("IsLineTypePlot");
            }
        }

        /// <summary>
        /// True for the three total classes, false for the eight sub-classes.
        /// </summary>
        public bool IsTotalPNA
        {
            get { return _IsTotalPNA; }
            set
            {
                _IsTotalPNA = value;
                OnPropertyChanged("IsTotalPNA");
            }
        }

        /// <summary>
        /// True for TBP (in the case's temperature unit) on X, false for carbon number.
        /// </summary>
        public bool IsAxisX_TBP
        {
            get { return _IsAxisX_TBP; }
            set
            {
                _IsAxisX_TBP = value;
                OnPropertyChanged("IsAxisX_TBP");
            }
        }

        /// <summary>
        /// One of VALVARIAPlotResource.BasisStringList_Mole/_Weight/_Volume; other text is refused,
        /// as the ribbon's converter cannot show it.
        /// </summary>
        public string BasisString
        {
            get { return _BasisString; }
            set
            {
                if (MCPNA_UIDataHelper.BasisStringList.Contains(value))
                {
                    _BasisString = value;
                }
                OnPropertyChanged("BasisString");
            }
        }

        /// <summary>
        /// Unit of the Y values, one of MCPNA_UIDataHelper.UnitList.
        /// </summary>
        public string PropertyUnit
        {
            get { return _PropertyUnit; }
            set
            {
                if (!String.IsNullOrEmpty(value))
                {
                    _PropertyUnit = value;
                }
                OnPropertyChanged("PropertyUnit");
            }
        }

        /// <summary>
        /// Shows or hides the input points; they exist only for a line plot of the total classes
        /// against TBP on a weight or volume basis, as the input cuts hold only those values.
        /// </summary>
        public bool ShowInputData
        {
            get { return _ShowInputData; }
            set
            {
                _ShowInputData = value;
                OnPropertyChanged("ShowInputData");
                UpdateInputDataVisibility();
            }
        }

        /// <summary>
        /// True while the plot is shown in an open screen.
        /// </summary>
        public bool ScreenOpened
        {
            get { return !IsScreenClosed && plotctrl != null && plotctrl.IsLoaded; }
        }

        private IValvariaCalculateAssay ValvariaCalculateAssay
        {
            get
            {
                if (_valvariaCalculateAssay == null)
                {
                    _valvariaCalculateAssay = Container.Resolve<IValvariaCalculateAssay>();
                }
                return _valvariaCalculateAssay;
            }
        }

        private IValvariaUnitTable ValvariaUnitTable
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

        #endregion

        private void InitBasicGraph()
        {
            Graph graph = this.plotgraph;
            graph.Title = VALVARIAPlotResource.MolecularPNAFullName;
            graph.AxesStyle = PlotAxesStyle.Normal;

            IGraphAxis axisX = graph.Axes.GetAxis(PlotAxisID.Bottom);
            axisX.Title = VALVARIAPlotResource.XAxisList_TBP;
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

            IGraphAxis axisY = graph.Axes.GetAxis(PlotAxisID.Left);
            axisY.Title = GenerateYTitle();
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
        }

        private void RaiseCanExecuteCommand()
        {
            ((DelegateCommand<object>)SelectAssayCommand).RaiseCanExecuteChanged();
            ((DelegateCommand<object>)AddTextCommand).RaiseCanExecuteChanged();
            ((DelegateCommand<object>)EditLegendCommand).RaiseCanExecuteChanged();
        }

        #region Plotting

        /// <summary>
        /// Rebuilds the whole plot from the engine for the current settings. With no assay, or no
        /// data for any class, the plot shows the no-data notice instead.
        /// </summary>
        public void StartToPlot()
        {
            Cursor oldCursor = Mouse.OverrideCursor;
            Mouse.OverrideCursor = Cursors.Wait;
            try
            {
                // Only the notice goes; the user's text annotations stay.
                plotgraph.AnnotationCollection.Remove(_MessageAnnotation);
                _MessageAnnotation = null;
                RemovePNADataSeries();

                _Assay = FindAssay();
                if (_Assay == null)
                {
                    WriteSomethingOnScreen(VALVARIAPlotResource.MCPropertyPlot_NoAvailbleDataString);
                    return;
                }

                plotgraph.Title = String.IsNullOrEmpty(_Assay.Name) ? VALVARIAPlotResource.MolecularPNAFullName : VALVARIAPlotResource.MolecularPNAFullName + ": " + _Assay.Name;
                plotgraph.Axes.GetAxis(PlotAxisID.Bottom).Title = GenerateXTitle();
                plotgraph.Axes.GetAxis(PlotAxisID.Left).Title = GenerateYTitle();

                Dictionary<string, List<Point>> results = CalculateClassDistributions(_Assay);
                if (results.Values.All(r => r.Count == 0))
                {
                    WriteSomethingOnScreen(VALVARIAPlotResource.MCPropertyPlot_NoAvailbleDataString);
                    return;
                }

                if (IsLineTypePlot)
                {
                    AddLineDataSeries(results);
                    AddInputDataSeries();
                }
                else
                {
                    AddAreaDataSeries(results);
                }
                CurveDisplayTypeSelectedIndexOnChange(CurveDisplayTypeSelectedIndex);

                RefreshAll();
                IsDirty = false;
            }
            catch (Exception)
            {
                return;
            }
            finally
            {
                Mouse.OverrideCursor = oldCursor;
                RaiseCanExecuteCommand();
            }
        }

        private IValvariaAssay FindAssay()
        {
            List<Guid> uuids = InitGraphParameters.AssayUuidList;
            if (uuids == null || uuids.Count == 0)
            {
                return null;
            }
            Guid uuid = uuids.First();
            IValvariaCase currentCase = Container.Resolve<IValvariaDocument>().GetCurrentCase();
            return currentCase.Assays.FirstOrDefault(a => a.uuid == uuid);
        }

        /// <summary>
        /// The class names of the current grouping, top of the stack first.
        /// </summary>
        private List<string> CurrentClassList
        {
            get { return IsTotalPNA ? _DataHelper.GeneralPNAPropertyList : _DataHelper.SubClassPNAPropList; }
        }

        /// <summary>
        /// One engine run per class: the differential distribution over the whole crude, on the
        /// chosen basis and unit, against TBP (case temperature unit) or carbon number. A class
        /// without data gets an empty list.
        /// </summary>
        private Dictionary<string, List<Point>> CalculateClassDistributions(IValvariaAssay assay)
        {
            IValvariaPropertyInstance xType = VALVARIAMcMolDistPlotHelper.GetEngineXType(assay,
                IsAxisX_TBP ? AFAMMCMolDistPlotViewModel.McXType.NormalBoilingPoint : AFAMMCMolDistPlotViewModel.McXType.CarbonNumber);
            if (xType != null)
            {
                xType.UnitValue = IsAxisX_TBP ? CurrentTemperatureUnit() : null;
            }
            string yBasis = GetEngineYBasis();

            Dictionary<string, List<Point>> results = new Dictionary<string, List<Point>>();
            foreach (string className in CurrentClassList)
            {
                string engineName = IsTotalPNA ? className : _DataHelper.SubClassPNAGetEngineUsePropName(className);
                List<Point> points = ValvariaCalculateAssay.MCPlotMoleculeClass(assay, engineName, xType, yBasis, PropertyUnit, true, true, false);
                results.Add(className, points == null ? new List<Point>() : points.OrderBy(p => p.X).ToList());
            }
            return results;
        }

        private string GetEngineYBasis()
        {
            if (BasisString == VALVARIAPlotResource.BasisStringList_Weight)
            {
                return "weight";
            }
            if (BasisString == VALVARIAPlotResource.BasisStringList_Volume)
            {
                return "volume";
            }
            return "molar";
        }

        private IValvariaUnitValue CurrentTemperatureUnit()
        {
            return Container.Resolve<IValvariaDocument>().GetCurrentCase().CurrentUnits.GetUnitValueForDimension("Temperature");
        }

        private void AddLineDataSeries(Dictionary<string, List<Point>> results)
        {
            foreach (string className in CurrentClassList)
            {
                IDataSeries series = CreateDataSeries(className, false);
                AddPoints(series, results[className]);
                _CurveSeries.Add(className, series);
            }
        }

        /// <summary>
        /// Stacked areas: the classes are put on the union of their X values (linear in between,
        /// zero outside a class's own range), and each class is drawn at the sum of itself and the
        /// classes below it, filled. The top class comes first, so the lower, smaller areas are
        /// drawn over it and each band shows one class.
        /// </summary>
        private void AddAreaDataSeries(Dictionary<string, List<Point>> results)
        {
            List<string> classes = CurrentClassList;
            List<double> xValues = results.Values.SelectMany(r => r.Select(p => p.X)).Distinct().OrderBy(x => x).ToList();
            // Every class of the grouping is drawn, so every class is checked.
            ObservableCollection<PNAClass> pnaClasses = new ObservableCollection<PNAClass>(classes.Select(c => new PNAClass() { Name = c, IsChecked = true }));

            Dictionary<string, double[]> stacked = new Dictionary<string, double[]>();
            for (int c = classes.Count - 1; c >= 0; c--)
            {
                List<Point> points = results[classes[c]];
                // The area stacks on the sum of the next checked class below it, already built.
                string lower = _DataHelper.GetLowerPropertyName(classes[c], IsTotalPNA, pnaClasses);
                double[] sum = new double[xValues.Count];
                for (int i = 0; i < xValues.Count; i++)
                {
                    sum[i] = Interpolate(points, xValues[i]) + (lower == null ? 0.0 : stacked[lower][i]);
                }
                stacked.Add(classes[c], sum);
            }

            foreach (string className in classes)
            {
                IDataSeries series = CreateDataSeries(className, false);
                series.FillBrush = new SolidColorBrush(series.LineColour);
                double[] sum = stacked[className];
                AddPoints(series, xValues.Select((x, i) => new Point(x, sum[i])).ToList());
                _CurveSeries.Add(className, series);
            }
        }

        private static double Interpolate(List<Point> points, double x)
        {
            if (points.Count == 0 || x < points.First().X || x > points.Last().X)
            {
                return 0.0;
            }
            for (int i = 0; i < points.Count; i++)
            {
                if (points[i].X == x)
                {
                    return points[i].Y;
                }
                if (points[i].X > x)
                {
                    Point left = points[i - 1];
                    Point right = points[i];
                    return left.Y + (right.Y - left.Y) * (x - left.X) / (right.X - left.X);
                }
            }
            return points.Last().Y;
        }

        /// <summary>
        /// The measured aromatics, naphthenes and paraffins of the assay's input cuts, at each
        /// cut's mid temperature; cuts open to IBP or FBP have no mid temperature and are skipped.
        /// </summary>
        private void AddInputDataSeries()
        {
            if (!IsTotalPNA || !IsAxisX_TBP || BasisString == VALVARIAPlotResource.BasisStringList_Mole)
            {
                return;
            }
            if (_Assay.MergedRawData == null || !IsAssayInputDataVisible(_Assay))
            {
                return;
            }

            bool isByVolume = BasisString == VALVARIAPlotResource.BasisStringList_Volume;
            IValvariaUnitValue temperatureUnit = CurrentTemperatureUnit();
            IValvariaUnitValue unitC = ValvariaUnitTable.FindDimension("Temperature").FindValue("C");
            Dictionary<string, List<Point>> inputPoints = new Dictionary<string, List<Point>>();

            foreach (IValvariaCutDescription cut in _Assay.MergedRawData.Cuts.Cuts)
            {
                double lowerC = cut.LowerTemperature.GetValueInUnits(unitC);
                double upperC = cut.UpperTemperature.GetValueInUnits(unitC);
                if (Math.Abs(lowerC - VALVARIAPreDefineValue.IBP) <= VALVARIAPreDefineValue.TOL || Math.Abs(upperC - VALVARIAPreDefineValue.FBP) <= VALVARIAPreDefineValue.TOL)
                {
                    continue;
                }
                double midTemperature = (cut.LowerTemperature.GetValueInUnits(temperatureUnit) + cut.UpperTemperature.GetValueInUnits(temperatureUnit)) / 2.0;

                foreach (KeyValuePair<IValvariaPropertyInstance, IValvariaPropertyValue> kvp in _Assay.MergedRawData.ValuesForCut(cut))
                {
                    if (kvp.Value == null || kvp.Value.VType == ValvariaValueType.None)
                    {
                        continue;
                    }
                    string propName = kvp.Key.Property.Name;
                    if (!_DataHelper.IsQualifiedProperty(propName) || _DataHelper.IsByVolume(propName) != isByVolume)
                    {
                        continue;
                    }
                    string className = _DataHelper.GetGeneralPropertyNameByVolOrWtProperty(propName);
                    IValvariaUnitValue valueUnit = FindUnit(kvp.Key.UnitDimensionName, PropertyUnit);
                    double value = valueUnit != null ? kvp.Value.GetValueInUnits(valueUnit) : kvp.Value.ValueInCurrentUnits;
                    if (!inputPoints.ContainsKey(className))
                    {
                        inputPoints.Add(className, new List<Point>());
                    }
                    inputPoints[className].Add(new Point(midTemperature, value));
                }
            }

            foreach (string className in CurrentClassList)
            {
                if (!inputPoints.ContainsKey(className))
                {
                    continue;
                }
                IDataSeries series = CreateDataSeries(className, true);
                AddPoints(series, inputPoints[className].OrderBy(p => p.X).ToList());
                series.Visible = ShowInputData;
                _InputSeries.Add(className, series);
            }
        }

        private IValvariaUnitValue FindUnit(string dimensionName, string unitName)
        {
            if (String.IsNullOrEmpty(dimensionName))
            {
                return null;
            }
            IValvariaUnitDimension dimension = ValvariaUnitTable.FindDimension(dimensionName);
            if (dimension == null || dimension.Values == null)
            {
                return null;
            }
            return dimension.Values.FirstOrDefault(v => v.Name == unitName);
        }

        /// <summary>
        /// A new series for one class, tagged with the assay and class so the legend dialog can
        /// keep a colour the user picks for it. Curves are lines, input data are symbols.
        /// </summary>
        private IDataSeries CreateDataSeries(string className, bool isInputData)
        {
            IDataSeries series = plotgraph.NewDataSeries();
            DataSeriesType dst = isInputData ? DataSeriesType.input : DataSeriesType.clac;
            Color color = GetClassColor(className, dst);

            MCPNA_DS_Tag tag = new MCPNA_DS_Tag(_Assay, className, isInputData);
            tag.colorparam = new ParamForColorsAutoAssigned() { uuid = _Assay.uuid, dst = dst, para = className };
            series.Tag = tag;
            series.Label = BuildLabel(tag);
            series.LineColour = color;
            series.SymbolColour = color;
            series.LineWidth = 1;
            if (isInputData)
            {
                series.LineStyle = LineStyle.NoLine;
                series.SymbolStyle = SymbolStyle.Circle;
            }
            else
            {
                series.LineStyle = LineStyle.SolidLine;
                series.SymbolStyle = SymbolStyle.NoSymbol;
            }
            (series.DataSource as IPlotDataStore).DataSourceType = PlotDataSourceType.Result;
            series.Visible = true;
            series.SetVisualElementVisibility(PlotSeriesVisualElements.LegendItem, IsLegendVisible);
            return series;
        }

        /// <summary>
        /// A colour the user chose for this assay and class is kept; otherwise the class's
        /// predefined colour is used and remembered.
        /// </summary>
        private Color GetClassColor(string className, DataSeriesType dst)
        {
            if (IsExistColor4Type(_Assay.uuid, dst, className))
            {
                return DirectGetProperColor4DataSeries(_Assay.uuid, dst, className);
            }
            Color color = IsTotalPNA ? _DataHelper.GetColorByTotalPNAName(className) : _DataHelper.GetColorBySubClassName(className);
            UpdateColor4DataSeries(_Assay.uuid, dst, color, className);
            return color;
        }

        private static string BuildLabel(MCPNA_DS_Tag tag)
        {
            string label = tag.Assay.Name + ": " + tag.DataSeriesName;
            if (tag.IsInputData)
            {
                label += " " + VALVARIAPlotResource.Text_MCPropertyPlot_InputDataString;
            }
            return label;
        }

        private static void AddPoints(IDataSeries series, List<Point> points)
        {
            IPlotDataStore store = series.DataSource as IPlotDataStore;
            store.Clear();
            foreach (Point point in points)
            {
                // Only the first point starts a segment, so the points draw as one line.
                store.AddPoint(point.X, point.Y, String.Empty, store.Count == 0);
            }
        }

        private void RemovePNADataSeries()
        {
            foreach (IDataSeries series in _CurveSeries.Values.Concat(_InputSeries.Values))
            {
                if (plotgraph.DataSeriesCollection.Contains(series))
                {
                    plotgraph.DataSeriesCollection.Remove(series);
                }
            }
            _CurveSeries.Clear();
            _InputSeries.Clear();
        }

        private void UpdateInputDataVisibility()
        {
            if (_InputSeries.Count == 0)
            {
                return;
            }
            foreach (IDataSeries series in _InputSeries.Values)
            {
                series.Visible = ShowInputData;
            }
            PlotRefresh();
            UpdateAxesScaling();
        }

        private string GenerateXTitle()
        {
            if (IsAxisX_TBP)
            {
                return VALVARIAPlotResource.XAxisList_TBP + " (" + CurrentTemperatureUnit().Name + ")";
            }
            return VALVARIAPlotResource.XAxis_Title_CarbonNumber;
        }

        private string GenerateYTitle()
        {
            return String.Format(VALVARIAPlotResource.PlotGraphYTitle, BasisString, PropertyUnit, AFAMMCMolDistPlotViewModel.McSource.WholeCrude);
        }

        /// <summary>
        /// Titles and legend are shown, and the axes are fitted to the new data.
        /// </summary>
        private void RefreshAll()
        {
            this.PlotRefresh();
            // Setting another position first makes the second a real change, so the legend is laid
            // out again even if it was at the right already.
            LegendPosition = GraphElementPosition.Bottom | GraphElementPosition.Middle;
            LegendPosition = GraphElementPosition.Right | GraphElementPosition.Bottom;
            this.IsAxisXTitleVisible = true;
            this.IsAxisYTitleVisible = true;
            this.IsGraphTitleVisible = true;
            this.UpdateAxesScaling();
        }

        /// <summary>
        /// An auto-scaled axis takes the range of the data (padded when flat); a manually scaled
        /// one keeps the range the user typed.
        /// </summary>
        private void UpdateAxesScaling()
        {
            IGraphAxis x = plotgraph.Axes.GetAxis(PlotAxisID.Bottom);
            IGraphAxis y = plotgraph.Axes.GetAxis(PlotAxisID.Left);
            if (IsXAutoScale)
            {
                x.Scaling = PlotAxisScaling.Linear;
            }
            if (IsYAutoScale)
            {
                y.Scaling = PlotAxisScaling.Linear;
            }
            this.PlotRefresh();

            if (IsXAutoScale && x.DataRange.Minimum.Valid)
            {
                double tol = 0;
                if (Math.Abs(x.DataRange.Minimum.Value - x.DataRange.Maximum.Value) < VALVARIAPreDefineValue.TOL)
                {
                    tol = VALVARIAPreDefineValue.TenTimesTOL * 100;
                }
                xmin = VALVARIAPlotAxisScaleViewModel.FormatDouble(x.DataRange.Minimum.Value - tol);
                xmax = VALVARIAPlotAxisScaleViewModel.FormatDouble(x.DataRange.Maximum.Value + tol);
            }
            else if (!IsXAutoScale)
            {
                x.Scaling = PlotAxisScaling.Manual_Range;
                x.DataRange.SetAbsolute(xmin, xmax);
            }

            if (IsYAutoScale && y.DataRange.Minimum.Valid)
            {
                double tol = 0;
                if (Math.Abs(y.DataRange.Minimum.Value - y.DataRange.Maximum.Value) < VALVARIAPreDefineValue.TOL)
                {
                    tol = VALVARIAPreDefineValue.TenTimesTOL * 100;
                }
                ymin = VALVARIAPlotAxisScaleViewModel.FormatDouble(y.DataRange.Minimum.Value - tol);
                ymax = VALVARIAPlotAxisScaleViewModel.FormatDoublePositiveDigs(y.DataRange.Maximum.Value + tol);
            }
            else if (!IsYAutoScale)
            {
                y.Scaling = PlotAxisScaling.Manual_Range;
                y.DataRange.SetAbsolute(ymin, ymax);
                this.PlotRefresh();
            }
        }

        #endregion

        #region Screen calls

        /// <summary>
        /// After the assay was renamed: the title and the labels follow the new name.
        /// </summary>
        public void AreaPNA_OnCurrentAssayNameChanged()
        {
            if (_Assay == null)
            {
                return;
            }
            plotgraph.Title = String.IsNullOrEmpty(_Assay.Name) ? VALVARIAPlotResource.MolecularPNAFullName : VALVARIAPlotResource.MolecularPNAFullName + ": " + _Assay.Name;
            foreach (IDataSeries series in _CurveSeries.Values.Concat(_InputSeries.Values))
            {
                MCPNA_DS_Tag tag = series.Tag as MCPNA_DS_Tag;
                if (tag != null)
                {
                    series.Label = BuildLabel(tag);
                }
            }
            PlotRefresh();
        }

        /// <summary>
        /// Shows a large notice over the plot (for example that it is out of date), replacing an
        /// earlier one; the curves stay until the next plot.
        /// </summary>
        public void WriteSomethingOnScreen(string text)
        {
            if (_MessageAnnotation != null && plotgraph.AnnotationCollection.Contains(_MessageAnnotation))
            {
                plotgraph.AnnotationCollection.Remove(_MessageAnnotation);
            }

            IGraphTextAnnotation message = new GraphTextAnnotation(plotgraph);
            PlotTextBox plotTextBox = new PlotTextBox();
            plotTextBox.annotation = message;
            message.FontFamily = new FontFamily("Times New Roman");
            message.PointSize = 40;
            message.Text = text;
            message.Colour = Colors.DarkOrange;
            message.Content.AddChild(plotTextBox, new Point(0, 0));
            message.Content.RenderTransform = plotTextBox.RT;
            message.Content.RenderTransformOrigin = new Point(0, 0);
            message.ZOrder = AnnotationZOrder.AboveSeries;
            message.Visible = true;
            message.SetPosition(new Point(0.3, 0.5), AnnotationRelativeTo.RelativeToPlotCanvas);

            plotgraph.AnnotationCollection.Add(message);
            _MessageAnnotation = message;
            PlotRefresh();
        }

        #endregion

        #region Overrides

        protected override void CurveDisplayTypeSelectedIndexOnChange(int index)
        {
            // Areas are drawn by their outline; only line plots switch between lines and symbols.
            if (!IsLineTypePlot)
            {
                return;
            }
            foreach (IDataSeries series in _CurveSeries.Values)
            {
                IPlotDataStore store = series.DataSource as IPlotDataStore;
                if (index == 0)
                {
                    series.LineStyle = LineStyle.SolidLine;
                    series.SymbolStyle = SymbolStyle.Circle;
                    store.ToList().ForEach(p => p.HideSymbol = false);
                }
                if (index == 1)
                {
                    series.LineStyle = LineStyle.SolidLine;
                    series.SymbolStyle = SymbolStyle.NoSymbol;
                    store.ToList().ForEach(p => p.HideSymbol = true);
                }
                if (index == 2)
                {
                    series.LineStyle = LineStyle.NoLine;
                    series.SymbolStyle = SymbolStyle.Circle;
                    store.ToList().ForEach(p => p.HideSymbol = false);
                }
            }
            this.PlotRefresh();
        }

        /// <summary>
        /// The screen decides about unit-set changes (only a TBP axis depends on them).
        /// </summary>
        protected override void VALVARIAGlobalUnitSetChangedEventHandler(VALVARIAGlobalUnitSetChangedEventArgs args)
        {
        }

        /// <summary>
        /// Renames and new data are the screen's; a deleted assay closes the screen.
        /// </summary>
        protected override void VALVARIAAssayChangeEventHandler(VALVARIAAssayChangeEventArgs args)
        {
            if (_Assay == null || args.AssaysID == null || !args.AssaysID.Contains(_Assay.uuid))
            {
                return;
            }
            if (args.ChangedType == VALVARIAAssayChangedType.Delete)
            {
                VALVARIACloseScreensEventArgs closeE = new VALVARIACloseScreensEventArgs();
                closeE.PaneNames.Add(VALVARIABasicViewModel.MakeLegalPaneName(VALVARIAScreenFactoryKeys.AFAMMCPNAPlotScreen + this.ScreenIndex.ToString()));
                this.EventAggregator.GetEvent<VALVARIACloseScreensEvent>().Publish(closeE);
            }
        }

        public override void InitPlotGraph()
        {
            base.InitPlotGraph();
            ApplyPassedProperties(InitGraphParameters.Proplist);
            StartToPlot();
        }

        /// <summary>
        /// A passed PNA property sets the basis and, when it is one of the units offered, the
        /// unit. A restored plot has no passed properties.
        /// </summary>
        private void ApplyPassedProperties(List<PlotProperty> Proplist)
        {
            if (Proplist == null) return;
            PlotProperty prop = Proplist.FirstOrDefault(p => _DataHelper.IsByVolume(p.Property) != null);
            if (prop != null)
            {
                BasisString = _DataHelper.IsByVolume(prop.Property) == true ? VALVARIAPlotResource.BasisStringList_Volume : VALVARIAPlotResource.BasisStringList_Weight;
                if (MCPNA_UIDataHelper.UnitList.Contains(prop.Unit))
                {
                    PropertyUnit = prop.Unit;
                }
            }
        }

        /// <summary>
        /// Saved layout: the assay and the ribbon settings; Restore reads the same shape.
        /// </summary>
        public override string SID
        {
            get
            {
                VALVARIAXmlDataHelper helper = new VALVARIAXmlDataHelper();
                XmlElement rt = helper.CreateElement("Plot");
                rt.SetAttribute("Type", "AFAMMCPNAPlotViewModel");
                XmlElement assays = helper.CreateElement("Assays");
                if (_Assay != null)
                {
                    XmlElement ea = helper.CreateElement("Assay");
                    ea.SetAttribute("Id", _Assay.uuid.ToString());
                    assays.AppendChild(ea);
                }
                rt.AppendChild(assays);

                XmlElement settings = helper.CreateElement("Settings");
                settings.SetAttribute("IsLineTypePlot", IsLineTypePlot.ToString());
                settings.SetAttribute("IsTotalPNA", IsTotalPNA.ToString());
                settings.SetAttribute("IsAxisX_TBP", IsAxisX_TBP.ToString());
                settings.SetAttribute("BasisString", BasisString);
                settings.SetAttribute("Unit", PropertyUnit);
                settings.SetAttribute("ShowInputData", ShowInputData.ToString());
                rt.AppendChild(settings);
                return rt.OuterXml;
            }
        }

        public override void Restore(string[] sid)
        {
            if (sid.Count() == 0)
            {
                return;
            }
            VALVARIAXmlDataHelper helper = new VALVARIAXmlDataHelper();
            XmlElement xe = helper.ParseElement(sid[0]);
            if (xe == null || !xe.HasChildNodes)
            {
                return;
            }

            List<Guid> guidList = new List<Guid>();
            XmlNode assays = helper.GetSubNodeByName(xe, "Assays");
            if (assays != null)
            {
                foreach (XmlNode item in assays.ChildNodes)
                {
                    Guid id;
                    if (String.Equals(item.Name, "Assay") && Guid.TryParse(helper.GetAttributesValue(item, "Id"), out id))
                    {
                        guidList.Add(id);
                    }
                }
            }
            this.InitGraphParameters.AssayUuidList = guidList;

            XmlNode settings = helper.GetSubNodeByName(xe, "Settings");
            if (settings != null)
            {
                bool flag;
                if (Boolean.TryParse(helper.GetAttributesValue(settings, "IsLineTypePlot"), out flag))
                {
                    IsLineTypePlot = flag;
                }
                if (Boolean.TryParse(helper.GetAttributesValue(settings, "IsTotalPNA"), out flag))
                {
                    IsTotalPNA = flag;
                }
                if (Boolean.TryParse(helper.GetAttributesValue(settings, "IsAxisX_TBP"), out flag))
                {
                    IsAxisX_TBP = flag;
                }
                BasisString = helper.GetAttributesValue(settings, "BasisString");
                PropertyUnit = helper.GetAttributesValue(settings, "Unit");
                if (Boolean.TryParse(helper.GetAttributesValue(settings, "ShowInputData"), out flag))
                {
                    _ShowInputData = flag;
                    OnPropertyChanged("ShowInputData");
                }
            }
        }

        #endregion
    }
}
