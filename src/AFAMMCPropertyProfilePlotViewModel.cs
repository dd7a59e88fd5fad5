/*
 * Shows a plot for one selected assay and one selected property: input values appear as star
 * markers at each cut's mid-temperature, and calculated values appear as flat line segments
 * spanning each cut, labelled with cut names. Restore stores the saved assay identifier, and
 * InitPlotGraph passes it to InitGraph, which fills the assay and property lists and builds the
 * first set of series. After that, assay, regression, unit-set and gallery events set IsDirty and
 * call ForceUpdateForLiveChange right away, or leave the rebuild to plotctrl_Loaded when the
 * control is not loaded. ForceUpdateForLiveChange first checks the assay list through
 * RefreshAssayList, which can switch the selection or close the screen, and then rebuilds the
 * series and rescales the axes. The selection is held both as a name (AssaySelectedItem) and as an
 * identifier (_AssaySelectedUUID), so a changed name is picked up through the identifier.
 */
namespace BelneLia.TorroRex.PlotScreen
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Xml;
    using Infragistics.Windows.Ribbon;
    using BelneLia.Visualisation.Controls.Plot;
    using BelneLia.Visualisation.Controls.Support;
    using BelneLia.TorroRex.UI.Infrastructure;
    using BelneLia.TorroRex.Infrastructure;
    using Unity;
    using Microsoft.Practices.Composite.Events;
    using Microsoft.Practices.Composite.Presentation.Commands;
    using BelneLia.TorroRex.Utility;
    using BelneLia.TorroRex.Localization;


    #endregion

    public class AFAMMCPropertyProfilePlotViewModel : VALVARIAPlotParentViewModel
    {
        /// <summary>
        /// Cache of point colours keyed by property instance description. Because it outlives every
        /// rebuild of the series, a given instance keeps its colour when the plot is redrawn.
        /// </summary>
        private Dictionary<string, Color> UserSelectedBrushDict = new Dictionary<string, Color>();
        /// <summary>
        /// Line colours keyed by description. It is read only by AssignProperColor2 and handed to
        /// line series through their tags; when it has no entry, the line takes the point colour.
        /// </summary>
        private Dictionary<string, Color> UserSelectedBrush2Dict = new Dictionary<string, Color>();
        /// <summary>
        /// Set only at the end of a complete InitGraph. Until then, every event handler that checks
        /// it does nothing, so events arriving during setup cannot start a rebuild.
        /// </summary>
        private bool IsInitialized = false;
        /// <summary>
        /// Last assay change seen for the selected assay. It survives until
        /// ForceUpdateForLiveChange resets it to UNKNOWN, so the DELETED guard can tell whether a
        /// change was already recorded before the refresh ran.
        /// </summary>
        private VALVARIAAssayChangedType CurrentAssayChangedType = VALVARIAAssayChangedType.UNKNOWN;

        #region Constructor
        public AFAMMCPropertyProfilePlotViewModel(IUnityContainer container, IEventAggregator eventAggregator)
            : base(container, eventAggregator)
        {
            // The same literal is written as the Type attribute in SID.
            this.Type = "AFAMMCPropertyProfilePlotViewModel";
            this.plottype = PlotType.REG_PROPERTY;
            // The axes are styled once here; data series are added later by InitGraph.
            InitBasicGraph();
            // These three subscriptions must match the three Unsubscribe calls in
            // UnRegisterEvents, otherwise handlers would stay attached after the screen goes away.
            EventAggregator.GetEvent<VALVARIAUpdatePlotGalleryEvent>().Subscribe(VALVARIAUpdatePlotGalleryEventHandler);
            EventAggregator.GetEvent<AFAMMCRegressionResultsUpdatedEvent>().Subscribe(AFAMMCRegressionResultsUpdatedEventHandler);
            EventAggregator.GetEvent<AFAMMCRunModeChangedEvent>().Subscribe(AFAMMCRunModeChangedEventHandler);
        }


        #endregion

        public override void UnRegisterEvents()
        {
            base.UnRegisterEvents();
            EventAggregator.GetEvent<VALVARIAUpdatePlotGalleryEvent>().Unsubscribe(VALVARIAUpdatePlotGalleryEventHandler);
            EventAggregator.GetEvent<AFAMMCRegressionResultsUpdatedEvent>().Unsubscribe(AFAMMCRegressionResultsUpdatedEventHandler);
            EventAggregator.GetEvent<AFAMMCRunModeChangedEvent>().Unsubscribe(AFAMMCRunModeChangedEventHandler);
        }

        /// <summary>
        /// Closes this screen when the run mode change lists the currently selected assay. Nothing
        /// happens if the identifier no longer matches any assay, or if the list is null or empty.
        /// </summary>
        private void AFAMMCRunModeChangedEventHandler(AFAMMCRunModeChangedEventArgs args)
        {
            if ((GetIValvariaAssayByUUID(_AssaySelectedUUID) != null) && (args.AssayIDLst != null) && (args.AssayIDLst.Count > 0) && args.AssayIDLst.Contains(GetIValvariaAssayByUUID(_AssaySelectedUUID).uuid))
            {
                VALVARIACloseScreensEventArgs args1 = new VALVARIACloseScreensEventArgs();
                // The pane name is built from the factory key plus ScreenIndex, so only this
                // instance of the screen is closed. RefreshAssayList builds the same name.
                args1.PaneNames.Add(VALVARIABasicViewModel.MakeLegalPaneName(VALVARIAScreenFactoryKeys.AFAMMCPropertyProfilePlotScreen + ScreenIndex));
                EventAggregator.GetEvent<VALVARIACloseScreensEvent>().Publish(args1);
            }
        }

        private void AFAMMCRegressionResultsUpdatedEventHandler(AFAMMCRegressionResultsUpdatedEventArgs args)
        {
            // Ignored before initialisation completes, and after OutOfDateThisScreen has set
            // MCAssayList to null.
            if (IsInitialized && (MCAssayList != null && MCAssayList.Count > 0) && args.AssayIDLst != null && args.AssayIDLst.Count > 0)
            {
                // IsDirty stays set when the control is not loaded, so plotctrl_Loaded performs
                // the rebuild later.
                this.IsDirty = true;
                if (args.AssayIDLst.Contains(_AssaySelectedUUID))
                {
                    CurrentAssayChangedType = VALVARIAAssayChangedType.REGDATACHANGED;
                    if (plotctrl.IsLoaded && this.IsDirty)
                    {
                        ForceUpdateForLiveChange();
                    }
                }
                else
                {
                    // When only other assays changed, only the list is rebuilt. It may gain or
                    // lose entries, or the screen may close if it becomes empty; the plot itself
                    // is not redrawn.
                    bool IsPublishCloseScreenEvent = false;
                    RefreshAssayList(out IsPublishCloseScreenEvent);
                }
            }
        }

        /// <summary>
        /// The base handler runs first. After that, three cases are handled: the selected
        /// identifier no longer resolves, the selected assay is among the changed ones, or only
        /// other assays changed.
        /// </summary>
        protected override void VALVARIAAssayChangeEventHandler(VALVARIAAssayChangeEventArgs args)
        {
            base.VALVARIAAssayChangeEventHandler(args);
            if (IsInitialized && (MCAssayList != null && MCAssayList.Count > 0))
            {
                var assay = GetIValvariaAssayByUUID(_AssaySelectedUUID);
                // A name is still selected but its identifier no longer resolves to an assay. A
                // refresh lets RefreshAssayList choose a valid assay or close the screen.
                if (AssaySelectedItem != null && assay == null)
                {
                    this.IsDirty = true;
                    if (plotctrl.IsLoaded && this.IsDirty)
                    {
                        ForceUpdateForLiveChange();
                    }
                    return;
                }

                if (assay != null && args.AssaysID.Contains(assay.uuid))
                {
                    switch (args.ChangedType)
                    {
                        case VALVARIAAssayChangedType.DELETED:
                            // A DELETED notice is acted on only when no DELETED, unit-set or
                            // regression change is already pending. It then resets the selected
                            // name from the identifier, which reloads the property list, and
                            // refreshes even when the control is not loaded.
                            if (CurrentAssayChangedType != VALVARIAAssayChangedType.DELETED &&
                                CurrentAssayChangedType != VALVARIAAssayChangedType.GLOBALUNITSETCHANGED &&
                                CurrentAssayChangedType != VALVARIAAssayChangedType.REGDATACHANGED)
                            {
                                CurrentAssayChangedType = args.ChangedType;
                                this.IsDirty = true;
                                // The name is looked up by identifier so that the selection
                                // follows the assay's current name.
                                this.AssaySelectedItem = GetIValvariaAssayByUUID(_AssaySelectedUUID).Name;
                                ForceUpdateForLiveChange();
                            }
                            break;
                        case VALVARIAAssayChangedType.REGDATACHANGED:
                            // This case only records the change; the shared refresh after the
                            // switch rebuilds the plot.
                            CurrentAssayChangedType = args.ChangedType;
                            this.IsDirty = true;
                            break;

                        case VALVARIAAssayChangedType.GLOBALUNITSETCHANGED:
                            if (CurrentAssayChangedType != VALVARIAAssayChangedType.GLOBALUNITSETCHANGED)
                            {
                                CurrentAssayChangedType = args.ChangedType;
                            }
                            break;
                        case VALVARIAAssayChangedType.RECUTFORWHOLECRUDE:
                            break;
                        case VALVARIAAssayChangedType.ASSAYPROPERTYCHANGED:
                            break;
                        default:
                            break;
                    }

                    // Every matched change type reaches this point, so any change to the selected
                    // assay marks the plot dirty, including types the switch ignores.
                    this.IsDirty = true;
                    if (plotctrl.IsLoaded && this.IsDirty)
                    {
                        ForceUpdateForLiveChange();
                    }
                    return;
                }
                else
                {
                    bool IsPublishCloseScreenEvent = false;
                    RefreshAssayList(out IsPublishCloseScreenEvent);
                }

            }
        }

        /// <summary>
        /// Refreshes when the gallery event names an assay whose identifier matches one in
        /// MCAssayList. A refresh inside the loop reassigns MCAssayList to a new list or to null,
        /// which leaves the list being enumerated untouched.
        /// </summary>
        private void VALVARIAUpdatePlotGalleryEventHandler(VALVARIAUpdatePlotGalleryEventArgs e)
        {
            if (IsInitialized && (MCAssayList != null && MCAssayList.Count > 0))
            {
                foreach (string Assay in MCAssayList)
                {
                    if ((GetIValvariaAssayByName(Assay) != null) && GetIValvariaAssayByName(Assay).uuid == e.MCAssayID)
                    {
                        this.IsDirty = true;
                        if (plotctrl.IsLoaded && this.IsDirty)
                        {
                            ForceUpdateForLiveChange();
                        }
                    }
                }
            }
        }

        protected override void InitializeCommand()
        {
            base.InitializeCommand();

        }
        /// <summary>
        /// Called once setup completes, so command availability is evaluated again against the
        /// now-selected assay and property.
        /// </summary>
        private void RaiseCanExecuteCommand()
        {
            (SelectAssayCommand as DelegateCommand<object>).RaiseCanExecuteChanged();
            (AddTextCommand as DelegateCommand<object>).RaiseCanExecuteChanged();
            (EditLegendCommand as DelegateCommand<object>).RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Sets the static look of the graph. The bottom axis carries temperature. The vertical
        /// axis used throughout is LeftSecondary, whose title stays empty until
        /// IsAxisYTitleVisibleOnChange fills it and whose annotator UpdateDataForAssays may switch
        /// to logarithmic.
        /// </summary>
        private void InitBasicGraph()
        {
            #region initialize basic properties
            Graph graph = plotgraph;
            graph.Title = VALVARIAPlotResource.PlotGraphTitleDRSProperty;

            graph.AxesStyle = PlotAxesStyle.Embedded;


            IGraphAxis HorizPri = graph.Axes.GetAxis(PlotAxisID.Bottom);
            HorizPri.Title = VALVARIAPlotResource.TemperatureString;
            // Both axes use manual scaling. Their limits come from UpdateAxesScaling, not from the
            // data.
            HorizPri.Scaling = PlotAxisScaling.ManualScaling;
            HorizPri.AxisAnnotator = new LinearAxisAnnotator();
            HorizPri.SetVisualElementVisibility(PlotAxisVisualElements.MinorGridLines, true);
            HorizPri.SetVisualElementVisibility(PlotAxisVisualElements.Border, true);
            HorizPri.SetVisualElementColour(PlotAxisVisualElements.Border, PlotPredefinedValues.ColorEdge);
            HorizPri.SetVisualElementColour(PlotAxisVisualElements.Labels, PlotPredefinedValues.ColorLabels);
            HorizPri.SetVisualElementColour(PlotAxisVisualElements.MajorGridLines, PlotPredefinedValues.ColorMajorGridLines);
            HorizPri.SetVisualElementColour(PlotAxisVisualElements.MajorTicks, PlotPredefinedValues.ColorMajorTicks);
            HorizPri.SetVisualElementColour(PlotAxisVisualElements.MinorGridLines, PlotPredefinedValues.ColorMinorGridLines);
            HorizPri.SetVisualElementColour(PlotAxisVisualElements.MinorTicks, PlotPredefinedValues.ColorMinorTicks);
            HorizPri.SetVisualElementColour(PlotAxisVisualElements.Title, PlotPredefinedValues.ColorTitle);

            IGraphAxis VertPri = graph.Axes.GetAxis(PlotAxisID.LeftSecondary);
            VertPri.Title = string.Empty;
            VertPri.Scaling = PlotAxisScaling.ManualScaling;
            VertPri.AxisAnnotator = new LinearAxisAnnotator();
            VertPri.SetVisualElementVisibility(PlotAxisVisualElements.Border, true);
            VertPri.SetVisualElementColour(PlotAxisVisualElements.Border, PlotPredefinedValues.ColorEdge);
            VertPri.SetVisualElementColour(PlotAxisVisualElements.Labels, PlotPredefinedValues.ColorLabels);
            VertPri.SetVisualElementColour(PlotAxisVisualElements.MajorGridLines, PlotPredefinedValues.ColorMajorGridLines);
            VertPri.SetVisualElementColour(PlotAxisVisualElements.MajorTicks, PlotPredefinedValues.ColorMajorTicks);
            VertPri.SetVisualElementColour(PlotAxisVisualElements.MinorGridLines, PlotPredefinedValues.ColorMinorGridLines);
            VertPri.SetVisualElementColour(PlotAxisVisualElements.MinorTicks, PlotPredefinedValues.ColorMinorTicks);
            VertPri.SetVisualElementColour(PlotAxisVisualElements.Title, PlotPredefinedValues.ColorTitle);
            #endregion
        }
        /// <summary>
        /// Only the first identifier is used. If it matches no assay, or the assay has no
        /// regression data, the method returns without setting IsInitialized, so later events are
        /// ignored.
        /// </summary>
        public void InitGraph(List<Guid> AssayUuidList)
        {
            IValvariaCase iac = this.Container.Resolve<IValvariaDocument>().GetCurrentCase();
            Guid guid = AssayUuidList.First();
            IValvariaAssay assay = iac.Assays.FirstOrDefault(a => a.uuid == guid);
            if (assay == null)
            {
                return;
            }
            IsInHYSYSPropertyEnvironment = !(assay.IsRefSYSSimEnv);
            // The list is seeded with just this assay so that the AssaySelectedItem setter can
            // resolve it and load its property names. RefreshAssayList widens the list afterwards.
            MCAssayList = new List<string> { assay.Name };
            AssaySelectedItem = MCAssayList.First();

            IValvariaAssayMolecularCharacterization mc = assay.MolChar;
            // Keys of ListRegData are the property names offered for selection; the first one is
            // selected.
            if (mc.ListRegData != null && mc.ListRegData.Count > 0)
            {
                List<string> TopPropertyList = mc.ListRegData.Keys.ToList();
                PropertyNameList = TopPropertyList;
                PropertyNameSelectedItem = TopPropertyList.First();
            }
            else
                return;

            bool IsPublishCloseScreenEvent = false;
            RefreshAssayList(out IsPublishCloseScreenEvent);
            // The close event has been published, so no graph is built for a screen that is about
            // to go away.
            if (IsPublishCloseScreenEvent)
                return;

            UpdateDataForAssays(GetIValvariaAssayByName(AssaySelectedItem));
            PlotRefresh();

            // The legend ends at TopRight. Assigning BottomRight first means the final assignment
            // always differs from the previous value.
            LegendPosition = GraphElementPosition.BottomRight;
            LegendPosition = GraphElementPosition.TopRight;

            this.IsAxisXTitleVisible = true;
            this.IsAxisYTitleVisible = true;
            this.IsGraphTitleVisible = true;
            UpdateAxesScaling();
            // Set last, after the series and scaling exist, so handlers act only on a fully built
            // graph.
            IsInitialized = true;
            RaiseCanExecuteCommand();
        }




        /// <summary>
        /// clean the current data
        /// </summary>
        private void UpdateDataForAssays(IValvariaAssay assay)
        {
            if (assay == null)
            {
                return;
            }
            string selectedPropName = this.PropertyNameSelectedItem;
            List<IValvariaPropertyInstance> propInsList = GetAvailablePropertyInsList(selectedPropName);
            // Clearing first means a rebuild replaces the previous series and cut-name annotations
            // instead of adding to them.
            DataSeriesCollection.Clear();
            plotgraph.AnnotationCollection.Clear();
            // With no matching instance the plot stays empty, after the old series were cleared
            // above.
            if (propInsList != null && propInsList.Count == 0)
            {
                return;
            }
            // Kinematic viscosity, RVP and TVP (compared case-insensitively) get a logarithmic
            // vertical axis. UpdateAxesScaling formats limits differently for the same three
            // names.
            if (string.Equals(propInsList.First().Property.Name.ToLowerInvariant(), "kinematicviscosity") ||
                string.Equals(propInsList.First().Property.Name.ToLowerInvariant(), "rvp") ||
                string.Equals(propInsList.First().Property.Name.ToLowerInvariant(), "tvp"))
            {
                plotgraph.Axes.GetAxis(PlotAxisID.LeftSecondary).AxisAnnotator = new LogarithmicAxisAnnotator();
            }
            else
            {
                plotgraph.Axes.GetAxis(PlotAxisID.LeftSecondary).AxisAnnotator = new LinearAxisAnnotator();
            }
            foreach (IValvariaPropertyInstance iapom in propInsList)
            {
                IDataSeries ds2 = VALVARIAUtility.CreateDataSeries(Container, plotgraph);
                Color PointColor;
                // The point colour returned here is not used further. AssignProperColor2 reaches
                // the same cached colour through the description, unless UserSelectedBrush2Dict
                // overrides it.
                DefaultPointSettings(ds2, assay, iapom, out PointColor);

                // This tag replaces the one set by DefaultPointSettings. It adds the colour
                // dictionary and keeps SeriesType 0, which FindInputDataSeries matches on.
                PlotDataSeriesTag tag3 = new PlotDataSeriesTag();
                tag3.Assay = assay;
                tag3.UserSelectedBrushDict = UserSelectedBrushDict;
                tag3.PropertyInstance = iapom;
                tag3.SeriesType = 0;
                ds2.Tag = tag3;
                // From here on, ds2 refers to the new line series; the point series stays in the
                // collection.
                ds2 = plotgraph.NewDataSeries();
                DefaultLineSettings(ds2, assay, iapom, AssignProperColor2(iapom.Description));
                // This replaces the tag from DefaultLineSettings with one carrying SeriesType 1
                // and the line colour dictionary, which FindCalcDataSeries matches on.
                PlotDataSeriesTag tag4 = new PlotDataSeriesTag();
                tag4.Assay = assay;
                tag4.PropertyInstance = iapom;
                tag4.SeriesType = 1;
                tag4.UserSelectedBrush2Dict = UserSelectedBrush2Dict;
                ds2.Tag = tag4;

                //fill the data
                FillInputDataForAssay(assay, FindInputDataSeries(assay, iapom), iapom);
                FillCalcDataForAssay(assay, FindCalcDataSeries(assay, iapom), iapom);
                // Label visibility on the point series was already set in DefaultPointSettings;
                // only the line series is set here.
                if (this.IsLegendVisible ==false)
                {
                    ds2.SetVisualElementVisibility(PlotSeriesVisualElements.Label, false);
                }
                else
                    ds2.SetVisualElementVisibility(PlotSeriesVisualElements.Label, true);
            }
        }
        /// <summary>
        /// Returns null only for an empty collection. Otherwise First throws when no series
        /// matches, so callers must add the tagged series before looking it up.
        /// </summary>
        private IDataSeries FindInputDataSeries(IValvariaAssay assay, IValvariaPropertyInstance prop)
        {
            if (this.DataSeriesCollection.Count == 0)
            {
                return null;
            }
            return this.DataSeriesCollection.First(s => (s.Tag is PlotDataSeriesTag) && ((s.Tag as PlotDataSeriesTag).Assay.Equals(assay)) && ((s.Tag as PlotDataSeriesTag).SeriesType == 0) && ((s.Tag as PlotDataSeriesTag).PropertyInstance == prop));
        }

        private IDataSeries FindCalcDataSeries(IValvariaAssay assay, IValvariaPropertyInstance prop)
        {
            if (this.DataSeriesCollection.Count == 0)
            {
                return null;
            }
            return this.DataSeriesCollection.First(s => (s.Tag is PlotDataSeriesTag) && ((s.Tag as PlotDataSeriesTag).Assay.Equals(assay)) && ((s.Tag as PlotDataSeriesTag).SeriesType == 1) && ((s.Tag as PlotDataSeriesTag).PropertyInstance == prop));
        }


        /// <summary>
        /// Styles a calculated-value series as a solid line without symbols, with line, fill and
        /// symbol all in one colour. For example, assay "A" with parameter value 40 and unit "C"
        /// gets the label "A@40(C)" followed by the calculated-data text.
        /// </summary>
        private void DefaultLineSettings(IDataSeries ds, IValvariaAssay assay, IValvariaPropertyInstance prop, Color color)
        {
            string TempString = string.Empty;
            if (prop != null)
            {
                if (prop.Parameter != null)
                {
                    if (!string.IsNullOrEmpty(prop.Parameter.ValueInCurrentUnits.ToString()))
                    {
                        TempString += "@" + prop.Parameter.ValueInCurrentUnits.ToString();
                    }
                }
                if (prop.ParameterUnitValue != null && !string.IsNullOrEmpty(prop.ParameterUnitValue.Name))
                {
                    TempString += "(" + prop.ParameterUnitValue.Name + ")";
                }
            }
            //Set datasource and then modify
            PlotDataSeriesTag tag = new PlotDataSeriesTag();
            tag.Assay = assay;
            tag.IsDataSeriesAlwaysHidden = false;
            tag.IsLegendAlwaysHidden = false;
            tag.SeriesType = 1;
            tag.DefaultLableString = assay.Name + TempString + " " + VALVARIAPlotResource.Text_MCPropertyPlot_CalculatedDataString;
            tag.PropertyInstance = prop;
            ds.Tag = tag;
            ds.Label = tag.DefaultLableString;
            ds.LineStyle = LineStyle.Solid;
            Color lineColor = color;
            ds.LineColour = lineColor;
            ds.FillBrush = new SolidColorBrush(lineColor);
            ds.SymbolColour = lineColor;
            ds.SymbolStyle = Visualisation.Controls.Plot.SymbolStyle.None;
            ds.Visible = true;
            (ds.DataSource as IPlotDataStore).DataSourceType = PlotDataSourceType.ArrayPoint;
        }
        /// <summary>
        /// Styles an input-value series as 5-point stars with no connecting line. The label is
        /// built as in DefaultLineSettings but ends with the input-data text, and the colour comes
        /// from AssignProperColor and is also returned.
        /// </summary>
        private void DefaultPointSettings(IDataSeries series, IValvariaAssay assay, IValvariaPropertyInstance prop, out Color color)
        {
            string TempString = string.Empty;
            if (prop != null)
            {
                if (prop.Parameter != null)
                {
                    if (!string.IsNullOrEmpty(prop.Parameter.ValueInCurrentUnits.ToString()))
                    {
                        TempString += "@" + prop.Parameter.ValueInCurrentUnits.ToString();
                    }
                }
                if (prop.ParameterUnitValue != null && !string.IsNullOrEmpty(prop.ParameterUnitValue.Name))
                {
                    TempString += "(" + prop.ParameterUnitValue.Name + ")";
                }
            }
            //Set datasource and then modify
            PlotDataSeriesTag tag = new PlotDataSeriesTag();
            tag.Assay = assay;
            tag.IsDataSeriesAlwaysHidden = false;
            tag.IsLegendAlwaysHidden = false;
            tag.SeriesType = 0;
            tag.DefaultLableString = assay.Name + TempString + " " + VALVARIAPlotResource.Text_MCPropertyPlot_InputDataString;
            tag.PropertyInstance = prop;
            series.Tag = tag;
            series.Label = tag.DefaultLableString;
            series.SetVisualElementVisibility(PlotSeriesVisualElements.Symbol, true);
            (series.DataSource as IPlotDataStore).DataSourceType = PlotDataSourceType.ArrayPoint;

            series.LineStyle = LineStyle.None;
            series.SymbolStyle = Visualisation.Controls.Plot.SymbolStyle.Star5;
            Color lineColor = AssignProperColor(prop.Description);
            series.FillBrush = new SolidColorBrush(lineColor);
            series.LineColour = lineColor;
            series.SymbolColour = lineColor;
            color = lineColor;
            // Label visibility follows the legend switch, matching what IsLegendVisibleOnChange
            // applies later.
            if (this.IsLegendVisible)
            {
                series.SetVisualElementVisibility(PlotSeriesVisualElements.Label, true);
            }
            else
            {
                series.SetVisualElementVisibility(PlotSeriesVisualElements.Label, false);
            }

        }

        /// <summary>
        /// Returns the cached colour for a description, or picks one from the predefined list by
        /// the current series count plus 2, modulo the list length, and caches it. For example,
        /// with 8 colours and 3 existing series, index 5 is taken. The cached entry then wins on
        /// every later rebuild.
        /// </summary>
        public Color AssignProperColor(string propinstDesc)
        {
            if (UserSelectedBrushDict.ContainsKey(propinstDesc))
            {
                return UserSelectedBrushDict[propinstDesc];
            }
            var list = PlotPredefinedValues.PredefinedFillBrushs;
            Color defaultcolor = list[(this.DataSeriesCollection.Count + 2) % list.Count];
            UserSelectedBrushDict.Add(propinstDesc, defaultcolor);
            return UserSelectedBrushDict[propinstDesc];
        }
        public Color AssignProperColor2(string propinstDesc)
        {
            if (UserSelectedBrush2Dict.ContainsKey(propinstDesc))
            {
                return UserSelectedBrush2Dict[propinstDesc];
            }
            return AssignProperColor(propinstDesc);
        }
        /// <summary>
        /// Adds one point per cut from the input table, then hides or shows the series according to
        /// IsAssayInputDataVisible for this assay.
        /// </summary>
        private void FillInputDataForAssay(IValvariaAssay assay, IDataSeries dataseries, IValvariaPropertyInstance prop)
        {
            IPlotDataStore dataStore = dataseries.DataSource as IPlotDataStore;
            List<Point> pointsCalc = this.EmbeddedRawDataMethod(assay, prop);
            foreach (Point pt in pointsCalc)
            {
                dataStore.AddPoint(pt.X, pt.Y, null, string.Empty, true, null, false);
            }
            dataseries.Visible = IsAssayInputDataVisible(assay);
        }
        /// <summary>
        /// Points arrive in pairs (the lower and upper end of a cut, with the same Y), as built by
        /// EmbeddedCalcDataMethod. The i + 1 &lt; Count bound skips any unpaired trailing point.
        /// </summary>
        private void FillCalcDataForAssay(IValvariaAssay assay, IDataSeries dataseries, IValvariaPropertyInstance prop)
        {
            IPlotDataStore dataStore = dataseries.DataSource as IPlotDataStore;
            List<Point> pointsCalc = this.EmbeddedCalcDataMethod(assay, prop);
            for (int i = 0; i + 1 < pointsCalc.Count; i += 2)
            {
                Point p1 = pointsCalc[i];
                Point p2 = pointsCalc[i + 1];
                dataStore.AddPoint(p1.X, p1.Y, null, string.Empty, true, null, false);
                dataStore.AddPoint(p2.X, p2.Y, null, string.Empty, false, null, false);

                //yield data for each cut
                string cutname = GetCutName(assay, p1.X, p2.X);
                if (!string.IsNullOrEmpty(cutname))
                {
                    IGraphTextAnnotation textAnnotation = new GraphTextAnnotation(this.plotgraph);
                    PlotTextBox annotationTextBox = new PlotTextBox();
                    annotationTextBox.Tag = "CutName";
                    annotationTextBox.annotation = textAnnotation;
                    textAnnotation.FontFamily = new FontFamily("Verdana");
                    textAnnotation.PointSize = 11;
                    textAnnotation.Text = cutname + " ";
                    textAnnotation.ContentAnchor = GraphElementPosition.TopLeft;
                    textAnnotation.Content.AddChild(annotationTextBox, new Point(0, 0));
                    textAnnotation.SetPosition(p1.X, p1.Y, dataseries);
                    textAnnotation.ZOrder = AnnotationZOrder.BelowAnnotationsAboveSeries;
                    textAnnotation.Visible = true;
                    this.plotgraph.AnnotationCollection.Add(textAnnotation);
                }
            }
        }

        /// <summary>
        /// Finds the cut whose lower and upper temperatures, converted to the current temperature
        /// unit, both lie within TOL of the given values. Returns null when none matches; on
        /// several matches, the first in cut order wins.
        /// </summary>
        private string GetCutName(IValvariaAssay assay, double lowTemp, double upTemp)
        {
            IValvariaUnitTable iaut = this.Container.Resolve<IValvariaUnitTable>();
            IValvariaCase iac = this.Container.Resolve<IValvariaDocument>().GetCurrentCase();
            string cutname = null;

            IValvariaUnitValue iauv_standard_temp = iaut.FindDimension("Temperature").FindValue("C");
            IValvariaUnitValue iauv_current_temp = iac.CurrentUnits.GetUnitValueForDimension("Temperature");
            foreach (IValvariaCutDescription iacd in assay.Characterization.Cuts.Cuts)
            {
                double iacd_lowertemperature = 0;
                // A boundary equal to the IBP marker, compared in degrees C, stands for the
                // assay's own initial boiling point. The upper bound is handled the same way with
                // FBP and the final boiling point.
                if (Math.Abs(iacd.LowerTemperature.GetValueInUnits(iauv_standard_temp) - VALVARIAPreDefineValue.IBP) <= VALVARIAPreDefineValue.TOL)
                {
                    iacd_lowertemperature = assay.InitialBoilingPoint.GetValueInUnits(iauv_current_temp);
                }
                else
                {
                    iacd_lowertemperature = iacd.LowerTemperature.GetValueInUnits(iauv_current_temp);
                }

                double iacd_uppertemperature = 0;
                if (Math.Abs(iacd.UpperTemperature.GetValueInUnits(iauv_standard_temp) - VALVARIAPreDefineValue.FBP) <= VALVARIAPreDefineValue.TOL)
                {
                    iacd_uppertemperature = assay.FinalBoilingPoint.GetValueInUnits(iauv_current_temp);
                }
                else
                {
                    iacd_uppertemperature = iacd.UpperTemperature.GetValueInUnits(iauv_current_temp);
                }

                if (Math.Abs(lowTemp - iacd_lowertemperature) <= VALVARIAPreDefineValue.TOL &&
                    Math.Abs(upTemp - iacd_uppertemperature) <= VALVARIAPreDefineValue.TOL)
                {
                    cutname = iacd.Name;
                    break;
                }
            }
            return cutname;
        }

        /// <summary>
        /// Turns each cut's input value into one point at the cut's mid-temperature. For example, a
        /// cut from 100 to 200 in current units gives X = 150. SPOTPROPERTY assays give no points.
        /// </summary>
        private List<Point> EmbeddedRawDataMethod(IValvariaAssay assay, IValvariaPropertyInstance prop)
        {
            List<Point> calcData = new List<Point>();
            IValvariaUnitTable table = this.Container.Resolve<IValvariaUnitTable>();
            IValvariaCase iac = this.Container.Resolve<IValvariaDocument>().GetCurrentCase();
            IValvariaUnitValue uvDegreesC = table.FindDimension("Temperature").FindValue("C");
            IValvariaUnitValue easyuv = iac.CurrentUnits.GetUnitValueForDimension("Temperature");
            if (assay.AssayType == ValvariaAssayType.SPOTPROPERTY)
            {
                return calcData;
            }
            double radixLower = assay.InitialBoilingPoint.GetValueInUnits(easyuv);
            double radixUpper = assay.FinalBoilingPoint.GetValueInUnits(easyuv);
            foreach (KeyValuePair<IValvariaCutDescription, double> kvp in EmbeddedGetKVPData(assay, assay.RegressionExp, prop))
            {
                double tempLower = 0;
                if (Math.Abs(kvp.Key.LowerTemperature.GetValueInUnits(uvDegreesC) - VALVARIAPreDefineValue.IBP) <= VALVARIAPreDefineValue.TOL)
                {
                    tempLower = assay.InitialBoilingPoint.GetValueInUnits(easyuv);
                }
                else
                {
                    tempLower = kvp.Key.LowerTemperature.GetValueInUnits(easyuv);
                }

                double tempUpper = 0;
                if (Math.Abs(kvp.Key.UpperTemperature.GetValueInUnits(uvDegreesC) - VALVARIAPreDefineValue.FBP) <= VALVARIAPreDefineValue.TOL)
                {
                    tempUpper = assay.FinalBoilingPoint.GetValueInUnits(easyuv);
                }
                else
                {
                    tempUpper = kvp.Key.UpperTemperature.GetValueInUnits(easyuv);
                }

                // Cuts lying wholly outside the assay's boiling range are skipped. With IBP 30 and
                // FBP 600, a 600–650 cut is dropped because its lower bound is not below 600.
                // Input midpoints are not clipped to the range.
                if (tempLower >= radixUpper || tempUpper <= radixLower)
                    continue;

                double ypoint = kvp.Value;
                // Values that are NaN, infinite or exactly -32767 produce no point, so that cut is
                // simply missing from the plot.
                if (!double.IsNaN(ypoint) && !double.IsInfinity(ypoint) && ypoint != -32767d)
                {
                    Point p = new Point();
                    p.X = (tempLower + tempUpper) / 2;
                    p.Y = ypoint;
                    calcData.Add(p);
                }
            }
            return calcData;
        }

        /// <summary>
        /// Builds two points per cut from the RegressionEst table, one at each boundary with the
        /// same value, so each cut draws as a flat segment. SPOTPROPERTY assays give an empty list.
        /// </summary>
        private List<Point> EmbeddedCalcDataMethod(IValvariaAssay assay, IValvariaPropertyInstance prop)
        {
            List<Point> calcData = new List<Point>();
            IValvariaUnitTable iaut = this.Container.Resolve<IValvariaUnitTable>();
            IValvariaCase iac = this.Container.Resolve<IValvariaDocument>().GetCurrentCase();
            IValvariaUnitValue uvDegreesC = iaut.FindDimension("Temperature").FindValue("C");
            IValvariaUnitValue easyuv = iac.CurrentUnits.GetUnitValueForDimension("Temperature");
            if (assay.AssayType == ValvariaAssayType.SPOTPROPERTY)
            {
                return calcData;
            }
            var kvpList = EmbeddedGetKVPData(assay, assay.RegressionEst, prop);
            double radixLower = assay.InitialBoilingPoint.GetValueInUnits(easyuv);
            double radixUpper = assay.FinalBoilingPoint.GetValueInUnits(easyuv);
            foreach (KeyValuePair<IValvariaCutDescription, double> kvp in kvpList)
            {
                double tempLower = 0;
                if (Math.Abs(kvp.Key.LowerTemperature.GetValueInUnits(uvDegreesC) - VALVARIAPreDefineValue.IBP) <= VALVARIAPreDefineValue.TOL)
                {
                    tempLower = assay.InitialBoilingPoint.GetValueInUnits(easyuv);
                }
                else
                {
                    tempLower = kvp.Key.LowerTemperature.GetValueInUnits(easyuv);
                }

                double tempUpper = 0;
                if (Math.Abs(kvp.Key.UpperTemperature.GetValueInUnits(uvDegreesC) - VALVARIAPreDefineValue.FBP) <= VALVARIAPreDefineValue.TOL)
                {
                    tempUpper = assay.FinalBoilingPoint.GetValueInUnits(easyuv);
                }
                else
                {
                    tempUpper = kvp.Key.UpperTemperature.GetValueInUnits(easyuv);
                }

                if (tempLower >= radixUpper || tempUpper <= radixLower)
                    continue;

                // Unlike the input points, segments are clipped to the boiling range. With IBP 30,
                // a 20–100 cut draws from 30 to 100, which can stop GetCutName from matching a
                // clipped cut.
                if (tempLower < radixLower)
                    tempLower = radixLower;
                if (tempUpper > radixUpper)
                    tempUpper = radixUpper;

                double ypoint = kvp.Value;
                if (!double.IsNaN(ypoint) && !double.IsInfinity(ypoint) && ypoint != -32767d)
                {
                    Point p = new Point();
                    Point p2 = new Point();

                    p.X = tempLower;
                    p2.X = tempUpper;
                    p.Y = p2.Y = ypoint;

                    calcData.Add(p);
                    calcData.Add(p2);
                }
            }
            return calcData;
        }

        /// <summary>
        /// Maps each cut to the value of the property instance that ComparePropertyInstance matches
        /// to prop, skipping empty values. A null prop gives an empty map. Because Add is used, a
        /// second match for the same cut throws ArgumentException.
        /// </summary>
        private Dictionary<IValvariaCutDescription, double> EmbeddedGetKVPData(IValvariaAssay assay, IValvariaPropertiesForCutsTable cuttable, IValvariaPropertyInstance prop)
        {

            Dictionary<IValvariaCutDescription, double> myDictionary = new Dictionary<IValvariaCutDescription, double>();
            if (prop == null)
            {
                return myDictionary;
            }

            foreach (IValvariaCutDescription cut in cuttable.Cuts.Cuts)
            {
                // The whole-crude cut is left out for the two cut-yield properties but kept for
                // every other property.
                if (IsWholeCrudeCut(cut))
                {
                    if (prop.Property.Name.Equals("CutYieldByVol") || prop.Property.Name.Equals("CutYieldByWt"))
                    {
                        continue;
                    }
                }

                foreach (KeyValuePair<IValvariaPropertyInstance, IValvariaPropertyValue> iKVP in cuttable.ValuesForCut(cut))
                {
                    if (iKVP.Value != null && iKVP.Value.VType != ValvariaValueType.None && VALVARIAUtility.ComparePropertyInstance(iKVP.Key, prop))
                    {
                        // A unitless value is taken as it is; otherwise it is converted to the
                        // current unit set's unit for the instance's dimension.
                        if (iKVP.Key.UnitValue == null || string.IsNullOrEmpty(iKVP.Key.UnitValue.Name))
                        {
                            double Natvalue = iKVP.Value.ValueInCurrentUnits;
                            myDictionary.Add(cut, Natvalue);
                        }
                        else
                        {
                            IValvariaCase iac = this.Container.Resolve<IValvariaDocument>().GetCurrentCase();
                            IValvariaUnitValue iauv = iac.CurrentUnits.GetUnitValueForDimension(iKVP.Key.UnitDimensionName);

                            double NewValue = iKVP.Value.GetValueInUnits(iauv);

                            myDictionary.Add(cut, NewValue);
                        }
                    }
                }
            }
            return myDictionary;
        }
        /// <summary>
        /// True only when both boundaries, read in degrees C, lie strictly within TOL of the IBP
        /// and FBP markers. The other comparisons in this file allow equality to TOL.
        /// </summary>
        private bool IsWholeCrudeCut(IValvariaCutDescription cut)
        {
            IValvariaUnitTable iaut = this.Container.Resolve<IValvariaUnitTable>();
            IValvariaUnitValue iauv_standard_temp = iaut.FindDimension("Temperature").FindValue("C");
            bool bwholecrude = false;

            if (Math.Abs(cut.LowerTemperature.GetValueInUnits(iauv_standard_temp) - VALVARIAPreDefineValue.IBP) < VALVARIAPreDefineValue.TOL
                && Math.Abs(cut.UpperTemperature.GetValueInUnits(iauv_standard_temp) - VALVARIAPreDefineValue.FBP) < VALVARIAPreDefineValue.TOL)
            {
                return true;
            }
            return bwholecrude;
        }

        private IValvariaPropertiesForCutsTable RecutAssay(IValvariaAssay assay, IValvariaPropertyInstance propins)
        {
            IValvariaPropertiesForCutsTable recuttable = assay.CreatePropertiesForCutsTable("recuttable" + Guid.NewGuid().ToString());

            if (propins == null)
            {
                return recuttable;
            }

            IValvariaCase iac = this.Container.Resolve<IValvariaDocument>().GetCurrentCase();
            IValvariaUnitValue easyuv = iac.CurrentUnits.GetUnitValueForDimension("Temperature");

            //Create Cuts
            foreach (IValvariaCutDescription acd in assay.MergedRawData.Cuts.Cuts)
            {
                IValvariaCutDescription recutcutdescription = recuttable.Cuts.CreateCut();
                recutcutdescription.LowerTemperature.SetValueInUnits(acd.LowerTemperature.GetValueInUnits(easyuv), easyuv);
                recutcutdescription.UpperTemperature.SetValueInUnits(acd.UpperTemperature.GetValueInUnits(easyuv), easyuv);
                recutcutdescription.Name = acd.Name;
            }

            //Create Properties
            PlotProperty propertyRecord = new PlotProperty();
            propertyRecord.DimensionName = propins.Property.UnitDimensionName;
            propertyRecord.Group = propins.Property.GroupName;
            propertyRecord.Method = propins.Property.Method;
            propertyRecord.Property = propins.Property.Name;
            propertyRecord.Unit = propins.UnitValue.Name;

            if (propins.Property.ParameterName != null)
            {
                propertyRecord.ParaName = propins.Property.ParameterName;
                propertyRecord.ParaUnitValue = propins.ParameterUnitValue.ToString();
                propertyRecord.ParaValue = propins.Parameter.ValueInCurrentUnits.ToString();
            }
            CreatePropInstance(recuttable, propertyRecord);

            //ReCut (in HYSYS PE) or Calc Cut (in HYSYS)
            assay.ReCut(recuttable);
            return recuttable;
        }

        #region MCProperty

        public List<string> PropertyNameList
        {
            get { return _PropertyNameList; }
            set
            {
                _PropertyNameList = value;
                OnPropertyChanged("PropertyNameList");
            }
        }

        /// <summary>
        /// Raises a change notification only when a different list object is assigned, not when the
        /// contents of the same list change.
        /// </summary>
        public List<string> MCAssayList
        {
            get { return _MCAssayList; }
            set
            {
                if (_MCAssayList != value)
                {
                    _MCAssayList = value;
                    OnPropertyChanged("MCAssayList");
                }
            }
        }
        /// <summary>
        /// Rebuilds MCAssayList from assays with MolecularCharacterization set, a MolChar, and
        /// RegStatusFlag 1 or 2. The screen closes exactly when that list is empty.
        /// IsPublishCloseScreenEvent is then true even when InLoadedEventHandler stops the publish,
        /// so callers still stop work.
        /// </summary>
        private void RefreshAssayList(out bool IsPublishCloseScreenEvent, bool InLoadedEventHandler = false)
        {
            IsPublishCloseScreenEvent = false;
            List<String> TempMCAssayList = new List<string>();
            IValvariaCase iac = this.Container.Resolve<IValvariaDocument>().GetCurrentCase();
            IValvariaOptions iao = this._container.Resolve<IValvariaOptions>();

            IValvariaAssay currentSelectedIValvariaAssay = iac.FindAssay(AssaySelectedItem);

            if (iac.Assays != null && iac.Assays.Count() > 0)
            {
                // In the HYSYS run mode with a selected assay: if that assay is not
                // IsRefSYSSimEnv, the list holds every qualifying assay of that kind; otherwise it
                // holds only the selected assay itself. In other run modes, or without a
                // selection, all qualifying assays are listed.
                if (iao.RunMode == VALVARIARunMode.HYSYS && currentSelectedIValvariaAssay != null)
                {
                    IsInHYSYSPropertyEnvironment = !(currentSelectedIValvariaAssay.IsRefSYSSimEnv);
                    if (currentSelectedIValvariaAssay.IsRefSYSSimEnv == false)
                    {
                        iac.Assays.ToList().ForEach(a =>
                        {
                            if (a.MolecularCharacterization && a.IsRefSYSSimEnv == false && a.MolChar != null)
                            {
                                if (a.MolChar.RegStatusFlag == 1 ||
                                    a.MolChar.RegStatusFlag == 2)
                                {
                                    TempMCAssayList.Add(a.Name);
                                }
                            }

                        });
                    }
                    else
                    {
                        iac.Assays.ToList().ForEach(a =>
                        {
                            if (a.MolecularCharacterization && a.Name == AssaySelectedItem)
                            {
                                if (a.MolChar != null)
                                {
                                    if (a.MolChar.RegStatusFlag == 1 ||
                                            a.MolChar.RegStatusFlag == 2)
                                    {
                                        TempMCAssayList.Add(a.Name);
                                    }
                                }
                            }

                        });
                    }

                }
                else
                {
                    iac.Assays.ToList().ForEach(a =>
                    {
                        if (a.MolecularCharacterization && a.MolChar != null)
                        {
                            if (a.MolChar.RegStatusFlag == 1 ||
                                a.MolChar.RegStatusFlag == 2)
                            {
                                TempMCAssayList.Add(a.Name);
                            }
                        }

                    });

                }
            }
            if (TempMCAssayList.Count > 0)
            {
                // The selected identifier is gone or no longer qualifies, so the first qualifying
                // assay becomes the selection. The setter then reloads its property list.
                if ((GetIValvariaAssayByUUID(_AssaySelectedUUID) == null || (!TempMCAssayList.Contains(GetIValvariaAssayByUUID(_AssaySelectedUUID).Name))))
                {
                    MCAssayList = TempMCAssayList;
                    AssaySelectedItem = TempMCAssayList.First();
                    return;
                }
            }
            if (GetIValvariaAssayByUUID(_AssaySelectedUUID) != null && TempMCAssayList.Contains(GetIValvariaAssayByUUID(_AssaySelectedUUID).Name))
            {
                MCAssayList = TempMCAssayList;
                // The name is set from the identifier, which picks up a change of name while
                // keeping the same assay.
                AssaySelectedItem = GetIValvariaAssayByUUID(_AssaySelectedUUID).Name;
                return;
            }

            // Reached only with an empty list: the selection and property choices are cleared
            // before the screen closes.
            MCAssayList = TempMCAssayList;
            AssaySelectedItem = null;
            PropertyNameList = new List<string>();
            PropertyNameSelectedItem = null;

            //publish event to close the screen
            VALVARIACloseScreensEventArgs args = new VALVARIACloseScreensEventArgs();
            args.PaneNames.Add(VALVARIABasicViewModel.MakeLegalPaneName(VALVARIAScreenFactoryKeys.AFAMMCPropertyProfilePlotScreen + ScreenIndex));
            IsPublishCloseScreenEvent = true;
            if (!InLoadedEventHandler)
            {
                EventAggregator.GetEvent<VALVARIACloseScreensEvent>().Publish(args);
            }

        }

        private string _AssaySelectedItem = null;
        /// <summary>
        /// Assigning a name that matches no assay, including null, stores a fresh random identifier
        /// so no assay can match it. It then empties the plot and shows the no-data message. A
        /// known name stores its identifier and reloads the property names, keeping the current
        /// property if it is still offered.
        /// </summary>
        public string AssaySelectedItem
        {
            get
            {
                return _AssaySelectedItem;
            }
            set
            {
                _AssaySelectedItem = value;
                if (GetIValvariaAssayByName(value) == null)
                {
                    _AssaySelectedUUID = Guid.NewGuid();
                    this.plotgraph.DataSeriesCollection.Clear();
                    this.plotgraph.AnnotationCollection.Clear();
                    PropertyNameList = new List<string>();
                    PropertyNameSelectedItem = null;
                    this.OutOfDateThisScreen();
                }
                else
                {
                    _AssaySelectedUUID = GetIValvariaAssayByName(value).uuid;
                    IValvariaAssayMolecularCharacterization mc = GetIValvariaAssayByName(value).MolChar;
                    if (mc.ListRegData != null)
                    {
                        List<string> TopPropertyList = mc.ListRegData.Keys.ToList();
                        this.PropertyNameList = TopPropertyList;
                        if ((TopPropertyList != null && TopPropertyList.Count > 0) && (!TopPropertyList.Contains(this.PropertyNameSelectedItem)))
                        {
                            PropertyNameSelectedItem = TopPropertyList.First();
                        }
                        if (TopPropertyList == null || TopPropertyList.Count == 0)
                        {
                            PropertyNameSelectedItem = null;
                        }
                    }
                }

                this.OnPropertyChanged("AssaySelectedItem");
            }
        }

        /// <summary>
        /// Returns the first assay with exactly this name. A missing match makes First throw, which
        /// is caught and turned into null; a null name or a null assay collection also gives null.
        /// </summary>
        private IValvariaAssay GetIValvariaAssayByName(string name)
        {
            if (name == null)
            {
                return null;
            }
            IValvariaCase iac = this.Container.Resolve<IValvariaDocument>().GetCurrentCase();
            IValvariaAssay AssaySelectedIValvariaAssay;
            if (iac.Assays != null)
            {
                try
                {
                    AssaySelectedIValvariaAssay = iac.Assays.First(a => a.Name == name);
                }
                catch (Exception)
                {
                    AssaySelectedIValvariaAssay = null;
                }
            }
            else
            {
                return null;
            }
            return AssaySelectedIValvariaAssay;
        }
        /// <summary>
        /// Same lookup as by name, but by identifier; an identifier made by the AssaySelectedItem
        /// setter for an unknown name never matches.
        /// </summary>
        private IValvariaAssay GetIValvariaAssayByUUID(Guid id)
        {
            IValvariaCase iac = this.Container.Resolve<IValvariaDocument>().GetCurrentCase();
            IValvariaAssay AssaySelectedIValvariaAssay;
            if (iac.Assays != null)
            {
                try
                {
                    AssaySelectedIValvariaAssay = iac.Assays.First(a => a.uuid == id);
                }
                catch (Exception)
                {
                    AssaySelectedIValvariaAssay = null;
                }
            }
            else
            {
                return null;
            }
            return AssaySelectedIValvariaAssay;
        }
        private Guid _AssaySelectedUUID = Guid.Empty;
        private string _PropertyNameSelectedItem = null;
        public string PropertyNameSelectedItem
        {
            get
            {
                return _PropertyNameSelectedItem;
            }
            set
            {
                _PropertyNameSelectedItem = value;
                this.OnPropertyChanged("PropertyNameSelectedItem");
            }
        }

        private List<string> _PropertyNameList = new List<string>();
        private List<string> _MCAssayList = new List<string>();
        private bool _IsInHYSYSPropertyEnvironment = true;
        /// <summary>
        /// Raises a change notification only when the value actually changes.
        /// </summary>
        public bool IsInHYSYSPropertyEnvironment
        {
            get
            {
                return _IsInHYSYSPropertyEnvironment;
            }
            set
            {
                if (value != _IsInHYSYSPropertyEnvironment)
                {
                    _IsInHYSYSPropertyEnvironment = value;
                    OnPropertyChanged("IsInHYSYSPropertyEnvironment");
                }
            }
        }
        /// <summary>
        /// Rebuilds the plot for the current selections under a wait cursor that is always
        /// restored. An exception here leaves the plot as far as it got, with no message.
        /// </summary>
        public void OnAssayOrPropertyChange()
        {
            Cursor savesorucursor = Mouse.OverrideCursor;
            Mouse.OverrideCursor = Cursors.Wait;
            try
            {

                if (GetIValvariaAssayByName(AssaySelectedItem) != null)
                {
                    UpdateDataForAssays(GetIValvariaAssayByName(AssaySelectedItem));

                    PlotRefresh();

                    LegendPosition = GraphElementPosition.BottomRight;
                    LegendPosition = GraphElementPosition.TopRight;

                    this.IsAxisXTitleVisible = true;
                    this.IsAxisYTitleVisible = true;
                    this.IsGraphTitleVisible = true;
                    UpdateAxesScaling();
                }
            }
            catch (Exception)
            {
                return;
            }
            finally
            {
                Mouse.OverrideCursor = savesorucursor;
            }
        }

        /// <summary>
        /// Lists every instance in the selected assay's RegressionExp table whose property name
        /// equals PropName exactly (case-sensitive). Each one becomes a pair of series in
        /// UpdateDataForAssays.
        /// </summary>
        public List<IValvariaPropertyInstance> GetAvailablePropertyInsList(string PropName)
        {
            List<IValvariaPropertyInstance> propInsList = new List<IValvariaPropertyInstance>();
            foreach (IValvariaPropertyInstance iapom in GetIValvariaAssayByName(AssaySelectedItem).RegressionExp.Properties.PropertyInstances)
            {
                if (iapom.Property.Name == PropName)
                {
                    propInsList.Add(iapom);
                }
            }
            return propInsList;
        }

        #endregion

        #region AxisChange

        /// <summary>
        /// PlotRefresh runs before the ranges are read so that DataRange reflects the freshly added
        /// series. X keeps its minimum and stretches its maximum by 10%: data from 30 to 600 gives
        /// limits of 30 and 660 before formatting.
        /// </summary>
        private void UpdateAxesScaling()
        {
            IGraphAxis h1 = plotgraph.Axes.GetAxis(PlotAxisID.Bottom);
            h1.Scaling = PlotAxisScaling.ManualScaling;

            IGraphAxis v = plotgraph.Axes.GetAxis(PlotAxisID.LeftSecondary);
            v.Scaling = PlotAxisScaling.ManualScaling;

            this.PlotRefresh();

            //change xy axis scale value
            if (h1.DataRange.Minimum.Valid)
            {
                xmin = VALVARIAPlotAxisScaleViewModel.FormatDouble(h1.DataRange.Minimum.Value);
                xmax = VALVARIAPlotAxisScaleViewModel.FormatDouble(h1.DataRange.Maximum.Value * 1.1);
            }
            if (v.DataRange.Minimum.Valid)
            {
                // Without a resolvable assay or a matching property instance, both Y limits are
                // simply scaled by 1.1.
                if (GetIValvariaAssayByName(AssaySelectedItem) == null)
                {
                    ymin = v.DataRange.Minimum.Value * 1.1;
                    ymax = v.DataRange.Maximum.Value * 1.1;
                    return;
                }
                string selectedPropName = this.PropertyNameSelectedItem;
                List<IValvariaPropertyInstance> propInsList = GetAvailablePropertyInsList(selectedPropName);
                if (propInsList != null && propInsList.Count == 0)
                {
                    ymin = v.DataRange.Minimum.Value * 1.1;
                    ymax = v.DataRange.Maximum.Value * 1.1;
                    return;
                }

                if (string.Equals(propInsList.First().Property.Name.ToLowerInvariant(), "kinematicviscosity") ||
                    string.Equals(propInsList.First().Property.Name.ToLowerInvariant(), "rvp") ||
                    string.Equals(propInsList.First().Property.Name.ToLowerInvariant(), "tvp"))
                {
                    // For the logarithmic properties, the minimum drops by 10% of its magnitude
                    // and the maximum grows by 10%, formatted by FormatDoublePositiveDigs. Data
                    // from 2 to 50 gives 1.8 and 55.
                    ymin = VALVARIAPlotAxisScaleViewModel.FormatDoublePositiveDigs(v.DataRange.Minimum.Value - Math.Abs(v.DataRange.Minimum.Value * 0.1));
                    ymax = VALVARIAPlotAxisScaleViewModel.FormatDoublePositiveDigs(v.DataRange.Maximum.Value * 1.1);
                }
                else
                {
                    // Linear padding moves both limits outward by 10% of their magnitude even for
                    // negative data. A maximum of -1 becomes -0.9, not -1.1.
                    ymin = VALVARIAPlotAxisScaleViewModel.FormatDouble(v.DataRange.Minimum.Value - Math.Abs(v.DataRange.Minimum.Value * 0.1));
                    ymax = VALVARIAPlotAxisScaleViewModel.FormatDouble(v.DataRange.Maximum.Value + Math.Abs(v.DataRange.Maximum.Value * 0.1));
                }
            }
        }//end of UpdateAxesScaling

        /// <summary>
        /// The title is built from the current temperature unit each time, so a unit-set change
        /// shows up once ForceUpdateForLiveChange calls this.
        /// </summary>
        protected override void IsAxisXTitleVisibleOnChange()
        {
            IValvariaCase iac = this.Container.Resolve<IValvariaDocument>().GetCurrentCase();
            IValvariaUnitValue easyuv = iac.CurrentUnits.GetUnitValueForDimension("Temperature");
            plotgraph.Axes.GetAxis(PlotAxisID.Bottom).Title = VALVARIAPlotResource.TemperatureString + "(" + easyuv.Name + ")";
            base.IsAxisXTitleVisibleOnChange();
            return;
        }

        /// <summary>
        /// Titles the vertical axis with the first matching instance's property name, plus the
        /// current unit for its dimension when it has a unit. The title is empty when no instance
        /// or property name is available.
        /// </summary>
        protected override void IsAxisYTitleVisibleOnChange()
        {
            IGraphAxis axis = plotgraph.Axes.GetAxis(PlotAxisID.LeftSecondary);

            string tmptitle = string.Empty;
            IValvariaPropertyInstance iaFirstPropInst = null;
            List<IValvariaPropertyInstance> propInsList = GetAvailablePropertyInsList(PropertyNameSelectedItem);
            if (PropertyNameList != null && PropertyNameList.Count > 0 &&
                (propInsList != null && propInsList.Count > 0))
            {
                iaFirstPropInst = propInsList.First();
                if (iaFirstPropInst.UnitValue == null || string.IsNullOrEmpty(iaFirstPropInst.UnitValue.Name))
                {
                    tmptitle = iaFirstPropInst.Property.Name;
                }
                else
                {
                    IValvariaCase iac = this.Container.Resolve<IValvariaDocument>().GetCurrentCase();
                    IValvariaUnitValue iauv = iac.CurrentUnits.GetUnitValueForDimension(iaFirstPropInst.UnitDimensionName);
                    tmptitle = iaFirstPropInst.Property.Name + "(" + iauv.Name + ")";
                }

            }
            else
            {
                tmptitle = string.Empty;
            }
            axis.Title = tmptitle;
            base.IsAxisYTitleVisibleOnChange();
        }



        #endregion

        private void RemoveDataSeriesForAssay(IValvariaAssay assay)
        {

        }

        private void RenameDataSeriesForAssay(IValvariaAssay assay)
        {
        }

        private void UpdateDataSeriesForAssay(IValvariaAssay assay)
        {
            UpdateDataForAssays(assay);
            PlotRefresh();
            UpdateAxesScaling();
        }

        /// <summary>
        /// Every value is converted through the current unit set while series are built, so a unit
        /// change needs a full rebuild, done now or on load.
        /// </summary>
        protected override void VALVARIAGlobalUnitSetChangedEventHandler(VALVARIAGlobalUnitSetChangedEventArgs args)
        {
            base.VALVARIAGlobalUnitSetChangedEventHandler(args);
            this.IsDirty = true;
            if (plotctrl.IsLoaded && this.IsDirty)
            {
                ForceUpdateForLiveChange();
            }
        }

        private bool DetermineTheGlobeTemperatureUnitChange()
        {
            return false;
        }

        /// <summary>
        /// Performs a rebuild that was held back while the control was not loaded. The flag stops
        /// RefreshAssayList from publishing a close event from inside the Loaded handler.
        /// </summary>
        protected override void plotctrl_Loaded(object sender, RoutedEventArgs e)
        {
            base.plotctrl_Loaded(sender, e);
            if (this.IsDirty)
            {
                ForceUpdateForLiveChange(true);
            }
        }

        /// <summary>
        /// Does nothing unless IsDirty is set. The assay list is checked first because it can
        /// change or drop the selection; only then are the series, titles and scaling rebuilt. If
        /// the screen is closing, IsDirty is left set and the change type is not reset.
        /// </summary>
        private void ForceUpdateForLiveChange(bool InLoadedEventHandler = false)
        {
            if (!this.IsDirty)
                return;
            //check if currentassay exist
            bool IsPublishCloseScreenEvent = false;
            RefreshAssayList(out IsPublishCloseScreenEvent, InLoadedEventHandler);
            if (IsPublishCloseScreenEvent)
                return;

            if (GetIValvariaAssayByName(AssaySelectedItem) != null)
                UpdateDataForAssays(GetIValvariaAssayByName(AssaySelectedItem));

            IsAxisXTitleVisibleOnChange();
            IsAxisYTitleVisibleOnChange();
            UpdateAxesScaling();
            PlotRefresh();
            this.IsDirty = false;
            CurrentAssayChangedType = VALVARIAAssayChangedType.UNKNOWN;
        }
        /// <summary>
        /// Replaces the plot content with a large orange no-data message placed relative to the
        /// chart. It also sets MCAssayList to null, which makes the handlers that check it ignore
        /// later events.
        /// </summary>
        private void OutOfDateThisScreen()
        {
            if (this.plotgraph == null)
            {
                return;
            }
            MCAssayList = null;
            //change all the content
            IGraphTextAnnotation anno = new GraphTextAnnotation(this.plotgraph);
            PlotTextBox tb = new PlotTextBox();
            tb.annotation = anno;
            anno.FontFamily = new FontFamily("Times New Roman");
            anno.PointSize = 40;
            anno.Text = VALVARIAPlotResource.MCPropertyPlot_NoAvailbleDataString;
            anno.Colour = Colors.DarkOrange;
            anno.Content.AddChild(tb, new Point(0, 0));
            anno.Content.RenderTransform = tb.RT;
            anno.Content.RenderTransformOrigin = new Point(0, 0);
            anno.ZOrder = AnnotationZOrder.BelowAnnotationsAboveSeries;
            anno.Visible = true;
            anno.SetPosition(new Point(0.3, 0.5), AnnotationRelativeTo.Chart);

            this.plotgraph.AnnotationCollection.Clear();
            this.plotgraph.DataSeriesCollection.Clear();
            this.plotgraph.AnnotationCollection.Add(anno);
            PlotRefresh();

        }
        /// <summary>
        /// Saves the screen as a Plot element with the Type attribute and a SelectedAssay child.
        /// The Id attribute is written only when the selected name resolves to an assay; Restore
        /// reads it back.
        /// </summary>
        public override string SID
        {
            get
            {
                VALVARIAXmlDataHelper xmlHelper = new VALVARIAXmlDataHelper();
                XmlElement plotEle = xmlHelper.CreateElement("Plot");
                plotEle.SetAttribute("Type", "AFAMMCPropertyProfilePlotViewModel");
                XmlElement AssayEle = xmlHelper.CreateElement("SelectedAssay");
                IValvariaAssay assay = GetIValvariaAssayByName(AssaySelectedItem);
                if (assay != null)
                {
                    AssayEle.SetAttribute("Id", assay.uuid.ToString());
                }
                plotEle.AppendChild(AssayEle);
                return plotEle.OuterXml;
            }
        }
        /// <summary>
        /// Reads only the first string and only the first SelectedAssay child. An empty array
        /// leaves the parameters untouched. A missing or unparsable Id stores an empty list, so
        /// InitPlotGraph then skips InitGraph.
        /// </summary>
        public override void Restore(string[] sid)
        {
            List<Guid> guidlists = new List<Guid>();
            if (sid.Count() > 0)
            {
                this._container.Resolve<IValvariaDocument>();
                string tmp = sid[0];
                VALVARIAXmlDataHelper xmlHelper = new VALVARIAXmlDataHelper();
                XmlElement plotEle = xmlHelper.ParseElement(tmp);
                if (plotEle != null && plotEle.HasChildNodes)
                {
                    foreach (XmlNode node in plotEle.ChildNodes)
                    {
                        if (string.Equals(node.Name, "SelectedAssay"))
                        {
                            Guid foogid;
                            if (Guid.TryParse(xmlHelper.GetAttributesValue(node, "Id"), out foogid))
                            {
                                guidlists.Add(foogid);
                            }
                            break;
                        }
                    }
                    this.InitGraphParameters.AssayUuidList = guidlists;
                }
            }

        }

        /// <summary>
        /// InitGraph runs only when Restore, or something else, supplied at least one assay
        /// identifier.
        /// </summary>
        public override void InitPlotGraph()
        {
            base.InitPlotGraph();
            if (this.InitGraphParameters.AssayUuidList != null && this.InitGraphParameters.AssayUuidList.Count > 0)
            {
                InitGraph(this.InitGraphParameters.AssayUuidList);
            }
        }

        /// <summary>
        /// Applies the legend switch to the label of every existing series, matching how new series
        /// are created.
        /// </summary>
        protected override void IsLegendVisibleOnChange()
        {
            foreach( IDataSeries ds in this.plotgraph.DataSeriesCollection)
            {
                if ( this.IsLegendVisible == false )
                {
                    ds.SetVisualElementVisibility( PlotSeriesVisualElements.Label, false);
                }
                else
                    ds.SetVisualElementVisibility( PlotSeriesVisualElements.Label, true);
            }
            base.IsLegendVisibleOnChange();
        }
    }//end of class
}
