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
    /// The property profile re-cut at the cuts of the current PIMS branch's cut crudes: for each
    /// selected assay, the engine's curve of the chosen property against temperature, and the
    /// property of each cut-crudes cut drawn as a line over the cut's temperature range.
    /// </summary>
    public class VALVARIAReCutPropertyProfileViewModel : VALVARIAAssayPlotViewModel
    {
        private List<PlotProperty> Properties = new List<PlotProperty>();
        private List<string> _PropertyNameList = new List<string>();
        private string _PropertyNameSelectedItem;

        #region Construction
        public VALVARIAReCutPropertyProfileViewModel(IUnityContainer container, IEventAggregator eventAggregator)
            : base(container, eventAggregator)
        {
            Type = "VALVARIAReCutPropertyProfileViewModel";
            plottype = PlotType.ReCutPropertyProfile;
            InitBasicGraph(VALVARIAPlotResource.ReCutPropertyProfileFullName);
        }
        #endregion

        #region Properties
        public List<string> PropertyNameList
        {
            get { return _PropertyNameList; }
            set
            {
                _PropertyNameList = value;
                OnPropertyChanged("PropertyNameList");
            }
        }

        public string PropertyNameSelectedItem
        {
            get { return _PropertyNameSelectedItem; }
            set
            {
                _PropertyNameSelectedItem = value;
                OnPropertyChanged("PropertyNameSelectedItem");
            }
        }

        private PlotProperty SelectedProperty
        {
            get { return Properties.FirstOrDefault(p => p.Property == PropertyNameSelectedItem) ?? new PlotProperty() { Property = PropertyNameSelectedItem }; }
        }
        #endregion

        /// <summary>
        /// Called by the ribbon after another property was picked.
        /// </summary>
        public void UpdateSelectedProperty()
        {
            Redraw();
        }

        #region Drawing
        /// <summary>
        /// Draws, then marks the graph drawn.
        /// </summary>
        public override void InitGraph(List<Guid> AssayUuidList, List<PlotProperty> Proplist)
        {
            base.InitGraph(AssayUuidList, Proplist);
            // The graph is drawn now, so the screen's first render does not draw it again.
            InitGraphParameters.IsDirty = true;
        }

        /// <summary>
        /// Offers the passed properties, or every property of the filter when none was passed,
        /// and selects the first unless the selected one is among them.
        /// </summary>
        protected override void ApplyPassedProperties(List<PlotProperty> Proplist)
        {
            Properties = Proplist.Where(p => !string.IsNullOrEmpty(p.Property)).ToList();
            if (Properties.Count == 0)
            {
                Properties = VALVARIAPropertyFilter.GetCorrectProperties(GetPropertyDisplaySource()).SelectMany(kvp => kvp.Value)
                    .Distinct().Select(name => new PlotProperty() { Property = name }).ToList();
            }
            PropertyNameList = Properties.Select(p => p.Property).Distinct().ToList();
            if (!PropertyNameList.Contains(PropertyNameSelectedItem))
            {
                PropertyNameSelectedItem = PropertyNameList.FirstOrDefault();
            }
        }

        /// <summary>
        /// Rebuilds a curve and a re-cut series for each assay.
        /// </summary>
        protected override void DrawSeries()
        {
            PlotProperty prop = SelectedProperty;
            IValvariaUnitValue unit = GetPropertyUnit(prop, prop.Unit);
            foreach (IValvariaAssay assay in SelectedAssays)
            {
                AddPoints(NewSeries(assay, DataSeriesType.curve, prop.Property, assay.Name), GetCurvePoints(assay, prop, unit));
                IDataSeries cuts = NewSeries(assay, DataSeriesType.input, prop.Property, assay.Name + " - " + VALVARIAPlotResource.ReCutPropertyProfileFullName);
                cuts.LineStyle = LineStyle.Solid;
                AddBars(cuts, GetReCutLines(assay, prop, unit));
            }
            plotgraph.Axes.GetAxis(PlotAxisID.Bottom).Title = VALVARIAPlotResource.TemperatureString + " (" + GlobeTemperatureUnit.Name + ")";
            plotgraph.Axes.GetAxis(PlotAxisID.Left).Title = string.IsNullOrEmpty(prop.Unit) ? prop.Property : prop.Property + " (" + prop.Unit + ")";
        }

        /// <summary>
        /// Nothing is drawn until a property is selected.
        /// </summary>
        protected override bool CanDraw
        {
            get { return !string.IsNullOrEmpty(PropertyNameSelectedItem); }
        }

        /// <summary>
        /// A re-cut series needs one line; no switch hides it.
        /// </summary>
        protected override bool IsInputSeriesHidden(SeriesTagObject tag, IDataSeries ds)
        {
            return ds.DataSource.Count < 2;
        }

        /// <summary>
        /// The engine's curve of the property over the whole crude.
        /// </summary>
        private List<Point> GetCurvePoints(IValvariaAssay assay, PlotProperty prop, IValvariaUnitValue unit)
        {
            IValvariaUnitValue tunit = GlobeTemperatureUnit;
            IValvariaPropertiesForCutsTable table = assay.CreatePropertiesForCutsTable("recuttable" + Guid.NewGuid().ToString());
            IValvariaCutDescription cutdesc = table.Cuts.CreateCut();
            ConfigureCutDescription(cutdesc, DefinedCut);
            IValvariaPlot plot = assay.PlotCutProperty(CreatePropInstance(table, prop), cutdesc);
            if (plot == null || plot.NumberOfPoints <= 0)
            {
                return new List<Point>();
            }
            return GetGuidePoints(plot, tunit, unit);
        }

        /// <summary>
        /// (lower, upper, value) of each cut-crudes cut: the assay is recut at the cuts' ranges,
        /// read in the cut crudes' temperature unit and clamped to the assay's IBP and FBP.
        /// </summary>
        private List<Tuple<double, double, double>> GetReCutLines(IValvariaAssay assay, PlotProperty prop, IValvariaUnitValue unit)
        {
            var lines = new List<Tuple<double, double, double>>();
            IValvariaOptions options = Container.Resolve<IValvariaOptions>();
            IValvariaPlotsForRecut plotsForRecut = VALVARIAUtility.FindCutCrudesViewModel(Container, options.CurrentPimsBranch) as IValvariaPlotsForRecut;
            if (plotsForRecut == null)
            {
                return lines;
            }
            IValvariaUnitValue tunit = GlobeTemperatureUnit;
            string cutunitname = plotsForRecut.GetCutTemperatureUnit();
            IValvariaUnitValue cutunit = string.IsNullOrEmpty(cutunitname) ? tunit : Container.Resolve<IValvariaUnitTable>().FindDimension("Temperature").FindValue(cutunitname);
            double ibp = assay.InitialBoilingPoint.GetValueInUnits(tunit);
            double fbp = assay.FinalBoilingPoint.GetValueInUnits(tunit);

            IValvariaPropertiesForCutsTable table = assay.CreatePropertiesForCutsTable("recuttable" + Guid.NewGuid().ToString());
            foreach (string tag in plotsForRecut.GetAvailableCutTagList() ?? new List<string>())
            {
                List<string> range = plotsForRecut.FindCutTemperatureRangeByTag(tag);
                double lower, upper;
                if (range == null || range.Count < 4 || !double.TryParse(range[2], out lower) || !double.TryParse(range[3], out upper))
                {
                    continue;
                }
                IValvariaCutDescription cutdesc = table.Cuts.CreateCut();
                cutdesc.Name = tag;
                cutdesc.LowerTemperature.SetValueInUnits(Math.Max(ibp, tunit.ConvertSIToThis(cutunit.ConvertToSI(lower))), tunit);
                cutdesc.UpperTemperature.SetValueInUnits(Math.Min(fbp, tunit.ConvertSIToThis(cutunit.ConvertToSI(upper))), tunit);
            }
            CreatePropInstance(table, prop);
            assay.ReCut(table);
            foreach (IValvariaCutDescription cutdesc in table.Cuts.Cuts)
            {
                foreach (KeyValuePair<IValvariaPropertyInstance, IValvariaPropertyValue> kvp in table.ValuesForCut(cutdesc))
                {
                    if (kvp.Value == null || kvp.Value.VType != ValvariaValueType.Valid || kvp.Key.Property.Name != prop.Property)
                    {
                        continue;
                    }
                    double value = unit == null ? kvp.Value.ValueInCurrentUnits : kvp.Value.GetValueInUnits(unit);
                    double lower = cutdesc.LowerTemperature.GetValueInUnits(tunit);
                    double upper = cutdesc.UpperTemperature.GetValueInUnits(tunit);
                    if (IsPlottable(value) && upper > lower)
                    {
                        lines.Add(Tuple.Create(lower, upper, value));
                    }
                }
            }
            return lines;
        }
        #endregion

        #region Restore Session
        /// <summary>
        /// Every field of the offered properties, the selected one first.
        /// </summary>
        protected override void AppendSessionProperties(VALVARIAXmlDataHelper ns, XmlElement props)
        {
            foreach (PlotProperty prop in new[] { SelectedProperty }.Concat(Properties.Where(p => p.Property != PropertyNameSelectedItem)))
            {
                AppendPlotPropertyNode(ns, props, prop);
            }
        }
        #endregion
    }
}
