/*
 * Serves as the shared base view model for a plot screen: it owns one Graph and one PlotCtrl,
 * wires plot and application events, and exposes grid, legend, title and axis-range settings for a
 * view to bind to. Each bound setter stores its value, raises a change notification and calls a
 * virtual OnChange hook. The hook pushes the setting into the graph and usually ends in
 * PlotRefresh, which resets zoom, redraws and realigns a dark grey frame drawn around the axes
 * plot area. A per-GUID colour cache hands out stable series colours, and commands open modal
 * dialogs for assay selection, annotations and legend editing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Presentation.Events;
using Unity;
using System.Windows.Threading;
using BelneLia.TorroRex.Infrastructure;
using BelneLia.Visualisation.CommonShell;
using BelneLia.Visualisation.Controls.Plot;
using BelneLia.Visualisation.Controls.Support;
using BelneLia.TorroRex.UI.Infrastructure;
using Microsoft.Practices.Composite.Presentation.Commands;
using System.Globalization;
using BelneLia.TorroRex.Localization;
using System.Xml;
using BelneLia.TorroRex.Utility;
using System.Json;
using BelneLia.TorroRex.PlotScreen;

namespace BelneLia.TorroRex.PlotScreen
{
    /// <summary>
    /// Derived plot screens override the empty virtual hooks (assay, property customisation,
    /// restore, curve display and the callbacks) and read the protected flags and range fields. The
    /// base class itself handles only view settings, colours, temperature-cut helpers and dialogs.
    /// </summary>
    public class VALVARIAPlotParentViewModel : VALVARIABasicViewModel, INotifyPropertyChanged,IValvariaScreenRestore
    {
        protected readonly string CurvePrefixStr = "Curve";
        protected readonly string InputPrefixStr = "Input";
        protected readonly string CalcPrefixStr = "Calc";

        /// <summary>
        /// Guards RegisterEvents so the aggregator subscriptions are added once. UnRegisterEvents
        /// clears it, so a later RegisterEvents subscribes again.
        /// </summary>
        private bool isRegistered = false;

        /// <summary>
        /// Set by the global unit-set handler so derived classes can react to the unit change;
        /// nothing in this class clears it.
        /// </summary>
        protected bool IsGlobeUnitChanged = false;

        protected bool IsSelectedAssayChanged = false;

        private IEventAggregator _EventAggregator;
        private bool _IsScreenClosed = false;

        private PlotType _plottype;

        /// <summary>
        /// Public as well as being the backing field of ScreenIndex, so writing the field directly
        /// skips the ScreenIndex change notification.
        /// </summary>
        public int _ScreenIndex = -2;
        private Graph _plotgraph = new Graph();
        private PlotCtrl _plotctrl = new PlotCtrl();

        /// <summary>
        /// The default cut spans IBP to FBP in C. The cut helpers match the strings ibp and fbp in
        /// any case as the open ends of a cut.
        /// </summary>
        private PlotCut _DefinedCut = new PlotCut("Whole Crude", "IBP", "FBP", "C");
        /// <summary>
        /// Entry order matters: GridTypeSelectedIndexOnChange maps index 0 to mesh, 1 to vertical,
        /// 2 to horizontal and 3 to no grid.
        /// </summary>
        private List<string> _GridTypeList = new List<string>() { VALVARIAPlotResource.GridTypeList_Mesh, VALVARIAPlotResource.GridTypeList_Vertical, VALVARIAPlotResource.GridTypeList_Horizontal, VALVARIAPlotResource.GridTypeList_NoGrid };
        /// <summary>
        /// The initial 0 is not applied to the axes by itself, because GridTypeSelectedIndex runs
        /// its handler only when the value changes.
        /// </summary>
        private int _GridTypeSelectedIndex = 0;
        private List<string> _DisplayList = new List<string>() { VALVARIAPlotResource.DisplayList_LinesAndMarkers, VALVARIAPlotResource.DisplayList_LinesOnly, VALVARIAPlotResource.DisplayList_MarkersOnly };
        /// <summary>
        /// Index into _DisplayList, so the default 1 is the lines-only entry; derived classes
        /// interpret it in CurveDisplayTypeSelectedIndexOnChange.
        /// </summary>
        private int _CurveDisplayTypeSelectedIndex = 1;
        private GraphElementPosition _LegendPosition = GraphElementPosition.FloatingNorthWest;
        /// <summary>
        /// The three legend font fields feed LegendFontsOnChanged, which copies all of them to the
        /// graph layout at once. The public getters read the layout instead, so these defaults take
        /// effect only after the first font change.
        /// </summary>
        private FontFamily _LegendFontFamily = new FontFamily("Segoe UI");
        private int _LegendFontSize = 12;
        private Color _LegendFontColor = Colors.Black;
        private IDataSeriesCollection _DataSeriesCollection;
        private List<IValvariaAssay> _SelectedAssays = new List<IValvariaAssay>();

        private bool _IsLegendVisible = true;
        private bool _IsAxisXTitleVisible = true;
        private bool _IsAxisYTitleVisible = true;
        private bool _IsGraphTitleVisible = true;

        private bool _bIsXAutoScale = true;
        private bool _bIsYAutoScale = true;
        public List<bool> _listAutoScale = new List<bool>() { true, true };

        /// <summary>
        /// Displayed axis bounds bound to the range boxes. AutoScaleAxes overwrites them with the
        /// range the graph settles on after a refresh.
        /// </summary>
        private double _xmin = 0.0;
        private double _xmax = 0.0;
        private double _ymin = 0.0;
        private double _ymax = 0.0;

        /// <summary>
        /// Remembered manual range per axis. NaN means nothing is remembered yet; in that case
        /// switching to manual scaling takes the currently displayed bounds.
        /// </summary>
        protected double dXmin = Double.NaN;
        protected double dXmax = Double.NaN;
        protected double dYmin = Double.NaN;
        protected double dYmax = Double.NaN;
        /// <summary>
        /// Frame rectangle drawn on the frame visual around the axes plot area. It stays null until
        /// RefreshFrame first finds a valid area; after that it is only moved and resized.
        /// </summary>
        public Rectangle GraphArea;
    
        /// <summary>
        /// Floating legend spot saved when the legend is hidden or repositioned, so showing the
        /// legend again puts it back where it was.
        /// </summary>
        private Point _lastFloatingLegendPosition;
        /// <summary>
        /// Colour cache keyed by GUID. Each PlotColor holds colours per series type and optional
        /// parameter string, and GetNewColor checks every stored colour to avoid reuse.
        /// </summary>
        private Dictionary<Guid,PlotColor> UUID_Color_Dict = new Dictionary<Guid, PlotColor>();

        /// <summary>
        /// When set, AutoScaleAxes for the Y axis keeps the remembered range when switching to
        /// auto, and applies the displayed _ymin/_ymax when switching to manual.
        /// </summary>
        protected bool triggerbyAxeschange = false;

        private VALVARIAPropertyDisplaySource _PropertyDisplaySource;
        private Dictionary<string, List<string>> _PropertyFilterDictionary = new Dictionary<string, List<string>>();
        protected List<Guid> AssayGuidListInput { get; set; }
        private InitGraphParameters _InitGraphParameters = new InitGraphParameters();

        /// <summary>
        /// Order matters: the frame is created on the control before the commands exist, and
        /// RegisterEvents runs last. InitializeCommand and RegisterEvents are virtual, so a derived
        /// override runs here before the derived constructor body and cannot rely on fields that
        /// constructor sets.
        /// </summary>
        public VALVARIAPlotParentViewModel(IUnityContainer container, IEventAggregator eventAggregator)
        {
            _EventAggregator = eventAggregator;
            _container = container;
            // Captures the graph's series collection once; assigning plotgraph later does not
            // update this property.
            DataSeriesCollection = plotgraph.DataSeriesCollection;
            // Creates a single frame covering the whole control (a 0..1 unit rectangle) for the
            // graph layout and puts the graph title at the lower right.
            plotctrl.Plot.CreateFrame(new Rect(0, 0, 1, 1), plotgraph.GraphLayout).GraphLayout.TitlePosition = GraphTitlePosition.SouthEast;
            InitializeCommand();
            Type = string.Empty;

            RegisterEvents();
        }

        /// <summary>
        /// Restores the screen from a single identifier, then clears the dirty flag so the restored
        /// state does not count as an edit. Restore is an empty virtual here, so the actual work
        /// comes from a derived override.
        /// </summary>
        public void ResetGraphParameterData(string vmsid)
        {
            var tmp = new List<string>(){vmsid};
            Restore(tmp.ToArray());
            InitGraphParameters.IsDirty = false;
        }

        /// <summary>
        /// Subscribes to three aggregator events and to the control's context-menu, load, size and
        /// zoom events. The isRegistered flag stops repeat calls from subscribing twice. The
        /// control events are also removed before being added, so each of those handlers is
        /// attached at most once.
        /// </summary>
        public virtual void RegisterEvents()
        {
            if (!this.isRegistered)
            {
                EventAggregator.GetEvent<VALVARIAAssayChangeEvent>().Subscribe(VALVARIAAssayChangeEventHandler);
                EventAggregator.GetEvent<VALVARIAGlobalUnitSetChangedEvent>().Subscribe(VALVARIAGlobalUnitSetChangedEventHandler);
                EventAggregator.GetEvent<VALVARIAPropertyCustomizationEvent>().Subscribe(VALVARIAPropertyCustomizationEventHandler);
                plotctrl.GetContextActions += plotctrl_GetContextActions;

                plotctrl.Loaded -= plotctrl_Loaded;
                plotctrl.SizeChanged -= plotctrl_SizeChanged;
                plotctrl.GraphZoom -= plotctrl_GraphZoom;
                plotctrl.Loaded += plotctrl_Loaded;
                plotctrl.SizeChanged += plotctrl_SizeChanged;
                plotctrl.GraphZoom += plotctrl_GraphZoom;
                this.isRegistered = true;
            }
        }
        /// <summary>
        /// Reverses RegisterEvents without checking the flag. For the control's .NET events,
        /// removing a handler that is not attached has no effect.
        /// </summary>
        public virtual void UnRegisterEvents()
        {
            EventAggregator.GetEvent<VALVARIAAssayChangeEvent>().Unsubscribe(VALVARIAAssayChangeEventHandler);
            EventAggregator.GetEvent<VALVARIAGlobalUnitSetChangedEvent>().Unsubscribe(VALVARIAGlobalUnitSetChangedEventHandler);
            EventAggregator.GetEvent<VALVARIAPropertyCustomizationEvent>().Unsubscribe(VALVARIAPropertyCustomizationEventHandler);
            plotctrl.GetContextActions -= plotctrl_GetContextActions;

            plotctrl.Loaded -= plotctrl_Loaded;
            plotctrl.SizeChanged -= plotctrl_SizeChanged;
            //自动缩放会导致~VALVARIAPlotParentViewModel后其中的plotctrl.GraphZoom还在起作用，现在现将其unsubscribe
            plotctrl.GraphZoom -= plotctrl_GraphZoom;
            this.isRegistered = false;
        }

        /// <summary>
        /// Zooming moves the axes plot area, so the frame rectangle is recomputed to stay aligned.
        /// </summary>
        private void plotctrl_GraphZoom(object sender, PlotZoomEventArgs e)
        {
            RefreshFrame();
        }

        /// <summary>
        /// The frame is realigned first, so the derived GraphAreaChangedCallBack sees the updated
        /// GraphArea.
        /// </summary>
        public virtual void plotctrl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            RefreshFrame();
            GraphAreaChangedCallBack();
        }

        /// <summary>
        /// Empty hook that derived screens override to react after the plot area may have moved: on
        /// resize, and after legend, axis-title or graph-title changes.
        /// </summary>
        protected virtual void GraphAreaChangedCallBack()
        {
        }

        /// <summary>
        /// A null rectangle means the plot area is not laid out yet, so nothing is drawn and a
        /// later RefreshFrame tries again. The old rectangle is removed before the new one is
        /// added, and ZIndex -1 keeps the frame behind the plotted content.
        /// </summary>
        private void AddCustomBackColorVisual(Rect? rc, Brush fill, Color clr)
        {
            if (rc == null)
                return;

            var plotVis = plotctrl.Plot.SelectedFrame.Renderer.Visual as PlotFrameVisual;

            plotVis.Background = Brushes.Transparent;

            plotVis.RemoveChild(GraphArea); //不然会形成多个叠在一起的Rect
            GraphArea = plotVis.AddRectangle(new PlotPen(clr)
            {
                Fill = fill,
                StrokeThickness = 2.5,
                StrokeColour = clr
            }, rc.Value);
            Panel.SetZIndex(GraphArea, -1);
        }

        /// <summary>
        /// Creates the frame on the first call that yields a valid area and afterwards only moves
        /// and resizes it. While CalcGraphArea returns null, GraphArea stays null, so the next
        /// load, resize or zoom retries the creation path.
        /// </summary>
        public void RefreshFrame()
        {
            if (GraphArea != null)
            {
                var tmp = CalcGraphArea();
                AdjustBackColorVisul(tmp);
            }
            else
            {
                var tmp = CalcGraphArea();
                // Transparent fill with a dark grey border, so only an outline shows around the
                // plot area.
                AddCustomBackColorVisual(tmp, Brushes.Transparent, Colors.DarkGray); 
            }
        }

        /// <summary>
        /// Maps the axes plot area into frame-visual coordinates by adding canvas offsets. For
        /// example, a plot area at (40, 10), with graph canvas left 5, render-area left 3 and
        /// parent canvas top 20, becomes a rectangle at (48, 30) of the same size. Returns null
        /// when the axes, their visual or either canvas is missing, or when the area is invalid.
        /// </summary>
        private Rect? CalcGraphArea(double woff = 0, double hoff = 0)
        {
            var graph = plotgraph;

            if (graph.Axes == null || null == graph.Axes.Renderer.Visual)
                return null;

            var axis = graph.Axes.Renderer.Visual as AxesVisual;

            if (axis == null || IsInValideRect(axis.PlotArea))
                return null;

            var parentAroundAxisCanvas = axis.Parent as PlotCanvasBase; // PlotElementCanvas 包含着AxisVisual
            var graphCanvas = graph.Renderer.Visual as PlotCanvasBase; // Graph包含PlotElementCanvas

            if (parentAroundAxisCanvas == null || graphCanvas == null)
                return null;

            var rc = axis.PlotArea;
            var origin = rc.Location;
            rc.X = origin.X + Canvas.GetLeft(graphCanvas) + parentAroundAxisCanvas.RenderArea.Left;
            // On Y only the parent canvas top is added, while X takes two offsets.
            rc.Y = origin.Y + Canvas.GetTop(parentAroundAxisCanvas);
            return rc;
        }

        /// <summary>
        /// Rejects any rectangle with a NaN or infinite component, or with zero width or height.
        /// Rect.Empty, whose position is infinite, is therefore rejected too.
        /// </summary>
        private bool IsInValideRect(Rect rc)
        {
            var x = rc.X;
            var y = rc.Y;
            var w = rc.Width;
            var h = rc.Height;

            var isNaN = Double.IsNaN(x) || Double.IsNaN(y) || Double.IsNaN(w) || Double.IsNaN(h);
            var isInfinity = Double.IsInfinity(x) || Double.IsInfinity(y) || Double.IsInfinity(w) || Double.IsInfinity(h);
            var isZero = h == 0 || w == 0;

            return isNaN || isInfinity || isZero;
        }

        /// <summary>
        /// A null area leaves the existing frame where it was.
        /// </summary>
        private void AdjustBackColorVisul(Rect? rc)
        {
            if (rc != null)
            {
                GraphArea.Width = rc.Value.Width;
                GraphArea.Height = rc.Value.Height;

                Canvas.SetLeft(GraphArea, rc.Value.X);
                Canvas.SetTop(GraphArea, rc.Value.Y);
            }
        }

        /// <summary>
        /// Rebuilds the control's context menu. Entries whose Id is in the listed set, or is null,
        /// are collected and removed only after the loop, so the collection is not changed while it
        /// is enumerated. The handlers of the printPlot subitem and the resetZoom item are kept and
        /// re-added under localised captions: copy ends up first, print second and reset zoom last.
        /// </summary>
        protected virtual void plotctrl_GetContextActions(object sender, GetActionsEventArgs<PlotClickEventArgs> e)
        {
            List<ActionMenu<PlotClickEventArgs>> removemenuitemlist = new List<ActionMenu<PlotClickEventArgs>>();

            ActionMenu<PlotClickEventArgs> printmitem = null;
            ActionMenu<PlotClickEventArgs> resetZoommitem = null;

            List<string> whitemenulist = new List<string>() { "properties", "export", "import", "scooters", "copy", "print", "resetZoom" };


            foreach (ActionMenu<PlotClickEventArgs> mitem in e.Actions)
            {
                // An item can be removed here and still supply its handler below, as resetZoom
                // does.
                if (whitemenulist.Contains(mitem.Id)||mitem.Id == null)
                    removemenuitemlist.Add(mitem);

                if (mitem.HasSubitems)
                {
                    // The inner break stops at the first printPlot subitem of a menu; a later menu
                    // containing one replaces printmitem.
                    foreach (ActionMenu<PlotClickEventArgs> subitem in mitem.Subitems)
                    {
                        if (String.Equals(subitem.Id, "printPlot"))
                        {
                            printmitem = new ActionMenu<PlotClickEventArgs>(VALVARIAPlotResource.PlotViewModelContextActionsString2, "printPlot", subitem.Handler);
                            break;
                        }
                    }
                }

                if (String.Equals(mitem.Id, "resetZoom"))
                {
                    resetZoommitem = new ActionMenu<PlotClickEventArgs>(VALVARIAPlotResource.PlotViewModelContextActionsString3, "resetZoom",mitem.Handler);
                }
            }

            foreach (ActionMenu<PlotClickEventArgs> rmitem in removemenuitemlist)
            {
                e.Actions.Remove(rmitem);
            }

            if (printmitem != null)
            {
                e.Actions.Insert(0, printmitem);
            }

            var copymenuitem = new ActionMenu<PlotClickEventArgs>(VALVARIAPlotResource.PlotViewModelContextActionsString1, "copyPlot", CopyPlotImage);
            // Inserted at index 0 after the print item, so copy sits above print. The Count check
            // avoids a second copy entry when the menu already has one.
            if (e.Actions != null && e.Actions.Count(a => String.Equals(a.Id, "copyPlot")) == 0)
                e.Actions.Insert(0, copymenuitem);

            e.Actions.Add(resetZoommitem);
        }

        /// <summary>
        /// Renders the control at its current size and puts the bitmap on the clipboard, trying up
        /// to 10 times with 100 ms pauses. Clipboard.SetImage can throw while another process holds
        /// the clipboard, so failures are swallowed and retried; a null bitmap is retried too. The
        /// pauses run on the calling thread, so a complete failure blocks for about a second.
        /// </summary>
        private void CopyPlotImage(object sender, DoActionEventArgs<PlotClickEventArgs> e)
        {
            if (plotctrl == null)
                return;
            for (int i = 0; i < 10; i++)
            {
                try
                {
                    // ActualWidth and ActualHeight are truncated to whole pixels.
                    RenderTargetBitmap bitampImg = plotctrl.RenderPlotToBitmap((int)plotctrl.ActualWidth, (int)plotctrl.ActualHeight);

                    if (bitampImg != null)
                    {
                        Clipboard.SetImage(bitampImg);
                        break;
                    }
                }
                catch
                {
                }
                System.Threading.Thread.Sleep(100);
            }
        }

        /// <summary>
        /// Draws the frame once the control is loaded; before layout the plot area is not valid and
        /// CalcGraphArea returns null.
        /// </summary>
        protected virtual void plotctrl_Loaded(object sender, RoutedEventArgs e)
        {
            RefreshFrame();
        }

        protected virtual void ConvertTemperatureSchemeForCutsAndCut()
        {
        }

        /// <summary>
        /// Fills a cut description from a plot cut. "ibp" and "fbp", in any case, map to the
        /// predefined IBP/FBP values in C. Numeric bounds are read in the cut's own unit, as
        /// given. Text that does not parse falls back to IBP or FBP.
        /// </summary>
        protected void ConfigureCutDescription(IValvariaCutDescription tmpcut, PlotCut cut)
        {
            // cut.LowerTemperature and cut.UpperTemperature must be non-null, because both are
            // lowered before comparison. For example, a cut from "100" to "fbp" in F sets the
            // lower bound to 100 in F and the upper bound to the FBP value in C.
            var unitTable = Container.Resolve<IValvariaUnitTable>();
            var caso = Container.Resolve<IValvariaDocument>().GetCurrentCase();

            IValvariaUnitValue unitSI = unitTable.FindDimension("Temperature").FindValue("C");
            IValvariaUnitValue unitUser = unitTable.FindDimension("Temperature").FindValue(cut.Unit);
            var currentUnit = caso.CurrentUnits.GetUnitValueForDimension("Temperature");
            if (String.Equals("ibp",cut.LowerTemperature.ToLowerInvariant()))
            {
                tmpcut.LowerTemperature.SetValueInUnits(VALVARIAPreDefineValue.IBP, unitSI);
            }
            else
            {
                Double val = VALVARIAPreDefineValue.IBP;
                // Double.TryParse reads the bound with the current culture's number format;
                // UpdateTheDecimalSymbol can normalise the separator first.
                if (Double.TryParse(cut.LowerTemperature, out val))
                    tmpcut.LowerTemperature.SetValueInUnits(val, unitUser);
                else
                    tmpcut.LowerTemperature.SetValueInUnits(VALVARIAPreDefineValue.IBP, unitSI);
            }
            if (String.Equals("fbp", cut.UpperTemperature.ToLowerInvariant()))
            {
                tmpcut.UpperTemperature.SetValueInUnits(VALVARIAPreDefineValue.FBP, unitSI);
            }
            else
            {
                Double val = VALVARIAPreDefineValue.FBP;
                if (Double.TryParse(cut.UpperTemperature, out val))
                    tmpcut.UpperTemperature.SetValueInUnits(val, unitUser);
                else
                    tmpcut.UpperTemperature.SetValueInUnits(VALVARIAPreDefineValue.FBP, unitSI);
            }
        }

        /// <summary>
        /// Checks, inclusively, whether a value expressed in unit lies within the cut. Numeric
        /// bounds go from cut.Unit to SI and then into unit. The ibp and fbp keywords, and
        /// unparsable text, keep the predefined IBP or FBP constant, which is compared without
        /// conversion. Example: a cut of 100 to 200 in C tested in F gives bounds 212 and 392, so
        /// 300 returns true.
        /// </summary>
        protected bool IsTemperatureInCutRange(double value,IValvariaUnitValue unit,PlotCut cut)
        {
            var unitTable = Container.Resolve<IValvariaUnitTable>();
            var caso = Container.Resolve<IValvariaDocument>().GetCurrentCase();
            // Resolves the cut's own unit (cut.Unit), the unit the bound text is written in.
            IValvariaUnitValue unitSI = unitTable.FindDimension("Temperature").FindValue(cut.Unit);
            Double lowerTemperature = VALVARIAPreDefineValue.IBP;
            if (!String.Equals("ibp", cut.LowerTemperature.ToLowerInvariant()))
            {
                Double val = VALVARIAPreDefineValue.IBP;
                if (Double.TryParse(cut.LowerTemperature, out val))
                {
                    lowerTemperature = unitSI.ConvertToSI(val);
                    lowerTemperature = unit.ConvertSIToThis(lowerTemperature);
                }
            }   
            Double upperTemperature = VALVARIAPreDefineValue.FBP;
            if (!String.Equals("fbp", cut.UpperTemperature.ToLowerInvariant()))
            {
                Double val = VALVARIAPreDefineValue.FBP;
                if (Double.TryParse(cut.UpperTemperature, out val))
                {
                    upperTemperature = unitSI.ConvertToSI(val);
                    upperTemperature = unit.ConvertSIToThis(upperTemperature);
                }
            }
            if (value >= lowerTemperature && value <= upperTemperature)
                return true;
            else return false;
        }

        /// <summary>
        /// Maps the plot type to the display source that filters property groups. Types without a
        /// case here, including the two WetAssayHCCurveWith types, give Unknown, which
        /// GetPropertyGroups treats as no filtering.
        /// </summary>
        public VALVARIAPropertyDisplaySource GetPropertyDisplaySource()
        {
            VALVARIAPropertyDisplaySource dispsource = VALVARIAPropertyDisplaySource.Unknown;

            switch (this.plottype)
            {
                case PlotType.BulkPropertyCurveByCutType:
                    dispsource = VALVARIAPropertyDisplaySource.PropertiesForCutsTableDefaultProperties;
                    break;
                case PlotType.IndividualFractionPropertyCurve:
                    dispsource = VALVARIAPropertyDisplaySource.IndividualFractionPropertiesTableDefaultProperties;
                    break;
                case PlotType.IndividualFractionTotalProductDistribution:
                    dispsource = VALVARIAPropertyDisplaySource.IndividualFractionTPDPropertiesTableDefaultProperties;
                    break;
                case PlotType.BulkPropertyCurveByCutWithLibrary:
                    dispsource = VALVARIAPropertyDisplaySource.PCUTPropertiesForCutsTablePropertyList;
                    break;
                case PlotType.IndividualFractionPropertyCurveWithLibrary:
                    dispsource = VALVARIAPropertyDisplaySource.IndividualFractionPropertiesTablePropertyList;
                    break;
                case PlotType.WetAssayPODCurve:
                    dispsource = VALVARIAPropertyDisplaySource.WetAssayPODEPropertiesClassTable;
                    break;
                case PlotType.WetAssayHCCurve:
                    dispsource = VALVARIAPropertyDisplaySource.WetAssayHCPropertiesClassTable;
                    break;
                case PlotType.WetAssayHCCurveWithKNet:
                    break;
                case PlotType.WetAssayHCCurveWithKPounds:
                    break;
                default:
                    break;
            };

            return dispsource;
        }

        /// <summary>
        /// Fills the parameter from prop.ParaValue according to the parameter type. Real and
        /// Integer text is parsed with the current culture and throws on bad text. When no
        /// parameter unit is found, the number is stored as an SI value. String parameters are
        /// copied as they are, and other types leave the parameter untouched.
        /// </summary>
        protected virtual IValvariaPropertyInstance CreatePropInstance(IValvariaPropertiesForCutsTable table, PlotProperty prop)
        {

            if (table == null || prop == null) return null;

            var insob = table.Properties.CreatePropertyInstance(prop.Property);
            if (insob.Property.ParameterType == ValvariaValueType.Real)
            {
                Double val = Double.Parse(prop.ParaValue);
                IValvariaUnitValue paraUnit = GetPropertyParaUnit(prop);
                if (paraUnit == null)
                    insob.Parameter.ValueSI = val;
                else
                    insob.Parameter.SetValueInUnits(val, paraUnit);
            }
            if (insob.Property.ParameterType == ValvariaValueType.Integer)
            {
                int val = Int32.Parse(prop.ParaValue);
                IValvariaUnitValue paraUnit = GetPropertyParaUnit(prop);
                if (paraUnit == null)
                    insob.Parameter.ValueSI = val;
                else
                    insob.Parameter.SetValueInUnits(val, paraUnit);
            }
            if (insob.Property.ParameterType == ValvariaValueType.String)
            {
                String val = prop.ParaValue;
                insob.Parameter.StringValue = val;
            }
                return insob;
        }

        /// <summary>
        /// The first property across the filtered groups whose name equals prop.Property exactly
        /// supplies ParameterUnitDimensionName, and prop.ParaUnitValue is then looked up in that
        /// dimension. Returns null when no property matches, or when the dimension name or unit
        /// text is empty.
        /// </summary>
        protected IValvariaUnitValue GetPropertyParaUnit(PlotProperty prop)
        {
          
            var unitTable = Container.Resolve<IValvariaUnitTable>();         
            IValvariaUnitValue paraunit = null;
            String propertyName = prop.Property;
            String UnitString = prop.ParaUnitValue;

            String UnitDimensionName = String.Empty;
            bool bGetit = false;

            foreach (var gp in GetPropertyGroups())
            {
                foreach (var property in gp.Properties)
                {
                    if (property.Name.Equals(propertyName))
                    {
                        UnitDimensionName = property.ParameterUnitDimensionName;
                        bGetit = true;
                        break;
                    }
                }
                if (bGetit)
                    break;
            }


            if (bGetit == true && !String.IsNullOrEmpty(UnitDimensionName) && !String.IsNullOrEmpty(UnitString))
            {
                paraunit = unitTable.FindDimension(UnitDimensionName).FindValue(UnitString);
            }
            return paraunit;
        }


        /// <summary>
        /// Returns every group when the plot type has no display source. Otherwise it keeps only
        /// the groups whose names are keys of the filter dictionary for that source.
        /// </summary>
        List<IValvariaPropertyGroup> GetPropertyGroups()
        {
            List<IValvariaPropertyGroup> tmplist = Container.Resolve<IValvariaPropertyList>().GroupList.Groups.ToList();
            List<IValvariaPropertyGroup> retlist = new List<IValvariaPropertyGroup>();
            VALVARIAPropertyDisplaySource source = VALVARIAPropertyDisplaySource.Unknown;

            //根据PlotType确定source
            source = this.GetPropertyDisplaySource();

            if (source == VALVARIAPropertyDisplaySource.Unknown)
                return tmplist;

            var dict = BelneLia.TorroRex.Utility.VALVARIAPropertyFilter.GetCorrectProperties(source);
            return tmplist.FindAll(gp => dict.ContainsKey(gp.Name));

        }

        /// <summary>
        /// Same search as GetPropertyParaUnit, but it uses the property's UnitDimensionName and the
        /// caller's unit text, so it resolves the unit of the property value rather than of its
        /// parameter.
        /// </summary>
        public IValvariaUnitValue GetPropertyUnit(PlotProperty prop ,String UnitString)
        {

            var unitTable = Container.Resolve<IValvariaUnitTable>();
            IValvariaUnitValue paraunit = null;
            String propertyName = prop.Property;

            String UnitDimensionName = String.Empty;
            bool bGetit = false;

            foreach (var gp in GetPropertyGroups())
            {
                foreach (var property in gp.Properties)
                {
                    if (property.Name.Equals(propertyName))
                    {
                        UnitDimensionName = property.UnitDimensionName;
                        bGetit = true;
                        break;
                    }
                }
                if (bGetit)
                    break;
            }
          

            if (bGetit == true && !String.IsNullOrEmpty(UnitDimensionName) && !String.IsNullOrEmpty(UnitString))
            {
                paraunit = unitTable.FindDimension(UnitDimensionName).FindValue(UnitString);
            }
            return paraunit;
        }
        /// <summary>
        /// Only records the unit change and marks the screen dirty; nothing is redrawn here.
        /// </summary>
        protected virtual void VALVARIAGlobalUnitSetChangedEventHandler(VALVARIAGlobalUnitSetChangedEventArgs args)
        {
            IsGlobeUnitChanged = true;
            IsDirty = true;
        }

        /// <summary>
        /// Reads the number decimal separator of the current culture, the one double.Parse uses.
        /// </summary>
        string CurrentDecimalSymbol { get { return System.Globalization.NumberFormatInfo.CurrentInfo.NumberDecimalSeparator; } }

        /// <summary>
        /// Replaces every dot and every comma with the current culture's decimal separator. For
        /// example, under a culture using a comma, "12.5" becomes "12,5", and text with neither
        /// character is returned unchanged. oldString must not be null.
        /// </summary>
        protected string UpdateTheDecimalSymbol(string oldString)
        {
            string newString = oldString;
            if (oldString.Contains(".") || oldString.Contains(","))
            {
                newString = oldString.Replace(".", CurrentDecimalSymbol);
                newString = newString.Replace(",", CurrentDecimalSymbol);
            }
            return newString;
        }

        protected virtual void VALVARIAAssayChangeEventHandler(VALVARIAAssayChangeEventArgs args)
        {
        }
        protected virtual void VALVARIAPropertyCustomizationEventHandler(VALVARIAPropertyCustomizationEventArgs args)
        {
        }

        /// <summary>
        /// Index 1 shows the X-axis grid, whose lines are vertical; index 2 shows the Y-axis grid.
        /// Major and minor lines follow the same switch. An index outside 0..3 changes no
        /// visibility but still refreshes.
        /// </summary>
        protected virtual void GridTypeSelectedIndexOnChange(int index)
        {
            IGraphAxis xaxis = plotgraph.Axes.GetAxis(PlotAxisID.Bottom);
            IGraphAxis yaxis = plotgraph.Axes.GetAxis(PlotAxisID.Left);

            if (index == 0) //mesh,both grid are visible
            {
                xaxis.SetVisualElementVisibility(PlotAxisVisualElements.GridMajor, true);
                xaxis.SetVisualElementVisibility(PlotAxisVisualElements.GridMinor, true);

                yaxis.SetVisualElementVisibility(PlotAxisVisualElements.GridMajor, true);
                yaxis.SetVisualElementVisibility(PlotAxisVisualElements.GridMinor, true);
            }
            if (index == 1) //vertical grid is visible
            {
                xaxis.SetVisualElementVisibility(PlotAxisVisualElements.GridMajor, true);
                xaxis.SetVisualElementVisibility(PlotAxisVisualElements.GridMinor, true);

                yaxis.SetVisualElementVisibility(PlotAxisVisualElements.GridMajor, false);
                yaxis.SetVisualElementVisibility(PlotAxisVisualElements.GridMinor, false);
            }
            if (index == 2) //horizontal grid is visible
            {
                xaxis.SetVisualElementVisibility(PlotAxisVisualElements.GridMajor, false);
                xaxis.SetVisualElementVisibility(PlotAxisVisualElements.GridMinor, false);

                yaxis.SetVisualElementVisibility(PlotAxisVisualElements.GridMajor, true);
                yaxis.SetVisualElementVisibility(PlotAxisVisualElements.GridMinor, true);
            }
            if (index == 3) //no grid
            {
                xaxis.SetVisualElementVisibility(PlotAxisVisualElements.GridMajor, false);
                xaxis.SetVisualElementVisibility(PlotAxisVisualElements.GridMinor, false);

                yaxis.SetVisualElementVisibility(PlotAxisVisualElements.GridMajor, false);
                yaxis.SetVisualElementVisibility(PlotAxisVisualElements.GridMinor, false);
            }
            PlotRefresh();
        }
        protected virtual void CurveDisplayTypeSelectedIndexOnChange(int index)
        {
        }
        /// <summary>
        /// Applies the position, then forces layout and a redraw so the graph has placed the legend
        /// before the refresh and the derived callback. The floating position is read last, after
        /// layout, so _lastFloatingLegendPosition holds where the legend actually landed.
        /// </summary>
        protected virtual void LegendPositionOnChanged()
        {
            plotgraph.GraphLayout.LegendPosition = this.LegendPosition;


            plotctrl.UpdateLayout();
            plotctrl.Refresh();

            PlotRefresh();
            GraphAreaChangedCallBack();

            if (LegendPosition.HasFlag(GraphElementPosition.FloatingNorthWest))
            {
                _lastFloatingLegendPosition = plotgraph.FloatingLegendPosition;
            }
        }

        /// <summary>
        /// Copies all three font fields even if only one changed. Each legend font setter calls
        /// this, so applying family, size and colour together runs the relayout three times.
        /// </summary>
        protected virtual void LegendFontsOnChanged()
        {
            plotgraph.GraphLayout.LegendColour = _LegendFontColor;
            plotgraph.GraphLayout.LegendFontFamily = _LegendFontFamily;
            plotgraph.GraphLayout.LegendPointSize = _LegendFontSize;


            plotctrl.UpdateLayout();
            plotctrl.Refresh();
            
            PlotRefresh();
            GraphAreaChangedCallBack();

            if (LegendPosition.HasFlag(GraphElementPosition.FloatingNorthWest))
            {
                _lastFloatingLegendPosition = plotgraph.FloatingLegendPosition;
            }
        }
        /// <summary>
        /// Toggles the Hidden flag with bitwise operations, so the position bits survive: hiding
        /// and then showing a floating north-west legend returns it to the saved spot. Every
        /// series' legend entry is switched as well; OnDataPointsLack reapplies the same choice
        /// when a series becomes visible again.
        /// </summary>
        protected virtual void IsLegendVisibleOnChange()
        {
            IDataSeriesCollection dscoll = plotgraph.DataSeriesCollection;

            if (IsLegendVisible)
            {
                plotgraph.LegendPosition &= ~GraphElementPosition.Hidden;
                if (plotgraph.LegendPosition.HasFlag(GraphElementPosition.FloatingNorthWest))
                {
                    plotgraph.FloatingLegendPosition = _lastFloatingLegendPosition;
                }
                foreach (IDataSeries ds in dscoll)
                {
                    ds.SetVisualElementVisibility(PlotSeriesVisualElements.LegendItem, true);
                }
            }
            else
            {
                plotgraph.LegendPosition |= GraphElementPosition.Hidden;
                if (plotgraph.LegendPosition.HasFlag(GraphElementPosition.FloatingNorthWest))
                {
                    _lastFloatingLegendPosition = plotgraph.FloatingLegendPosition;
                }
                foreach (IDataSeries ds in dscoll)
                {
                    ds.SetVisualElementVisibility(PlotSeriesVisualElements.LegendItem, false);
                }
            }
            PlotRefresh();
            GraphAreaChangedCallBack();
        }
        protected virtual void IsAxisXTitleVisibleOnChange()
        {
            var tmpxaxis = plotgraph.Axes.GetAxis(PlotAxisID.Bottom);
            tmpxaxis.SetVisualElementVisibility(PlotAxisVisualElements.Label, IsAxisXTitleVisible);

            PlotRefresh();
            GraphAreaChangedCallBack();
        }
        protected virtual void IsAxisYTitleVisibleOnChange()
        {
            var tmpyaxis = plotgraph.Axes.GetAxis(PlotAxisID.Left);
            tmpyaxis.SetVisualElementVisibility(PlotAxisVisualElements.Label, IsAxisYTitleVisible);
            PlotRefresh();
            GraphAreaChangedCallBack();

        }
        /// <summary>
        /// Hides the title by setting its alpha to 0 and shows it with alpha 255, keeping red,
        /// green and blue. A title colour that was partly transparent becomes fully opaque when
        /// shown.
        /// </summary>
        protected virtual void IsGraphTitleVisibleOnChange()
        {
            if (IsGraphTitleVisible)
            {
                plotgraph.TitleColour = Color.FromArgb(255, plotgraph.TitleColour.R, plotgraph.TitleColour.G, plotgraph.TitleColour.B);
            }
            else
            {
                plotgraph.TitleColour = Color.FromArgb(0, plotgraph.TitleColour.R, plotgraph.TitleColour.G, plotgraph.TitleColour.B);
            }

            plotctrl.UpdateLayout();
            plotctrl.Refresh();

            PlotRefresh();
            GraphAreaChangedCallBack();
        }
        #region Properties
        /// <summary>
        /// The range boxes are editable only while the matching axis is not auto-scaled.
        /// </summary>
        public bool XInputEnable { get { return _bIsXAutoScale == true ? false : true; } }
        public bool YInputEnable { get { return IsYAutoScale == true ? false : true; } }
        /// <summary>
        /// The axis is rescaled before the notifications, so bindings read the xmin and xmax that
        /// AutoScaleAxes has just written.
        /// </summary>
        public bool IsXAutoScale
        {
            get { return _bIsXAutoScale; }
            set
            {
                _bIsXAutoScale = value;
                AutoScaleAxes(0,value);
                OnPropertyChanged("IsXAutoScale");
                OnPropertyChanged("XInputEnable");
                OnPropertyChanged("xmin");
                OnPropertyChanged("xmax");
            }
        }
        public bool IsYAutoScale
        {
            get { return _bIsYAutoScale; }
            set
            {
                _bIsYAutoScale = value;
                AutoScaleAxes(1, value);
                OnPropertyChanged("IsYAutoScale");
                OnPropertyChanged("YInputEnable");
                OnPropertyChanged("ymin");
                OnPropertyChanged("ymax");
            }
        }

        /// <summary>
        /// Switches axis nax (0 for X, anything else for Y) between automatic and manual scaling.
        /// Turning auto on remembers the displayed bounds. Turning it off applies the remembered
        /// range, or the displayed bounds if none is remembered. After a refresh, the range the
        /// graph settled on is read back into the displayed fields. Example: X shows 0 to 100 and
        /// dXmin is NaN; switching to manual stores 0 and 100 and fixes the axis at 0..100.
        /// </summary>
        protected virtual void AutoScaleAxes(int nax,bool bAuto)
        {
            if (nax == 0)
            {
                var xaxis = plotgraph.Axes.GetAxis(PlotAxisID.Bottom);

                if (bAuto)
                {
                    dXmin = _xmin;
                    dXmax = _xmax;
                    xaxis.Scaling = PlotAxisScaling.Auto;
                }
                else
                {
                    xaxis.Scaling = PlotAxisScaling.Manual_Range;
                    if (Double.IsNaN(dXmin))
                        dXmin = _xmin;
                    if (Double.IsNaN(dXmax))
                        dXmax = _xmax;
                    xaxis.DataRange.SetAbsolute(dXmin, dXmax);
                }

                PlotRefresh();
                double offset = 0;

                // A range narrower than TOL is widened on both sides by 100 times TenTimesTOL, in
                // the displayed values only, so the min and max boxes do not show the same number.
                // The axis itself keeps its range.
                if (Math.Abs(xaxis.DataRange.Minimum.Value - xaxis.DataRange.Maximum.Value) <
                    VALVARIAPreDefineValue.TOL)
                {
                    offset = VALVARIAPreDefineValue.TenTimesTOL * 100;
                }

                _xmin = VALVARIAPlotAxisScaleViewModel.FormatDouble(xaxis.DataRange.Minimum.Value - offset);
                _xmax = VALVARIAPlotAxisScaleViewModel.FormatDouble(xaxis.DataRange.Maximum.Value + offset);
                OnPropertyChanged("xmin");
                OnPropertyChanged("xmax");

                // Returns here so the Y branch below runs only for nax other than 0.
                return;
            }

            var yaxis = plotgraph.Axes.GetAxis(PlotAxisID.Left);

            if (bAuto)
            {
                // With triggerbyAxeschange set, the remembered Y range is kept instead of being
                // replaced by the displayed bounds.
                if (!triggerbyAxeschange)
                {
                    dYmin = _ymin;
                    dYmax = _ymax;
                }

                yaxis.Scaling = PlotAxisScaling.Auto;
            }
            else
            {
                yaxis.Scaling = PlotAxisScaling.Manual_Range;

                if (Double.IsNaN(dYmin))
                    dYmin = _ymin;
                if (Double.IsNaN(dYmax))
                    dYmax = _ymax;

                // With triggerbyAxeschange set, the displayed bounds are applied instead of the
                // remembered ones.
                if (triggerbyAxeschange)
                    yaxis.DataRange.SetAbsolute(_ymin, _ymax);
                else
                    yaxis.DataRange.SetAbsolute(dYmin, dYmax);
            }

            _listAutoScale[0] = bAuto;
            PlotRefresh();

            double tmpoffset = 0;
            if (Math.Abs(yaxis.DataRange.Minimum.Value - yaxis.DataRange.Maximum.Value) <
                   VALVARIAPreDefineValue.TOL)
            {
                tmpoffset = VALVARIAPreDefineValue.TenTimesTOL * 100;
            }

            _ymin = VALVARIAPlotAxisScaleViewModel.FormatDouble(yaxis.DataRange.Minimum.Value - tmpoffset);
            _ymax = VALVARIAPlotAxisScaleViewModel.FormatDouble(yaxis.DataRange.Maximum.Value + tmpoffset);

            OnPropertyChanged("ymin");
            OnPropertyChanged("ymax");
        }

        /// <summary>
        /// Applies one edited bound: 0 is xmin, 1 xmax, 2 ymin and 3 ymax. The axis switches to
        /// manual range and keeps its other bound from the current data range; for example,
        /// entering xmin 10 while X spans 0..50 fixes the axis at 10..50. Any other number only
        /// refreshes. The auto-scale flags are not touched here.
        /// </summary>
        protected virtual void DataRangeOnChange(int axisNumber)
        {
            var xaxis = plotgraph.Axes.GetAxis(PlotAxisID.Bottom);
            var yaxis = plotgraph.Axes.GetAxis(PlotAxisID.Left);
            switch (axisNumber)
            {
                case 0:
                    xaxis.Scaling = PlotAxisScaling.Manual_Range;
                    xaxis.DataRange.SetAbsolute(xmin, xaxis.DataRange.Maximum.Value);
                    break;
                case 1:
                    xaxis.Scaling = PlotAxisScaling.Manual_Range;
                    xaxis.DataRange.SetAbsolute(xaxis.DataRange.Minimum.Value, xmax);
                    break;
                case 2:
                    yaxis.Scaling = PlotAxisScaling.Manual_Range;
                    yaxis.DataRange.SetAbsolute(ymin, yaxis.DataRange.Maximum.Value);
                    break;
                case 3:
                    yaxis.Scaling = PlotAxisScaling.Manual_Range;
                    yaxis.DataRange.SetAbsolute(yaxis.DataRange.Minimum.Value, ymax);
                    break;
            }
            PlotRefresh();
        }

        /// <summary>
        /// The axes zoom is reset and the saved zoom factor written back before refreshing, so the
        /// user's zoom factor survives the redraw. RefreshFrame runs last so the frame follows the
        /// new plot area.
        /// </summary>
        protected virtual void PlotRefresh()
        {
            var zoomfactor = plotctrl.ZoomFactor; //缩放会导致自动布局错误
            plotgraph.Axes.ZoomReset();
            plotctrl.ZoomFactor = zoomfactor;

            plotctrl.Refresh();
            RefreshFrame();
        }
        public virtual void UpdateSelectedAssays(List<IValvariaAssay> assays)
        {
        }

        /// <summary>
        /// Determines whether this instance [can use assay] the specified assay.根据图的类型选择装载的assay的类型
        /// </summary>
        /// <param name="assay">The assay.</param>
        /// <returns><c>true</c> if this instance [is assay type consistent with plot] the specified assay; otherwise, <c>false</c>.</returns>
        public virtual bool SelectAssayStrategy(IValvariaAssay assay)
        {
            return true;
        }

        /// <summary>
        /// Gets a value indicating whether this instance is allow multi assays.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is allow multi assays; otherwise, <c>false</c>.
        /// </value>
        public virtual bool IsAllowMultiAssays
        {
            get
            {
                return true;
            }
        }

        #region ICommands

        /// <summary>
        /// Runs from the base constructor, so an override executes before derived constructors; an
        /// override that skips the base call leaves these three commands null.
        /// </summary>
        protected virtual void InitializeCommand()
        {
            SelectAssayCommand = new DelegateCommand<object>(ExecuteSelectAssayCommand, CanExecuteSelectAssayCommand);
            AddTextCommand = new DelegateCommand<object>(ExecuteAddTextCommand, CanExecuteAddTextCommand);
            EditLegendCommand = new DelegateCommand<object>(ExecuteEditLegendCommand, CanExecuteEditLegendCommand);
        }


        /// <summary>
        /// Hides a series that lacks points, or shows it again with its legend entry matching
        /// IsLegendVisible. Only RefreshRequired is set, so the change appears on the next refresh.
        /// </summary>
        protected virtual void OnDataPointsLack(bool islack, IDataSeries ds)
        {
            if (islack)
            {
                ds.Visible = false;
                plotgraph.RefreshRequired = true;
            }
            else
            {
                ds.Visible = true;
                if (IsLegendVisible)
                {
                    ds.SetVisualElementVisibility(PlotSeriesVisualElements.LegendItem, true);
                }
                else
                {
                    ds.SetVisualElementVisibility(PlotSeriesVisualElements.LegendItem, false);
                }
                plotgraph.RefreshRequired = true;
            }
        }



        public ICommand SelectAssayCommand { get; private set; }

        /// <summary>
        /// Opens the modal assay-selection dialog with this view model as its DataContext, owned by
        /// the shell's active window. The call blocks until the dialog closes.
        /// </summary>
        void ExecuteSelectAssayCommand(object args)
        {
            ExportPointsToXml();

            var dlg = new VALVARIASelectAssaysDialog();
            var optionService = _container.Resolve<IValvariaOptions>();
            dlg.ShowInTaskbar = optionService.IsShowDialogOnTaskBar;

            dlg.Owner = _container.Resolve<IShellApplication>().ActiveWindow as Window;
            dlg.DataContext = this;
            dlg.ShowDialog();
        }
        /// <summary>
        /// Selection is blocked in Bravilio run mode when the first selected assay is referenced from
        /// the simulation environment. Only the first assay is checked.
        /// </summary>
        bool CanExecuteSelectAssayCommand(object args)
        {
            var optionService = _container.Resolve<IValvariaOptions>();
            if (optionService.RunMode == VALVARIARunMode.Bravilio
                && SelectedAssays != null && SelectedAssays.Count > 0
                && SelectedAssays.First().IsRefSYSSimEnv)
            {
                return false;
            }
            return true;
        }
	

        public ICommand AddTextCommand { get; private set; }

        /// <summary>
        /// Opens the modal annotation editor for this control and graph. The editor view model is
        /// marked not ready and has its handlers hooked up before the dialog is created around it.
        /// </summary>
        void ExecuteAddTextCommand(object args)
        {
            var vm = new VALVARIAAnnotationEditorVM(plotctrl, plotgraph) {PlotViewModel = this}  ;
            vm.IsReady = false;
            vm.InitEventHandler();

            var dlg = new AnnotationEditor(vm);
            var optionService = _container.Resolve<IValvariaOptions>();
            dlg.ShowInTaskbar = optionService.IsShowDialogOnTaskBar;

            dlg.Owner = _container.Resolve<IShellApplication>().ActiveWindow as Window;

            dlg.ShowDialog();


        }
        /// <summary>
        /// Text annotations are offered only once the graph holds at least one series.
        /// </summary>
        bool CanExecuteAddTextCommand(object args)
        {
            if (DataSeriesCollection == null || DataSeriesCollection.Count == 0)
            {
                return false;
            }
            return true;
        }


        

        /// <summary>
        /// Builds a fresh list on each read, one PlotLegend per visible series, so hidden series
        /// are not offered to the legend dialog. Each entry keeps a reference to its series for the
        /// setter to write back to; a series that is not the concrete DataSeries type gets a null
        /// reference. DataSeriesCollection must not be null.
        /// </summary>
        public virtual List<PlotLegend> LegendList
        {
            get
            {
                List<PlotLegend> templegendlist = new List<PlotLegend>();
                IDataSeriesCollection coll = DataSeriesCollection;
                coll.ToList().ForEach((ds) =>
                                          {
                                              if (ds.Visible)
                                              {
                                                  PlotLegend leg = new PlotLegend();
                                                  leg.LegendDataSeries = ds as global::BelneLia.Visualisation.Controls.Plot.DataSeries;
                                                  leg.LegendText = ds.Label;
                                                  leg.PlotColor = ds.LineColour;
                                                  leg.LineWidth = ds.LineWidth;
                                                  templegendlist.Add(leg);
                                              }
                                          });

                return templegendlist;
            }
            // Writes each legend's text and colour into its series (line, symbol and a new solid
            // fill brush). It then updates whichever colour store the series tag carries, so later
            // colour lookups keep the user's choice. The per-property brush dictionaries change
            // only for a description that is already a key.
            set
            {
                 foreach (var legend in value)
                 {
                     legend.LegendDataSeries.Label = legend.LegendText;
                     legend.LegendDataSeries.LineColour = legend.PlotColor;
                     legend.LegendDataSeries.SymbolColour = legend.PlotColor;
                     //填充色的处理
                     legend.LegendDataSeries.FillBrush = new SolidColorBrush(legend.PlotColor);

                    if(legend.LegendDataSeries.Tag is SeriesTagObject && (legend.LegendDataSeries.Tag as SeriesTagObject).colorparam!=null)
                     { 
                        var param = (legend.LegendDataSeries.Tag as SeriesTagObject).colorparam;
                        // Stores the new colour in the GUID cache under the tag's key, type and
                        // parameter, so GetProperColor4DataSeries returns it from then on.
                        UpdateProperColor4DataSeries(legend.PlotColor, param.uuid, param.dst, param.para);
                     }

                    if (legend.LegendDataSeries.Tag is MCPNA_DS_Tag && (legend.LegendDataSeries.Tag as MCPNA_DS_Tag).colorparam != null)
                    {
                        var param = (legend.LegendDataSeries.Tag as MCPNA_DS_Tag).colorparam;
                        UpdateProperColor4DataSeries(legend.PlotColor, param.uuid, param.dst, param.para);
                    }

                    if (legend.LegendDataSeries.Tag is PlotDataSeriesTag && (legend.LegendDataSeries.Tag as PlotDataSeriesTag).UserdefinedBrush!=null)
                    {
                        (legend.LegendDataSeries.Tag as PlotDataSeriesTag).UserdefinedBrush.Color = legend.PlotColor;
                    }

                    if (legend.LegendDataSeries.Tag is PlotDataSeriesTag && (legend.LegendDataSeries.Tag as PlotDataSeriesTag).UserSelectedBrushDict != null)
                    {
                        var propins = (legend.LegendDataSeries.Tag as PlotDataSeriesTag).PropertyInstance;
                        if (propins != null && (legend.LegendDataSeries.Tag as PlotDataSeriesTag).UserSelectedBrushDict.ContainsKey(propins.Description))
                        {
                            (legend.LegendDataSeries.Tag as PlotDataSeriesTag).UserSelectedBrushDict[propins.Description] = legend.PlotColor;
                        }
                    }

                    if (legend.LegendDataSeries.Tag is PlotDataSeriesTag && (legend.LegendDataSeries.Tag as PlotDataSeriesTag).UserSelectedBrush2Dict != null)
                    {
                        var propins = (legend.LegendDataSeries.Tag as PlotDataSeriesTag).PropertyInstance;
                        if (propins != null && (legend.LegendDataSeries.Tag as PlotDataSeriesTag).UserSelectedBrush2Dict.ContainsKey(propins.Description))
                        {
                            (legend.LegendDataSeries.Tag as PlotDataSeriesTag).UserSelectedBrush2Dict[propins.Description] = legend.PlotColor;
                        }
                    }
                 }
               
            }
        }

        public ICommand EditLegendCommand { get; private set; }

        /// <summary>
        /// Opens the modal legend editor, centred on the main window, with the current position,
        /// fonts and visible legends. On OK, only the parts the dialog marks as changed are
        /// applied, in this order: position, then text and colours, then fonts. The derived
        /// callback and a final refresh follow. Nothing is applied on Cancel or when the dialog
        /// returns null.
        /// </summary>
        void ExecuteEditLegendCommand(object args)
        {
            // The position is passed as its enum name text.
            var smallVM = new VALVARIAEditLegendVM(LegendPosition.ToString(),LegendFontFamily,LegendFontSize,LegendFontColor);
            smallVM.LegendList = this.LegendList;
            var dlg = new VALVARIAEditLegendDialog(smallVM) { Owner = System.Windows.Application.Current.MainWindow };
            var optionService = _container.Resolve<IValvariaOptions>();
            dlg.ShowInTaskbar = optionService.IsShowDialogOnTaskBar;
            dlg.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            var dlgrs = dlg.ShowDialog();
            if (dlgrs != null && dlgrs.Value == true)
            {
                if (smallVM.IsLegendPositionChanged)
                    LegendPosition = smallVM.LegendPosition;
                if (smallVM.IsLegendTextOrColorChanged)
                    LegendList = smallVM.LegendList;
                if (smallVM.IsLegendFontsChanged)
                {
                    LegendFontFamily = smallVM.LegendFontFamiliesSelectedItem;
                    // The selected size is text, and Int32.Parse throws if it is not a whole
                    // number.
                    LegendFontSize = Int32.Parse(smallVM.LegendFontSizesSelectedItem);
                    LegendFontColor = smallVM.LegendFontColor;
                }
                LegendCommandExecutedCallBack();
                PlotRefresh();
            }	    
        }    
        bool CanExecuteEditLegendCommand(object args)
        {
            if (DataSeriesCollection == null || DataSeriesCollection.Count == 0)
            {
                return false;
            }
            return true;
        }
        protected virtual void LegendCommandExecutedCallBack()
        {
        }
        #endregion ICommands

        #endregion
        #region Notifications

        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged(string property)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }
        #endregion // Notifications
        #region PRIVTE


        /// <summary>
        /// Returns a stable colour for a series identified by uuid, type and optional parameter,
        /// allocating one on first request. The first guide request for an unknown uuid stores and
        /// returns black. A guide request for a uuid already cached for other types gets a new
        /// colour like any other type. A null cached entry is replaced. Example: the first curve of
        /// a new assay gets the first palette colour no other entry uses, and later identical calls
        /// return it while the entry stays cached.
        /// </summary>
        protected Color GetProperColor4DataSeries(Guid uuid,DataSeriesType dst, string parameterString = null)
        {
            PlotColor plotclrObj = null;
            if (dst == DataSeriesType.guide)
            {
                if (!UUID_Color_Dict.TryGetValue(uuid, out plotclrObj))
                {
                    plotclrObj = new PlotColor();
                    plotclrObj.UpdateColor4Type(dst,Colors.Black,parameterString);
                    UUID_Color_Dict.Add(uuid, plotclrObj);
                    return Colors.Black;
                }
            }
            Color returnclr = Colors.Transparent;
            if (UUID_Color_Dict.ContainsKey(uuid))
            {
                plotclrObj = UUID_Color_Dict[uuid];
                if (plotclrObj != null)
                {
                    if (plotclrObj.IsExistColor4Type(dst,parameterString))
                    {
                        returnclr = plotclrObj.GetColor4Type(dst,parameterString);
                        return returnclr;
                    }
                    else
                    {
                        returnclr = GetNewColor();
                        plotclrObj.UpdateColor4Type(dst,returnclr,parameterString);
                        return returnclr;
                    }
                }
                else
                {
                    plotclrObj = new PlotColor();
                    returnclr = GetNewColor();
                    plotclrObj.UpdateColor4Type(dst,returnclr,parameterString);

                    UUID_Color_Dict[uuid] = plotclrObj;
                    return returnclr;
                }
            }
            else
            {
                plotclrObj = new PlotColor();
                returnclr = GetNewColor();
                plotclrObj.UpdateColor4Type(dst, returnclr,parameterString);
                UUID_Color_Dict.Add(uuid, plotclrObj);
                return returnclr;
            }
        }

        /// <summary>
        /// Stores newclr for the uuid, type and parameter, creating or replacing the cache entry as
        /// needed; unlike the getter it does not call GetNewColor.
        /// </summary>
        protected void UpdateProperColor4DataSeries(Color newclr,Guid uuid,DataSeriesType dst, string parameterString = null)
        {
            PlotColor plotclrObj = null;
            if (UUID_Color_Dict.ContainsKey(uuid))
            {
                plotclrObj = UUID_Color_Dict[uuid];
                if (plotclrObj != null)
                {
                    plotclrObj.UpdateColor4Type(dst,newclr,parameterString);
                }
                else
                {
                    plotclrObj = new PlotColor();
                    plotclrObj.UpdateColor4Type(dst, newclr, parameterString);
                    UUID_Color_Dict[uuid] = plotclrObj;
                }
            }
            else
            {
                plotclrObj = new PlotColor();
                plotclrObj.UpdateColor4Type(dst, newclr, parameterString);
                UUID_Color_Dict.Add(uuid, plotclrObj);
            }
        }

        /// <summary>
        /// True only when a non-null entry for uuid holds a colour for this type and parameter.
        /// </summary>
        protected bool IsExistColor4Type(Guid uuid, DataSeriesType dst, string parameterString = null)
        {
            if (UUID_Color_Dict.ContainsKey(uuid))
            {
                PlotColor plotclrObj = UUID_Color_Dict[uuid];
                if (plotclrObj != null)
                {
                    if (plotclrObj.IsExistColor4Type(dst, parameterString))
                    {
                        return true;
                    }
                    else
                        return false;
                }
                else
                     return false;
            }
            else
                  return false;
        }

        /// <summary>
        /// Looks up a colour without allocating one and returns Transparent when nothing is stored.
        /// </summary>
        protected Color DirectGetProperColor4DataSeries(Guid uuid, DataSeriesType dst, string parameterString = null)
        {
            Color returnclr = Colors.Transparent;
            if (UUID_Color_Dict.ContainsKey(uuid))
            {
                PlotColor plotclrObj = UUID_Color_Dict[uuid];
                if (plotclrObj != null)
                {
                    if (plotclrObj.IsExistColor4Type(dst, parameterString))
                    {
                        returnclr = plotclrObj.GetColor4Type(dst, parameterString);
                        return returnclr;
                    }
                }
            }
            return returnclr;
        }

        /// <summary>
        /// Same update as UpdateProperColor4DataSeries, with the colour argument placed after the
        /// type.
        /// </summary>
        protected void UpdateColor4DataSeries(Guid uuid, DataSeriesType dst, Color clr, string parameterString = null)
        {
            PlotColor plotclrObj = null;
            if (UUID_Color_Dict.ContainsKey(uuid))
            {
                plotclrObj = UUID_Color_Dict[uuid];
                if (plotclrObj != null)
                {

                    plotclrObj.UpdateColor4Type(dst, clr, parameterString);
                }
                else
                {
                    plotclrObj = new PlotColor();
                    plotclrObj.UpdateColor4Type(dst, clr, parameterString);
                    UUID_Color_Dict[uuid] = plotclrObj;
                }
            }
            else
            {
                plotclrObj = new PlotColor();
                plotclrObj.UpdateColor4Type(dst, clr, parameterString);
                UUID_Color_Dict.Add(uuid, plotclrObj);
            }
        }

        //tmp method  deal with parameter properties
        protected string ConvertParaString2CUnit(String value, String unit)
        {
            // Converts a temperature written in unit to C through SI and returns it as text. value
            // is parsed with the current culture and throws if it is not a number. When unit
            // already is C, the input text is returned unchanged, keeping its formatting. Example:
            // "212" in F gives about 100.
            String desValue = null;

            Double val = Double.Parse(value);
   

            var unitTable = Container.Resolve<IValvariaUnitTable>();
            var caso = Container.Resolve<IValvariaDocument>().GetCurrentCase();
            
            IValvariaUnitValue unitSI = unitTable.FindDimension("Temperature").FindValue("C");
            IValvariaUnitValue unitUser = unitTable.FindDimension("Temperature").FindValue(unit);
           
            if (unitSI.Name == unitUser.Name)
            {
                return value;
            }
            val = unitUser.ConvertToSI(val);
            desValue = unitSI.ConvertSIToThis(val).ToString();
            return desValue;
        }

        /// <summary>
        /// Joins the cut bounds in C with a dash, matching the keywords in any case. For example,
        /// "ibp" to "200" in F gives "IBP-" followed by about 93.3, and "ibp" to "fbp" gives
        /// "IBP-fbp". Numeric bounds go through ConvertParaString2CUnit and throw if they are not
        /// numbers.
        /// </summary>
        protected string CompositeCutString(PlotCut cut)
        {
            String retString = null;
            String str1 = cut.LowerTemperature;
            String str2 = cut.UpperTemperature;

            if (String.Equals(str1.ToLowerInvariant(), "ibp"))
                retString = "IBP";
            else
                retString = ConvertParaString2CUnit(str1, cut.Unit);
            if (String.Equals(str2.ToLowerInvariant(), "fbp"))
                retString += "-fbp";
            else
                retString = retString + "-" + ConvertParaString2CUnit(str2, cut.Unit);
            return retString;
        }


        /// <summary>
        /// Builds a series label from the cut name and its bounds in the case's current temperature
        /// unit. When both bounds are the open-end keywords, they are shown as typed and without a
        /// unit. Otherwise numbers are converted from cut.Unit through SI, and a bound that does
        /// not parse or fails to convert shows as a blank. Example: Naphtha, 100 to 200 in F, with
        /// C current, gives the name, about 37.8 and 93.3 joined by " - ", then "(C)".
        /// </summary>
        protected string compositeDataSeriesLable(PlotCut cut)
        {
            
            String retString = String.Empty;
            if (cut.LowerTemperature.ToLowerInvariant().Equals("ibp") && cut.UpperTemperature.ToLowerInvariant().Equals("fbp"))
            {
                retString = cut.Name + " " + cut.LowerTemperature + " - "+ cut.UpperTemperature;
            }
            else
            {
                String str1 = cut.LowerTemperature;//ibp
                String str2 = cut.UpperTemperature;//fbp
                var caso = Container.Resolve<IValvariaDocument>().GetCurrentCase();
                var unit = caso.CurrentUnits.GetUnitValueForDimension("Temperature");
                // When the cut is already in the current unit, its text is kept as typed.
                if (unit.Name != cut.Unit)
                {
                    var unitselected = Container.Resolve<IValvariaUnitTable>().FindDimension("Temperature").FindValue(cut.Unit);
                    String val1 = cut.LowerTemperature;
                    String val2 = cut.UpperTemperature;
                    String unitStr = unit.Name;
                    if (!cut.LowerTemperature.ToLowerInvariant().Equals("ibp"))
                    {
                        val1 = " ";
                        Double val = 0;
                        if (Double.TryParse(cut.LowerTemperature, out val))
                        {
                            try
                            {
                                // Converted through SI like the other temperature conversions,
                                // C included.
                                Double d = unitselected.ConvertToSI(val);
                                val1 = unit.ConvertSIToThis(d).ToString();
                            }
                            catch
                            {
                                
                            }
                        }
                    }

                    if (!cut.UpperTemperature.ToLowerInvariant().Equals("fbp"))
                    {
                        val2 = " ";
                        Double val = 0;
                        if (Double.TryParse(cut.UpperTemperature, out val))
                        {
                            try
                            {
                                Double d = unitselected.ConvertToSI(val);
                                val2 = unit.ConvertSIToThis(d).ToString();
                            }
                            catch
                            {
                                
                            }
                        }
                    }

                    retString = cut.Name + " " + val1 + " - " + val2 + "(" + unitStr + ")";
                }
                else
                {
                    retString = cut.Name + " " + cut.LowerTemperature + " - " + cut.UpperTemperature + "(" + cut.Unit + ")";
                }
            }

            return retString;
        }

        /// <summary>
        /// Drops every cached colour whose key matches no assay uuid in assaylist. Keys are
        /// gathered first and removed afterwards, because a Dictionary cannot be changed while it
        /// is enumerated. A null list or an empty cache leaves everything in place.
        /// </summary>
        protected void PurifyCurrentColorDict(List<IValvariaAssay> assaylist)
        {
            if (UUID_Color_Dict.Count > 0 && assaylist != null)
            {
                List<Guid> removelst = new List<Guid>();
                foreach (KeyValuePair<Guid, PlotColor> kvp in UUID_Color_Dict)
                {
                    //在当前的全局绘图列表中无法找到相应guid的assay，则将其标识为移除
                    var result = from item in assaylist
                                 where item.uuid == kvp.Key
                                 select item;

                    if (result.Count() == 0)
                        removelst.Add(kvp.Key);
                }
                removelst.ForEach(u => UUID_Color_Dict.Remove(u));
            }
        }
        /// <summary>
        /// Picks the first predefined fill colour not already stored in the cache, in palette
        /// order. When all are taken, it draws random opaque colours until one is not in use; each
        /// channel falls in 0..254 because Random.Next's upper bound is exclusive.
        /// </summary>
        private Color GetNewColor()
        {
            bool bFind = false;
            Color tmpclr;
            int R, G, B;


            foreach (Color clr in PlotPredefinedValues.PredefinedFillBrushs)
            {
                if (IsColorAlreadyUsed(clr) == false)
                    return clr;
            }
            bFind = true;

            tmpclr = Colors.Transparent;

            do
            {
                System.Random _rand = new System.Random();
                R = _rand.Next(0, 255);
                G = _rand.Next(0, 255);
                B = _rand.Next(0, 255);
                tmpclr = Color.FromArgb(255, (byte)R, (byte)G, (byte)B);
                //搜寻剩余的颜色
                if (IsColorAlreadyUsed(tmpclr) == false)
                    bFind = false;

            } while (bFind == true);

            return tmpclr;
        }


        /// <summary>
        /// Scans every cache entry, skipping null ones, and stops at the first that already holds
        /// clr.
        /// </summary>
        private bool IsColorAlreadyUsed(Color clr)
        {
            bool bIsUsed = false;

            if (UUID_Color_Dict.Count > 0)
            {
                foreach (KeyValuePair<Guid, PlotColor> kvp in UUID_Color_Dict)
                {
                    if (kvp.Value != null)
                    {
                        var rc = kvp.Value.IsExistColor(clr);
                        if (rc == true)
                        {
                            bIsUsed = true;
                            break;
                        }
                    }
                }
            }
            else
                bIsUsed = false;

            return bIsUsed;
        }
        #endregion

        public virtual void UpdateSelectedPropertyList(List<PlotProperty> list)
        {
           
        }

        public VALVARIAPropertyDisplaySource PropertyDisplaySource
        {
            get { return _PropertyDisplaySource; }
            set { _PropertyDisplaySource = value; }
        }


        public Dictionary<string, List<string>> PropertyFilterDictionary
        {
            get { return _PropertyFilterDictionary; }
            set { _PropertyFilterDictionary = value; }
        }

        public virtual void Restore(string[] sid)
        {
        }

        public virtual void InitPlotGraph()
        {
        }

        public InitGraphParameters InitGraphParameters
        {
            get { return _InitGraphParameters; }
            set { _InitGraphParameters = value; }
        }

        /// <summary>
        /// Returns false only when every assay comes from the library and none allows input
        /// editing. A null or empty collection, or any local or editable assay, allows input.
        /// </summary>
        protected static bool IsAllowInputDataForAssays(ICollection<IValvariaAssay> assays)
        {
            if (assays == null || assays.Count <= 0)
                return true;

            foreach (var assay in assays)
            {
                if (!assay.IsFromLibrary)
                    return true;
                if (assay.IsEditInput)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Per-assay form of the same rule: a library assay hides its input data unless input
        /// editing is enabled.
        /// </summary>
        protected static bool IsAssayInputDataVisible(IValvariaAssay assay)
        {
            if (assay.IsFromLibrary && !assay.IsEditInput)
                return false;
            return true;
        }

        public int ScreenIndex
        {
            get
            {
                return _ScreenIndex;
            }
            set
            {
                _ScreenIndex = value;   
                OnPropertyChanged("ScreenIndex");
            }
        }

        /// <summary>
        /// Gets the container.
        /// </summary>
        /// <value>
        /// The container.
        /// </value>
        public IUnityContainer Container
        {
            get
            {
                return this._container;
            }
        }
        public IEventAggregator EventAggregator
        {
            get
            {
                return _EventAggregator;
            }
        }
        #region IScreen


        public bool IsScreenClosed
        {
            get { return _IsScreenClosed; }
            set { _IsScreenClosed = value; }
        }
        #endregion

        #region Properties

        public global::BelneLia.TorroRex.UI.Infrastructure.PlotType plottype
        {
            get { return _plottype; }
            set
            {
                _plottype = value;
            }
        }

        /// <summary>
        /// Assigning a non-null graph runs PlotRefresh on it before notifying. DataSeriesCollection
        /// is not reassigned here.
        /// </summary>
        public Graph plotgraph
        {
            get { return _plotgraph; }
            set { 
                _plotgraph = value;
                if (value != null)
                {
                    PlotRefresh();
                }
                OnPropertyChanged("plotgraph");
            }
        }
        public PlotCtrl plotctrl
        {
            get { return _plotctrl; }
            set { _plotctrl = value; }
        }

        public PlotCut DefinedCut
        {
            get { return _DefinedCut; }
            set { _DefinedCut = value; }
        }

        public List<string> GridTypeList
        {
            get { return _GridTypeList; }
            set
            {
                _GridTypeList = value;
                OnPropertyChanged("GridTypeList");
            }
        }
        /// <summary>
        /// The handler runs only on a real change and before the notification, so bindings see the
        /// grid already applied.
        /// </summary>
        public int GridTypeSelectedIndex
        {
            get { return _GridTypeSelectedIndex; }
            set
            {
                if (_GridTypeSelectedIndex != value)
                {
                    _GridTypeSelectedIndex = value;
                    GridTypeSelectedIndexOnChange(value);
                    OnPropertyChanged("GridTypeSelectedIndex");
                }
            }
        }
        public List<string> DisplayList
        {
            get { return _DisplayList; }
            set
            {
                _DisplayList = value;
                OnPropertyChanged("DisplayList");
            }
        }
        /// <summary>
        /// Notifies before calling the derived handler, the reverse of the order in
        /// GridTypeSelectedIndex.
        /// </summary>
        public int CurveDisplayTypeSelectedIndex
        {
            get { return _CurveDisplayTypeSelectedIndex; }
            set
            {
                if (_CurveDisplayTypeSelectedIndex != value)
                {
                    _CurveDisplayTypeSelectedIndex = value;
                    OnPropertyChanged("CurveDisplayTypeSelectedIndex");
                    CurveDisplayTypeSelectedIndexOnChange(value);
                }
            }
        }

        /// <summary>
        /// Reapplies the position on every assignment, even when the value is unchanged.
        /// </summary>
        public GraphElementPosition LegendPosition
        {
            get { return _LegendPosition; }
            set
            {
                _LegendPosition = value;
                OnPropertyChanged("LegendPosition");
                LegendPositionOnChanged();
            }
        }

        /// <summary>
        /// The getter reads the graph layout, not _LegendFontFamily. The setter stores the field
        /// and LegendFontsOnChanged copies it to the layout, so the two agree after any font
        /// change.
        /// </summary>
        public FontFamily LegendFontFamily
        {
            get { return plotgraph.GraphLayout.LegendFontFamily; }
            set
            {
                _LegendFontFamily = value;
                OnPropertyChanged("LegendFontFamily");
                LegendFontsOnChanged();
            }
        }

        /// <summary>
        /// The layout's point size is truncated to int on read.
        /// </summary>
        public int LegendFontSize
        {
            get { return (int)(plotgraph.GraphLayout.LegendPointSize); }
            set
            {
                _LegendFontSize = value;
                OnPropertyChanged("LegendFontSize");
                LegendFontsOnChanged();
            }
        }

        public Color LegendFontColor
        {
            get { return plotgraph.GraphLayout.LegendColour; }
            set
            {
                _LegendFontColor = value;
                OnPropertyChanged("LegendFontColor");
                LegendFontsOnChanged();
            }
        }

        public IDataSeriesCollection DataSeriesCollection
        {
            get { return _DataSeriesCollection; }
            set
            {
                _DataSeriesCollection = value;
                OnPropertyChanged("DataSeriesCollection");
            }
        }

        public virtual List<IValvariaAssay> SelectedAssays
        {
            get { return _SelectedAssays; }
            set
            {
                _SelectedAssays = value;
            }
        }


        public bool IsLegendVisible
        {
            get
            {
                return _IsLegendVisible;
            }
            set
            {
                _IsLegendVisible = value;
                OnPropertyChanged("IsLegendVisible");
                IsLegendVisibleOnChange();
            }
        }
        public bool IsAxisXTitleVisible
        {
            get
            {
                return _IsAxisXTitleVisible;
            }
            set
            {
                _IsAxisXTitleVisible = value;
                OnPropertyChanged("IsAxisXTitleVisible");
                IsAxisXTitleVisibleOnChange();
            }
        }
        public bool IsAxisYTitleVisible
        {
            get
            {
                return _IsAxisYTitleVisible;
            }
            set
            {
                _IsAxisYTitleVisible = value;
                OnPropertyChanged("IsAxisYTitleVisible");
                IsAxisYTitleVisibleOnChange();
            }
        }
        public bool IsGraphTitleVisible
        {
            get
            {
                return _IsGraphTitleVisible;
            }
            set
            {
                _IsGraphTitleVisible = value;
                OnPropertyChanged("IsGraphTitleVisible");
                IsGraphTitleVisibleOnChange();
            }
        }

        /// <summary>
        /// A NaN entry is rejected, but the notification is still raised so the bound box shows the
        /// stored value again. A valid value fixes the X axis lower bound through DataRangeOnChange
        /// case 0.
        /// </summary>
        public double xmin {
            get { return _xmin; }
            set {
                if (!Double.IsNaN(value))
                {
                    _xmin = value;
                    OnPropertyChanged("xmin");

                    DataRangeOnChange(0);
                }
                else
                    OnPropertyChanged("xmin");
            } }
        public double xmax
        {
            get { return _xmax; }
            set
            {
                if(!Double.IsNaN(value))
                {
                    _xmax = value;
                    OnPropertyChanged("xmax");
                    DataRangeOnChange(1);
                } 
                else
                    OnPropertyChanged("xmax");

            }
        }
        /// <summary>
        /// Same rule for the Y axis lower bound, through DataRangeOnChange case 2.
        /// </summary>
        public double ymin
        {
            get { return _ymin; }
            set
            {
                if (!Double.IsNaN(value))
                {
                    _ymin = value;
                    OnPropertyChanged("ymin");
                    DataRangeOnChange(2);
                 } 
                else
                    OnPropertyChanged("ymin");
            }
        }
        public double ymax
        {
            get { return _ymax; }
            set
            {
                if (!Double.IsNaN(value))
                {
                    _ymax = value;
                    OnPropertyChanged("ymax");
                    DataRangeOnChange(3);
                }
                else
                    OnPropertyChanged("ymax");
            }
        }
        #endregion

        /// <summary>
        /// Serialises the graph's series to an XML string. The root element is named after the plot
        /// type, each series becomes a DataSeries element carrying its label, and each point a
        /// DataPoint with X, Y, Z and IsNewSegment. Numbers use the current culture's ToString
        /// format. With no series, the result is just the empty root element.
        /// </summary>
        public string ExportPointsToXml()
        {
            XmlDocument doc = new XmlDocument();
            XmlElement plotnode = doc.CreateElement(plottype.ToString());
            doc.AppendChild(plotnode);

            if (plotctrl != null && plotgraph.DataSeriesCollection != null && plotgraph.DataSeriesCollection.Count>0)
            {
                foreach (var da in plotgraph.DataSeriesCollection)
                {
                    XmlElement daele = doc.CreateElement("DataSeries");
                    daele.SetAttribute("Label", da.Label);
                    foreach (var point in da.DataSource)
                    {
                        XmlElement pointele = doc.CreateElement("DataPoint");
                        pointele.SetAttribute("X", point.X.ToString());
                        pointele.SetAttribute("Y", point.Y.ToString());
                        pointele.SetAttribute("Z", point.Z.ToString());
                        pointele.SetAttribute("IsNewSegment", point.NewSegment.ToString());
                        daele.AppendChild(pointele);
                    }

                    // Annotations are written only for series whose tag is a SeriesTagObject. An
                    // annotation's text comes from its first content child when that child is a
                    // PlotTextBox; otherwise it is empty.
                    SeriesTagObject tag = da.Tag as SeriesTagObject;
                    if (tag!=null && tag.annotationList!=null && tag.annotationList.Count>0)
                    {
                        XmlElement annoele = doc.CreateElement("Annotations");
                        foreach (var an in tag.annotationList)
                        {
                            XmlElement anele = doc.CreateElement("Annotation");
                            anele.SetAttribute("X", an.PositionInfo.XValue.ToString());
                            anele.SetAttribute("Y", an.PositionInfo.YValue.ToString());
                            var str = String.Empty;
                            if (an.Content.Children.Count > 0)
                            {
                                UIElement ele = an.Content.Children[0];
                                if (ele is PlotTextBox)
                                {
                                    str = (ele as PlotTextBox).Text;
                                }
                            }
                            anele.SetAttribute("Text", str);
                            annoele.AppendChild(anele);
                        }
                        daele.AppendChild(annoele);
                    }
                    plotnode.AppendChild(daele);
                }
            }
            return doc.InnerXml;
        }

        /// <summary>
        /// Handles only a VALVARIAViewModelCommand named GetPlotCtrl, matching on cmd.Name rather
        /// than commandname, and returns the plot control through the command's output parameters.
        /// Anything else is ignored.
        /// </summary>
        public override void RunCommand(string commandname, object args)
        {
            var cmd = args as VALVARIAViewModelCommand;
            if (cmd == null)
            {
                return;
            }

            if (cmd.Name == "GetPlotCtrl")
            {
                cmd.Output.AddParameter(GetPlotCtrl());
                return;
            }
        }

        private PlotCtrl GetPlotCtrl()
        {
            return plotctrl;
        }
    }
}
