using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Input;
using System.Xml;
using BelneLia.TorroRex.Infrastructure;
using BelneLia.TorroRex.Localization;
using BelneLia.TorroRex.UI.Infrastructure;
using BelneLia.TorroRex.Utility;
using BelneLia.Visualisation.Controls.Plot;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Presentation.Commands;
using Unity;

namespace BelneLia.TorroRex.PlotScreen
{
    /// <summary>
    /// The property profile: for each selected assay, the engine's curve of the selected property
    /// against temperature over the whole crude, with the values of the assay's raw cuts drawn as
    /// bars over their temperature ranges.
    /// </summary>
    public class VALVARIAPropertyProfileViewModel : VALVARIAAssayPlotViewModel
    {
        /// <summary>
        /// The property shown until another is chosen, as in the cut property plot.
        /// </summary>
        private PlotProperty _SelectedProperty = new PlotProperty() { Group = "Physical & Transport", Property = "StdLiquidDensity", Unit = "kg/m3" };
        private bool _ShowCut = true;

        /// <summary>
        /// The engine's points of each assay's curve, as read for the last draw.
        /// </summary>
        private Dictionary<IValvariaAssay, List<Point>> EngineDataDict = new Dictionary<IValvariaAssay, List<Point>>();

        #region Construction
        public VALVARIAPropertyProfileViewModel(IUnityContainer container, IEventAggregator eventAggregator)
            : base(container, eventAggregator)
        {
            Type = "VALVARIAPropertyProfileViewModel";
            plottype = PlotType.PropertyProfilePlot;
            InitBasicGraph(VALVARIAPlotResource.PropertyProfileFullName);
            PropertyDisplaySource = VALVARIAPropertyDisplaySource.BulkProperty;
            PropertyFilterDictionary = VALVARIAPropertyFilter.GetCorrectProperties(PropertyDisplaySource);
        }

        protected override void InitializeCommand()
        {
            base.InitializeCommand();
            SelectPropertyCommand = new DelegateCommand<object>(ExecuteSelectPropertyCommand, CanExecuteSelectPropertyCommand);
        }
        #endregion

        #region Properties
        public PlotProperty SelectedProperty
        {
            get { return _SelectedProperty; }
        }

        /// <summary>
        /// The selected property's unit, or null when the property has none.
        /// </summary>
        public IValvariaUnitValue PropertyUnit
        {
            get { return GetPropertyUnit(SelectedProperty, SelectedProperty.Unit); }
        }

        /// <summary>
        /// The property plotted on the given Y axis; only the first axis holds one.
        /// </summary>
        public PlotProperty GetSelectedProperty(int yAxisIndex, int propertyIndex)
        {
            return yAxisIndex == 0 && propertyIndex == 0 ? SelectedProperty : null;
        }

        /// <summary>
        /// Shows the raw cut values as bars.
        /// </summary>
        public bool ShowCut
        {
            get { return _ShowCut; }
            set
            {
                _ShowCut = value;
                OnPropertyChanged("ShowCut");
                UpdateShowPlotDataseries();
            }
        }
        #endregion

        #region Commands
        public ICommand SelectPropertyCommand { get; private set; }

        /// <summary>
        /// The plot shows one property, so the second Y axis is hidden; the choice comes back
        /// through UpdateSelectedPropertyList.
        /// </summary>
        private void ExecuteSelectPropertyCommand(object args)
        {
            VALVARIASelectPropertyDialog adialog = new VALVARIASelectPropertyDialog(this, new List<PlotProperty>() { SelectedProperty });
            adialog.HideY2();
            adialog.ShowDialog();
        }

        private bool CanExecuteSelectPropertyCommand(object args)
        {
            return true;
        }

        public override void UpdateSelectedPropertyList(List<PlotProperty> list)
        {
            if (list != null && list.Count > 0 && list[0] != null)
            {
                _SelectedProperty = list[0];
                Redraw();
            }
        }
        #endregion

        /// <summary>
        /// The engine's points behind the first series, one "X=.. Y=.." line each, for the
        /// screen's data export.
        /// </summary>
        public string GetEmbeddedRawData()
        {
            StringBuilder sb = new StringBuilder();
            IValvariaAssay assay = SelectedAssays.FirstOrDefault();
            List<Point> points;
            if (assay == null || !EngineDataDict.TryGetValue(assay, out points))
            {
                return sb.ToString();
            }
            sb.Append("DataPoints Count: " + points.Count + ";");
            sb.Append("\n");
            foreach (Point p in points)
            {
                sb.Append("X=" + p.X + "  " + "Y=" + p.Y);
                sb.Append("\n");
            }
            return sb.ToString();
        }

        #region Drawing
        /// <summary>
        /// Adopts the first passed property.
        /// </summary>
        protected override void ApplyPassedProperties(List<PlotProperty> Proplist)
        {
            if (Proplist.Count > 0 && !string.IsNullOrEmpty(Proplist[0].Property))
            {
                _SelectedProperty = Proplist[0];
            }
        }

        /// <summary>
        /// Rebuilds a curve and a cut bar series for each assay.
        /// </summary>
        protected override void DrawSeries()
        {
            string para = SelectedProperty.Property;
            foreach (IValvariaAssay assay in SelectedAssays)
            {
                EngineDataDict[assay] = GetCurvePoints(assay);
                AddPoints(NewSeries(assay, DataSeriesType.curve, para, assay.Name), EngineDataDict[assay]);
                IDataSeries bars = NewSeries(assay, DataSeriesType.input, para, assay.Name + " " + VALVARIAPlotResource.Text_MCPropertyPlot_InputDataString);
                bars.LineStyle = LineStyle.Solid;
                AddBars(bars, GetCutBars(assay));
            }
            SetAxisTitle();
        }

        /// <summary>
        /// The engine's points go with the series.
        /// </summary>
        protected override void ClearSeries()
        {
            base.ClearSeries();
            EngineDataDict.Clear();
        }

        /// <summary>
        /// A bar series needs one bar and ShowCut.
        /// </summary>
        protected override bool IsInputSeriesHidden(SeriesTagObject tag, IDataSeries ds)
        {
            return !ShowCut || ds.DataSource.Count < 2;
        }

        /// <summary>
        /// The engine's curve of the selected property over the whole crude.
        /// </summary>
        private List<Point> GetCurvePoints(IValvariaAssay assay)
        {
            IValvariaPropertiesForCutsTable table = assay.CreatePropertiesForCutsTable("recuttable" + Guid.NewGuid().ToString());
            IValvariaCutDescription cutdesc = table.Cuts.CreateCut();
            ConfigureCutDescription(cutdesc, DefinedCut);
            IValvariaPropertyInstance instance = CreatePropInstance(table, SelectedProperty);
            if (!string.IsNullOrEmpty(SelectedProperty.Method))
            {
                instance.Method = SelectedProperty.Method;
            }
            IValvariaPlot plot = assay.PlotCutProperty(instance, cutdesc);
            if (plot == null || plot.NumberOfPoints <= 0)
            {
                return new List<Point>();
            }
            return GetGuidePoints(plot, GlobeTemperatureUnit, PropertyUnit);
        }

        /// <summary>
        /// (lower, upper, value) of each raw cut holding the selected property, the bounds
        /// clamped to the assay's IBP and FBP.
        /// </summary>
        private List<Tuple<double, double, double>> GetCutBars(IValvariaAssay assay)
        {
            var bars = new List<Tuple<double, double, double>>();
            IValvariaPropertiesForCutsTable rawdata = GetRawData(assay);
            if (rawdata == null || !IsAssayInputDataVisible(assay))
            {
                return bars;
            }
            IValvariaUnitValue tunit = GlobeTemperatureUnit;
            IValvariaUnitValue unit = PropertyUnit;
            double ibp = assay.InitialBoilingPoint.GetValueInUnits(tunit);
            double fbp = assay.FinalBoilingPoint.GetValueInUnits(tunit);
            foreach (IValvariaCutDescription cutdesc in rawdata.Cuts.Cuts)
            {
                double lower = Math.Max(ibp, cutdesc.LowerTemperature.GetValueInUnits(tunit));
                double upper = Math.Min(fbp, cutdesc.UpperTemperature.GetValueInUnits(tunit));
                foreach (KeyValuePair<IValvariaPropertyInstance, IValvariaPropertyValue> kvp in rawdata.ValuesForCut(cutdesc))
                {
                    if (kvp.Value == null || kvp.Value.VType != ValvariaValueType.Valid || kvp.Key.Property.Name != SelectedProperty.Property)
                    {
                        continue;
                    }
                    double value = unit == null ? kvp.Value.ValueInCurrentUnits : kvp.Value.GetValueInUnits(unit);
                    if (IsPlottable(lower) && IsPlottable(upper) && IsPlottable(value))
                    {
                        bars.Add(Tuple.Create(lower, upper, value));
                    }
                }
            }
            return bars;
        }

        /// <summary>
        /// The Y title is Property(Unit)@ParaValue(ParaUnitValue) Method, leaving out empty parts.
        /// </summary>
        private void SetAxisTitle()
        {
            plotgraph.Axes.GetAxis(PlotAxisID.Bottom).Title = VALVARIAPlotResource.TemperatureString + " (" + GlobeTemperatureUnit.Name + ")";
            string title = SelectedProperty.Property;
            if (!string.IsNullOrEmpty(SelectedProperty.Unit))
            {
                title += "(" + SelectedProperty.Unit + ")";
            }
            if (!string.IsNullOrEmpty(SelectedProperty.ParaValue))
            {
                title += "@" + SelectedProperty.ParaValue;
                if (!string.IsNullOrEmpty(SelectedProperty.ParaUnitValue))
                {
                    title += "(" + SelectedProperty.ParaUnitValue + ")";
                }
            }
            if (!string.IsNullOrEmpty(SelectedProperty.Method))
            {
                title += " " + SelectedProperty.Method;
            }
            plotgraph.Axes.GetAxis(PlotAxisID.Left).Title = title;
        }
        #endregion

        #region Restore Session
        /// <summary>
        /// Every field of the selected property.
        /// </summary>
        protected override void AppendSessionProperties(VALVARIAXmlDataHelper ns, XmlElement props)
        {
            AppendPlotPropertyNode(ns, props, SelectedProperty);
        }
        #endregion
    }
}
