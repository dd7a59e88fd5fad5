/*
 * Draws a bubble plot for the selected assays of the current case, with carbon number on X and DBE
 * on Y. Each selected class gets an integer grid from the calculate-assay service, and each
 * non-zero cell in that grid becomes a one-point series. InitPlotGraph calls InitGraph, which
 * gathers the assays by id and calls DrawPlot. Changes to the class selection, the Show flags, the
 * cut or auto-scaling also redraw, through OnClassSelectedItemChanged or UpdateDefineCut. DrawPlot
 * first clears the graph and converts the cut temperatures to SI, then sizes the bubbles from the
 * data range and the plot area. Each series tag stores the key ProperColor is called with, so
 * legend edits and the legend callback can find and reapply colours.
 */
using BelneLia.TorroRex.Infrastructure;
using BelneLia.TorroRex.InfrastructureLib.Helpers;
using BelneLia.TorroRex.Localization;
using BelneLia.TorroRex.PlotScreen.Instrumentation;
using BelneLia.TorroRex.UI.Command;
using BelneLia.TorroRex.UI.Common;
using BelneLia.TorroRex.UI.Infrastructure;
using BelneLia.Utility;
using BelneLia.Visualisation.CommonShell.Infrastructure.Wpf;
using BelneLia.Visualisation.Controls.Plot;
using BelneLia.Visualisation.Controls.Plot.Wpf;
using Infragistics.Controls.Editors;
using Infragistics.Windows.Editors;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Presentation.Commands;
using Unity;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
namespace BelneLia.TorroRex.PlotScreen {
    public class VALVARIABubblePlotViewModel : VALVARIAPlotParentViewModel {
        /// <summary>
        /// Set only at the end of InitGraph, so UpdateAxesScaling also places the floating legend
        /// for draws made before that, including the one inside the first InitGraph call.
        /// </summary>
        private bool isInitialized;
        private bool _showInput;
        private bool _showAssayOrClassNormalization;
        /// <summary>
        /// Cache filled on first use by the ValvariaCalculateAssay property.
        /// </summary>
        private IValvariaCalculateAssay _valvariaCalculateAssay;
        private List<string> Serials = new List<string>() { "A-" };
        /// <summary>
        /// DrawPlot walks the class names in this order. Each name is both the label and the colour
        /// parameter of the series built for it.
        /// </summary>
        private List<string> _availableClass = new List<string>() {
            "Paraffins [HC]",
            "Naphthenes [HC]",
            "Aromatics [HC]",
            "Mercaptans [S1]",
            "Thiophene/Sulfide [S1]",
            "Thiophene/Sulfide [S2]",
            "Sulfoxides [S1Ox]",
            "Sulfur-Oxygen [S1Ox]",
            "Neutral Nitrogen [N1]",
            "Neutral Nitrogen [N2]",
            "Neutral Nitrogen-Sulfur [N1S1]",
            "Neutral Nitrogen-Oxygen [N1Ox]",
            "Basic Nitrogen [N1]",
            "Basic Nitrogen [N2]",
            "Basic Nitrogen-Sulfur [N1S1]",
            "Basic Nitrogen-Oxygen [N1Ox]",
            "Phenols [O1]",
            "Paraffinic acids [O2]",
            "Aromatic acids [O2]",
            "Olefins [HC]",
            "Nickel porphyrins [Ni]",
            "Vanadium porphyrins [VO]"
        };
        /// <summary>
        /// DrawPlot works from this multi-selection, which starts with one class so the first draw
        /// has data. An entry "All" makes DrawPlot walk every entry in AvailableClass.
        /// </summary>
        private ObservableCollection<Object> _classSelectedItems = new ObservableCollection<object>() { "Paraffins [HC]" };
        private string _classSelectedItem = "Paraffins [HC]";
        /// <summary>
        /// Calculated bubbles are shown from the start, while input bubbles start hidden because
        /// _showInput defaults to false.
        /// </summary>
        private bool _showResult = true;
        /// <summary>
        /// The graph title and axes style are set before the DefineCut command is created. The
        /// command reports itself disabled until a draw has produced series and
        /// RaiseCanExecuteCommand re-queries it.
        /// </summary>
        public VALVARIABubblePlotViewModel(IUnityContainer container, IEventAggregator eventAggregator)
            : base(container, eventAggregator) {
            Type = "VALVARIABubblePlotViewModel";
            plottype = UI.Infrastructure.PlotType.BubbleFlotPlot;
            InitBasicGraph();
            DefineCutCommand = new DelegateCommand<object>(ExecuteDefineCutCommand, CanExecuteDefineCutCommand);
        }
        private void InitBasicGraph() {
            var Graph = base.plotgraph;
            Graph.Title = "MC DBE";
            Graph.AxesStyle = BelneLia.Visualisation.Controls.Plot.PlotAxesStyle.Limits;
        }
        public override void InitPlotGraph() {
            base.InitPlotGraph();
            // Rebuilds the assay list from the stored init parameters and draws it.
            this.InitGraph(InitGraphParameters.AssayUuidList, InitGraphParameters.Proplist);
            LegendPosition = BelneLia.Visualisation.Controls.Plot.GraphElementPosition.TopRight;
            LegendPosition = BelneLia.Visualisation.Controls.Plot.GraphElementPosition.FloatingInsidePlotArea;
        }
        /// <summary>
        /// Rebuilds SelectedAssays from the current case in the given id order. An id that is not in
        /// the case is skipped.
        /// </summary>
        public void InitGraph(List<Guid> AssayUuidList, List<BelneLia.TorroRex.UI.Infrastructure.PlotProperty> Proplist) {
            // Resolves the document on every call, so the assays come from whichever case is
            // current. SelectedAssays is cleared first so ids from an earlier call do not remain.
            IValvariaCase theCase = Container.Resolve<IValvariaDocument>().GetCurrentCase();
            SelectedAssays.Clear();
            foreach (Guid id in AssayUuidList) {
                IValvariaAssay assay = theCase.Assays.FirstOrDefault(a => a.uuid == id);
                if (assay != null && assay.uuid == id) {
                    SelectedAssays.Add(assay);
                }
            }
            // Draws before isInitialized is set, so UpdateAxesScaling inside this draw still
            // positions the floating legend.
            DrawPlot(SelectedAssays);
            isInitialized = true;
        }
        /// <summary>
        /// Calculated bubbles are coloured by assay uuid, the calc series type and the class name,
        /// with alpha lowered to 100 of 255 so overlapping circles show through each other.
        /// symbolscale is the integer bubble size from the grid, and dividing it by
        /// pointSizeScaleDown turns 20 into a scale of 2.
        /// </summary>
        private void DefaultLineSettings(IDataSeries ds, IValvariaAssay assay, string ColorParaString, double symbolscale) {
            var colorc = ProperColor(assay.uuid, DataSeriesType.clac, ColorParaString);
            colorc.A = 100;
            ds.SymbolColour = colorc;
            ds.LineColour = colorc;
            ds.SymbolStyle = SymbolStyle.Circle;
            ds.SymbolScale = symbolscale / pointSizeScaleDown; // Default point size need to be divided by 10
            ds.Visible = true;
            (ds.DataSource as IPlotDataStore).DataSourceType = PlotDataSourceType.DataStore;
        }
        /// <summary>
        /// Input bubbles are squares coloured with the input series key, and they keep the colour's
        /// own alpha instead of the translucent 100 used for calculated circles.
        /// </summary>
        private void DefaultLineSettingsExpData(IDataSeries ds, IValvariaAssay assay, string ColorParaString, double symbolscale) {
            var colori = ProperColor(assay.uuid, DataSeriesType.input, ColorParaString);
            ds.SymbolColour = colori;
            ds.LineColour = colori;
            ds.SymbolStyle = SymbolStyle.Square;
            ds.SymbolScale = symbolscale / pointSizeScaleDown; // Default point size need to be divided by 10
            ds.Visible = true;
            (ds.DataSource as IPlotDataStore).DataSourceType = PlotDataSourceType.DataStore;
        }
        /// <summary>
        /// Public entry to the colour lookup, called here with the key of uuid, series type and
        /// class name.
        /// </summary>
        public System.Windows.Media.Color ProperColor(Guid uuid, DataSeriesType dst, string para) {
            return GetProperColor4DataSeries(uuid, dst, para);
        }
        public List<string> AvailableClass {
            get {
                return _availableClass;
            }
        }
        public ObservableCollection<object> ClassSelectedItems {
            get {
                return _classSelectedItems;
            }
            // Replacing the whole collection redraws, but Add or Clear on the existing collection
            // does not, which is why RunCommand calls OnClassSelectedItemChanged itself.
            set {
                _classSelectedItems = value;
                OnPropertyChanged("ClassSelectedItems");
                OnClassSelectedItemChanged();
            }
        }
        public String ClassSelectedItem {
            get {
                return _classSelectedItem;
            }
            set {
                _classSelectedItem = value;
                OnPropertyChanged("ClassSelectedItem");
            }
        }
        /// <summary>
        /// Passes a full redraw to the dispatcher helper with the application's dispatcher. Each
        /// redraw rebuilds all series from scratch rather than updating them.
        /// </summary>
        public void OnClassSelectedItemChanged() {
            VALVARIAMcMolDistPlotHelper.ExecuteMethodByDispatcher(System.Windows.Application.Current.Dispatcher, () => {
                DrawPlot(SelectedAssays);
            });
        }
        public bool ShowInput {
            get {
                return _showInput;
            }
            set {
                _showInput = value;
                OnPropertyChanged("ShowInput");
                OnClassSelectedItemChanged();
            }
        }
        public bool ShowResult {
            get {
                return _showResult;
            }
            set {
                _showResult = value;
                OnPropertyChanged("ShowResult");
                OnClassSelectedItemChanged();
            }
        }
        public bool ShowAssayOrClassNormalization {
            get {
                return _showAssayOrClassNormalization;
            }
            set {
                _showAssayOrClassNormalization = value;
                OnPropertyChanged("ShowAssayOrClassNormalization");
                OnClassSelectedItemChanged();
            }
        }
        public override List<PlotLegend> LegendList {
            // Lists only series that are both visible and have their legend element on. DrawPlot
            // turns the legend on only for the point-less series added after each class grid, so
            // the list has one entry per drawn class and kind, not one per bubble.
            get {
                List<PlotLegend> llist = new List<PlotLegend>();
                DataSeriesCollection.ToList().ForEach(ds => {
                    bool b = ds.GetVisualElementVisibility(PlotSeriesVisualElements.Legend);
                    if (ds.Visible && b) {
                        PlotLegend pl = new PlotLegend
                        {
                            LegendDataSeries = ds as DataSeries,
                            LegendText = ds.Label,
                            PlotColor = ds.SymbolColour,
                            LineWidth = ds.LineWidth
                        };
                        llist.Add(pl);
                    }
                }
                );
                return llist;
            }
            // Writes edited text and colour onto each listed series. The per-bubble series that
            // share its colour key are not touched here and pick up colours only when they are
            // next built.
            set {
                foreach (PlotLegend pl in value) {
                    pl.LegendDataSeries.Label = pl.LegendText;
                    pl.LegendDataSeries.LineColour = pl.PlotColor;
                    pl.LegendDataSeries.SymbolColour = pl.PlotColor;
                    pl.LegendDataSeries.FillBrush = new System.Windows.Media.SolidColorBrush(pl.PlotColor);

                    if (pl.LegendDataSeries.Tag is SeriesTagObject && (pl.LegendDataSeries.Tag as SeriesTagObject).colorparam != null) {
                        ParamForColorsAutoAssigned cp = (pl.LegendDataSeries.Tag as SeriesTagObject).colorparam;
                        // Passes the new colour together with the same uuid, series type and
                        // parameter that ProperColor was called with for this series.
                        UpdateProperColor4DataSeries(pl.PlotColor, cp.uuid, cp.dst, cp.para);
                    }

                    // This class creates only SeriesTagObject tags; the remaining branches act
                    // only on series whose tag is one of the other types.
                    if (pl.LegendDataSeries.Tag is MCPNA_DS_Tag && (pl.LegendDataSeries.Tag as MCPNA_DS_Tag).colorparam != null) {
                        ParamForColorsAutoAssigned cp = (pl.LegendDataSeries.Tag as MCPNA_DS_Tag).colorparam;
                        UpdateProperColor4DataSeries(pl.PlotColor, cp.uuid, cp.dst, cp.para);
                    }


                    if (pl.LegendDataSeries.Tag is PlotDataSeriesTag && (pl.LegendDataSeries.Tag as PlotDataSeriesTag).UserdefinedBrush != null) {
                        (pl.LegendDataSeries.Tag as PlotDataSeriesTag).UserdefinedBrush.Color = pl.PlotColor;
                    }

                    // Dictionary entries are only overwritten, never added, so a description
                    // missing from the dictionary leaves it unchanged.
                    if (pl.LegendDataSeries.Tag is PlotDataSeriesTag && (pl.LegendDataSeries.Tag as PlotDataSeriesTag).UserSelectedBrushDict != null) {
                        var prop = (pl.LegendDataSeries.Tag as PlotDataSeriesTag).PropertyInstance;
                        if (prop != null) {
                            if ((pl.LegendDataSeries.Tag as PlotDataSeriesTag).UserSelectedBrushDict.ContainsKey(prop.Description)) {
                                (pl.LegendDataSeries.Tag as PlotDataSeriesTag).UserSelectedBrushDict[prop.Description] = pl.PlotColor;
                            }
                        }
                    }

                    if (pl.LegendDataSeries.Tag is PlotDataSeriesTag && (pl.LegendDataSeries.Tag as PlotDataSeriesTag).UserSelectedBrush2Dict != null) {
                        var prop = (pl.LegendDataSeries.Tag as PlotDataSeriesTag).PropertyInstance;
                        if (prop != null) {
                            if ((pl.LegendDataSeries.Tag as PlotDataSeriesTag).UserSelectedBrush2Dict.ContainsKey(prop.Description)) {
                                (pl.LegendDataSeries.Tag as PlotDataSeriesTag).UserSelectedBrush2Dict[prop.Description] = pl.PlotColor;
                            }
                        }
                    }

                }

            }
        }

        /// <summary>
        /// Rescaling redraws, so bubble sizes are recomputed against the new axis ranges.
        /// </summary>
        protected override void AutoScaleAxes(int nax, bool bAuto) {
            base.AutoScaleAxes(nax, bAuto);
            OnClassSelectedItemChanged();
        }

        /// <summary>
        /// Largest bubble size passed to the boundary and grid calls. It is static and so shared by
        /// every instance; DrawPlot overwrites it per assay, so the boundary pass uses the value
        /// left by the previous assay or draw.
        /// </summary>
        static int maxPointPeak = 25; // Set the max of the point size to 25

        /// <summary>
        /// LegendCommandExecutedCallBack multiplies by this same factor to get the grid size back.
        /// </summary>
        static int pointSizeScaleDown = 10; // Default Point Size need to be divided by 10 when plotting the series in order to properly display

        #region Plot
        /// <summary>
        /// Both collections are cleared and refreshed before the GraphArea check, so without a
        /// GraphArea the plot is left empty. Every call in this class uses the default updatedScale
        /// of true.
        /// </summary>
        private void DrawPlot(List<IValvariaAssay> list, bool updatedScale = true) {
            plotgraph.DataSeriesCollection.Clear();
            plotgraph.AnnotationCollection.Clear();
            PlotRefresh();
            if (GraphArea == null) return;
            IGraphAxis axisX = plotgraph.Axes.GetAxis(PlotAxisID.X1);
            axisX.Title = VALVARIAPlotResource.XAxis_Title_CarbonNumber;
            IGraphAxis axisY = plotgraph.Axes.GetAxis(PlotAxisID.Y1);
            axisY.Title = VALVARIAPlotResource.YAxis_Title_DBE;
            // The cut bounds are entered in DefinedCut.Unit and converted to SI through the
            // Temperature dimension before being passed to the service.
            IValvariaUnitValue unitValue = UnityContainer.Resolve<IValvariaUnitTable>().FindDimension("Temperature").FindValue(DefinedCut.Unit);
            double startTemperature = GetTemperatureValueFromString(DefinedCut.LowerTemperature);
            startTemperature = unitValue.ConvertToSI(startTemperature);
            double endTemperature = GetTemperatureValueFromString(DefinedCut.UpperTemperature);
            endTemperature = unitValue.ConvertToSI(endTemperature);
            // Copies the selection as strings. If "All" appears anywhere, whatever was gathered
            // before it is dropped and the loop stops, so {"Aromatics [HC]", "All", "Olefins
            // [HC]"} becomes {"All"}.
            List<string> tempClassSelectedItems = new List<string>();
            foreach (var obj in ClassSelectedItems) {
                string str = obj.ToString();
                if (string.Equals(str, "All")) {
                    tempClassSelectedItems.Clear();
                    tempClassSelectedItems.Add("All");
                    break;
                }
                else {
                    tempClassSelectedItems.Add(str);
                    continue;
                }
            }
            foreach (IValvariaAssay assay in list) {
                // Pixel size of the plot area, read again for each assay because both values are
                // overwritten below with pixels per data unit.
                double height = GraphArea.Height;
                double width = GraphArea.Width;
                // First to loop to get maxCarbonNumber, minCarbonNumber, maxDBE, minDBE, based on "wt"opt
                double xMin = 100, xMax = 0;
                // These seeds form an inverted range that the boundary calls update through ref.
                // If nothing updates them, xMax - xMin is -100, the span checks below fail and the
                // pixel size is kept unchanged.
                double yMin = 100, yMax = 0;
                foreach (string item in tempClassSelectedItems) {
                    var tempList = new List<string>();
                    foreach (string curleg in AvailableClass) {
                        // A named item matches only its own class, while "All" matches every
                        // class. Each match is queried alone through a one-entry list.
                        if (!string.Equals(item, "All")) {
                            if (!string.Equals(curleg, item)) {
                                continue;
                            }
                        }
                        else if (string.Equals(curleg, "All")) {
                            continue;
                        }
                        tempList.Clear();
                        tempList.Add(curleg);
                        ValvariaCalculateAssay.RetrieveMCCalcBoundariesForBubblePlot(assay, tempList, "wt", startTemperature, endTemperature, maxPointPeak, ref xMin, ref xMax, ref yMin, ref yMax);
                        // Input bounds count only under the same condition used later to draw
                        // inputs: inputs shown and the assay not HYPO.
                        if (ShowInput && assay.AssayType != ValvariaAssayType.HYPO) {
                            ValvariaCalculateAssay.RetrieveMCExpDataBoundariesForBubblePlot(assay, tempList, "wt", startTemperature, endTemperature, maxPointPeak, ref xMin, ref xMax, ref yMin, ref yMax);
                        }
                    }
                }
                // On a fixed axis the range can only grow to cover the axis's current limits, so
                // bubbles are sized for the visible span and not just for the data.
                if (!IsXAutoScale) {
                    if (axisX.DataRange.Minimum.Value < xMin) {
                        xMin = axisX.DataRange.Minimum.Value;
                    }
                    if (axisX.DataRange.Maximum.Value > xMax) {
                        xMax = axisX.DataRange.Maximum.Value;
                    }
                }
                if (!IsYAutoScale) {
                    if (axisY.DataRange.Minimum.Value < yMin) {
                        yMin = axisY.DataRange.Minimum.Value;
                    }
                    if (axisY.DataRange.Maximum.Value > yMax) {
                        yMax = axisY.DataRange.Maximum.Value;
                    }
                }
                // Scale is 2.2 times pixels per data unit. A 600-pixel width over x 10 to 40 gives
                // 2.2 * 600 / 30 = 44, and a 400-pixel height over y 0 to 10 gives 88. The smaller
                // value, 44, becomes maxPointPeak. A zero or negative span keeps the pixel size.
                double distance_x = xMax - xMin;
                double distance_y = yMax - yMin;
                if (distance_x > 0) {
                    width = 2.2 * width / distance_x;
                }
                if (distance_y > 0) {
                    height = 2.2 * height / distance_y;
                }
                // Convert.ToInt16 rounds to the nearest integer and throws OverflowException above
                // 32767.
                if (width < height) {
                    maxPointPeak = Convert.ToInt16(width);
                }
                else {
                    maxPointPeak = Convert.ToInt16(height);
                }
                // Second to loop to do the real plot 
                foreach (string item in tempClassSelectedItems) {
                    List<string> tempList = new List<string>();
                    foreach (string curleg in AvailableClass) {
                        if (!string.Equals(item, "All")) {
                            if (!string.Equals(curleg, item)) {
                                continue;
                            }
                        }
                        else if (string.Equals(curleg, "All")) {
                            continue;
                        }
                        // The class name serves as label and colour parameter of every series
                        // built for this class.
                        string curveSeriesName = curleg, dotserialname = curleg;
                        List<Point> lp = new List<Point>();
                        tempList.Clear();
                        tempList.Add(curleg);

                        // maxC is filled by the input grid call and then handed to the calculated
                        // grid call. When inputs are not drawn for this assay, the calculated call
                        // receives 0.
                        double maxC = 0;
                        if (ShowInput && assay.AssayType != ValvariaAssayType.HYPO) {
                            int[][] array;
                            // The two branches differ only in passing the normalisation flag. The
                            // input grid is given maxPointPeak / 2, for example 22 when the
                            // calculated grid gets 44.
                            if (ShowAssayOrClassNormalization) {
                                array = ValvariaCalculateAssay.RetrieveMCExpDataForBubblePlot(assay, tempList, "wt", startTemperature, endTemperature, maxPointPeak / 2, ref maxC, ShowAssayOrClassNormalization);
                            }
                            else {
                                array = ValvariaCalculateAssay.RetrieveMCExpDataForBubblePlot(assay, tempList, "wt", startTemperature, endTemperature, maxPointPeak / 2, ref maxC);
                            }
                            // Each non-zero cell becomes its own series holding the single point
                            // (i, j): the first index goes on X, the second on Y, and the cell
                            // value is the bubble size. These series have their legend turned off.
                            for (int i = 0; i < array.Count(); i++) {
                                for (int j = 0; j < array[i].Count(); j++) {
                                    IList<Point> embedds = EmbeddedCurveDataMethod(assay, dotserialname, i, j);
                                    if (!(Math.Abs(array[i][j] - 0.0) <= 1e-10)) {
                                        CreateDataSerialExpData(assay, curveSeriesName, dotserialname, array[i][j], embedds as List<Point>, false, false);
                                    }
                                }
                            }
                            // A point-less series with its legend on and a fixed size of 10 is the
                            // single legend entry for this class's input bubbles.
                            CreateDataSerialExpData(assay, curveSeriesName, dotserialname, 10, new List<Point>(), true, true);
                        }
                        if (ShowResult) {
                            int[][] array;
                            if (ShowAssayOrClassNormalization) {
                                array = ValvariaCalculateAssay.RetrieveMCCalcMassFracForBubblePlot(assay, tempList, "wt", startTemperature, endTemperature, maxPointPeak, maxC, ShowAssayOrClassNormalization);
                            }
                            else {
                                array = ValvariaCalculateAssay.RetrieveMCCalcMassFracForBubblePlot(assay, tempList, "wt", startTemperature, endTemperature, maxPointPeak, maxC);
                            }
                            for (int i = 0; i < array.Count(); i++) {
                                for (int j = 0; j < array[i].Count(); j++) {
                                    IList<Point> embedds = EmbeddedCurveDataMethod(assay, dotserialname, i, j);
                                    if (!(Math.Abs(array[i][j] - 0.0) <= 1e-10)) {
                                        CreateDataSerial(assay, curveSeriesName, dotserialname, array[i][j], embedds as List<Point>, false, false);
                                    }
                                }
                            }
                            // Legend-only series for the calculated bubbles of this class, sized
                            // 20 so its circle is larger than the input square of 10.
                            CreateDataSerial(assay, curveSeriesName, dotserialname, 20, new List<Point>(), true, true);
                        }
                    }
                }
            }
            // One refresh after all series exist. Commands are re-queried because the series count
            // may have changed between zero and non-zero.
            PlotRefresh();
            RaiseCanExecuteCommand();
            if (updatedScale) {
                UpdateAxesScaling();
            }
        }
        /// <summary>
        /// Auto-scaled axes are switched to UserDefined scaling and refreshed before their
        /// DataRange is read into xmin/xmax and ymin/ymax.
        /// </summary>
        private void UpdateAxesScaling() {
            IGraphAxis axisX = plotgraph.Axes.GetAxis(PlotAxisID.X1);
            if (IsXAutoScale) {
                axisX.Scaling = PlotAxisScaling.UserDefined;
            }
            IGraphAxis axisY = plotgraph.Axes.GetAxis(PlotAxisID.Y1);
            if (IsYAutoScale) {
                axisY.Scaling = PlotAxisScaling.UserDefined;
            }
            PlotRefresh();

            if (axisX.DataRange.Minimum.Valid && IsXAutoScale) {
                double x = 0;
                // A span narrower than TOL is padded on both sides by TenTimesTOL * 100 so the
                // minimum and maximum written out differ.
                if (Math.Abs(axisX.DataRange.Minimum.Value - axisX.DataRange.Maximum.Value) < VALVARIAPreDefineValue.TOL) {
                    x = VALVARIAPreDefineValue.TenTimesTOL * 100;
                }
                xmin = VALVARIAPlotAxisScaleViewModel.FormatDouble(axisX.DataRange.Minimum.Value - x);
                xmax = VALVARIAPlotAxisScaleViewModel.FormatDouble(axisX.DataRange.Maximum.Value + x);
            }

            if (axisY.DataRange.Minimum.Valid && IsYAutoScale) {
                double y = 0;
                if (Math.Abs(axisY.DataRange.Minimum.Value - axisY.DataRange.Maximum.Value) < VALVARIAPreDefineValue.TOL) {
                    y = VALVARIAPreDefineValue.TenTimesTOL * 100;
                }
                ymin = VALVARIAPlotAxisScaleViewModel.FormatDouble(axisY.DataRange.Minimum.Value - y);
                ymax = VALVARIAPlotAxisScaleViewModel.FormatDouble(axisY.DataRange.Maximum.Value + y);
            }
            if (!isInitialized) {
                // Runs only while isInitialized is false. It uses 20% of the x span and 80% of the
                // y span, which come from the base values when an axis is not auto-scaled.
                plotgraph.GraphLayout.FloatingLegendPosition = new System.Windows.Point((xmax - xmin) * 0.2, 0.8 * (ymax - ymin));
                PlotRefresh();
            }
        }
        /// <summary>
        /// Numeric text is parsed as a number. Otherwise "IBP" and "FBP", in any case, map to the
        /// predefined values and any other text yields 0; for example "ibp" gives
        /// VALVARIAPreDefineValue.IBP and "abc" gives 0.
        /// </summary>
        private static double GetTemperatureValueFromString(string temperature) {
            double tmpValue = 0;
            if (!double.TryParse(temperature, out tmpValue)) {
                if (string.Equals("IBP", temperature, StringComparison.OrdinalIgnoreCase)) {
                    tmpValue = VALVARIAPreDefineValue.IBP;
                }
                if (string.Equals("FBP", temperature, StringComparison.OrdinalIgnoreCase)) {
                    tmpValue = VALVARIAPreDefineValue.FBP;
                }
            }
            return tmpValue;
        }
        #endregion
        /// <summary>
        /// Builds one calculated series whose tag records the assay and its colour key (uuid, calc
        /// type, class name), which LegendList and LegendCommandExecutedCallBack read later.
        /// hidepoint is applied to every added point, and an empty lp leaves a series that serves
        /// only as a legend entry.
        /// </summary>
        private void CreateDataSerial(IValvariaAssay assay, string curveSeriesName, string dotserialname, int symbolsize, List<Point> lp, bool hidepoint, bool displaylegend) {
            IDataSeries ds = plotgraph.NewDataSeries();
            ds.Label = curveSeriesName;
            DefaultLineSettings(ds, assay, dotserialname, symbolsize);

            SeriesTagObject seriesTagObject = new SeriesTagObject();

            seriesTagObject.colorparam = new ParamForColorsAutoAssigned() {
                dst = DataSeriesType.clac,
                para = dotserialname,
                uuid = assay.uuid
            };
            seriesTagObject.assay = assay;
            seriesTagObject.AxisYNumber = 1;
            seriesTagObject.originalColorParameterString = dotserialname;
            seriesTagObject.originalLable = curveSeriesName;
            seriesTagObject.plotProperty = null;
            seriesTagObject.seriesType = SeriesPlotType.Calc;

            ds.SetAxisMapping(PlotAxisID.X1, PlotAxisID.Y1, PlotAxisID.Default);
            IPlotDataStore plotData = ds.DataSource as IPlotDataStore;

            foreach (var point in lp) {
                plotData.AddPoint(point.X, point.Y, string.Empty, true, null, hidepoint);
            }
            ds.Tag = seriesTagObject;
            OnDataPointsLack(false, ds);
            ds.SetVisualElementVisibility(PlotSeriesVisualElements.Legend, displaylegend);
        }
        /// <summary>
        /// Mirrors CreateDataSerial for input data: the label gets an " Input" suffix, the colour
        /// key uses the input type and the tag marks the series as Raw.
        /// </summary>
        private void CreateDataSerialExpData(IValvariaAssay assay, string curveSeriesName, string dotserialname, int symbolsize, List<Point> lp, bool hidepoint, bool displaylegend) {
            IDataSeries ds = plotgraph.NewDataSeries();
            ds.Label = curveSeriesName + " Input";
            DefaultLineSettingsExpData(ds, assay, dotserialname, symbolsize);

            SeriesTagObject seriesTagObject = new SeriesTagObject();

            seriesTagObject.colorparam = new ParamForColorsAutoAssigned() {
                dst = DataSeriesType.input,
                para = dotserialname,
                uuid = assay.uuid
            };
            seriesTagObject.assay = assay;
            seriesTagObject.AxisYNumber = 1;
            seriesTagObject.originalColorParameterString = dotserialname;
            seriesTagObject.originalLable = curveSeriesName;
            seriesTagObject.plotProperty = null;
            seriesTagObject.seriesType = SeriesPlotType.Raw;

            ds.SetAxisMapping(PlotAxisID.X1, PlotAxisID.Y1, PlotAxisID.Default);
            IPlotDataStore plotData = ds.DataSource as IPlotDataStore;

            foreach (var point in lp) {
                plotData.AddPoint(point.X, point.Y, string.Empty, true, null, hidepoint);
            }
            ds.Tag = seriesTagObject;
            OnDataPointsLack(false, ds);
            ds.SetVisualElementVisibility(PlotSeriesVisualElements.Legend, displaylegend);
        }
        /// <summary>
        /// Returns the grid indices as one point; assay and dotserialname do not affect the result.
        /// </summary>
        private List<Point> EmbeddedCurveDataMethod(IValvariaAssay assay, string dotserialname, int i, int j) {
            return new List<Point>() { new Point() { X = i, Y = j } };
        }
        /// <summary>
        /// Resolved lazily and cached, and stays null while Container is null.
        /// </summary>
        private IValvariaCalculateAssay ValvariaCalculateAssay {
            get {
                if (_valvariaCalculateAssay == null && Container != null) {
                    _valvariaCalculateAssay = Container.Resolve<IValvariaCalculateAssay>();
                }
                return _valvariaCalculateAssay;
            }
        }
        #region Command
        public ICommand DefineCutCommand { get; private set; }
        /// <summary>
        /// Opens the cut dialog modally, seeded with the current cut and unit. The plot is redrawn
        /// only when the dialog reports an updated cut, so cancelling leaves it unchanged.
        /// </summary>
        void ExecuteDefineCutCommand(object args) {
            VALVARIADefineCutVM defineCutVM = new VALVARIADefineCutVM(this);
            defineCutVM.UpdateUnitAndPreviousCut(this.DefinedCut);

            VALVARIADefineCutDialog plotDataView = new VALVARIADefineCutDialog(defineCutVM) { Owner = Application.Current.MainWindow };
            plotDataView.ShowDialog();
            if (defineCutVM.IsDefineCutUpdated) {
                PlotCut plotCut = defineCutVM.DefineCut;
                UpdateDefineCut(plotCut);
            }
        }
        /// <summary>
        /// Enabled only once the plot holds series; RaiseCanExecuteCommand after each draw makes
        /// the UI re-query this.
        /// </summary>
        bool CanExecuteDefineCutCommand(object args) {
            if (this.DataSeriesCollection == null || this.DataSeriesCollection.Count == 0) {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Stores the cut first because DrawPlot reads DefinedCut for the temperature range. It
        /// then redraws, refreshes the control and reapplies the current curve display type to the
        /// new series.
        /// </summary>
        public virtual void UpdateDefineCut(PlotCut newcut) {
            DefinedCut = newcut;
            this.DataSeriesCollection.Clear();
            DrawPlot(SelectedAssays);
            plotctrl.Refresh();
            CurveDisplayTypeSelectedIndexOnChange(CurveDisplayTypeSelectedIndex);
        }

        /// <summary>
        /// Re-queries both commands so controls bound to them update after each draw.
        /// </summary>
        private void RaiseCanExecuteCommand() {
            (DefineCutCommand as DelegateCommand<object>).RaiseCanExecuteChanged();
            (EditLegendCommand as DelegateCommand<object>).RaiseCanExecuteChanged();
        }
        #endregion
        #region extension ICommandExecutable
        /// <summary>
        /// Handles only "DrawPlot". A List&lt;string&gt; of class names replaces the selection in
        /// place and redraws; any other name or argument type does nothing.
        /// </summary>
        public override void RunCommand(string commandname, object args) {
            if (commandname == "DrawPlot") {
                List<string> list = args as List<string>;
                if (list != null) {
                    this.ClassSelectedItems.Clear();
                    foreach (string item in list) {
                        this.ClassSelectedItems.Add(item);
                    }
                    this.OnClassSelectedItemChanged();
                }
            }
        }

        /// <summary>
        /// Reapplies the default colours after a legend command. Each series takes the colour of
        /// the selected assay that its tag records.
        /// </summary>
        protected override void LegendCommandExecutedCallBack() {
            // Each series with a SeriesTagObject tag is matched to the selected assays by uuid,
            // and its settings are reapplied according to the tag's series type.
            foreach (IDataSeries dataSeries in plotgraph.DataSeriesCollection) {
                var tag = dataSeries.Tag as SeriesTagObject;
                if (tag != null) {
                    var colorparm = tag.colorparam;
                    foreach (var assay in SelectedAssays.Where(a => a.uuid == colorparm.uuid)) {
                        if (object.Equals(colorparm.dst, DataSeriesType.clac)) {
                            // SymbolScale was stored divided by pointSizeScaleDown, so multiplying
                            // back keeps the size: a scale of 2 becomes 20, and
                            // DefaultLineSettings sets it back to 2.
                            DefaultLineSettings(dataSeries, assay, colorparm.para, dataSeries.SymbolScale * pointSizeScaleDown);
                        }
                        else {
                            DefaultLineSettingsExpData(dataSeries, assay, colorparm.para, dataSeries.SymbolScale * pointSizeScaleDown);
                        }
                    }
                }
            }
        }
        #endregion
    }
}
