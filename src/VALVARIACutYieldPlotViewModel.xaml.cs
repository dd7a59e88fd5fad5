/*
 * Builds and maintains a cut-yield chart for the selected assays. Each cut in CutsList becomes a
 * data series, and each assay contributes that cut's yield for the chosen yield property and unit.
 * DrawGraph is the single redraw path: it calls PrepareData, which recuts every assay over
 * CutsList and turns the per-cut yields into cumulative point pairs, and then matches those points
 * back to each cut by upper temperature. Colours are cached per cut in two dictionaries that the
 * legend setter writes back into, so user colour choices survive redraws. Property and unit
 * changes, cut edits, the bar/line toggle, and assay-change and unit-set events all end in
 * DrawGraph, while IsInitialized keeps selection changes from drawing before InitGraph has run.
 */
using AAM.GridControls;
using Unity;
using BelneLia.TorroRex.Infrastructure;
using BelneLia.TorroRex.Infrastructure.Exceptions;
using BelneLia.TorroRex.Infrastructure.Utility;
using BelneLia.TorroRex.Localization;
using BelneLia.TorroRex.UI.Infrastructure;
using BelneLia.Utility;
using BelneLia.Visualisation.Controls.Plot;
using Microsoft.Practices.Composite.Presentation.Commands;
using Microsoft.Practices.Composite.Events;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml;
using BelneLia.TorroRex.UI.Infrastructure.Controls;
using BelneLia.TorroRex.Utility;
using System.Json;
using System.Linq;

namespace BelneLia.TorroRex.PlotScreen
{
    /// <summary>
    /// Uses members supplied by the base view model: plotgraph, plotctrl, SelectedAssays,
    /// DefinedCut, IsDirty and the change flags, InitGraphParameters, and the select, text and
    /// legend commands.
    /// </summary>
    public class VALVARIACutYieldPlotViewModel : VALVARIAPlotParentViewModel
    {
        #region Members
        /// <summary>
        /// OnPropertyNameSelectedItemChanged reads the property's default unit from this set, so
        /// the constructor must assign it before any property name is selected.
        /// </summary>
        private IValvariaUnitSet _CurrentUnits = null;
        private IValvariaCase _VALVARIACase = null;
        private IValvariaUnitTable _UnitTable = null;
        private IValvariaPropertyGroup _CurrentPropertyGroupObject;
        /// <summary>
        /// Stays false until InitGraph finishes. While it is false, property and unit selections
        /// only store their values and do not redraw, so the constructor and InitGraph can set them
        /// without drawing a half-configured plot.
        /// </summary>
        private bool IsInitialized = false;
        /// <summary>
        /// One flag per temperature band used by GetColor. A set flag means the band's fixed colour
        /// is already taken in the current draw; ResetColorScheme clears all of them.
        /// </summary>
        private bool hasResidue, hasGasOil, hasHeavyDistillate, hasLightDistillate, hasHeavyNaphtha, hasOffGases;
        /// <summary>
        /// Next index into FillBrush, used for a cut that shares an already-used band or falls
        /// outside every band. It is reset to 0 for each draw.
        /// </summary>
        private int ExtraFillBrushCounter = 0;

        /// <summary>
        /// cut variable
        /// </summary>
        private Dictionary<int, Color> UserSelectedBrushDict = new Dictionary<int, Color>();
        /// <summary>
        /// Colour cache for non-default cut sets, keyed by the cut's upper temperature in C, beside
        /// the index-keyed cache above for default sets. Keys compare as exact doubles, so 100 and
        /// 100.0001 get separate entries. The same dictionary object is placed in each series tag,
        /// which is how LegendList changes reach it.
        /// </summary>
        private Dictionary<double, Color> UserSelectedBrush2Dict = new Dictionary<double, Color>();

        /// <summary>
        /// The constructor replaces this with PlotPredefinedValues.PredefinedFillBrushs. GetColor
        /// takes overflow colours from it in order through ExtraFillBrushCounter.
        /// </summary>
        private ObservableCollection<Color> _FillBrush = new ObservableCollection<Color>();
        /// <summary>
        /// The constructor replaces this initial list, and later the cut dialog or SetPlotSetting
        /// replace it again. RecutAssay and CutYieldPlotDataConvertor read every numeric bound in
        /// the unit of the first cut, so all cuts are expected to share one unit, which
        /// ConvertTemperatureSchemeForCutsAndCut gives them.
        /// </summary>
        private List<PlotCut> _CutsList = PlotPredefinedValues.ClonePredefinedCuts().ToList();
        private List<string> _PropertyNameList = new List<string>();
        private string _PropertyNameSelectedItem = string.Empty;
        private List<string> _PropertyUnitList = new List<string>();
        private string _SelectedPropertyUnitItem = string.Empty;
        private PlotProperty _SelectedProperty = new PlotProperty();
        /// <summary>
        /// Per-assay points rebuilt by PrepareData on every draw. Each cut with a yield has two
        /// points, both at the cut's upper temperature, with Y going from the running total before
        /// the cut to the total after it.
        /// </summary>
        private IDictionary<IValvariaAssay, List<Point>> _AssayCurveDataDict = new Dictionary<IValvariaAssay, List<Point>>();
        /// <summary>
        /// False draws stacked segments per assay; true draws one bar per cut and assay.
        /// </summary>
        private bool _displayCutBarChartVisible;

        /// <summary>
        /// Colour for a position in a default cut set. The first call for an index copies the fixed
        /// palette colour into the cache, and later calls return the cached colour, which
        /// LegendList may have replaced. The palette has seven entries, so an index outside 0..6
        /// makes the indexer throw.
        /// </summary>
        public Color AssignDefaultCutsColor(int defaultCutIndex)
        {
            if (UserSelectedBrushDict.ContainsKey(defaultCutIndex))
            {
                return UserSelectedBrushDict[defaultCutIndex];
            }
            
            Color cutColor = _DefaultCutsFillBrush[defaultCutIndex];
            UserSelectedBrushDict.Add(defaultCutIndex, cutColor);
            return UserSelectedBrushDict[defaultCutIndex];
        }

        /// <summary>
        /// Colour for a non-default cut, cached by upper temperature in C so that a cut keeps its
        /// colour across redraws even if its position in the list changes. Only a temperature not
        /// yet cached reaches GetColor, so that method's band flags are used up only by new
        /// temperatures.
        /// </summary>
        public Color AssignCutsColor(double upperTemperature, int icount)
        {
            if (UserSelectedBrush2Dict.ContainsKey(upperTemperature))
            {
                return UserSelectedBrush2Dict[upperTemperature];
            }
            
            Color cutColor = GetColor(upperTemperature, icount);
            UserSelectedBrush2Dict.Add(upperTemperature, cutColor);
            return UserSelectedBrush2Dict[upperTemperature];
        }

        /// <summary>
        /// current unit set info relative to current case
        /// typical using scenario: property filter
        /// </summary>
        public IValvariaUnitSet CurrentUnits
        {
            get { return _CurrentUnits; }
            set { _CurrentUnits = value; }
        }

        public IValvariaCase VALVARIACase
        {
            get
            {
                return _VALVARIACase;
            }
            set
            {
                _VALVARIACase = value;
            }
        }

        public IValvariaUnitTable UnitTable
        {
            get
            {
                return _UnitTable;
            }
            set
            {
                _UnitTable = value;
            }
        }

        public ObservableCollection<Color> FillBrush
        {
            get { return _FillBrush; }
            set { _FillBrush = value; }
        }

        /// <summary>
        /// Assigning a new list does not redraw; callers follow it with UpdateSelectedAssays.
        /// </summary>
        public List<PlotCut> CutsList
        {
            get { return _CutsList; }
            set { _CutsList = value; }
        }

        public List<string> PropertyNameList
        {
            get { return _PropertyNameList; }
            // Raises PropertyChanged on every assignment, even of the same instance.
            // InitializeProperties relies on this to refresh bindings after adding items to the
            // list in place.
            set
            {
                _PropertyNameList = value;
                OnPropertyChanged("PropertyNameList");
            }
        }

        public string PropertyNameSelectedItem
        {
            get
            {
                return _PropertyNameSelectedItem;
            }
            set
            {
                // The equality guard keeps a repeated assignment of the same name from re-running
                // the unit lookup and the redraw.
                if (!string.Equals(_PropertyNameSelectedItem, value))
                {
                    _PropertyNameSelectedItem = value;
                    OnPropertyChanged("PropertyNameSelectedItem");
                    // Runs after the notification. It picks the unit for the new property, and
                    // that unit assignment redraws once IsInitialized is true.
                    OnPropertyNameSelectedItemChanged(value);
                }
            }
        }

        public List<string> PropertyUnitList
        {
            get { return _PropertyUnitList; }
            set
            {
                _PropertyUnitList = value;
                OnPropertyChanged("PropertyUnitList");
            }
        }

        public string SelectedPropertyUnitItem
        {
            get { return _SelectedPropertyUnitItem; }
            set
            {
                if (!string.Equals(_SelectedPropertyUnitItem, value))
                {
                    _SelectedPropertyUnitItem = value;
                    OnPropertyChanged("SelectedPropertyUnitItem");

                    // trigger event method
                    if(IsInitialized)
                    {
                        // Before InitGraph the value is only stored, and the first DrawGraph picks
                        // it up.
                        UpdateCutYieldPlotByDispatcher();
                    }
                }
            }
        }

        private void UpdateCutYieldPlotByDispatcher()
        {
            // The redraw is handed to the helper together with the application dispatcher, instead
            // of DrawGraph being called directly.
            VALVARIAMcMolDistPlotHelper.ExecuteMethodByDispatcher(Application.Current.Dispatcher, () => { DrawGraph(); });
        }

        public IValvariaPropertyGroup CurrentPropertyGroupObject
        {
            get { return _CurrentPropertyGroupObject; }
            set { _CurrentPropertyGroupObject = value; }
        }

        /// <summary>
        /// Built anew on each read from the two current selections, so it always reflects them;
        /// DimensionName is not set here, and changes made to the returned object are not kept.
        /// </summary>
        public PlotProperty SelectedProperty => new PlotProperty { Property = PropertyNameSelectedItem, Unit = SelectedPropertyUnitItem };

        /// <summary>
        /// default cut list
        /// </summary>

        private ObservableCollection<Color> _DefaultCutsFillBrush = new ObservableCollection<Color>
        {
            new Color(){R = 190, G = 0, B = 2, A = 255},
            new Color(){R = 255, G = 88, B = 10, A = 255},
            new Color(){R = 253, G = 253, B = 0, A = 255},
            new Color(){R = 55, G = 176, B = 58, A = 255},
            new Color(){R = 10, G = 79, B = 235, A = 255},
            new Color(){R = 77, G = 29, B = 131, A = 255},
            new Color(){R = 82, G = 82, B = 82, A = 255}
        };

        /// <summary>
        /// Six band colours for non-default cut sets. GetColor maps its lowest band to index 5 and
        /// its highest band to index 0.
        /// </summary>
        private ObservableCollection<Color> _NotDefaultCutsFillBrush = new ObservableCollection<Color>
        {
            new Color(){R = 162, G = 162, B = 162, A = 255},
            new Color(){R = 186, G = 156, B = 218, A = 255},
            new Color(){R = 159, G = 187, B = 252, A = 255},
            new Color(){R = 130, G = 245, B = 109, A = 255},
            new Color(){R = 255, G = 255, B = 107, A = 255},
            new Color(){R = 255, G = 150, B = 100, A = 255}
        };

        #region Assay change
        /// <summary>
        /// Pending change type per assay uuid. VALVARIAAssayChangeEventHandler merges entries in,
        /// and ForceUpdateForLiveChange consumes and clears them. Each assay has at most one entry,
        /// which later events may replace or keep.
        /// </summary>
        private Dictionary<Guid, VALVARIAAssayChangedType> _AssayChangeTypeDictionary = new Dictionary<Guid, VALVARIAAssayChangedType>();

        public Dictionary<Guid, VALVARIAAssayChangedType> AssayChangeTypeDictionary
        {
            get { return _AssayChangeTypeDictionary; }
            set
            {
                _AssayChangeTypeDictionary = value;
            }
        }
        #endregion


        #endregion

        #region Constructor

        /// <summary>
        /// Order matters here. The case and unit set are resolved first. InitializeProperties must
        /// find the Yields group before a property name is set, because setting the name looks the
        /// property up in that group. IsInitialized is still false, so neither selection draws.
        /// Last, the predefined cuts and DefinedCut are rewritten into the case's temperature unit.
        /// </summary>
        public VALVARIACutYieldPlotViewModel(IUnityContainer container, IEventAggregator eventAggregator)
            : base(container, eventAggregator)
        {
            Type = "VALVARIACutYieldPlotViewModel";
            plottype = PlotType.CutYield;
            VALVARIACase = Container.Resolve<IValvariaDocument>().GetCurrentCase();
            CurrentUnits = VALVARIACase.CurrentUnits;
            UnitTable = Container.Resolve<IValvariaUnitTable>();
            CutsList = PlotPredefinedValues.ClonePredefinedCutsList();
            FillBrush = PlotPredefinedValues.PredefinedFillBrushs;

            InitializeProperties();
            // Selecting the name already sets the unit from the case unit set; the next assignment
            // then forces %.
            PropertyNameSelectedItem = "CutYieldByWt";
            SelectedPropertyUnitItem = "%";
            // Applies only axis and title styling. Data, axis labels and the Y title come later
            // from DrawGraph.
            InitBasicGraph();
            ConvertTemperatureSchemeForCutsAndCut();
        }

        protected override void InitializeCommand()
        {
            base.InitializeCommand();  
            // The command is enabled only when the plot has data series; see
            // CanExecuteAddCutsCommand.
            AddCutsCommand = new DelegateCommand<object>(ExecuteAddCutsCommand, CanExecuteAddCutsCommand);
        }

        /// <summary>
        /// Makes bound controls re-query these four commands. Each cast expects a
        /// DelegateCommand&lt;object&gt;; any other type makes the as-cast return null and the call
        /// throw.
        /// </summary>
        private void RaiseCanExecuteCommand()
        {
            (AddCutsCommand as DelegateCommand<object>).RaiseCanExecuteChanged();
            (SelectAssayCommand as DelegateCommand<object>).RaiseCanExecuteChanged();
            (AddTextCommand as DelegateCommand<object>).RaiseCanExecuteChanged();
            (EditLegendCommand as DelegateCommand<object>).RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Get property group which is defined in the xml document
        /// </summary>
        /// <returns></returns>
        private List<IValvariaPropertyGroup> GetPropertyGroups()
        {
            // Copies every group, then keeps those whose name is a key in the plot property
            // filter. The per-group property lists in the filter are applied later, by
            // InitializeProperties.
            IValvariaPropertyGroupList groupList = Container.Resolve<IValvariaPropertyList>().GroupList;

            // cut property filters
            List<IValvariaPropertyGroup> orginalPropertyGroupList = new List<IValvariaPropertyGroup>();
            foreach (IValvariaPropertyGroup agroup in groupList.Groups)
            {
                orginalPropertyGroupList.Add(agroup);
            }

            List<IValvariaPropertyGroup> filteredPropertyGroupList = new List<IValvariaPropertyGroup>();
            Dictionary<string, List<string>> propertyFilter = VALVARIAPropertyFilter.GetCorrectProperties(VALVARIAPropertyDisplaySource.Plot);
            foreach (IValvariaPropertyGroup apropertyGroup in orginalPropertyGroupList)
            {
                if (propertyFilter.ContainsKey(apropertyGroup.Name))
                {
                    filteredPropertyGroupList.Add(apropertyGroup);
                }
            }

            return filteredPropertyGroupList;
        }

        /// <summary>
        /// Initialize Property Name List And Property Unit List
        /// </summary>
        private void InitializeProperties()
        {
            // get all property
            List<IValvariaPropertyGroup> _PropertyGroupList = GetPropertyGroups();
            // With no groups nothing changes: the name list keeps its items and
            // CurrentPropertyGroupObject keeps its earlier value.
            if (_PropertyGroupList == null || _PropertyGroupList.Count() == 0)
            {
                return;
            }

            // clear 
            PropertyNameList.Clear();
            Dictionary<string, List<string>> existedPropertyDictionary = VALVARIAPropertyFilter.GetCorrectProperties(VALVARIAPropertyDisplaySource.Plot);

            // Only the first group named Yields is used. Its properties are kept when the filter
            // lists them for that group, so the name list is the overlap of the two. The group
            // passed GetPropertyGroups, so its key is present in the filter dictionary.
            foreach (IValvariaPropertyGroup apropertyGroup in _PropertyGroupList)
            {
                // cut just need cut yield property group
                if (apropertyGroup.Name.Equals("Yields"))
                {

                    CurrentPropertyGroupObject = apropertyGroup;

                    //Initialize Property Name List
                    PropertyNameList = new List<string>();
                    foreach (IValvariaProperty aproperty in apropertyGroup.Properties)
                    {
                        if (existedPropertyDictionary[apropertyGroup.Name].Contains(aproperty.Name))
                        {
                            PropertyNameList.Add(aproperty.Name);
                        }
                    }
                    break;
                }
            }
            // The self-assignment raises PropertyChanged for the final list, including the cleared
            // list when no Yields group was found.
            PropertyNameList = PropertyNameList;
        }


        ///
        ///  Property Name Select Changed event
        /// 
        public void OnPropertyNameSelectedItemChanged(string propName)
        {
            // A name that is not in the Yields group leaves the unit list and the unit selection
            // untouched.
            IValvariaProperty property = FindPropertyFromGroupByName(propName);
            if (property == null)
            {
                return;
            }

            IValvariaUnitDimension unitDimension = property.Units;
            if (unitDimension != null)
            {
                // The default unit comes from the case unit set for the property's dimension and
                // is assigned before the unit list is rebuilt. If it differs from the current unit
                // and IsInitialized is true, this assignment already redraws.
                SelectedPropertyUnitItem = _CurrentUnits.GetUnitValueForDimension(property.UnitDimensionName).Name;

                // Update property unit
                List<string> templist = new List<string>();
                foreach (IValvariaUnitValue unitValue in unitDimension.Values)
                {
                    templist.Add(unitValue.Name);
                }
                PropertyUnitList = templist;

                // Reassigning an equal value does nothing in the setter. When the default unit
                // equals the previous one, the explicit redraw below is therefore the only redraw
                // for the property change; for example, switching from CutYieldByWt to
                // CutYieldByVol with both in % would otherwise leave the old curves. If the unit
                // is not listed, the first unit is taken instead, and First throws when the
                // dimension has no values.
                if (PropertyUnitList.Contains(SelectedPropertyUnitItem))
                {
                    // If selected property unit which belongs to newly selected 'Property' is displayed in the 'Unit' List
                    SelectedPropertyUnitItem = SelectedPropertyUnitItem;

                    // trigger event method
                    if(IsInitialized)
                    {
                        UpdateCutYieldPlotByDispatcher();
                    }
                }
                else
                {
                    // Updating default to first in the list
                    SelectedPropertyUnitItem = PropertyUnitList.First();
                }
            }
        }

        private List<string> GetUnitListByProperty(string propName)
        {
            IValvariaProperty aprop = FindPropertyFromGroupByName(propName);
            IValvariaUnitDimension dim = aprop.Units;
            if (dim != null)
            {
                List<string> tempunitlist = new List<string>();
                foreach (IValvariaUnitValue unitValue in dim.Values)
                {
                    tempunitlist.Add(unitValue.Name);
                }
                return tempunitlist;
            }
            return new List<string>() { };
        }

        /// <summary>
        /// Linear, case-sensitive search by exact name in the group chosen by InitializeProperties;
        /// returns null when the name is absent. CurrentPropertyGroupObject must already be set.
        /// </summary>
        private IValvariaProperty FindPropertyFromGroupByName(string propName)
        {
            foreach (IValvariaProperty property in CurrentPropertyGroupObject.Properties)
            {
                if (property.Name == propName)
                {
                    return property;
                }
            }
            return null;
        }

        /// <summary>
        /// Initialize Plot Property : Display related
        /// </summary>
        private void InitBasicGraph()
        {
            // Get reference for easy access
            Graph graph = plotgraph;

            graph.Title = VALVARIAPlotResource.PlotGraphTitleCutYield;
            graph.AxesStyle = PlotAxesStyle.TopRightOnly_NoAxesLine;
            graph.Axes.SetVisualElementVisibility(PlotAxisVisualElements.AxisTitle, true);
            graph.Axes.SetVisualElementVisibility(PlotAxisVisualElements.AxisLabels, true);
            graph.Axes.SetVisualElementVisibility(PlotAxisVisualElements.MajorGridLines, false);
            graph.Axes.SetVisualElementVisibility(PlotAxisVisualElements.MajorTicks, false);
            graph.Axes.SetVisualElementVisibility(PlotAxisVisualElements.MinorGridLines, false);
            graph.Axes.SetVisualElementVisibility(PlotAxisVisualElements.MinorTicks, false);

            // main axis(Property)
            IGraphAxis mainAxis = graph.Axes.GetAxis(PlotAxisID.Primary);
            mainAxis.Title = VALVARIAPlotResource.CutPropertyAssayString;
            // The primary axis is a category axis. DrawGraph sets its labels to assay names in
            // line mode and adds cut-plus-assay names in bar mode.
            mainAxis.DataType = PlotAxisDataType.Enumeration;
            mainAxis.Scaling = PlotAxisScaling.Logarithmic;
            mainAxis.SetVisualElementColour(PlotAxisVisualElements.Edge, PlotPredefinedValues.ColorEdge);
            mainAxis.SetVisualElementColour(PlotAxisVisualElements.AxisLabels, PlotPredefinedValues.ColorLabels);
            mainAxis.SetVisualElementColour(PlotAxisVisualElements.MajorTicks, PlotPredefinedValues.ColorMajorTicks);
            mainAxis.SetVisualElementColour(PlotAxisVisualElements.MinorTicks, PlotPredefinedValues.ColorMinorTicks);
            mainAxis.SetVisualElementColour(PlotAxisVisualElements.AxisTitle, PlotPredefinedValues.ColorTitle);
            mainAxis.SetVisualElementColour(PlotAxisVisualElements.MajorGridLines, PlotPredefinedValues.ColorMajorGridLines);
            mainAxis.SetVisualElementColour(PlotAxisVisualElements.MinorGridLines, PlotPredefinedValues.ColorMinorGridLines);

            mainAxis.SetVisualElementVisibility(PlotAxisVisualElements.Edge, true);
            mainAxis.SetVisualElementVisibility(PlotAxisVisualElements.AxisLabels, true);
            mainAxis.SetVisualElementVisibility(PlotAxisVisualElements.MajorGridLines, false);
            mainAxis.SetVisualElementVisibility(PlotAxisVisualElements.MajorTicks, false);
            mainAxis.SetVisualElementVisibility(PlotAxisVisualElements.MinorGridLines, false);
            mainAxis.SetVisualElementVisibility(PlotAxisVisualElements.MinorTicks, false);

            // Y axis
            IGraphAxis yaxis = graph.Axes.GetAxis(PlotAxisID.Secondary1);
            // The Y axis carries the yield values. Its major and minor ticks are switched on here
            // even though the graph-wide calls above hid ticks.
            yaxis.DataType = PlotAxisDataType.ContinuousData;
            yaxis.Scaling = PlotAxisScaling.Linear;
            yaxis.SetVisualElementColour(PlotAxisVisualElements.Edge, PlotPredefinedValues.ColorEdge);
            yaxis.SetVisualElementColour(PlotAxisVisualElements.AxisLabels, PlotPredefinedValues.ColorLabels);
            yaxis.SetVisualElementColour(PlotAxisVisualElements.MajorTicks, PlotPredefinedValues.ColorMajorTicks);
            yaxis.SetVisualElementColour(PlotAxisVisualElements.MinorTicks, PlotPredefinedValues.ColorMinorTicks);
            yaxis.SetVisualElementColour(PlotAxisVisualElements.AxisTitle, PlotPredefinedValues.ColorTitle);
            yaxis.SetVisualElementColour(PlotAxisVisualElements.MajorGridLines, PlotPredefinedValues.ColorMajorGridLines);
            yaxis.SetVisualElementColour(PlotAxisVisualElements.MinorGridLines, PlotPredefinedValues.ColorMinorGridLines);

            yaxis.SetVisualElementVisibility(PlotAxisVisualElements.Edge, true);
            yaxis.SetVisualElementVisibility(PlotAxisVisualElements.AxisLabels, true);
            yaxis.SetVisualElementVisibility(PlotAxisVisualElements.MajorGridLines, false);
            yaxis.SetVisualElementVisibility(PlotAxisVisualElements.MajorTicks, true);
            yaxis.SetVisualElementVisibility(PlotAxisVisualElements.MinorGridLines, false);
            yaxis.SetVisualElementVisibility(PlotAxisVisualElements.MinorTicks, true);
        }

        /// <summary>
        /// InitGraph
        /// </summary>
        /// <param name="AssayUuidList"></param>
        /// <param name="Proplist"></param>
        public void InitGraph(List<Guid> AssayUuidList, List<PlotProperty> Proplist)
        {
            // Set cursor to waiting
            Cursor oldCursor = Mouse.OverrideCursor;
            // The wait cursor is set before the try block and restored in finally, so the previous
            // cursor comes back even when an exception is thrown and caught.
            Mouse.OverrideCursor = Cursors.Wait;

            try
            {
                IValvariaCase currentcase = Container.Resolve<IValvariaDocument>().GetCurrentCase();
                // The assay list is rebuilt from the ids, looked up in the case fetched again
                // here; ids with no matching assay add nothing.
                SelectedAssays.Clear();

                foreach (Guid id in AssayUuidList)
                {
                    // An id missing from the case gives null and is skipped.
                    IValvariaAssay assay = currentcase.Assays.FirstOrDefault(a => a.uuid == id);
                    if (assay != null && assay.uuid == id)
                    {
                        SelectedAssays.Add(assay);
                    }
                }

                if (Proplist != null && Proplist.Count >= 1)
                {
                    List<PlotProperty> restoredPropList = new List<PlotProperty>();
                    // Only the three cut-yield property names are honoured, and the first saved
                    // entry among them supplies both name and unit. The name is set first because
                    // it resets the unit to the case default, which the saved unit then overrides.
                    // On a first call IsInitialized is still false, so neither assignment draws.
                    restoredPropList = Proplist.FindAll(p => string.Equals(p.Property, "CutYieldByWt") || string.Equals(p.Property, "CutYieldByVol") || string.Equals(p.Property, "CutYieldByMol") );
                    if (restoredPropList.Count > 0)
                    {
                        PropertyNameSelectedItem = restoredPropList[0].Property;
                        SelectedPropertyUnitItem = restoredPropList[0].Unit;
                    }
                }

                LegendPosition = GraphElementPosition.TopCenter;

                // Update y axis display
                SetYAxisTitle();
                IsAxisXTitleVisible = true;
                IsAxisYTitleVisible = true;
                IsGraphTitleVisible = true;
                // From here on, property and unit selections redraw. InitGraph itself does not
                // draw; InitPlotGraph calls DrawGraph after it.
                IsInitialized = true;
                // Lets AddCuts and the other commands re-check whether they can run now that
                // initialisation is done.
                RaiseCanExecuteCommand();
            }
            catch (Exception)
            {

            }
            finally
            {
                Mouse.OverrideCursor = oldCursor;
            }
        }

        /// <summary>
        /// Rebuilds the whole plot from SelectedAssays, CutsList and the selected property. Every
        /// caller uses it as a full refresh, including the per-assay handlers below, which take an
        /// assay but redraw everything.
        /// </summary>
        private void DrawGraph()
        {
            plotgraph.DataSeriesCollection.Clear();
            plotgraph.AnnotationCollection.Clear();

            // With no assays, or no property selected, the cleared graph is refreshed empty.
            if (SelectedAssays.Count == 0 || string.IsNullOrEmpty(SelectedProperty.Property) )
            {
                PlotRefresh();
                return;
            }

            // Fills _AssayCurveDataDict for every selected assay before any series is built; the
            // dictionary lookups below rely on each selected assay having an entry.
            PrepareData();

            List<string> CutName = new List<string>();

            // Create data series
            foreach (IValvariaAssay assay in SelectedAssays)
            {
                CutName.Add(assay.Name);
            }

            // The category labels are reset to the assay names; bar mode appends further labels to
            // this same list.
            IGraphAxis mainAxis = plotgraph.Axes.GetAxis(PlotAxisID.Primary);
            mainAxis.LabelValues = null;
            mainAxis.LabelValues = CutName;

            // The band flags and the overflow counter start fresh on each draw, so band colours
            // are handed out again to the first new temperature in each band.
            ResetColorScheme();

            // Evaluated once, because IsDefaultCuts clones and converts the predefined list on
            // every read.
            bool IsCutDefault = IsDefaultCuts;
            // One series per cut, in list order. The tag starts as the cut itself and is replaced
            // by a CutYieldPlotDataSeriesTag below.
            for (int index = 0; index <= CutsList.Count - 1; index++)
            {
                PlotCut aCut = CutsList[index];

                IDataSeries series = plotgraph.NewDataSeries();
                series.Tag = aCut;
                double CutUpperTemperature = 0D;

                // FBP in any letter case maps to the predefined FBP constant, which is also the X
                // value CutYieldPlotDataConvertor gives the FBP cut. Any other upper bound must
                // parse as a double in the current culture; the first bound that fails ends the
                // loop, and no further cuts are drawn.
                if (aCut.UpperTemperature.ToLowerInvariant().Equals("fbp"))
                {
                    CutUpperTemperature = VALVARIAPreDefineValue.FBP;
                }
                else
                {
                    if (!double.TryParse(aCut.UpperTemperature, out CutUpperTemperature))
                    {
                       break;
                    }
                }

                Color aColor;
                CutYieldPlotDataSeriesTag aTag = new CutYieldPlotDataSeriesTag();

                // default color
                if (IsCutDefault)
                {
                    // Default cut sets use the fixed palette, keyed by DataSeriesCollection.Count
                    // - 1. The tag records that key and the shared dictionary so that a legend
                    // colour change can update the cached entry.
                    aColor = AssignDefaultCutsColor(plotgraph.DataSeriesCollection.Count - 1);
                    aTag.DefaultCutIndex = plotgraph.DataSeriesCollection.Count - 1;
                    aTag.UserSelectedBrushDict = UserSelectedBrushDict;
                }
                else
                {
                    // not default color
                    double temperature = CutUpperTemperature;
                    // Non-default colours are keyed by upper temperature in C, so a cut stored in
                    // another unit is converted through SI first, while FBP keys on the FBP
                    // constant without conversion. Only the colour key is converted;
                    // CutUpperTemperature stays in the cut's unit for matching data points.
                    if (!string.Equals(aCut.Unit, "C") && !string.Equals(aCut.UpperTemperature.ToLowerInvariant(), "fbp"))
                    {
                        string temperatureFromUnit = aCut.Unit;
                        IValvariaUnitValue fromTemperatrueUnitValue = UnitTable.FindDimension("Temperature").FindValue(temperatureFromUnit);
                        IValvariaUnitValue targetTemperatureUnitValue = UnitTable.FindDimension("Temperature").FindValue("C");
                        double temporaryTemperature = fromTemperatrueUnitValue.ConvertToSI(temperature);
                        temperature = targetTemperatureUnitValue.ConvertSIToThis(temporaryTemperature);
                    }

                    // The tag keeps the converted temperature and the shared dictionary, which
                    // LegendList uses to store a user-picked colour under the same key.
                    aColor = AssignCutsColor(temperature, plotgraph.DataSeriesCollection.Count);
                    aTag.UpperTemperature = temperature;
                    aTag.UserSelectedBrush2Dict = UserSelectedBrush2Dict;          
                }

                aTag.CurrentCut = aCut;
                series.FillBrush = new SolidColorBrush(aColor);
                series.LineColour = aColor;
                series.SymbolColour = aColor;

                series.SetVisualElementVisibility(PlotSeriesVisualElements.Symbols, true);
                series.Label = compositeDataSeriesLable(aCut);

                series.Tag = aTag;

                IPlotDataStore pds = (IPlotDataStore)series.DataSource;
                pds.DataSourceType = PlotDataSourceType.Point;

                // In line mode each assay adds the points whose X lies within TOL of this cut's
                // upper temperature, normally the two cumulative points built for the cut, both
                // placed at the assay name. With yields 10, 20 and 30 for three cuts, the middle
                // cut gets Y values 30 and 50, a segment from the running total before it to the
                // total after it.
                if (!_displayCutBarChartVisible)
                {
                    // Populate with data
                    foreach (IValvariaAssay assay in SelectedAssays)
                    {
                        List<Point> assayData = _AssayCurveDataDict[assay];
                        for (int i = 0; i < assayData.Count; i++)
                        {
                            if (Math.Abs(CutUpperTemperature - assayData[i].X) <= VALVARIAPreDefineValue.TOL)
                            {
                                // add this cut's property value
                                pds.AddPoint(assay.Name, assayData[i].Y);
                            }
                        }

                    }
                    mainAxis.LabelOrientation = LabelOrientation.Horizontal;
                }
                else
                {

                    // Populate with data
                    foreach (IValvariaAssay assay in SelectedAssays)
                    {
                        // Bar mode collects the matched Y values for each assay, then adds a base
                        // point of 0 and the segment length under one combined cut and assay
                        // label; that length is the cut's own yield.
                        List<double> assayValue = new List<double>();
                        List<Point> assayData = _AssayCurveDataDict[assay];
                        for (int i = 0; i < assayData.Count; i++)
                        {
                            if (Math.Abs(CutUpperTemperature - assayData[i].X) <= VALVARIAPreDefineValue.TOL)
                            {
                                // add this cut's property value
                                assayValue.Add(assayData[i].Y);
                                
                            }
                        }

                        pds.AddPoint(aCut.Name + " " + assay.Name, 0);
                        // The bar view plots the height between the two matched points, for
                        // example |30 - 60| = 30. With fewer than two matches the bar height is
                        // zero.
                        pds.AddPoint(aCut.Name + " " + assay.Name, assayValue.Count >= 2 ? Math.Abs(assayValue[0] - assayValue[1]) : 0, assay.Name, false);
                        // Each combined label is appended after the assay names set above, so the
                        // category list grows by one entry per cut and assay pair.
                        mainAxis.LabelValues.Add(aCut.Name + " " + assay.Name);
                    }

                    mainAxis.LabelOrientation = LabelOrientation.Vertical;
                }
            }

            IGraphAxis xaxis = plotgraph.Axes.GetAxis(PlotAxisID.Primary);
            IGraphAxis yaxis = plotgraph.Axes.GetAxis(PlotAxisID.Secondary1);

            xaxis.Scaling = PlotAxisScaling.Logarithmic;

            yaxis.Scaling = PlotAxisScaling.Linear;
            
            // Set Y axis Title
            SetYAxisTitle();

            PlotRefresh();
        }

        /// <summary>
        /// Works in two passes: the first recuts every selected assay, and the second converts each
        /// cut table into points. ValueUv is overwritten by each recut, and the value from the last
        /// recut is used for every assay's conversion. The same assay listed twice would make Add
        /// throw.
        /// </summary>
        private void PrepareData()
        {
            _AssayCurveDataDict.Clear();
            IDictionary<IValvariaAssay, IValvariaPropertiesForCutsTable> temp = new Dictionary<IValvariaAssay, IValvariaPropertiesForCutsTable>();

            IValvariaUnitValue ValueUv = null;
            foreach (IValvariaAssay assay in SelectedAssays)
            {
                temp.Add(assay, RecutAssay(assay, out ValueUv));
            }

            foreach (IValvariaAssay assay in SelectedAssays)
            {
                List<Point> tplist = new List<Point>();
                tplist = CutYieldPlotDataConvertor(assay, temp[assay], ValueUv);
                _AssayCurveDataDict.Add(assay, tplist);
            }

        }

        /// <summary>
        /// Get Cut yield data, note:  data is [cutend, value]
        /// </summary>
        /// <param name="assay"></param>
        /// <returns></returns>
        private IValvariaPropertiesForCutsTable RecutAssay(IValvariaAssay assay, out IValvariaUnitValue ValueUv)
        {
            IValvariaPropertiesForCutsTable theCutTable = assay.CreatePropertiesForCutsTable("recuttable");
            IValvariaUnitValue fromTemperatrueUnitValue = UnitTable.FindDimension("Temperature").FindValue(CutsList.First().Unit);
            IValvariaUnitValue targetTemperatureUnitValue = UnitTable.FindDimension("Temperature").FindValue("C");

            foreach (PlotCut c in CutsList)
            {
                IValvariaCutDescription cut = theCutTable.Cuts.CreateCut();

                if (c.LowerTemperature.Equals("IBP") || c.LowerTemperature.ToLowerInvariant().Equals("ibp"))
                {
                    cut.LowerTemperature.SetValueInUnits(VALVARIAPreDefineValue.IBP, targetTemperatureUnitValue);
                }
                else
                {
                    cut.LowerTemperature.SetValueInUnits(Convert.ToDouble(c.LowerTemperature), fromTemperatrueUnitValue);
                }

                if (c.UpperTemperature.Equals("FBP") || c.UpperTemperature.ToLowerInvariant().Equals("fbp"))
                {
                    cut.UpperTemperature.SetValueInUnits(VALVARIAPreDefineValue.FBP, targetTemperatureUnitValue);
                }
                else
                {
                    cut.UpperTemperature.SetValueInUnits(Convert.ToDouble(c.UpperTemperature), fromTemperatrueUnitValue);
                }

                cut.Name = c.Name;

            }

            // The selected property is the only property instance in the table. Its dimension
            // decides which dimension the selected unit name is looked up in.
            IValvariaPropertyInstance aPropertyInstance = theCutTable.Properties.CreatePropertyInstance(SelectedProperty.Property);
            ValueUv = UnitTable.FindDimension(aPropertyInstance.UnitDimensionName).FindValue(SelectedProperty.Unit);

            // ReCut fills the table's values; GetCutYieldData reads them back per cut.
            assay.ReCut(theCutTable);
            return theCutTable;
        }

        /// <summary>
        /// Turns the recut table into point pairs. Each cut with a yield gives (X, 0) and (X,
        /// yield), where X is the cut's upper temperature in the first cut's unit, or the FBP
        /// constant when the upper bound in C matches FBP within TOL. ReversePointList then makes
        /// the Y values cumulative. Pairs follow the order in which GetCutYieldData's dictionary
        /// enumerates the cuts.
        /// </summary>
        public List<Point> CutYieldPlotDataConvertor(IValvariaAssay assay, IValvariaPropertiesForCutsTable cuttable, IValvariaUnitValue ValueUv)
        {
            // x[0] temperature, y[0] property value
            IDictionary<IValvariaCutDescription, double> yvaluelist = GetCutYieldData(assay, cuttable, ValueUv);

            List<Point> pointlist = new List<Point>();

            string temperatureFromUnit = CutsList.First().Unit;
            IValvariaUnitValue fromTemperatrueUnitValue = UnitTable.FindDimension("Temperature").FindValue(temperatureFromUnit);
            IValvariaUnitValue targetTemperatureUnitValue = UnitTable.FindDimension("Temperature").FindValue("C");

            double sum = yvaluelist.Sum(x => x.Value);

            foreach (var x in yvaluelist)
            {
                Point pno = new Point();
                Point pn = new Point();
                // FBP is detected on the value in C, since RecutAssay stored it in C. The constant
                // is then used as X, so DrawGraph's FBP cut matches it whatever unit the cuts use.
                if (Math.Abs(x.Key.UpperTemperature.GetValueInUnits(targetTemperatureUnitValue) - VALVARIAPreDefineValue.FBP) < VALVARIAPreDefineValue.TOL)
                {
                    pn.X = VALVARIAPreDefineValue.FBP;
                }
                else
                {
                    pn.X = x.Key.UpperTemperature.GetValueInUnits(fromTemperatrueUnitValue);
                }
                
                pno.Y = 0;
                pn.Y = x.Value;
                pno.X = pn.X;

                pointlist.Add(pno);
                pointlist.Add(pn);
            }

            pointlist = ReversePointList(pointlist);
            return pointlist;
        }

        /// <summary>
        /// Walks the pairs from the last cut back to the first and turns per-cut yields into
        /// running totals. Example: (100,0)(100,10) (200,0)(200,20) (FBP,0)(FBP,30) becomes
        /// (FBP,0)(FBP,30) (200,30)(200,50) (100,50)(100,60). The first pair taken keeps its
        /// values; each later pair starts at the last Y written and adds its own yield. An empty
        /// list returns empty.
        /// </summary>
        private List<Point> ReversePointList(List<Point> oldlist)
        {
            List<Point> reverselist = new List<Point>();
            // i steps down by two and the loop needs i - 1 >= 0, so each iteration reads one whole
            // pair; a leftover first element in an odd-length list would be skipped.
            for (int i = oldlist.Count - 1; i - 1 >= 0; i = i - 2)
            {
                if (reverselist.Count == 0)
                {
                    reverselist.Add(oldlist[i - 1]);
                    reverselist.Add(oldlist[i]);
                }
                else
                {
                    Point pn = new Point();
                    Point pno = new Point();
                    pno.X = oldlist[i - 1].X;
                    pn.X = oldlist[i - 1].X;
                    // Keeping the previous total as the lower point is what lets DrawGraph read
                    // each cut's yield as the difference between its two points.
                    pno.Y = reverselist.Last().Y;

                    pn.Y = pno.Y + oldlist[i].Y;
                    reverselist.Add(pno);
                    reverselist.Add(pn);
                }
            }
            return reverselist;
        }

        /// <summary>
        /// Collects each cut's value for the selected property, expressed in ValueUv. Values that
        /// are null, Invalid, or negative after conversion are left out, so that cut gets no
        /// points. A conversion that throws is caught and its value dropped. If a cut lists the
        /// property twice, the second Add throws inside the same try and the first value stays.
        /// </summary>
        private IDictionary<IValvariaCutDescription, double> GetCutYieldData(IValvariaAssay assay, IValvariaPropertiesForCutsTable cuttable, IValvariaUnitValue ValueUv)
        {
            // get property value
            Dictionary<IValvariaCutDescription, double> PropertyValueList = new Dictionary<IValvariaCutDescription, double>();

            foreach (IValvariaCutDescription Cut in cuttable.Cuts.Cuts)
            {
                foreach (var pv in cuttable.ValuesForCut(Cut))
                {
                    if (pv.Value != null && pv.Value.VType != ValvariaValueType.Invalid)
                    {
                        string propertyName = pv.Key.Property.Name;
                        try
                        {
                            if (propertyName.Equals(SelectedProperty.Property))
                            {
                                double tempValue = pv.Value.GetValueInUnits(ValueUv);
                                if (tempValue < 0)
                                {
                                    // not plot <0 value
                                    continue;
                                }
                                PropertyValueList.Add(Cut, tempValue);
                            }
                        }
                        catch (Exception)
                        {
                        }

                    }
                }
            }

            return PropertyValueList;
        }

        /// <summary>
        /// method SetYAxisTitle
        /// </summary>
        private void SetYAxisTitle()
        {
            IGraphAxis yaxis = plotgraph.Axes.GetAxis(PlotAxisID.Secondary1);
            string propertyName = SelectedProperty.Property;
            string unitName = SelectedProperty.Unit;
            // For example, property CutYieldByWt with unit % gives the title CutYieldByWt(%).
            yaxis.Title = propertyName + "(" + unitName + ")";
        }

        /// <summary>
        /// True when CutsList has as many cuts as the predefined list and each cut's bounds,
        /// converted to C and compared as trimmed lower-case text, equal the predefined bounds at
        /// the same position. Cut names are not compared.
        /// </summary>
        public bool IsDefaultCuts
        {
            get
            {
                bool defaultCutsBool = false;
                ObservableCollection<PlotCut> defaultCutC = PlotPredefinedValues.ClonePredefinedCuts();

                // compare cuts count and old count
                if (CutsList.Count != defaultCutC.Count)
                {
                    return false;
                }

                // get new cuts
                List<PlotCut> newtempCutC = new List<PlotCut>();

                foreach (PlotCut cut in CutsList)
                {
                    PlotCut tempCut = new PlotCut();
                    tempCut.Unit = "C";

                    // Cuts already in C are copied as they are. Others are converted bound by
                    // bound, keeping IBP and FBP as markers. Converted numbers use the default
                    // ToString, so a converted 99.99999 does not match a predefined 100.
                    if (string.Equals(cut.Unit, "C"))
                    {
                        newtempCutC.Add(new PlotCut(cut.Name, cut.LowerTemperature, cut.UpperTemperature, cut.Unit));
                    }
                    else
                    {
                        if (string.Equals(cut.LowerTemperature.ToLowerInvariant(), "ibp"))
                        {
                            tempCut.LowerTemperature = "IBP";
                        }
                        else
                        {
                            // double.Parse throws on any text other than a number or the IBP/FBP
                            // markers, and the exception leaves the getter.
                            double tempCutValue = double.Parse(cut.LowerTemperature);

                            IValvariaUnitValue fromTemperatrueUnitValue = UnitTable.FindDimension("Temperature").FindValue(cut.Unit);
                            IValvariaUnitValue targetTemperatureUnitValue = UnitTable.FindDimension("Temperature").FindValue("C");

                            double tempValue = fromTemperatrueUnitValue.ConvertToSI(tempCutValue);
                            tempCutValue = targetTemperatureUnitValue.ConvertSIToThis(tempValue);
                            tempCut.LowerTemperature = tempCutValue.ToString();
                        }

                        if (string.Equals(cut.UpperTemperature.ToLowerInvariant(), "fbp"))
                        {
                            tempCut.UpperTemperature = "FBP";
                        }
                        else
                        {
                            double tempCutValue = double.Parse(cut.UpperTemperature);

                            IValvariaUnitValue fromTemperatrueUnitValue2 = UnitTable.FindDimension("Temperature").FindValue(cut.Unit);
                            IValvariaUnitValue targetTemperatureUnitValue2 = UnitTable.FindDimension("Temperature").FindValue("C");

                            double tempValue = fromTemperatrueUnitValue2.ConvertToSI(tempCutValue);
                            tempCutValue = targetTemperatureUnitValue2.ConvertSIToThis(tempValue);
                            tempCut.UpperTemperature = tempCutValue.ToString();
                        }

                        newtempCutC.Add(tempCut);
                    }
                }

                // Caparison new cut and old cut
                defaultCutsBool = true;
                // Comparing index by index is safe because the counts were checked equal above.
                for (int i = 0; i < defaultCutC.Count; i++)
                {
                    if (!(newtempCutC[i].LowerTemperature.Trim().ToLowerInvariant().Equals(defaultCutC[i].LowerTemperature.Trim().ToLowerInvariant())
                    && newtempCutC[i].UpperTemperature.Trim().ToLowerInvariant().Equals(defaultCutC[i].UpperTemperature.Trim().ToLowerInvariant())))
                    {
                        defaultCutsBool = false;
                        break;
                    }
                }

                return defaultCutsBool;
            }
        }

        /// <summary>
        /// Replaces the list reference and redraws. Passing the current list back in also serves as
        /// a plain redraw after cut or display changes.
        /// </summary>
        public override void UpdateSelectedAssays(List<IValvariaAssay> assays)
        {
            SelectedAssays = assays;
            DrawGraph();
        }

        #endregion

        #region Cmd

        /// <summary>
        /// add cuts
        /// </summary>
        public ICommand AddCutsCommand { get; private set; }
        /// <summary>
        /// The dialog edits clones, so closing it without an update leaves CutsList and the plot as
        /// they were. ShowDialog blocks until the dialog closes, and only when the dialog reports
        /// IsCutsUpdated is its list adopted and the plot redrawn.
        /// </summary>
        private void ExecuteAddCutsCommand(object args)
        {
            List<PlotCut> cutsBackupList = new List<PlotCut>();
            CutsList.ForEach(c => { cutsBackupList.Add(c.Clone()); });
            VALVARIAAddCutsVM cutvm = new VALVARIAAddCutsVM(this, cutsBackupList);
            VALVARIAAddCutsGeneralDialog cutWin = new VALVARIAAddCutsGeneralDialog(cutvm) { Owner = Application.Current.MainWindow };
            cutWin.ShowDialog();
            if (cutvm.IsCutsUpdated)
            {
                CutsList = cutvm.CutsList;
                UpdateSelectedAssays(SelectedAssays);
            }
        }

        /// <summary>
        /// Adding cuts is offered only once the plot has series. RaiseCanExecuteCommand, called at
        /// the end of InitGraph, makes the button re-check this.
        /// </summary>
        private bool CanExecuteAddCutsCommand(object args)
        {
            if (DataSeriesCollection == null || DataSeriesCollection.Count == 0)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        #endregion

        #region Fill Color Help
        /// <summary>
        /// Called at the start of each DrawGraph, so band colours are handed out afresh on every
        /// draw.
        /// </summary>
        private void ResetColorScheme()
        {
            hasResidue = false;
            hasGasOil = false;
            hasHeavyDistillate = false;
            hasLightDistillate = false;
            hasHeavyNaphtha = false;
            hasOffGases = false;
            ExtraFillBrushCounter = 0;
        }

        /// <summary>
        /// Picks a colour for a temperature in C by band. The first cut in (0,110], (110,221.1],
        /// (221.1,304.4], (304.4,371.1], (371.1,537.8] or (537.8,900] gets _NotDefaultCutsFillBrush
        /// index 5 down to 0 respectively. A second cut in a band, or any temperature at or below 0
        /// or above 900, takes the next FillBrush colour. Example: 80 then 100 give index 5, then
        /// FillBrush[0].
        /// </summary>
        private Color GetColor(double tmp, int DataSeriseCount)
        {
            if (tmp > 0 && tmp <= 110)
            {
                if (hasOffGases)
                {
                    return FillBrush[ExtraFillBrushCounter++];
                }
                else
                {
                    hasOffGases = true;
                    return _NotDefaultCutsFillBrush[5];
                }

            }
            else if (tmp > 110 && tmp <= 221.1)
            {
                if (hasHeavyNaphtha)
                {
                    return FillBrush[ExtraFillBrushCounter++];
                }
                else
                {
                    hasHeavyNaphtha = true;
                    return _NotDefaultCutsFillBrush[4];
                }
            }
            else if (tmp > 221.1 && tmp <= 304.4)
            {
                if (hasLightDistillate)
                {
                    return FillBrush[ExtraFillBrushCounter++];
                }
                else
                {
                    hasLightDistillate = true;
                    return _NotDefaultCutsFillBrush[3];
                }
            }
            else if (tmp > 304.4 && tmp <= 371.1)
            {
                if (hasHeavyDistillate)
                {
                    return FillBrush[ExtraFillBrushCounter++];
                }
                else
                {
                    hasHeavyDistillate = true;
                    return _NotDefaultCutsFillBrush[2];
                }
            }
            else if (tmp > 371.1 && tmp <= 537.8)
            {
                if (hasGasOil)
                {
                    return FillBrush[ExtraFillBrushCounter++];
                }
                else
                {
                    hasGasOil = true;
                    return _NotDefaultCutsFillBrush[1];
                }
            }
            else if (tmp > 537.8 && tmp <= 900)
            {
                if (hasResidue)
                {
                    return FillBrush[ExtraFillBrushCounter++];
                }
                else
                {
                    hasResidue = true;
                    return _NotDefaultCutsFillBrush[0];
                }
            }
            return FillBrush[ExtraFillBrushCounter++];
        }
        #endregion

        #region Data Source related

        /// <summary>
        /// Drops the assay from SelectedAssays when present and redraws everything.
        /// ForceUpdateForLiveChange calls this once per removed assay, so several removals cause
        /// several full redraws.
        /// </summary>
        private void RemoveDataSeriesForAssay(IValvariaAssay assay)
        {
            if (SelectedAssays.Contains(assay))
            {
                SelectedAssays.Remove(assay);
            }
            DrawGraph();
        }
        /// <summary>
        /// The assay argument is not read; the full redraw takes the new name straight from the
        /// assay object.
        /// </summary>
        private void RenameDataSeriesForAssay(IValvariaAssay assay)
        {
            DrawGraph();
        }
        /// <summary>
        /// A full redraw recuts every selected assay, so the changed characterisation data is read
        /// again.
        /// </summary>
        private void UpdateDataSeriesForAssay(IValvariaAssay assay)
        {
            DrawGraph();
        }

        /// <summary>
        /// A full redraw using the current cuts and unit set.
        /// </summary>
        private void RefreshDataSeriesForGlobeTemperatureUnitChange()
        {
            DrawGraph();
        }

        /// <summary>
        /// Rewrites DefinedCut and every cut in CutsList from the unit each one stores into the
        /// case's current temperature unit, converting through SI, and then stores that unit's name
        /// on them. IBP and FBP stay as upper-case markers. Because the stored unit is updated, a
        /// second call with an unchanged unit set converts each value onto itself.
        /// </summary>
        protected override void ConvertTemperatureSchemeForCutsAndCut()
        {
            // Unit Change
            string TemperatureFromUnit = DefinedCut.Unit;
            IValvariaUnitValue fromTemperatrueUnitValue = UnitTable.FindDimension("Temperature").FindValue(TemperatureFromUnit);
            IValvariaUnitValue targetTemperatureUnitValue = UnitTable.FindDimension("Temperature").FindValue("C");
            IValvariaUnitValue currentTemperatureUnitValue = VALVARIACase.CurrentUnits.GetUnitValueForDimension("Temperature");

            double LTemperature = 0;
            double UTemperature = 0;

            // Convert value in cut, if double is existed
            if (!string.Equals("ibp", DefinedCut.LowerTemperature.ToString().ToLowerInvariant()))
            {
                // Text goes through UpdateTheDecimalSymbol before double.Parse, which parses with
                // the current culture.
                DefinedCut.LowerTemperature = UpdateTheDecimalSymbol(DefinedCut.LowerTemperature.ToString());
                LTemperature = double.Parse(DefinedCut.LowerTemperature.ToString());
                double tempValue = fromTemperatrueUnitValue.ConvertToSI(LTemperature);
                LTemperature = currentTemperatureUnitValue.ConvertSIToThis(tempValue);
            }

            if (!string.Equals("fbp", DefinedCut.UpperTemperature.ToString().ToLowerInvariant()))
            {
                DefinedCut.UpperTemperature = UpdateTheDecimalSymbol(DefinedCut.UpperTemperature.ToString());
                UTemperature = double.Parse(DefinedCut.UpperTemperature.ToString());
                double tempValue = fromTemperatrueUnitValue.ConvertToSI(UTemperature);
                UTemperature = currentTemperatureUnitValue.ConvertSIToThis(tempValue);
            }

            // Checked again after conversion: a numeric bound becomes the converted number as
            // text, and a marker is normalised, for example fbp becomes FBP.
            if (string.Equals("ibp", DefinedCut.LowerTemperature.ToString().ToLowerInvariant()))
            {
                DefinedCut.LowerTemperature = "IBP";
            }
            else
            {
                DefinedCut.LowerTemperature = LTemperature.ToString();
            }

            if (string.Equals("fbp", DefinedCut.UpperTemperature.ToString().ToLowerInvariant()))
            {
                DefinedCut.UpperTemperature = "FBP";
            }
            else
            {
                DefinedCut.UpperTemperature = UTemperature.ToString();
            }

            DefinedCut.Unit = currentTemperatureUnitValue.Name;

            // Convert value in cuts
            foreach (PlotCut cut in CutsList)
            {
                {
                    TemperatureFromUnit = cut.Unit;
                }
                // Each cut converts from its own unit, so a list with mixed units ends up entirely
                // in the current unit; RecutAssay relies on this when it reads every bound in the
                // first cut's unit.
                fromTemperatrueUnitValue = UnitTable.FindDimension("Temperature").FindValue(TemperatureFromUnit);
                targetTemperatureUnitValue = UnitTable.FindDimension("Temperature").FindValue("C");
                currentTemperatureUnitValue = VALVARIACase.CurrentUnits.GetUnitValueForDimension("Temperature");

                LTemperature = 0;
                UTemperature = 0;

                // Convert value in cut, if double is existed
                if (!string.Equals("ibp", cut.LowerTemperature.ToString().ToLowerInvariant()))
                {
                    cut.LowerTemperature = UpdateTheDecimalSymbol(cut.LowerTemperature.ToString());
                    LTemperature = double.Parse(cut.LowerTemperature.ToString());
                    double tempValue = fromTemperatrueUnitValue.ConvertToSI(LTemperature);
                    LTemperature = currentTemperatureUnitValue.ConvertSIToThis(tempValue);
                }

                if (!string.Equals("fbp", cut.UpperTemperature.ToString().ToLowerInvariant()))
                {
                    cut.UpperTemperature = UpdateTheDecimalSymbol(cut.UpperTemperature.ToString());
                    UTemperature = double.Parse(cut.UpperTemperature.ToString());
                    double tempValue = fromTemperatrueUnitValue.ConvertToSI(UTemperature);
                    UTemperature = currentTemperatureUnitValue.ConvertSIToThis(tempValue);
                }

                if (string.Equals("ibp", cut.LowerTemperature.ToString().ToLowerInvariant()))
                {
                    cut.LowerTemperature = "IBP";
                }
                else
                {
                    // List cuts are rounded to one decimal, so a cut stored as 100 degrees Celsius
                    // becomes 212.0 when the case uses Fahrenheit; DefinedCut above keeps the
                    // default ToString instead.
                    cut.LowerTemperature = LTemperature.ToString("f1");
                }

                if (string.Equals("fbp", cut.UpperTemperature.ToString().ToLowerInvariant()))
                {
                    cut.UpperTemperature = "FBP";
                }
                else
                {
                    cut.UpperTemperature = UTemperature.ToString("f1");
                }

                cut.Unit = currentTemperatureUnitValue.Name;
            }

           
        }

        #endregion

        #region Plot Eventhander
        /// <summary>
        /// After the base handles the unit-set change, pending work is applied now only if the plot
        /// control is loaded and something is marked dirty; otherwise plotctrl_Loaded applies it
        /// later.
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
        /// Ignores changes to assays that are not plotted. For plotted assays it marks the plot
        /// dirty, records each change type, and applies the changes at once when the control is
        /// loaded.
        /// </summary>
        protected override void VALVARIAAssayChangeEventHandler(VALVARIAAssayChangeEventArgs args)
        {
            base.VALVARIAAssayChangeEventHandler(args);
            // Check the assay uuid                

            List<Guid> validAssaysUuids = new List<Guid>();

            // Only ids of currently selected assays are kept. If none match, no flag is set and
            // nothing redraws.
            args.AssaysID.ForEach(id =>
            {
                if (SelectedAssays.Count(assay => assay.uuid == id) > 0)
                {
                    validAssaysUuids.Add(id);
                }
            });

            if (validAssaysUuids.Count == 0)
            {
                return;
            }

            IsDirty = true;
            IsSelectedAssayChanged = true;

            // Merge rules per assay: AssayDeleted always overwrites and is never replaced.
            // AssayCutDefinationChanged and CharacterizationStateChanged replace a stored rename
            // or each other, so the later of the two wins. For example, a rename followed by a cut
            // change leaves AssayCutDefinationChanged, and a cut change followed by a rename also
            // leaves it.
            validAssaysUuids.ForEach(assayUuid =>
            {
                switch (args.ChangedType)
                {
                    case VALVARIAAssayChangedType.AssayRename:
                        // The four checks together add a rename only when the assay has no entry
                        // yet, since stored entries are always one of these four types.
                        if (!(AssayChangeTypeDictionary.ContainsKey(assayUuid) && AssayChangeTypeDictionary[assayUuid] == VALVARIAAssayChangedType.AssayRename))
                        {
                            if (!(AssayChangeTypeDictionary.ContainsKey(assayUuid) && AssayChangeTypeDictionary[assayUuid] == VALVARIAAssayChangedType.AssayDeleted))
                            {
                                if (!(AssayChangeTypeDictionary.ContainsKey(assayUuid) && AssayChangeTypeDictionary[assayUuid] == VALVARIAAssayChangedType.AssayCutDefinationChanged))
                                {
                                    if (!(AssayChangeTypeDictionary.ContainsKey(assayUuid) && AssayChangeTypeDictionary[assayUuid] == VALVARIAAssayChangedType.CharacterizationStateChanged))
                                    {
                                        AssayChangeTypeDictionary.Add(assayUuid, VALVARIAAssayChangedType.AssayRename);
                                    }
                                }
                            }
                        }
                        break;
                    case VALVARIAAssayChangedType.CharacterizationStateChanged:
                        if (!(AssayChangeTypeDictionary.ContainsKey(assayUuid) && AssayChangeTypeDictionary[assayUuid] == VALVARIAAssayChangedType.CharacterizationStateChanged))
                        {
                            if (!(AssayChangeTypeDictionary.ContainsKey(assayUuid) && AssayChangeTypeDictionary[assayUuid] == VALVARIAAssayChangedType.AssayDeleted))
                            {

                                if (AssayChangeTypeDictionary.ContainsKey(assayUuid) && AssayChangeTypeDictionary[assayUuid] == VALVARIAAssayChangedType.AssayRename)
                                {
                                    AssayChangeTypeDictionary[assayUuid] = VALVARIAAssayChangedType.CharacterizationStateChanged;
                                }
                                else if (AssayChangeTypeDictionary.ContainsKey(assayUuid) && AssayChangeTypeDictionary[assayUuid] == VALVARIAAssayChangedType.AssayCutDefinationChanged)
                                {
                                    AssayChangeTypeDictionary[assayUuid] = VALVARIAAssayChangedType.CharacterizationStateChanged;
                                }
                                else
                                {
                                    AssayChangeTypeDictionary.Add(assayUuid, VALVARIAAssayChangedType.CharacterizationStateChanged);
                                }

                            }
                        }
                        break;
                    case VALVARIAAssayChangedType.AssayCutDefinationChanged:
                        if (!(AssayChangeTypeDictionary.ContainsKey(assayUuid) && AssayChangeTypeDictionary[assayUuid] == VALVARIAAssayChangedType.AssayCutDefinationChanged))
                        {
                            if (!(AssayChangeTypeDictionary.ContainsKey(assayUuid) && AssayChangeTypeDictionary[assayUuid] == VALVARIAAssayChangedType.AssayDeleted))
                            {
                                if (AssayChangeTypeDictionary.ContainsKey(assayUuid) && AssayChangeTypeDictionary[assayUuid] == VALVARIAAssayChangedType.CharacterizationStateChanged)
                                {
                                    AssayChangeTypeDictionary[assayUuid] = VALVARIAAssayChangedType.AssayCutDefinationChanged;
                                }
                                else if (AssayChangeTypeDictionary.ContainsKey(assayUuid) && AssayChangeTypeDictionary[assayUuid] == VALVARIAAssayChangedType.AssayRename)
                                {
                                    AssayChangeTypeDictionary[assayUuid] = VALVARIAAssayChangedType.AssayCutDefinationChanged;
                                }
                                else
                                {
                                    AssayChangeTypeDictionary.Add(assayUuid, VALVARIAAssayChangedType.AssayCutDefinationChanged);
                                }
                            }
                        }
                        break;
                    case VALVARIAAssayChangedType.AssayDeleted:
                        if (AssayChangeTypeDictionary.ContainsKey(assayUuid))
                        {
                            AssayChangeTypeDictionary[assayUuid] = VALVARIAAssayChangedType.AssayDeleted;
                        }
                        else
                        {
                            AssayChangeTypeDictionary.Add(assayUuid, VALVARIAAssayChangedType.AssayDeleted);
                        }
                        break;
                    // Property and blend updates record nothing, but the dirty flags are already
                    // set. ForceUpdateForLiveChange therefore still runs, finds no entries, and
                    // only clears the flags without redrawing.
                    case VALVARIAAssayChangedType.AssayPropertyUpdate:
                        break;
                    case VALVARIAAssayChangedType.AssayBlendComponentUpdate:
                        break;
                }
            });

            if (plotctrl.IsLoaded && IsDirty)
            {
                ForceUpdateForLiveChange();
            }
        }

        /// <summary>
        /// Applies changes that arrived while the control was not loaded; with nothing dirty it
        /// returns at once.
        /// </summary>
        protected override void plotctrl_Loaded(object sender, RoutedEventArgs e)
        {
            base.plotctrl_Loaded(sender, e);
            ForceUpdateForLiveChange();
        }

        /// <summary>
        /// Applies pending changes according to which flags are set. Dirty alone only clears the
        /// flag. Assay changes alone remove deleted assays and assays whose cut definition changed,
        /// then redraw once per renamed or re-characterised assay. Assay and unit changes together
        /// remove assays and then redraw once. A unit change alone redraws once. Every path that
        /// applies changes clears the flags and the change dictionary.
        /// </summary>
        private void ForceUpdateForLiveChange()
        {
            if (!IsDirty)
            {
                return;
            }

            if (IsDirty && (!IsGlobeUnitChanged) && (!IsSelectedAssayChanged))
            {
                IsDirty = false;
            }
            else
            {
                if (IsSelectedAssayChanged && (!IsGlobeUnitChanged))
                {
                    IsSelectedAssayChanged = false;
                    IsDirty = false;

                    // find deleted assay
                    List<IValvariaAssay> deletedAssays = new List<IValvariaAssay>();
                    // Affected assays are collected into a separate list first, because the
                    // removals below change SelectedAssays and List.ForEach throws if its list is
                    // modified while it runs.
                    SelectedAssays.ForEach(assay =>
                    {
                        if (AssayChangeTypeDictionary.ContainsKey(assay.uuid))
                        {
                            if (AssayChangeTypeDictionary[assay.uuid] == VALVARIAAssayChangedType.AssayDeleted || AssayChangeTypeDictionary[assay.uuid] == VALVARIAAssayChangedType.AssayCutDefinationChanged)
                            {
                                deletedAssays.Add(assay);
                            }
                        }
                    });

                    if (deletedAssays.Count > 0)
                    {
                        deletedAssays.ForEach(assay =>
                        {
                            // Remove Data Series
                            RemoveDataSeriesForAssay(assay);

                            // Remove compared Assays
                            SelectedAssays.Remove(assay);
                        });
                    }                

                    // find renamed assay
                    List<IValvariaAssay> renamedAssays = new List<IValvariaAssay>();
                    // Renamed assays are looked up in the list as it stands after the removals.
                    SelectedAssays.ForEach(assay =>
                    {
                        if (AssayChangeTypeDictionary.ContainsKey(assay.uuid))
                        {
                            if (AssayChangeTypeDictionary[assay.uuid] == VALVARIAAssayChangedType.AssayRename)
                            {
                                renamedAssays.Add(assay);
                            }
                        }
                    });

                    if (renamedAssays.Count > 0)
                    {
                        renamedAssays.ForEach(assay =>
                        {
                            RenameDataSeriesForAssay(assay);
                        });
                    }                

                    // find changed assay
                    List<IValvariaAssay> CharacterizedAssays = new List<IValvariaAssay>();
                    SelectedAssays.ForEach(assay =>
                    {
                        if (AssayChangeTypeDictionary.ContainsKey(assay.uuid))
                        {
                            if (AssayChangeTypeDictionary[assay.uuid] == VALVARIAAssayChangedType.CharacterizationStateChanged)
                            {
                                CharacterizedAssays.Add(assay);                                
                            }
                        }
                    });

                    if (CharacterizedAssays.Count > 0)
                    {
                        CharacterizedAssays.ForEach(assay =>
                        {
                            // update Data Series
                            UpdateDataSeriesForAssay(assay);
                        });
                    }                

                    // all change type in dictionary must have been triggerd
                    AssayChangeTypeDictionary.Clear();
                }
                else if (IsSelectedAssayChanged && IsGlobeUnitChanged)
                {
                    IsSelectedAssayChanged = false;
                    IsGlobeUnitChanged = false;
                    IsDirty = false;

                    // find deleted assay
                    List<IValvariaAssay> deletedAssays = new List<IValvariaAssay>();
                    SelectedAssays.ForEach(assay =>
                    {
                        if (AssayChangeTypeDictionary.ContainsKey(assay.uuid))
                        {
                            if (AssayChangeTypeDictionary[assay.uuid] == VALVARIAAssayChangedType.AssayDeleted || AssayChangeTypeDictionary[assay.uuid] == VALVARIAAssayChangedType.AssayCutDefinationChanged)
                            {
                                deletedAssays.Add(assay);
                            }
                        }
                    });

                    // When assay and unit changes arrive together, only removals are handled one
                    // by one; the single redraw after them also covers renames and
                    // characterisation changes.
                    if (deletedAssays.Count > 0)
                    {
                        // don't need to find renamed or changed assay
                        deletedAssays.ForEach(assay =>
                        {
                            // Remove Data Series
                            RemoveDataSeriesForAssay(assay);

                            // Remove compared Assays
                            SelectedAssays.Remove(assay);
                        });
                    }

                    RefreshDataSeriesForGlobeTemperatureUnitChange();

                    // all change type in dictionary must have been triggerd
                    AssayChangeTypeDictionary.Clear();
                }

                // Also reached after the branches above, but those have already cleared the flags
                // they handle, so this runs only for a unit change on its own.
                if (!IsSelectedAssayChanged && IsGlobeUnitChanged)
                {
                    IsGlobeUnitChanged = false;
                    IsDirty = false;

                    RefreshDataSeriesForGlobeTemperatureUnitChange();

                    // all change type in dictionary must have been triggerd
                    AssayChangeTypeDictionary.Clear();
                }
            }
        }

        /// <summary>
        /// The setter applies each legend entry's text and colour to its series and writes the
        /// colour into the shared colour cache under the key stored in the tag. The next DrawGraph
        /// reads the cache first, so it keeps the user's colour. Only keys that are already cached
        /// are updated.
        /// </summary>
        public override List<PlotLegend> LegendList
        {
            get
            {
                return base.LegendList;
            }

            set
            {
                foreach (PlotLegend pl in value)
                {
                    pl.LegendDataSeries.Label = pl.LegendText;
                    pl.LegendDataSeries.LineColour = pl.PlotColor;
                    pl.LegendDataSeries.SymbolColour = pl.PlotColor;
                    pl.LegendDataSeries.FillBrush = new SolidColorBrush(pl.PlotColor);
                    // DrawGraph assigns only one of the two dictionaries per tag, the index
                    // dictionary for default cuts and the temperature dictionary otherwise, so
                    // only the matching branch runs.
                    if (pl.LegendDataSeries.Tag is CutYieldPlotDataSeriesTag && (pl.LegendDataSeries.Tag as CutYieldPlotDataSeriesTag).UserSelectedBrushDict != null)
                    {
                        int defaultCutsKey = (pl.LegendDataSeries.Tag as CutYieldPlotDataSeriesTag).DefaultCutIndex;
                        if ((pl.LegendDataSeries.Tag as CutYieldPlotDataSeriesTag).UserSelectedBrushDict.ContainsKey(defaultCutsKey))
                        {
                            (pl.LegendDataSeries.Tag as CutYieldPlotDataSeriesTag).UserSelectedBrushDict[defaultCutsKey] = pl.PlotColor;
                        }
                    }

                    if (pl.LegendDataSeries.Tag is CutYieldPlotDataSeriesTag && (pl.LegendDataSeries.Tag as CutYieldPlotDataSeriesTag).UserSelectedBrush2Dict != null)
                    {
                        double cutsKey = (pl.LegendDataSeries.Tag as CutYieldPlotDataSeriesTag).UpperTemperature;
                        if ((pl.LegendDataSeries.Tag as CutYieldPlotDataSeriesTag).UserSelectedBrush2Dict.ContainsKey(cutsKey))
                        {
                            (pl.LegendDataSeries.Tag as CutYieldPlotDataSeriesTag).UserSelectedBrush2Dict[cutsKey] = pl.PlotColor;
                        }
                    }
                }
            }
        }
        #endregion

        #region Save or restore
        /// <summary>
        /// format: 
        /// <Plot Type="VALVARIACutYieldPlotViewModel">
        ///     <Assays>
        ///         <Assay Id="" />
        ///         <Assay Id="" />
        ///     </Assays>
        ///     <Properties>
        ///         <Property DimensionName="" Unit="" Property="" />
        ///     </Properties>
        /// </Plot>
        /// </summary>
        public override string SID
        {
            // Writes the selected assay ids and a single Property node holding the current
            // property, its unit and SelectedProperty's DimensionName; Restore reads this same
            // layout back.
            get
            {
                VALVARIAXmlDataHelper xmlHelper = new VALVARIAXmlDataHelper();

                // Type
                XmlElement plotNode = (XmlElement) xmlHelper.CreateElement("Plot");
                plotNode.SetAttribute("Type", "VALVARIACutYieldPlotViewModel");

                // Assays
                XmlElement assayNodeList = xmlHelper.CreateElement("Assays");
                foreach (IValvariaAssay assay in SelectedAssays)
                {
                    XmlElement assayNode = xmlHelper.CreateElement("Assay");
                    assayNode.SetAttribute("Id", assay.uuid.ToString());
                    assayNodeList.AppendChild(assayNode);
                }
                plotNode.AppendChild(assayNodeList);

                // Properties
                XmlElement propertyNodeList = xmlHelper.CreateElement("Properties");
                {
                    XmlElement propertyNode = xmlHelper.CreateElement("Property");
                    propertyNode.SetAttribute("DimensionName", SelectedProperty.DimensionName);
                    propertyNode.SetAttribute("Unit", SelectedProperty.Unit);
                    propertyNode.SetAttribute("Property", PropertyNameSelectedItem);
                    propertyNodeList.AppendChild(propertyNode);
                }
                plotNode.AppendChild(propertyNodeList);

                return plotNode.OuterXml;
            }
        }

        /// <summary>
        /// Reads the saved assays and properties; the graph is built later in InitPlotGraph.
        /// </summary>
        /// <param name="sid"></param>
        public override void Restore(string[] sid)
        {
            // Only sid[0] is read, only the first Assays element is used, and ids that do not
            // parse as a Guid are skipped.
            List<Guid> AssayUuidList = new List<Guid>();

            if (sid != null && sid.Count() > 0)
            {
                // Assigns a string to a helper
                IValvariaDocument currentDocument = Container.Resolve<IValvariaDocument>();

                // The first element is an XML
                string xmlPlot = sid[0];

                // Parse the passed XML data
                VALVARIAXmlDataHelper xmlHelper = new VALVARIAXmlDataHelper();
                XmlElement plotNode = xmlHelper.ParseElement(xmlPlot);

                // Assays
                if (plotNode != null && plotNode.HasChildNodes)
                {
                    foreach (XmlNode assayNodeList in plotNode.ChildNodes)
                    {
                        if (string.Equals(assayNodeList.Name, "Assays"))
                        {
                            foreach (XmlNode node in assayNodeList.ChildNodes)
                            {
                                if (string.Equals(node.Name, "Assay"))
                                {
                                    Guid assayGuid;
                                    if (Guid.TryParse(xmlHelper.GetAttributesValue(node, "Id"), out assayGuid))
                                    {
                                        AssayUuidList.Add(assayGuid);
                                    }
                                }
                            }
                            break;
                        }
                    }

                    List<PlotProperty> Proplist = new List<PlotProperty>();

                    // Properties
                    XmlNode propertyNodeList = xmlHelper.GetSubNodeByName(plotNode, "Properties");
                    if (propertyNodeList != null)
                    {
                        // Each child of Properties becomes one PlotProperty whose public fields
                        // are set by reflection from attributes of the same name; for example
                        // Unit="%" sets the Unit field. An attribute with no matching field makes
                        // GetField return null, and the SetValue call then throws.
                        foreach (XmlNode node in propertyNodeList)
                        {
                            PlotProperty property = new PlotProperty();
                            Type restoreProperty = property.GetType();
                            Proplist.Add(property);
                            foreach (XmlAttribute attribute in node.Attributes)
                            {
                                string propertyName = attribute.Name;
                                string propertyValue = attribute.Value;

                                // ParaValue is normalised through double when it holds a number;
                                // any other text is kept as it is.
                                if (string.Equals("ParaValue", propertyName))
                                {
                                    double valueVal;
                                    if (double.TryParse(propertyValue, out valueVal)) propertyValue = valueVal.ToString();
                                }
                                restoreProperty.GetField(propertyName).SetValue(property, propertyValue);
                            }
                        }
                    }

                    // Stored only when the XML parsed and has child nodes; otherwise
                    // InitGraphParameters keeps whatever it held before.
                    InitGraphParameters.AssayUuidList = AssayUuidList;
                    InitGraphParameters.Proplist = Proplist;
                }
            }
        }

        /// <summary>
        /// The stored parameters are applied first, which also sets IsInitialized, and then the
        /// plot is drawn once.
        /// </summary>
        public override void InitPlotGraph()
        {
            base.InitPlotGraph();
            //restore
            InitGraph(InitGraphParameters.AssayUuidList, InitGraphParameters.Proplist);
            DrawGraph();
        }

        #endregion

        #region Support ActiveX Command 
        /// <summary>
        /// Initialize stores and applies the parameters without drawing. GetDataSeriesCollection
        /// exports every series into the command result. SetPlotSetting replaces the cuts from JSON
        /// and redraws. Any other command name is ignored.
        /// </summary>
        public override void RunCommand(string commandname, object args)
        {
            VALVARIACommandGeneralResult commandArgs = args as VALVARIACommandGeneralResult;

            switch (commandname)
            {
                // Parameter must be a List<Guid> and Result a List<PlotProperty>; with any other
                // types the as-casts give null.
                case "Initialize":
                    //Initialize assayUuid and proplist
                    InitGraphParameters.AssayUuidList = commandArgs.Parameter as List<Guid>;
                    InitGraphParameters.Proplist = commandArgs.Result as List<PlotProperty>;
                    InitGraph(InitGraphParameters.AssayUuidList, InitGraphParameters.Proplist);
                    break;
                case "GetDataSeriesCollection":
                    {
                        PlotData result = new PlotData();
                        result.PlotType = plottype.ToString();
                        DataSeriesCollection dataCollection = plotgraph.DataSeriesCollection as DataSeriesCollection;

                        for (int i = 0; i < dataCollection.Count; i++)
                        {
                            PlotLine line = new PlotLine();
                            line.Label = dataCollection[i].Label;
                            line.Visible = dataCollection[i].Visible;
                            line.Tag = dataCollection[i].Tag;
                            line.XaxisName = plotgraph.Axes.GetAxis(PlotAxisID.Primary).Title;
                            line.YaxisName = plotgraph.Axes.GetAxis(PlotAxisID.Secondary1).Title;
                            for (int j = 0; j < (dataCollection[i]).DataSource.Count; j++)
                            {
                                // An X or Y that is not a boxed double gives null from the as-cast
                                // instead of throwing.
                                double? x = (dataCollection[i]).DataSource[j].X as double?;
                                double? y = (dataCollection[i]).DataSource[j].Y as double?;
                                line.Points.Add(new PlotPoint() { X = x, Y = y, NewSegment = (dataCollection[i]).DataSource[j].NewSegment });
                            }
                            result.PlotLineSeries.Add(line);
                        }
                        commandArgs.Result = result;
                    }
                    break;
                case "SetPlotSetting":
                    {
                        // Here args itself is read as the JSON text, not as a command result
                        // object.
                        string json = args as string;
                        if (!string.IsNullOrEmpty(json))
                        {
                            List<PlotCut> Cuts = new List<PlotCut>();

                            // When JSON is present but has no Cuts key, CutsList becomes an empty
                            // list and the redraw shows no cut series. The redraw runs even when
                            // no JSON was passed.
                            JsonObject resultcuts = JsonValue.Parse(json) as JsonObject;
                            if (resultcuts.ContainsKey("Cuts"))
                            {
                                foreach (JsonObject item in resultcuts["Cuts"] as JsonArray)
                                {
                                    PlotCut ncut = new PlotCut();
                                    PlotCutJsonTool.ParseJsonObject(item, ncut);
                                    Cuts.Add(ncut);
                                }
                            }
                            CutsList = Cuts;
                        }
                        //update display
                        UpdateSelectedAssays(SelectedAssays);
                    }
                    break;
                default: break;
            }
        }

        /// <summary>
        /// Display bar chart or line diagram
        /// </summary>
        public bool DisplayCutBarChartVisible
        {
            get
            {
                return _displayCutBarChartVisible;
            }

            // Every assignment, even of the same value, notifies bindings and redraws the plot in
            // the chosen mode.
            set
            {
                _displayCutBarChartVisible = value;             
                OnPropertyChanged("DisplayCutBarChartVisible");
                UpdateSelectedAssays(SelectedAssays);
            }
        }
        #endregion
    }
}
