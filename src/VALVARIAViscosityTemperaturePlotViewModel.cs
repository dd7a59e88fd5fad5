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
    /// Viscosity against temperature of the selected assays: for each assay, the whole crude is
    /// recut with the chosen viscosity evaluated at temperatures over the predefined range
    /// (widened to the measured temperatures), with the measured viscosities as input data.
    /// </summary>
    public class VALVARIAViscosityTemperaturePlotViewModel : VALVARIAPlotParentViewModel
    {
        /// <summary>
        /// The temperature range is split into this many equal steps.
        /// </summary>
        private readonly int TemperatureSteps = 25;

        private string _Viscosity;
        private List<string> _ViscosityNameList = new List<string>();
        private string _ViscosityUnit;
        private List<string> _ViscosityUnitNameList = new List<string>();
        private bool _ShowInputData = true;
        private bool _ShowCurve = true;
        private bool isInitialized = false;

        #region Construction
        public VALVARIAViscosityTemperaturePlotViewModel(IUnityContainer container, IEventAggregator eventAggregator)
            : base(container, eventAggregator)
        {
            Type = "VALVARIAViscosityTemperaturePlotViewModel";
            plottype = PlotType.ViscosityTemperaturePlot;
            InitBasicGraph();
            // As in the cut viscosity plot, the first filtered group holds the viscosities and
            // the first kinematic one is the default.
            ViscosityNameList = VALVARIAPropertyFilter.GetCorrectProperties(GetPropertyDisplaySource()).Select(kvp => kvp.Value).FirstOrDefault();
            string propName = ViscosityNameList.FirstOrDefault(s => s.Contains("Kine")) ?? ViscosityNameList.FirstOrDefault();
            if (!string.IsNullOrEmpty(propName))
            {
                Viscosity = propName;
                ViscosityUnitNameList = GetUnitListByProperty(propName);
                ViscosityUnit = ViscosityUnitNameList.FirstOrDefault();
            }
        }

        private void InitBasicGraph()
        {
            Graph graph = plotgraph;
            graph.Title = VALVARIAPlotResource.PlotGraphTitleViscosityTemperature;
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
            // Viscosity spans decades, so the Y axis is logarithmic.
            graph.Axes.GetAxis(PlotAxisID.Left).AxisAnnotator = new LogarithmicAxisAnnotator();
        }
        #endregion

        #region Properties
        public List<string> ViscosityNameList
        {
            get { return _ViscosityNameList; }
            set
            {
                _ViscosityNameList = value ?? new List<string>();
                OnPropertyChanged("ViscosityNameList");
            }
        }

        public string Viscosity
        {
            get { return _Viscosity; }
            set
            {
                _Viscosity = value;
                OnPropertyChanged("Viscosity");
            }
        }

        public List<string> ViscosityUnitNameList
        {
            get { return _ViscosityUnitNameList; }
            set
            {
                _ViscosityUnitNameList = value;
                OnPropertyChanged("ViscosityUnitNameList");
            }
        }

        public string ViscosityUnit
        {
            get { return _ViscosityUnit; }
            set
            {
                _ViscosityUnit = value;
                OnPropertyChanged("ViscosityUnit");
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
        #endregion

        /// <summary>
        /// Called by the ribbon after the viscosity or its unit was picked. A unit that does not
        /// belong to the new viscosity falls back to its first unit.
        /// </summary>
        public void ViscosityOrUnitOnChanged()
        {
            ViscosityUnitNameList = GetUnitListByProperty(Viscosity);
            if (!ViscosityUnitNameList.Contains(ViscosityUnit))
            {
                ViscosityUnit = ViscosityUnitNameList.FirstOrDefault();
            }
            Redraw();
        }

        private List<string> GetUnitListByProperty(string propName)
        {
            IValvariaProperty property = Container.Resolve<IValvariaPropertyList>().GroupList.Groups
                .SelectMany(g => g.Properties.Cast<IValvariaProperty>()).FirstOrDefault(p => p.Name == propName);
            if (property == null || property.Units == null)
            {
                return new List<string>();
            }
            return property.Units.Values.Cast<IValvariaUnitValue>().Select(u => u.Name).ToList();
        }

        #region Drawing
        /// <summary>
        /// Resolves the assays of the current case and adopts the first passed viscosity with
        /// its unit.
        /// </summary>
        public void InitGraph(List<Guid> AssayUuidList, List<PlotProperty> Proplist)
        {
            var caseobj = Container.Resolve<IValvariaDocument>().GetCurrentCase();
            SelectedAssays = (AssayUuidList ?? new List<Guid>()).Select(id => caseobj.Assays.FirstOrDefault(a => a.uuid == id)).Where(a => a != null).ToList();

            PlotProperty prop = (Proplist ?? new List<PlotProperty>()).FirstOrDefault(p => ViscosityNameList.Contains(p.Property));
            if (prop != null)
            {
                Viscosity = prop.Property;
                ViscosityUnitNameList = GetUnitListByProperty(Viscosity);
                ViscosityUnit = ViscosityUnitNameList.Contains(prop.Unit) ? prop.Unit : ViscosityUnitNameList.FirstOrDefault();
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
        /// Rebuilds one curve and one input series per assay.
        /// </summary>
        private void Redraw()
        {
            if (!isInitialized || string.IsNullOrEmpty(Viscosity))
            {
                return;
            }
            Cursor previousCursor = Mouse.OverrideCursor;
            Mouse.OverrideCursor = Cursors.Wait;
            try
            {
                DataSeriesCollection.Clear();
                PurifyCurrentColorDict(SelectedAssays);
                string para = Viscosity;
                foreach (IValvariaAssay assay in SelectedAssays)
                {
                    List<Point> input = IsAssayInputDataVisible(assay) ? GetInputPoints(assay) : new List<Point>();
                    AddPoints(NewSeries(assay, DataSeriesType.curve, para, assay.Name), GetCurvePoints(assay, input));
                    if (IsAssayInputDataVisible(assay))
                    {
                        AddPoints(NewSeries(assay, DataSeriesType.input, para, assay.Name + " " + VALVARIAPlotResource.Text_MCPropertyPlot_InputDataString), input);
                    }
                }
                string tunit = Container.Resolve<IValvariaDocument>().GetCurrentCase().CurrentUnits.GetUnitValueForDimension("Temperature").Name;
                plotgraph.Axes.GetAxis(PlotAxisID.Bottom).Title = VALVARIAPlotResource.TemperatureString + " (" + tunit + ")";
                plotgraph.Axes.GetAxis(PlotAxisID.Left).Title = Viscosity + " (" + ViscosityUnit + ")";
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
        /// Recuts the whole crude with one viscosity instance per temperature, as the cut
        /// viscosity plot does for its cuts. Only positive values fit the logarithmic axis.
        /// </summary>
        private List<Point> GetCurvePoints(IValvariaAssay assay, List<Point> input)
        {
            var points = new List<Point>();
            IValvariaUnitTable unitTable = Container.Resolve<IValvariaUnitTable>();
            IValvariaUnitValue tunit = Container.Resolve<IValvariaDocument>().GetCurrentCase().CurrentUnits.GetUnitValueForDimension("Temperature");
            PlotTemperatureRange range = PlotPredefinedValues.PredefinedTemperatureRange;
            IValvariaUnitValue rangeunit = unitTable.FindDimension("Temperature").FindValue(range.Unit);
            double start = tunit.ConvertSIToThis(rangeunit.ConvertToSI(double.Parse(range.Min)));
            double end = tunit.ConvertSIToThis(rangeunit.ConvertToSI(double.Parse(range.Max)));
            if (input.Count > 0)
            {
                start = Math.Min(start, input.Min(p => p.X));
                end = Math.Max(end, input.Max(p => p.X));
            }

            IValvariaPropertiesForCutsTable table = assay.CreatePropertiesForCutsTable("recuttable" + Guid.NewGuid().ToString());
            IValvariaCutDescription cutdesc = table.Cuts.CreateCut();
            ConfigureCutDescription(cutdesc, DefinedCut);
            cutdesc.Name = DefinedCut.Name;
            for (int i = 0; i <= TemperatureSteps; i++)
            {
                IValvariaPropertyInstance instance = table.Properties.CreatePropertyInstance(Viscosity);
                instance.Parameter.SetValueInUnits(start + i * (end - start) / TemperatureSteps, tunit);
            }
            assay.ReCut(table);
            foreach (IValvariaCutDescription cut in table.Cuts.Cuts)
            {
                foreach (KeyValuePair<IValvariaPropertyInstance, IValvariaPropertyValue> kvp in table.ValuesForCut(cut))
                {
                    if (kvp.Value == null || kvp.Value.VType == ValvariaValueType.NotAvailable)
                    {
                        continue;
                    }
                    double value = kvp.Value.GetValueInUnits(kvp.Key.UnitDimension.FindValue(ViscosityUnit));
                    if (value > 0 && IsPlottable(value))
                    {
                        points.Add(new Point(kvp.Key.Parameter.GetValueInUnits(tunit), value));
                    }
                }
            }
            return points;
        }

        /// <summary>
        /// The measured viscosities of the assay's whole crude raw cut, at their temperatures.
        /// </summary>
        private List<Point> GetInputPoints(IValvariaAssay assay)
        {
            var points = new List<Point>();
            IValvariaPropertiesForCutsTable rawdata = assay.IsBackBlend ? assay.BackBlend.HeavyStreamRaw : assay.MergedRawData;
            if (rawdata == null || assay.AssayType == ValvariaAssayType.CrudeData)
            {
                return points;
            }
            IValvariaUnitValue tunit = Container.Resolve<IValvariaDocument>().GetCurrentCase().CurrentUnits.GetUnitValueForDimension("Temperature");
            foreach (IValvariaCutDescription cutdesc in rawdata.Cuts.Cuts.Where(c => IsWholeCrudeCut(assay, c)))
            {
                foreach (KeyValuePair<IValvariaPropertyInstance, IValvariaPropertyValue> kvp in rawdata.ValuesForCut(cutdesc))
                {
                    if (kvp.Value == null || kvp.Value.VType == ValvariaValueType.NotAvailable || kvp.Key.Property.Name != Viscosity)
                    {
                        continue;
                    }
                    double value = kvp.Value.GetValueInUnits(kvp.Key.UnitDimension.FindValue(ViscosityUnit));
                    double temp = kvp.Key.Parameter.GetValueInUnits(tunit);
                    if (value > 0 && IsPlottable(value) && IsPlottable(temp))
                    {
                        points.Add(new Point(temp, value));
                    }
                }
            }
            return points;
        }

        /// <summary>
        /// A raw cut whose bounds, clamped to the assay's IBP and FBP, are the IBP and FBP.
        /// </summary>
        private bool IsWholeCrudeCut(IValvariaAssay assay, IValvariaCutDescription cutdesc)
        {
            IValvariaUnitValue tunit = Container.Resolve<IValvariaDocument>().GetCurrentCase().CurrentUnits.GetUnitValueForDimension("Temperature");
            double ibp = assay.InitialBoilingPoint.GetValueInUnits(tunit);
            double fbp = assay.FinalBoilingPoint.GetValueInUnits(tunit);
            return Math.Abs(Math.Max(ibp, cutdesc.LowerTemperature.GetValueInUnits(tunit)) - ibp) < VALVARIAPreDefineValue.TenTimesTOL
                && Math.Abs(Math.Min(fbp, cutdesc.UpperTemperature.GetValueInUnits(tunit)) - fbp) < VALVARIAPreDefineValue.TenTimesTOL;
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
        /// The assays, and the viscosity with its unit, in the shape Restore reads.
        /// </summary>
        public override string SID
        {
            get
            {
                var ns = new VALVARIAXmlDataHelper();
                XmlElement plot = ns.CreateElement("Plot");
                plot.SetAttribute("Type", "VALVARIAViscosityTemperaturePlotViewModel");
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
                propnode.SetAttribute("Property", Viscosity);
                propnode.SetAttribute("Unit", ViscosityUnit);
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
