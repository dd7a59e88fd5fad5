using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml;
using BelneLia.TorroRex.Infrastructure;
using BelneLia.TorroRex.UI.Infrastructure;
using BelneLia.TorroRex.Utility;
using BelneLia.Visualisation.Controls.Plot;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Presentation.Commands;
using Unity;

namespace BelneLia.TorroRex.PlotScreen
{
    /// <summary>
    /// The common part of the plots that draw, for each selected assay, a curve from the engine
    /// and a second series of the assay's own data (input points, cut bars or re-cut lines):
    /// drawing and showing the series, the live changes of assays and units, and the session.
    /// A view model supplies its series through DrawSeries and the properties it passes through
    /// ApplyPassedProperties and AppendSessionProperties.
    /// </summary>
    public abstract class VALVARIAAssayPlotViewModel : VALVARIAPlotParentViewModel
    {
        private bool _ShowInputData = true;
        private bool _ShowCurve = true;

        /// <summary>
        /// Changes of the ribbon settings redraw only once the first draw has happened.
        /// </summary>
        private bool isInitialized = false;

        #region Construction
        protected VALVARIAAssayPlotViewModel(IUnityContainer container, IEventAggregator eventAggregator)
            : base(container, eventAggregator)
        {
        }

        /// <summary>
        /// Titles the graph and gives both axes linear annotators, no titles yet and the
        /// predefined colours.
        /// </summary>
        protected void InitBasicGraph(string title)
        {
            Graph graph = plotgraph;
            graph.Title = title;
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
        /// The case's temperature unit, in which the curves and the guide points are given.
        /// </summary>
        public IValvariaUnitValue GlobeTemperatureUnit
        {
            get { return Container.Resolve<IValvariaDocument>().GetCurrentCase().CurrentUnits.GetUnitValueForDimension("Temperature"); }
        }
        #endregion

        #region Drawing
        /// <summary>
        /// Resolves the assays of the current case, lets the view model adopt the passed
        /// properties, then draws.
        /// </summary>
        public virtual void InitGraph(List<Guid> AssayUuidList, List<PlotProperty> Proplist)
        {
            var caseobj = Container.Resolve<IValvariaDocument>().GetCurrentCase();
            SelectedAssays = AssayUuidList.Select(id => caseobj.Assays.FirstOrDefault(a => a.uuid == id)).Where(a => a != null).ToList();
            ApplyPassedProperties(Proplist);
            isInitialized = true;
            Redraw();
        }

        /// <summary>
        /// Adopts the properties passed to InitGraph.
        /// </summary>
        protected abstract void ApplyPassedProperties(List<PlotProperty> Proplist);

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
        /// Rebuilds every series under the wait cursor, once InitGraph has run and CanDraw holds.
        /// </summary>
        protected void Redraw()
        {
            if (!isInitialized || !CanDraw)
            {
                return;
            }
            Cursor previousCursor = Mouse.OverrideCursor;
            Mouse.OverrideCursor = Cursors.Wait;
            try
            {
                ClearSeries();
                PurifyCurrentColorDict(SelectedAssays);
                DrawSeries();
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
        /// False while the view model has nothing to draw yet.
        /// </summary>
        protected virtual bool CanDraw
        {
            get { return true; }
        }

        /// <summary>
        /// Empties the plot before a redraw; a view model that keeps data of the drawn series
        /// clears it here too.
        /// </summary>
        protected virtual void ClearSeries()
        {
            DataSeriesCollection.Clear();
        }

        /// <summary>
        /// Adds the series of the selected assays and sets the axis titles.
        /// </summary>
        protected abstract void DrawSeries();

        protected virtual void AddPoints(IDataSeries ds, List<Point> points)
        {
            IPlotDataStore store = ds.DataSource as IPlotDataStore;
            foreach (Point p in points.OrderBy(p => p.X))
            {
                store.AddPoint(p.X, p.Y, string.Empty, false);
            }
        }

        /// <summary>
        /// Draws each (lower, upper, value) as a line from lower to upper at the value, each line
        /// starting a new segment.
        /// </summary>
        protected void AddBars(IDataSeries ds, List<Tuple<double, double, double>> bars)
        {
            IPlotDataStore store = ds.DataSource as IPlotDataStore;
            foreach (Tuple<double, double, double> bar in bars)
            {
                store.AddPoint(bar.Item1, bar.Item3, string.Empty, true);
                store.AddPoint(bar.Item2, bar.Item3, string.Empty, false);
            }
        }

        protected IDataSeries NewSeries(IValvariaAssay assay, DataSeriesType dst, string para, string label)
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
        /// The measured data of the assay: the heavy stream's of a back blend, else the merged.
        /// </summary>
        protected static IValvariaPropertiesForCutsTable GetRawData(IValvariaAssay assay)
        {
            return assay.IsBackBlend ? assay.BackBlend.HeavyStreamRaw : assay.MergedRawData;
        }

        /// <summary>
        /// The plottable guide points of an engine plot as (temperature in tunit, value in unit),
        /// the value in the current units when unit is null.
        /// </summary>
        protected static List<Point> GetGuidePoints(IValvariaPlot plot, IValvariaUnitValue tunit, IValvariaUnitValue unit)
        {
            var points = new List<Point>();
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

        protected static bool IsPlottable(double value)
        {
            return !double.IsNaN(value) && !double.IsInfinity(value) && value != -32767d
                && Math.Abs(value - VALVARIAPreDefineValue.FEMPTY) > VALVARIAPreDefineValue.TOL;
        }

        /// <summary>
        /// A curve needs two points and ShowCurve; IsInputSeriesHidden decides for the other
        /// series. Hidden or short series are hidden.
        /// </summary>
        protected void UpdateShowPlotDataseries()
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
                    OnDataPointsLack(IsInputSeriesHidden(tag, ds), ds);
                }
            }
            PlotRefresh();
            UpdateAxesScaling();
            OnPropertyChanged("IsShowInputEnable");
        }

        /// <summary>
        /// An auto-scaled axis shows the range of the data, widened when flat; a manually scaled
        /// one keeps the limits the user typed.
        /// </summary>
        private void UpdateAxesScaling()
        {
            IGraphAxis xaxis = plotgraph.Axes.GetAxis(PlotAxisID.Bottom);
            IGraphAxis yaxis = plotgraph.Axes.GetAxis(PlotAxisID.Left);
            if (IsXAutoScale)
            {
                xaxis.Scaling = PlotAxisScaling.Auto;
            }
            if (IsYAutoScale)
            {
                yaxis.Scaling = PlotAxisScaling.Auto;
            }
            PlotRefresh();
            if (IsXAutoScale && xaxis.DataRange.Minimum.Valid)
            {
                double offset = 0;
                if (Math.Abs(xaxis.DataRange.Minimum.Value - xaxis.DataRange.Maximum.Value) < VALVARIAPreDefineValue.TOL)
                {
                    offset = VALVARIAPreDefineValue.TenTimesTOL * 100;
                }
                xmin = VALVARIAPlotAxisScaleViewModel.FormatDouble(xaxis.DataRange.Minimum.Value - offset);
                xmax = VALVARIAPlotAxisScaleViewModel.FormatDouble(xaxis.DataRange.Maximum.Value + offset);
            }
            if (IsYAutoScale && yaxis.DataRange.Minimum.Valid)
            {
                double offset = 0;
                if (Math.Abs(yaxis.DataRange.Minimum.Value - yaxis.DataRange.Maximum.Value) < VALVARIAPreDefineValue.TOL)
                {
                    offset = VALVARIAPreDefineValue.TenTimesTOL * 100;
                }
                ymin = VALVARIAPlotAxisScaleViewModel.FormatDouble(yaxis.DataRange.Minimum.Value - offset);
                ymax = VALVARIAPlotAxisScaleViewModel.FormatDouble(yaxis.DataRange.Maximum.Value + offset);
            }
        }

        /// <summary>
        /// Whether a series that is not a curve is hidden. By default it holds input data, shown
        /// with ShowInputData for an assay whose input data is visible, from one point.
        /// </summary>
        protected virtual bool IsInputSeriesHidden(SeriesTagObject tag, IDataSeries ds)
        {
            return !ShowInputData || !IsAssayInputDataVisible(tag.assay) || ds.DataSource.Count == 0;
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
        /// The view model's class name as Type, the assays, and the Property nodes of
        /// AppendSessionProperties, in the shape Restore reads.
        /// </summary>
        public override string SID
        {
            get
            {
                var ns = new VALVARIAXmlDataHelper();
                XmlElement plot = ns.CreateElement("Plot");
                plot.SetAttribute("Type", GetType().Name);
                XmlElement assays = ns.CreateElement("Assays");
                foreach (var assay in SelectedAssays)
                {
                    XmlElement assaynode = ns.CreateElement("Assay");
                    assaynode.SetAttribute("Id", assay.uuid.ToString());
                    assays.AppendChild(assaynode);
                }
                plot.AppendChild(assays);
                XmlElement props = ns.CreateElement("Properties");
                AppendSessionProperties(ns, props);
                plot.AppendChild(props);
                return plot.OuterXml;
            }
        }

        /// <summary>
        /// Adds the Property nodes of the plot's properties to the session's Properties node.
        /// </summary>
        protected abstract void AppendSessionProperties(VALVARIAXmlDataHelper ns, XmlElement props);

        /// <summary>
        /// Adds a Property node with the given attributes, as name and value pairs in order.
        /// </summary>
        protected static void AppendPropertyNode(VALVARIAXmlDataHelper ns, XmlElement props, params string[] attributes)
        {
            XmlElement propnode = ns.CreateElement("Property");
            for (int i = 0; i + 1 < attributes.Length; i += 2)
            {
                propnode.SetAttribute(attributes[i], attributes[i + 1]);
            }
            props.AppendChild(propnode);
        }

        /// <summary>
        /// Adds a Property node with every public field of the property, empty for a null one.
        /// </summary>
        protected static void AppendPlotPropertyNode(VALVARIAXmlDataHelper ns, XmlElement props, PlotProperty prop)
        {
            XmlElement propnode = ns.CreateElement("Property");
            foreach (var fieldinfo in typeof(PlotProperty).GetFields())
            {
                propnode.SetAttribute(fieldinfo.Name, fieldinfo.GetValue(prop) as string ?? string.Empty);
            }
            props.AppendChild(propnode);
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
