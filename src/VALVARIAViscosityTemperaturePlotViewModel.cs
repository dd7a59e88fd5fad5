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
    /// Viscosity against temperature of the selected assays: for each assay, the whole crude is
    /// recut with the chosen viscosity evaluated at temperatures over the predefined range
    /// (widened to the measured temperatures), with the measured viscosities as input data.
    /// </summary>
    public class VALVARIAViscosityTemperaturePlotViewModel : VALVARIAAssayPlotViewModel
    {
        /// <summary>
        /// The temperature range is split into this many equal steps.
        /// </summary>
        private readonly int TemperatureSteps = 25;

        private string _Viscosity;
        private List<string> _ViscosityNameList = new List<string>();
        private string _ViscosityUnit;
        private List<string> _ViscosityUnitNameList = new List<string>();

        #region Construction
        public VALVARIAViscosityTemperaturePlotViewModel(IUnityContainer container, IEventAggregator eventAggregator)
            : base(container, eventAggregator)
        {
            Type = "VALVARIAViscosityTemperaturePlotViewModel";
            plottype = PlotType.ViscosityTemperaturePlot;
            InitBasicGraph(VALVARIAPlotResource.PlotGraphTitleViscosityTemperature);
            // Viscosity spans decades, so the Y axis is logarithmic.
            plotgraph.Axes.GetAxis(PlotAxisID.Left).AxisAnnotator = new LogarithmicAxisAnnotator();
            // As in the cut viscosity plot, the first filtered group holds the viscosities and
            // the first kinematic one is the default.
            ViscosityNameList = VALVARIAPropertyFilter.GetCorrectProperties(GetPropertyDisplaySource()).Select(kvp => kvp.Value).FirstOrDefault();
            string propName = ViscosityNameList.FirstOrDefault(s => s.Contains("Kine")) ?? ViscosityNameList.FirstOrDefault();
            if (!string.IsNullOrEmpty(propName))
            {
                Viscosity = propName;
                ViscosityUnitNameList = GetUnitListByProperty(propName);
                ViscosityUnit = ViscosityUnitNameList.FirstOrDefault();
            }
        }
        #endregion

        #region Properties
        public List<string> ViscosityNameList
        {
            get { return _ViscosityNameList; }
            set
            {
                _ViscosityNameList = value ?? new List<string>();
                OnPropertyChanged("ViscosityNameList");
            }
        }

        public string Viscosity
        {
            get { return _Viscosity; }
            set
            {
                _Viscosity = value;
                OnPropertyChanged("Viscosity");
            }
        }

        public List<string> ViscosityUnitNameList
        {
            get { return _ViscosityUnitNameList; }
            set
            {
                _ViscosityUnitNameList = value;
                OnPropertyChanged("ViscosityUnitNameList");
            }
        }

        public string ViscosityUnit
        {
            get { return _ViscosityUnit; }
            set
            {
                _ViscosityUnit = value;
                OnPropertyChanged("ViscosityUnit");
            }
        }
        #endregion

        /// <summary>
        /// Called by the ribbon after the viscosity or its unit was picked. A unit that does not
        /// belong to the new viscosity falls back to its first unit.
        /// </summary>
        public void ViscosityOrUnitOnChanged()
        {
            ViscosityUnitNameList = GetUnitListByProperty(Viscosity);
            if (!ViscosityUnitNameList.Contains(ViscosityUnit))
            {
                ViscosityUnit = ViscosityUnitNameList.FirstOrDefault();
            }
            Redraw();
        }

        private List<string> GetUnitListByProperty(string propName)
        {
            IValvariaProperty property = Container.Resolve<IValvariaPropertyList>().GroupList.Groups
                .SelectMany(g => g.Properties.Cast<IValvariaProperty>()).FirstOrDefault(p => p.Name == propName);
            if (property == null || property.Units == null)
            {
                return new List<string>();
            }
            return property.Units.Values.Cast<IValvariaUnitValue>().Select(u => u.Name).ToList();
        }

        #region Drawing
        /// <summary>
        /// Adopts the first passed viscosity with its unit.
        /// </summary>
        protected override void ApplyPassedProperties(List<PlotProperty> Proplist)
        {
            PlotProperty prop = Proplist.FirstOrDefault(p => ViscosityNameList.Contains(p.Property));
            if (prop != null)
            {
                Viscosity = prop.Property;
                ViscosityUnitNameList = GetUnitListByProperty(Viscosity);
                ViscosityUnit = ViscosityUnitNameList.Contains(prop.Unit) ? prop.Unit : ViscosityUnitNameList.FirstOrDefault();
            }
        }

        /// <summary>
        /// Rebuilds one curve and one input series per assay.
        /// </summary>
        protected override void DrawSeries()
        {
            string para = Viscosity;
            foreach (IValvariaAssay assay in SelectedAssays)
            {
                List<Point> input = IsAssayInputDataVisible(assay) ? GetInputPoints(assay) : new List<Point>();
                AddPoints(NewSeries(assay, DataSeriesType.curve, para, assay.Name), GetCurvePoints(assay, input));
                if (IsAssayInputDataVisible(assay))
                {
                    AddPoints(NewSeries(assay, DataSeriesType.input, para, assay.Name + " " + VALVARIAPlotResource.Text_MCPropertyPlot_InputDataString), input);
                }
            }
            plotgraph.Axes.GetAxis(PlotAxisID.Bottom).Title = VALVARIAPlotResource.TemperatureString + " (" + GlobeTemperatureUnit.Name + ")";
            plotgraph.Axes.GetAxis(PlotAxisID.Left).Title = Viscosity + " (" + ViscosityUnit + ")";
        }

        /// <summary>
        /// Nothing is drawn until a viscosity is chosen.
        /// </summary>
        protected override bool CanDraw
        {
            get { return !string.IsNullOrEmpty(Viscosity); }
        }

        /// <summary>
        /// Recuts the whole crude with one viscosity instance per temperature, as the cut
        /// viscosity plot does for its cuts. Only positive values fit the logarithmic axis.
        /// </summary>
        private List<Point> GetCurvePoints(IValvariaAssay assay, List<Point> input)
        {
            var points = new List<Point>();
            IValvariaUnitTable unitTable = Container.Resolve<IValvariaUnitTable>();
            IValvariaUnitValue tunit = GlobeTemperatureUnit;
            PlotTemperatureRange range = PlotPredefinedValues.PredefinedTemperatureRange;
            IValvariaUnitValue rangeunit = unitTable.FindDimension("Temperature").FindValue(range.Unit);
            double start = tunit.ConvertSIToThis(rangeunit.ConvertToSI(double.Parse(range.Min)));
            double end = tunit.ConvertSIToThis(rangeunit.ConvertToSI(double.Parse(range.Max)));
            if (input.Count > 0)
            {
                start = Math.Min(start, input.Min(p => p.X));
                end = Math.Max(end, input.Max(p => p.X));
            }

            IValvariaPropertiesForCutsTable table = assay.CreatePropertiesForCutsTable("recuttable" + Guid.NewGuid().ToString());
            IValvariaCutDescription cutdesc = table.Cuts.CreateCut();
            ConfigureCutDescription(cutdesc, DefinedCut);
            cutdesc.Name = DefinedCut.Name;
            for (int i = 0; i <= TemperatureSteps; i++)
            {
                IValvariaPropertyInstance instance = table.Properties.CreatePropertyInstance(Viscosity);
                instance.Parameter.SetValueInUnits(start + i * (end - start) / TemperatureSteps, tunit);
            }
            assay.ReCut(table);
            foreach (IValvariaCutDescription cut in table.Cuts.Cuts)
            {
                foreach (KeyValuePair<IValvariaPropertyInstance, IValvariaPropertyValue> kvp in table.ValuesForCut(cut))
                {
                    if (kvp.Value == null || kvp.Value.VType == ValvariaValueType.NotAvailable)
                    {
                        continue;
                    }
                    double value = kvp.Value.GetValueInUnits(kvp.Key.UnitDimension.FindValue(ViscosityUnit));
                    if (value > 0 && IsPlottable(value))
                    {
                        points.Add(new Point(kvp.Key.Parameter.GetValueInUnits(tunit), value));
                    }
                }
            }
            return points;
        }

        /// <summary>
        /// The measured viscosities of the assay's whole crude raw cut, at their temperatures.
        /// </summary>
        private List<Point> GetInputPoints(IValvariaAssay assay)
        {
            var points = new List<Point>();
            IValvariaPropertiesForCutsTable rawdata = GetRawData(assay);
            if (rawdata == null || assay.AssayType == ValvariaAssayType.CrudeData)
            {
                return points;
            }
            IValvariaUnitValue tunit = GlobeTemperatureUnit;
            foreach (IValvariaCutDescription cutdesc in rawdata.Cuts.Cuts.Where(c => IsWholeCrudeCut(assay, c)))
            {
                foreach (KeyValuePair<IValvariaPropertyInstance, IValvariaPropertyValue> kvp in rawdata.ValuesForCut(cutdesc))
                {
                    if (kvp.Value == null || kvp.Value.VType == ValvariaValueType.NotAvailable || kvp.Key.Property.Name != Viscosity)
                    {
                        continue;
                    }
                    double value = kvp.Value.GetValueInUnits(kvp.Key.UnitDimension.FindValue(ViscosityUnit));
                    double temp = kvp.Key.Parameter.GetValueInUnits(tunit);
                    if (value > 0 && IsPlottable(value) && IsPlottable(temp))
                    {
                        points.Add(new Point(temp, value));
                    }
                }
            }
            return points;
        }

        /// <summary>
        /// A raw cut whose bounds, clamped to the assay's IBP and FBP, are the IBP and FBP.
        /// </summary>
        private bool IsWholeCrudeCut(IValvariaAssay assay, IValvariaCutDescription cutdesc)
        {
            IValvariaUnitValue tunit = GlobeTemperatureUnit;
            double ibp = assay.InitialBoilingPoint.GetValueInUnits(tunit);
            double fbp = assay.FinalBoilingPoint.GetValueInUnits(tunit);
            return Math.Abs(Math.Max(ibp, cutdesc.LowerTemperature.GetValueInUnits(tunit)) - ibp) < VALVARIAPreDefineValue.TenTimesTOL
                && Math.Abs(Math.Min(fbp, cutdesc.UpperTemperature.GetValueInUnits(tunit)) - fbp) < VALVARIAPreDefineValue.TenTimesTOL;
        }
        #endregion

        #region Restore Session
        /// <summary>
        /// The viscosity with its unit.
        /// </summary>
        protected override void AppendSessionProperties(VALVARIAXmlDataHelper ns, XmlElement props)
        {
            AppendPropertyNode(ns, props, "Property", Viscosity, "Unit", ViscosityUnit);
        }
        #endregion
    }
}
