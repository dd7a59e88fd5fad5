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
    /// The PNA plot: for each selected assay, the aromatics, naphthenes and paraffins contents of
    /// the whole crude against temperature, by volume or by weight in the chosen unit, with the
    /// measured contents of the assay's raw cuts at their mid temperatures as input data.
    /// </summary>
    public class AFAMPNAPlotViewModel : VALVARIAAssayPlotViewModel
    {
        private MCPNA_VMDataHelper PNAHelper = new MCPNA_VMDataHelper();
        private List<string> _BasisStrList = PlotPredefinedValues.ClonePredefinedBasisList();
        private string _SelectedBasisItem = VALVARIAPlotResource.BasisStrList_Volume;
        private List<string> _YUnits = MCPNA_UIDataHelper.UnitList.ToList();
        private string _SelectedYUnit = "%";

        #region Construction
        public AFAMPNAPlotViewModel(IUnityContainer container, IEventAggregator eventAggregator)
            : base(container, eventAggregator)
        {
            Type = "AFAMPNAPlotViewModel";
            plottype = PlotType.PNAPlot;
            InitBasicGraph(VALVARIAPlotResource.PNAFullName);
        }
        #endregion

        #region Properties
        public List<string> BasisStrList
        {
            get { return _BasisStrList; }
        }

        public string SelectedBasisItem
        {
            get { return _SelectedBasisItem; }
            set
            {
                _SelectedBasisItem = value;
                OnPropertyChanged("SelectedBasisItem");
            }
        }

        public List<string> YUnits
        {
            get { return _YUnits; }
        }

        public string SelectedYUnit
        {
            get { return _SelectedYUnit; }
            set
            {
                _SelectedYUnit = value;
                OnPropertyChanged("SelectedYUnit");
            }
        }

        /// <summary>
        /// The aromatics, naphthenes and paraffins properties of the selected basis.
        /// </summary>
        private List<string> PNAPropertyList
        {
            get { return string.Equals(SelectedBasisItem, VALVARIAPlotResource.BasisStrList_Weight) ? PNAHelper.WtPropertyList : PNAHelper.VolPropertyList; }
        }
        #endregion

        /// <summary>
        /// Called by the ribbon after the basis or the unit was picked.
        /// </summary>
        public void BasisOrUnitOnChange()
        {
            Redraw();
        }

        #region Drawing
        /// <summary>
        /// A passed PNA property sets the basis and, when it is one of the units offered, the
        /// unit.
        /// </summary>
        protected override void ApplyPassedProperties(List<PlotProperty> Proplist)
        {
            PlotProperty prop = Proplist.FirstOrDefault(p => PNAHelper.IsByVolume(p.Property) != null);
            if (prop != null)
            {
                SelectedBasisItem = PNAHelper.IsByVolume(prop.Property) == true ? VALVARIAPlotResource.BasisStrList_Volume : VALVARIAPlotResource.BasisStrList_Weight;
                if (YUnits.Contains(prop.Unit))
                {
                    SelectedYUnit = prop.Unit;
                }
            }
        }

        /// <summary>
        /// Rebuilds a curve and an input series for each assay and PNA property.
        /// </summary>
        protected override void DrawSeries()
        {
            foreach (IValvariaAssay assay in SelectedAssays)
            {
                foreach (string property in PNAPropertyList)
                {
                    string para = PNAHelper.GetGeneralPropertyNameByVolOrWtProperty(property);
                    // The first assay keeps the predefined colour of each class.
                    if (assay == SelectedAssays.First() && !IsExistColor4Type(assay.uuid, DataSeriesType.curve, para))
                    {
                        UpdateColor4DataSeries(assay.uuid, DataSeriesType.curve, PNAHelper.GetColorByTotalPNAName(para), para);
                    }
                    string label = assay.Name + "-" + para;
                    AddPoints(NewSeries(assay, DataSeriesType.curve, para, label), GetCurvePoints(assay, property));
                    if (IsAssayInputDataVisible(assay))
                    {
                        AddPoints(NewSeries(assay, DataSeriesType.input, para, label + " " + VALVARIAPlotResource.Text_MCPropertyPlot_InputDataString), GetInputPoints(assay, property));
                    }
                }
            }
            plotgraph.Axes.GetAxis(PlotAxisID.Bottom).Title = VALVARIAPlotResource.TemperatureString + " (" + GlobeTemperatureUnit.Name + ")";
            plotgraph.Axes.GetAxis(PlotAxisID.Left).Title = SelectedBasisItem + " (" + SelectedYUnit + ")";
        }

        /// <summary>
        /// The engine's curve of the property over the whole crude, temperature against content.
        /// </summary>
        private List<Point> GetCurvePoints(IValvariaAssay assay, string property)
        {
            IValvariaUnitValue tunit = GlobeTemperatureUnit;
            IValvariaPropertiesForCutsTable table = assay.CreatePropertiesForCutsTable("recuttable" + Guid.NewGuid().ToString());
            IValvariaCutDescription cutdesc = table.Cuts.CreateCut();
            ConfigureCutDescription(cutdesc, DefinedCut);
            IValvariaPropertyInstance instance = table.Properties.CreatePropertyInstance(property);
            IValvariaUnitValue unit = instance.UnitDimension.FindValue(SelectedYUnit);
            IValvariaPlot plot = assay.PlotCutProperty(instance, cutdesc);
            if (plot == null || plot.NumberOfPoints <= 0 || unit == null)
            {
                return new List<Point>();
            }
            return GetGuidePoints(plot, tunit, unit);
        }

        /// <summary>
        /// The measured contents of the raw cuts, each at the middle of its cut clamped to the
        /// assay's IBP and FBP.
        /// </summary>
        private List<Point> GetInputPoints(IValvariaAssay assay, string property)
        {
            var points = new List<Point>();
            IValvariaPropertiesForCutsTable rawdata = GetRawData(assay);
            if (rawdata == null)
            {
                return points;
            }
            IValvariaUnitValue tunit = GlobeTemperatureUnit;
            double ibp = assay.InitialBoilingPoint.GetValueInUnits(tunit);
            double fbp = assay.FinalBoilingPoint.GetValueInUnits(tunit);
            foreach (IValvariaCutDescription cutdesc in rawdata.Cuts.Cuts)
            {
                double mid = (Math.Max(ibp, cutdesc.LowerTemperature.GetValueInUnits(tunit)) + Math.Min(fbp, cutdesc.UpperTemperature.GetValueInUnits(tunit))) / 2;
                foreach (KeyValuePair<IValvariaPropertyInstance, IValvariaPropertyValue> kvp in rawdata.ValuesForCut(cutdesc))
                {
                    if (kvp.Value == null || kvp.Value.VType != ValvariaValueType.Valid || kvp.Key.Property.Name != property)
                    {
                        continue;
                    }
                    IValvariaUnitValue unit = kvp.Key.UnitDimension.FindValue(SelectedYUnit);
                    double value = unit == null ? double.NaN : kvp.Value.GetValueInUnits(unit);
                    if (IsPlottable(mid) && IsPlottable(value))
                    {
                        points.Add(new Point(mid, value));
                    }
                }
            }
            return points;
        }
        #endregion

        #region Restore Session
        /// <summary>
        /// The first PNA property of the basis with the unit.
        /// </summary>
        protected override void AppendSessionProperties(VALVARIAXmlDataHelper ns, XmlElement props)
        {
            AppendPropertyNode(ns, props, "Property", PNAPropertyList.First(), "Unit", SelectedYUnit);
        }
        #endregion
    }
}
