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
    /// The PNA plot: for each selected assay, the aromatics, naphthenes and paraffins contents of
    /// the whole crude against temperature, by volume or by weight in the chosen unit, with the
    /// measured contents of the assay's raw cuts at their mid temperatures as input data.
    /// </summary>
    public class AFAMPNAPlotViewModel : VALVARIAPlotParentViewModel
    {
        private MCPNA_VMDataHelper PNAHelper = new MCPNA_VMDataHelper();
        private List<string> _BasisStrList = PlotPredefinedValues.ClonePredefinedBasisList();
        private string _SelectedBasisItem = VALVARIAPlotResource.BasisStrList_Volume;
        private List<string> _YUnits = MCPNA_UIDataHelper.UnitList.ToList();
        private string _SelectedYUnit = "%";
        private bool _ShowInputData = true;
        private bool _ShowCurve = true;
        private bool isInitialized = false;

        #region Construction
        public AFAMPNAPlotViewModel(IUnityContainer container, IEventAggregator eventAggregator)
            : base(container, eventAggregator)
        {
            Type = "AFAMPNAPlotViewModel";
            plottype = PlotType.PNAPlot;
            InitBasicGraph();
        }

        private void InitBasicGraph()
        {
            Graph graph = plotgraph;
            graph.Title = VALVARIAPlotResource.PNAFullName;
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
        public List<string> BasisStrList
        {
            get { return _BasisStrList; }
        }

        public string SelectedBasisItem
        {
            get { return _SelectedBasisItem; }
            set
            {
                _SelectedBasisItem = value;
                OnPropertyChanged("SelectedBasisItem");
            }
        }

        public List<string> YUnits
        {
            get { return _YUnits; }
        }

        public string SelectedYUnit
        {
            get { return _SelectedYUnit; }
            set
            {
                _SelectedYUnit = value;
                OnPropertyChanged("SelectedYUnit");
            }
        }

        public bool IsShowInputEnable
        {
            get { return IsAllowInputDataForAssays(SelectedAssays); }
        }

        public bool ShowInputData
        {
            get { return _ShowInputData; }
            set
            {
                _ShowInputData = value;
                OnPropertyChanged("ShowInputData");
                UpdateShowPlotDataseries();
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

        /// <summary>
        /// The aromatics, naphthenes and paraffins properties of the selected basis.
        /// </summary>
        private List<string> PNAPropertyList
        {
            get { return string.Equals(SelectedBasisItem, VALVARIAPlotResource.BasisStrList_Weight) ? PNAHelper.WtPropertyList : PNAHelper.VolPropertyList; }
        }
        #endregion

        /// <summary>
        /// Called by the ribbon after the basis or the unit was picked.
        /// </summary>
        public void BasisOrUnitOnChange()
        {
            Redraw();
        }

        #region Drawing
        /// <summary>
        /// Resolves the assays of the current case; a passed PNA property sets the basis and,
        /// when it is one of the units offered, the unit.
        /// </summary>
        public void InitGraph(List<Guid> AssayUuidList, List<PlotProperty> Proplist)
        {
            var caseobj = Container.Resolve<IValvariaDocument>().GetCurrentCase();
            SelectedAssays = (AssayUuidList ?? new List<Guid>()).Select(id => caseobj.Assays.FirstOrDefault(a => a.uuid == id)).Where(a => a != null).ToList();

            PlotProperty prop = (Proplist ?? new List<PlotProperty>()).FirstOrDefault(p => PNAHelper.IsByVolume(p.Property) != null);
            if (prop != null)
            {
                SelectedBasisItem = PNAHelper.IsByVolume(prop.Property) == true ? VALVARIAPlotResource.BasisStrList_Volume : VALVARIAPlotResource.BasisStrList_Weight;
                if (YUnits.Contains(prop.Unit))
                {
                    SelectedYUnit = prop.Unit;
                }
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
        /// Rebuilds a curve and an input series for each assay and PNA property.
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
                PurifyCurrentColorDict(SelectedAssays);
                foreach (IValvariaAssay assay in SelectedAssays)
                {
                    foreach (string property in PNAPropertyList)
                    {
                        string para = PNAHelper.GetGeneralPropertyNameByVolOrWtProperty(property);
                        // The first assay keeps the predefined colour of each class.
                        if (assay == SelectedAssays.First() && !IsExistColor4Type(assay.uuid, DataSeriesType.curve, para))
                        {
                            UpdateColor4DataSeries(assay.uuid, DataSeriesType.curve, PNAHelper.GetColorByTotalPNAName(para), para);
                        }
                        string label = assay.Name + "-" + para;
                        AddPoints(NewSeries(assay, DataSeriesType.curve, para, label), GetCurvePoints(assay, property));
                        if (IsAssayInputDataVisible(assay))
                        {
                            AddPoints(NewSeries(assay, DataSeriesType.input, para, label + " " + VALVARIAPlotResource.Text_MCPropertyPlot_InputDataString), GetInputPoints(assay, property));
                        }
                    }
                }
                string tunit = Container.Resolve<IValvariaDocument>().GetCurrentCase().CurrentUnits.GetUnitValueForDimension("Temperature").Name;
                plotgraph.Axes.GetAxis(PlotAxisID.Bottom).Title = VALVARIAPlotResource.TemperatureString + " (" + tunit + ")";
                plotgraph.Axes.GetAxis(PlotAxisID.Left).Title = SelectedBasisItem + " (" + SelectedYUnit + ")";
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

        private void AddPoints(IDataSeries ds, List<Point> points)
        {
            IPlotDataStore store = ds.DataSource as IPlotDataStore;
            foreach (Point p in points.OrderBy(p => p.X))
            {
                store.AddPoint(p.X, p.Y, string.Empty, false);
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
        /// The engine's curve of the property over the whole crude, temperature against content.
        /// </summary>
        private List<Point> GetCurvePoints(IValvariaAssay assay, string property)
        {
            var points = new List<Point>();
            IValvariaUnitValue tunit = Container.Resolve<IValvariaDocument>().GetCurrentCase().CurrentUnits.GetUnitValueForDimension("Temperature");
            IValvariaPropertiesForCutsTable table = assay.CreatePropertiesForCutsTable("recuttable" + Guid.NewGuid().ToString());
            IValvariaCutDescription cutdesc = table.Cuts.CreateCut();
            ConfigureCutDescription(cutdesc, DefinedCut);
            IValvariaPropertyInstance instance = table.Properties.CreatePropertyInstance(property);
            IValvariaUnitValue unit = instance.UnitDimension.FindValue(SelectedYUnit);
            IValvariaPlot plot = assay.PlotCutProperty(instance, cutdesc);
            if (plot == null || plot.NumberOfPoints <= 0 || unit == null)
            {
                return points;
            }
            foreach (IValvariaGuidePoint point in plot.Values)
            {
                double temp = point.Temperature.GetValueInUnits(tunit);
                double value = point.Value.GetValueInUnits(unit);
                if (IsPlottable(temp) && IsPlottable(value))
                {
                    points.Add(new Point(temp, value));
                }
            }
            return points;
        }

        /// <summary>
        /// The measured contents of the raw cuts, each at the middle of its cut clamped to the
        /// assay's IBP and FBP.
        /// </summary>
        private List<Point> GetInputPoints(IValvariaAssay assay, string property)
        {
            var points = new List<Point>();
            IValvariaPropertiesForCutsTable rawdata = assay.IsBackBlend ? assay.BackBlend.HeavyStreamRaw : assay.MergedRawData;
            if (rawdata == null)
            {
                return points;
            }
            IValvariaUnitValue tunit = Container.Resolve<IValvariaDocument>().GetCurrentCase().CurrentUnits.GetUnitValueForDimension("Temperature");
            double ibp = assay.InitialBoilingPoint.GetValueInUnits(tunit);
            double fbp = assay.FinalBoilingPoint.GetValueInUnits(tunit);
            foreach (IValvariaCutDescription cutdesc in rawdata.Cuts.Cuts)
            {
                double mid = (Math.Max(ibp, cutdesc.LowerTemperature.GetValueInUnits(tunit)) + Math.Min(fbp, cutdesc.UpperTemperature.GetValueInUnits(tunit))) / 2;
                foreach (KeyValuePair<IValvariaPropertyInstance, IValvariaPropertyValue> kvp in rawdata.ValuesForCut(cutdesc))
                {
                    if (kvp.Value == null || kvp.Value.VType != ValvariaValueType.Valid || kvp.Key.Property.Name != property)
                    {
                        continue;
                    }
                    IValvariaUnitValue unit = kvp.Key.UnitDimension.FindValue(SelectedYUnit);
                    double value = unit == null ? double.NaN : kvp.Value.GetValueInUnits(unit);
                    if (IsPlottable(mid) && IsPlottable(value))
                    {
                        points.Add(new Point(mid, value));
                    }
                }
            }
            return points;
        }

        private static bool IsPlottable(double value)
        {
            return !double.IsNaN(value) && !double.IsInfinity(value) && value != -32767d
                && Math.Abs(value - VALVARIAPreDefineValue.FEMPTY) > VALVARIAPreDefineValue.TOL;
        }

        /// <summary>
        /// A curve needs two points and an input series one; hidden or short series are hidden.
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
                    OnDataPointsLack(!ShowInputData || !IsAssayInputDataVisible(tag.assay) || ds.DataSource.Count == 0, ds);
                }
            }
            PlotRefresh();
            AutoScaleAxes(0, IsXAutoScale);
            AutoScaleAxes(1, IsYAutoScale);
            OnPropertyChanged("IsShowInputEnable");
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
        /// The assays, and the first PNA property of the basis with the unit, in the shape
        /// Restore reads.
        /// </summary>
        public override string SID
        {
            get
            {
                var ns = new VALVARIAXmlDataHelper();
                XmlElement plot = ns.CreateElement("Plot");
                plot.SetAttribute("Type", "AFAMPNAPlotViewModel");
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
                propnode.SetAttribute("Property", PNAPropertyList.First());
                propnode.SetAttribute("Unit", SelectedYUnit);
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
