/*
 * Shows, for one assay, a plot of probability values for a single molecular segment picked by
 * class and segment name. InitGraph takes the first assay of a list, groups its molecular
 * distribution entries by class into ClassSegmentDict, applies any saved selection and fills the
 * one data series through UpdateMCSegmentProbabilityDataOnly. Selection changes made through the
 * properties only update state; OnClassOrSegmentSelectionChange must then be called to recompute
 * and redraw. SID writes the assay id and chosen segment as XML, Restore reads them back into
 * InitGraphParameters, and InitPlotGraph or the "Initialize" command later passes them to
 * InitGraph. Assay change events rename, rebuild or close the screen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Runtime.CompilerServices;

using Unity;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Presentation.Events;
using Microsoft.Practices.Composite.Presentation.Commands;

using Infragistics.Windows.Ribbon.Events;
using BelneLia.Visualisation.Controls.Plot;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

using BelneLia.TorroRex.Infrastructure;
using BelneLia.TorroRex.UI.Infrastructure;
using BelneLia.TorroRex.Utility;
using System.Xml;

namespace BelneLia.TorroRex.PlotScreen
{
    public class AFAMMCSegmentProbabilityPlotViewModel : VALVARIAPlotParentViewModel
    {
        /// <summary>
        /// The only series this screen plots; created in InitGraph and refilled in place by
        /// UpdateMCSegmentProbabilityDataOnly.
        /// </summary>
        private IDataSeries AssayDataSeries;
        /// <summary>
        /// Set only at the end of a successful InitGraph run; the ClassSelectedItem setter uses it
        /// to decide whether a repeated value may be ignored.
        /// </summary>
        private bool IsInitialized;
        /// <summary>
        /// Taken from the first uuid passed to InitGraph. While it is null, data updates and assay
        /// change events return early and SID writes no Assay element.
        /// </summary>
        private IValvariaAssay CurrentAssay;
        /// <summary>
        /// Resolved from the container in InitGraph; it computes the plotted probability values for
        /// a segment index.
        /// </summary>
        private IValvariaCalculateAssay CalculateAssay;
        private Color _ProperColor = Colors.BlueViolet;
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

        /// <summary>
        /// Class name mapped to its segments. When InitGraph builds it, each list holds at least
        /// one segment, which the setters and InitGraph rely on when they call First().
        /// </summary>
        private Dictionary<string, List<MCSegmentObject>> _ClassSegmentDict = new Dictionary<string, List<MCSegmentObject>>();
        public Dictionary<string, List<MCSegmentObject>> ClassSegmentDict
        {
            get { return _ClassSegmentDict; }
            set
            {
                _ClassSegmentDict = value;
                this.OnPropertyChanged("ClassSegmentDict");
            }
        }

        public List<string> _ClassList = new List<string>();
        public List<string> ClassList
        {
            get { return _ClassList; }
            set
            {
                _ClassList = value;
                this.OnPropertyChanged("ClassList");
            }
        }

        private string _ClassSelectedItem = string.Empty;
        public string ClassSelectedItem
        {
            get { return _ClassSelectedItem; }
            set
            {
                // A repeated value is skipped only when all three hold; before the first InitGraph
                // finishes, or while the plot control is loaded, the same class still reruns the
                // segment lookup below.
                if (_ClassSelectedItem == value && this.IsInitialized && !this.plotctrl.IsLoaded)
                {
                    return;
                }
                _ClassSelectedItem = value;
                if (value != null && ClassSegmentDict != null && ClassSegmentDict.ContainsKey(value))
                {
                    // Switches the segment list to the new class. A class not in the dictionary,
                    // or null, leaves SegmentList and SegmentSelected as they were and only stores
                    // the name.
                    SegmentList = ClassSegmentDict[value];
                    // The previously chosen segment is kept by name when the new class has a
                    // segment with that name. Otherwise the first segment of the class is taken;
                    // InitGraph lists only classes that have one.
                    if (SegmentList != null && SegmentSelected != null && SegmentList.Count(s => string.Equals(s.SegmentName, SegmentSelected.SegmentName)) > 0)
                    {
                        SegmentSelected = SegmentList.FirstOrDefault(s => string.Equals(s.SegmentName, SegmentSelected.SegmentName));
                    }
                    else
                    {
                        SegmentSelected = SegmentList.First();
                    }
                }
                this.OnPropertyChanged("ClassSelectedItem");
            }
        }

        /// <summary>
        /// Segments of the selected class, shown for picking the segment.
        /// </summary>
        private List<MCSegmentObject> _SegmentList = new List<MCSegmentObject>();
        public List<MCSegmentObject> SegmentList
        {
            get { return _SegmentList; }
            set
            {
                // Compared by reference, so a different list with the same items still raises the
                // change notification.
                if (_SegmentList != value)
                {
                    _SegmentList = value;
                    this.OnPropertyChanged("SegmentList");
                }
            }

        }

        private MCSegmentObject _SegmentSelected = null;
        public MCSegmentObject SegmentSelected
        {
            get { return _SegmentSelected; }
            set
            {
                // Reference comparison: a new object with the same names counts as a change.
                // Neither setter refreshes the plot data itself.
                if (_SegmentSelected != value)
                {
                    _SegmentSelected = value;
                    this.OnPropertyChanged("SegmentSelected");
                }
            }
        }

        /////////////////////////////////////////////////////////////////////////////////////
        public AFAMMCSegmentProbabilityPlotViewModel(IUnityContainer container, IEventAggregator eventAggregator)
            : base(container, eventAggregator)
        {
            // Same type string that SID writes into the Type attribute.
            this.Type = "AFAMMCSegmentProbabilityPlotViewModel";
            this.plottype = BelneLia.TorroRex.UI.Infrastructure.PlotType.MCSegmentProbabilityPlot;
            // Axis titles and colours are set once here; InitGraph later only replaces the series
            // and data.
            this.InitBasicGraph();
        }

        protected override void InitializeCommand()
        {
            base.InitializeCommand();
        }

        /// <summary>
        /// Lets bound buttons query their CanExecute again once InitGraph has loaded data. Each
        /// cast assumes the base class created these commands as DelegateCommand&lt;object&gt;.
        /// </summary>
        private void RaiseCanExecuteCommand()
        {
            ((DelegateCommand<object>)SelectAssayCommand).RaiseCanExecuteChanged();
            ((DelegateCommand<object>)AddTextCommand).RaiseCanExecuteChanged();
            ((DelegateCommand<object>)EditLegendCommand).RaiseCanExecuteChanged();
        }

        private void InitBasicGraph()
        {
            Graph graph = this.plotgraph;
            graph.Title = Localization.VALVARIAPlotResource.PlotGraphTitleSegmentProbability;
            graph.AxesStyle = PlotAxesStyle.Default;

            // Initialize X Axis
            IGraphAxis graphaxis1 = graph.Axes.GetAxis(PlotAxisID.Bottom);
            // Bottom axis: automatic scaling with a linear annotator; unlike the left axis it also
            // turns on minor grid lines.
            graphaxis1.Title = Localization.VALVARIAPlotResource.PlotGraphSegmentProbabilityXTitle;
            graphaxis1.Scaling = PlotAxisScaling.Automatic;
            graphaxis1.AxisAnnotator = new LinearAxisAnnotator();
            graphaxis1.SetVisualElementVisibility(PlotAxisVisualElements.MinorGridLines, true);
            graphaxis1.SetVisualElementVisibility(PlotAxisVisualElements.GraphEdge, true);
            graphaxis1.SetVisualElementColour(PlotAxisVisualElements.GraphEdge, PlotPredefinedValues.ColorEdge);
            graphaxis1.SetVisualElementColour(PlotAxisVisualElements.LabelStroke, PlotPredefinedValues.ColorLabels);
            graphaxis1.SetVisualElementColour(PlotAxisVisualElements.MajorGridLines, PlotPredefinedValues.ColorMajorGridLines);
            graphaxis1.SetVisualElementColour(PlotAxisVisualElements.MajorTicks, PlotPredefinedValues.ColorMajorTicks);
            graphaxis1.SetVisualElementColour(PlotAxisVisualElements.MinorGridLines, PlotPredefinedValues.ColorMinorGridLines);
            graphaxis1.SetVisualElementColour(PlotAxisVisualElements.MinorTicks, PlotPredefinedValues.ColorMinorTicks);
            graphaxis1.SetVisualElementColour(PlotAxisVisualElements.AxisTitle, PlotPredefinedValues.ColorTitle);

            // Initialize Y Axis
            IGraphAxis graphaxis2 = graph.Axes.GetAxis(PlotAxisID.Left);
            // Left axis uses the same colours but sets no minor grid line visibility.
            graphaxis2.Title = Localization.VALVARIAPlotResource.PlotGraphSegmentProbabilityYTitle;
            graphaxis2.Scaling = PlotAxisScaling.Automatic;
            graphaxis2.AxisAnnotator = new LinearAxisAnnotator();
            graphaxis2.SetVisualElementVisibility(PlotAxisVisualElements.GraphEdge, true);
            graphaxis2.SetVisualElementColour(PlotAxisVisualElements.GraphEdge, PlotPredefinedValues.ColorEdge);
            graphaxis2.SetVisualElementColour(PlotAxisVisualElements.LabelStroke, PlotPredefinedValues.ColorLabels);
            graphaxis2.SetVisualElementColour(PlotAxisVisualElements.MajorGridLines, PlotPredefinedValues.ColorMajorGridLines);
            graphaxis2.SetVisualElementColour(PlotAxisVisualElements.MajorTicks, PlotPredefinedValues.ColorMajorTicks);
            graphaxis2.SetVisualElementColour(PlotAxisVisualElements.MinorGridLines, PlotPredefinedValues.ColorMinorGridLines);
            graphaxis2.SetVisualElementColour(PlotAxisVisualElements.MinorTicks, PlotPredefinedValues.ColorMinorTicks);
            graphaxis2.SetVisualElementColour(PlotAxisVisualElements.AxisTitle, PlotPredefinedValues.ColorTitle);
        }

        /// <summary>
        /// Builds the class and segment lists and the single series for the first assay in
        /// AssayUuidList. CurrentSegObj, when its class and segment names are both set and found,
        /// is selected in place of the default first class and its first segment. Any exception is
        /// caught and the method returns, so state set before the failure stays, IsInitialized is
        /// not set and the wait cursor is still restored.
        /// </summary>
        public void InitGraph(List<Guid> AssayUuidList, MCSegmentObject CurrentSegObj)
        {
            Cursor lastCursor = Mouse.OverrideCursor;
            Mouse.OverrideCursor = Cursors.Wait;
            try
            {
                // Null or empty input returns before anything changes; the finally block still
                // restores the cursor.
                if (AssayUuidList == null || AssayUuidList.Count == 0)
                {
                    return;
                }
                IValvariaCase acase = this.Container.Resolve<IValvariaDocument>().GetCurrentCase();
                // Only the first uuid is used, even if more are passed. If no assay in the case
                // has that uuid, First throws and the catch ends the call.
                Guid uuid = AssayUuidList.First();
                this.CurrentAssay = acase.Assays.First(a => a.uuid == uuid);
                this.CalculateAssay = this.Container.Resolve<IValvariaCalculateAssay>();

                Dictionary<string, List<MCSegmentObject>> dict = new Dictionary<string, List<MCSegmentObject>>();
                // Classes are visited in ListClassWeight order; classes with a null entry or an
                // empty name are skipped.
                foreach (var classItem in this.CurrentAssay.MolChar.ListClassWeight)
                {
                    if (classItem != null && !string.IsNullOrEmpty(classItem.MCParamName))
                    {
                        List<MCSegmentObject> listS = new List<MCSegmentObject>();
                        foreach (var item in this.CurrentAssay.MolChar.ListMolDistribution)
                        {
                            // A distribution entry joins a class when its BelongToClass equals the
                            // class name exactly (case sensitive), except the two entries with the
                            // structure names tested here, which are never offered as segments.
                            if (item != null && !string.IsNullOrEmpty(item.BelongToClass) &&
                                !string.Equals("Asphaltene factor", item.StructureName) &&
                                !string.Equals("Mole fraction of 6CR", item.StructureName) &&
                                string.Equals(classItem.MCParamName, item.BelongToClass))
                            {
                                MCSegmentObject segObj = new MCSegmentObject();
                                segObj.ClassName = classItem.MCParamName;
                                // Tag and display name are both the structure name;
                                // UpdateMCSegmentProbabilityDataOnly matches on the tag.
                                segObj.SegmentTag = item.StructureName;
                                segObj.SegmentName = item.StructureName;
                                segObj.Image = AFAMMCClassNameUtility.GetSegmentImage(item.StructureName);
                                listS.Add(segObj);
                            }
                        }
                        // A class with no segment to pick is not offered, so every listed class
                        // has a first segment.
                        if (listS.Count == 0)
                        {
                            continue;
                        }
                        // If ListClassWeight repeats a class name, the segment list built last
                        // replaces the earlier one under that key.
                        if (dict.ContainsKey(classItem.MCParamName))
                        {
                            dict[classItem.MCParamName] = listS;
                        }
                        else
                        {
                            dict.Add(classItem.MCParamName, listS);
                        }
                    }
                }
                this.ClassSegmentDict = dict;
                this.ClassList = this.ClassSegmentDict.Keys.ToList();
                // Selecting the first class through the setter also sets SegmentList and a
                // segment. If no class had segments, First throws here and the catch stops the
                // build.
                this.ClassSelectedItem = this.ClassSegmentDict.First().Key;
                // Forces the first segment of that class, undoing the setter's keep-by-name choice
                // from any earlier selection.
                this.SegmentSelected = this.ClassSegmentDict[this.ClassSelectedItem].First();

                if (CurrentSegObj != null && !string.IsNullOrEmpty(CurrentSegObj.ClassName) && !string.IsNullOrEmpty(CurrentSegObj.SegmentName))
                {
                    string className = CurrentSegObj.ClassName;
                    string SegNameStr = CurrentSegObj.SegmentName;
                    if (this.ClassSegmentDict.ContainsKey(className))
                    {
                        // The setter may already pick a segment by the previously chosen name; the
                        // loop below then sets the saved one. Example: saved class K with segment
                        // S selects K, then the first segment of K named S.
                        this.ClassSelectedItem = className;

                        if (this.ClassSegmentDict[className].Count(s => string.Equals(s.SegmentName, SegNameStr)) > 0)
                        {
                            for (int i = 0; i < this.ClassSegmentDict[className].Count; i++)
                            {
                                MCSegmentObject item = this.ClassSegmentDict[className][i];
                                if (string.Equals(item.SegmentName, SegNameStr))
                                {
                                    this.SegmentSelected = item;
                                    break;
                                }
                            }
                        }
                    }
                }

                // The old series is dropped before a new one is made, so the screen ends with one
                // series for the current assay.
                this.DataSeriesCollection.Clear();
                IDataSeries assayDataSeries = plotgraph.NewDataSeries();
                this.DefaultLineSettings(assayDataSeries, this.CurrentAssay);
                this.AssayDataSeries = assayDataSeries;
                // Needs AssayDataSeries, CurrentAssay, CalculateAssay and both selections set
                // first, so it comes after all of them.
                this.UpdateMCSegmentProbabilityDataOnly();

                this.RefrestAll();
                this.IsInitialized = true;
                this.RaiseCanExecuteCommand();
            }
            catch (Exception)
            {
                return;
            }
            finally
            {
                Mouse.OverrideCursor = lastCursor;
            }
        }

        /// <summary>
        /// To be called after ClassSelectedItem or SegmentSelected change, since the setters only
        /// store the selection. Recomputes the data points and refreshes label, legend and axis
        /// ranges; any exception is caught and the cursor is restored.
        /// </summary>
        public void OnClassOrSegmentSelectionChange()
        {
            Cursor lastCursor = Mouse.OverrideCursor;
            Mouse.OverrideCursor = Cursors.Wait;
            try
            {
                this.UpdateMCSegmentProbabilityDataOnly();
                this.RefrestAll();
            }
            catch (Exception)
            {
                return;
            }
            finally
            {
                Mouse.OverrideCursor = lastCursor;
            }
        }

        /// <summary>
        /// Redraws, then labels the first series as "assay: class segment"; for assay A, class K
        /// and segment S this gives "A: K S". SegmentSelected must be set by this point.
        /// </summary>
        private void RefrestAll()
        {
            this.PlotRefresh();
            if (this.DataSeriesCollection != null && this.DataSeriesCollection.Count > 0)
            {
                IDataSeries series = this.DataSeriesCollection.First();
                if (series != null)
                {
                    series.Label = this.CurrentAssay.Name + ": " + this.ClassSelectedItem + " " + this.SegmentSelected.SegmentName;
                    // Fewer than two points, or no data source, counts as lacking data, since a
                    // connecting line needs at least two.
                    this.OnDataPointsLack(series.DataSource == null || series.DataSource.Count < 2, series);
                }
            }

            base.LegendPosition = GraphElementPosition.BottomRight;

            LegendPosition = GraphElementPosition.TopRight;

            this.IsAxisXTitleVisible = true;
            this.IsAxisYTitleVisible = true;
            this.IsGraphTitleVisible = true;

            // Runs last so the axis limits come from the data just drawn.
            this.UpdateAxesScaling();
        }

        /// <summary>
        /// Gives a new series a solid blue line with alpha 200, no symbols and a vertical fill
        /// gradient fading from alpha 200 to 20. The assay argument is not read.
        /// </summary>
        private void DefaultLineSettings(IDataSeries series, IValvariaAssay assay)
        {
            series.Label = string.Empty;
            // An int Tag is not a SeriesTagObject, so GetDataSeriesCollection reports this series
            // against the left axis title.
            series.Tag = 0;
            series.Visible = true;
            series.LineStyle = LineStyle.Solid;
            series.SymbolStyle = SymbolStyle.None;
            series.LineWidth = 1d;
            series.LineColour = System.Windows.Media.Color.FromArgb(200, 0, 0, 255);
            series.SymbolColour = System.Windows.Media.Color.FromArgb(200, 0, 0, 255);
            series.FillBrush = new LinearGradientBrush(System.Windows.Media.Color.FromArgb(200, 0, 0, 255),
                System.Windows.Media.Color.FromArgb(20, 0, 0, 255), 90d);

            series.SetVisualElementVisibility(PlotSeriesVisualElements.ConnectingLine, true);
            (series.DataSource as IPlotDataStore).DataSourceType = PlotDataSourceType.DataPoints;
        }

        /// <summary>
        /// Finds the index of the selected segment in the assay's distribution list and asks
        /// CalculateAssay for that segment's probability data. Each dictionary key becomes an x
        /// value and its value the y value.
        /// </summary>
        public void UpdateMCSegmentProbabilityDataOnly()
        {
            if (this.CurrentAssay == null)
            {
                return;
            }
            // Stays 9999 when no entry matches, which the check below treats as nothing to plot.
            int selectedSegIndex = 9999;
            for (int sIndex=0; sIndex < this.CurrentAssay.MolChar.ListMolDistribution.Count(); sIndex ++ )
            {
                // An entry matches when its class equals the selected class and its structure name
                // equals the segment tag; the first match wins.
                if (this.CurrentAssay.MolChar.ListMolDistribution[sIndex].BelongToClass.Equals(this.ClassSelectedItem) && this.CurrentAssay.MolChar.ListMolDistribution[sIndex].StructureName.Equals(this.SegmentSelected.SegmentTag))
                {
                    selectedSegIndex = sIndex;
                    break;
                }
            }
            // With no match or no data, the old points are left in the store and nothing is
            // redrawn here.
            if (selectedSegIndex == 9999)
            {
                return;
            }
            Dictionary<int, double> dataDict = this.CalculateAssay.PlotSegmentProbability(this.CurrentAssay, selectedSegIndex);
            if (dataDict == null)
            {
                return;
            }
            IPlotDataStore store = (this.AssayDataSeries.DataSource as IPlotDataStore);
            // Cleared only after new data has arrived, so a failed lookup keeps the previous
            // curve.
            store.Clear();
            foreach (var item in dataDict)
            {
                // The first point added goes in with the flag set to true and every later point
                // with false.
                if (store.Count == 0)
                {
                    store.AddPoint(item.Key, item.Value, "", true);
                }
                else
                {
                    store.AddPoint(item.Key, item.Value, "", false);
                }

            }
        }

        /// <summary>
        /// Reacts to assay changes only while an assay is shown, and only when the event lists this
        /// screen's assay.
        /// </summary>
        protected override void VALVARIAAssayChangeEventHandler(BelneLia.TorroRex.UI.Infrastructure.VALVARIAAssayChangeEventArgs args)
        {
            if (this.CurrentAssay == null)
            {
                return;
            }
            base.VALVARIAAssayChangeEventHandler(args);

            // Only events that name this screen's assay are handled.
            if (this.CurrentAssay != null && (args.AssaysID != null && args.AssaysID.Contains(this.CurrentAssay.uuid)))
            {
                switch (args.ChangedType)
                {
                    case VALVARIAAssayChangedType.Create:
                        break;
                    case VALVARIAAssayChangedType.NameChange:
                        // Rebuilds the label with the new assay name in the same "assay: class
                        // segment" form that RefrestAll uses.
                        this.AssayDataSeries.Label = this.CurrentAssay.Name + ": " + this.ClassSelectedItem + " " + this.SegmentSelected.SegmentName;
                        this.PlotRefresh();
                        break;
                    case VALVARIAAssayChangedType.SourceChange:
                        // Saves the current segment as the only entry in InitGraphParameters so
                        // that InitPlotGraph reselects it when it rebuilds from the changed
                        // source.
                        if (this.InitGraphParameters.selectedMcSegments != null)
                        {
                            this.InitGraphParameters.selectedMcSegments.Clear();
                            this.InitGraphParameters.selectedMcSegments.Add(this.SegmentSelected);
                        }
                        else
                        {
                            this.InitGraphParameters.selectedMcSegments = new List<MCSegmentObject>() { this.SegmentSelected };
                        }
                        this.InitPlotGraph();
                        // The rebuilt plot marks the screen as changed.
                        this.IsDirty = true;
                        break;
                    case VALVARIAAssayChangedType.Remove:
                        VALVARIACloseScreensEventArgs e = new VALVARIACloseScreensEventArgs();
                        // The pane name is built from the screen key plus this screen's index, so
                        // only this screen instance is asked to close.
                        e.PaneNames.Add(VALVARIABasicViewModel.MakeLegalPaneName(VALVARIAScreenFactoryKeys.AFAMMCSegmentProbabilityPlotScreen + this.ScreenIndex.ToString()));
                        this.EventAggregator.GetEvent<VALVARIACloseScreensEvent>().Publish(e);
                        break;
                    case VALVARIAAssayChangedType.Modify:
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Replaces the plot with a centred text message and no series. Clearing CurrentAssay makes
        /// later data updates and assay events return early.
        /// </summary>
        private void OutOfDateThisScreen()
        {
            if (this.plotgraph == null)
            {
                return;
            }
            this.CurrentAssay = null;
            // assay was out of date
            IGraphTextAnnotation gta = new GraphTextAnnotation(this.plotgraph);
            PlotTextBox text = new PlotTextBox();
            text.annotation = gta;
            gta.FontFamily = new FontFamily("Times New Roman");
            gta.PointSize = 40d;
            gta.Text = Localization.VALVARIAPlotResource.MCPropertyPlot_NoAvailbleDataString;
            gta.Colour = Colors.DarkOrange;

            gta.Content.AddChild(text, new Point(0, 0));
            gta.Content.RenderTransform = text.RT;
            gta.Content.RenderTransformOrigin = new Point(0.0, 0.0);
            gta.ZOrder = AnnotationZOrder.AboveSeries;
            gta.Visible = true;
            // Position is relative to the graph area, with the text's top left corner at 30%
            // across and halfway down.
            gta.SetPosition(new Point(0.3, 0.5), AnnotationRelativeTo.GraphArea);

            // Annotations are cleared first, so only the message remains.
            this.plotgraph.AnnotationCollection.Clear();
            this.plotgraph.DataSeriesCollection.Clear();
            this.plotgraph.AnnotationCollection.Add(gta);

            this.PlotRefresh();
        }

        /// <summary>
        /// Index 0 shows a line with circle symbols, 1 a line only, 2 circles only. Each point's
        /// HideSymbol is set to match. Any other index leaves the style as it was but still
        /// redraws.
        /// </summary>
        protected override void CurveDisplayTypeSelectedIndexOnChange(int index)
        {
            #region XYChart
            IDataSeries series = AssayDataSeries;
            if (series == null)
            {
                return;
            }
            IPlotDataStore store = (this.AssayDataSeries.DataSource as IPlotDataStore);
            if (index == 0)
            {
                series.LineStyle = LineStyle.Solid;
                series.SymbolStyle = SymbolStyle.Circle; // set symbol style
                store.ToList<IDataPoint>().ForEach(p => { p.HideSymbol = false; });
            }
            if (index == 1)
            {
                series.LineStyle = LineStyle.Solid;
                series.SymbolStyle = SymbolStyle.None; // set symbol style
                store.ToList<IDataPoint>().ForEach(p => { p.HideSymbol = true; });
            }
            if (index == 2)
            {
                series.LineStyle = LineStyle.None;
                series.SymbolStyle = SymbolStyle.Circle; // set symbol style
                store.ToList<IDataPoint>().ForEach(p => { p.HideSymbol = false; });
            }
            this.PlotRefresh();
            #endregion
        }

        /// <summary>
        /// Sets both axes to automatic scaling and redraws so the data range is known, then copies
        /// it into xmin, xmax, ymin and ymax. Axes whose range minimum is not valid, such as with
        /// no data, keep their previous limits.
        /// </summary>
        private void UpdateAxesScaling()
        {
            IGraphAxis xAxis = this.plotgraph.Axes.GetAxis(PlotAxisID.Bottom);
            xAxis.Scaling = PlotAxisScaling.Automatic;
            IGraphAxis yAxis = this.plotgraph.Axes.GetAxis(PlotAxisID.Left);
            yAxis.Scaling = PlotAxisScaling.Automatic;

            this.PlotRefresh();
            if (xAxis.DataRange.Minimum.Valid)
            {
                double rangeAdjust = 0.0;
                // When the data range has collapsed to nearly one value, both ends are pushed
                // apart by TenTimesTOL times 100 so the axis still has a span.
                if (Math.Abs(xAxis.DataRange.Minimum.Value - xAxis.DataRange.Maximum.Value) < (VALVARIAPreDefineValue.TOL))
                {
                    rangeAdjust = VALVARIAPreDefineValue.TenTimesTOL * 100;
                }
                this.xmin = VALVARIAPlotAxisScaleViewModel.FormatDouble(xAxis.DataRange.Minimum.Value - rangeAdjust);
                this.xmax = VALVARIAPlotAxisScaleViewModel.FormatDouble(xAxis.DataRange.Maximum.Value + rangeAdjust);
            }
            if (yAxis.DataRange.Minimum.Valid)
            {
                double rangeAdjust = 0.0;
                if (Math.Abs(yAxis.DataRange.Minimum.Value - yAxis.DataRange.Maximum.Value) < (VALVARIAPreDefineValue.TOL))
                {
                    rangeAdjust = VALVARIAPreDefineValue.TenTimesTOL * 100;
                }
                this.ymin = VALVARIAPlotAxisScaleViewModel.FormatDouble(yAxis.DataRange.Minimum.Value - rangeAdjust);
                // The y maximum also gets a twentieth of the data maximum as headroom; a maximum
                // of 0.4 that formats unchanged becomes 0.42.
                this.ymax = VALVARIAPlotAxisScaleViewModel.FormatDoublePositiveDigs(yAxis.DataRange.Maximum.Value + rangeAdjust) + VALVARIAPlotAxisScaleViewModel.FormatDoublePositiveDigs(yAxis.DataRange.Maximum.Value) / 20d;
            }
        }

        /// <summary>
        /// Getter builds one legend entry per visible series from its label, line colour and width;
        /// hidden series are left out.
        /// </summary>
        public override List<PlotLegend> LegendList
        {
            get
            {
                List<PlotLegend> Symbols = new List<PlotLegend>();
                this.DataSeriesCollection.ToList().ForEach(ds =>
                {
                    PlotLegend pl = new PlotLegend()
                    {
                        LegendDataSeries = ds as DataSeries,
                        LegendText = ds.Label,
                        PlotColor = ds.LineColour,
                        LineWidth = ds.LineWidth
                    };

                    if (ds.Visible)
                    {
                        Symbols.Add(pl);
                    }
                });
                return Symbols;
            }
            // Writing entries back sets label, line and symbol colour, and a fill fading to a
            // tenth of the colour's alpha. Alpha 200 gives 20, the same pair DefaultLineSettings
            // uses.
            set
            {
                foreach (PlotLegend item in value)
                {
                    item.LegendDataSeries.Label = item.LegendText;
                    item.LegendDataSeries.LineColour = item.PlotColor;
                    item.LegendDataSeries.SymbolColour = item.PlotColor;
                    item.LegendDataSeries.FillBrush = new LinearGradientBrush(item.PlotColor,
                        System.Windows.Media.Color.FromArgb(
                        Convert.ToByte(item.PlotColor.A / 10),
                        item.PlotColor.R,
                        item.PlotColor.G,
                        item.PlotColor.B), 90d);
                }
            }
        }

        #region Assay Change
        // remove dataseries
        private void RemoveDataSeriesForAssay(IValvariaAssay assay)
        {
            // Takes the series off the plot and recomputes the axis limits from what remains. The
            // assay argument is not read.
            if (AssayDataSeries == null)
            {
                return;
            }
            if (this.DataSeriesCollection.Contains(AssayDataSeries))
            {
                this.DataSeriesCollection.Remove(AssayDataSeries);
            }
            this.PlotRefresh();
            this.UpdateAxesScaling();
        }
        // rename dataseries
        private void RenameDataSeriesForAssay(IValvariaAssay assay)
        {
            if (AssayDataSeries == null)
            {
                return;
            }

            // The label becomes the assay name alone, without the class and segment part that
            // RefrestAll adds.
            IDataSeries series = AssayDataSeries;
            IPlotDataStore store = (this.AssayDataSeries.DataSource as IPlotDataStore);
            series.Label = assay.Name;
            this.OnDataPointsLack(store.Count < 2, series);
            this.PlotRefresh();
        }

        private void UpdateDataSeriesForAssay(IValvariaAssay assay)
        {
        }

        private void RefreshDataSeriesForGlobeTemperatureUnitChange()
        {
        }
        #endregion

        protected override void VALVARIAGlobalUnitSetChangedEventHandler(VALVARIAGlobalUnitSetChangedEventArgs args)
        {
        }

        private void ForceUpdateForLiveChange()
        {
        }

        public override string SID
        {
            get
            {

                // Writes a Plot element with a Type attribute, an Assays element holding an Assay
                // with the current uuid, and a Segments element holding the selected segment's
                // class, name and tag. Either child stays empty when there is no assay or no
                // segment. Restore reads this same layout.
                VALVARIAXmlDataHelper xmlHelper = new VALVARIAXmlDataHelper();
                XmlElement plotElement = xmlHelper.CreateElement("Plot");
                plotElement.SetAttribute("Type", "AFAMMCSegmentProbabilityPlotViewModel");

                XmlElement assaysElement = xmlHelper.CreateElement("Assays");
                if (this.CurrentAssay != null)
                {
                    XmlElement assayElement = xmlHelper.CreateElement("Assay");
                    assayElement.SetAttribute("Id", this.CurrentAssay.uuid.ToString());
                    assaysElement.AppendChild(assayElement);
                }
                plotElement.AppendChild(assaysElement);

                XmlElement segmentsElement = xmlHelper.CreateElement("Segments");
                if (this.SegmentSelected != null)
                {
                    XmlElement segmentElement = xmlHelper.CreateElement("Segment");
                    segmentElement.SetAttribute("ClassName", this.SegmentSelected.ClassName);
                    segmentElement.SetAttribute("SegName", this.SegmentSelected.SegmentName);
                    segmentElement.SetAttribute("SegTag", this.SegmentSelected.SegmentTag);
                    segmentsElement.AppendChild(segmentElement);
                }
                plotElement.AppendChild(segmentsElement);

                return plotElement.OuterXml;
            }
        }

        /// <summary>
        /// Only the first string is read. Assay ids come from the first Assays element, skipping
        /// nodes that are not Assay or whose Id is not a valid Guid. Only the first Segment node is
        /// used. The result is stored in InitGraphParameters for a later InitPlotGraph; nothing is
        /// drawn here.
        /// </summary>
        public override void Restore(string[] sid)
        {
            List<Guid> AssayUuids = new List<Guid>();
            if (sid.Count() > 0)
            {
                IValvariaDocument doc = this._container.Resolve<IValvariaDocument>();
                string rstr = sid[0];
                VALVARIAXmlDataHelper xmlHelper = new VALVARIAXmlDataHelper();
                XmlElement rootXml = xmlHelper.ParseElement(rstr);
                // If the XML cannot be parsed or has no children, InitGraphParameters is left as
                // it was.
                if (rootXml != null && rootXml.HasChildNodes)
                {
                    foreach (XmlNode i in rootXml.ChildNodes)
                    {
                        if (string.Equals(i.Name, "Assays"))
                        {
                            foreach (XmlNode assayNode in i.ChildNodes)
                            {
                                Guid assayID;
                                if (string.Equals(assayNode.Name, "Assay") && Guid.TryParse(xmlHelper.GetAttributesValue(assayNode, "Id"), out assayID))
                                {
                                    AssayUuids.Add(assayID);
                                }
                            }
                            break;
                        }
                    }

                    // A segment object is stored even when no Segments node is found; its names
                    // then stay at their defaults, and InitGraph applies a saved selection only
                    // when both class and segment names are non-empty.
                    MCSegmentObject segObj = new MCSegmentObject();
                    XmlNode segmentsNode = xmlHelper.GetSubNodeByName(rootXml, "Segments");
                    if (segmentsNode != null)
                    {
                        foreach (XmlNode segmentNode in segmentsNode)
                        {
                            segObj.ClassName = xmlHelper.GetAttributesValue(segmentNode, "ClassName");
                            segObj.SegmentName = xmlHelper.GetAttributesValue(segmentNode, "SegName");
                            segObj.SegmentTag = xmlHelper.GetAttributesValue(segmentNode, "SegTag");
                            break;
                        }
                    }

                    this.InitGraphParameters.AssayUuidList = AssayUuids;
                    this.InitGraphParameters.selectedMcSegments = new List<MCSegmentObject>();
                    this.InitGraphParameters.selectedMcSegments.Add(segObj);
                }

            }
        }

        /// <summary>
        /// Rebuilds from InitGraphParameters, passing the first saved segment as the selection to
        /// restore, or null so that InitGraph picks the first class and segment.
        /// </summary>
        public override void InitPlotGraph()
        {
            base.InitPlotGraph();
            if (this.InitGraphParameters.selectedMcSegments != null && this.InitGraphParameters.selectedMcSegments.Count > 0)
            {
                this.InitGraph(this.InitGraphParameters.AssayUuidList, this.InitGraphParameters.selectedMcSegments[0]);
            }
            else
            {
                this.InitGraph(this.InitGraphParameters.AssayUuidList, null);
            }
        }

        public override void RunCommand(string commandname, object args)
        {
            VALVARIACommandGeneralResult resultobj = args as VALVARIACommandGeneralResult;
            switch (commandname)
            {
                case "Initialize":
                    {
                        // Parameter carries the assay uuids, and Result, if it is a non-empty
                        // segment list, carries the segment to preselect; only its first entry is
                        // used.
                        this.InitGraphParameters.AssayUuidList = resultobj.Parameter as List<Guid>;
                        base.InitPlotGraph();
                        if (resultobj.Result != null && resultobj.Result is List<MCSegmentObject> && (resultobj.Result as List<MCSegmentObject>).Count > 0)
                        {
                            this.InitGraph(this.InitGraphParameters.AssayUuidList, (resultobj.Result as List<MCSegmentObject>)[0]);
                        }
                        else
                        {
                            this.InitGraph(this.InitGraphParameters.AssayUuidList, null);
                        }
                        break;
                    }
                // Copies every series on the graph into a PlotData model returned through
                // resultobj.Result: label, visibility, axis titles and each point's x, y and
                // NewSegment flag.
                case "GetDataSeriesCollection":
                    {
                        PlotData model = new PlotData();
                        model.PlotType = this.plottype.ToString();
                        var dList = this.plotgraph.DataSeriesCollection as BelneLia.Visualisation.Controls.Plot.DataSeriesCollection;
                        for (int i = 0; i < dList.Count; i++)
                        {
                            PlotLine line = new PlotLine();
                            line.Label = dList[i].Label;
                            line.Visible = dList[i].Visible;
                            line.XaxisName = this.plotgraph.Axes.GetAxis(PlotAxisID.Bottom).Title;
                            // A SeriesTagObject picks the left axis title for number 1 and the
                            // right for 2; any other number leaves YaxisName unset. Series without
                            // such a tag, like the one made here, use the left axis title.
                            if (dList[i].Tag is SeriesTagObject)
                            {
                                if ((dList[i].Tag as SeriesTagObject).AxisYNumber == 1)
                                {
                                    line.YaxisName = this.plotgraph.Axes.GetAxis(PlotAxisID.Left).Title;
                                }
                                else if ((dList[i].Tag as SeriesTagObject).AxisYNumber == 2)
                                {
                                    line.YaxisName = this.plotgraph.Axes.GetAxis(PlotAxisID.Right).Title;
                                }
                            }
                            else
                            {
                                line.YaxisName = this.plotgraph.Axes.GetAxis(PlotAxisID.Left).Title;
                            }
                            for (int j = 0; j < dList[i].DataSource.Count; j++)
                            {
                                // Values that are not boxed doubles become null.
                                double? x = dList[i].DataSource[j].X as double?;
                                double? y = dList[i].DataSource[j].Y as double?;
                                line.Points.Add(new PlotPoint
                                {
                                    X = x,
                                    Y = y,
                                    NewSegment = dList[i].DataSource[j].NewSegment
                                });
                            }
                            model.PlotLineSeries.Add(line);
                        }
                        resultobj.Result = model;
                        break;
                    }
                default:
                    {
                        return;
                    }
            }
        }
    }
}
