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
    /// Distillation curves of the predefined cuts of the selected assays: for each assay and cut,
    /// the temperature at which each percentage of the cut has distilled, by the chosen
    /// distillation type and basis, with the cut's measured distillation points as input data.
    /// </summary>
    public class VALVARIACutDistillationPlotViewModel : VALVARIAPlotParentViewModel
    {
        private readonly string VolDistillationProperty = "Distillation Vol @ X Pct";
        private readonly string MassDistillationProperty = "Distillation Mass @ X Pct";

        /// <summary>
        /// The percentages distilled at which the temperatures are evaluated, as in the cut
        /// quality plot.
        /// </summary>
        private double[] YieldPoints31 = new double[] { 0, 1, 2, 3.5, 5, 7.5, 10, 12.5, 15, 17.5, 20, 25, 30, 35, 40, 45, 50, 55, 60, 65, 70, 75, 80, 85, 90, 92.5, 95, 96.5, 98, 99, 100 };

        private List<PlotCut> _CutsList = PlotPredefinedValues.ClonePredefinedCutsList();
        private List<string> _DistillationTypeList = PlotPredefinedValues.ClonePredefinedDistillationType();
        private string _DistillationType = "TBP";
        private List<string> _BasisStrList = PlotPredefinedValues.ClonePredefinedBasisList();
        private string _SelectedBasisItem = VALVARIAPlotResource.BasisStrList_Volume;
        private bool _IsFlipCoordinates = false;
        private bool _ShowInputData = true;
        private bool _ShowCurve = true;

        /// <summary>
        /// Changes of the ribbon settings redraw only once the first draw has happened.
        /// </summary>
        private bool isInitialized = false;

        #region Construction
        public VALVARIACutDistillationPlotViewModel(IUnityContainer container, IEventAggregator eventAggregator)
            : base(container, eventAggregator)
        {
            Type = "VALVARIACutDistillationPlotViewModel";
            plottype = PlotType.CutDistillationPlot;
            InitBasicGraph();
        }

        private void InitBasicGraph()
        {
            Graph graph = plotgraph;
            graph.Title = VALVARIAPlotResource.CutDistillationFullName;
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
        public List<string> DistillationTypeList
        {
            get { return _DistillationTypeList; }
        }

        /// <summary>
        /// TBP, D86, D2887 or D1160, the method of the distillation property instances.
        /// </summary>
        public string DistillationType
        {
            get { return _DistillationType; }
            set
            {
                if (string.Equals(_DistillationType, value))
                {
                    return;
                }
                _DistillationType = value;
                OnPropertyChanged("DistillationType");
                Redraw();
            }
        }

        public List<string> BasisStrList
        {
            get { return _BasisStrList; }
        }

        public string SelectedBasisItem
        {
            get { return _SelectedBasisItem; }
            set
            {
                if (string.Equals(_SelectedBasisItem, value))
                {
                    return;
                }
                _SelectedBasisItem = value;
                OnPropertyChanged("SelectedBasisItem");
                Redraw();
            }
        }

        /// <summary>
        /// False puts the percent distilled on the X axis and the temperature on the Y axis; true
        /// swaps them.
        /// </summary>
        public bool IsFlipCoordinates
        {
            get { return _IsFlipCoordinates; }
            set
            {
                if (_IsFlipCoordinates == value)
                {
                    return;
                }
                _IsFlipCoordinates = value;
                OnPropertyChanged("IsFlipCoordinates");
                Redraw();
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

        private bool IsByWt
        {
            get { return string.Equals(SelectedBasisItem, VALVARIAPlotResource.BasisStrList_Weight); }
        }

        private string DistillationProperty
        {
            get { return IsByWt ? MassDistillationProperty : VolDistillationProperty; }
        }
        #endregion

        #region Drawing
        /// <summary>
        /// Resolves the assays of the current case and adopts the distillation property and
        /// method of the first passed property, when it is one.
        /// </summary>
        public void InitGraph(List<Guid> AssayUuidList, List<PlotProperty> Proplist)
        {
            var caseobj = Container.Resolve<IValvariaDocument>().GetCurrentCase();
            SelectedAssays = (AssayUuidList ?? new List<Guid>()).Select(id => caseobj.Assays.FirstOrDefault(a => a.uuid == id)).Where(a => a != null).ToList();

            PlotProperty prop = (Proplist ?? new List<PlotProperty>()).FirstOrDefault(p => p.Property == VolDistillationProperty || p.Property == MassDistillationProperty);
            if (prop != null)
            {
                _SelectedBasisItem = prop.Property == MassDistillationProperty ? VALVARIAPlotResource.BasisStrList_Weight : VALVARIAPlotResource.BasisStrList_Volume;
                if (DistillationTypeList.Contains(prop.Method))
                {
                    _DistillationType = prop.Method;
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
        /// Rebuilds every series: one curve and one input series per assay and cut.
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
                    foreach (PlotCut cut in _CutsList)
                    {
                        string para = CompositeCutString(cut);
                        string label = assay.Name + "-" + compositeDataSeriesLable(cut);
                        AddPoints(NewSeries(assay, DataSeriesType.curve, para, label), GetCurvePoints(assay, cut));
                        if (IsAssayInputDataVisible(assay))
                        {
                            AddPoints(NewSeries(assay, DataSeriesType.input, para, label + " " + VALVARIAPlotResource.Text_MCPropertyPlot_InputDataString), GetInputPoints(assay, cut));
                        }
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

        /// <summary>
        /// Points are (percent distilled, temperature in the case unit), swapped when flipped.
        /// </summary>
        private void AddPoints(IDataSeries ds, List<Point> points)
        {
            IPlotDataStore store = ds.DataSource as IPlotDataStore;
            foreach (Point p in points.OrderBy(p => p.X))
            {
                if (IsFlipCoordinates)
                {
                    store.AddPoint(p.Y, p.X, string.Empty, false);
                }
                else
                {
                    store.AddPoint(p.X, p.Y, string.Empty, false);
                }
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
        /// The engine's temperature at each yield point of the cut.
        /// </summary>
        private List<Point> GetCurvePoints(IValvariaAssay assay, PlotCut cut)
        {
            var points = new List<Point>();
            IValvariaUnitTable unitTable = Container.Resolve<IValvariaUnitTable>();
            IValvariaUnitValue tunit = Container.Resolve<IValvariaDocument>().GetCurrentCase().CurrentUnits.GetUnitValueForDimension("Temperature");
            IValvariaPropertiesForCutsTable table = assay.CreatePropertiesForCutsTable("recuttable" + Guid.NewGuid().ToString());
            IValvariaCutDescription cutdesc = table.Cuts.CreateCut();
            SetCutDescription(cutdesc, cut);
            foreach (double yield in YieldPoints31)
            {
                IValvariaPropertyInstance instance = table.Properties.CreatePropertyInstance(DistillationProperty);
                instance.Method = DistillationType;
                instance.Parameter.SetValueInUnits(yield, unitTable.FindDimension(instance.Property.ParameterUnitDimensionName).FindValue("%"));
                IValvariaPropertyValue value = assay.CutProperty(instance, cutdesc);
                if (value != null && value.VType == ValvariaValueType.Valid && IsPlottable(value.GetValueInUnits(tunit)))
                {
                    points.Add(new Point(yield, value.GetValueInUnits(tunit)));
                }
            }
            return points;
        }

        /// <summary>
        /// The measured distillation points of the raw cut matching the plot cut, for the current
        /// property and method.
        /// </summary>
        private List<Point> GetInputPoints(IValvariaAssay assay, PlotCut cut)
        {
            var points = new List<Point>();
            IValvariaPropertiesForCutsTable rawdata = assay.IsBackBlend ? assay.BackBlend.HeavyStreamRaw : assay.MergedRawData;
            if (rawdata == null)
            {
                return points;
            }
            IValvariaUnitTable unitTable = Container.Resolve<IValvariaUnitTable>();
            IValvariaUnitValue tunit = Container.Resolve<IValvariaDocument>().GetCurrentCase().CurrentUnits.GetUnitValueForDimension("Temperature");
            foreach (IValvariaCutDescription cutdesc in rawdata.Cuts.Cuts.Where(c => IsCutEqual(assay, c, cut)))
            {
                foreach (KeyValuePair<IValvariaPropertyInstance, IValvariaPropertyValue> kvp in rawdata.ValuesForCut(cutdesc))
                {
                    if (kvp.Value == null || kvp.Value.VType != ValvariaValueType.Valid || kvp.Key.Property.Name != DistillationProperty
                        || (!string.IsNullOrEmpty(kvp.Key.Method) && kvp.Key.Method != DistillationType))
                    {
                        continue;
                    }
                    double yield = kvp.Key.Parameter.GetValueInUnits(unitTable.FindDimension(kvp.Key.Property.ParameterUnitDimensionName).FindValue("%"));
                    double temp = kvp.Value.GetValueInUnits(tunit);
                    if (IsPlottable(temp) && IsPlottable(yield))
                    {
                        points.Add(new Point(yield, temp));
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
        /// Sets the exact bounds of the plot cut; IBP and FBP map to the predefined values in C.
        /// </summary>
        private void SetCutDescription(IValvariaCutDescription cutdesc, PlotCut cut)
        {
            IValvariaUnitTable unitTable = Container.Resolve<IValvariaUnitTable>();
            IValvariaUnitValue cunit = unitTable.FindDimension("Temperature").FindValue("C");
            IValvariaUnitValue cutunit = unitTable.FindDimension("Temperature").FindValue(cut.Unit);
            double value;
            if (double.TryParse(cut.LowerTemperature, out value))
            {
                cutdesc.LowerTemperature.SetValueInUnits(value, cutunit);
            }
            else
            {
                cutdesc.LowerTemperature.SetValueInUnits(VALVARIAPreDefineValue.IBP, cunit);
            }
            if (double.TryParse(cut.UpperTemperature, out value))
            {
                cutdesc.UpperTemperature.SetValueInUnits(value, cutunit);
            }
            else
            {
                cutdesc.UpperTemperature.SetValueInUnits(VALVARIAPreDefineValue.FBP, cunit);
            }
        }

        /// <summary>
        /// Both bounds, clamped to the assay's IBP and FBP, must agree within TenTimesTOL in the
        /// case temperature unit.
        /// </summary>
        private bool IsCutEqual(IValvariaAssay assay, IValvariaCutDescription cutdesc, PlotCut cut)
        {
            IValvariaUnitValue tunit = Container.Resolve<IValvariaDocument>().GetCurrentCase().CurrentUnits.GetUnitValueForDimension("Temperature");
            IValvariaUnitValue cutunit = Container.Resolve<IValvariaUnitTable>().FindDimension("Temperature").FindValue(cut.Unit);
            double ibp = assay.InitialBoilingPoint.GetValueInUnits(tunit);
            double fbp = assay.FinalBoilingPoint.GetValueInUnits(tunit);
            double value;
            double lower = double.TryParse(cut.LowerTemperature, out value) ? Math.Max(ibp, tunit.ConvertSIToThis(cutunit.ConvertToSI(value))) : ibp;
            double upper = double.TryParse(cut.UpperTemperature, out value) ? Math.Min(fbp, tunit.ConvertSIToThis(cutunit.ConvertToSI(value))) : fbp;
            return Math.Abs(Math.Max(ibp, cutdesc.LowerTemperature.GetValueInUnits(tunit)) - lower) < VALVARIAPreDefineValue.TenTimesTOL
                && Math.Abs(Math.Min(fbp, cutdesc.UpperTemperature.GetValueInUnits(tunit)) - upper) < VALVARIAPreDefineValue.TenTimesTOL;
        }

        private void SetAxisTitle()
        {
            string tunit = Container.Resolve<IValvariaDocument>().GetCurrentCase().CurrentUnits.GetUnitValueForDimension("Temperature").Name;
            string temperature = VALVARIAPlotResource.TemperatureString + " (" + tunit + ") " + DistillationType;
            string yield = (IsByWt ? VALVARIAPlotResource.BasisStrList_Weight : VALVARIAPlotResource.BasisStrList_Volume) + " %";
            plotgraph.Axes.GetAxis(PlotAxisID.Bottom).Title = IsFlipCoordinates ? temperature : yield;
            plotgraph.Axes.GetAxis(PlotAxisID.Left).Title = IsFlipCoordinates ? yield : temperature;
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
        /// The assays, and the distillation property with its method, in the shape Restore reads.
        /// </summary>
        public override string SID
        {
            get
            {
                var ns = new VALVARIAXmlDataHelper();
                XmlElement plot = ns.CreateElement("Plot");
                plot.SetAttribute("Type", "VALVARIACutDistillationPlotViewModel");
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
                propnode.SetAttribute("Property", DistillationProperty);
                propnode.SetAttribute("Method", DistillationType);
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
