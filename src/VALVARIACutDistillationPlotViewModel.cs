/*
 * Plots distillation curves for the predefined temperature cuts of each selected assay. DrawSeries
 * loops over every assay and cut. For each pair it builds a curve by asking the assay for the
 * distillation temperature at 31 fixed percentages. When the assay's input data is visible, it
 * also collects the measured points of the raw cuts whose bounds match the plot cut. The basis
 * picks the property name (volume or mass) and DistillationType sets the method, so these two
 * choices decide which values are computed, which raw values are kept and what is saved with the
 * session. Changing the basis, the method or the flip raises a notification and calls Redraw;
 * AddPoints and SetAxisTitle both read IsFlipCoordinates, so points and titles stay consistent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Xml;
using BelneLia.TorroRex.Infrastructure;
using BelneLia.TorroRex.Localization;
using BelneLia.TorroRex.UI.Infrastructure;
using BelneLia.TorroRex.Utility;
using BelneLia.Visualisation.Controls.Plot;
using Microsoft.Practices.Composite.Events;
using Unity;

namespace BelneLia.TorroRex.PlotScreen
{
    /// <summary>
    /// Distillation curves of the predefined cuts of the selected assays: for each assay and cut,
    /// the temperature at which each percentage of the cut has distilled, by the chosen
    /// distillation type and basis, with the cut's measured distillation points as input data.
    /// </summary>
    public class VALVARIACutDistillationPlotViewModel : VALVARIAAssayPlotViewModel
    {
        /// <summary>
        /// These two names are used to create property instances, to recognise passed properties
        /// and to filter raw values by Property.Name, so each must match the engine's property name
        /// exactly.
        /// </summary>
        private readonly string VolDistillationProperty = "Distillation Vol @ X Pct";
        private readonly string MassDistillationProperty = "Distillation Mass @ X Pct";

        /// <summary>
        /// The percentages distilled at which the temperatures are evaluated, as in the cut
        /// quality plot.
        /// </summary>
        private double[] YieldPoints31 = new double[] { 0, 1, 2, 3.5, 5, 7.5, 10, 12.5, 15, 17.5, 20, 25, 30, 35, 40, 45, 50, 55, 60, 65, 70, 75, 80, 85, 90, 92.5, 95, 96.5, 98, 99, 100 };

        /// <summary>
        /// DrawSeries iterates this list in order, giving one curve series, and possibly one input
        /// series, per cut for each assay.
        /// </summary>
        private List<PlotCut> _CutsList = PlotPredefinedValues.ClonePredefinedCutsList();
        private List<string> _DistillationTypeList = PlotPredefinedValues.ClonePredefinedDistillationType();
        /// <summary>
        /// The default method; ApplyPassedProperties replaces it only with a value that
        /// DistillationTypeList contains.
        /// </summary>
        private string _DistillationType = "TBP";
        private List<string> _BasisStrList = PlotPredefinedValues.ClonePredefinedBasisList();
        /// <summary>
        /// Volume is the default; IsByWt treats any value other than the weight string as volume.
        /// </summary>
        private string _SelectedBasisItem = VALVARIAPlotResource.BasisStrList_Volume;
        private bool _IsFlipCoordinates = false;

        #region Construction
        public VALVARIACutDistillationPlotViewModel(IUnityContainer container, IEventAggregator eventAggregator)
            : base(container, eventAggregator)
        {
            Type = "VALVARIACutDistillationPlotViewModel";
            plottype = PlotType.CutDistillationPlot;
            InitBasicGraph(VALVARIAPlotResource.CutDistillationFullName);
        }
        #endregion

        #region Properties
        public List<string> DistillationTypeList
        {
            get { return _DistillationTypeList; }
        }

        /// <summary>
        /// TBP, D86, D2887 or D1160, the method of the distillation property instances.
        /// </summary>
        public string DistillationType
        {
            get { return _DistillationType; }
            set
            {
                // Returning early on an unchanged value avoids a needless notification and a full
                // redraw.
                if (string.Equals(_DistillationType, value))
                {
                    return;
                }
                _DistillationType = value;
                OnPropertyChanged("DistillationType");
                // The redraw comes after the notification, so the plot is rebuilt with the new
                // method.
                Redraw();
            }
        }

        public List<string> BasisStrList
        {
            get { return _BasisStrList; }
        }

        public string SelectedBasisItem
        {
            get { return _SelectedBasisItem; }
            set
            {
                if (string.Equals(_SelectedBasisItem, value))
                {
                    return;
                }
                _SelectedBasisItem = value;
                OnPropertyChanged("SelectedBasisItem");
                Redraw();
            }
        }

        /// <summary>
        /// False puts the percent distilled on the X axis and the temperature on the Y axis; true
        /// swaps them.
        /// </summary>
        public bool IsFlipCoordinates
        {
            get { return _IsFlipCoordinates; }
            set
            {
                // The same early return as the other setters, so assigning the current value does
                // not redraw.
                if (_IsFlipCoordinates == value)
                {
                    return;
                }
                _IsFlipCoordinates = value;
                OnPropertyChanged("IsFlipCoordinates");
                Redraw();
            }
        }

        /// <summary>
        /// Only an exact match with the weight string selects mass; any other selection, null
        /// included, falls back to the volume property.
        /// </summary>
        private bool IsByWt
        {
            get { return string.Equals(SelectedBasisItem, VALVARIAPlotResource.BasisStrList_Weight); }
        }

        private string DistillationProperty
        {
            get { return IsByWt ? MassDistillationProperty : VolDistillationProperty; }
        }
        #endregion

        #region Drawing
        /// <summary>
        /// Adopts the distillation property and method of the first passed property, when it is
        /// one.
        /// </summary>
        protected override void ApplyPassedProperties(List<PlotProperty> Proplist)
        {
            // Only the first property with either distillation name counts; if there is none, the
            // current basis and method stay as they are.
            PlotProperty prop = Proplist.FirstOrDefault(p => p.Property == VolDistillationProperty || p.Property == MassDistillationProperty);
            if (prop != null)
            {
                // This assignment goes through the setter, so a changed basis redraws here, and a
                // changed method redraws again below.
                SelectedBasisItem = prop.Property == MassDistillationProperty ? VALVARIAPlotResource.BasisStrList_Weight : VALVARIAPlotResource.BasisStrList_Volume;
                // A method the list does not contain, such as an empty one, leaves the current
                // DistillationType in place.
                if (DistillationTypeList.Contains(prop.Method))
                {
                    DistillationType = prop.Method;
                }
            }
        }

        /// <summary>
        /// Rebuilds every series: one curve and one input series per assay and cut.
        /// </summary>
        protected override void DrawSeries()
        {
            foreach (IValvariaAssay assay in SelectedAssays)
            {
                foreach (PlotCut cut in _CutsList)
                {
                    // The curve and input series of a cut share this parameter string, and their
                    // labels differ only by the input suffix.
                    string para = CompositeCutString(cut);
                    string label = assay.Name + "-" + compositeDataSeriesLable(cut);
                    AddPoints(NewSeries(assay, DataSeriesType.curve, para, label), GetCurvePoints(assay, cut));
                    if (IsAssayInputDataVisible(assay))
                    {
                        AddPoints(NewSeries(assay, DataSeriesType.input, para, label + " " + VALVARIAPlotResource.Text_MCPropertyPlot_InputDataString), GetInputPoints(assay, cut));
                    }
                }
            }
            // Titles are set after the series so that they reflect the basis, method and flip used
            // for this drawing.
            SetAxisTitle();
        }

        /// <summary>
        /// Points are (percent distilled, temperature in the case unit), swapped when flipped.
        /// </summary>
        protected override void AddPoints(IDataSeries ds, List<Point> points)
        {
            IPlotDataStore store = ds.DataSource as IPlotDataStore;
            // Raw input values can come in any order, so points are sorted by percent distilled
            // before any swap; this keeps each series running along the yield direction.
            foreach (Point p in points.OrderBy(p => p.X))
            {
                if (IsFlipCoordinates)
                {
                    // When flipped, the temperature goes to X and the percent to Y, which matches
                    // the titles set in SetAxisTitle.
                    store.AddPoint(p.Y, p.X, string.Empty, false);
                }
                else
                {
                    store.AddPoint(p.X, p.Y, string.Empty, false);
                }
            }
        }

        /// <summary>
        /// The engine's temperature at each yield point of the cut.
        /// </summary>
        private List<Point> GetCurvePoints(IValvariaAssay assay, PlotCut cut)
        {
            var points = new List<Point>();
            IValvariaUnitTable unitTable = Container.Resolve<IValvariaUnitTable>();
            IValvariaUnitValue tunit = GlobeTemperatureUnit;
            // Every call creates a fresh table with a GUID in its name, so tables for different
            // cuts and redraws get distinct names.
            IValvariaPropertiesForCutsTable table = assay.CreatePropertiesForCutsTable("recuttable" + Guid.NewGuid().ToString());
            IValvariaCutDescription cutdesc = table.Cuts.CreateCut();
            SetCutDescription(cutdesc, cut);
            // One new property instance per yield point, because the percentage is carried in the
            // instance's parameter rather than passed to CutProperty.
            foreach (double yield in YieldPoints31)
            {
                IValvariaPropertyInstance instance = table.Properties.CreatePropertyInstance(DistillationProperty);
                instance.Method = DistillationType;
                // The parameter is set in the "%" unit of the property's own dimension, so a yield
                // of 12.5 means 12.5 percent distilled.
                instance.Parameter.SetValueInUnits(yield, unitTable.FindDimension(instance.Property.ParameterUnitDimensionName).FindValue("%"));
                IValvariaPropertyValue value = assay.CutProperty(instance, cutdesc);
                // Null, non-Valid and unplottable results are dropped, so a curve can have fewer
                // than 31 points; the gaps are left as they are, not filled.
                if (value != null && value.VType == ValvariaValueType.Valid && IsPlottable(value.GetValueInUnits(tunit)))
                {
                    points.Add(new Point(yield, value.GetValueInUnits(tunit)));
                }
            }
            return points;
        }

        /// <summary>
        /// The measured distillation points of the raw cut matching the plot cut, for the current
        /// property and method.
        /// </summary>
        private List<Point> GetInputPoints(IValvariaAssay assay, PlotCut cut)
        {
            var points = new List<Point>();
            // Without raw data the list stays empty, and DrawSeries still adds an input series
            // that has no points.
            IValvariaPropertiesForCutsTable rawdata = GetRawData(assay);
            if (rawdata == null)
            {
                return points;
            }
            IValvariaUnitTable unitTable = Container.Resolve<IValvariaUnitTable>();
            IValvariaUnitValue tunit = GlobeTemperatureUnit;
            // Every raw cut that IsCutEqual accepts contributes points, so duplicate matching cuts
            // add all of their values.
            foreach (IValvariaCutDescription cutdesc in rawdata.Cuts.Cuts.Where(c => IsCutEqual(assay, c, cut)))
            {
                foreach (KeyValuePair<IValvariaPropertyInstance, IValvariaPropertyValue> kvp in rawdata.ValuesForCut(cutdesc))
                {
                    // A value is kept only if it is Valid and belongs to the current distillation
                    // property; an empty method is accepted under any DistillationType.
                    if (kvp.Value == null || kvp.Value.VType != ValvariaValueType.Valid || kvp.Key.Property.Name != DistillationProperty
                        || (!string.IsNullOrEmpty(kvp.Key.Method) && kvp.Key.Method != DistillationType))
                    {
                        continue;
                    }
                    // The percentage is read back in "%" so that it lines up with the yield axis
                    // of the curve.
                    double yield = kvp.Key.Parameter.GetValueInUnits(unitTable.FindDimension(kvp.Key.Property.ParameterUnitDimensionName).FindValue("%"));
                    double temp = kvp.Value.GetValueInUnits(tunit);
                    if (IsPlottable(temp) && IsPlottable(yield))
                    {
                        points.Add(new Point(yield, temp));
                    }
                }
            }
            return points;
        }

        /// <summary>
        /// Sets the exact bounds of the plot cut; IBP and FBP map to the predefined values in C.
        /// </summary>
        private void SetCutDescription(IValvariaCutDescription cutdesc, PlotCut cut)
        {
            IValvariaUnitTable unitTable = Container.Resolve<IValvariaUnitTable>();
            IValvariaUnitValue cunit = unitTable.FindDimension("Temperature").FindValue("C");
            IValvariaUnitValue cutunit = unitTable.FindDimension("Temperature").FindValue(cut.Unit);
            double value;
            // double.TryParse uses the current culture, and bound text that does not parse as a
            // number falls back to the IBP value below.
            if (double.TryParse(cut.LowerTemperature, out value))
            {
                cutdesc.LowerTemperature.SetValueInUnits(value, cutunit);
            }
            else
            {
                cutdesc.LowerTemperature.SetValueInUnits(VALVARIAPreDefineValue.IBP, cunit);
            }
            if (double.TryParse(cut.UpperTemperature, out value))
            {
                cutdesc.UpperTemperature.SetValueInUnits(value, cutunit);
            }
            else
            {
                cutdesc.UpperTemperature.SetValueInUnits(VALVARIAPreDefineValue.FBP, cunit);
            }
        }

        /// <summary>
        /// Both bounds, clamped to the assay's IBP and FBP, must agree within TenTimesTOL in the
        /// case temperature unit.
        /// </summary>
        private bool IsCutEqual(IValvariaAssay assay, IValvariaCutDescription cutdesc, PlotCut cut)
        {
            IValvariaUnitValue tunit = GlobeTemperatureUnit;
            IValvariaUnitValue cutunit = Container.Resolve<IValvariaUnitTable>().FindDimension("Temperature").FindValue(cut.Unit);
            double ibp = assay.InitialBoilingPoint.GetValueInUnits(tunit);
            double fbp = assay.FinalBoilingPoint.GetValueInUnits(tunit);
            double value;
            // Both sides are clamped to the assay's boiling range in the case unit. For example,
            // with IBP 30 and FBP 600, a plot cut of 0 to 150 becomes 30 to 150. A raw cut stored
            // as -50 to 150 then clamps to the same 30 to 150 and matches.
            double lower = double.TryParse(cut.LowerTemperature, out value) ? Math.Max(ibp, tunit.ConvertSIToThis(cutunit.ConvertToSI(value))) : ibp;
            double upper = double.TryParse(cut.UpperTemperature, out value) ? Math.Min(fbp, tunit.ConvertSIToThis(cutunit.ConvertToSI(value))) : fbp;
            // The comparison is strict and uses the case temperature unit, so a difference of
            // exactly TenTimesTOL does not match.
            return Math.Abs(Math.Max(ibp, cutdesc.LowerTemperature.GetValueInUnits(tunit)) - lower) < VALVARIAPreDefineValue.TenTimesTOL
                && Math.Abs(Math.Min(fbp, cutdesc.UpperTemperature.GetValueInUnits(tunit)) - upper) < VALVARIAPreDefineValue.TenTimesTOL;
        }

        private void SetAxisTitle()
        {
            string tunit = GlobeTemperatureUnit.Name;
            // The temperature title carries both the unit name and the method, so it changes
            // whenever DistillationType changes.
            string temperature = VALVARIAPlotResource.TemperatureString + " (" + tunit + ") " + DistillationType;
            string yield = (IsByWt ? VALVARIAPlotResource.BasisStrList_Weight : VALVARIAPlotResource.BasisStrList_Volume) + " %";
            // The bottom axis is X, so swapping the titles here mirrors the swap of coordinates in
            // AddPoints.
            plotgraph.Axes.GetAxis(PlotAxisID.Bottom).Title = IsFlipCoordinates ? temperature : yield;
            plotgraph.Axes.GetAxis(PlotAxisID.Left).Title = IsFlipCoordinates ? yield : temperature;
        }
        #endregion

        #region Restore Session
        /// <summary>
        /// The distillation property with its method.
        /// </summary>
        protected override void AppendSessionProperties(VALVARIAXmlDataHelper ns, XmlElement props)
        {
            // The current basis decides which of the two property names is written, alongside the
            // method, in the same form that ApplyPassedProperties recognises.
            AppendPropertyNode(ns, props, "Property", DistillationProperty, "Method", DistillationType);
        }
        #endregion
    }
}
