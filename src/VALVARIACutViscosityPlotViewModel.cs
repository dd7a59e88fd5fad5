/*
 * Plots a chosen viscosity property against temperature for each selected assay and each
 * temperature cut in CutsList. Every assay and cut gets two plot series, a sampled curve and a
 * series of raw input points, held in two nested dictionaries, plus one DataSet per assay whose
 * named tables hold the points. A rebuild runs in a fixed order: PrepareDataForAssays fills the
 * tables, AddOrRefreshDataSeriesForAssays creates fresh series, and AddRealDataToGraphForAssays
 * copies the table rows into them, after which visibility, display style, titles and axis ranges
 * are applied. Assay-change and unit-set events only record what changed and mark the view dirty;
 * ForceUpdateForLiveChange replays them once the plot control is loaded. SID and Restore save and
 * reload the selected assays and the viscosity choice as an XML string.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows;
using System.Xml;
using BelneLia.TorroRex.Infrastructure;
using BelneLia.TorroRex.UI.Infrastructure;
using BelneLia.TorroRex.Utility;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Presentation.Commands;
using Unity;
using BelneLia.Visualisation.Controls.Plot;
using BelneLia.TorroRex.Localization;
using BelneLia.Visualisation.CommonShell;
using System.Json;

namespace BelneLia.TorroRex.PlotScreen
{
    /// <summary>
    /// Relies on inherited members such as plotgraph, plotctrl, SelectedAssays,
    /// DataSeriesCollection, IsDirty and the command properties, and overrides the base hooks for
    /// initialisation, assay and unit events, legend visibility and command dispatch.
    /// </summary>
    public class VALVARIACutViscosityPlotViewModel : VALVARIAPlotParentViewModel
    {
        /// <summary>
        /// Curve series per assay, then per cut. Each rebuild swaps in a whole new inner dictionary
        /// for the assay rather than updating the series inside it.
        /// </summary>
        private Dictionary<IValvariaAssay, Dictionary<PlotCut, IDataSeries>> AssayCurveDataSeriesDict = new Dictionary<IValvariaAssay, Dictionary<PlotCut, IDataSeries>>();
        /// <summary>
        /// Input-point series per assay and cut, kept in step with the curve dictionary: both are
        /// rebuilt together by the same loops.
        /// </summary>
        private Dictionary<IValvariaAssay, Dictionary<PlotCut, IDataSeries>> AssayInputDataSeriesDict = new Dictionary<IValvariaAssay, Dictionary<PlotCut, IDataSeries>>();

        /// <summary>
        /// Column names shared by every curve and input table, and read back by name in
        /// AddRealDataToGraphForAssays, so the fill and read code must agree on them.
        /// </summary>
        private readonly string TEMPERATURE = "temperature";
        private readonly string VALUE = "value";
        /// <summary>
        /// Appended to an input series legend so it reads differently from the curve legend of the
        /// same assay and cut.
        /// </summary>
        private readonly string InputDataString = "Input data";
        /// <summary>
        /// Holds the name of the case temperature unit as recorded by the last
        /// SetAxisTitleForTemperatureUnitChange; DetermineTheGlobeTemperatureUnitChange compares it
        /// with the current case unit to decide whether every series must be rebuilt.
        /// </summary>
        private string CurrentTemperatureString = string.Empty;

        /// <summary>
        /// Temperature span sampled by RecutAssay and used to filter input points. Min and Max are
        /// text: either a number or "IBP"/"FBP" in any letter case, which stand for the assay's
        /// boiling points. SetDefaultUnit rewrites this object into the case temperature unit in
        /// the constructor.
        /// </summary>
        private PlotTemperatureRange _temperatureRange = new PlotTemperatureRange() { Min = "30", Max = "60", Unit = "C" };
        /// <summary>
        /// Cuts to plot, one curve and one input series each per assay; SetDefaultUnit rewrites
        /// each cut's bounds and Unit in place when the view model is built.
        /// </summary>
        private List<PlotCut> _CutsList = PlotPredefinedValues.ClonePredefinedCuts().ToList();
        private string _Viscosity;
        private List<string> _ViscosityNameList = new List<string>();
        private string _ViscosityUnit;
        private List<string> _ViscosityUnitNameList = new List<string>();
        /// <summary>
        /// Stored half of IsShowInputEnable; the getter also requires IsAllowInputDataForAssays to
        /// accept the current selection.
        /// </summary>
        private bool _IsShowInputEnable = true;
        private bool _ShowInputData = true;
        private bool _ShowCurve = true;
        /// <summary>
        /// Pending change kind per assay uuid, merged across events by
        /// VALVARIAAssayChangeEventHandler and consumed, then cleared, by ForceUpdateForLiveChange.
        /// </summary>
        private Dictionary<Guid, VALVARIAAssayChangedType> _AssayChangeTypeDictionary = new Dictionary<Guid, VALVARIAAssayChangedType>();
        /// <summary>
        /// One DataSet per assay. Table names join a prefix with the cut bounds and unit, for
        /// example a cut from 30 to 60 in C gives CurvePrefixStr + "30_60C" and InputPrefixStr +
        /// "30_60C".
        /// </summary>
        private Dictionary<IValvariaAssay, DataSet> _AssayDataSetDict = new Dictionary<IValvariaAssay, DataSet>();

        #region Construction
        /// <summary>
        /// The order matters: the axes are set up first, then SetDefaultUnit converts the cuts and
        /// temperature range into the case temperature unit, and only then are the viscosity
        /// property and its unit picked.
        /// </summary>
        public VALVARIACutViscosityPlotViewModel(IUnityContainer container, IEventAggregator eventAggregator)
            : base(container, eventAggregator)
        {
            Type = "VALVARIACutViscosityPlotViewModel";
            plottype = PlotType.ViscosityTemperature;
            InitBasicGraph();
            SetDefaultUnit();
            // Takes the value list of the first entry that the property filter returns; First
            // throws if the filter yields nothing.
            ViscosityNameList = VALVARIAPropertyFilter.GetCorrectProperties(GetPropertyDisplaySource()).First().Value;
            if (ViscosityNameList != null && ViscosityNameList.Count > 0)
            {
                // Picks the first name containing "Kine", with a case-sensitive match. If none
                // contains it, Viscosity stays unset and the unit list stays empty until InitGraph
                // or the user picks one.
                string propName = ViscosityNameList.FirstOrDefault(s => s.Contains("Kine"));
                if (!string.IsNullOrEmpty(propName))
                {
                    Viscosity = propName;
                    ViscosityUnitNameList = GetUnitListByProperty(propName);
                    // The default unit is the first unit value of the property; First throws if
                    // the property has no unit dimension, because GetUnitListByProperty then
                    // returns an empty list.
                    ViscosityUnit = ViscosityUnitNameList.First();
                }
            }
        }
        #endregion

        /// <summary>
        /// Adds the two commands of this plot after the base commands, each with a CanExecute check
        /// that RaiseCanExecuteCommand re-queries.
        /// </summary>
        protected override void InitializeCommand()
        {
            base.InitializeCommand();
            AddCutsCommand = new DelegateCommand<object>(ExecuteAddCutsCommand, CanExecuteAddCutsCommand);
            ModifyTemperatureCommand = new DelegateCommand<object>(ExecuteModifyTemperatureCommand, CanExecuteModifyTemperatureCommand);
        }

        /// <summary>
        /// Asks WPF to re-evaluate the enabled state of five commands. The casts expect each
        /// command to be a DelegateCommand&lt;object&gt;. It is called at the end of InitPlotGraph,
        /// once series and assays exist, since AddCuts depends on the series and ModifyTemperature
        /// depends on the selection.
        /// </summary>
        private void RaiseCanExecuteCommand()
        {
            (AddCutsCommand as DelegateCommand<object>).RaiseCanExecuteChanged();
            (SelectAssayCommand as DelegateCommand<object>).RaiseCanExecuteChanged();
            (AddTextCommand as DelegateCommand<object>).RaiseCanExecuteChanged();
            (EditLegendCommand as DelegateCommand<object>).RaiseCanExecuteChanged();
            (ModifyTemperatureCommand as DelegateCommand<object>).RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Sets the style of the two axes once; their titles stay empty here and are filled later
        /// from the case temperature unit and the chosen viscosity and unit.
        /// </summary>
        private void InitBasicGraph()
        {
            #region Initialize X axis
            var graph = plotgraph;
            graph.Title = VALVARIAPlotResource.PlotGraphTitleViscosityTemperature;
            graph.AxesStyle = PlotAxesStyle.Linear;

            // The top axis carries temperature in the case's current temperature unit, with a
            // linear annotator.
            var XAxis = graph.Axes.GetAxis(PlotAxisID.Top);
            XAxis.Title = string.Empty;
            XAxis.Scaling = PlotAxisScaling.Normal;
            XAxis.AxisAnnotator = new LinearAxisAnnotator();
            XAxis.SetVisualElementVisibility(PlotAxisVisualElements.MinorGridLines, true);
            XAxis.SetVisualElementVisibility(PlotAxisVisualElements.Edge, true);
            XAxis.SetVisualElementColour(PlotAxisVisualElements.Edge, PlotPredefinedValues.ColorEdge);
            XAxis.SetVisualElementColour(PlotAxisVisualElements.Labels, PlotPredefinedValues.ColorLabels);
            XAxis.SetVisualElementColour(PlotAxisVisualElements.MajorGridLines, PlotPredefinedValues.ColorMajorGridLines);
            XAxis.SetVisualElementColour(PlotAxisVisualElements.MajorTicks, PlotPredefinedValues.ColorMajorTicks);
            XAxis.SetVisualElementColour(PlotAxisVisualElements.MinorGridLines, PlotPredefinedValues.ColorMinorGridLines);
            XAxis.SetVisualElementColour(PlotAxisVisualElements.MinorTicks, PlotPredefinedValues.ColorMinorTicks);
            XAxis.SetVisualElementColour(PlotAxisVisualElements.Title, PlotPredefinedValues.ColorTitle);

            #endregion
            #region Initialize Y axis
            // The left axis carries the viscosity value with a logarithmic annotator, which is why
            // FillCurveDataForProperty stores only strictly positive curve values.
            var YAxis = graph.Axes.GetAxis(PlotAxisID.LeftWithIsoZones);
            YAxis.Title = string.Empty;
            YAxis.Scaling = PlotAxisScaling.Normal;
            YAxis.AxisAnnotator = new LogarithmicAxisAnnotator();
            YAxis.SetVisualElementVisibility(PlotAxisVisualElements.Edge, true);
            YAxis.SetVisualElementColour(PlotAxisVisualElements.Edge, PlotPredefinedValues.ColorEdge);
            YAxis.SetVisualElementColour(PlotAxisVisualElements.Labels, PlotPredefinedValues.ColorLabels);
            YAxis.SetVisualElementColour(PlotAxisVisualElements.MajorGridLines, PlotPredefinedValues.ColorMajorGridLines);
            YAxis.SetVisualElementColour(PlotAxisVisualElements.MajorTicks, PlotPredefinedValues.ColorMajorTicks);
            YAxis.SetVisualElementColour(PlotAxisVisualElements.MinorGridLines, PlotPredefinedValues.ColorMinorGridLines);
            YAxis.SetVisualElementColour(PlotAxisVisualElements.MinorTicks, PlotPredefinedValues.ColorMinorTicks);
            YAxis.SetVisualElementColour(PlotAxisVisualElements.Title, PlotPredefinedValues.ColorTitle);
            #endregion
        }

        /// <summary>
        /// Resolves the assays from their uuids in the current case, takes the viscosity and unit
        /// from the first saved property that this plot knows, and builds empty curve and input
        /// series for every assay and cut. It fills no data; InitPlotGraph follows it with
        /// PrepareDataForAssays and AddRealDataToGraphForAssays.
        /// </summary>
        public void InitGraph(List<Guid> AssayUuidList, List<PlotProperty> Proplist)
        {
            // Shows a wait cursor for the whole rebuild; the finally block restores the previous
            // cursor even when an exception ends the work early.
            Cursor previousCursor = Mouse.OverrideCursor;
            Mouse.OverrideCursor = Cursors.Wait;
            try
            {
                var document = Container.Resolve<IValvariaDocument>();
                var caseobj = document.GetCurrentCase();

                #region Initialize Assays
                // The selection is replaced, not merged. Uuids with no matching assay in the case
                // are skipped, the order of AssayUuidList is kept, and a uuid given twice adds the
                // same assay twice.
                SelectedAssays.Clear();
                foreach (var uuid in AssayUuidList)
                {
                    var assay = caseobj.Assays.FirstOrDefault(a => a.uuid == uuid);
                    if (assay != null && assay.uuid == uuid)
                    {
                        SelectedAssays.Add(assay);
                    }
                }
                #endregion
                #region Initialize Properties

                // Keeps only the saved properties whose name appears in ViscosityNameList; a
                // property from another plot type is ignored here.
                if (Proplist != null && Proplist.Count >= 1)
                {
                    List<PlotProperty> Props = new List<PlotProperty>();
                    Proplist.ForEach(p =>
                    {
                        if (ViscosityNameList.Count(pv => pv == p.Property) > 0)
                        {
                            Props.Add(p);
                        }
                    });
                    // With at least one kept property, the first one sets Viscosity, its unit list
                    // and its saved unit.
                    if (Props.FindAll(p => p.Property == Props.First().Property).Count > 0)
                    {
                        PlotProperty prop = Props.First();
                        Viscosity = prop.Property;
                        ViscosityUnitNameList = GetUnitListByProperty(Viscosity);
                        // The saved unit is taken as it stands and not checked against the
                        // refreshed unit list, unlike in ViscosityOrUnitOnChange.
                        ViscosityUnit = prop.Unit;
                    }
                }
                #endregion
                #region Initialize DataSeries

                // Empties the graph's series collection before new series are made, so series of
                // assays dropped from the selection no longer show.
                DataSeriesCollection.Clear();

                foreach (IValvariaAssay assay in SelectedAssays)
                {
                    Dictionary<PlotCut, IDataSeries> dspropdictcurve = new Dictionary<PlotCut, IDataSeries>();
                    Dictionary<PlotCut, IDataSeries> dspropdictinput = new Dictionary<PlotCut, IDataSeries>();

                    // Each cut gets two series: the curve comes from plotgraph.NewDataSeries and
                    // is styled as a line, the input series comes from
                    // VALVARIAUtility.CreateDataSeries and is styled as points.
                    foreach (PlotCut cut in CutsList)
                    {
                        IDataSeries series = plotgraph.NewDataSeries();
                        dspropdictcurve.Add(cut, series);
                        DefaultLineSettings(series, assay, cut);

                        series = VALVARIAUtility.CreateDataSeries(Container, plotgraph);
                        dspropdictinput.Add(cut, series);
                        DefaultPointSettings(series, assay, cut);
                    }
                    // An assay already present gets its inner dictionary replaced; this keeps one
                    // entry per assay when InitGraph runs again for the same assays.
                    if (AssayCurveDataSeriesDict.ContainsKey(assay))
                    {
                        AssayCurveDataSeriesDict[assay] = dspropdictcurve;
                    }
                    else
                    {
                        AssayCurveDataSeriesDict.Add(assay, dspropdictcurve);
                    }

                    if (AssayInputDataSeriesDict.ContainsKey(assay))
                    {
                        AssayInputDataSeriesDict[assay] = dspropdictinput;
                    }
                    else
                    {
                        AssayInputDataSeriesDict.Add(assay, dspropdictinput);
                    }
                }
                #endregion                
            }
            catch (Exception){}
            finally
            {
                Mouse.OverrideCursor = previousCursor;
            }
        }

        /// <summary>
        /// Returns the names of every unit value in the property's unit dimension, or an empty list
        /// when the property has no Units. The property must exist, because
        /// FindPropertyFromGroupByName returns null for an unknown name.
        /// </summary>
        private List<string> GetUnitListByProperty(string propName)
        {
            IValvariaUnitDimension unitDim = FindPropertyFromGroupByName(propName).Units;
            if (unitDim != null)
            {
                var returnValue = new List<string>();
                foreach (IValvariaUnitValue item in unitDim.Values)
                    returnValue.Add(item.Name);
                return returnValue;
            }
            return new List<string>();
        }

        /// <summary>
        /// Linear search through every group of the resolved property list; the first property
        /// whose Name matches exactly, with case, is returned, otherwise null.
        /// </summary>
        private IValvariaProperty FindPropertyFromGroupByName(string propName)
        {
            var propertyList = Container.Resolve<IValvariaPropertyList>();

            foreach (IValvariaPropertyGroup group in propertyList.GroupList.Groups)
            {
                foreach (IValvariaProperty prop in group.Properties)
                {
                    if (prop.Name == propName)
                        return prop;
                }
            }
            return null;
        }

        /// <summary>
        /// Rebuilds the whole plot after the user changes Viscosity or ViscosityUnit, since the
        /// property setters only raise change notifications. The unit list is reloaded for the new
        /// property; the current unit stays if the new list still contains it and otherwise falls
        /// back to the first unit.
        /// </summary>
        public void ViscosityOrUnitOnChange()
        {
            Cursor previousCursor = Mouse.OverrideCursor;
            Mouse.OverrideCursor = Cursors.Wait;
            try
            {
                #region Viscosity or unit changed

                ViscosityUnitNameList = GetUnitListByProperty(Viscosity);
                if (!ViscosityUnitNameList.Contains(ViscosityUnit))
                {
                    ViscosityUnit = ViscosityUnitNameList.First();
                }
                #endregion
                #region Update y axis title
                // The title reads property name then unit in brackets, the same format
                // SetYAxisTitle writes.
                plotgraph.Axes.GetAxis(PlotAxisID.LeftWithIsoZones).Title = Viscosity + "(" + ViscosityUnit + ")";

                // Same rebuild order as UpdateSelectedAssays: clear the collection, refill the
                // tables, create fresh series, then copy the rows in; the copy step indexes tables
                // and series that the two steps before it must already have made.
                DataSeriesCollection.Clear();
                PrepareDataForAssays(SelectedAssays);
                AddOrRefreshDataSeriesForAssays(SelectedAssays);
                AddRealDataToGraphForAssays(SelectedAssays);

                // Visibility is applied before the display style, and the axis ranges are read
                // last, after a refresh.
                UpdateShowPlotDataseries();
                CurveDisplayTypeSelectedIndexOnChange(CurveDisplayTypeSelectedIndex);
                PlotRefresh();
                UpdateAxesScaling();
                #endregion

            }
            catch (Exception){}
            finally
            {
                Mouse.OverrideCursor = previousCursor;
            }
        }

        #region Initialization Method

        /// <summary>
        /// Styles a curve series as a solid line without symbols. Its colour key is
        /// CompositeCutString(cut) + "-" + the index of Viscosity in ViscosityNameList, so the same
        /// assay, cut and property get the same colour again after a rebuild; if Viscosity is not
        /// in the list the index is -1.
        /// </summary>
        private void DefaultLineSettings(IDataSeries ds, IValvariaAssay assay, PlotCut cut)
        {
            // The integer tag is replaced by a SeriesTagObject at the end of the method; other
            // code reads the tag as SeriesTagObject.
            ds.Tag = 0;
            ds.LineStyle = LineStyle.Solid;
            string para = CompositeCutString(cut);
            int propIndex = ViscosityNameList.IndexOf(Viscosity);
            para = para + "-" + propIndex.ToString();
            Color color = ProperColor(assay.uuid, DataSeriesType.curve, para);
            ds.LineColour = color;
            ds.FillBrush = new SolidColorBrush(color);
            ds.SymbolColour = color;
            ds.SymbolStyle = SymbolStyle.None;
            ds.Visible = true;
            // The cast assumes the series data source implements IPlotDataStore; the source is
            // switched to numeric data so points are added as numbers.
            IPlotDataStore ps = ds.DataSource as IPlotDataStore;
            ps.DataSourceType = PlotDataSourceType.NumericData;
            // The tag keeps the colour key with the series so the colour can be looked up again by
            // assay uuid, series kind and key.
            SeriesTagObject seriesTag = new SeriesTagObject();
            seriesTag.colorparam = new ParamForColorsAutoAssigned() { dst = DataSeriesType.curve, para = para, uuid = assay.uuid };
            ds.Tag = seriesTag;
        }

        /// <summary>
        /// Styles an input series as circles without a line and turns on its horizontal error bars.
        /// </summary>
        private void DefaultPointSettings(IDataSeries series, IValvariaAssay assay, PlotCut cut)
        {
            series.Tag = 1;
            series.SetVisualElementVisibility(PlotSeriesVisualElements.HorizontalErrorBars, true);
            IPlotDataStore ps = series.DataSource as IPlotDataStore;
            ps.DataSourceType = PlotDataSourceType.NumericData;
            series.LineStyle = LineStyle.None;
            series.SymbolStyle = SymbolStyle.Circle;
            Color color;

            string para = CompositeCutString(cut);
            int propIndex = ViscosityNameList.IndexOf(Viscosity);
            para = para + "-" + propIndex.ToString();
            // When no input colour is stored yet for this key, it takes the curve colour for the
            // same key and stores it as the input colour, so on first creation the points match
            // their curve; once stored, the input colour is read back unchanged on later rebuilds.
            if (DirectGetProperColor4DataSeries(assay.uuid, DataSeriesType.input, para) == Colors.Transparent)
            {
                color = ProperColor(assay.uuid, DataSeriesType.curve, para);
                if (color == Colors.Transparent)
                {
                    color = ProperColor(assay.uuid, DataSeriesType.curve, para);
                    this.UpdateColor4DataSeries(assay.uuid, DataSeriesType.input, color, para);
                }
                else
                {
                    this.UpdateColor4DataSeries(assay.uuid, DataSeriesType.input, color, para);
                }
            }
            else
            {
                color = ProperColor(assay.uuid, DataSeriesType.input, para);
            }
            SeriesTagObject seriesTag = new SeriesTagObject();
            seriesTag.colorparam = new ParamForColorsAutoAssigned() { dst = DataSeriesType.input, para = para, uuid = assay.uuid };

            series.FillBrush = new SolidColorBrush(color);
            series.LineColour = color;
            series.SymbolColour = color;
            series.Tag = seriesTag;

        }
        #endregion

        #region DataSeries Handle Methods
        /// <summary>
        /// Creates fresh curve and input series for every cut of each given assay and swaps them
        /// into the two dictionaries. It reads CutsList as it is now, so it must run after any
        /// change to the cuts and before AddRealDataToGraphForAssays.
        /// </summary>
        private void AddOrRefreshDataSeriesForAssays(List<IValvariaAssay> AssayList)
        {
            foreach (IValvariaAssay assay in AssayList)
            {
                Dictionary<PlotCut, IDataSeries> dspropdictcurve = new Dictionary<PlotCut, IDataSeries>();
                Dictionary<PlotCut, IDataSeries> dspropdictinput = new Dictionary<PlotCut, IDataSeries>();

                foreach (PlotCut cut in CutsList)
                {
                    IDataSeries series = plotgraph.NewDataSeries();
                    dspropdictcurve.Add(cut, series);
                    DefaultLineSettings(series, assay, cut);

                    series = VALVARIAUtility.CreateDataSeries(Container, plotgraph);
                    dspropdictinput.Add(cut, series);
                    DefaultPointSettings(series, assay, cut);
                }
                if (AssayCurveDataSeriesDict.ContainsKey(assay))
                {
                    AssayCurveDataSeriesDict[assay] = dspropdictcurve;
                }
                else
                {
                    AssayCurveDataSeriesDict.Add(assay, dspropdictcurve);
                }

                if (AssayInputDataSeriesDict.ContainsKey(assay))
                {
                    AssayInputDataSeriesDict[assay] = dspropdictinput;
                }
                else
                {
                    AssayInputDataSeriesDict.Add(assay, dspropdictinput);
                }
            }

        }

        /// <summary>
        /// Curve tables are filled first, then input tables; AddRealDataToGraphForAssays reads both
        /// by name, and a table that was never made would make that lookup fail.
        /// </summary>
        private void PrepareDataForAssays(List<IValvariaAssay> assaylist)
        {
            UpdateCurveData(assaylist);
            UpdateInputData(assaylist);
        }

        /// <summary>
        /// Copies the table rows of each assay and cut into the matching series, sets the legends
        /// and flags series with too few points. Every assay and cut must already have entries in
        /// both series dictionaries and a table in AssayDataSetDict, or the indexers throw.
        /// </summary>
        private void AddRealDataToGraphForAssays(List<IValvariaAssay> assaylist)
        {
            foreach (IValvariaAssay assay in assaylist)
            {
                foreach (PlotCut cut in CutsList)
                {
                    // The curve series is emptied before loading, so calling this again replaces
                    // the points rather than adding to them.
                    IPlotDataStore dataSource = AssayCurveDataSeriesDict[assay][cut].DataSource as IPlotDataStore;
                    dataSource.Clear();
                    // Must build the same name as UpdateCurveData, for example CurvePrefixStr +
                    // "30_60C" for a cut from 30 to 60 in C.
                    string tableName = CurvePrefixStr + cut.LowerTemperature + "_" + cut.UpperTemperature + cut.Unit;
                    foreach (DataRow dr in AssayDataSetDict[assay].Tables[tableName].Rows)
                    {
                        double dataTemperature = (double)dr[TEMPERATURE];
                        double dataValue = (double)dr[VALUE];
                        dataSource.AddPoint(dataTemperature, dataValue, string.Empty, false, null, true);
                    }

                    string legendStr = assay.Name + "-" + compositeDataSeriesLable(cut);
                    AssayCurveDataSeriesDict[assay][cut].Label = legendStr;
                    // A curve needs at least two points to draw a line, so one or zero points is
                    // reported as lacking data.
                    OnDataPointsLack((dataSource.Count < 2), AssayCurveDataSeriesDict[assay][cut]);

                    // The input series is cleared even when its data stays hidden, so no old
                    // points remain.
                    dataSource = AssayInputDataSeriesDict[assay][cut].DataSource as IPlotDataStore;
                    dataSource.Clear();

                    // The input series is filled whatever ShowInputData says: that setting only
                    // hides the series (UpdateShowPlotDataseries), so ticking it again shows the points.
                    if (IsAssayInputDataVisible(assay))
                    {
                        tableName = InputPrefixStr + cut.LowerTemperature + "_" + cut.UpperTemperature + cut.Unit;
                        foreach (DataRow dr in AssayDataSetDict[assay].Tables[tableName].Rows)
                        {
                            double dataTemperature = (double)dr[TEMPERATURE];
                            double dataValue = (double)dr[VALUE];
                            dataSource.AddPoint(dataTemperature, dataValue, string.Empty, true, null, false);
                        }

                        legendStr = legendStr = assay.Name + "-" + compositeDataSeriesLable(cut) + InputDataString;
                        AssayInputDataSeriesDict[assay][cut].Label = legendStr;
                    }
                    // An input series counts as lacking only when it has no points at all, since
                    // one point can still be drawn.
                    OnDataPointsLack(dataSource.Count == 0,AssayInputDataSeriesDict[assay][cut]);
                }
            }
        }

        /// <summary>
        /// Makes sure every assay has a DataSet and one curve table per cut, then fills each table.
        /// A null or empty list leaves everything as it was.
        /// </summary>
        private void UpdateCurveData(List<IValvariaAssay> assaylist)
        {
            if (assaylist == null || assaylist.Count == 0)
            {
                return;
            }

            if (AssayDataSetDict == null)
            {
                AssayDataSetDict = new Dictionary<IValvariaAssay, DataSet>();
            }
            foreach (IValvariaAssay assay in assaylist)
            {
                if (!AssayDataSetDict.ContainsKey(assay))
                {
                    AssayDataSetDict.Add(assay, new DataSet());
                }

                foreach (PlotCut cut in CutsList)
                {
                    //Curve prefix tablename
                    string tableName = CurvePrefixStr + cut.LowerTemperature + "_" + cut.UpperTemperature + cut.Unit;

                    #region curve tablename
                    // An existing table is reused and emptied, so AssayDataSetDict keeps the same
                    // DataTable objects across rebuilds; a new table is filled before it is added
                    // to the DataSet.
                    if (AssayDataSetDict[assay].Tables != null && AssayDataSetDict[assay].Tables.Contains(tableName))
                    {
                        DataTable table = AssayDataSetDict[assay].Tables[tableName];
                        table.Clear();

                        FillCurveDataForProperty(assay, cut, ref table);
                    }
                    else
                    {
                        DataTable table = new DataTable(tableName);
                        FillCurveDataForProperty(assay, cut, ref table);
                        AssayDataSetDict[assay].Tables.Add(table);
                    }
                    #endregion

                }
            }
        }

        /// <summary>
        /// Fills one curve table from a fresh recut of the assay over the cut and TemperatureRange:
        /// each property instance gives one row of temperature and viscosity value.
        /// </summary>
        private void FillCurveDataForProperty(IValvariaAssay assay, PlotCut plotcut, ref DataTable DataTable)
        {
            if (assay == null || DataTable == null)
            {
                return;
            }
            DataTable.Clear();
            // The two double columns are added only on first use; a reused table keeps its columns
            // and only loses its rows.
            if (DataTable.Columns != null && DataTable.Columns.Count == 0)
            {
                DataColumn column = new DataColumn(TEMPERATURE, typeof(double));
                DataTable.Columns.Add(column);
                column = new DataColumn(VALUE, typeof(double));
                DataTable.Columns.Add(column);
            }

            // The recut is computed again on every call, once per assay and cut.
            IValvariaPropertiesForCutsTable recutTable = RecutAssay(assay, plotcut);

            IValvariaUnitTable unitTable = Container.Resolve<IValvariaUnitTable>();
            IValvariaCase caseobj = Container.Resolve<IValvariaDocument>().GetCurrentCase();

            // The X values are read in the case's current temperature unit, looked up by name in
            // the unit table.
            string storeunit = caseobj.CurrentUnits.GetUnitValueForDimension("Temperature").Name;

            IValvariaUnitValue toUnitValue = unitTable.FindDimension("Temperature").FindValue(storeunit);

            foreach (IValvariaCutDescription cut in recutTable.Cuts.Cuts)
            {
                foreach (KeyValuePair<IValvariaPropertyInstance, IValvariaPropertyValue> kvp in recutTable.ValuesForCut(cut))
                {
                    var instance = kvp.Key;
                    // The viscosity is read in ViscosityUnit, looked up in the instance's own unit
                    // dimension.
                    IValvariaUnitValue fromunitvalue = instance.UnitDimension.FindValue(ViscosityUnit);

                    // The temperature comes from the instance parameter set in RecutAssay, read
                    // back in the case's current temperature unit, the unit of the X axis.
                    double tmpA = instance.Parameter.GetValueInUnits(toUnitValue);

                    // Instances whose value is missing or marked NotAvailable produce no row.
                    if (kvp.Value != null && kvp.Value.VType != ValvariaValueType.NotAvailable)
                    {
                        double propvalue = kvp.Value.GetValueInUnits(fromunitvalue);
                        // A sample with both a zero temperature and a zero value is skipped
                        // outright.
                        if (tmpA == 0 && propvalue == 0)
                        {
                            continue;
                        }
                        // Only strictly positive, finite values other than -32767 are stored,
                        // which also keeps zero and negative values off the logarithmic Y axis.
                        if (propvalue > 0 && !double.IsInfinity(propvalue) && !double.IsNaN(propvalue) && propvalue != -32767d)
                        {
                            DataRow dataRow = DataTable.NewRow();
                            dataRow[TEMPERATURE] = tmpA;
                            dataRow[VALUE] = propvalue;
                            DataTable.Rows.Add(dataRow);
                        }
                    }

                }
            }
        }

        /// <summary>
        /// Builds a new properties-for-cuts table on the assay holding one cut described from
        /// plotcut and one Viscosity instance per sampled temperature, then runs assay.ReCut on it
        /// so the table holds the computed values, and returns it.
        /// </summary>
        private IValvariaPropertiesForCutsTable RecutAssay(IValvariaAssay assay, PlotCut plotcut)
        {
            IValvariaUnitTable unitTable = Container.Resolve<IValvariaUnitTable>();
            IValvariaCase caseobj = Container.Resolve<IValvariaDocument>().GetCurrentCase();
            // A new Guid in the name makes each call create a table with a distinct name.
            IValvariaPropertiesForCutsTable recutTable = assay.CreatePropertiesForCutsTable("recuttable" + Guid.NewGuid().ToString());

            IValvariaUnitValue fromcunit = unitTable.FindDimension("Temperature").FindValue("C");
            IValvariaUnitValue tocunit = unitTable.FindDimension("Temperature").FindValue(CutsList.First().Unit);
            IValvariaUnitValue defaultunit = caseobj.CurrentUnits.GetUnitValueForDimension("Temperature");

            // The recut table holds this one cut, so ValuesForCut in FillCurveDataForProperty
            // walks only its instances.
            IValvariaCutDescription tmpcut = recutTable.Cuts.CreateCut();
            SetCutDescription(tmpcut, plotcut);
            tmpcut.Name = plotcut.Name;

            // Numeric Min and Max are taken to be in TemperatureRange.Unit; "IBP" or "FBP" in any
            // letter case read the assay's boiling point in that same unit.
            IValvariaUnitValue storeunit = unitTable.FindDimension("Temperature").FindValue(TemperatureRange.Unit);
            double startValueTemp, endValueTemp;
            if (!string.Equals("ibp", TemperatureRange.Min.ToString().ToLowerInvariant()))
            {
                // double.Parse throws on text that is neither a number in the current culture nor
                // "ibp".
                startValueTemp = double.Parse(TemperatureRange.Min.ToString());
            }
            else
            {
                startValueTemp = assay.InitialBoilingPoint.GetValueInUnits(storeunit);
            }
            if (!string.Equals("fbp", TemperatureRange.Max.ToString().ToLowerInvariant()))
            {
                endValueTemp = double.Parse(TemperatureRange.Max.ToString());
            }
            else
            {
                endValueTemp = assay.FinalBoilingPoint.GetValueInUnits(storeunit);
            }

            // Both ends are converted through SI into the case temperature unit, the unit the
            // instance parameters are set in below. With the range unit and case unit both C, 30
            // and 60 stay 30 and 60.
            double endPt = storeunit.ConvertToSI(endValueTemp);
            endValueTemp = defaultunit.ConvertSIToThis(endPt);

            double startPt = storeunit.ConvertToSI(startValueTemp);
            startValueTemp = defaultunit.ConvertSIToThis(startPt);

            // The span is split into 25 equal steps. If the end is below the start the step is
            // negative, the loop test fails at once and no instances are made.
            double increment = (endValueTemp - startValueTemp) / 25;

            // The loop starts at the start temperature, and the last sample lands on or near the
            // end. Example: 30 to 60 gives an increment of 1.2, so samples run 30.0, 31.2 … 60.0,
            // about 26 property instances before floating-point drift.
            for (double tmp = startValueTemp; tmp <= endValueTemp; tmp += increment)
            {
                IValvariaPropertyInstance instance = recutTable.Properties.CreatePropertyInstance(Viscosity);
                // Each instance's parameter is the temperature at which the recut evaluates the
                // viscosity. It is set in the case's current unit, the unit tmp is in.
                instance.Parameter.SetValueInUnits(tmp, defaultunit);
            }
            // ReCut fills the values of the table built above; FillCurveDataForProperty reads them
            // through ValuesForCut.
            assay.ReCut(recutTable);

            return recutTable;
        }

        /// <summary>
        /// Sets the two bounds of a recut cut from the text bounds of a PlotCut. "IBP"/"FBP" in any
        /// case, and any text that does not parse as a number, become VALVARIAPreDefineValue.IBP or
        /// FBP set in C; numbers are set in the cut's own Unit.
        /// </summary>
        private void SetCutDescription(IValvariaCutDescription tmpcut, PlotCut cut)
        {
            IValvariaUnitTable unitTable = Container.Resolve<IValvariaUnitTable>();
            IValvariaCase caseobject = Container.Resolve<IValvariaDocument>().GetCurrentCase();
            IValvariaUnitValue fromTemperatureUnit = unitTable.FindDimension("Temperature").FindValue("C");
            IValvariaUnitValue toTemperatureUnit = unitTable.FindDimension("Temperature").FindValue(cut.Unit);
            IValvariaUnitValue defaultUnitValue = caseobject.CurrentUnits.GetUnitValueForDimension("Temperature");
            if (string.Equals("ibp", cut.LowerTemperature.ToLowerInvariant()))
            {
                tmpcut.LowerTemperature.SetValueInUnits(VALVARIAPreDefineValue.IBP, fromTemperatureUnit);
            }
            else
            {
                // TryParse overwrites this start value with 0 on failure, which is why the failure
                // branch sets IBP again explicitly.
                double lowervalue = VALVARIAPreDefineValue.IBP;
                if (double.TryParse(cut.LowerTemperature, out lowervalue))
                {
                    tmpcut.LowerTemperature.SetValueInUnits(lowervalue, toTemperatureUnit);
                }
                else
                {
                    tmpcut.LowerTemperature.SetValueInUnits(VALVARIAPreDefineValue.IBP, fromTemperatureUnit);
                }
            }
            if (string.Equals("fbp", cut.UpperTemperature.ToLowerInvariant()))
            {
                tmpcut.UpperTemperature.SetValueInUnits(VALVARIAPreDefineValue.FBP, fromTemperatureUnit);
            }
            else
            {
                // The upper bound follows the same rule as the lower one, with FBP as the
                // fallback.
                double uppervalue = VALVARIAPreDefineValue.FBP;
                if (double.TryParse(cut.UpperTemperature, out uppervalue))
                {
                    tmpcut.UpperTemperature.SetValueInUnits(uppervalue, toTemperatureUnit);
                }
                else
                {
                    tmpcut.UpperTemperature.SetValueInUnits(VALVARIAPreDefineValue.FBP, fromTemperatureUnit);
                }

            }
        }

        /// <summary>
        /// Mirrors UpdateCurveData for the input tables: one DataSet per assay, one table per cut
        /// named with InputPrefixStr, reused and cleared when it already exists.
        /// </summary>
        private void UpdateInputData(List<IValvariaAssay> assaylist)
        {
            if (assaylist == null || assaylist.Count == 0)
            {
                return;
            }

            if (AssayDataSetDict == null)
            {
                AssayDataSetDict = new Dictionary<IValvariaAssay, DataSet>();
            }

            PlotProperty property = new PlotProperty();
            property.Property = Viscosity;

            foreach (IValvariaAssay assay in assaylist)
            {
                if (!AssayDataSetDict.ContainsKey(assay))
                {
                    AssayDataSetDict.Add(assay, new DataSet());
                }

                foreach (PlotCut cut in CutsList)
                {
                    //Input prefix tablename
                    string tableName = InputPrefixStr + cut.LowerTemperature + "_" + cut.UpperTemperature + cut.Unit;

                    #region input tablename
                    // Reuse keeps the same DataTable object inside the DataSet; a new one is
                    // filled first and then added.
                    if (AssayDataSetDict[assay].Tables != null && AssayDataSetDict[assay].Tables.Contains(tableName))
                    {
                        DataTable table = AssayDataSetDict[assay].Tables[tableName];
                        table.Clear();

                        FillInputDataForProperty(assay, cut, ref table);
                    }
                    else
                    {
                        DataTable table = new DataTable(tableName);
                        FillInputDataForProperty(assay, cut, ref table);
                        AssayDataSetDict[assay].Tables.Add(table);
                    }
                    #endregion
                }
            }
        }

        /// <summary>
        /// Fills one input table from the assay's measured raw data rather than from a recut,
        /// keeping only points that match the cut and lie inside TemperatureRange.
        /// </summary>
        private void FillInputDataForProperty(IValvariaAssay assay, PlotCut plotcut, ref DataTable Table)
        {
            if (assay == null || Table == null || plotcut == null)
            {
                return;
            }
            Table.Clear();

            // Columns are created only on the first fill, exactly as for the curve tables.
            if (Table.Columns != null && Table.Columns.Count == 0)
            {
                DataColumn column = new DataColumn(TEMPERATURE, typeof(double));
                Table.Columns.Add(column);
                column = new DataColumn(VALUE, typeof(double));
                Table.Columns.Add(column);
            }

            IValvariaUnitTable unitTable = Container.Resolve<IValvariaUnitTable>();
            IValvariaCase caseobj = Container.Resolve<IValvariaDocument>().GetCurrentCase();
            IValvariaUnitValue defaultUnit = caseobj.CurrentUnits.GetUnitValueForDimension("Temperature");
            IValvariaUnitValue toCUnit = unitTable.FindDimension("Temperature").FindValue("C");
            // Numeric range ends are converted from TemperatureRange.Unit to the case unit through
            // SI, while "IBP"/"FBP" read the assay's boiling points directly in the case unit.
            IValvariaUnitValue storeunit = unitTable.FindDimension("Temperature").FindValue(TemperatureRange.Unit);
            double startValueTemp, endValueTemp;
            if (!string.Equals("ibp", TemperatureRange.Min.ToString().ToLowerInvariant()))
            {
                startValueTemp = double.Parse(TemperatureRange.Min.ToString());
                startValueTemp = storeunit.ConvertToSI(startValueTemp);
                startValueTemp = defaultUnit.ConvertSIToThis(startValueTemp);
            }
            else
            {
                startValueTemp = assay.InitialBoilingPoint.GetValueInUnits(defaultUnit);
            }
            if (!string.Equals("fbp", TemperatureRange.Max.ToString().ToLowerInvariant()))
            {
                endValueTemp = double.Parse(TemperatureRange.Max.ToString());
                endValueTemp = storeunit.ConvertToSI(endValueTemp);
                endValueTemp = defaultUnit.ConvertSIToThis(endValueTemp);
            }
            else
            {
                endValueTemp = assay.FinalBoilingPoint.GetValueInUnits(defaultUnit);
            }

            // Crude-data assays stop here, after the table was cleared and given its columns, so
            // their input series stay empty.
            if (assay.AssayType == ValvariaAssayType.CrudeData) return;

            // Raw points come from the merged raw data, but for a back-blend assay the
            // heavy-stream raw data replaces that result.
            Dictionary<double, double> propertyTempDict = GetKVPForInputData(assay, assay.MergedRawData, plotcut);
            if (assay.IsBackBlend)
            {
                propertyTempDict = GetKVPForInputData(assay, assay.BackBlend.HeavyStreamRaw, plotcut);
            }
            double start = assay.InitialBoilingPoint.GetValueInUnits(defaultUnit);
            double end = assay.FinalBoilingPoint.GetValueInUnits(defaultUnit);

            // Keys are temperatures in the case unit and values are viscosities in ViscosityUnit,
            // as built by GetKVPForInputData.
            foreach (KeyValuePair<double, double> kvp in propertyTempDict)
            {
                double temp = kvp.Value;
                // Drops NaN, infinite, -32767 and zero values, and temperatures outside the range
                // with both ends included: for a range of 30 to 60, a point at 60 is kept and one
                // at 60.1 is dropped.
                if (!double.IsNaN(temp)
                    && !double.IsInfinity(temp)
                    && temp != -32767d
                    && temp != 0
                    && kvp.Key >= startValueTemp
                    && kvp.Key <= endValueTemp)
                {
                    DataRow dataRow = Table.NewRow();
                    dataRow[TEMPERATURE] = kvp.Key;
                    dataRow[VALUE] = temp;
                    Table.Rows.Add(dataRow);
                }
            }
        }

        /// <summary>
        /// Maps temperature to viscosity for every raw value of the Viscosity property in the cuts
        /// that IsCutEqual matches to plotcut. Temperatures come from each instance parameter in
        /// the case temperature unit.
        /// </summary>
        private Dictionary<double, double> GetKVPForInputData(IValvariaAssay assay, IValvariaPropertiesForCutsTable cuttable, PlotCut plotcut)
        {
            Dictionary<double, double> kvp = new Dictionary<double, double>();

            PlotProperty property = new PlotProperty();
            property.Property = Viscosity;
            property.Unit = ViscosityUnit;
            // Looks up ViscosityUnit for the property; when no unit value comes back, values are
            // read in their current units instead of being converted.
            IValvariaUnitValue unitvalue = GetPropertyUnit(property, ViscosityUnit);

            IValvariaUnitTable unitTable = Container.Resolve<IValvariaUnitTable>();
            IValvariaUnitValue defaultTemperature = Container.Resolve<IValvariaDocument>().GetCurrentCase().CurrentUnits.GetUnitValueForDimension("Temperature");
            try
            {
                // The dictionary is keyed by temperature, so a second value at an existing
                // temperature makes Add throw; the catch below then returns the pairs gathered so
                // far.
                foreach (IValvariaCutDescription cut in cuttable.Cuts.Cuts)
                {
                    if (IsCutEqual(assay, cut, plotcut))
                    {
                        foreach (KeyValuePair<IValvariaPropertyInstance, IValvariaPropertyValue> pro in cuttable.ValuesForCut(cut))
                        {
                            // Only instances of the chosen property with a real value are used;
                            // other properties in the same raw cut are passed over.
                            if (pro.Value != null && pro.Value.VType != ValvariaValueType.NotAvailable && string.Equals(property.Property, pro.Key.Property.Name))
                            {
                                if (unitvalue == null)
                                {
                                    // No unit value found for the property: use the value in its current units.
                                    double customValue = pro.Value.ValueInCurrentUnits;
                                    double customTemp = pro.Key.Parameter.GetValueInUnits(defaultTemperature);

                                    kvp.Add(customTemp, customValue);
                                    continue;
                                }

                                double propertyvalue = pro.Value.GetValueInUnits(unitvalue);
                                // The same checks as the curve data apply, except that zero and
                                // negative values pass here; FillInputDataForProperty drops zero
                                // afterwards.
                                if (!double.IsInfinity(propertyvalue) && !double.IsNaN(propertyvalue) && propertyvalue != -32767d)
                                {

                                    double tempvalue = pro.Key.Parameter.GetValueInUnits(defaultTemperature);
                                    kvp.Add(tempvalue, propertyvalue);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            return kvp;
        }

        /// <summary>
        /// Decides whether a raw cut and a plot cut cover the same span. Both are expressed in the
        /// case temperature unit and clamped to the assay's IBP and FBP, then each end must differ
        /// by less than VALVARIAPreDefineValue.TenTimesTOL.
        /// </summary>
        private bool IsCutEqual(IValvariaAssay assay,IValvariaCutDescription cutdesc, PlotCut plotcut)
        {
            IValvariaUnitTable unitTable = Container.Resolve<IValvariaUnitTable>();
            IValvariaCase caseobj = Container.Resolve<IValvariaDocument>().GetCurrentCase();

            IValvariaUnitValue casetoUnit = unitTable.FindDimension("Temperature").FindValue(plotcut.Unit);
            IValvariaUnitValue tDefaultUnit = caseobj.CurrentUnits.GetUnitValueForDimension("Temperature");

            double assay_ibp = assay.InitialBoilingPoint.GetValueInUnits(tDefaultUnit);
            double assay_fbp = assay.FinalBoilingPoint.GetValueInUnits(tDefaultUnit);

            double lowercutvalue = cutdesc.LowerTemperature.GetValueInUnits(tDefaultUnit);
            double uppercutvalue = cutdesc.UpperTemperature.GetValueInUnits(tDefaultUnit);

            // The clamping lets a raw cut stored wider than the assay's boiling range still match
            // a plot cut of "IBP" to "FBP": both ends then equal the assay's IBP and FBP.
            if (lowercutvalue < assay_ibp)
            {
                lowercutvalue = assay_ibp;
            }
            if (uppercutvalue > assay_fbp)
            {
                uppercutvalue = assay_fbp;
            }

            // A plot bound that is neither "ibp" nor a number stays 0, since TryParse writes 0 on
            // failure, and is compared as 0.
            double casetempcutStart = 0;
            if (string.Equals(plotcut.LowerTemperature.ToLowerInvariant(), "ibp"))
            {
                casetempcutStart = assay_ibp;
            }
            else if (double.TryParse(plotcut.LowerTemperature, out casetempcutStart))
            {
                // A numeric plot bound is in plotcut.Unit and is converted through SI into the
                // case unit before clamping.
                double casetempcutStartSI = casetoUnit.ConvertToSI(casetempcutStart);
                casetempcutStart = tDefaultUnit.ConvertSIToThis(casetempcutStartSI);
                if (casetempcutStart < assay_ibp)
                {
                    casetempcutStart = assay_ibp;
                }
            }

            double casetempcutEnd = 0;
            if (string.Equals(plotcut.UpperTemperature.ToLowerInvariant(), "fbp"))
            {
                casetempcutEnd = assay_fbp;
            }
            else if (double.TryParse(plotcut.UpperTemperature, out casetempcutEnd))
            {
                double casetempcutEndSI = casetoUnit.ConvertToSI(casetempcutEnd);
                casetempcutEnd = tDefaultUnit.ConvertSIToThis(casetempcutEndSI);
                if (casetempcutEnd > assay_fbp)
                {
                    casetempcutEnd = assay_fbp;
                }
            }

            // Either end outside the tolerance rejects the cut.
            if (Math.Abs(lowercutvalue - casetempcutStart) >= VALVARIAPreDefineValue.TenTimesTOL
                || Math.Abs(uppercutvalue - casetempcutEnd) >= VALVARIAPreDefineValue.TenTimesTOL)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// True when both bounds, read in C, lie within VALVARIAPreDefineValue.TOL of the
        /// predefined IBP and FBP values.
        /// </summary>
        private bool IsWholeCrudeCut(IValvariaCutDescription cut)
        {
            IValvariaUnitTable unitTable = Container.Resolve<IValvariaUnitTable>();
            IValvariaUnitValue tDefaultUnit = unitTable.FindDimension("Temperature").FindValue("C");

            bool ret = false;
            if (Math.Abs(cut.LowerTemperature.GetValueInUnits(tDefaultUnit) - VALVARIAPreDefineValue.IBP) < VALVARIAPreDefineValue.TOL
                && Math.Abs(cut.UpperTemperature.GetValueInUnits(tDefaultUnit) - VALVARIAPreDefineValue.FBP) < VALVARIAPreDefineValue.TOL)
            {
                return true;
            }

            return ret;
        }

        /// <summary>
        /// Writes the X title from the case temperature unit, refreshes the Y title and axis
        /// ranges, and records the unit name last so the next unit-change check compares against
        /// the unit now shown.
        /// </summary>
        private void SetAxisTitleForTemperatureUnitChange()
        {
            var XAxis = plotgraph.Axes.GetAxis(PlotAxisID.Top);
            IValvariaCase caseobj = Container.Resolve<IValvariaDocument>().GetCurrentCase();
            IValvariaUnitValue defaultUnit = caseobj.CurrentUnits.GetUnitValueForDimension("Temperature");

            // The title is the resource temperature text followed by the unit name in brackets.
            XAxis.Title = VALVARIAPlotResource.TemperatureString + "(" + defaultUnit.Name + ")";

            SetYAxisTitle();

            PlotRefresh();

            UpdateAxesScaling();

            CurrentTemperatureString = defaultUnit.Name;
        }

        /// <summary>
        /// The Y title uses the same format as in ViscosityOrUnitOnChange: property name, then unit
        /// in brackets.
        /// </summary>
        private void SetYAxisTitle()
        {
            plotgraph.Axes.GetAxis(PlotAxisID.LeftWithIsoZones).Title = Viscosity + "(" + ViscosityUnit + ")";
        }

        /// <summary>
        /// Applies the chosen display style to the curve series only; input series keep their
        /// circles. Index 0 draws line and circles, 1 a line without symbols, 2 circles only, and
        /// any other index leaves the series unchanged. Every selected assay and cut must have a
        /// curve series, or the indexer throws.
        /// </summary>
        protected override void CurveDisplayTypeSelectedIndexOnChange(int index)
        {
            foreach (IValvariaAssay assay in SelectedAssays)
            {
                foreach (PlotCut cut in CutsList)
                {
                    IDataSeries series = AssayCurveDataSeriesDict[assay][cut];
                    var dataSource = series.DataSource as IPlotDataStore;
                    // Line
                    if (index == 0)
                    {
                        series.LineStyle = LineStyle.Solid;
                        series.SymbolStyle = SymbolStyle.Circle;
                        // The per-point HideSymbol flag is set to agree with the series symbol
                        // style chosen above.
                        dataSource.ToList().ForEach(p => p.HideSymbol = false);
                    }
                    // Curve
                    if (index == 1)
                    {
                        series.LineStyle = LineStyle.Solid;
                        series.SymbolStyle = SymbolStyle.None;
                        dataSource.ToList().ForEach(p => p.HideSymbol = true);
                    }
                    // Point
                    if (index == 2)
                    {
                        series.LineStyle = LineStyle.None;
                        series.SymbolStyle = SymbolStyle.Circle;
                        dataSource.ToList().ForEach(p => p.HideSymbol = false);
                    }
                }

            }

            // A single refresh after all series are restyled.
            PlotRefresh();
        }

        /// <summary>
        /// Applies ShowCurve and ShowInputData to every series of the selected assays without
        /// touching their data, so turning a setting back on shows the points again at once.
        /// </summary>
        private void UpdateShowPlotDataseries()
        {
            foreach (IValvariaAssay assay in SelectedAssays)
            {
                foreach (PlotCut cut in CutsList)
                {

                    IDataSeries series = FindDataSeriesInDict(assay, cut, 0);
                    if (series != null)
                    {
                        series.Visible = ShowCurve;
                        // A curve is flagged as lacking when hidden, when it has no data source,
                        // or when it holds fewer than two points.
                        OnDataPointsLack(!ShowCurve || series.DataSource == null || series.DataSource.Count < 2, series);
                    }

                    series = FindDataSeriesInDict(assay, cut, 1);
                    if (series != null)
                    {
                        // Input points show only when the assay allows input data and
                        // ShowInputData is on; an input series is flagged when hidden or when
                        // empty.
                        series.Visible = IsAssayInputDataVisible(assay) && ShowInputData;
                        OnDataPointsLack(!IsAssayInputDataVisible(assay) || !ShowInputData || series.DataSource == null || series.DataSource.Count == 0, series);
                    }
                }
            }

            PlotRefresh();
            UpdateAxesScaling();

            // IsShowInputEnable depends on the selected assays, so its change notification is
            // raised here as well.
            OnPropertyChanged("IsShowInputEnable");
        }

        /// <summary>
        /// Returns the curve series for type 0 and the input series for type 1. Any missing
        /// dictionary, assay or cut, and any other type, gives null instead of an exception.
        /// </summary>
        private IDataSeries FindDataSeriesInDict(IValvariaAssay assay, PlotCut key, int type)
        {
            if (type == 0)
            {
                if (AssayCurveDataSeriesDict.Count == 0)
                    return null;
                if (!AssayCurveDataSeriesDict.ContainsKey(assay))
                    return null;
                if (!AssayCurveDataSeriesDict[assay].ContainsKey(key))
                    return null;
                return AssayCurveDataSeriesDict[assay][key];
            }
            else if (1 == type)
            {
                if (AssayInputDataSeriesDict.Count == 0)
                    return null;
                if (!AssayInputDataSeriesDict.ContainsKey(assay))
                    return null;
                if (!AssayInputDataSeriesDict[assay].ContainsKey(key))
                    return null;

                return AssayInputDataSeriesDict[assay][key];
            }
            return null;
        }

        /// <summary>
        /// Resets both axes to normal scaling and copies their current data ranges into xmin, xmax,
        /// ymin and ymax as formatted text.
        /// </summary>
        private void UpdateAxesScaling()
        {
            #region Update axes scale
            IGraphAxis XAxis = plotgraph.Axes.GetAxis(PlotAxisID.Top);

            XAxis.Scaling = PlotAxisScaling.Normal;

            IGraphAxis YAxis = plotgraph.Axes.GetAxis(PlotAxisID.LeftWithIsoZones);

            YAxis.Scaling = PlotAxisScaling.Normal;


            // The refresh comes first so that the data ranges read below belong to the series as
            // they now stand.
            this.PlotRefresh();
            //Get X Axis min and max value
            if (XAxis.DataRange.Minimum.Valid)
            {
                // The X and Y ranges are each copied only when their minimum is valid; otherwise
                // the earlier text values are kept.
                xmin = VALVARIAPlotAxisScaleViewModel.FormatDouble(XAxis.DataRange.Minimum.Value);
                xmax = VALVARIAPlotAxisScaleViewModel.FormatDouble(XAxis.DataRange.Maximum.Value);
            }


            //Get Y Axis min and max value
            if (YAxis.DataRange.Minimum.Valid)
            {
                // The Y range uses the positive-digits formatter, matching the logarithmic Y axis.
                ymin = VALVARIAPlotAxisScaleViewModel.FormatDoublePositiveDigs(YAxis.DataRange.Minimum.Value);
                ymax = VALVARIAPlotAxisScaleViewModel.FormatDoublePositiveDigs(YAxis.DataRange.Maximum.Value);
            }
            #endregion
        }
        #endregion

        /// <summary>
        /// Rebuilds every table and series for the given assays and makes them the selection. The
        /// cut and range commands and SetPlotSetting call it with SelectedAssays itself after they
        /// change CutsList or TemperatureRange.
        /// </summary>
        public override void UpdateSelectedAssays(List<IValvariaAssay> assays)
        {
            Cursor previousCursor = Mouse.OverrideCursor;
            Mouse.OverrideCursor = Cursors.Wait;
            try
            {
                base.UpdateSelectedAssays(assays);
                // Clearing the collection first removes the series of assays that are no longer
                // selected.
                DataSeriesCollection.Clear();

                PrepareDataForAssays(assays);
                AddOrRefreshDataSeriesForAssays(assays);
                AddRealDataToGraphForAssays(assays);

                // SelectedAssays is set only after the series are built, because the visibility
                // and style steps below walk SelectedAssays and index both dictionaries by its
                // assays.
                SelectedAssays = assays;
                UpdateShowPlotDataseries();

                CurveDisplayTypeSelectedIndexOnChange(CurveDisplayTypeSelectedIndex);

                // This also records the current temperature unit name, so a later unit-change
                // check starts from the unit now on the axis.
                SetAxisTitleForTemperatureUnitChange();
                SetYAxisTitle();
                PlotRefresh();
                UpdateAxesScaling();
            }
            catch (Exception){}
            finally
            {
                Mouse.OverrideCursor = previousCursor;
            }
        }

        /// <summary>
        /// Converts every cut's numeric bounds, and then the temperature range, into the case's
        /// current temperature unit and writes them back as text in the current culture. For a cut
        /// from 30 to 60 in C with the case unit in C the bounds stay "30" and "60"; "ibp"/"fbp" in
        /// any case become "IBP"/"FBP".
        /// </summary>
        protected void SetDefaultUnit()
        {
            IValvariaUnitTable unitTable = Container.Resolve<IValvariaUnitTable>();
            IValvariaCase caseobj = Container.Resolve<IValvariaDocument>().GetCurrentCase();
            string cutTempUnit = CutsList.First().Unit;
            // The unit of the first cut is the source unit for every conversion below, for the
            // cuts and for the temperature range.
            IValvariaUnitValue cunit = unitTable.FindDimension("Temperature").FindValue(cutTempUnit);
            IValvariaUnitValue tocunit = unitTable.FindDimension("Temperature").FindValue("C");
            IValvariaUnitValue defaultunit = caseobj.CurrentUnits.GetUnitValueForDimension("Temperature");

            foreach (PlotCut cut in CutsList)
            {
                double _tempValue = 0, tempValue = 0;
                // double.Parse throws on a bound that is neither a number nor "ibp"/"fbp".
                if (!string.Equals("ibp", cut.LowerTemperature.ToString().ToLowerInvariant()))
                {
                    _tempValue = double.Parse(cut.LowerTemperature.ToString());
                    double SI = cunit.ConvertToSI(_tempValue);
                    _tempValue = defaultunit.ConvertSIToThis(SI);
                }
                if (!string.Equals("fbp", cut.UpperTemperature.ToString().ToLowerInvariant()))
                {
                    tempValue = double.Parse(cut.UpperTemperature.ToString());
                    double SI = cunit.ConvertToSI(tempValue);
                    tempValue = defaultunit.ConvertSIToThis(SI);
                }
                if (string.Equals("ibp", cut.LowerTemperature.ToString().ToLowerInvariant()))
                {
                    cut.LowerTemperature = "IBP";
                }
                else
                {
                    cut.LowerTemperature = _tempValue.ToString();
                }
                if (string.Equals("fbp", cut.UpperTemperature.ToString().ToLowerInvariant()))
                {
                    cut.UpperTemperature = "FBP";
                }
                else
                {
                    cut.UpperTemperature = tempValue.ToString();
                }
                // After this each cut is labelled with the case unit, which the table names and
                // IsCutEqual then use.
                cut.Unit = defaultunit.Name;
            }

            // Wraps the temperature range in a PlotCut to apply the same conversion, then copies
            // the results back into the existing TemperatureRange object.
            PlotCut DefaultPlotCut = new PlotCut();
            DefaultPlotCut.Unit = TemperatureRange.Unit;
            DefaultPlotCut.Name = TemperatureRange.Name;
            DefaultPlotCut.LowerTemperature = TemperatureRange.Min;
            DefaultPlotCut.UpperTemperature = TemperatureRange.Max;
            double mintemp = 0, maxtemp = 0;
            if (!string.Equals("ibp", DefaultPlotCut.LowerTemperature.ToString().ToLowerInvariant()))
            {
                mintemp = double.Parse(DefaultPlotCut.LowerTemperature.ToString());
                double SI = cunit.ConvertToSI(mintemp);
                mintemp = defaultunit.ConvertSIToThis(SI);
            }
            if (!string.Equals("fbp", DefaultPlotCut.UpperTemperature.ToString().ToLowerInvariant()))
            {
                maxtemp = double.Parse(DefaultPlotCut.UpperTemperature.ToString());
                double SI = cunit.ConvertToSI(maxtemp);
                maxtemp = defaultunit.ConvertSIToThis(SI);
            }
            if (string.Equals("ibp", DefaultPlotCut.LowerTemperature.ToString().ToLowerInvariant()))
            {
                DefaultPlotCut.LowerTemperature = "IBP";
            }
            else
            {
                DefaultPlotCut.LowerTemperature = mintemp.ToString();
            }
            if (string.Equals("fbp", DefaultPlotCut.UpperTemperature.ToString().ToLowerInvariant()))
            {
                DefaultPlotCut.UpperTemperature = "FBP";
            }
            else
            {
                DefaultPlotCut.UpperTemperature = maxtemp.ToString();
            }
            DefaultPlotCut.Unit = defaultunit.Name;

            TemperatureRange.Unit = DefaultPlotCut.Unit;
            TemperatureRange.Name = DefaultPlotCut.Name;
            TemperatureRange.Min = DefaultPlotCut.LowerTemperature;
            TemperatureRange.Max = DefaultPlotCut.UpperTemperature;
        }

        #region PropertyList and UnitList...

        /// <summary>
        /// The setter raises no change notification and starts no rebuild; callers run
        /// UpdateSelectedAssays after assigning it.
        /// </summary>
        public PlotTemperatureRange TemperatureRange
        {
            get
            {
                return _temperatureRange;

            }
            set
            {
                _temperatureRange = value;
            }
        }

        /// <summary>
        /// Like TemperatureRange, assigning this list starts no rebuild by itself.
        /// </summary>
        public List<PlotCut> CutsList
        {
            get
            {
                return _CutsList;
            }
            set
            {
                _CutsList = value;
            }
        }
        public List<string> ViscosityNameList
        {
            get
            {
                return _ViscosityNameList;
            }
            set
            {
                _ViscosityNameList = value;
                this.OnPropertyChanged("ViscosityNameList");
            }
        }

        /// <summary>
        /// The setter only raises PropertyChanged; ViscosityOrUnitOnChange must run to rebuild the
        /// plot for the new property.
        /// </summary>
        public string Viscosity
        {
            get
            {
                return _Viscosity;
            }
            set
            {
                _Viscosity = value;
                this.OnPropertyChanged("Viscosity");
            }
        }

        public List<string> ViscosityUnitNameList
        {
            get
            {
                return _ViscosityUnitNameList;
            }
            set
            {
                _ViscosityUnitNameList = value;
                this.OnPropertyChanged("ViscosityUnitNameList");
            }
        }

        /// <summary>
        /// Changing the unit alone also needs ViscosityOrUnitOnChange, since the tables hold values
        /// read in the previous unit.
        /// </summary>
        public string ViscosityUnit
        {
            get
            {
                return _ViscosityUnit;
            }
            set
            {
                _ViscosityUnit = value;
                this.OnPropertyChanged("ViscosityUnit");
            }
        }

        /// <summary>
        /// Looks up a series colour by assay uuid, series kind and key through
        /// GetProperColor4DataSeries.
        /// </summary>
        public Color ProperColor(Guid uuid, DataSeriesType dst, string para)
        {
            return GetProperColor4DataSeries(uuid, dst, para);
        }
        #endregion

        /// <summary>
        /// Enabled only while both the stored flag is set and the current selection allows input
        /// data.
        /// </summary>
        public bool IsShowInputEnable
        {
            get
            {
                return _IsShowInputEnable && IsAllowInputDataForAssays(SelectedAssays);
            }
            set
            {
                _IsShowInputEnable = value;
                this.OnPropertyChanged("IsShowInputEnable");
            }
        }

        /// <summary>
        /// Unlike the viscosity setters, this applies at once by calling UpdateShowPlotDataseries,
        /// which only changes visibility.
        /// </summary>
        public bool ShowInputData
        {
            get
            {
                return _ShowInputData;
            }
            set
            {
                _ShowInputData = value;
                OnPropertyChanged("ShowInputData");
                UpdateShowPlotDataseries();
            }
        }

        /// <summary>
        /// Applies at once through UpdateShowPlotDataseries, like ShowInputData.
        /// </summary>
        public bool ShowCurve
        {
            get
            {
                return _ShowCurve;
            }
            set
            {
                _ShowCurve = value;
                OnPropertyChanged("ShowCurve");
                UpdateShowPlotDataseries();
            }
        }


        /// <summary>
        /// Store the assay modification state since OnAssayChanged event handler parameters may contain several assays.
        /// </summary>
        public Dictionary<Guid, VALVARIAAssayChangedType> AssayChangeTypeDictionary
        {
            get
            {
                return _AssayChangeTypeDictionary;
            }
            set
            {
                _AssayChangeTypeDictionary = value;
            }
        }

        /// <summary>
        /// Assigning a new dictionary raises a change notification; UpdateCurveData and
        /// UpdateInputData also recreate it when it is null.
        /// </summary>
        public Dictionary<IValvariaAssay, DataSet> AssayDataSetDict
        {
            get
            {
                return _AssayDataSetDict;
            }
            set
            {
                _AssayDataSetDict = value;
                this.OnPropertyChanged("AssayDataSetDict");
            }
        }

        #region Command

        public ICommand AddCutsCommand { get; private set; }
        /// <summary>
        /// The dialog works on clones of the cuts, so cancelling leaves CutsList untouched; only
        /// when the dialog reports an update are the new cuts taken and everything rebuilt.
        /// </summary>
        private void ExecuteAddCutsCommand(object args)
        {
            List<PlotCut> addCutsList = new List<PlotCut>();
            CutsList.ForEach(c => addCutsList.Add(c.Clone()));

            VALVARIAAddCutsVM vm = new VALVARIAAddCutsVM(this, addCutsList);

            VALVARIAAddCutsGeneralDialog window = new VALVARIAAddCutsGeneralDialog(vm);
            window.Owner = Container.Resolve<IShellApplication>().ActiveWindow as Window;
            window.ShowDialog();

            if (vm.IsCutsUpdated)
            {
                CutsList = vm.CutsList;
                UpdateSelectedAssays(SelectedAssays);
            }
        }

        /// <summary>
        /// Enabled only once the graph has series, that is after InitPlotGraph has built them.
        /// </summary>
        private bool CanExecuteAddCutsCommand(object args)
        {
            if (this.DataSeriesCollection == null || this.DataSeriesCollection.Count == 0)
            {
                return false;
            }
            return true;
        }


        public ICommand ModifyTemperatureCommand { get; private set; }
        /// <summary>
        /// The dialog receives the current TemperatureRange object; when it reports an update its
        /// range replaces this one and the plot is rebuilt.
        /// </summary>
        private void ExecuteModifyTemperatureCommand(object args)
        {
            VALVARIATempRangeVM vm = new VALVARIATempRangeVM(this, TemperatureRange);

            VALVARIATempRangeDialog window = new VALVARIATempRangeDialog(vm);
            window.Owner = Container.Resolve<IShellApplication>().ActiveWindow as Window;
            window.ShowDialog();

            if (vm.IsTempRangeUpdated)
            {

                TemperatureRange = vm.TemperatureRange;
                UpdateSelectedAssays(SelectedAssays);
            }
        }

        /// <summary>
        /// Changing the range needs at least one selected assay to recut.
        /// </summary>
        private bool CanExecuteModifyTemperatureCommand(object args)
        {
            if (SelectedAssays == null || SelectedAssays.Count == 0)
            {
                return false;
            }
            return true;
        }
        #endregion

        #region Event handler from model to view model
        /// <summary>
        /// This method will remove all the curves for this assay
        /// </summary>
        private void RemoveDataSeriesForAssay(IValvariaAssay assay)
        {

            // Takes the assay's series out of the graph collection but leaves the dictionary
            // entries; a later rebuild of the assay replaces them.
            if (AssayCurveDataSeriesDict.ContainsKey(assay))
            {
                foreach (var kvp in AssayCurveDataSeriesDict[assay])
                {
                    if (DataSeriesCollection.Contains(kvp.Value))
                    {
                        DataSeriesCollection.Remove(kvp.Value);
                    }
                }
            }
            if (AssayCurveDataSeriesDict.ContainsKey(assay))
            {
                foreach (var kvp in AssayInputDataSeriesDict[assay])
                {
                    if (DataSeriesCollection.Contains(kvp.Value))
                    {
                        DataSeriesCollection.Remove(kvp.Value);
                    }
                }
            }

            PlotRefresh();
            UpdateAxesScaling();
        }

        /// <summary>
        /// Relabels the existing curve and input series with the assay's current Name; the data and
        /// colours stay as they are.
        /// </summary>
        private void RenameDataSeriesForAssay(IValvariaAssay assay)
        {
            foreach (PlotCut cut in CutsList)
            {
                #region modify label for assay
                if (AssayCurveDataSeriesDict.ContainsKey(assay))
                {
                    if (AssayInputDataSeriesDict[assay].ContainsKey(cut))
                    {
                        IDataSeries series = AssayCurveDataSeriesDict[assay][cut];
                        if (series != null)
                        {
                            IPlotDataStore dataSource = series.DataSource as IPlotDataStore;

                            string legendStr = assay.Name + "-" + compositeDataSeriesLable(cut);
                            series.Label = legendStr;
                            // The lacking-data flags are set again using the same thresholds as
                            // AddRealDataToGraphForAssays.
                            OnDataPointsLack((dataSource.Count < 2), series);
                        }
                    }
                    if (AssayInputDataSeriesDict.ContainsKey(assay))
                    {
                        if (AssayInputDataSeriesDict[assay].ContainsKey(cut))
                        {
                            IDataSeries series = AssayInputDataSeriesDict[assay][cut];
                            if (series != null)
                            {
                                IPlotDataStore dataSource = series.DataSource as IPlotDataStore;

                                string legendStr = assay.Name + "-" + compositeDataSeriesLable(cut) + InputDataString;
                                series.Label = legendStr;
                                OnDataPointsLack((dataSource.Count == 0), series);
                            }
                        }
                    }
                }
                #endregion modify label for assay
            }

            PlotRefresh();
        }

        /// <summary>
        /// Rebuilds one assay's series in place, without clearing the other assays' series: its old
        /// series are removed first, then its tables, series and points are rebuilt.
        /// </summary>
        private void UpdateDataSeriesForAssay(IValvariaAssay assay)
        {
            List<IValvariaAssay> list = new List<IValvariaAssay>() { assay };
            RemoveDataSeriesForAssay(assay);
            PrepareDataForAssays(list);
            AddOrRefreshDataSeriesForAssays(list);
            AddRealDataToGraphForAssays(list);

            UpdateShowPlotDataseries();

            CurveDisplayTypeSelectedIndexOnChange(CurveDisplayTypeSelectedIndex);

            PlotRefresh();
            UpdateAxesScaling();
        }

        /// <summary>
        /// A change of case temperature unit changes every stored temperature, so all tables and
        /// series are rebuilt and the X title is rewritten.
        /// </summary>
        private void RefreshDataSeriesForGlobeTemperatureUnitChange()
        {
            DataSeriesCollection.Clear();
            PrepareDataForAssays(SelectedAssays);
            AddOrRefreshDataSeriesForAssays(SelectedAssays);
            AddRealDataToGraphForAssays(SelectedAssays);

            UpdateShowPlotDataseries();
            SetAxisTitleForTemperatureUnitChange();

            CurveDisplayTypeSelectedIndexOnChange(CurveDisplayTypeSelectedIndex);

            PlotRefresh();
            UpdateAxesScaling();
        }

        /// <summary>
        /// Reacts only when the plot control is loaded and there is a pending change; otherwise
        /// plotctrl_Loaded replays it through ForceUpdateForLiveChange.
        /// </summary>
        protected override void VALVARIAGlobalUnitSetChangedEventHandler(VALVARIAGlobalUnitSetChangedEventArgs args)
        {
            base.VALVARIAGlobalUnitSetChangedEventHandler(args);
            if (plotctrl.IsLoaded && IsDirty)
            {
                ForceUpdateForLiveChange();
            }

        }
        /// <summary>
        /// Records, per selected assay, the strongest pending change kind from an event that can
        /// name several assays; changes to assays outside the selection are ignored.
        /// </summary>
        protected override void VALVARIAAssayChangeEventHandler(VALVARIAAssayChangeEventArgs args)
        {
            base.VALVARIAAssayChangeEventHandler(args);

            // Keeps only the event ids that belong to an assay in the current selection.
            List<Guid> isInListAssay = new List<Guid>();
            args.AssaysID.ForEach(id =>
            {
                if (SelectedAssays.Where(assay => assay.uuid == id).Count() > 0)
                {
                    isInListAssay.Add(id);
                }
            });

            if (isInListAssay.Count == 0)
                return;

            // Both flags are set for any change to a selected assay, including Hidden and Visible,
            // which record no change kind.
            IsDirty = true;
            IsSelectedAssayChanged = true;
            foreach (var id in isInListAssay)
            {
                switch (args.ChangedType)
                {
                    // Renamed is recorded only when the assay has no entry yet; an existing
                    // Deleted, CopiedAndDeleted or Characterization entry already leads to a
                    // fuller update.
                    case VALVARIAAssayChangedType.Renamed:
                        {
                            if (!AssayChangeTypeDictionary.ContainsKey(id)
                                || AssayChangeTypeDictionary[id] != VALVARIAAssayChangedType.Renamed)
                            {
                                if (!AssayChangeTypeDictionary.ContainsKey(id)
                                    || AssayChangeTypeDictionary[id] != VALVARIAAssayChangedType.Deleted)
                                {
                                    if (!AssayChangeTypeDictionary.ContainsKey(id)
                                    || AssayChangeTypeDictionary[id] != VALVARIAAssayChangedType.CopiedAndDeleted)
                                    {
                                        if (!AssayChangeTypeDictionary.ContainsKey(id)
                                            || AssayChangeTypeDictionary[id] != VALVARIAAssayChangedType.Characterization)
                                        {
                                            AssayChangeTypeDictionary.Add(id, VALVARIAAssayChangedType.Renamed);
                                        }

                                    }
                                }
                            }

                            break;
                        }
                    // Characterization replaces Renamed or CopiedAndDeleted, but never Deleted.
                    // Example: Renamed then Characterization leaves Characterization, while
                    // Characterization then Renamed also leaves Characterization.
                    case VALVARIAAssayChangedType.Characterization:
                        {
                            if (!AssayChangeTypeDictionary.ContainsKey(id)
                                || AssayChangeTypeDictionary[id] != VALVARIAAssayChangedType.Characterization)
                            {
                                if (!AssayChangeTypeDictionary.ContainsKey(id)
                                    || AssayChangeTypeDictionary[id] != VALVARIAAssayChangedType.Deleted)
                                {
                                    if (AssayChangeTypeDictionary.ContainsKey(id)
                                        && AssayChangeTypeDictionary[id] == VALVARIAAssayChangedType.Renamed)
                                    {
                                        AssayChangeTypeDictionary[id] = VALVARIAAssayChangedType.Characterization;
                                    }
                                    else if (AssayChangeTypeDictionary.ContainsKey(id)
                                        && AssayChangeTypeDictionary[id] == VALVARIAAssayChangedType.CopiedAndDeleted)
                                    {
                                        AssayChangeTypeDictionary[id] = VALVARIAAssayChangedType.Characterization;
                                    }
                                    else
                                    {
                                        AssayChangeTypeDictionary.Add(id, VALVARIAAssayChangedType.Characterization);
                                    }
                                }
                            }
                            break;
                        }
                    // CopiedAndDeleted replaces Renamed or Characterization but never Deleted, so
                    // between it and Characterization the later event wins.
                    case VALVARIAAssayChangedType.CopiedAndDeleted:
                        {
                            if (!AssayChangeTypeDictionary.ContainsKey(id)
                                || AssayChangeTypeDictionary[id] != VALVARIAAssayChangedType.CopiedAndDeleted)
                            {
                                if (!AssayChangeTypeDictionary.ContainsKey(id)
                                    || AssayChangeTypeDictionary[id] != VALVARIAAssayChangedType.Deleted)
                                {
                                    if (AssayChangeTypeDictionary.ContainsKey(id)
                                        && AssayChangeTypeDictionary[id] == VALVARIAAssayChangedType.Characterization)
                                    {
                                        AssayChangeTypeDictionary[id] = VALVARIAAssayChangedType.CopiedAndDeleted;
                                    }
                                    else if (AssayChangeTypeDictionary.ContainsKey(id)
                                        && AssayChangeTypeDictionary[id] == VALVARIAAssayChangedType.Renamed)
                                    {
                                        AssayChangeTypeDictionary[id] = VALVARIAAssayChangedType.CopiedAndDeleted;
                                    }
                                    else
                                    {
                                        AssayChangeTypeDictionary.Add(id, VALVARIAAssayChangedType.CopiedAndDeleted);
                                    }
                                }
                            }
                            break;
                        }
                    // Deleted overrides whatever was recorded before.
                    case VALVARIAAssayChangedType.Deleted:
                        {
                            if (AssayChangeTypeDictionary.ContainsKey(id))
                            {
                                AssayChangeTypeDictionary[id] = VALVARIAAssayChangedType.Deleted;
                            }
                            else
                            {
                                AssayChangeTypeDictionary.Add(id, VALVARIAAssayChangedType.Deleted);
                            }
                            break;
                        }
                    // Hidden and Visible events record nothing, but the dirty flags set above
                    // still lead to an update check.
                    case VALVARIAAssayChangedType.Hidden:
                        {
                            break;
                        }
                    case VALVARIAAssayChangedType.Visible:
                        {
                            break;
                        }
                    default:
                        break;
                }
            }
            if (plotctrl.IsLoaded && IsDirty)
            {
                ForceUpdateForLiveChange();
            }

        }

        /// <summary>
        /// Reports a unit change when the case temperature unit name differs, by an exact
        /// comparison, from the name recorded at the last X-title update.
        /// </summary>
        private bool DetermineTheGlobeTemperatureUnitChange()
        {
            var document = Container.Resolve<IValvariaDocument>();
            var caseobj = document.GetCurrentCase();

            bool ret = false;
            IValvariaUnitValue defaultUnit = caseobj.CurrentUnits.GetUnitValueForDimension("Temperature");
            if (!string.Equals(CurrentTemperatureString, defaultUnit.Name))
            {
                ret = true;
            }

            return ret;
        }

        /// <summary>
        /// Pending changes that arrived while the control was not loaded are applied here.
        /// </summary>
        protected override void plotctrl_Loaded(object sender, RoutedEventArgs e)
        {
            base.plotctrl_Loaded(sender, e);
            ForceUpdateForLiveChange();
            LegendPosition = GraphElementPosition.BottomLeftOutside;
            LegendPosition = GraphElementPosition.BottomLeftOutsideBottom;
        }

        // According to the change type, check if it is needed to update plotting
        private void ForceUpdateForLiveChange()
        {
            // Nothing is pending unless IsDirty is set.
            if (!IsDirty) return;

            IsGlobeUnitChanged = DetermineTheGlobeTemperatureUnitChange();

            // Dirty with no unit change and no assay change, for example after an unrelated
            // unit-set event, only clears the flag.
            if (IsDirty && !IsGlobeUnitChanged && !IsSelectedAssayChanged)
            {
                IsDirty = false;
                return;
            }
            // Assay changes without a unit change: deleted assays go first, then renamed assays
            // are relabelled, then characterized assays are fully rebuilt, and the merged change
            // kinds are cleared at the end.
            if (IsSelectedAssayChanged && !IsGlobeUnitChanged)
            {
                IsSelectedAssayChanged = false;
                IsDirty = false;

                // The deleted assays are gathered before removal so that SelectedAssays is not
                // changed while it is being enumerated.
                List<IValvariaAssay> deletedAssays = new List<IValvariaAssay>();
                SelectedAssays.ForEach(assay =>
                {
                    if (AssayChangeTypeDictionary.ContainsKey(assay.uuid))
                    {
                        if (AssayChangeTypeDictionary[assay.uuid] == VALVARIAAssayChangedType.Deleted
                            || AssayChangeTypeDictionary[assay.uuid] == VALVARIAAssayChangedType.CopiedAndDeleted)
                        {
                            deletedAssays.Add(assay);
                        }
                    }
                });
                if (deletedAssays.Count > 0)
                {
                    deletedAssays.ForEach(assay =>
                    {
                        RemoveDataSeriesForAssay(assay);
                        SelectedAssays.Remove(assay);
                    });
                }

                // Renamed assays only need new legends.
                List<IValvariaAssay> renamedAssays = new List<IValvariaAssay>();
                SelectedAssays.ForEach(assay =>
                {
                    if (AssayChangeTypeDictionary.ContainsKey(assay.uuid)
                            && AssayChangeTypeDictionary[assay.uuid] == VALVARIAAssayChangedType.Renamed)
                    {
                        renamedAssays.Add(assay);
                    }
                });

                if (renamedAssays.Count > 0)
                {
                    renamedAssays.ForEach(assay =>
                    {
                        RenameDataSeriesForAssay(assay);
                    });
                }

                // Characterized assays need new values, so each one is rebuilt on its own through
                // UpdateDataSeriesForAssay.
                List<IValvariaAssay> CharacterizedAssays = new List<IValvariaAssay>();
                SelectedAssays.ForEach(assay =>
                {
                    if (AssayChangeTypeDictionary.ContainsKey(assay.uuid)
                            && AssayChangeTypeDictionary[assay.uuid] == VALVARIAAssayChangedType.Characterization)
                    {
                        CharacterizedAssays.Add(assay);
                    }
                });

                if (CharacterizedAssays.Count > 0)
                {
                    CharacterizedAssays.ForEach(assay =>
                    {
                        UpdateDataSeriesForAssay(assay);
                    });
                }



                AssayChangeTypeDictionary.Clear();

            }
            else if (IsSelectedAssayChanged && IsGlobeUnitChanged)
            {
                // With both kinds of change, deleted assays are dropped first and one full rebuild
                // then covers renames, characterizations and the new unit.
                IsSelectedAssayChanged = false;
                IsGlobeUnitChanged = false;
                IsDirty = false;

                List<IValvariaAssay> deletedAssays = new List<IValvariaAssay>();
                SelectedAssays.ForEach(assay =>
                {
                    if (AssayChangeTypeDictionary.ContainsKey(assay.uuid))
                    {
                        if (AssayChangeTypeDictionary[assay.uuid] == VALVARIAAssayChangedType.Deleted
                            || AssayChangeTypeDictionary[assay.uuid] == VALVARIAAssayChangedType.CopiedAndDeleted)
                        {
                            deletedAssays.Add(assay);
                        }
                    }
                });
                if (deletedAssays.Count > 0)
                {
                    deletedAssays.ForEach(assay =>
                    {
                        RemoveDataSeriesForAssay(assay);
                        SelectedAssays.Remove(assay);
                    });
                }

                RefreshDataSeriesForGlobeTemperatureUnitChange();
                AssayChangeTypeDictionary.Clear();
            }
            // A unit change alone rebuilds every series. This runs only when the branches above
            // did not: each of them leaves a flag that fails this test.
            if (!IsSelectedAssayChanged && IsGlobeUnitChanged)
            {
                IsGlobeUnitChanged = false;
                IsDirty = false;

                RefreshDataSeriesForGlobeTemperatureUnitChange();
                AssayChangeTypeDictionary.Clear();
            }


        }
        #endregion

        #region Restore Session
        /// <summary>
        /// Serialises the plot as a Plot element of this type, holding the assay ids and one
        /// Property element with the temperature-range unit and name, the viscosity and its unit;
        /// the cuts and the range bounds are not written.
        /// </summary>
        public override string SID
        {
            get
            {
                var ns = new VALVARIAXmlDataHelper();
                var plot = ns.CreateElement("Plot");
                plot.SetAttribute("Type", "VALVARIACutViscosityPlotViewModel");


                var assaysarray = ns.CreateElement("Assays");
                foreach (var assay in SelectedAssays)
                {
                    var assaynode = ns.CreateElement("Assay");
                    assaynode.SetAttribute("Id", assay.uuid.ToString());
                    assaysarray.AppendChild(assaynode);
                }
                plot.AppendChild(assaysarray);

                // Exactly one Property element is written; Restore reads its attributes onto a
                // PlotProperty.
                var propsarray = ns.CreateElement("Properties");
                var propsnode = ns.CreateElement("Property");
                propsnode.SetAttribute("ParaUnitValue", TemperatureRange.Unit);
                propsnode.SetAttribute("ParaName", TemperatureRange.Name);
                propsnode.SetAttribute("Property", Viscosity);
                propsnode.SetAttribute("Unit", ViscosityUnit);
                propsarray.AppendChild(propsnode);
                plot.AppendChild(propsarray);

                return plot.OuterXml;
            }
        }

        /// <summary>
        /// Reads only the first string. Assay uuids come from the first "Assays" child, and each
        /// child of "Properties" becomes a PlotProperty. The results go into InitGraphParameters,
        /// which InitPlotGraph later passes to InitGraph.
        /// </summary>
        public override void Restore(params string[] sid)
        {
            var assayuuids = new List<Guid>();
            if (sid.Count() > 0)
            {
                var document = Container.Resolve<IValvariaDocument>();
                string xml = sid[0];
                var ns = new VALVARIAXmlDataHelper();
                XmlElement root = ns.ParseElement(xml);
                if (root != null && root.HasChildNodes)
                {
                    foreach (XmlNode node in root.ChildNodes)
                    {
                        if (string.Equals(node.Name, "Assays"))
                        {

                            foreach (XmlNode assaynode in node.ChildNodes)
                            {
                                Guid uuid;
                                // Assay children with a missing or unparsable Id are skipped.
                                if (string.Equals(assaynode.Name, "Assay") && Guid.TryParse(ns.GetAttributesValue(assaynode, "Id"), out uuid))
                                {
                                    assayuuids.Add(uuid);
                                }
                            }
                            // Only the first "Assays" element is read.
                            break;
                        }
                    }

                    var proplist = new List<PlotProperty>();
                    XmlNode nodelistOfProperty = ns.GetSubNodeByName(root, "Properties");
                    if (nodelistOfProperty != null)
                    {
                        foreach (XmlNode propnode in nodelistOfProperty)
                        {
                            PlotProperty newProperty = new PlotProperty();
                            Type type = newProperty.GetType();
                            proplist.Add(newProperty);
                            foreach (XmlAttribute attr in propnode.Attributes)
                            {
                                string attrName = attr.Name;
                                string attrValue = attr.Value;

                                try
                                {
                                    // Each attribute is set on the public field of the same name;
                                    // an attribute with no such field makes GetField return null,
                                    // and the exception from SetValue is caught, so that attribute
                                    // is skipped.
                                    type.GetField(attrName).SetValue(newProperty, attrValue);
                                }
                                catch (ArgumentNullException) { }
                                catch (NotSupportedException) { }
                                catch (FieldAccessException) { }
                                catch (System.Reflection.TargetException) { }
                                catch (ArgumentException) { }
                                catch { }
                            }
                        }
                    }


                    this.InitGraphParameters.AssayUuidList = assayuuids;
                    this.InitGraphParameters.Proplist = proplist;
                }
            }
        }
        /// <summary>
        /// This method is called after this view already appears and is ready for plotting.
        /// </summary>
        public override void InitPlotGraph()
        {
            // Builds the series through InitGraph from the saved parameters, then fills tables and
            // copies points into those series without creating new ones.
            base.InitPlotGraph();

            InitGraph(this.InitGraphParameters.AssayUuidList, this.InitGraphParameters.Proplist);
            PrepareDataForAssays(SelectedAssays);
            AddRealDataToGraphForAssays(SelectedAssays);
            PlotRefresh();
            // This also records the current temperature unit name, which later unit-change checks
            // compare against.
            SetAxisTitleForTemperatureUnitChange();
            SetYAxisTitle();
            IsAxisXTitleVisible = true;
            IsAxisYTitleVisible = true;
            IsGraphTitleVisible = true;

            UpdateAxesScaling();

            // Run last, once series and assays exist, so the command buttons reflect the built
            // plot.
            RaiseCanExecuteCommand();
        }

        /// <summary>
        /// Reapplies the same visibility rules as UpdateShowPlotDataseries before the base class
        /// handles the legend change.
        /// </summary>
        protected override void IsLegendVisibleOnChange()
        {
            foreach (IValvariaAssay assay in SelectedAssays)
            {
                foreach (PlotCut cut in CutsList)
                {
                    IDataSeries series = FindDataSeriesInDict(assay, cut, 0);
                    if (series != null)
                    {
                        series.Visible = ShowCurve;
                        OnDataPointsLack(!ShowCurve || series.DataSource == null || series.DataSource.Count < 2, series);
                    }

                    series = FindDataSeriesInDict(assay, cut, 1);
                    if (series != null)
                    {
                        series.Visible = IsAssayInputDataVisible(assay) && ShowInputData;
                        OnDataPointsLack(!IsAssayInputDataVisible(assay) || !ShowInputData || series.DataSource == null || series.DataSource.Count == 0, series);
                    }
                }
            }

            base.IsLegendVisibleOnChange();

        }

        #endregion

        #region Infrastructure.IAFAMCommand members

        /// <summary>
        /// Dispatches commands by name: "Initialize" sets up assays, property and empty series from
        /// the arguments, "GetDataSeriesCollection" exports every plotted series, and
        /// "SetPlotSetting" applies cuts and a range from a JSON string and rebuilds.
        /// </summary>
        public override void RunCommand(string commandname, object args)
        {
            VALVARIACommandGeneralResult result = args as VALVARIACommandGeneralResult;

            switch (commandname)
            {
                // Expects a VALVARIACommandGeneralResult whose Parameter is the list of assay
                // uuids and whose Result is the list of properties; it only builds empty series,
                // so data loading is left to later steps.
                case "Initialize":
                    {
                        this.InitGraphParameters.AssayUuidList = result.Parameter as List<Guid>;
                        this.InitGraphParameters.Proplist = result.Result as List<PlotProperty>;
                        InitGraph(this.InitGraphParameters.AssayUuidList, this.InitGraphParameters.Proplist);
                        break;
                    }
                // Copies the label, visibility, axis titles and points of every series in the
                // graph into PlotData and returns it through result.Result.
                case "GetDataSeriesCollection":
                    {
                        PlotData plotdataset = new PlotData();
                        plotdataset.PlotType = plottype.ToString();

                        BelneLia.Visualisation.Controls.Plot.DataSeriesCollection dscollection = plotgraph.DataSeriesCollection as BelneLia.Visualisation.Controls.Plot.DataSeriesCollection;
                        for (int id = 0; id < dscollection.Count; id++)
                        {
                            PlotLine mplotline = new PlotLine();
                            mplotline.Label = dscollection[id].Label;
                            mplotline.Visible = dscollection[id].Visible;
                            mplotline.XaxisName = plotgraph.Axes.GetAxis(PlotAxisID.Top).Title;
                            // The tag must be a SeriesTagObject; AxisYNumber 1 takes the left axis
                            // title, 2 the right axis title, and any other value leaves the Y axis
                            // name unset.
                            if ((dscollection[id].Tag as SeriesTagObject).AxisYNumber == 1)
                            {
                                mplotline.YaxisName = plotgraph.Axes.GetAxis(PlotAxisID.LeftWithIsoZones).Title;
                            }
                            else if ((dscollection[id].Tag as SeriesTagObject).AxisYNumber == 2)
                            {
                                mplotline.YaxisName = plotgraph.Axes.GetAxis(PlotAxisID.RightZone1).Title;
                            }
                            for (int idx = 0; idx < dscollection[id].DataSource.Count; idx++)
                            {
                                // Points whose X or Y is not a double are exported as null.
                                double? x = dscollection[id].DataSource[idx].X as double?;
                                double? y = dscollection[id].DataSource[idx].Y as double?;
                                mplotline.Points.Add(new PlotPoint() { X = x, Y = y, NewSegment = dscollection[id].DataSource[idx].NewSegment });
                            }

                            plotdataset.PlotLineSeries.Add(mplotline);
                        }
                        result.Result = plotdataset;
                        break;

                    }
                case "SetPlotSetting":
                    {
                        // Here args is the JSON string itself, not a command result object.
                        string jsonTableProp = args as string;
                        if (!string.IsNullOrEmpty(jsonTableProp))
                        {
                            List<PlotCut> cutList = new List<PlotCut>();
                            // Cuts from the JSON are used as parsed, without the unit conversion
                            // that SetDefaultUnit applies in the constructor.
                            JsonObject json = JsonValue.Parse(jsonTableProp) as JsonObject;
                            if (json.ContainsKey("Cuts"))
                            {
                                foreach (JsonObject cutJson in json["Cuts"] as JsonArray)
                                {
                                    PlotCut plotCut = new PlotCut();
                                    PlotCutJsonTool.ParseJsonObject(cutJson, plotCut);
                                    cutList.Add(plotCut);
                                }
                            }
                            // CutsList is replaced even when the JSON has no "Cuts" key, which
                            // leaves an empty list and so no series.
                            CutsList = cutList;

                            // The range is replaced only when the JSON holds a "TemperatureRange"
                            // object; otherwise the current range stays.
                            if (json.ContainsKey("TemperatureRange"))
                            {
                                PlotTemperatureRange tempRange = new PlotTemperatureRange();
                                PlotTemperatureRangeJsonTool.ParseJsonObject(json["TemperatureRange"] as JsonObject, tempRange);
                                TemperatureRange = tempRange;
                            }
                        }

                        // The rebuild runs even for an empty string, using the current cuts and
                        // range.
                        UpdateSelectedAssays(SelectedAssays);
                        break;
                    }
            }
        }

        #endregion
    }
}
