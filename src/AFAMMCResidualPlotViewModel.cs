/*
 * Draws a residual plot for one molecular-characterization assay. For the chosen property, each
 * property instance's regression error is drawn as horizontal segments over the cut temperature
 * ranges, with cut-name labels and a black zero line. The selected assay is tracked by name for
 * the UI and by UUID for events, and RefreshAssayList rebuilds the assay list; when no assay
 * qualifies it clears the screen and publishes a close-screen event. Restore and InitPlotGraph
 * feed InitGraph, which must succeed before IsInitialized lets the event handlers act. Handlers
 * mark the view model dirty and call ForceUpdateForLiveChange only while the plot control is
 * loaded; otherwise the Loaded handler applies the pending update, and PlotRefresh rebuilds the
 * zero line around each base refresh.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelneLia.TorroRex.Infrastructure;
using System.Windows.Media;
using System.Collections.ObjectModel;
using Unity;
using Microsoft.Practices.Composite.Events;
using System.Windows.Controls;
using System.Windows;
using BelneLia.Visualisation.Controls.Plot;
using Microsoft.Practices.Composite.Presentation.Commands;
using Microsoft.Practices.Composite;
using System.Windows.Input;
using System.Xml;
using BelneLia.TorroRex.UI.Infrastructure;
using BelneLia.TorroRex.Utility;
using BelneLia.TorroRex.Localization;
using Microsoft.Win32;  

namespace BelneLia.TorroRex.PlotScreen
{
    /// <summary>
    /// Inherits the graph, control, legend and refresh plumbing from VALVARIAPlotParentViewModel
    /// and overrides its change hooks; close-screen events for this screen use a pane name built
    /// from ScreenIndex.
    /// </summary>
    public class AFAMMCResidualPlotViewModel : VALVARIAPlotParentViewModel
    {
        /// <summary>
        /// Set to true only as the last step of a successful InitGraph; until then the
        /// assay-change, regression-result and gallery handlers ignore their events, and any
        /// exception or early return in InitGraph leaves it false.
        /// </summary>
        private bool IsInitialized;
        /// <summary>
        /// Horizontal reference line at Y = 0; PlotRefresh replaces it on every refresh, LegendList
        /// leaves it out by reference, and its null Tag keeps FindLineDataSeries from matching it.
        /// </summary>
        private IDataSeries ZeroLineDataSeries;
        private string _AssaySelectedItem;
        private string _PropertyNameSelectedItem;

        /// <summary>
        /// Colour per property instance description, filled by AssignProperColor and handed by
        /// reference to every series tag so LegendList's setter can record colours the user picks;
        /// entries stay for the life of the view model, so an instance keeps its colour across
        /// rebuilds.
        /// </summary>
        Dictionary<string, Color> UserSelectedBrushDict = new Dictionary<string, Color>();
        /// <summary>
        /// Kind of assay change still pending, used by VALVARIAAssayChangeEventHandler so the VLE
        /// data reselection is not repeated while an update is outstanding;
        /// ForceUpdateForLiveChange resets it to Nothing.
        /// </summary>
        VALVARIAAssayChangedType CurrentAssayChangedType = VALVARIAAssayChangedType.Nothing;

        public List<string> _PropertyNameList = new List<string>();
        private List<string> _MCAssayList = new List<string>();
        /// <summary>
        /// Holds the negation of the selected assay's IsRefSYSSimEnv flag; starts true and is set
        /// by InitGraph and RefreshAssayList.
        /// </summary>
        private bool _IsInHYSYSPropertyEnvironment = true;
        /// <summary>
        /// Identity of the selected assay, so events keep finding it after its name changes;
        /// Guid.Empty until an assay is chosen, and a fresh random GUID whenever the selected name
        /// resolves to no assay.
        /// </summary>
        private Guid _AssaySelectedUUID = Guid.Empty;

        #region Properties
        /// <summary>
        /// Returns the stored colour for a description, otherwise picks one from the predefined
        /// palette and stores it, so later calls for the same description return the same colour.
        /// </summary>
        public Color AssignProperColor(string propinstDesc)
        {
            if (this.UserSelectedBrushDict.ContainsKey(propinstDesc))
            {
                return this.UserSelectedBrushDict[propinstDesc];
            }

            ObservableCollection<Color> colors = PlotPredefinedValues.PredefinedFillBrushs;
            // Offsetting by the series count spreads colours: with 8 predefined colours and 3
            // series present the index is (3 + 2) % 8 = 5, and with 6 series it wraps to 0.
            Color color = colors[(this.DataSeriesCollection.Count + 2) % colors.Count];
            this.UserSelectedBrushDict.Add(propinstDesc, color);
            return this.UserSelectedBrushDict[propinstDesc];
        }

        /// <summary>
        /// Filters the selected assay's RegressionExp property instances to those whose property is
        /// named PropName; each returned instance becomes one residual series. It reads
        /// AssaySelectedItem instead of taking an assay, so it depends on that name resolving to an
        /// assay in the current case.
        /// </summary>
        public List<IValvariaPropertyInstance> GetAvailablePropertyInsList(string PropName)
        {
            List<IValvariaPropertyInstance> propInsList = new List<IValvariaPropertyInstance>();
            foreach (IValvariaPropertyInstance ins in this.GetIValvariaAssayByName(this.AssaySelectedItem).RegressionExp.Properties.PropertyInstances)
            {
                if (ins.Property.Name == PropName)
                {
                    propInsList.Add(ins);
                }
            }
            return propInsList;
        }

        /// <summary>
        /// Names come from the keys of the selected assay's ListRegData; the setter notifies on
        /// every assignment, including the null set when RefreshAssayList clears the screen.
        /// </summary>
        public List<string> PropertyNameList
        {
            get
            {
                return this._PropertyNameList;
            }
            set
            {
                this._PropertyNameList = value;
                this.OnPropertyChanged("PropertyNameList");
            }
        }

        /// <summary>
        /// Reference comparison: a new list with the same names still raises a change, while
        /// reassigning the same instance does not.
        /// </summary>
        public List<string> MCAssayList
        {
            get
            {
                return this._MCAssayList;
            }
            set
            {
                if (this._MCAssayList != value)
                {
                    this._MCAssayList = value;
                    this.OnPropertyChanged("MCAssayList");
                }
            }
        }

        public bool IsInHYSYSPropertyEnvironment
        {
            get
            {
                return this._IsInHYSYSPropertyEnvironment;
            }
            set
            {
                if (value != this._IsInHYSYSPropertyEnvironment)
                {
                    this._IsInHYSYSPropertyEnvironment = value;
                    this.OnPropertyChanged("IsInHYSYSPropertyEnvironment");
                }
            }
        }

        /// <summary>
        /// Builds legend entries from the current series, skipping the zero line by reference, so
        /// the legend lists only residual series.
        /// </summary>
        public override List<PlotLegend> LegendList
        {
            get
            {
                List<PlotLegend> list = new List<PlotLegend>();
                this.DataSeriesCollection.ToList().ForEach(ds =>
                {
                    if (ds != this.ZeroLineDataSeries)
                    {
                        PlotLegend legend = new PlotLegend
                        {
                            LegendDataSeries = ds as DataSeries,
                            LegendText = ds.Label,
                            PlotColor = ds.LineColour,
                            LineWidth = ds.LineWidth
                        };
                        list.Add(legend);
                    }
                });
                return list;
            }
            // Pushes edited legend text and colour back onto each series and, through the series
            // tag, into the shared colour dictionary so AssignProperColor returns the edited
            // colour on the next rebuild. Only descriptions already in the dictionary are updated;
            // a series without a PlotDataSeriesTag or dictionary keeps the edit on the series
            // alone.
            set
            {
                foreach (PlotLegend legend in value)
                {
                    legend.LegendDataSeries.Label = legend.LegendText;
                    legend.LegendDataSeries.LineColour = legend.PlotColor;
                    legend.LegendDataSeries.SymbolColour = legend.PlotColor;
                    legend.LegendDataSeries.FillBrush = new SolidColorBrush(legend.PlotColor);
                    PlotDataSeriesTag tag = legend.LegendDataSeries.Tag as PlotDataSeriesTag;
                    if (tag != null && tag.UserSelectedBrushDict != null)
                    {
                        IValvariaPropertyInstance prop = tag.PropertyInstance;
                        if (prop != null && tag.UserSelectedBrushDict.ContainsKey(prop.Description))
                        {
                            tag.UserSelectedBrushDict[prop.Description] = legend.PlotColor;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// An assay counts as having regression results only when RegStatusFlag is 1 or 2; any
        /// other value keeps it out of the assay list.
        /// </summary>
        private static bool HasRegressionResults(IValvariaAssay assay)
        {
            return assay.MolChar.RegStatusFlag == 1 || assay.MolChar.RegStatusFlag == 2;
        }

        /// <summary>
        /// Rebuilds the list of assays this screen may show and settles the selection. An assay
        /// qualifies when molecular characterization is on, MolChar is present and it has
        /// regression results. In the run mode tested below, with a resolvable selection, a
        /// selection whose IsRefSYSSimEnv is false admits every qualifying assay with that flag
        /// false, and a flagged selection admits only itself. Otherwise every qualifying assay is
        /// listed. The out flag tells callers the screen is closing.
        /// </summary>
        private void RefreshAssayList(out bool IsPublishCloseScreenEvent, bool InLoadedEventHandler = false)
        {
            IsPublishCloseScreenEvent = false;
            List<string> list = new List<string>();
            IValvariaCase valvariaCase = this.Container.Resolve<IValvariaDocument>().GetCurrentCase();
            IValvariaOptions options = this._container.Resolve<IValvariaOptions>();
            IValvariaAssay selectedAssay = valvariaCase.FindAssay(this.AssaySelectedItem);

            if (valvariaCase.Assays != null && valvariaCase.Assays.Count() > 0)
            {
                if (options.RunMode == VALVARIARunMode.HYSYS && selectedAssay != null)
                {
                    // The environment flag follows the selected assay, and the flag also decides
                    // which of the two filters below builds the list.
                    this.IsInHYSYSPropertyEnvironment = !selectedAssay.IsRefSYSSimEnv;
                    if (!selectedAssay.IsRefSYSSimEnv)
                    {
                        valvariaCase.Assays.ToList().ForEach(a =>
                        {
                            if (a.MolecularCharacterization && !a.IsRefSYSSimEnv && a.MolChar != null && HasRegressionResults(a))
                            {
                                list.Add(a.Name);
                            }
                        });
                    }
                    else
                    {
                        valvariaCase.Assays.ToList().ForEach(a =>
                        {
                            if (a.MolecularCharacterization && a.Name == this.AssaySelectedItem && a.MolChar != null && HasRegressionResults(a))
                            {
                                list.Add(a.Name);
                            }
                        });
                    }
                }
                else
                {
                    valvariaCase.Assays.ToList().ForEach(a =>
                    {
                        if (a.MolecularCharacterization && a.MolChar != null && HasRegressionResults(a))
                        {
                            list.Add(a.Name);
                        }
                    });
                }
            }

            // The current assay is resolved by UUID rather than by name, so a renamed selection is
            // still recognized; the random GUID stored for an unknown name resolves to null.
            IValvariaAssay currentAssay = this.GetIValvariaAssayByUUID(this._AssaySelectedUUID);
            // Three outcomes: the previous selection is missing from the list, so the first name
            // is selected; it is still listed, so it is reselected under its current name, which
            // also reloads the property names; or the list is empty and everything is cleared.
            // Example: list [A, B] with current assay C selects A.
            if (list.Count > 0 && (currentAssay == null || !list.Contains(currentAssay.Name)))
            {
                this.MCAssayList = list;
                this.AssaySelectedItem = list.First();
                return;
            }

            if (currentAssay != null && list.Contains(currentAssay.Name))
            {
                this.MCAssayList = list;
                this.AssaySelectedItem = currentAssay.Name;
                return;
            }

            // Setting AssaySelectedItem to null goes through its setter, which finds no assay,
            // stores a random UUID, clears the graph and shows the no-data annotation; the
            // explicit notifications that follow let bound controls see the null values.
            this.MCAssayList = null;
            this.AssaySelectedItem = null;
            this.PropertyNameList = null;
            this.PropertyNameSelectedItem = null;
            this.OnPropertyChanged("AssaySelectedItem");
            this.OnPropertyChanged("PropertyNameList");
            this.OnPropertyChanged("PropertyNameSelectedItem");

            VALVARIACloseScreensEventArgs e = new VALVARIACloseScreensEventArgs();
            // The pane name is the residual-plot screen key plus ScreenIndex, built the same way
            // in AFAMMCRunModeChangedEventHandler, so both close events target this screen's pane.
            e.PaneNames.Add(VALVARIABasicViewModel.MakeLegalPaneName(VALVARIAScreenFactoryKeys.AFAMMCResidualPlotScreen + this.ScreenIndex.ToString()));
            IsPublishCloseScreenEvent = true;
            // Inside the Loaded handler the event is not published, but the out flag is still set
            // so ForceUpdateForLiveChange stops; the screen then keeps the no-data text instead of
            // closing.
            if (!InLoadedEventHandler)
            {
                this.EventAggregator.GetEvent<VALVARIACloseScreensEvent>().Publish(e);
            }
        }

        /// <summary>
        /// Replaces all plot content with one large dark orange no-data message placed at (0.3,
        /// 0.5) relative to the graph; it does nothing while the graph is null. Series and
        /// annotations are cleared before the message is added, so after the refresh the message is
        /// the only thing shown.
        /// </summary>
        private void OutOfDateThisScreen()
        {
            if (this.plotgraph == null)
            {
                return;
            }

            IGraphTextAnnotation ant = new GraphTextAnnotation(this.plotgraph);
            PlotTextBox tb = new PlotTextBox();
            tb.annotation = ant;
            ant.FontFamily = new FontFamily("Times New Roman");
            ant.PointSize = 40;
            ant.Text = VALVARIAPlotResource.MCPropertyPlot_NoAvailbleDataString;
            ant.Colour = Colors.DarkOrange;
            ant.Content.AddChild(tb, new Point(0.0, 0.0));
            ant.Content.RenderTransform = tb.RT;
            ant.Content.RenderTransformOrigin = new Point(0.0, 0.0);
            ant.ZOrder = AnnotationZOrder.AboveAll;
            ant.Visible = true;
            ant.SetPosition(new Point(0.3, 0.5), AnnotationRelativeTo.Graph);
            this.plotgraph.AnnotationCollection.Clear();
            this.plotgraph.DataSeriesCollection.Clear();
            this.plotgraph.AnnotationCollection.Add(ant);
            this.PlotRefresh();
        }

        /// <summary>
        /// Setting the selection drives the dependent state. An unknown or null name empties the
        /// graph and property list and shows the no-data message, while a known name records its
        /// UUID and reloads the property names from the assay's regression data. It does not
        /// rebuild the series; UpdateDataForAssays does that.
        /// </summary>
        public string AssaySelectedItem
        {
            get
            {
                return this._AssaySelectedItem;
            }
            set
            {
                this._AssaySelectedItem = value;
                if (this.GetIValvariaAssayByName(value) == null)
                {
                    // A random GUID matches no assay, so later UUID lookups in the event handlers
                    // treat the selection as gone.
                    this._AssaySelectedUUID = Guid.NewGuid();
                    this.plotgraph.DataSeriesCollection.Clear();
                    this.plotgraph.AnnotationCollection.Clear();
                    this.PropertyNameList = new List<string>();
                    this.PropertyNameSelectedItem = null;
                    this.OutOfDateThisScreen();
                }
                else
                {
                    this._AssaySelectedUUID = this.GetIValvariaAssayByName(value).uuid;
                    IValvariaAssayMolecularCharacterization molchar = this.GetIValvariaAssayByName(value).MolChar;
                    if (molchar.ListRegData != null)
                    {
                        List<string> propertyNames = molchar.ListRegData.Keys.ToList();
                        this.PropertyNameList = propertyNames;
                        // Keeps the current property when the new assay also has it, otherwise
                        // falls back to the first name. Example: with Q selected, switching to an
                        // assay with [P, Q] keeps Q, while switching to one with [P] selects P.
                        if (propertyNames != null && propertyNames.Count > 0 && !propertyNames.Contains(this.PropertyNameSelectedItem))
                        {
                            this.PropertyNameSelectedItem = propertyNames.First();
                        }

                        if (propertyNames == null || propertyNames.Count == 0)
                        {
                            this.PropertyNameSelectedItem = null;
                        }
                    }
                }
                this.OnPropertyChanged("AssaySelectedItem");
            }
        }

        /// <summary>
        /// Returns the first assay in the current case with exactly this name, or null for a null
        /// name, a case without assays or no match; First throws when nothing matches, and the
        /// catch turns any exception into null.
        /// </summary>
        private IValvariaAssay GetIValvariaAssayByName(string name)
        {
            if (name == null)
            {
                return null;
            }

            IValvariaCase valvariaCase = this.Container.Resolve<IValvariaDocument>().GetCurrentCase();
            if (valvariaCase.Assays == null)
            {
                return null;
            }

            try
            {
                return valvariaCase.Assays.First(a => a.Name == name);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Same lookup by UUID; Guid.Empty or the random GUID stored by the AssaySelectedItem
        /// setter gives null.
        /// </summary>
        private IValvariaAssay GetIValvariaAssayByUUID(Guid id)
        {
            IValvariaCase valvariaCase = this.Container.Resolve<IValvariaDocument>().GetCurrentCase();
            if (valvariaCase.Assays == null)
            {
                return null;
            }

            try
            {
                return valvariaCase.Assays.First(a => a.uuid == id);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Only stores and notifies; the series are rebuilt by OnAssayOrPropertyChange or
        /// ForceUpdateForLiveChange, and IsAxisYTitleVisibleOnChange reads this value for the Y
        /// title.
        /// </summary>
        public string PropertyNameSelectedItem
        {
            get
            {
                return this._PropertyNameSelectedItem;
            }
            set
            {
                this._PropertyNameSelectedItem = value;
                this.OnPropertyChanged("PropertyNameSelectedItem");
            }
        }

        /// <summary>
        /// Rebuilds the plot for the current assay and property under a wait cursor, then restores
        /// the legend, titles and axis limits. Nothing happens when the selected name resolves to
        /// no assay, exceptions are swallowed, and the finally block always puts back the previous
        /// cursor.
        /// </summary>
        public void OnAssayOrPropertyChange()
        {
            Cursor originCursor = Mouse.OverrideCursor;
            Mouse.OverrideCursor = Cursors.Wait;
            try
            {
                if (this.GetIValvariaAssayByName(this.AssaySelectedItem) != null)
                {
                    this.UpdateDataForAssays(this.GetIValvariaAssayByName(this.AssaySelectedItem));
                    this.PlotRefresh();
                    // Moving the legend to Top and then Right makes the final assignment a change
                    // from a different value, even when the legend already sat on the right.
                    this.LegendPosition = GraphElementPosition.Top;
                    this.LegendPosition = GraphElementPosition.Right;
                    this.IsAxisXTitleVisible = true;
                    this.IsAxisYTitleVisible = true;
                    this.IsGraphTitleVisible = true;
                    this.UpdateAxesScaling();
                }
            }
            catch (Exception) { }
            finally
            {
                Mouse.OverrideCursor = originCursor;
            }
        }
        #endregion

        #region ctor
        /// <summary>
        /// Sets the plot type, lays out the axes through InitBasicGraph and subscribes three
        /// handlers that UnRegisterEvents removes again; assay data is loaded later by InitGraph.
        /// </summary>
        public AFAMMCResidualPlotViewModel(IUnityContainer container, IEventAggregator eventAggregator)
            : base(container, eventAggregator)
        {
            base.Type = "AFAMMCResidualPlotViewModel";

            this.plottype = PlotType.ResidualPlot;

            this.plotctrl.SnapsToDevicePixels = true;

            this.InitBasicGraph();

            this.EventAggregator.GetEvent<VALVARIAUpdatePlotGalleryEvent>().Subscribe(this.VALVARIAUpdatePlotGalleryEventHandler);

            this.EventAggregator.GetEvent<AFAMMCRegressionResultsUpdatedEvent>().Subscribe(this.AFAMMCRegressionResultsUpdatedEventHandler);
            this.EventAggregator.GetEvent<AFAMMCRunModeChangedEvent>().Subscribe(AFAMMCRunModeChangedEventHandler);// Reg error plots do not update correctly after a property environment is deleted
        }


        /// <summary>
        /// Unsubscribes the same three handlers the constructor subscribed, after the base class
        /// removes its own.
        /// </summary>
        public override void UnRegisterEvents()
        {
            base.UnRegisterEvents();

            this.EventAggregator.GetEvent<VALVARIAUpdatePlotGalleryEvent>().Unsubscribe(this.VALVARIAUpdatePlotGalleryEventHandler);

            this.EventAggregator.GetEvent<AFAMMCRegressionResultsUpdatedEvent>().Unsubscribe(this.AFAMMCRegressionResultsUpdatedEventHandler);
            this.EventAggregator.GetEvent<AFAMMCRunModeChangedEvent>().Unsubscribe(AFAMMCRunModeChangedEventHandler);// Reg error plots do not update correctly after a property environment is deleted
        }


        // Reg error plots do not update correctly after a property environment is deleted
        private void AFAMMCRunModeChangedEventHandler(AFAMMCRunModeChangedEventArgs args)
        {
            // Closes this screen when a run-mode change names the selected assay, matched by UUID
            // so a renamed assay still counts; nothing is rebuilt.
            if (this.GetIValvariaAssayByUUID(this._AssaySelectedUUID) != null && args.AssayIDLst != null && args.AssayIDLst.Count > 0 && args.AssayIDLst.Contains(GetIValvariaAssayByUUID(this._AssaySelectedUUID).uuid))
            {
                VALVARIACloseScreensEventArgs e = new VALVARIACloseScreensEventArgs();
                e.PaneNames.Add(VALVARIABasicViewModel.MakeLegalPaneName(VALVARIAScreenFactoryKeys.AFAMMCResidualPlotScreen + this.ScreenIndex.ToString()));
                EventAggregator.GetEvent<VALVARIACloseScreensEvent>().Publish(e);
            }
        }

        /// <summary>
        /// Ignores empty notifications, and any notification before initialization or after the
        /// assay list was cleared. A change to the selected assay is recorded as MCChanged and
        /// applied at once if the control is loaded, otherwise left dirty for the Loaded handler. A
        /// change to another assay only rebuilds the assay list, which can add an assay that now
        /// has results or close the screen.
        /// </summary>
        private void AFAMMCRegressionResultsUpdatedEventHandler(AFAMMCRegressionResultsUpdatedEventArgs args)
        {
            if (args == null || args.AssayIDLst == null || args.AssayIDLst.Count == 0)
            {
                return;
            }
            if (this.IsInitialized && this.MCAssayList != null && this.MCAssayList.Count > 0 && args.AssayIDLst != null && args.AssayIDLst.Count > 0)
            {
                this.IsDirty = true;

                if (args.AssayIDLst.Contains(this._AssaySelectedUUID))
                {
                    this.CurrentAssayChangedType = VALVARIAAssayChangedType.MCChanged;
                    if (this.plotctrl.IsLoaded && this.IsDirty)
                    {
                        this.ForceUpdateForLiveChange();
                    }
                }
                else
                {
                    bool isPublishCloseScreenEvent = false;
                    this.RefreshAssayList(out isPublishCloseScreenEvent);
                }
            }
        }

        /// <summary>
        /// Runs after the base handler and acts only once initialized with a non-empty list. A
        /// selection whose UUID no longer resolves means the assay was deleted, and a forced update
        /// lets RefreshAssayList pick another assay or close the screen. Changes to the selected
        /// assay set CurrentAssayChangedType and force an update, and changes to other assays
        /// rebuild the list.
        /// </summary>
        protected override void VALVARIAAssayChangeEventHandler(VALVARIAAssayChangeEventArgs args)
        {
            base.VALVARIAAssayChangeEventHandler(args);
            if (this.IsInitialized && this.MCAssayList != null && this.MCAssayList.Count > 0)
            {
                IValvariaAssay assay = GetIValvariaAssayByUUID(this._AssaySelectedUUID);

                if (this.AssaySelectedItem != null && assay == null)
                {
                    // Delete 
                    this.IsDirty = true;
                    if (this.plotctrl.IsLoaded && this.IsDirty)
                    {
                        this.ForceUpdateForLiveChange();
                    }
                    return;
                }

                if (assay != null && args.AssaysID.Contains(assay.uuid))
                {
                    switch (args.ChangedType)
                    {
                        case VALVARIAAssayChangedType.VLEDataChanged:// fix  TTP01140844 - Reg Err plot does not change unit after change unit set.
                            // The reselection below runs only when no VLE, unit set or MC change
                            // is already pending; CurrentAssayChangedType returns to Nothing after
                            // the next forced update, which allows it again.
                            if (this.CurrentAssayChangedType != VALVARIAAssayChangedType.VLEDataChanged
                                && this.CurrentAssayChangedType != VALVARIAAssayChangedType.UserUnitSetChanged
                                && this.CurrentAssayChangedType != VALVARIAAssayChangedType.MCChanged)// fix  TTP01140844 - Reg Err plot does not change unit after change unit set.    
                            {
                                this.CurrentAssayChangedType = args.ChangedType;

                                this.IsDirty = true;
                                // Reassigning the current name through the setter reloads the
                                // property names from the assay's regression data before the plot
                                // is rebuilt.
                                this.AssaySelectedItem = this.GetIValvariaAssayByUUID(this._AssaySelectedUUID).Name;
                                this.ForceUpdateForLiveChange();
                            }

                            break;
                        case VALVARIAAssayChangedType.MCChanged:
                            this.CurrentAssayChangedType = args.ChangedType;
                       
                            this.IsDirty = true;
                            break;
                        case VALVARIAAssayChangedType.UserUnitSetChanged:
                            if (this.CurrentAssayChangedType != VALVARIAAssayChangedType.UserUnitSetChanged)
                            {
                                this.CurrentAssayChangedType = args.ChangedType;
                            }
                            break;
                        case VALVARIAAssayChangedType.SelectionChanged:// Fix  TTP01140125 - Plot legend not updated correctely when plot is changed in plot screen
                            break;
                        default:
                            break;
                    }

                    // Every change to the selected assay, including selection changes and unlisted
                    // kinds, ends with the dirty flag set and an immediate update when the control
                    // is loaded.
                    this.IsDirty = true;
                    if (this.plotctrl.IsLoaded && this.IsDirty)
                    {
                        this.ForceUpdateForLiveChange();
                    }
                }
                else
                {
                    bool isPublishCloseScreenEvent = false;
                    this.RefreshAssayList(out isPublishCloseScreenEvent);
                }
            }
        }


        /// <summary>
        /// Forces an update when the gallery event names, by UUID, any assay in the current list,
        /// not only the selected one.
        /// </summary>
        private void VALVARIAUpdatePlotGalleryEventHandler(VALVARIAUpdatePlotGalleryEventArgs e)
        {
            if (this.IsInitialized && this.MCAssayList != null && this.MCAssayList.Count > 0)
            {
                foreach (string assayName in this.MCAssayList)
                {
                    if (this.GetIValvariaAssayByName(assayName) != null && this.GetIValvariaAssayByName(assayName).uuid == e.MCAssayID)
                    {
                        this.IsDirty = true;
                        if (this.plotctrl.IsLoaded && this.IsDirty)
                        {
                            this.ForceUpdateForLiveChange();
                        }
                    }
                }
            }
        }
        #endregion

        #region Command
        #region Override
        protected override void InitializeCommand()
        {
            base.InitializeCommand();
        }
        #endregion

        // for Control RiseCanExecuteChange
        private void RaiseCanExecuteCommand()
        {
            (this.SelectAssayCommand as DelegateCommand<object>).RaiseCanExecuteChanged();
            (this.AddTextCommand as DelegateCommand<object>).RaiseCanExecuteChanged();
            (this.EditLegendCommand as DelegateCommand<object>).RaiseCanExecuteChanged();
        }
        #endregion

        #region Refresh

        /// <summary>
        /// Sets the fixed look of the graph: the residual title, a border axes style, and linear X
        /// and Y axes with the predefined colours, with minor grid lines on X only. The axis titles
        /// start empty and are filled by IsAxisXTitleVisibleOnChange and
        /// IsAxisYTitleVisibleOnChange.
        /// </summary>
        private void InitBasicGraph()
        {
            #region  set look and feel
            Graph graph = this.plotgraph;

            graph.Title = VALVARIAPlotResource.PlotGraphTitleResidual;
            graph.AxesStyle = PlotAxesStyle.PlotDisplayBorder;
            #region  X axe
            IGraphAxis axis1 = graph.Axes.GetAxis(PlotAxisID.X1);
            axis1.Title = string.Empty;
            axis1.Scaling = PlotAxisScaling.Linear;
            axis1.AxisAnnotator = new LinearAxisAnnotator();
            axis1.SetVisualElementVisibility(PlotAxisVisualElements.MinorGridLines, true);
            axis1.SetVisualElementVisibility(PlotAxisVisualElements.Edge, true);
            axis1.SetVisualElementColour(PlotAxisVisualElements.Edge, PlotPredefinedValues.ColorEdge);
            axis1.SetVisualElementColour(PlotAxisVisualElements.Labels, PlotPredefinedValues.ColorLabels);
            axis1.SetVisualElementColour(PlotAxisVisualElements.MajorGridLines, PlotPredefinedValues.ColorMajorGridLines);
            axis1.SetVisualElementColour(PlotAxisVisualElements.MajorTicks, PlotPredefinedValues.ColorMajorTicks);
            axis1.SetVisualElementColour(PlotAxisVisualElements.MinorGridLines, PlotPredefinedValues.ColorMinorGridLines);
            axis1.SetVisualElementColour(PlotAxisVisualElements.MinorTicks, PlotPredefinedValues.ColorMinorTicks);
            axis1.SetVisualElementColour(PlotAxisVisualElements.Title, PlotPredefinedValues.ColorTitle);
            #endregion
            #region Y axe
            IGraphAxis axis2 = graph.Axes.GetAxis(PlotAxisID.Y1);
            axis2.Title = string.Empty;
            axis2.Scaling = PlotAxisScaling.Linear;
            axis2.AxisAnnotator = new LinearAxisAnnotator();
            axis2.SetVisualElementVisibility(PlotAxisVisualElements.Edge, true);
            axis2.SetVisualElementColour(PlotAxisVisualElements.Edge, PlotPredefinedValues.ColorEdge);
            axis2.SetVisualElementColour(PlotAxisVisualElements.Labels, PlotPredefinedValues.ColorLabels);
            axis2.SetVisualElementColour(PlotAxisVisualElements.MajorGridLines, PlotPredefinedValues.ColorMajorGridLines);
            axis2.SetVisualElementColour(PlotAxisVisualElements.MajorTicks, PlotPredefinedValues.ColorMajorTicks);
            axis2.SetVisualElementColour(PlotAxisVisualElements.MinorGridLines, PlotPredefinedValues.ColorMinorGridLines);
            axis2.SetVisualElementColour(PlotAxisVisualElements.MinorTicks, PlotPredefinedValues.ColorMinorTicks);
            axis2.SetVisualElementColour(PlotAxisVisualElements.Title, PlotPredefinedValues.ColorTitle);
            #endregion
            #endregion
        }

        /// <summary>
        /// Opens the screen for the first UUID in the list. It selects that assay and its first
        /// regression property, replaces the assay list through RefreshAssayList, builds the
        /// series, and sets the default legend, titles, grid and axis limits. If no assay has the
        /// UUID, First throws and the catch ends the method. That, a null ListRegData or a close
        /// from RefreshAssayList leaves IsInitialized false, so events stay ignored.
        /// </summary>
        public void InitGraph(List<Guid> AssayUuidList)
        {
            Cursor originCursor = Mouse.OverrideCursor;
            Mouse.OverrideCursor = Cursors.Wait;
            try
            {
                IValvariaCase valvariaCase = this.Container.Resolve<IValvariaDocument>().GetCurrentCase();

                Guid uuid = AssayUuidList.First();
                IValvariaAssay curAssay = valvariaCase.Assays.First(assay => assay.uuid == uuid);
                if (curAssay == null)
                {
                    return;
                }

                this.IsInHYSYSPropertyEnvironment = !curAssay.IsRefSYSSimEnv;

                // A one-name list comes first so the setter below can resolve the assay;
                // RefreshAssayList later replaces it with the qualifying assays and keeps this one
                // selected when it is among them.
                this.MCAssayList = new List<string> { curAssay.Name };

                this.AssaySelectedItem = this.MCAssayList.First();// fix  TTP01140780  A null reference error occurs when we change View type to PhaseEnvelopePlots and click OK button

                IValvariaAssayMolecularCharacterization molchar = curAssay.MolChar;
                if (molchar.ListRegData != null)
                {
                    List<string> propertyNames = molchar.ListRegData.Keys.ToList();
                    this.PropertyNameList = propertyNames;

                    if (propertyNames.Count > 0)
                    {
                        // Unlike the AssaySelectedItem setter, which keeps a previously selected
                        // property, initialization always starts on the first property name.
                        this.PropertyNameSelectedItem = propertyNames.First();
                    }
                    else
                    {
                        this.PropertyNameSelectedItem = null;// fix TTP01140179 - Plot will not work with no property
                    }
                }
                else
                {
                    return;
                }

                bool isPublishCloseScreenEvent = false;
                // Stops here when no assay qualifies, because this call has already published the
                // close event.
                this.RefreshAssayList(out isPublishCloseScreenEvent);
                if (isPublishCloseScreenEvent)
                {
                    return;
                }

                this.UpdateDataForAssays(this.GetIValvariaAssayByName(this.AssaySelectedItem));
                this.PlotRefresh();
                // default setting
                // Display Legend
                this.LegendPosition = GraphElementPosition.Top;
                this.LegendPosition = GraphElementPosition.Right;
                // display xy
                this.IsAxisXTitleVisible = true;
                this.IsAxisYTitleVisible = true;
                this.IsGraphTitleVisible = true;

                // auto adjust init
                this.UpdateAxesScaling();

                this.GridTypeSelectedIndex = 3;// Fix  TTP01140903 - Plot set to wrong initial settings in plot screen
                this.PlotRefresh();
                this.IsInitialized = true;
                this.RaiseCanExecuteCommand();
            }
            catch (Exception) { }
            finally
            {
                Mouse.OverrideCursor = originCursor;
            }
        }

        /// <summary>
        /// Creates the zero line on first use, otherwise reuses the field, and gives it two points
        /// at Y = 0 from min to max, drawn as a thin solid black line without symbols or a legend
        /// entry. Its null Tag keeps it out of FindLineDataSeries, which requires a
        /// PlotDataSeriesTag.
        /// </summary>
        private void DefaultZeroLineSettings(double min, double max)
        {
            IDataSeries ds = this.ZeroLineDataSeries;
            if (ds == null)
            {
                this.ZeroLineDataSeries = this.plotgraph.NewDataSeries();
                ds = this.ZeroLineDataSeries;
            }
            ds.Tag = null;// to identify ds type
            ds.LineStyle = LineStyle.Solid;
            Color color = Colors.Black;
            ds.LineColour = color;
            ds.FillBrush = new SolidColorBrush(color);
            ds.SymbolColour = color;
            ds.LineWidth = 1; // fix TTP01130902.  set line width 1 instead of 3.
            ds.SymbolStyle = SymbolStyle.NoSymbol;//  fix TTP01130909 turn off symbol for line serie in residual plot

            ds.Visible = true;
            ds.SetVisualElementVisibility(PlotSeriesVisualElements.Legend, false);
            var dataStore = ds.DataSource as IPlotDataStore;
            dataStore.DataSourceType = PlotDataSourceType.Array;
            // The first point is added with true and the second with false, the same pattern
            // FillErrorDataForAssay uses for each segment's start and end.
            dataStore.AddPoint(min, 0, null, string.Empty, true, null, true);
            dataStore.AddPoint(max, 0, null, string.Empty, false, null, true);
        }


        /// <summary>
        /// Styles a residual series and tags it with its assay and property instance. The label is
        /// the assay name, then "@" and the parameter value in current units, then the unit name in
        /// parentheses when present. For example, assay A with parameter value 20 and unit C gives
        /// "A@20(C)", and a null instance gives "A".
        /// </summary>
        private void DefaultLineSettings(IDataSeries ds, IValvariaAssay assay, IValvariaPropertyInstance prop, Color color)
        {
            string val = string.Empty;
            if (prop != null)
            {
                if (prop.Parameter != null)
                {
                    if (!string.IsNullOrEmpty(prop.Parameter.ValueInCurrentUnits.ToString()))
                    {
                        val += "@" + prop.Parameter.ValueInCurrentUnits.ToString();
                    }
                }

                if (prop.ParameterUnitValue != null && !string.IsNullOrEmpty(prop.ParameterUnitValue.Name))
                {
                    val += "(" + prop.ParameterUnitValue.Name + ")";
                }
            }
            PlotDataSeriesTag tag = new PlotDataSeriesTag();
            tag.Assay = assay;
            tag.IsDataSeriesAlwaysHidden = false;
            tag.IsLegendAlwaysHidden = false;
            tag.SeriesType = 1;// line
            tag.DefaultLableString = assay.Name + val;
            tag.PropertyInstance = prop;
            ds.Tag = tag;
            ds.Label = tag.DefaultLableString;
            ds.LineStyle = LineStyle.Solid;// Solid
            Color c = color;
            ds.LineColour = c;
            ds.FillBrush = new SolidColorBrush(c);
            ds.SymbolColour = c;
            ds.SymbolStyle = SymbolStyle.NoSymbol;

            ds.Visible = true;
            var dataStore = ds.DataSource as IPlotDataStore;
            dataStore.DataSourceType = PlotDataSourceType.Array;
        }
        #endregion

        #region Data Binding

        /// <summary>
        /// Sets the X title to the temperature text followed by the case's current temperature unit
        /// in parentheses, which is why ForceUpdateForLiveChange calls it to relabel the axis after
        /// a unit set change.
        /// </summary>
        protected override void IsAxisXTitleVisibleOnChange()
        {
            IValvariaCase valvariaCase = this.Container.Resolve<IValvariaDocument>().GetCurrentCase();
            IValvariaUnitValue curUnitValue = valvariaCase.CurrentUnits.GetUnitValueForDimension("Temperature");

            this.plotgraph.Axes.GetAxis(PlotAxisID.X1).Title = VALVARIAPlotResource.TemperatureString + "(" + curUnitValue.Name + ")";

            base.IsAxisXTitleVisibleOnChange();
        }

        /// <summary>
        /// The Y title is the selected property name, a space and the residual text; with no
        /// property selected the title starts with the space.
        /// </summary>
        protected override void IsAxisYTitleVisibleOnChange()
        {
            this.plotgraph.Axes.GetAxis(PlotAxisID.Y1).Title = this.PropertyNameSelectedItem + " " + VALVARIAPlotResource.Text_MC_ResidualPlotAxisYString;

            base.IsAxisYTitleVisibleOnChange();
        }
        #endregion

        #region plot data process

        private void RefrestAll()
        {
            this.PlotRefresh();

            if (this.DataSeriesCollection != null && this.DataSeriesCollection.Count > 0)
            {
                this.DataSeriesCollection.First().Label = this.SelectedAssays.First().Name;
            }

            // Display Legend
            this.LegendPosition = GraphElementPosition.Top;
            this.LegendPosition = GraphElementPosition.Right;

            // auto adjust init
            this.UpdateAxesScaling();
        }
        #region update data
        /// <summary>
        /// Rebuilds the series for the selected property, one per property instance, after clearing
        /// the existing series and annotations, which removes old cut labels and any no-data
        /// message. With no instances the plot is left empty, and PlotRefresh adds the zero line
        /// afterwards.
        /// </summary>
        private void UpdateDataForAssays(IValvariaAssay assay)
        {
            string propName = this.PropertyNameSelectedItem;
            List<IValvariaPropertyInstance> propInsList = this.GetAvailablePropertyInsList(propName);
            this.DataSeriesCollection.Clear();
            this.plotgraph.AnnotationCollection.Clear();
            if (propInsList != null && propInsList.Count == 0)
            {
                return;
            }

            foreach (IValvariaPropertyInstance ins in propInsList)
            {
                IDataSeries ds = this.plotgraph.NewDataSeries();
                // The colour is keyed by instance description, so the same instance keeps its
                // colour across rebuilds and legend edits.
                Color c = this.AssignProperColor(ins.Description);

                PlotDataSeriesTag tag = new PlotDataSeriesTag();

                this.DefaultLineSettings(ds, assay, ins, c);

                // This tag replaces the one set by DefaultLineSettings. It keeps the assay,
                // instance and series type that FindLineDataSeries matches on and adds the shared
                // colour dictionary used by LegendList's setter.
                tag = new PlotDataSeriesTag();
                tag.Assay = assay;
                tag.UserSelectedBrushDict = this.UserSelectedBrushDict;
                tag.PropertyInstance = ins;
                tag.SeriesType = 1;// line

                ds.Tag = tag;

                // FindLineDataSeries finds the series just created through its tag, and the
                // residual segments are then filled into it.
                this.FillErrorDataForAssay(assay, this.FindLineDataSeries(assay, ins), ins);

                if (this.IsLegendVisible)
                {
                    ds.SetVisualElementVisibility(PlotSeriesVisualElements.Legend, true);
                }
                else
                {
                    ds.SetVisualElementVisibility(PlotSeriesVisualElements.Legend, false);
                }
            }
        }
        #endregion


        /// <summary>
        /// Applies the legend visibility to every series in the graph, the zero line included,
        /// before the base class handles the change.
        /// </summary>
        protected override void IsLegendVisibleOnChange()
        {
            foreach (IDataSeries ds in this.plotgraph.DataSeriesCollection)
            {
                if (this.IsLegendVisible)
                {
                    ds.SetVisualElementVisibility(PlotSeriesVisualElements.Legend, true);
                }
                else
                {
                    ds.SetVisualElementVisibility(PlotSeriesVisualElements.Legend, false);
                }
            }
            base.IsLegendVisibleOnChange();
        }
        #region Some kind of data lib: Find/Set Some plot object in this screen
        /// <summary>
        /// Returns the first series whose tag is a PlotDataSeriesTag of type 1 for this assay and
        /// this exact property instance, compared by reference. An empty collection gives null;
        /// when series exist but none matches, First throws.
        /// </summary>
        private IDataSeries FindLineDataSeries(IValvariaAssay assay, IValvariaPropertyInstance prop)
        {
            if (this.DataSeriesCollection.Count == 0)
            {
                return null;
            }

            return this.DataSeriesCollection.First(s =>
            {
                return s.Tag is PlotDataSeriesTag
                    && (s.Tag as PlotDataSeriesTag).Assay.Equals(assay)
                    && (s.Tag as PlotDataSeriesTag).SeriesType == 1
                    && (s.Tag as PlotDataSeriesTag).PropertyInstance == prop;
            });
        }

        /// <summary>
        /// Writes each pair of points as a horizontal segment and labels it with the cut whose
        /// temperature range matches exactly. Example: a cut from 100 to 200 with residual 0.3 adds
        /// (100, 0.3) and (200, 0.3) and anchors a label at (100, 0.3). The loop runs while index +
        /// 1 &lt; Count, so a trailing unpaired point is ignored.
        /// </summary>
        private void FillErrorDataForAssay(IValvariaAssay assay, IDataSeries dataseries, IValvariaPropertyInstance prop)
        {
            IPlotDataStore xyds = dataseries.DataSource as IPlotDataStore;

            List<Point> lst = this.EmbeddedErrorDataMethod(assay, prop);

            for (int index = 0; index + 1 < lst.Count; index += 2)
            {
                Point start = lst[index];
                Point end = lst[index + 1];
                xyds.AddPoint(start.X, start.Y, null, string.Empty, true, null, false);
                xyds.AddPoint(end.X, end.Y, null, string.Empty, false, null, false);


                // GetCutName searches the assay's characterization cuts, while the points come
                // from the regression error table, so a label appears only when both give
                // identical temperature doubles after the same IBP/FBP substitution and unit
                // conversion.
                string cutName = this.GetCutName(assay, start.X, end.X);
                if (!string.IsNullOrEmpty(cutName))
                {
                    IGraphTextAnnotation ant = new GraphTextAnnotation(this.plotgraph);
                    
                    ant.FontFamily = new FontFamily("Verdana");
                    ant.PointSize = 11;

                    PlotTextBox tb = new PlotTextBox();
                    tb.Tag = "CutName";
                    tb.annotation = ant;
                    ant.Text = cutName + " ";
                    ant.ContentAnchor = GraphElementPosition.LeftOrBelow;
                  
                    ant.Content.AddChild(tb, new Point(0.0, 0.0));
                    
                   
                    ant.SetPosition(start.X, start.Y, dataseries);
                    ant.ZOrder = AnnotationZOrder.AboveAll;
                    ant.Visible = true;
                    this.plotgraph.AnnotationCollection.Add(ant);
                }
            }
        }

        /// <summary>
        /// Produces two points per usable cut from the regression error table: X values are the cut
        /// bounds in the case's current temperature unit, and Y is the residual. An assay of type
        /// ExtendedAssayDataOnly gives an empty list.
        /// </summary>
        private List<Point> EmbeddedErrorDataMethod(IValvariaAssay assay, IValvariaPropertyInstance prop)
        {
            List<Point> lst = new List<Point>();
            IValvariaUnitTable uTable = this.Container.Resolve<IValvariaUnitTable>();
            IValvariaCase valvariaCase = this.Container.Resolve<IValvariaDocument>().GetCurrentCase();
            IValvariaUnitValue curUnitValue_C = uTable.FindDimension("Temperature").FindValue("C");
            IValvariaUnitValue curUnitValue = valvariaCase.CurrentUnits.GetUnitValueForDimension("Temperature");

            if (assay.AssayType == ValvariaAssayType.ExtendedAssayDataOnly)
            {
                return lst;
            }

            Dictionary<IValvariaCutDescription, double> vledata = this.EmbeddedGetKVPData(assay, assay.RegressionErr, prop);
            double assay_cut_ibp = assay.InitialBoilingPoint.GetValueInUnits(curUnitValue);
            double assay_cut_fbp = assay.FinalBoilingPoint.GetValueInUnits(curUnitValue);

            foreach (KeyValuePair<IValvariaCutDescription, double> kvp in vledata)
            {
                double kvp_ibp = 0;
                // A lower bound within TOL of the predefined IBP, checked in degrees C, stands for
                // the initial boiling point, so the assay's own IBP is used instead; the upper
                // bound is handled the same way with FBP below.
                if (Math.Abs(kvp.Key.LowerTemperature.GetValueInUnits(curUnitValue_C) - VALVARIAPreDefineValue.IBP) <= VALVARIAPreDefineValue.TOL)
                {
                    kvp_ibp = assay.InitialBoilingPoint.GetValueInUnits(curUnitValue);
                }
                else
                {
                    kvp_ibp = kvp.Key.LowerTemperature.GetValueInUnits(curUnitValue);
                }

                double kvp_fbp = 0;
                if (Math.Abs(kvp.Key.UpperTemperature.GetValueInUnits(curUnitValue_C) - VALVARIAPreDefineValue.FBP) <= VALVARIAPreDefineValue.TOL)
                {
                    kvp_fbp = assay.FinalBoilingPoint.GetValueInUnits(curUnitValue);
                }
                else
                {
                    kvp_fbp = kvp.Key.UpperTemperature.GetValueInUnits(curUnitValue);
                }

                // Cuts wholly outside the assay's boiling range are dropped, while partly
                // overlapping cuts keep their own bounds. Example: with IBP 30 and FBP 550, a cut
                // from 550 to 600 is dropped and one from 500 to 600 is kept as is.
                if ((kvp_ibp >= assay_cut_fbp) || (kvp_fbp <= assay_cut_ibp))
                {
                    continue;
                }

                double val = kvp.Value;
                // Non-finite residuals and the value -32767 produce no segment.
                if (double.IsNaN(val) || double.IsInfinity(val) || val == -32767)
                {
                    continue;
                }
                Point pt1 = new Point();
                Point pt2 = new Point();
                pt1.X = kvp_ibp;
                pt2.X = kvp_fbp;
                pt1.Y = pt2.Y = val;
                lst.Add(pt1);
                lst.Add(pt2);
            }

            return lst;
        }

        /// <summary>
        /// Collects, per cut, the SI value of the property instance that
        /// VALVARIAUtility.ComparePropertyInstance matches to prop. It skips null and NIL values,
        /// and the cut yield properties on the whole crude cut; a null prop gives an empty map.
        /// Because ValueSI is used, the Y values are not converted to the current unit set, unlike
        /// the X temperatures.
        /// </summary>
        private Dictionary<IValvariaCutDescription, double> EmbeddedGetKVPData(IValvariaAssay assay, IValvariaPropertiesForCutsTable cuttable,
            IValvariaPropertyInstance prop)
        {
            Dictionary<IValvariaCutDescription, double> retdata = new Dictionary<IValvariaCutDescription, double>();
            if (prop == null)
            {
                return retdata;
            }

            foreach (IValvariaCutDescription cut in cuttable.Cuts.Cuts)
            {
                foreach (KeyValuePair<IValvariaPropertyInstance, IValvariaPropertyValue> kvp in cuttable.ValuesForCut(cut))
                {
                    if (kvp.Value == null)
                    {
                        continue;
                    }
                    if (kvp.Value.VType == ValvariaValueType.NIL)
                    {
                        continue;
                    }

                    // The property name is compared case-insensitively through lower-invariant
                    // conversion.
                    if (this.IsWholeCrudeCut(cut) && (kvp.Key.Property.Name.ToLowerInvariant().Equals("cutyieldbywt")
                        || kvp.Key.Property.Name.ToLowerInvariant().Equals("cutyieldbyvol")))
                    {
                        continue;
                    }


                    if (VALVARIAUtility.ComparePropertyInstance(kvp.Key, prop))
                    {
                        double vledata = kvp.Value.ValueSI;
                        retdata.Add(cut, vledata);
                    }
                }
            }
            return retdata;
        }

        /// <summary>
        /// Returns the name of the first characterization cut whose bounds, after the same IBP/FBP
        /// substitution as EmbeddedErrorDataMethod, exactly equal lowTemp and upTemp, or null when
        /// none does.
        /// </summary>
        private string GetCutName(IValvariaAssay assay, double lowTemp, double upTemp)
        {
            IValvariaUnitTable uTable = this.Container.Resolve<IValvariaUnitTable>();
            IValvariaCase valvariaCase = this.Container.Resolve<IValvariaDocument>().GetCurrentCase();

            string cutName = null;
            IValvariaUnitValue curUnitValue_C = uTable.FindDimension("Temperature").FindValue("C");
            IValvariaUnitValue curUnitValue = valvariaCase.CurrentUnits.GetUnitValueForDimension("Temperature");

            foreach (IValvariaCutDescription cut in assay.Characterization.Cuts.Cuts)
            {
                double cut_ibp = 0;
                if (Math.Abs(cut.LowerTemperature.GetValueInUnits(curUnitValue_C) - VALVARIAPreDefineValue.IBP) <= VALVARIAPreDefineValue.TOL)
                {
                    cut_ibp = assay.InitialBoilingPoint.GetValueInUnits(curUnitValue);
                }
                else
                {
                    cut_ibp = cut.LowerTemperature.GetValueInUnits(curUnitValue);
                }

                double cut_fbp = 0;
                if (Math.Abs(cut.UpperTemperature.GetValueInUnits(curUnitValue_C) - VALVARIAPreDefineValue.FBP) <= VALVARIAPreDefineValue.TOL)
                {
                    cut_fbp = assay.FinalBoilingPoint.GetValueInUnits(curUnitValue);
                }
                else
                {
                    cut_fbp = cut.UpperTemperature.GetValueInUnits(curUnitValue);
                }

                if (lowTemp == cut_ibp && upTemp == cut_fbp)
                {
                    cutName = cut.Name;
                    break;
                }
            }
            return cutName;
        }

        /// <summary>
        /// True when the cut spans the predefined IBP to the predefined FBP, both within TOL in
        /// degrees C. The comparisons here are strict, whereas EmbeddedErrorDataMethod and
        /// GetCutName also accept a difference equal to TOL.
        /// </summary>
        private bool IsWholeCrudeCut(IValvariaCutDescription cut)
        {
            IValvariaUnitTable uTable = this.Container.Resolve<IValvariaUnitTable>();
            IValvariaUnitValue curUnitValue_C = uTable.FindDimension("Temperature").FindValue("C");

            // fix TTP01130288 Plot does not display legend  name for assay with only bulk props when value environment is selected
            bool isWholeCrudeCut = false;
            if (Math.Abs(cut.LowerTemperature.GetValueInUnits(curUnitValue_C) - VALVARIAPreDefineValue.IBP) < VALVARIAPreDefineValue.TOL
                && Math.Abs(cut.UpperTemperature.GetValueInUnits(curUnitValue_C) - VALVARIAPreDefineValue.FBP) < VALVARIAPreDefineValue.TOL)
            {
                return true;
            }

            return isWholeCrudeCut;
        }
        #endregion





        protected override void CurveDisplayTypeSelectedIndexOnChange(int index)
        {
        }
        #endregion

        #region UI Data
        /// <summary>
        /// Forces linear scaling, refreshes so the axes report their data range, then stores the
        /// view limits. X gets a proportional margin, while Y uses the data range as is. When a
        /// range has no width, both ends move by TenTimesTOL * 100 so the axis does not collapse: a
        /// Y range of 0.5 to 0.5 becomes 0.5 - d to 0.5 + d, with d that amount.
        /// </summary>
        private void UpdateAxesScaling()
        {
            IGraphAxis axis1 = this.plotgraph.Axes.GetAxis(PlotAxisID.X1);
            axis1.Scaling = PlotAxisScaling.Linear;

            IGraphAxis axis2 = this.plotgraph.Axes.GetAxis(PlotAxisID.Y1);
            axis2.Scaling = PlotAxisScaling.Linear;

            this.PlotRefresh();// no this line, the the min max get the default value -1E-7 and 1E-7 for Linear data . how extrange

            if (axis1.DataRange.Minimum.Valid)
            {

                double small = 0;
                if (Math.Abs(axis1.DataRange.Minimum.Value - axis1.DataRange.Maximum.Value) < VALVARIAPreDefineValue.TOL)
                {
                    small = VALVARIAPreDefineValue.TenTimesTOL * 100;
                }
                // X limits get a 10% margin; for example a range of 100 to 400 becomes 90 to 440,
                // so the lower limit always moves down and no data is cut off.
                this.xmin = VALVARIAPlotAxisScaleViewModel.FormatDouble(axis1.DataRange.Minimum.Value - Math.Abs(axis1.DataRange.Minimum.Value * 0.1) - small);
                this.xmax = VALVARIAPlotAxisScaleViewModel.FormatDouble(axis1.DataRange.Maximum.Value * 1.1 + small);
            }

            if (axis2.DataRange.Minimum.Valid)
            {
                double small = 0;
                if (Math.Abs(axis2.DataRange.Minimum.Value - axis2.DataRange.Maximum.Value) < VALVARIAPreDefineValue.TOL)
                {
                    small = VALVARIAPreDefineValue.TenTimesTOL * 100;
                }
                // Y limits go through the four-digit formatter, while X uses the general one.
                this.ymin = VALVARIAPlotAxisScaleViewModel.FormatDouble4Digs(axis2.DataRange.Minimum.Value - small);
                this.ymax = VALVARIAPlotAxisScaleViewModel.FormatDouble4Digs(axis2.DataRange.Maximum.Value + small);
            }
        }
        #endregion

        #region define cut temperature convert beween unit s set
        /// <summary>
        /// Converts the user-defined cut's temperatures from the unit stored with it to the case's
        /// current temperature unit through SI, then records the current unit. The texts "ibp" and
        /// "fbp", in any case, are kept as the markers "IBP" and "FBP". Example: a bound of 100
        /// stored in C becomes 212 when F is current. Any other non-numeric text makes double.Parse
        /// throw.
        /// </summary>
        protected void SetDefineCutDefaultUnit()
        {
            IValvariaUnitTable uTable = this.Container.Resolve<IValvariaUnitTable>();
            IValvariaCase valvariaCase = this.Container.Resolve<IValvariaDocument>().GetCurrentCase();

            string uName = this.DefinedCut.Unit;
            IValvariaUnitValue newUnitValue = uTable.FindDimension("Temperature").FindValue(uName);
            IValvariaUnitValue C = uTable.FindDimension("Temperature").FindValue("C");//// C will naver get changed in VALVARIA
            IValvariaUnitValue curUnitValue = valvariaCase.CurrentUnits.GetUnitValueForDimension("Temperature");
            double lowertetmp = 0;
            double uppertetmp = 0;

            if (!string.Equals("ibp", this.DefinedCut.LowerTemperature.ToString().ToLowerInvariant()))
            {
                lowertetmp = double.Parse(this.DefinedCut.LowerTemperature.ToString());
                double siVal = newUnitValue.ConvertToSI(lowertetmp);
                lowertetmp = curUnitValue.ConvertSIToThis(siVal);
            }

            if (!string.Equals("fbp", this.DefinedCut.UpperTemperature.ToString().ToLowerInvariant()))
            {
                uppertetmp = double.Parse(this.DefinedCut.UpperTemperature.ToString());
                double siVal = newUnitValue.ConvertToSI(uppertetmp);
                uppertetmp = curUnitValue.ConvertSIToThis(siVal);
            }

            // The marker check is repeated because the conversions above ran only for numeric
            // text.
            if (string.Equals("ibp", this.DefinedCut.LowerTemperature.ToString().ToLowerInvariant()))
            {
                this.DefinedCut.LowerTemperature = "IBP";
            }
            else
            {
                this.DefinedCut.LowerTemperature = lowertetmp.ToString();
            }

            if (string.Equals("fbp", this.DefinedCut.UpperTemperature.ToString().ToLowerInvariant()))
            {
                this.DefinedCut.UpperTemperature = "FBP";
            }
            else
            {
                this.DefinedCut.UpperTemperature = uppertetmp.ToString();
            }

            this.DefinedCut.Unit = curUnitValue.Name;


        }
        #endregion



        #region Glob Unit Set Change
        private void RemoveDataSeriesForAssay(IValvariaAssay assay)
        {

        }

        private void RenameDataSeriesForAssay(IValvariaAssay assay)
        {
        }

        private void UpdateDataSeriesForAssay(IValvariaAssay assay)
        {
            this.UpdateDataForAssays(assay);
            this.PlotRefresh();
            this.UpdateAxesScaling();
        }

        /// <summary>
        /// After the base handler, marks the plot dirty and rebuilds it now if the control is
        /// loaded, otherwise on load; ForceUpdateForLiveChange also relabels the X axis for the new
        /// temperature unit.
        /// </summary>
        protected override void VALVARIAGlobalUnitSetChangedEventHandler(VALVARIAGlobalUnitSetChangedEventArgs args)
        {
            base.VALVARIAGlobalUnitSetChangedEventHandler(args); // this is done to realize force refresh for read mode

            this.IsDirty = true;
            if (this.plotctrl.IsLoaded && this.IsDirty)
            {
                this.ForceUpdateForLiveChange();
            }
        }

        private bool DetermineTheGlobeTemperatureUnitChange()
        {
            return false;
        }
        #endregion

        #region force update
        /// <summary>
        /// Applies any update that arrived while the control was not loaded; passing true keeps
        /// RefreshAssayList from publishing a close event during loading.
        /// </summary>
        protected override void plotctrl_Loaded(object sender, RoutedEventArgs e)
        {
            base.plotctrl_Loaded(sender, e);

            this.ForceUpdateForLiveChange(true);
        }

        /// <summary>
        /// Does nothing unless dirty. Otherwise it rebuilds the assay list and stops if the screen
        /// is closing, rebuilds the series for the selected assay, and relabels X for the current
        /// unit. It then refreshes, clears the pending state and recomputes the axis limits.
        /// Resetting CurrentAssayChangedType here lets the next VLE data change reselect the assay
        /// again.
        /// </summary>
        private void ForceUpdateForLiveChange(bool InLoadedEventHandler = false)
        {
            if (!this.IsDirty)
            {
                return;
            }

            bool isPublishCloseScreenEvent = false;
            this.RefreshAssayList(out isPublishCloseScreenEvent, InLoadedEventHandler);
            if (isPublishCloseScreenEvent)
            {
                return;
            }

            if (this.GetIValvariaAssayByName(this.AssaySelectedItem) != null)
            {
                this.UpdateDataForAssays(this.GetIValvariaAssayByName(this.AssaySelectedItem));
            }
            this.IsAxisXTitleVisibleOnChange();
            this.PlotRefresh();
            this.IsDirty = false;
            this.CurrentAssayChangedType = VALVARIAAssayChangedType.Nothing;
            this.UpdateAxesScaling();// i believe this should be done after data change
        }

        /// <summary>
        /// Refreshes twice around the zero line. The old line is removed so the first refresh
        /// reports the residual data range, then a new line spanning that range plus 10 on each
        /// side is added and the graph refreshed again. Example: cuts from 50 to 350 give a zero
        /// line from 40 to 360. With no valid X range, no zero line is drawn.
        /// </summary>
        protected override void PlotRefresh()
        {
            if (this.ZeroLineDataSeries != null && this.plotgraph.DataSeriesCollection.Contains(this.ZeroLineDataSeries))
            {
                this.plotgraph.DataSeriesCollection.Remove(this.ZeroLineDataSeries);
            }
            base.PlotRefresh();

            IGraphAxis axis1 = this.plotgraph.Axes.GetAxis(PlotAxisID.X1);
            IGraphAxis axis2 = this.plotgraph.Axes.GetAxis(PlotAxisID.Y1);

            if (axis1.DataRange.Minimum.Valid)
            {
                // A new series is created each time, so DefaultZeroLineSettings styles and fills a
                // fresh one instead of adding points to the old one.
                this.ZeroLineDataSeries = this.plotgraph.NewDataSeries();
                this.DefaultZeroLineSettings(axis1.DataRange.Minimum.Value - 10.0, axis1.DataRange.Maximum.Value + 10.0);
            }
            base.PlotRefresh();
        }
        #endregion

        #region SID
        /// <summary>
        /// Serializes the screen state as XML: a Plot element with a Type attribute and a
        /// SelectedAssay child carrying the selected assay's UUID as Id. With no resolvable
        /// selection the child has no Id, and Restore reads this format back.
        /// </summary>
        public override string SID
        {
            get
            {
                VALVARIAXmlDataHelper h = new VALVARIAXmlDataHelper();
                XmlElement xmlElement = h.CreateElement("Plot");
                xmlElement.SetAttribute("Type", "AFAMMCResidualPlotViewModel");

                XmlElement xmlSelectedAssayElement = h.CreateElement("SelectedAssay");
                IValvariaAssay selectedAssay = this.GetIValvariaAssayByName(this.AssaySelectedItem);
                if (selectedAssay != null)
                {
                    xmlSelectedAssayElement.SetAttribute("Id", selectedAssay.uuid.ToString());
                }
                xmlElement.AppendChild(xmlSelectedAssayElement);

                return xmlElement.OuterXml;
            }
        }

        /// <summary>
        /// Reads the first SID string, stops at the first SelectedAssay child, and stores its
        /// parsed UUID in InitGraphParameters for InitPlotGraph. An unparsable Id leaves the list
        /// empty. The parameters are set only when the element has children, and an empty sid array
        /// changes nothing.
        /// </summary>
        public override void Restore(string[] sid)
        {
            List<Guid> assayUuidList = new List<Guid>();

            if (sid.Count() > 0)
            {
                this._container.Resolve<IValvariaDocument>();

                string sidString = sid[0];
                VALVARIAXmlDataHelper h = new VALVARIAXmlDataHelper();
                XmlElement xmlElement = h.ParseElement(sidString);
                if (xmlElement != null && xmlElement.HasChildNodes)
                {
                    foreach (XmlNode n in xmlElement.ChildNodes)
                    {
                        if (string.Equals(n.Name, "SelectedAssay"))
                        {
                            Guid Id;
                            if (!Guid.TryParse(h.GetAttributesValue(n, "Id"), out Id))
                            {
                                break;
                            }

                            assayUuidList.Add(Id);
                            break;
                        }
                    }
                    this.InitGraphParameters.AssayUuidList = assayUuidList;
                }
            }
        }
        #endregion

        #region InitPlotGraph
        /// <summary>
        /// Builds the graph from the UUIDs stored by Restore; with none stored, InitGraph is not
        /// called and the screen stays without data.
        /// </summary>
        public override void InitPlotGraph()
        {
            base.InitPlotGraph();

            if (this.InitGraphParameters.AssayUuidList != null && this.InitGraphParameters.AssayUuidList.Count > 0)
            {
                this.InitGraph(this.InitGraphParameters.AssayUuidList);
            }
        }
        #endregion
    }

}
