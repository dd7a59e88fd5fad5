/*
 * Builds a category plot with one point per selected assay, showing the value of a single selected
 * property over one user-defined temperature cut. Each redraw recuts every assay into a new
 * properties-for-cuts table for that cut and property (RecutAssay, CreatePropInstance), reads the
 * value in the chosen unit (GetKVPDictData), keeps only usable numbers (PrepareData), and rebuilds
 * one data series with a value label per assay (DrawGraph). Restore parses the XML written by SID
 * into InitGraphParameters, and InitPlotGraph then calls InitGraph and DrawGraph in that order.
 * Assay-change events are merged into AssayChangeTypeDictionary and applied by
 * ForceUpdateForLiveChange, which runs at once when the plot control is loaded and otherwise when
 * it next loads.
 */
namespace BelneLia.TorroRex.PlotScreen
{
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
    using BelneLia.Visualisation.CommonShell;
    using BelneLia.Visualisation.Controls.Plot;
    using Microsoft.Practices.Composite.Events;
    using Microsoft.Practices.Composite.Presentation.Commands;
    using Unity;

    /// <summary>
    /// DefinedCut, SelectedAssays, plotgraph, plotctrl, InitGraphParameters and the IsDirty,
    /// IsSelectedAssayChanged and IsGlobeUnitChanged flags come from the base class; this class
    /// reads and writes them throughout.
    /// </summary>
    public class VALVARIACutPropertyPlotViewModel : VALVARIAPlotParentViewModel
    {
        private IValvariaUnitTable _UnitTable;

        private IValvariaCase _VALVARIACase;

        private IValvariaUnitSet _CurrentUnits;

        public Color ProperColor
        {
            // UserSelectedBrush starts with default(Color), so the curve is drawn light green
            // until that brush is given some other colour.
            get
            {
                if (default(Color) != this.UserSelectedBrush.Color)
                {
                    return this.UserSelectedBrush.Color;
                }

                return Colors.LightGreen;
            }
        }

        public PlotProperty SelectedProperty
        {
            // The setter does not redraw; callers such as UpdateSelectedPropertyList and InitGraph
            // rely on a later DrawGraph to show the change.
            get
            {
                return this._SelectedProperty;
            }

            set
            {
                this._SelectedProperty = value;
            }
        }

        public IValvariaUnitTable UnitTable
        {
            // Resolved once in the constructor and used by PropertyUnit and PropertyParaUnit to
            // turn a dimension name plus a unit name into a unit value.
            get
            {
                return this._UnitTable;
            }

            set
            {
                this._UnitTable = value;
            }
        }

        public IValvariaCase VALVARIACase
        {
            // Captured from the document's current case in the constructor; getDefaultPropertyUnit
            // reads its CurrentUnits when a property has no default unit.
            get
            {
                return this._VALVARIACase;
            }

            set
            {
                this._VALVARIACase = value;
            }
        }

        public List<IValvariaPropertyGroup> PropertyGroups
        {
            // Holds only the groups kept by InitPropertyGroups, so unit lookups below never see
            // properties outside the current filter.
            get
            {
                return this._PropertyGroups;
            }

            set
            {
                this._PropertyGroups = value;
            }
        }

        public IValvariaUnitSet CurrentUnits
        {
            get
            {
                return this._CurrentUnits;
            }

            set
            {
                this._CurrentUnits = value;
            }
        }

        public virtual IValvariaUnitValue PropertyUnit
        {
            // Finds the unit value to read plot values in: the first property, across all groups,
            // whose name equals SelectedProperty.Property gives the dimension, and
            // SelectedProperty.Unit names the unit within it. For example, StdLiquidDensity with
            // Unit "kg/m3" looks up "kg/m3" in that property's unit dimension. It returns null
            // when no property matches or either string is empty, and GetKVPDictData then falls
            // back to each value's current units.
            get
            {
                IValvariaUnitValue retvalue = null;
                string selectedname = string.Empty;
                string selectedunit = string.Empty;
                string dimension = string.Empty;

                selectedname = this.SelectedProperty.Property;
                selectedunit = this.SelectedProperty.Unit;
                bool successfind = false;
                foreach (IValvariaPropertyGroup group in this.PropertyGroups)
                {
                    foreach (IValvariaProperty property in group.Properties)
                    {
                        if (property.Name.Equals(selectedname))
                        {
                            dimension = property.UnitDimensionName;
                            successfind = true;
                            break;
                        }
                    }

                    // The inner break only leaves the property loop; the flag is needed to stop
                    // scanning the remaining groups, so the first match wins.
                    if (successfind)
                    {
                        break;
                    }
                }

                // Both the dimension and the unit name must be non-empty; a property without a
                // dimension, such as a dimensionless one, yields null here.
                if (successfind && !string.IsNullOrEmpty(dimension) && !string.IsNullOrEmpty(selectedunit))
                {
                    retvalue = this.UnitTable.FindDimension(dimension).FindValue(selectedunit);
                }

                return retvalue;
            }
        }

        public virtual IValvariaUnitValue PropertyParaUnit
        {
            // Works like PropertyUnit but for the property's parameter: it uses
            // ParameterUnitDimensionName and the ParaUnitValue string, so a property whose
            // parameter has no unit dimension gives null.
            get
            {
                IValvariaUnitValue retvalue = null;
                string selectedname = string.Empty;
                string selectedunit = string.Empty;
                string dimension = string.Empty;

                selectedname = this.SelectedProperty.Property;
                selectedunit = this.SelectedProperty.ParaUnitValue;
                bool successfind = false;
                foreach (IValvariaPropertyGroup group in this.PropertyGroups)
                {
                    foreach (IValvariaProperty property in group.Properties)
                    {
                        if (property.Name.Equals(selectedname))
                        {
                            dimension = property.ParameterUnitDimensionName;
                            successfind = true;
                            break;
                        }
                    }

                    if (successfind)
                    {
                        break;
                    }
                }

                if (successfind && !string.IsNullOrEmpty(dimension) && !string.IsNullOrEmpty(selectedunit))
                {
                    retvalue = this.UnitTable.FindDimension(dimension).FindValue(selectedunit);
                }

                return retvalue;
            }
        }

        /// <summary>
        /// User selected color brush
        /// </summary>
        private SolidColorBrush UserSelectedBrush = new SolidColorBrush() { Color = default(Color) };

        /// <summary>
        /// seelcted property
        /// </summary>
        private PlotProperty _SelectedProperty = new PlotProperty();

        /// <summary>
        /// list of all property groups
        /// </summary>
        private List<IValvariaPropertyGroup> _PropertyGroups = new List<IValvariaPropertyGroup>();

        /// <summary>
        /// stored assay point dictionary with assay name as the key and pouint as the value
        /// </summary>
        private IDictionary<IValvariaAssay, Point> _AssayPointDict = new Dictionary<IValvariaAssay, Point>();

        /// <summary>
        /// stored assay annotation dictionary with assay name as the key and the annotatio as the value
        /// </summary>
        private IDictionary<IValvariaAssay, IGraphTextAnnotation> _AssayAnnotationDict = new Dictionary<IValvariaAssay, IGraphTextAnnotation>();

        /// <summary>
        /// stored assay change type dictionary with Guid as the key and the assaychangetype as the value
        /// </summary>
        private Dictionary<Guid, VALVARIAAssayChangedType> _AssayChangeTypeDictionary = new Dictionary<Guid, VALVARIAAssayChangedType>();

        /// <summary>
        /// Initializes a new instance of the VALVARIACutPropertyPlotViewModel class.
        /// </summary>
        /// <param name="container">unity container</param>
        /// <param name="eventAggregator">unity event aggregator</param>
        public VALVARIACutPropertyPlotViewModel(IUnityContainer container, IEventAggregator eventAggregator)
            : base(container, eventAggregator)
        {
            // This string is the same as the Type attribute that SID writes into the saved XML.
            this.Type = "VALVARIACutPropertyPlotViewModel";
            this.plottype = PlotType.Cutproperty;
            this.UnitTable = Container.Resolve<IValvariaUnitTable>();
            this.VALVARIACase = Container.Resolve<IValvariaDocument>().GetCurrentCase();
            this.CurrentUnits = VALVARIACase.CurrentUnits;
            // The display source must be set before the filter dictionary is built; the dictionary
            // maps group names to the property names allowed in each group.
            this.PropertyDisplaySource = VALVARIAPropertyDisplaySource.BulkProperty;
            this.PropertyFilterDictionary = VALVARIAPropertyFilter.GetCorrectProperties(this.PropertyDisplaySource);
            // Starting property; InitGraph falls back to the same choice when a restored or passed
            // property list has no valid entry.
            this.SelectedProperty = new PlotProperty()
            {
                Group = "Physical & Transport",
                    Property = "StdLiquidDensity",
                    Unit = "kg/m3"
            };
            // InitPropertyGroups needs PropertyDisplaySource, which is set above.
            // SetDefineCutDefaultUnit converts the inherited DefinedCut into the case's
            // temperature unit before any drawing uses it.
            this.InitPropertyGroups();
            this.InitBasicGraph();
            this.SetDefineCutDefaultUnit();
            // Commands are created last, after the graph and cut are ready, because
            // CanExecuteDefineCutCommand reads the data series collection.
            this.SelectPropertyCommand = new DelegateCommand<object>(this.ExecuteSelectPropertyCommand, this.CanExecuteSelectPropertyCommand);
            this.DefineCutCommand = new DelegateCommand<object>(this.ExecuteDefineCutCommand, this.CanExecuteDefineCutCommand);
        }

        /// <summary>
        /// Initialize basic graph setting
        /// </summary>
        private void InitBasicGraph()
        {
            // Sets up axes only. X is a category axis labelled by assay names in DrawGraph, and Y
            // is numeric with custom scaling. Both axes share the predefined colours; grid-line
            // colours are set here, but their visibility is not.
            Graph graph = this.plotgraph;
            graph.Title = VALVARIAPlotResource.PlotGraphTitleCutProperty;
            graph.AxesStyle = PlotAxesStyle.CrossAxes;
            IGraphAxis xaxis = graph.Axes.GetAxis(PlotAxisID.PrimaryX);
            // A category axis lets DrawGraph pass assay names as X values instead of numbers.
            xaxis.DataType = PlotAxisDataType.Category;
            xaxis.Scaling = PlotAxisScaling.Linear;
            xaxis.SetVisualElementColour(PlotAxisVisualElements.Edge, PlotPredefinedValues.ColorEdge);
            xaxis.SetVisualElementColour(PlotAxisVisualElements.Labels, PlotPredefinedValues.ColorLabels);
            xaxis.SetVisualElementColour(PlotAxisVisualElements.MajorGridLines, PlotPredefinedValues.ColorMajorGridLines);
            xaxis.SetVisualElementColour(PlotAxisVisualElements.MajorTicks, PlotPredefinedValues.ColorMajorTicks);
            xaxis.SetVisualElementColour(PlotAxisVisualElements.MinorGridLines, PlotPredefinedValues.ColorMinorGridLines);
            xaxis.SetVisualElementColour(PlotAxisVisualElements.MinorTicks, PlotPredefinedValues.ColorMinorTicks);
            xaxis.SetVisualElementColour(PlotAxisVisualElements.Title, PlotPredefinedValues.ColorTitle);
            xaxis.SetVisualElementVisibility(PlotAxisVisualElements.Edge, true);
            xaxis.SetVisualElementVisibility(PlotAxisVisualElements.Labels, true);
            xaxis.SetVisualElementVisibility(PlotAxisVisualElements.MajorTicks, true);
            xaxis.SetVisualElementVisibility(PlotAxisVisualElements.MinorTicks, true);
            xaxis.SetVisualElementVisibility(PlotAxisVisualElements.Title, true);
            IGraphAxis yaxis = graph.Axes.GetAxis(PlotAxisID.PrimaryY);
            yaxis.DataType = PlotAxisDataType.Numeric;
            yaxis.Scaling = PlotAxisScaling.CustomScaling;
            yaxis.SetVisualElementColour(PlotAxisVisualElements.Edge, PlotPredefinedValues.ColorEdge);
            yaxis.SetVisualElementColour(PlotAxisVisualElements.Labels, PlotPredefinedValues.ColorLabels);
            yaxis.SetVisualElementColour(PlotAxisVisualElements.MajorGridLines, PlotPredefinedValues.ColorMajorGridLines);
            yaxis.SetVisualElementColour(PlotAxisVisualElements.MajorTicks, PlotPredefinedValues.ColorMajorTicks);
            yaxis.SetVisualElementColour(PlotAxisVisualElements.MinorGridLines, PlotPredefinedValues.ColorMinorGridLines);
            yaxis.SetVisualElementColour(PlotAxisVisualElements.MinorTicks, PlotPredefinedValues.ColorMinorTicks);
            yaxis.SetVisualElementColour(PlotAxisVisualElements.Title, PlotPredefinedValues.ColorTitle);
            yaxis.SetVisualElementVisibility(PlotAxisVisualElements.Edge, true);
            yaxis.SetVisualElementVisibility(PlotAxisVisualElements.Labels, true);
            yaxis.SetVisualElementVisibility(PlotAxisVisualElements.MajorTicks, true);
            yaxis.SetVisualElementVisibility(PlotAxisVisualElements.MinorTicks, true);
            yaxis.SetVisualElementVisibility(PlotAxisVisualElements.Title, true);
        }

        /// <summary>
        /// Rewrites DefinedCut's bounds from its own temperature unit into the case's current
        /// temperature unit, going through SI. IBP and FBP stay as literal markers. For example, if
        /// the cut is in C and the case uses a Fahrenheit unit, a lower bound "100" becomes "212".
        /// Because Unit is switched to the case unit at the end, a second call converts from that
        /// unit to itself.
        /// </summary>
        protected void SetDefineCutDefaultUnit()
        {
            IValvariaUnitTable unittable = Container.Resolve<IValvariaUnitTable>();
            IValvariaCase currentcase = Container.Resolve<IValvariaDocument>().GetCurrentCase();
            string sSIType = this.DefinedCut.Unit;
            IValvariaUnitValue siUnit = unittable.FindDimension("Temperature").FindValue(sSIType);
            IValvariaUnitValue cUnitS = unittable.FindDimension("Temperature").FindValue("C");
            IValvariaUnitValue dataunit = currentcase.CurrentUnits.GetUnitValueForDimension("Temperature");
            double result = 0;
            double sresult = 0;
            // Any lower bound other than "ibp" in any letter case must be numeric text that
            // double.Parse accepts in the current culture.
            if (!string.Equals("ibp", this.DefinedCut.LowerTemperature.ToString().ToLowerInvariant()))
            {
                result = double.Parse(this.DefinedCut.LowerTemperature.ToString());
                double resultSI = siUnit.ConvertToSI(result);
                result = dataunit.ConvertSIToThis(resultSI);
            }

            // The upper bound is treated the same way, with "fbp" as its marker.
            if (!string.Equals("fbp", this.DefinedCut.UpperTemperature.ToString().ToLowerInvariant()))
            {
                sresult = double.Parse(this.DefinedCut.UpperTemperature.ToString());
                double resultSI = siUnit.ConvertToSI(sresult);
                sresult = dataunit.ConvertSIToThis(resultSI);
            }

            // Normalises the marker to upper case whatever case it arrived in; numeric bounds are
            // stored back as strings in the new unit.
            if (string.Equals("ibp", this.DefinedCut.LowerTemperature.ToString().ToLowerInvariant()))
            {
                this.DefinedCut.LowerTemperature = "IBP";
            }
            else
            {
                this.DefinedCut.LowerTemperature = result.ToString();
            }

            if (string.Equals("fbp", this.DefinedCut.UpperTemperature.ToString().ToLowerInvariant()))
            {
                this.DefinedCut.UpperTemperature = "FBP";
            }
            else
            {
                this.DefinedCut.UpperTemperature = sresult.ToString();
            }

            // Unit is written only after both bounds have been converted, so the numbers and the
            // unit name agree again.
            this.DefinedCut.Unit = dataunit.Name;
        }

        /// <summary>
        /// Resolves the saved or passed assay ids against the current case and chooses the property
        /// to plot. It does not draw; InitPlotGraph calls DrawGraph afterwards, while the
        /// Initialize command leaves drawing to a later call.
        /// </summary>
        public void InitGraph(List<Guid> AssayUuidList, object data)
        {
            // Anything that is not a List<PlotProperty>, null included, is treated as an empty
            // list, which selects the default property below.
            List<PlotProperty> aPlotPropertyList = data as List<PlotProperty>;
            if (aPlotPropertyList == null)
            {
                aPlotPropertyList = new List<PlotProperty>();
            }

            // The previous override cursor is saved so the finally block can restore it even when
            // an exception is swallowed below.
            System.Windows.Input.Cursor amousestatus = Mouse.OverrideCursor;
            System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
            try
            {
                IValvariaCase currentcase = Container.Resolve<IValvariaDocument>().GetCurrentCase();
                //// load all assays from ID
                this.SelectedAssays.Clear();
                // Ids with no matching assay in the current case are skipped silently, so
                // SelectedAssays keeps only the found assays, in the order of the id list.
                foreach (Guid id in AssayUuidList)
                {
                    IValvariaAssay afamassay = currentcase.Assays.FirstOrDefault(a => a.uuid == id);
                    if (afamassay != null && afamassay.uuid == id)
                    {
                        this.SelectedAssays.Add(afamassay);
                    }
                }

                // Load property for setting
                List<PlotProperty> plist = this.FilterOutInvalidProps(aPlotPropertyList);

                // Only one property is plotted, so just the first valid entry is used; an empty
                // result falls back to StdLiquidDensity.
                if (plist == null || plist.Count == 0)
                {
                    this.SelectedProperty = new PlotProperty()
                    {
                        Group = "Physical & Transport",
                            Property = "StdLiquidDensity",
                            Unit = "kg/m3"
                    };
                    // Replaces the hard-coded "kg/m3" with the property's default unit or the case
                    // unit when one can be found.
                    this.SelectedProperty.Unit = this.getDefaultPropertyUnit(this.SelectedProperty);
                }
                else
                {
                    this.SelectedProperty = plist.First();
                }
            }
            catch (Exception)
            { }
            finally
            {
                // Runs whether or not the try block failed, so the wait cursor never stays on.
                Mouse.OverrideCursor = amousestatus;
            }
        }

        /// <summary>
        /// Keeps, in their original order, the properties that IsPropertyValid accepts; null or
        /// empty input gives an empty list rather than null.
        /// </summary>
        private List<PlotProperty> FilterOutInvalidProps(List<PlotProperty> Oldlist)
        {
            List<PlotProperty> newlist = new List<PlotProperty>();
            if (Oldlist == null || Oldlist.Count == 0)
            {
                return newlist;
            }

            foreach (PlotProperty apropery in Oldlist)
            {
                if (this.IsPropertyValid(apropery))
                {
                    newlist.Add(apropery);
                }
            }

            return newlist;
        }

        /// <summary>
        /// A property counts as valid when its Property name appears in any group's list in the
        /// filter dictionary. The Group field is not compared, and the match is ordinal and
        /// case-sensitive. An empty or null dictionary makes every property invalid.
        /// </summary>
        private bool IsPropertyValid(PlotProperty prop)
        {
            if (this.PropertyFilterDictionary == null || this.PropertyFilterDictionary.Count == 0)
            {
                return false;
            }

            foreach (KeyValuePair<string, List<string>> kp in this.PropertyFilterDictionary)
            {
                foreach (string p in kp.Value)
                {
                    if (string.Equals(prop.Property, p))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Chooses the unit for a property: the group is found by name, then the property within
        /// it. Its DefaultUnit name is preferred; otherwise the case's current unit for the
        /// property's dimension is used. Whenever the chosen name comes out empty, or the group is
        /// not found, the unit already on pp is kept.
        /// </summary>
        private string getDefaultPropertyUnit(PlotProperty pp)
        {
            string unit = pp.Unit;
            if (this.PropertyGroups == null)
            {
                return unit;
            }

            IValvariaPropertyGroup pg = PropertyGroups.Find(delegate(IValvariaPropertyGroup gp)
            {return gp.Name == pp.Group;
            });
            if (pg != null)
            {
                IValvariaProperty p = pg.Properties.First(delegate(IValvariaProperty pr)
                {return pr.Name == pp.Property;
                });
                if (p != null)
                {
                    if (p.DefaultUnit != null)
                    {
                        unit = p.DefaultUnit.Name;
                        if (string.IsNullOrEmpty(unit))
                        {
                            unit = pp.Unit;
                        }
                    }
                    else
                    {
                        unit = this.VALVARIACase.CurrentUnits.GetUnitValueForDimension(p.UnitDimensionName).Name;
                        if (string.IsNullOrEmpty(unit))
                        {
                            unit = pp.Unit;
                        }
                    }
                }
            }

            return unit;
        }

        /// <summary>
        /// initialize property group
        /// </summary>
        private void InitPropertyGroups()
        {
            // Copies every group from the resolved property list, then keeps those whose name is a
            // key of the filter dictionary, preserving the list's order.
            IValvariaPropertyGroupList propertygrouplist = Container.Resolve<IValvariaPropertyList>().GroupList;
            List<IValvariaPropertyGroup> aplist = new List<IValvariaPropertyGroup>();
            foreach (IValvariaPropertyGroup alist in propertygrouplist.Groups)
            {
                aplist.Add(alist);
            }

            List<IValvariaPropertyGroup> retlist = new List<IValvariaPropertyGroup>();
            // The dictionary is rebuilt here from PropertyDisplaySource, so this method gives the
            // same result as the constructor's earlier assignment for the same source.
            this.PropertyFilterDictionary = VALVARIAPropertyFilter.GetCorrectProperties(this.PropertyDisplaySource);
            foreach (IValvariaPropertyGroup pr in aplist)
            {
                if (this.PropertyFilterDictionary.ContainsKey(pr.Name))
                {
                    retlist.Add(pr);
                }
            }

            this.PropertyGroups = retlist;
        }

        /// <summary>
        /// Draw plot
        /// </summary>
        private void DrawGraph()
        {
            // Rebuilds the whole plot from scratch: clear series and annotations, recompute
            // points, then add one series holding a point for every selected assay. Because
            // everything is recreated, the rename, update and unit-change refresh helpers below
            // all simply call this method.
            this.plotgraph.DataSeriesCollection.Clear();
            this.plotgraph.AnnotationCollection.Clear();
            IGraphAxis xaxis = this.plotgraph.Axes.GetAxis(PlotAxisID.PrimaryX);
            xaxis.Scaling = PlotAxisScaling.Linear;
            this.plotgraph.Axes.GetAxis(PlotAxisID.PrimaryY).Scaling = PlotAxisScaling.CustomScaling;
            // PrepareData refreshes _AssayPointDict, which must be done before the series loop
            // reads it.
            this.PrepareData();
            // Assay names become the category labels; they are collected in SelectedAssays order,
            // which is the same order the points are added.
            List<string> assaynames = new List<string>();
            foreach (IValvariaAssay assay in this.SelectedAssays)
            {
                assaynames.Add(assay.Name);
            }

            // All assays share this single series; its label is built from the current cut.
            IDataSeries curve = this.plotgraph.NewDataSeries();
            curve.Label = this.compositeDataSeriesLable(this.DefinedCut);

            ////Set visibility of legend for data series
            curve.SetVisualElementVisibility(PlotSeriesVisualElements.Legend, true);
            IPlotDataStore datastore = curve.DataSource as IPlotDataStore;
            // Matrix mode lets AddPoint take a category name as X.
            datastore.DataSourceType = PlotDataSourceType.Matrix;
            curve.LineStyle = LineStyle.Solid;
            curve.SymbolStyle = SymbolStyle.Diamond;
            // Fill, line and symbol all use ProperColor, so the series has one colour.
            curve.FillBrush = new SolidColorBrush(this.ProperColor);
            curve.LineColour = this.ProperColor;
            curve.SymbolColour = this.ProperColor;
            // The tag carries the user brush object along with the series.
            curve.Tag = new PlotDataSeriesTag()
            {
                UserdefinedBrush = this.UserSelectedBrush
            };
            // Annotations are rebuilt together with the points, so the dictionary always matches
            // the current drawing.
            this._AssayAnnotationDict.Clear();
            foreach (IValvariaAssay assay in this.SelectedAssays)
            {
                if (!this._AssayPointDict.ContainsKey(assay))
                {
                    // An assay without a usable value still gets its category slot, with a NaN
                    // value and no label, so every selected assay keeps a position on the X axis.
                    datastore.AddPoint(assay.Name, double.NaN, assay.Name, true, null, true);
                }
                else
                {
                    // The plotted Y goes through FormatDouble4Digs while the label text goes
                    // through FormatDoubleForCutProperty; the label is positioned at the raw Y
                    // value.
                    datastore.AddPoint(assay.Name, VALVARIAPlotAxisScaleViewModel.FormatDouble4Digs(this._AssayPointDict[assay].Y), assay.Name, true);
                    IGraphTextAnnotation anno = new GraphTextAnnotation(this.plotgraph);
                    PlotTextBox abox = new PlotTextBox();
                    abox.annotation = anno;
                    // The two leading spaces pad the label text.
                    anno.Text = "  " + VALVARIAPlotAxisScaleViewModel.FormatDoubleForCutProperty(this._AssayPointDict[assay].Y).ToString();
                    anno.PointSize = 12;
                    anno.FontFamily = new System.Windows.Media.FontFamily("Times New Roman");
                    anno.Content.AddChild(abox, new Point(0, 0));
                    // The label is anchored by its top centre at the assay's category and value,
                    // and sits behind the series.
                    anno.SetPosition(assay.Name, this._AssayPointDict[assay].Y, PlotAxisID.PrimaryX, PlotAxisID.PrimaryY);
                    anno.ZOrder = AnnotationZOrder.Background;
                    anno.ContentAnchor = GraphElementPosition.TopCentre;
                    this.plotgraph.AnnotationCollection.Add(anno);
                    this._AssayAnnotationDict.Add(assay, anno);
                }
            }

            // Labels are assigned after all points so that the categories line up with the point
            // order built above.
            xaxis.LabelValues = assaynames;
            this.SetAxisTitle();

            this.IsAxisXTitleVisible = true;
            this.IsAxisYTitleVisible = true;
            this.IsGraphTitleVisible = true;
            this.PlotRefresh();
        }

        private void SetAxisTitle()
        {
            IGraphAxis xaxis = this.plotgraph.Axes.GetAxis(PlotAxisID.PrimaryX);
            IGraphAxis yaxis = this.plotgraph.Axes.GetAxis(PlotAxisID.PrimaryY);

            xaxis.Title = VALVARIAPlotResource.CutPropertyAssayString;

            string yaxisname = this.SelectedProperty.Property;
            if (!string.IsNullOrEmpty(this.SelectedProperty.Unit))
            {
                yaxisname += "(" + this.SelectedProperty.Unit + ")";
            }

            if (!string.IsNullOrEmpty(this.SelectedProperty.ParaValue))
            {
                yaxisname += "@" + this.SelectedProperty.ParaValue;
            }

            if (!string.IsNullOrEmpty(this.SelectedProperty.ParaUnitValue))
            {
                yaxisname += "(" + this.SelectedProperty.ParaUnitValue + ")";
            }

            // The method is always appended after a space, so an empty Method leaves a trailing
            // space in the title.
            yaxisname = yaxisname + " " + this.SelectedProperty.Method;
            yaxis.Title = yaxisname;
        }

        /// <summary>
        /// Prepare data based on selected property name and property unit and selected assays and define a cut
        /// and store for each assay the upper cut temperature as x value and the property value as y value
        /// </summary>
        private void PrepareData()
        {
            // Runs three passes over SelectedAssays: recut every assay, extract each cut-to-value
            // map, then keep the first value per assay if usable. SelectedAssays must not contain
            // the same assay twice, because the dictionary Add calls would throw.
            this._AssayPointDict.Clear();
            IDictionary<IValvariaAssay, IValvariaPropertiesForCutsTable> assayCutDict = new Dictionary<IValvariaAssay, IValvariaPropertiesForCutsTable>();
            List<string> assaynames = new List<string>();
            foreach (IValvariaAssay assay in this.SelectedAssays)
            {
                assayCutDict.Add(assay, this.RecutAssay(assay));
                assaynames.Add(assay.Name);
            }

            IDictionary<IValvariaAssay, IDictionary<IValvariaCutDescription, double>> assaycutpairdictall = new Dictionary<IValvariaAssay, IDictionary<IValvariaCutDescription, double>>();
            foreach (IValvariaAssay assay in this.SelectedAssays)
            {
                assaycutpairdictall.Add(assay, this.GetKVPDictData(assayCutDict[assay]));
            }

            foreach (IValvariaAssay assay in this.SelectedAssays)
            {
                Point assaydict = new Point();
                // An assay whose map is null or empty gets no entry, and DrawGraph then plots NaN
                // for it.
                if (assaycutpairdictall[assay] != null && assaycutpairdictall[assay].Count != 0)
                {
                    // RecutAssay creates a single cut, so First normally picks that cut's value.
                    var anpair = assaycutpairdictall[assay].First();
                    // Infinite or NaN values, and values within TOL of FEMPTY or of -32767, are
                    // treated as no data and leave the assay out of the point dictionary.
                    if (!double.IsInfinity(anpair.Value) && !double.IsNaN(anpair.Value) && !(Math.Abs(anpair.Value - VALVARIAPreDefineValue.FEMPTY) <= VALVARIAPreDefineValue.TOL) && !(Math.Abs(anpair.Value - -32767d) <= VALVARIAPreDefineValue.TOL))
                    {
                        // X holds the cut's upper temperature in current units; DrawGraph only
                        // uses Y and positions points by assay name.
                        assaydict.X = anpair.Key.UpperTemperature.ValueInCurrentUnits;
                        assaydict.Y = anpair.Value;
                        this._AssayPointDict.Add(assay, assaydict);
                    }
                }
            }
        }

        /// <summary>
        /// Creates a fresh properties-for-cuts table on the assay, named with a new Guid so each
        /// call gets a distinct name. It adds one cut configured from DefinedCut and one instance
        /// of the selected property, then asks the assay to recut into it. Every redraw therefore
        /// makes new tables, one per selected assay.
        /// </summary>
        private IValvariaPropertiesForCutsTable RecutAssay(IValvariaAssay assay)
        {
            IValvariaPropertiesForCutsTable newcuttable = assay.CreatePropertiesForCutsTable("recuttable" + Guid.NewGuid().ToString());
            string sSIType = this.DefinedCut.Unit;
            IValvariaUnitValue siUnit = this.UnitTable.FindDimension("Temperature").FindValue(sSIType);
            IValvariaUnitValue cUnitS = this.UnitTable.FindDimension("Temperature").FindValue("C");
            // The cut must be created and configured before ReCut, since ReCut fills the values
            // for the cuts and properties already in the table.
            IValvariaCutDescription cut = newcuttable.Cuts.CreateCut();
            this.ConfigureCutDescription(cut, this.DefinedCut);
            this.CreatePropInstance(newcuttable, this.SelectedProperty);
            assay.ReCut(newcuttable);
            return newcuttable;
        }

        /// <summary>
        /// Adds an instance of prop's property to the table. When the property takes a Real or
        /// Integer parameter, ParaValue must parse as that type; for example, "40" with
        /// ParaUnitValue "C" is set as 40 in that unit, and with no parameter unit it is stored
        /// directly as 40 in SI. A non-empty Method overrides the instance's method. Null table or
        /// prop returns null without creating anything.
        /// </summary>
        protected override IValvariaPropertyInstance CreatePropInstance(IValvariaPropertiesForCutsTable table, PlotProperty prop)
        {
            if (table == null || prop == null)
            {
                return null;
            }

            IValvariaPropertyInstance pInstance = table.Properties.CreatePropertyInstance(prop.Property);
            if (pInstance.Property.ParameterType == ValvariaValueType.Real)
            {
                // double.Parse throws on empty or non-numeric text, so a parameterised property
                // needs ParaValue filled in.
                double parvale = double.Parse(prop.ParaValue);
                IValvariaUnitValue paraunit = this.GetPropertyParaUnit(prop);
                if (paraunit == null)
                {
                    pInstance.Parameter.ValueSI = parvale;
                }
                else
                {
                    pInstance.Parameter.SetValueInUnits(parvale, paraunit);
                }
            }

            if (pInstance.Property.ParameterType == ValvariaValueType.Integer)
            {
                // int.Parse rejects decimal text such as "2.5", so Integer parameters must be
                // whole numbers.
                int parvale = int.Parse(prop.ParaValue);
                IValvariaUnitValue paraunit = this.GetPropertyParaUnit(prop);
                if (paraunit == null)
                {
                    pInstance.Parameter.ValueSI = parvale;
                }
                else
                {
                    pInstance.Parameter.SetValueInUnits(parvale, paraunit);
                }
            }

            if (!string.IsNullOrEmpty(prop.Method))
            {
                pInstance.Method = prop.Method;
            }

            return pInstance;
        }

        /// <summary>
        /// Gets the reference to kvp data format
        /// </summary>
        public IDictionary<IValvariaCutDescription, double> GetKVPDictData(IValvariaPropertiesForCutsTable cuttable)
        {
            // The unit is resolved once, before the loops, because PropertyUnit searches all
            // property groups each time it is read.
            IValvariaUnitValue usedunit = this.PropertyUnit;
            string propertyname = this.SelectedProperty.Property;
            Dictionary<IValvariaCutDescription, double> data = new Dictionary<IValvariaCutDescription, double>();
            // For each cut, only defined values of the instance whose property name equals the
            // selected property are kept, in the resolved unit or, when that is null, in current
            // units. A conversion failure or a second match for the same cut is swallowed for that
            // entry only, so the result can be empty but not null.
            foreach (IValvariaCutDescription acut in cuttable.Cuts.Cuts)
            {
                foreach (KeyValuePair<IValvariaPropertyInstance, IValvariaPropertyValue> kp in cuttable.ValuesForCut(acut))
                {
                    if (kp.Value != null && kp.Value.VType != ValvariaValueType.Undefined)
                    {
                        string name = kp.Key.Property.Name;
                        try
                        {
                            if (name.Equals(propertyname))
                            {
                                if (usedunit == null)
                                {
                                    double actualvalue = kp.Value.ValueInCurrentUnits;
                                    data.Add(acut, actualvalue);
                                }
                                else
                                {
                                    double actualvalue = kp.Value.GetValueInUnits(usedunit);
                                    data.Add(acut, actualvalue);
                                }
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }

            return data;
        }

        /// <summary>
        /// Replaces SelectedAssays with the given list itself, not a copy, then redraws.
        /// SetPlotSetting passes SelectedAssays back in to force a redraw.
        /// </summary>
        public override void UpdateSelectedAssays(List<IValvariaAssay> assays)
        {
            base.UpdateSelectedAssays(assays);
            this.SelectedAssays = assays;
            this.DrawGraph();
        }

        public ICommand DefineCutCommand { get; private set; }

        /// <summary>
        /// Opens the define-cut dialog modally over the shell's active window, starting from the
        /// current cut and its unit. The plot is updated only when the dialog reports the cut was
        /// updated; cancelling leaves both the cut and the graph unchanged.
        /// </summary>
        private void ExecuteDefineCutCommand(object args)
        {
            VALVARIADefineCutVM aVM = new VALVARIADefineCutVM(this);
            aVM.UpdateUnitAndPreviousCut(this.DefinedCut);
            VALVARIADefineCutDialog adialog = new VALVARIADefineCutDialog(aVM);
            adialog.Owner = _container.Resolve<IShellApplication>().ActiveWindow as Window;
            adialog.ShowDialog();

            // apply the new cut and redraw if defined cut form ok is clicked
            if (aVM.IsDefineCutUpdated)
            {
                this.UpdateDefineCut(aVM.DefineCut);
                this.DrawGraph();
            }
        }

        /// <summary>
        /// The command is enabled only while the graph has at least one data series.
        /// </summary>
        private bool CanExecuteDefineCutCommand(object args)
        {
            if (this.DataSeriesCollection == null || this.DataSeriesCollection.Count == 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Only stores the cut. It neither converts units nor redraws, so callers redraw
        /// themselves.
        /// </summary>
        public virtual void UpdateDefineCut(PlotCut newcut)
        {
            this.DefinedCut = newcut;
        }

        /// <summary>
        /// Only the first entry is used. A null or empty list, or one whose first entry matches the
        /// current selection field by field, causes no redraw.
        /// </summary>
        public override void UpdateSelectedPropertyList(List<PlotProperty> list)
        {
            if (list != null && list.Count > 0)
            {
                bool propertychanged = this.isPropertyChanged(this.SelectedProperty, list[0]);
                if (propertychanged)
                {
                    SelectedProperty = list[0];
                    this.DrawGraph();
                }
            }
        }

        /// <summary>
        /// Returns true at the first differing field among Property, Unit, ParaUnitValue, ParaValue
        /// and Method; Group, DimensionName and ParaName are not compared. For example, the same
        /// property with Unit "kg/m3" against "g/cm3" returns true, which triggers a redraw.
        /// </summary>
        private bool isPropertyChanged(PlotProperty oldProp, PlotProperty newProp)
        {
            bool result = false;
            PlotProperty prop1 = oldProp;
            PlotProperty prop2 = newProp;
            if (!string.Equals(prop1.Property, prop2.Property))
            {
                return true;
            }

            if (!string.Equals(prop1.Unit, prop2.Unit))
            {
                return true;
            }

            if (!string.Equals(prop1.ParaUnitValue, prop2.ParaUnitValue))
            {
                return true;
            }

            if (!string.Equals(prop1.ParaValue, prop2.ParaValue))
            {
                return true;
            }

            if (!string.Equals(prop1.Method, prop2.Method))
            {
                return true;
            }

            return result;
        }

        public ICommand SelectPropertyCommand { get; private set; }

        /// <summary>
        /// The dialog is given this view model and a one-item list holding the current selection;
        /// HideY2 is called on it before it is shown modally.
        /// </summary>
        private void ExecuteSelectPropertyCommand(object args)
        {
            VALVARIASelectPropertyDialog adialog = new VALVARIASelectPropertyDialog(this, new List<PlotProperty>() { this.SelectedProperty });
            adialog.HideY2();
            adialog.ShowDialog();
        }

        private bool CanExecuteSelectPropertyCommand(object args)
        {
            // Always enabled; choosing a property needs no data on the plot.
            return true;
        }

        /// <summary>
        /// Gets or sets the pending change type of each assay
        /// </summary>
        public Dictionary<Guid, VALVARIAAssayChangedType> AssayChangeTypeDictionary
        {
            // Keyed by assay uuid. VALVARIAAssayChangeEventHandler merges entries into it, and
            // ForceUpdateForLiveChange empties it once they are applied.
            get
            {
                return this._AssayChangeTypeDictionary;
            }

            set
            {
                this._AssayChangeTypeDictionary = value;
            }
        }

        /// <summary>
        /// Drops the assay from the selection, then redraws; since all assays share one series,
        /// removing an assay means rebuilding the whole graph.
        /// </summary>
        private void RemoveDataSeriesForAssay(IValvariaAssay assay)
        {
            if (this.SelectedAssays.Contains(assay))
            {
                this.SelectedAssays.Remove(assay);
            }

            this.DrawGraph();
        }

        /// <summary>
        /// A rename only changes category labels and point names, which DrawGraph rereads from the
        /// assays.
        /// </summary>
        private void RenameDataSeriesForAssay(IValvariaAssay assay)
        {
            this.DrawGraph();
        }

        /// <summary>
        /// Redrawing recuts the assay, so recharacterised data is picked up.
        /// </summary>
        private void UpdateDataSeriesForAssay(IValvariaAssay assay)
        {
            this.DrawGraph();
        }

        /// <summary>
        /// Redrawing rereads values in current units, so the new unit set is applied.
        /// </summary>
        private void RefreshDataSeriesForGlobeTemperatureUnitChange()
        {
            this.DrawGraph();
        }

        /// <summary>
        /// Pending changes are applied at once only while the plot control is loaded; otherwise
        /// plotctrl_Loaded applies them when it loads.
        /// </summary>
        protected override void VALVARIAGlobalUnitSetChangedEventHandler(VALVARIAGlobalUnitSetChangedEventArgs args)
        {
            base.VALVARIAGlobalUnitSetChangedEventHandler(args);
            if (this.plotctrl.IsLoaded && this.IsDirty)
            {
                this.ForceUpdateForLiveChange();
            }
        }

        /// <summary>
        /// called when an assay change is notified.
        /// </summary>
        protected override void VALVARIAAssayChangeEventHandler(VALVARIAAssayChangeEventArgs args)
        {
            base.VALVARIAAssayChangeEventHandler(args);
            // Only changes to assays in the current selection matter; if none is affected, the
            // flags stay untouched and nothing is recorded.
            List<Guid> identifyledassays = new List<Guid>();
            args.AssaysID.ForEach(delegate(Guid id)
            {if (this.SelectedAssays.Where(assay => id == assay.uuid).Count() > 0)
                {
                    identifyledassays.Add(id);
                }

            });
            if (identifyledassays.Count == 0)
            {
                return;
            }

            // Both flags must be set for ForceUpdateForLiveChange to take its assay-change branch.
            this.IsDirty = true;
            this.IsSelectedAssayChanged = true;
            foreach (Guid assayguid in identifyledassays)
            {
                // The change types merge by precedence: DeleteAssay replaces anything,
                // Characterize and Sensitivity replace Rename and each other, and Rename is
                // recorded only when nothing is pending. For example, Rename, then Characterize,
                // then Sensitivity leaves Sensitivity. SimResult and AllDisappear record nothing.
                switch (args.ChangedType)
                {
                    case VALVARIAAssayChangedType.Rename:
                        // The four nested checks together add Rename only when the assay has no
                        // pending entry, because those four types are the only values this handler
                        // stores.
                        if (!this.AssayChangeTypeDictionary.ContainsKey(assayguid) || this.AssayChangeTypeDictionary[assayguid] != VALVARIAAssayChangedType.Rename)
                        {
                            if (!this.AssayChangeTypeDictionary.ContainsKey(assayguid) || this.AssayChangeTypeDictionary[assayguid] != VALVARIAAssayChangedType.DeleteAssay)
                            {
                                if (!this.AssayChangeTypeDictionary.ContainsKey(assayguid) || this.AssayChangeTypeDictionary[assayguid] != VALVARIAAssayChangedType.Sensitivity)
                                {
                                    if (!this.AssayChangeTypeDictionary.ContainsKey(assayguid) || this.AssayChangeTypeDictionary[assayguid] != VALVARIAAssayChangedType.Characterize)
                                    {
                                        this.AssayChangeTypeDictionary.Add(assayguid, VALVARIAAssayChangedType.Rename);
                                    }
                                }
                            }
                        }

                        break;
                    case VALVARIAAssayChangedType.Characterize:
                        // An existing Characterize or DeleteAssay entry is kept; Rename or
                        // Sensitivity is upgraded; a missing entry is added.
                        if (!this.AssayChangeTypeDictionary.ContainsKey(assayguid) || this.AssayChangeTypeDictionary[assayguid] != VALVARIAAssayChangedType.Characterize)
                        {
                            if (!this.AssayChangeTypeDictionary.ContainsKey(assayguid) || this.AssayChangeTypeDictionary[assayguid] != VALVARIAAssayChangedType.DeleteAssay)
                            {
                                if (this.AssayChangeTypeDictionary.ContainsKey(assayguid) && this.AssayChangeTypeDictionary[assayguid] == VALVARIAAssayChangedType.Rename)
                                {
                                    this.AssayChangeTypeDictionary[assayguid] = VALVARIAAssayChangedType.Characterize;
                                }
                                else if (this.AssayChangeTypeDictionary.ContainsKey(assayguid) && this.AssayChangeTypeDictionary[assayguid] == VALVARIAAssayChangedType.Sensitivity)
                                {
                                    this.AssayChangeTypeDictionary[assayguid] = VALVARIAAssayChangedType.Characterize;
                                }
                                else
                                {
                                    this.AssayChangeTypeDictionary.Add(assayguid, VALVARIAAssayChangedType.Characterize);
                                }
                            }
                        }

                        break;
                    case VALVARIAAssayChangedType.Sensitivity:
                        // Mirrors the Characterize case: Sensitivity replaces Characterize or
                        // Rename but never DeleteAssay.
                        if (!this.AssayChangeTypeDictionary.ContainsKey(assayguid) || this.AssayChangeTypeDictionary[assayguid] != VALVARIAAssayChangedType.Sensitivity)
                        {
                            if (!this.AssayChangeTypeDictionary.ContainsKey(assayguid) || this.AssayChangeTypeDictionary[assayguid] != VALVARIAAssayChangedType.DeleteAssay)
                            {
                                if (this.AssayChangeTypeDictionary.ContainsKey(assayguid) && this.AssayChangeTypeDictionary[assayguid] == VALVARIAAssayChangedType.Characterize)
                                {
                                    this.AssayChangeTypeDictionary[assayguid] = VALVARIAAssayChangedType.Sensitivity;
                                }
                                else if (this.AssayChangeTypeDictionary.ContainsKey(assayguid) && this.AssayChangeTypeDictionary[assayguid] == VALVARIAAssayChangedType.Rename)
                                {
                                    this.AssayChangeTypeDictionary[assayguid] = VALVARIAAssayChangedType.Sensitivity;
                                }
                                else
                                {
                                    this.AssayChangeTypeDictionary.Add(assayguid, VALVARIAAssayChangedType.Sensitivity);
                                }
                            }
                        }

                        break;
                    case VALVARIAAssayChangedType.DeleteAssay:
                        // Deletion overrides any earlier pending change for the assay.
                        if (this.AssayChangeTypeDictionary.ContainsKey(assayguid))
                        {
                            this.AssayChangeTypeDictionary[assayguid] = VALVARIAAssayChangedType.DeleteAssay;
                        }
                        else
                        {
                            this.AssayChangeTypeDictionary.Add(assayguid, VALVARIAAssayChangedType.DeleteAssay);
                        }

                        break;
                    case VALVARIAAssayChangedType.SimResult:
                        break;
                    case VALVARIAAssayChangedType.AllDisappear:
                        break;
                    default:
                        break;
                }
            }

            // Applies the merged changes immediately when the control is loaded; otherwise they
            // wait in the dictionary.
            if (this.plotctrl.IsLoaded && this.IsDirty)
            {
                this.ForceUpdateForLiveChange();
            }
        }

        /// <summary>
        /// Refresh the screen if the control is loaded after it is invisible
        /// </summary>
        protected override void plotctrl_Loaded(object sender, RoutedEventArgs e)
        {
            base.plotctrl_Loaded(sender, e);
            this.ForceUpdateForLiveChange();
            // The legend ends at TopRight; the intermediate TopCentre assignment makes the final
            // assignment a change of value even if TopRight was already set.
            this.LegendPosition = GraphElementPosition.TopCentre;
            this.LegendPosition = GraphElementPosition.TopRight;
        }

        /// <summary>
        /// Applies pending changes according to the flags. Not dirty does nothing; dirty with
        /// neither flag just clears dirty. With assay changes only, it removes the affected assays
        /// and redraws. With both flags, or with a unit change only, it ends in one unit refresh.
        /// Each branch clears its flags before drawing and empties the change dictionary at the
        /// end.
        /// </summary>
        private void ForceUpdateForLiveChange()
        {
            if (!this.IsDirty)
            {
                return;
            }

            if (this.IsDirty && !this.IsGlobeUnitChanged && !this.IsSelectedAssayChanged)
            {
                this.IsDirty = false;
                return;
            }

            // Assay changes without a unit change: deleted assays are removed first, then renamed
            // and recharacterised ones are redrawn.
            if (this.IsSelectedAssayChanged && !this.IsGlobeUnitChanged)
            {
                this.IsSelectedAssayChanged = false;
                this.IsDirty = false;
                List<IValvariaAssay> deletedAssays = new List<IValvariaAssay>();
                this.SelectedAssays.ForEach(delegate(IValvariaAssay assay)
                {if (this.AssayChangeTypeDictionary.ContainsKey(assay.uuid))
                    {
                        // Assays with a pending Sensitivity change are removed from the plot just
                        // like deleted ones.
                        if (this.AssayChangeTypeDictionary[assay.uuid] == VALVARIAAssayChangedType.DeleteAssay || this.AssayChangeTypeDictionary[assay.uuid] == VALVARIAAssayChangedType.Sensitivity)
                        {
                            deletedAssays.Add(assay);
                        }
                    }
                });
                // Each removal redraws the whole graph, so N removed assays give N redraws.
                if (deletedAssays.Count > 0)
                {
                    deletedAssays.ForEach(delegate(IValvariaAssay assay)
                    {this.RemoveDataSeriesForAssay(assay);
                        this.SelectedAssays.Remove(assay);
                    });
                }

                List<IValvariaAssay> renamedAssays = new List<IValvariaAssay>();
                // Renamed and recharacterised assays are collected only after the removals, so an
                // assay already dropped is not redrawn.
                this.SelectedAssays.ForEach(delegate(IValvariaAssay assay)
                {if (this.AssayChangeTypeDictionary.ContainsKey(assay.uuid) && this.AssayChangeTypeDictionary[assay.uuid] == VALVARIAAssayChangedType.Rename)
                    {
                        renamedAssays.Add(assay);
                    }
                });
                if (renamedAssays.Count > 0)
                {
                    renamedAssays.ForEach(delegate(IValvariaAssay assay)
                    {this.RenameDataSeriesForAssay(assay);
                    });
                }

                List<IValvariaAssay> CharacterizedAssays = new List<IValvariaAssay>();
                this.SelectedAssays.ForEach(delegate(IValvariaAssay assay)
                {if (this.AssayChangeTypeDictionary.ContainsKey(assay.uuid) && this.AssayChangeTypeDictionary[assay.uuid] == VALVARIAAssayChangedType.Characterize)
                    {
                        CharacterizedAssays.Add(assay);
                    }
                });
                if (CharacterizedAssays.Count > 0)
                {
                    CharacterizedAssays.ForEach(delegate(IValvariaAssay assay)
                    {this.UpdateDataSeriesForAssay(assay);
                    });
                }

                this.AssayChangeTypeDictionary.Clear();
            }
            else if (this.IsSelectedAssayChanged && this.IsGlobeUnitChanged)
            {
                // With a unit change as well, the single unit refresh afterwards redraws
                // everything, so renames and recharacterisations need no separate pass.
                this.IsSelectedAssayChanged = false;
                this.IsGlobeUnitChanged = false;
                this.IsDirty = false;
                List<IValvariaAssay> deletedAssays = new List<IValvariaAssay>();
                this.SelectedAssays.ForEach(delegate(IValvariaAssay assay)
                {if (this.AssayChangeTypeDictionary.ContainsKey(assay.uuid))
                    {
                        if (this.AssayChangeTypeDictionary[assay.uuid] == VALVARIAAssayChangedType.DeleteAssay || this.AssayChangeTypeDictionary[assay.uuid] == VALVARIAAssayChangedType.Sensitivity)
                        {
                            deletedAssays.Add(assay);
                        }
                    }
                });
                if (deletedAssays.Count > 0)
                {
                    deletedAssays.ForEach(delegate(IValvariaAssay assay)
                    {this.RemoveDataSeriesForAssay(assay);
                        this.SelectedAssays.Remove(assay);
                    });
                }

                this.RefreshDataSeriesForGlobeTemperatureUnitChange();
                this.AssayChangeTypeDictionary.Clear();
            }

            // Reached with IsGlobeUnitChanged still true only when no assay change was pending,
            // because both earlier branches clear or already lacked that flag.
            if (!this.IsSelectedAssayChanged && this.IsGlobeUnitChanged)
            {
                this.IsGlobeUnitChanged = false;
                this.IsDirty = false;

                this.RefreshDataSeriesForGlobeTemperatureUnitChange();
                this.AssayChangeTypeDictionary.Clear();
            }
        }

        /// <summary>
        /// refresh the screen when property is customized
        /// </summary>
        /// <param name="args"></param>
        protected override void VALVARIAPropertyCustomizationEventHandler(VALVARIAPropertyCustomizationEventArgs args)
        {
            // Only a customisation of the property currently plotted marks this screen out of
            // date.
            if (this.SelectedProperty != null && args.PropertyName != null && this.SelectedProperty.Property == args.PropertyName)
            {
                OutOfDateThisScreen();
            }
        }

        /// <summary>
        /// Replaces every series and annotation with a single orange message placed at 5% across
        /// and half-way down the plot area. The message stays until the next DrawGraph clears the
        /// annotations.
        /// </summary>
        private void OutOfDateThisScreen()
        {
            if (this.plotgraph == null)
            {
                return;
            }

            IGraphTextAnnotation anno = new GraphTextAnnotation(this.plotgraph);
            PlotTextBox abox = new PlotTextBox();
            abox.annotation = anno;
            anno.FontFamily = new System.Windows.Media.FontFamily("Times New Roman");
            anno.PointSize = 20;
            anno.Text = VALVARIAPlotResource.Text_PropertyUpdatedOrRemoved;
            anno.Colour = Colors.DarkOrange;
            anno.Content.AddChild(abox, new Point(0, 0));
            anno.Content.RenderTransform = abox.RT;
            anno.Content.RenderTransformOrigin = new Point(0, 0);
            anno.ZOrder = AnnotationZOrder.Background;
            anno.Visible = true;
            anno.SetPosition(new Point(0.05, 0.5), AnnotationRelativeTo.PlotArea);

            this.plotgraph.AnnotationCollection.Clear();
            this.plotgraph.DataSeriesCollection.Clear();
            this.plotgraph.AnnotationCollection.Add(anno);
            this.PlotRefresh();
        }

        /// <summary>
        /// Serialises the plot as XML: a Plot element with Type and Version attributes, an Assays
        /// element with one Assay Id per selected assay, and a Properties element holding one
        /// Property whose attributes are named after PlotProperty fields. Restore reads this back,
        /// using the presence of Version to choose the attribute-per-field format.
        /// </summary>
        public override string SID
        {
            get
            {
                VALVARIAXmlDataHelper xmlhelper = new VALVARIAXmlDataHelper();
                XmlElement parent = xmlhelper.CreateElement("Plot");
                parent.SetAttribute("Type", "VALVARIACutPropertyPlotViewModel");
                parent.SetAttribute("Version", "8.9");
                XmlElement assaysroot = xmlhelper.CreateElement("Assays");
                foreach (IValvariaAssay aassay in this.SelectedAssays)
                {
                    XmlElement assay = xmlhelper.CreateElement("Assay");
                    assay.SetAttribute("Id", aassay.uuid.ToString());
                    assaysroot.AppendChild(assay);
                }

                parent.AppendChild(assaysroot);
                XmlElement root = xmlhelper.CreateElement("Properties");
                // Attribute names must match PlotProperty field names exactly, because Restore
                // sets fields by reflection from these names.
                XmlElement proprety = xmlhelper.CreateElement("Property");
                proprety.SetAttribute("DimensionName", this.SelectedProperty.DimensionName);
                proprety.SetAttribute("Group", this.SelectedProperty.Group);
                proprety.SetAttribute("Method", this.SelectedProperty.Method);
                proprety.SetAttribute("ParaName", this.SelectedProperty.ParaName);
                proprety.SetAttribute("ParaUnitValue", this.SelectedProperty.ParaUnitValue);
                proprety.SetAttribute("ParaValue", this.SelectedProperty.ParaValue);
                proprety.SetAttribute("Property", this.SelectedProperty.Property);
                proprety.SetAttribute("Unit", this.SelectedProperty.Unit);
                root.AppendChild(proprety);
                parent.AppendChild(root);
                return parent.OuterXml;
            }
        }

        /// <summary>
        /// Reads a flat token list in which each "Property" token is followed by up to eight values
        /// assigned, in memberlist order, to PlotProperty fields by reflection. For ["Property",
        /// "d", "g", "m", "pn", "pu", "pv", "p", "u"], DimensionName becomes "d" and Unit becomes
        /// "u". Tokens outside a group are skipped; a list that ends early leaves the remaining
        /// fields unset.
        /// </summary>
        public object ParseDataFromString(List<string> strdata)
        {
            List<PlotProperty> retobj = new List<PlotProperty>();
            List<string> memberlist = new List<string>() { "DimensionName", "Group", "Method", "ParaName", "ParaUnitValue", "ParaValue", "Property", "Unit" };
            int i = 0;
            while (i < strdata.Count)
            {
                if (string.Equals("Property", strdata[i]))
                {
                    PlotProperty prop = new PlotProperty();
                    Type ptype = prop.GetType();
                    retobj.Add(prop);
                    // The eight values are consumed positionally, so a value that happens to equal
                    // "Property" is stored as a value rather than starting a new property.
                    for (int j = 0; j < memberlist.Count; j++)
                    {
                        i++;
                        if (i >= strdata.Count)
                        {
                            break;
                        }

                        ptype.GetField(memberlist[j]).SetValue(prop, strdata[i]);
                    }

                    // Steps past the last value so the scan resumes at the next token.
                    i++;
                }
                else
                {
                    i++;
                }

                continue;
            }

            return retobj;
        }

        /// <summary>
        /// Parses sid[0] as the XML written by SID and stores the assay ids and properties in
        /// InitGraphParameters; it does not draw, and InitPlotGraph uses them later. An empty array
        /// leaves the parameters untouched.
        /// </summary>
        public override void Restore(string[] sid)
        {
            List<Guid> ids = new List<Guid>();
            if (sid.Count() > 0)
            {
                IValvariaDocument document = this._container.Resolve<IValvariaDocument>();
                string xml = sid[0];
                VALVARIAXmlDataHelper helper = new VALVARIAXmlDataHelper();
                XmlElement plotdata = helper.ParseElement(xml);
                if (plotdata != null && plotdata.HasChildNodes)
                {
                    foreach (XmlNode subnode in plotdata.ChildNodes)
                    {
                        if (string.Equals(subnode.Name, "Assays"))
                        {
                            foreach (XmlNode assaynode in subnode.ChildNodes)
                            {
                                Guid guid;
                                // Assay nodes whose Id is not a valid Guid are skipped; only the
                                // first Assays element is read, because of the break below.
                                if (string.Equals(assaynode.Name, "Assay") && Guid.TryParse(helper.GetAttributesValue(assaynode, "Id"), out guid))
                                {
                                    ids.Add(guid);
                                }
                            }

                            break;
                        }
                    }

                    List<PlotProperty> plist = new List<PlotProperty>();
                    List<string> strlist = new List<string>();
                    strlist.Add("DimensionName");
                    strlist.Add("Group");
                    strlist.Add("Method");
                    strlist.Add("ParaName");
                    strlist.Add("ParaUnitValue");
                    strlist.Add("ParaValue");
                    strlist.Add("Property");
                    strlist.Add("Unit");
                    XmlNode proproot = helper.GetSubNodeByName(plotdata, "Properties");
                    if (proproot != null)
                    {
                        // Without a Version attribute, the properties use the name/value form:
                        // every child node sets one field, named by its PropertyName, on a single
                        // PlotProperty.
                        if (string.IsNullOrEmpty(helper.GetAttributesValue(plotdata, "Version")))
                        {
                            PlotProperty pprop = new PlotProperty();
                            plist.Add(pprop);
                            foreach (XmlNode subnode in proproot)
                            {
                                Type ptype = pprop.GetType();
                                string name = helper.GetAttributesValue(subnode, "PropertyName");
                                string value = helper.GetAttributesValue(subnode, "PropertyValue");
                                // PropertyName must be a PlotProperty field name for GetField to
                                // find it.
                                ptype.GetField(name).SetValue(pprop, value);
                            }
                        }
                        else
                        {
                            // With a Version attribute, each child node becomes its own
                            // PlotProperty and every attribute on it is written to the field of
                            // the same name.
                            foreach (XmlNode propnode in proproot)
                            {
                                PlotProperty pprop = new PlotProperty();
                                Type ptype = pprop.GetType();
                                plist.Add(pprop);
                                foreach (XmlAttribute att in propnode.Attributes)
                                {
                                    string name = att.Name;
                                    string value = att.Value;
                                    ptype.GetField(name).SetValue(pprop, value);
                                }
                            }
                        }
                    }

                    // Stored even when no assays or properties were found, so InitGraph then falls
                    // back to an empty selection and the default property.
                    this.InitGraphParameters.AssayUuidList = ids;
                    this.InitGraphParameters.Proplist = plist;
                }

                return;
            }
        }

        /// <summary>
        /// InitGraph must run before DrawGraph, because it fills SelectedAssays and
        /// SelectedProperty from the restored parameters.
        /// </summary>
        public override void InitPlotGraph()
        {
            base.InitPlotGraph();
            this.InitGraph(this.InitGraphParameters.AssayUuidList, this.InitGraphParameters.Proplist);
            this.DrawGraph();
        }

        public override void RunCommand(string commandname, object args)
        {
            // Only the Initialize and GetDataSeriesCollection branches use this cast;
            // SetPlotSetting reads args as a JSON string instead.
            VALVARIACommandGeneralResult commandresult = args as VALVARIACommandGeneralResult;
            if (commandname == "Initialize")
            {
                // Parameter is expected to hold the assay id list and Result the property list;
                // the graph is initialised but not redrawn here.
                this.InitGraphParameters.AssayUuidList = commandresult.Parameter as List<Guid>;
                this.InitGraphParameters.Proplist = commandresult.Result as List<PlotProperty>;
                this.InitGraph(this.InitGraphParameters.AssayUuidList, this.InitGraphParameters.Proplist);
            }
            else if (commandname == "GetDataSeriesCollection")
            {
                // Exports every series with its label, visibility, axis titles and points; any X
                // or Y not boxed as a double becomes null in the exported point.
                PlotData data = new PlotData();
                data.PlotType = this.plottype.ToString();
                DataSeriesCollection datacollection = this.plotgraph.DataSeriesCollection as DataSeriesCollection;
                for (int j = 0; j < datacollection.Count; j++)
                {
                    PlotLine ad = new PlotLine();
                    ad.Label = datacollection[j].Label;
                    ad.Visible = datacollection[j].Visible;
                    ad.XaxisName = this.plotgraph.Axes.GetAxis(PlotAxisID.PrimaryX).Title;
                    ad.YaxisName = this.plotgraph.Axes.GetAxis(PlotAxisID.PrimaryY).Title;
                    for (int k = 0; k < datacollection[j].DataSource.Count; k++)
                    {
                        double? x = datacollection[j].DataSource[k].X as double?;
                        double? y = datacollection[j].DataSource[k].Y as double?;
                        ad.Points.Add(new PlotPoint() { X = x, Y = y, NewSegment = datacollection[j].DataSource[k].NewSegment });
                    }

                    data.PlotLineSeries.Add(ad);
                }

                commandresult.Result = data;
            }
            else if (commandname == "SetPlotSetting")
            {
                // Only a Cut object in the JSON is applied; it is stored as parsed, without the
                // unit conversion that SetDefineCutDefaultUnit performs.
                string json = args as string;
                if (!string.IsNullOrEmpty(json))
                {
                    System.Json.JsonValue root = System.Json.JsonValue.Parse(json);
                    System.Json.JsonObject rootobj = root as System.Json.JsonObject;
                    if (rootobj.ContainsKey("Cut"))
                    {
                        System.Json.JsonObject cutobj = rootobj["Cut"] as System.Json.JsonObject;
                        PlotCut cut = new PlotCut();
                        PlotCutJsonTool.ParseJsonObject(cutobj, cut);
                        this.UpdateDefineCut(cut);
                    }
                }

                // Redraws with the current selection, even when the JSON was empty or had no Cut.
                this.UpdateSelectedAssays(this.SelectedAssays);
            }
        }
    }
}
