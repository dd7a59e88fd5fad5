/*
 * Turns a plot-type keyword and a packed argument list into a new plot tab. GeneratePlotControl
 * unpacks the assay ids and the selected properties or segments, resolves the matching view model
 * from the container and builds a ribbon bound to it. It then fills the view model's
 * InitGraphParameters and passes all three to CreateNewScreenOfType, which publishes a show-tab
 * event. Molecular-characterization plot types first narrow the assay list to assays that have
 * that data. InitPlotGraph is separate: the host calls it later, and it builds a view model's
 * graph once, using IsDirty as the done flag.
 */
using System;
using System.Collections.Generic;
using Infragistics.Windows.Ribbon;
using BelneLia.TorroRex.Localization;
using BelneLia.TorroRex.UI.Infrastructure;
using Microsoft.Practices.Composite.Events;
using System.Linq;
using BelneLia.TorroRex.Infrastructure;
using BelneLia.TorroRex.Utility;
using Unity;
using BelneLia.TorroRex.UI;
using BelneLia.Visualisation.Controls.Plot.Wpf.Common;

namespace BelneLia.TorroRex.PlotScreen
{
    public class ValvariaPlotGenerator : IValvariaPlotGenerator
    {
        #region Data Members
        /// <summary>
        /// Resolves the plot view models by registration name, and the document whose current case
        /// supplies the assays used for filtering.
        /// </summary>
        private IUnityContainer _container;
        /// <summary>
        /// Used only to publish the show-tab event; the generator never subscribes to anything.
        /// </summary>
        private IEventAggregator _eventAggregator;
        #endregion

        /// <summary>
        /// Default the constructor
        /// </summary>
        /// <param name="container"></param>
        /// <param name="eventAggregator"></param>
        public ValvariaPlotGenerator(IUnityContainer container, IEventAggregator eventAggregator)
        {
            _container = container;
            _eventAggregator = eventAggregator;
        }

        #region Public Method
        /// <summary>
        /// Generate a new plotscreen by its type
        /// </summary>
        /// <param name="plottype"></param>     
        public void GeneratePlotControl(string plottype, Object obj, Guid StreamAssayGUid)
        {
            // Any other payload shape is ignored without notice, so no tab opens.
            if (!(obj is List<Object>)) return;

            List<Object> param = obj as List<Object>;
            // Slot 0 carries the assay ids; the `as` cast leaves assayList null when that slot
            // holds some other type.
            List<Guid> assayList = param[0] as List<Guid>;

            // Pads the list so that reading param[1] below cannot go out of range; a padded null
            // then counts as no property tags and, for mol-dist, as the MCNode case.
            if (param.Count < 2) param.Add(null);
            // Returns an empty list, never null, when param[1] is not a List<VALVARIADataTag>.
            // This covers the segment-list case used by the molecular charts.
            List<PlotProperty> propList = ParsePlotPropertyFromPropTagList(param[1]);
            
            XamRibbon ribbon = null;
            // Matching ignores case, so "Cut-Yield" selects the cut-yield branch; a keyword that
            // matches no case falls through and no screen is created.
            switch (plottype.ToLowerInvariant())
            {
                case "cut-yield":
                    // Every branch follows the same order: resolve the view model by name, build a
                    // ribbon bound to it, fill InitGraphParameters, then publish. The parameters
                    // must be set before publishing, because the graph is built later from them
                    // through InitPlotGraph.
                    VALVARIACutYieldPlotViewModel viewModelCutYield = _container.Resolve<IValvariaViewModel>("VALVARIACutYieldPlotViewModel") as VALVARIACutYieldPlotViewModel;
                    ribbon = new SetCutYieldPlotRibbon { ViewModel = viewModelCutYield };
                    viewModelCutYield.InitGraphParameters.AssayUuidList = assayList;
                    viewModelCutYield.InitGraphParameters.Proplist = propList;
                    CreateNewScreenOfType(PlotType.CutYield, VALVARIAPlotResource.CutYieldFullName, viewModelCutYield, ribbon, StreamAssayGUid);
                    break;
                case "cut-dist":
                    VALVARIACutDistillationPlotViewModel viewModelCutDistill = _container.Resolve<IValvariaViewModel>("VALVARIACutDistillationPlotViewModel") as VALVARIACutDistillationPlotViewModel;
                    ribbon = new SetCutDistillationPlotRibbon { ViewModel = viewModelCutDistill };
                    viewModelCutDistill.InitGraphParameters.AssayUuidList = assayList;
                    viewModelCutDistill.InitGraphParameters.Proplist = propList;
                    CreateNewScreenOfType(PlotType.CutDistillation, VALVARIAPlotResource.CutDistillationFullName, viewModelCutDistill, ribbon, StreamAssayGUid);
                    break;
                case "prop-prof":
                    VALVARIAPropertyProfileViewModel viewModelPropProfile = _container.Resolve<IValvariaViewModel>("VALVARIAPropertyProfileViewModel") as VALVARIAPropertyProfileViewModel;
                    ribbon = new SetPropertyProfilePlotRibbon { ViewModel = viewModelPropProfile };
                    viewModelPropProfile.InitGraphParameters.AssayUuidList = assayList;
                    viewModelPropProfile.InitGraphParameters.Proplist = propList;
                    CreateNewScreenOfType(PlotType.PropertyProfile, VALVARIAPlotResource.PropertyProfileFullName, viewModelPropProfile, ribbon, StreamAssayGUid);
                    break;
                case "visc-temp":
                    VALVARIAViscosityTemperaturePlotViewModel viewModelViscTemp = _container.Resolve<IValvariaViewModel>("VALVARIAViscosityTemperaturePlotViewModel") as VALVARIAViscosityTemperaturePlotViewModel;
                    ribbon = new ViscosityTemperaturePlotRibbon { ViewModel = viewModelViscTemp };
                    viewModelViscTemp.InitGraphParameters.AssayUuidList = assayList;
                    viewModelViscTemp.InitGraphParameters.Proplist = propList;
                    CreateNewScreenOfType(PlotType.ViscosityTemperature, VALVARIAPlotResource.ViscosityTemperatureFullName, viewModelViscTemp, ribbon, StreamAssayGUid);
                    break;
                case "cut-visc":
                    VALVARIACutViscosityPlotViewModel viewModelCutVisc = _container.Resolve<IValvariaViewModel>("VALVARIACutViscosityPlotViewModel") as VALVARIACutViscosityPlotViewModel;
                    ribbon = new CutViscosityPlotRibbon { ViewModel = viewModelCutVisc };
                    viewModelCutVisc.InitGraphParameters.AssayUuidList = assayList;
                    viewModelCutVisc.InitGraphParameters.Proplist = propList;
                    CreateNewScreenOfType(PlotType.CutViscosity, VALVARIAPlotResource.CutViscosityFullName, viewModelCutVisc, ribbon, StreamAssayGUid);
                    break;
                case "pna":
                    AFAMPNAPlotViewModel viewModelPNA = _container.Resolve<IValvariaViewModel>("AFAMPNAPlotViewModel") as AFAMPNAPlotViewModel;
                    ribbon = new SetPNAPlotRibbon { ViewModel = viewModelPNA };
                    viewModelPNA.InitGraphParameters.AssayUuidList = assayList;
                    viewModelPNA.InitGraphParameters.Proplist = propList;
                    CreateNewScreenOfType(PlotType.PNA, VALVARIAPlotResource.PNAFullName, viewModelPNA, ribbon, StreamAssayGUid);
                    break;
                case "seg-prop":
                    // Runs before the view model is filled, so the plot only sees assays that
                    // exist in the current case and have molecular characterization.
                    FilterAssayWithCCMethodForMCPlot(ref assayList);
                    AFAMMCSegmentProbabilityPlotViewModel viewModelMCSegProperty = _container.Resolve<IValvariaViewModel>("AFAMMCSegmentProbabilityPlotViewModel") as AFAMMCSegmentProbabilityPlotViewModel;
                    viewModelMCSegProperty.InitGraphParameters.AssayUuidList = assayList;
                    MCSegmentObject seg = null;
                    // Only the first segment of the list is used; if slot 1 holds no segment list,
                    // seg stays null.
                    if (param[1] != null && param[1] is List<MCSegmentObject>)
                    {
                        seg = (param[1] as List<MCSegmentObject>)[0];
                    }
                    ribbon = new SegmentProbabilityPlotRibbon { ViewModel = viewModelMCSegProperty };
                    // A fresh single-entry list, so the view model never shares the caller's
                    // segment list; the entry is null when no segment was passed.
                    viewModelMCSegProperty.InitGraphParameters.selectedMcSegments = new List<MCSegmentObject>();
                    viewModelMCSegProperty.InitGraphParameters.selectedMcSegments.Add(seg);
                    CreateNewScreenOfType(PlotType.SegmentProbability, VALVARIAPlotResource.SegmentProbabilityFullName, viewModelMCSegProperty, ribbon, StreamAssayGUid);
                    break;
                case "mol-dist":
                    // The type of slot 1 picks the chart: a segment list gives the molecular
                    // distribution plot for those segments, and anything else, including the
                    // padded null, gives the results plot.
                    FilterAssayWithCCMethodForMCPlot(ref assayList);
                    //non-MCNode
                    if (param[1] is List<MCSegmentObject>)
                    {
                        AFAMMCMolDistPlotViewModel viewModelMCMolDist = _container.Resolve<IValvariaViewModel>("AFAMMCMolDistPlotViewModel") as AFAMMCMolDistPlotViewModel;
                        ribbon = new MolDistPlotRibbon { ViewModel = viewModelMCMolDist };
                        viewModelMCMolDist.InitGraphParameters.AssayUuidList = assayList;
                        viewModelMCMolDist.InitGraphParameters.selectedMcSegments = param[1] as List<MCSegmentObject>;
                        CreateNewScreenOfType(PlotType.MolecularDistribution, VALVARIAPlotResource.MolecularDistributionFullName, viewModelMCMolDist, ribbon, StreamAssayGUid);
                    }
                    else    //MCNode
                    {
                        // No segments are passed here; IsMCNodeMode tells the results view model
                        // that it was opened from a node rather than from chosen segments.
                        AFAMMCMolDistResultPlotViewModel viewModelMCMolDistResult = _container.Resolve<IValvariaViewModel>("AFAMMCMolDistResultPlotViewModel") as AFAMMCMolDistResultPlotViewModel;
                        ribbon = new MolDistResultPlotRibbon { ViewModel = viewModelMCMolDistResult };
                        viewModelMCMolDistResult.InitGraphParameters.AssayUuidList = assayList;
                        viewModelMCMolDistResult.InitGraphParameters.IsMCNodeMode = true;
                        CreateNewScreenOfType(PlotType.MolecularDistributionResults, VALVARIAPlotResource.MolecularDistributionResultsFullName, viewModelMCMolDistResult, ribbon, StreamAssayGUid);
                    }
                    break;
                case "mcpna":
                    FilterAssayWithCCMethodForMCPlot(ref assayList);
                    AFAMMCPNAPlotViewModel viewModelMCPNA = _container.Resolve<IValvariaViewModel>("AFAMMCPNAPlotViewModel") as AFAMMCPNAPlotViewModel;
                    ribbon = new MCPNAPlotRibbon { ViewModel = viewModelMCPNA };
                    viewModelMCPNA.InitGraphParameters.AssayUuidList = assayList;
                    viewModelMCPNA.InitGraphParameters.Proplist = propList;
                    CreateNewScreenOfType(PlotType.MolecularPNA, VALVARIAPlotResource.MolecularPNAFullName, viewModelMCPNA, ribbon, StreamAssayGUid);
                    break;
                case "mc-prop":
                    FilterAssayWithCCMethodForMCPlot(ref assayList);
                    AFAMMCPropertyProfilePlotViewModel viewModelMCProp = _container.Resolve<IValvariaViewModel>("AFAMMCPropertyProfilePlotViewModel") as AFAMMCPropertyProfilePlotViewModel;
                    ribbon = new MCPropertyProfilePlotRibbon { ViewModel = viewModelMCProp };
                    viewModelMCProp.InitGraphParameters.AssayUuidList = assayList;
                    // Unlike most other branches, mc-prop, residual and bubble set no Proplist, so
                    // any property tags in slot 1 are not used by them.
                    CreateNewScreenOfType(PlotType.MCPropertyProfile, VALVARIAPlotResource.MCPropertyProfileFullName, viewModelMCProp, ribbon, StreamAssayGUid);
                    break;
                case "residual":
                    FilterAssayWithCCMethodForMCPlot(ref assayList);
                    AFAMMCResidualPlotViewModel viewModelMCResidual = _container.Resolve<IValvariaViewModel>("AFAMMCResidualPlotViewModel") as AFAMMCResidualPlotViewModel;
                    ribbon = new MCResidualPlotRibbon { ViewModel = viewModelMCResidual };
                    viewModelMCResidual.InitGraphParameters.AssayUuidList = assayList;
                    CreateNewScreenOfType(PlotType.Residual, VALVARIAPlotResource.ResidualFullName, viewModelMCResidual, ribbon, StreamAssayGUid);
                    break;
                case "bubble":
                    FilterAssayWithCCMethodForMCPlot(ref assayList);
                    VALVARIABubblePlotViewModel viewModelBubblePlot = _container.Resolve<IValvariaViewModel>("VALVARIABubblePlotViewModel") as VALVARIABubblePlotViewModel;
                    ribbon = new VALVARIABubblePlotRibbon { ViewModel = viewModelBubblePlot };
                    viewModelBubblePlot.InitGraphParameters.AssayUuidList = assayList;
                    CreateNewScreenOfType(PlotType.BubblePlot, VALVARIAPlotResource.BubblePlot, viewModelBubblePlot, ribbon, StreamAssayGUid);
                    break;
            }
        }

        /// <summary>
        /// Get all the assays that need to do the filter,filter out assay with CC method
        /// </summary>
        /// <param name="assayList">list of assay that need to do the filter</param>
        private void FilterAssayWithCCMethodForMCPlot(ref List<Guid> assayList)
        {
            List<Guid> removeList = new List<Guid>();
            // Filtering is checked against the case that is current at call time.
            IValvariaCase tempCase = _container.Resolve<IValvariaDocument>().GetCurrentCase();
            // Ids are gathered first and removed afterwards, because removing from a List<T> while
            // a foreach runs over it throws InvalidOperationException.
            foreach (Guid assayID in assayList)
            {
                IValvariaAssay assay = tempCase.Assays.FirstOrDefault(a => a.uuid == assayID);
                if (assay == null)
                    removeList.Add(assayID);
                else
                {
                    if (!assay.MolecularCharacterization)
                        removeList.Add(assayID);
                }
            }
            if (removeList.Count > 0)
            {
                // The list is changed in place, so the List<Guid> in the caller's param[0] loses
                // these ids too. A duplicated id is queued once per occurrence, so both copies go:
                // for [A, A, B] with A unknown, removeList is [A, A] and the result is [B].
                foreach (Guid assayID in removeList)
                {
                    //remove assay that donot have CC
                    assayList.Remove(assayID);
                }
            }
        }
        
        /// <summary>
        /// Parse the propTagList generate by field chooser.
        /// </summary>
        /// <param name="tempPropTagList"></param>
        /// <returns></returns>
        public List<PlotProperty> ParsePlotPropertyFromPropTagList(Object tempPropTagList)
        {
            // Any other input, such as a segment list or null, gives an empty list rather than
            // null, so callers can assign the result straight away.
            List<VALVARIADataTag> propTagList = tempPropTagList as List<VALVARIADataTag>;
            List<PlotProperty> returnValue = new List<PlotProperty>();
            if (propTagList != null && propTagList.Count > 0)
            {
                foreach (VALVARIADataTag propTag in propTagList)
                {
                    PlotProperty pp = new PlotProperty();
                    pp.Group=propTag.PropertyParameter.Group;
                    pp.Property = propTag.PropertyParameter.PropertyName;
                    pp.Unit = propTag.PropertyParameter.UnitValue;
                    pp.ParaName = propTag.PropertyParameter.ParameterName;
                    // Every other field is copied as it stands, but the parameter value is stored
                    // as text.
                    pp.ParaValue = propTag.PropertyParameter.ParameterValue.ToString();
                    pp.ParaUnitValue = propTag.PropertyParameter.ParameterUnitValue;
                    pp.DimensionName = propTag.PropertyParameter.DimensionName;
                    pp.Method = propTag.PropertyParameter.Method;
                    returnValue.Add(pp);
                }
            }
            return returnValue;
        }

        /// <summary>
        /// Create new screen of type and publish the event to let ShellWindowViewModel generate new tabitem
        /// </summary>
        /// <param name="plottype"></param>
        /// <param name="plottypefullname"></param>
        /// <param name="viewmodel"></param>
        /// <param name="ribbon"></param>
        /// <param name="StreamAssayGUid"></param>
        private void CreateNewScreenOfType(PlotType plottype, String plottypefullname, VALVARIAPlotParentViewModel viewmodel,
            XamRibbon ribbon,Guid StreamAssayGUid)
        {
            // The enum name serves as the subject's extra string, e.g. PlotType.CutYield gives
            // "CutYield"; the full name argument is not used by this method.
            CasePlotScreenSubject cpss = new CasePlotScreenSubject { AdditionalString = plottype.ToString(), ViewModel = viewmodel };
            // The plot control comes from the view model resolved just before, so the ribbon, the
            // control and the subject all refer to the same view model instance. CreateNewTab is
            // always true, so each call asks for a new tab rather than reusing one.
            ShowPlotTabItemEventArgs e = new ShowPlotTabItemEventArgs { ScreenSubject = cpss , PlotTabItemRibbon = ribbon, PlotControl = viewmodel.plotctrl, CreateNewTab=true, AssayId = StreamAssayGUid};
            _eventAggregator.GetEvent<VALVARIAShowPlotTabItemEvent>().Publish(e);
        }
        #endregion

        /// <summary>
        /// Builds a view model's graph at most once: a view model that is not a plot parent view
        /// model is ignored, and later calls skip one already built.
        /// </summary>
        public void InitPlotGraph(IValvariaViewModel plotvm)
        {
            VALVARIAPlotParentViewModel vm = plotvm as VALVARIAPlotParentViewModel;
            if (vm == null)
                return;

            // IsDirty is set only after InitPlotGraph returns, so a throwing initialization leaves
            // it false and the next call tries again.
            if (vm != null && !vm.InitGraphParameters.IsDirty)
            {
                vm.InitPlotGraph();
                vm.InitGraphParameters.IsDirty = true;
            }

        }
    }

}
