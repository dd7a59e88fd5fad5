using System;
using System.Collections.Generic;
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
    /// The property profile re-cut at the cuts of the current PIMS branch's cut crudes: for each
    /// selected assay, the engine's curve of the chosen property against temperature, and the
    /// property of each cut-crudes cut drawn as a line over the cut's temperature range.
    /// </summary>
    public class VALVARIAReCutPropertyProfileViewModel : VALVARIAPlotParentViewModel
    {
        private List<PlotProperty> Properties = new List<PlotProperty>();
        private List<string> _PropertyNameList = new List<string>();
        private string _PropertyNameSelectedItem;
        private bool _ShowCurve = true;
        private bool isInitialized = false;

        #region Construction
        public VALVARIAReCutPropertyProfileViewModel(IUnityContainer container, IEventAggregator eventAggregator)
            : base(container, eventAggregator)
        {
            Type = "VALVARIAReCutPropertyProfileViewModel";
            plottype = PlotType.ReCutPropertyProfile;
            InitBasicGraph();
        }

        private void InitBasicGraph()
        {
            Graph graph = plotgraph;
            graph.Title = VALVARIAPlotResource.ReCutPropertyProfileFullName;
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
        public List<string> PropertyNameList
        {
            get { return _PropertyNameList; }
            set
            {
                _PropertyNameList = value;
                OnPropertyChanged("PropertyNameList");
            }
        }

        public string PropertyNameSelectedItem
        {
            get { return _PropertyNameSelectedItem; }
            set
            {
                _PropertyNameSelectedItem = value;
                OnPropertyChanged("PropertyNameSelectedItem");
            }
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

        private PlotProperty SelectedProperty
        {
            get { return Properties.FirstOrDefault(p => p.Property == PropertyNameSelectedItem) ?? new PlotProperty() { Property = PropertyNameSelectedItem }; }
        }
        #endregion

        /// <summary>
        /// Called by the ribbon after another property was picked.
        /// </summary>
        public void UpdateSelectedProperty()
        {
            Redraw();
        }

        #region Drawing
        /// <summary>
        /// Resolves the assays of the current case and offers the passed properties, or every
        /// property of the filter when none was passed, then draws the first.
        /// </summary>
        public void InitGraph(List<Guid> AssayUuidList, List<PlotProperty> Proplist)
        {
            var caseobj = Container.Resolve<IValvariaDocument>().GetCurrentCase();
            SelectedAssays = (AssayUuidList ?? new List<Guid>()).Select(id => caseobj.Assays.FirstOrDefault(a => a.uuid == id)).Where(a => a != null).ToList();
            Properties = (Proplist ?? new List<PlotProperty>()).Where(p => !string.IsNullOrEmpty(p.Property)).ToList();
            if (Properties.Count == 0)
            {
                Properties = VALVARIAPropertyFilter.GetCorrectProperties(GetPropertyDisplaySource()).SelectMany(kvp => kvp.Value)
                    .Distinct().Select(name => new PlotProperty() { Property = name }).ToList();
            }
            PropertyNameList = Properties.Select(p => p.Property).Distinct().ToList();
            if (!PropertyNameList.Contains(PropertyNameSelectedItem))
            {
                PropertyNameSelectedItem = PropertyNameList.FirstOrDefault();
            }
            isInitialized = true;
            Redraw();
            // The graph is drawn now, so the screen's first render does not draw it again.
            InitGraphParameters.IsDirty = true;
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
        /// Rebuilds a curve and a re-cut series for each assay.
        /// </summary>
        private void Redraw()
        {
            if (!isInitialized || string.IsNullOrEmpty(PropertyNameSelectedItem))
            {
                return;
            }
            Cursor previousCursor = Mouse.OverrideCursor;
            Mouse.OverrideCursor = Cursors.Wait;
            try
            {
                DataSeriesCollection.Clear();
                PurifyCurrentColorDict(SelectedAssays);
                PlotProperty prop = SelectedProperty;
                IValvariaUnitValue unit = GetPropertyUnit(prop, prop.Unit);
                foreach (IValvariaAssay assay in SelectedAssays)
                {
                    IDataSeries curve = NewSeries(assay, DataSeriesType.curve, prop.Property, assay.Name);
                    foreach (Point p in GetCurvePoints(assay, prop, unit).OrderBy(p => p.X))
                    {
                        (curve.DataSource as IPlotDataStore).AddPoint(p.X, p.Y, string.Empty, false);
                    }
                    IDataSeries cuts = NewSeries(assay, DataSeriesType.input, prop.Property, assay.Name + " - " + VALVARIAPlotResource.ReCutPropertyProfileFullName);
                    cuts.LineStyle = LineStyle.Solid;
                    foreach (Tuple<double, double, double> line in GetReCutLines(assay, prop, unit))
                    {
                        (cuts.DataSource as IPlotDataStore).AddPoint(line.Item1, line.Item3, string.Empty, true);
                        (cuts.DataSource as IPlotDataStore).AddPoint(line.Item2, line.Item3, string.Empty, false);
                    }
                }
                string tunit = Container.Resolve<IValvariaDocument>().GetCurrentCase().CurrentUnits.GetUnitValueForDimension("Temperature").Name;
                plotgraph.Axes.GetAxis(PlotAxisID.Bottom).Title = VALVARIAPlotResource.TemperatureString + " (" + tunit + ")";
                plotgraph.Axes.GetAxis(PlotAxisID.Left).Title = string.IsNullOrEmpty(prop.Unit) ? prop.Property : prop.Property + " (" + prop.Unit + ")";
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
        /// The engine's curve of the property over the whole crude.
        /// </summary>
        private List<Point> GetCurvePoints(IValvariaAssay assay, PlotProperty prop, IValvariaUnitValue unit)
        {
            var points = new List<Point>();
            IValvariaUnitValue tunit = Container.Resolve<IValvariaDocument>().GetCurrentCase().CurrentUnits.GetUnitValueForDimension("Temperature");
            IValvariaPropertiesForCutsTable table = assay.CreatePropertiesForCutsTable("recuttable" + Guid.NewGuid().ToString());
            IValvariaCutDescription cutdesc = table.Cuts.CreateCut();
            ConfigureCutDescription(cutdesc, DefinedCut);
            IValvariaPlot plot = assay.PlotCutProperty(CreatePropInstance(table, prop), cutdesc);
            if (plot == null || plot.NumberOfPoints <= 0)
            {
                return points;
            }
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
        /// (lower, upper, value) of each cut-crudes cut: the assay is recut at the cuts' ranges,
        /// read in the cut crudes' temperature unit and clamped to the assay's IBP and FBP.
        /// </summary>
        private List<Tuple<double, double, double>> GetReCutLines(IValvariaAssay assay, PlotProperty prop, IValvariaUnitValue unit)
        {
            var lines = new List<Tuple<double, double, double>>();
            IValvariaOptions options = Container.Resolve<IValvariaOptions>();
            IValvariaPlotsForRecut plotsForRecut = VALVARIAUtility.FindCutCrudesViewModel(Container, options.CurrentPimsBranch) as IValvariaPlotsForRecut;
            if (plotsForRecut == null)
            {
                return lines;
            }
            IValvariaUnitValue tunit = Container.Resolve<IValvariaDocument>().GetCurrentCase().CurrentUnits.GetUnitValueForDimension("Temperature");
            string cutunitname = plotsForRecut.GetCutTemperatureUnit();
            IValvariaUnitValue cutunit = string.IsNullOrEmpty(cutunitname) ? tunit : Container.Resolve<IValvariaUnitTable>().FindDimension("Temperature").FindValue(cutunitname);
            double ibp = assay.InitialBoilingPoint.GetValueInUnits(tunit);
            double fbp = assay.FinalBoilingPoint.GetValueInUnits(tunit);

            IValvariaPropertiesForCutsTable table = assay.CreatePropertiesForCutsTable("recuttable" + Guid.NewGuid().ToString());
            foreach (string tag in plotsForRecut.GetAvailableCutTagList() ?? new List<string>())
            {
                List<string> range = plotsForRecut.FindCutTemperatureRangeByTag(tag);
                double lower, upper;
                if (range == null || range.Count < 4 || !double.TryParse(range[2], out lower) || !double.TryParse(range[3], out upper))
                {
                    continue;
                }
                IValvariaCutDescription cutdesc = table.Cuts.CreateCut();
                cutdesc.Name = tag;
                cutdesc.LowerTemperature.SetValueInUnits(Math.Max(ibp, tunit.ConvertSIToThis(cutunit.ConvertToSI(lower))), tunit);
                cutdesc.UpperTemperature.SetValueInUnits(Math.Min(fbp, tunit.ConvertSIToThis(cutunit.ConvertToSI(upper))), tunit);
            }
            CreatePropInstance(table, prop);
            assay.ReCut(table);
            foreach (IValvariaCutDescription cutdesc in table.Cuts.Cuts)
            {
                foreach (KeyValuePair<IValvariaPropertyInstance, IValvariaPropertyValue> kvp in table.ValuesForCut(cutdesc))
                {
                    if (kvp.Value == null || kvp.Value.VType != ValvariaValueType.Valid || kvp.Key.Property.Name != prop.Property)
                    {
                        continue;
                    }
                    double value = unit == null ? kvp.Value.ValueInCurrentUnits : kvp.Value.GetValueInUnits(unit);
                    double lower = cutdesc.LowerTemperature.GetValueInUnits(tunit);
                    double upper = cutdesc.UpperTemperature.GetValueInUnits(tunit);
                    if (IsPlottable(value) && upper > lower)
                    {
                        lines.Add(Tuple.Create(lower, upper, value));
                    }
                }
            }
            return lines;
        }

        private static bool IsPlottable(double value)
        {
            return !double.IsNaN(value) && !double.IsInfinity(value) && value != -32767d
                && Math.Abs(value - VALVARIAPreDefineValue.FEMPTY) > VALVARIAPreDefineValue.TOL;
        }

        /// <summary>
        /// A curve needs two points and a re-cut series one line; hidden or short series are
        /// hidden.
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
                OnDataPointsLack((tag.colorparam.dst == DataSeriesType.curve && !ShowCurve) || ds.DataSource.Count < 2, ds);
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
        /// The assays, and the fields of the offered properties with the selected one first, in
        /// the shape Restore reads.
        /// </summary>
        public override string SID
        {
            get
            {
                var ns = new VALVARIAXmlDataHelper();
                XmlElement plot = ns.CreateElement("Plot");
                plot.SetAttribute("Type", "VALVARIAReCutPropertyProfileViewModel");
                XmlElement assays = ns.CreateElement("Assays");
                foreach (var assay in SelectedAssays)
                {
                    XmlElement assaynode = ns.CreateElement("Assay");
                    assaynode.SetAttribute("Id", assay.uuid.ToString());
                    assays.AppendChild(assaynode);
                }
                plot.AppendChild(assays);
                XmlElement props = ns.CreateElement("Properties");
                foreach (PlotProperty prop in new[] { SelectedProperty }.Concat(Properties.Where(p => p.Property != PropertyNameSelectedItem)))
                {
                    XmlElement propnode = ns.CreateElement("Property");
                    foreach (var fieldinfo in typeof(PlotProperty).GetFields())
                    {
                        propnode.SetAttribute(fieldinfo.Name, fieldinfo.GetValue(prop) as string ?? string.Empty);
                    }
                    props.AppendChild(propnode);
                }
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
