using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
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
    /// The property profile: for each selected assay, the engine's curve of the selected property
    /// against temperature over the whole crude, with the values of the assay's raw cuts drawn as
    /// bars over their temperature ranges.
    /// </summary>
    public class VALVARIAPropertyProfileViewModel : VALVARIAPlotParentViewModel
    {
        /// <summary>
        /// The property shown until another is chosen, as in the cut property plot.
        /// </summary>
        private PlotProperty _SelectedProperty = new PlotProperty() { Group = "Physical & Transport", Property = "StdLiquidDensity", Unit = "kg/m3" };
        private bool _ShowCurve = true;
        private bool _ShowCut = true;
        private bool isInitialized = false;

        /// <summary>
        /// The engine's points of each assay's curve, as read for the last draw.
        /// </summary>
        private Dictionary<IValvariaAssay, List<Point>> EngineDataDict = new Dictionary<IValvariaAssay, List<Point>>();

        #region Construction
        public VALVARIAPropertyProfileViewModel(IUnityContainer container, IEventAggregator eventAggregator)
            : base(container, eventAggregator)
        {
            Type = "VALVARIAPropertyProfileViewModel";
            plottype = PlotType.PropertyProfilePlot;
            InitBasicGraph();
        }

        protected override void InitializeCommand()
        {
            base.InitializeCommand();
            SelectPropertyCommand = new DelegateCommand<object>(ExecuteSelectPropertyCommand, CanExecuteSelectPropertyCommand);
        }

        private void InitBasicGraph()
        {
            Graph graph = plotgraph;
            graph.Title = VALVARIAPlotResource.PropertyProfileFullName;
            graph.AxesStyle = PlotAxesStyle.Embedded;
            foreach (IGraphAxis axis in new[] { graph.Axes.GetAxis(PlotAxisID.Bottom), graph.Axes.GetAxis(PlotAxisID.Left) })
            {
                axis.Title = string.Empty;
                axis.AxisAnnotator = new LinearAxisAnnotator();
                axis.SetVisualElementVisibility(PlotAxisVisualElements.Edge, true);
                axis.SetVisualElementVisibility(PlotAxisVisualElements.MinorGridLines, true);
                axis.SetVisualElementColour(PlotAxisVisualElements.Edge, PlotPredefinedValues.ColorEdge);
                axis.SetVisualElementColour(PlotAxisVisualElements.Labels, PlotPredefinedValues.ColorLabels);
                axis.SetVisualElementColour(PlotAxisVisualElements.MajorGridLines, PlotPredefinedValues.ColorMajorGridLines);
                axis.SetVisualElementColour(PlotAxisVisualElements.MajorTicks, PlotPredefinedValues.ColorMajorTicks);
                axis.SetVisualElementColour(PlotAxisVisualElements.MinorGridLines, PlotPredefinedValues.ColorMinorGridLines);
                axis.SetVisualElementColour(PlotAxisVisualElements.MinorTicks, PlotPredefinedValues.ColorMinorTicks);
                axis.SetVisualElementColour(PlotAxisVisualElements.Title, PlotPredefinedValues.ColorTitle);
            }
        }
        #endregion

        #region Properties
        public PlotProperty SelectedProperty
        {
            get { return _SelectedProperty; }
            set
            {
                _SelectedProperty = value;
                OnPropertyChanged("SelectedProperty");
            }
        }

        /// <summary>
        /// The case's temperature unit, in which the curve and the guide points are given.
        /// </summary>
        public IValvariaUnitValue GlobeTemperatureUnit
        {
            get { return Container.Resolve<IValvariaDocument>().GetCurrentCase().CurrentUnits.GetUnitValueForDimension("Temperature"); }
        }

        /// <summary>
        /// The selected property's unit, or null when the property has none.
        /// </summary>
        public IValvariaUnitValue PropertyUnit
        {
            get { return GetPropertyUnit(SelectedProperty, SelectedProperty.Unit); }
        }

        /// <summary>
        /// The property plotted on the given Y axis; only the first axis holds one.
        /// </summary>
        public PlotProperty GetSelectedProperty(int yAxisIndex, int propertyIndex)
        {
            return yAxisIndex == 0 && propertyIndex == 0 ? SelectedProperty : null;
        }

        public bool ShowCurve
        {
            get { return _ShowCurve; }
            set
            {
                _ShowCurve = value;
                OnPropertyChanged("ShowCurve");
                UpdateShowPlotDataseries();
            }
        }

        /// <summary>
        /// Shows the raw cut values as bars.
        /// </summary>
        public bool ShowCut
        {
            get { return _ShowCut; }
            set
            {
                _ShowCut = value;
                OnPropertyChanged("ShowCut");
                UpdateShowPlotDataseries();
            }
        }
        #endregion

        #region Commands
        public ICommand SelectPropertyCommand { get; private set; }

        /// <summary>
        /// The plot shows one property, so the second Y axis is hidden; the choice comes back
        /// through UpdateSelectedPropertyList.
        /// </summary>
        private void ExecuteSelectPropertyCommand(object args)
        {
            VALVARIASelectPropertyDialog adialog = new VALVARIASelectPropertyDialog(this, new List<PlotProperty>() { SelectedProperty });
            adialog.HideY2();
            adialog.ShowDialog();
        }

        private bool CanExecuteSelectPropertyCommand(object args)
        {
            return true;
        }

        public override void UpdateSelectedPropertyList(List<PlotProperty> list)
        {
            if (list != null && list.Count > 0 && list[0] != null)
            {
                SelectedProperty = list[0];
                Redraw();
            }
        }
        #endregion

        /// <summary>
        /// The engine's points behind the first series, one "X=.. Y=.." line each, for the
        /// screen's data export.
        /// </summary>
        public string GetEmbeddedRawData()
        {
            StringBuilder sb = new StringBuilder();
            IValvariaAssay assay = SelectedAssays.FirstOrDefault();
            List<Point> points;
            if (assay == null || !EngineDataDict.TryGetValue(assay, out points))
            {
                return sb.ToString();
            }
            sb.Append("DataPoints Count: " + points.Count + ";");
            sb.Append("\n");
            foreach (Point p in points)
            {
                sb.Append("X=" + p.X + "  " + "Y=" + p.Y);
                sb.Append("\n");
            }
            return sb.ToString();
        }

        #region Drawing
        /// <summary>
        /// Resolves the assays of the current case and adopts the first passed property.
        /// </summary>
        public void InitGraph(List<Guid> AssayUuidList, List<PlotProperty> Proplist)
        {
            var caseobj = Container.Resolve<IValvariaDocument>().GetCurrentCase();
            SelectedAssays = (AssayUuidList ?? new List<Guid>()).Select(id => caseobj.Assays.FirstOrDefault(a => a.uuid == id)).Where(a => a != null).ToList();
            if (Proplist != null && Proplist.Count > 0 && !string.IsNullOrEmpty(Proplist[0].Property))
            {
                SelectedProperty = Proplist[0];
            }
            isInitialized = true;
            Redraw();
        }

        public override void InitPlotGraph()
        {
            base.InitPlotGraph();
            InitGraph(InitGraphParameters.AssayUuidList, InitGraphParameters.Proplist);
            IsAxisXTitleVisible = true;
            IsAxisYTitleVisible = true;
            IsGraphTitleVisible = true;
        }

        public override void UpdateSelectedAssays(List<IValvariaAssay> assays)
        {
            base.UpdateSelectedAssays(assays);
            SelectedAssays = assays;
            Redraw();
        }

        /// <summary>
        /// Rebuilds a curve and a cut bar series for each assay.
        /// </summary>
        private void Redraw()
        {
            if (!isInitialized)
            {
                return;
            }
            Cursor previousCursor = Mouse.OverrideCursor;
            Mouse.OverrideCursor = Cursors.Wait;
            try
            {
                DataSeriesCollection.Clear();
                EngineDataDict.Clear();
                PurifyCurrentColorDict(SelectedAssays);
                string para = SelectedProperty.Property;
                foreach (IValvariaAssay assay in SelectedAssays)
                {
                    EngineDataDict[assay] = GetCurvePoints(assay);
                    IDataSeries curve = NewSeries(assay, DataSeriesType.curve, para, assay.Name);
                    foreach (Point p in EngineDataDict[assay].OrderBy(p => p.X))
                    {
                        (curve.DataSource as IPlotDataStore).AddPoint(p.X, p.Y, string.Empty, false);
                    }
                    IDataSeries bars = NewSeries(assay, DataSeriesType.input, para, assay.Name + " " + VALVARIAPlotResource.Text_MCPropertyPlot_InputDataString);
                    bars.LineStyle = LineStyle.Solid;
                    foreach (Tuple<double, double, double> bar in GetCutBars(assay))
                    {
                        (bars.DataSource as IPlotDataStore).AddPoint(bar.Item1, bar.Item3, string.Empty, true);
                        (bars.DataSource as IPlotDataStore).AddPoint(bar.Item2, bar.Item3, string.Empty, false);
                    }
                }
                SetAxisTitle();
                UpdateShowPlotDataseries();
                (AddTextCommand as DelegateCommand<object>).RaiseCanExecuteChanged();
                (EditLegendCommand as DelegateCommand<object>).RaiseCanExecuteChanged();
            }
            catch (Exception) { }
            finally
            {
                Mouse.OverrideCursor = previousCursor;
            }
        }

        private IDataSeries NewSeries(IValvariaAssay assay, DataSeriesType dst, string para, string label)
        {
            IDataSeries ds = plotgraph.NewDataSeries();
            // Input points take the colour of their curve the first time they are drawn.
            if (dst == DataSeriesType.input && !IsExistColor4Type(assay.uuid, dst, para))
            {
                UpdateColor4DataSeries(assay.uuid, dst, GetProperColor4DataSeries(assay.uuid, DataSeriesType.curve, para), para);
            }
            Color color = GetProperColor4DataSeries(assay.uuid, dst, para);
            ds.Label = label;
            ds.LineColour = color;
            ds.SymbolColour = color;
            ds.FillBrush = new SolidColorBrush(color);
            ds.LineStyle = dst == DataSeriesType.input ? LineStyle.None : LineStyle.Solid;
            ds.SymbolStyle = dst == DataSeriesType.input ? SymbolStyle.Circle : SymbolStyle.None;
            (ds.DataSource as IPlotDataStore).DataSourceType = PlotDataSourceType.NumericData;
            ds.Tag = new SeriesTagObject() { assay = assay, colorparam = new ParamForColorsAutoAssigned() { uuid = assay.uuid, dst = dst, para = para } };
            if (dst == DataSeriesType.curve)
            {
                SetCurveDisplayType(ds, CurveDisplayTypeSelectedIndex);
            }
            return ds;
        }

        /// <summary>
        /// The engine's curve of the selected property over the whole crude.
        /// </summary>
        private List<Point> GetCurvePoints(IValvariaAssay assay)
        {
            var points = new List<Point>();
            IValvariaPropertiesForCutsTable table = assay.CreatePropertiesForCutsTable("recuttable" + Guid.NewGuid().ToString());
            IValvariaCutDescription cutdesc = table.Cuts.CreateCut();
            ConfigureCutDescription(cutdesc, DefinedCut);
            IValvariaPropertyInstance instance = CreatePropInstance(table, SelectedProperty);
            if (!string.IsNullOrEmpty(SelectedProperty.Method))
            {
                instance.Method = SelectedProperty.Method;
            }
            IValvariaPlot plot = assay.PlotCutProperty(instance, cutdesc);
            if (plot == null || plot.NumberOfPoints <= 0)
            {
                return points;
            }
            IValvariaUnitValue tunit = GlobeTemperatureUnit;
            IValvariaUnitValue unit = PropertyUnit;
            foreach (IValvariaGuidePoint point in plot.Values)
            {
                double temp = point.Temperature.GetValueInUnits(tunit);
                double value = unit == null ? point.Value.ValueInCurrentUnits : point.Value.GetValueInUnits(unit);
                if (IsPlottable(temp) && IsPlottable(value))
                {
                    points.Add(new Point(temp, value));
                }
            }
            return points;
        }

        /// <summary>
        /// (lower, upper, value) of each raw cut holding the selected property, the bounds
        /// clamped to the assay's IBP and FBP.
        /// </summary>
        private List<Tuple<double, double, double>> GetCutBars(IValvariaAssay assay)
        {
            var bars = new List<Tuple<double, double, double>>();
            IValvariaPropertiesForCutsTable rawdata = assay.IsBackBlend ? assay.BackBlend.HeavyStreamRaw : assay.MergedRawData;
            if (rawdata == null || !IsAssayInputDataVisible(assay))
            {
                return bars;
            }
            IValvariaUnitValue tunit = GlobeTemperatureUnit;
            IValvariaUnitValue unit = PropertyUnit;
            double ibp = assay.InitialBoilingPoint.GetValueInUnits(tunit);
            double fbp = assay.FinalBoilingPoint.GetValueInUnits(tunit);
            foreach (IValvariaCutDescription cutdesc in rawdata.Cuts.Cuts)
            {
                double lower = Math.Max(ibp, cutdesc.LowerTemperature.GetValueInUnits(tunit));
                double upper = Math.Min(fbp, cutdesc.UpperTemperature.GetValueInUnits(tunit));
                foreach (KeyValuePair<IValvariaPropertyInstance, IValvariaPropertyValue> kvp in rawdata.ValuesForCut(cutdesc))
                {
                    if (kvp.Value == null || kvp.Value.VType != ValvariaValueType.Valid || kvp.Key.Property.Name != SelectedProperty.Property)
                    {
                        continue;
                    }
                    double value = unit == null ? kvp.Value.ValueInCurrentUnits : kvp.Value.GetValueInUnits(unit);
                    if (IsPlottable(lower) && IsPlottable(upper) && IsPlottable(value))
                    {
                        bars.Add(Tuple.Create(lower, upper, value));
                    }
                }
            }
            return bars;
        }

        private static bool IsPlottable(double value)
        {
            return !double.IsNaN(value) && !double.IsInfinity(value) && value != -32767d
                && Math.Abs(value - VALVARIAPreDefineValue.FEMPTY) > VALVARIAPreDefineValue.TOL;
        }

        /// <summary>
        /// The Y title is Property(Unit)@ParaValue(ParaUnitValue) Method, leaving out empty parts.
        /// </summary>
        private void SetAxisTitle()
        {
            plotgraph.Axes.GetAxis(PlotAxisID.Bottom).Title = VALVARIAPlotResource.TemperatureString + " (" + GlobeTemperatureUnit.Name + ")";
            string title = SelectedProperty.Property;
            if (!string.IsNullOrEmpty(SelectedProperty.Unit))
            {
                title += "(" + SelectedProperty.Unit + ")";
            }
            if (!string.IsNullOrEmpty(SelectedProperty.ParaValue))
            {
                title += "@" + SelectedProperty.ParaValue;
                if (!string.IsNullOrEmpty(SelectedProperty.ParaUnitValue))
                {
                    title += "(" + SelectedProperty.ParaUnitValue + ")";
                }
            }
            if (!string.IsNullOrEmpty(SelectedProperty.Method))
            {
                title += " " + SelectedProperty.Method;
            }
            plotgraph.Axes.GetAxis(PlotAxisID.Left).Title = title;
        }

        /// <summary>
        /// A curve needs two points and a bar series one bar; hidden or short series are hidden.
        /// </summary>
        private void UpdateShowPlotDataseries()
        {
            foreach (IDataSeries ds in DataSeriesCollection.ToList())
            {
                SeriesTagObject tag = ds.Tag as SeriesTagObject;
                if (tag == null)
                {
                    continue;
                }
                if (tag.colorparam.dst == DataSeriesType.curve)
                {
                    OnDataPointsLack(!ShowCurve || ds.DataSource.Count < 2, ds);
                }
                else
                {
                    OnDataPointsLack(!ShowCut || ds.DataSource.Count < 2, ds);
                }
            }
            PlotRefresh();
            AutoScaleAxes(0, IsXAutoScale);
            AutoScaleAxes(1, IsYAutoScale);
        }

        /// <summary>
        /// 0 is line and markers, 1 line only, 2 markers only; input series keep their markers.
        /// </summary>
        protected override void CurveDisplayTypeSelectedIndexOnChange(int index)
        {
            foreach (IDataSeries ds in DataSeriesCollection)
            {
                SeriesTagObject tag = ds.Tag as SeriesTagObject;
                if (tag != null && tag.colorparam.dst == DataSeriesType.curve)
                {
                    SetCurveDisplayType(ds, index);
                }
            }
            PlotRefresh();
        }

        private static void SetCurveDisplayType(IDataSeries ds, int index)
        {
            ds.LineStyle = index == 2 ? LineStyle.None : LineStyle.Solid;
            ds.SymbolStyle = index == 1 ? SymbolStyle.None : SymbolStyle.Circle;
            (ds.DataSource as IPlotDataStore).ToList().ForEach(p => p.HideSymbol = index == 1);
        }
        #endregion

        #region Live changes
        protected override void VALVARIAAssayChangeEventHandler(VALVARIAAssayChangeEventArgs args)
        {
            base.VALVARIAAssayChangeEventHandler(args);
            if (args.ChangedType == VALVARIAAssayChangedType.Hidden || args.ChangedType == VALVARIAAssayChangedType.Visible
                || !SelectedAssays.Any(a => args.AssaysID.Contains(a.uuid)))
            {
                return;
            }
            if (args.ChangedType == VALVARIAAssayChangedType.Deleted || args.ChangedType == VALVARIAAssayChangedType.CopiedAndDeleted)
            {
                SelectedAssays.RemoveAll(a => args.AssaysID.Contains(a.uuid));
            }
            IsDirty = true;
            if (plotctrl.IsLoaded)
            {
                ForceUpdateForLiveChange();
            }
        }

        protected override void VALVARIAGlobalUnitSetChangedEventHandler(VALVARIAGlobalUnitSetChangedEventArgs args)
        {
            base.VALVARIAGlobalUnitSetChangedEventHandler(args);
            if (plotctrl.IsLoaded)
            {
                ForceUpdateForLiveChange();
            }
        }

        protected override void plotctrl_Loaded(object sender, RoutedEventArgs e)
        {
            base.plotctrl_Loaded(sender, e);
            ForceUpdateForLiveChange();
        }

        /// <summary>
        /// Changes that arrive while the plot is not loaded are drawn when it loads.
        /// </summary>
        private void ForceUpdateForLiveChange()
        {
            if (!IsDirty)
            {
                return;
            }
            IsDirty = false;
            IsGlobeUnitChanged = false;
            Redraw();
        }
        #endregion

        #region Restore Session
        /// <summary>
        /// The assays, and the fields of the selected property, in the shape Restore reads.
        /// </summary>
        public override string SID
        {
            get
            {
                var ns = new VALVARIAXmlDataHelper();
                XmlElement plot = ns.CreateElement("Plot");
                plot.SetAttribute("Type", "VALVARIAPropertyProfileViewModel");
                XmlElement assays = ns.CreateElement("Assays");
                foreach (var assay in SelectedAssays)
                {
                    XmlElement assaynode = ns.CreateElement("Assay");
                    assaynode.SetAttribute("Id", assay.uuid.ToString());
                    assays.AppendChild(assaynode);
                }
                plot.AppendChild(assays);
                XmlElement props = ns.CreateElement("Properties");
                XmlElement propnode = ns.CreateElement("Property");
                foreach (var fieldinfo in typeof(PlotProperty).GetFields())
                {
                    propnode.SetAttribute(fieldinfo.Name, fieldinfo.GetValue(SelectedProperty) as string ?? string.Empty);
                }
                props.AppendChild(propnode);
                plot.AppendChild(props);
                return plot.OuterXml;
            }
        }

        /// <summary>
        /// Refills InitGraphParameters; the graph is drawn by InitPlotGraph.
        /// </summary>
        public override void Restore(string[] sid)
        {
            if (sid == null || sid.Length == 0)
            {
                return;
            }
            var ns = new VALVARIAXmlDataHelper();
            XmlElement root = ns.ParseElement(sid[0]);
            if (root == null)
            {
                return;
            }
            var assayuuids = new List<Guid>();
            XmlNode assaysnode = ns.GetSubNodeByName(root, "Assays");
            if (assaysnode != null)
            {
                foreach (XmlNode assaynode in assaysnode.ChildNodes)
                {
                    Guid uuid;
                    if (Guid.TryParse(ns.GetAttributesValue(assaynode, "Id"), out uuid))
                    {
                        assayuuids.Add(uuid);
                    }
                }
            }
            var proplist = new List<PlotProperty>();
            XmlNode propsnode = ns.GetSubNodeByName(root, "Properties");
            if (propsnode != null)
            {
                foreach (XmlNode propnode in propsnode.ChildNodes)
                {
                    if (propnode.Attributes == null)
                    {
                        continue;
                    }
                    var prop = new PlotProperty();
                    foreach (XmlAttribute attr in propnode.Attributes)
                    {
                        // Attributes are public fields of PlotProperty; unknown ones are skipped.
                        var field = typeof(PlotProperty).GetField(attr.Name);
                        if (field != null)
                        {
                            field.SetValue(prop, attr.Value);
                        }
                    }
                    proplist.Add(prop);
                }
            }
            InitGraphParameters.AssayUuidList = assayuuids;
            InitGraphParameters.Proplist = proplist;
        }
        #endregion
    }
}
