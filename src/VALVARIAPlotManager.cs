/*
 * Turns a plot-type keyword and a packed argument list into a configured plot view model, then
 * asks the shell to show it in a new numbered tab. CreateOrActivePlotScreen unpacks assay uuids
 * and property tags, resolves the matching view model from the Unity container, takes a per-type
 * screen number, fills the view model's initial graph parameters and passes it to
 * CreateNewScreenOfType, which publishes a ShowScreenEvent. Screen numbers come from a static
 * dictionary of used indices per plot type. Every instance shares it, and the constructor fills it
 * once. Other code hands numbers back through RemoveScreenIndexOfType and
 * AddBackScreenIndexOfType.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelneLia.TorroRex.UI.Infrastructure;
using BelneLia.TorroRex.Localization;
using Microsoft.Practices.Composite.Events;
using BelneLia.Visualisation.CommonShell;
using BelneLia.Visualisation.CommonShell.Infrastructure;
using Unity;
using BelneLia.TorroRex.Utility;
using BelneLia.TorroRex.Infrastructure;

namespace BelneLia.TorroRex.PlotScreen
{
    public class VALVARIAPlotManager : IValvariaPlotManager
    {
        /// <summary>
        /// Source of every view model, the options object and the current document resolved below.
        /// </summary>
        private IUnityContainer _container;
        /// <summary>
        /// Used only to publish the ShowScreenEvent that opens each plot tab.
        /// </summary>
        private IEventAggregator _eventAggregator;
        /// <summary>
        /// Screen number taken by the latest CreateOrActivePlotScreen call. CreateNewScreenOfType
        /// reads it for the tab caption and pane name, so each case must set it before that call.
        /// </summary>
        private int tmpscreenindex = -1;

        public VALVARIAPlotManager(IUnityContainer container, IEventAggregator eventAggregator)
        {
            this._container = container;
            this._eventAggregator = eventAggregator;
            // Seeds the shared static index table. The guard flag inside makes repeat
            // constructions do nothing, so a second manager does not add duplicate keys.
            this.InitScreenIndexDictionary();
        }

        /// <summary>
        /// Returns the new view model, or null when the argument is not a List&lt;Object&gt; or the
        /// keyword is unknown. Every known keyword creates a new screen and never activates an
        /// existing one. Index 0 of the list is read as the assay uuids, and index 1 as either data
        /// tags or MC segments.
        /// </summary>
        public IValvariaViewModel CreateOrActivePlotScreen(string plottype, object obj)
        {
            // Any argument that is not exactly a List<Object> is rejected here, before anything is
            // resolved or numbered.
            List<Object> objs = obj as List<Object>;
            if (objs == null) return null;
            // If the first element is not a List<Guid>, the uuid list is null and is passed on to
            // the view model as null.
            List<Guid> tempUuidList = objs[0] as List<Guid>;
            // Pads the caller's list so that objs[1] can be read below. A lone uuid list therefore
            // gets an empty property list, because parsing null yields no entries.
            if (objs.Count < 2) objs.Add(null);
            List<PlotProperty> tempPropTagList = this.ParsePlotPropertyFromPropTagList(objs[1]);
            // Reset so that an unknown keyword leaves -1 behind rather than a number from an
            // earlier call.
            tmpscreenindex = -1;
            // Matching ignores case, so "Cut-Dist" and "cut-dist" open the same plot.
            switch (plottype.ToLowerInvariant())
            {
                case "cut-dist":
                    VALVARIACutDistillationPlotViewModel tmpcutdisviewmodel = _container.Resolve<IValvariaViewModel>("VALVARIACutDistillationPlotViewModel") as VALVARIACutDistillationPlotViewModel;
                    // Takes the next free number for this plot type and records it as used in the
                    // shared table, before the screen is published.
                    this.tmpscreenindex = GetNewScreenIndexOfType(tmpcutdisviewmodel.plottype);
                    tmpcutdisviewmodel.ScreenIndex = tmpscreenindex;
                    tmpcutdisviewmodel.InitGraphParameters.AssayUuidList = tempUuidList;
                    tmpcutdisviewmodel.InitGraphParameters.Proplist = tempPropTagList;
                    this.CreateNewScreenOfType(PlotType.CutDistillationPlot, VALVARIAPlotResource.CutDistillationFullName,
                        tmpcutdisviewmodel, VALVARIAScreenFactoryKeys.VALVARIACutDistillationPlotScreen);
                    return tmpcutdisviewmodel;
                case "cut-prop":
                    VALVARIACutPropertyPlotViewModel tmpcutpropviewmodel = _container.Resolve<IValvariaViewModel>("VALVARIACutPropertyPlotViewModel") as VALVARIACutPropertyPlotViewModel;
                    this.tmpscreenindex = GetNewScreenIndexOfType(tmpcutpropviewmodel.plottype);
                    tmpcutpropviewmodel.ScreenIndex = tmpscreenindex;
                    tmpcutpropviewmodel.InitGraphParameters.AssayUuidList = tempUuidList;
                    tmpcutpropviewmodel.InitGraphParameters.Proplist = tempPropTagList;
                    this.CreateNewScreenOfType(PlotType.CutPropertyPlot, VALVARIAPlotResource.CutPropertyFullName,
                        tmpcutpropviewmodel, VALVARIAScreenFactoryKeys.VALVARIACutPropertyPlotScreen);

                    return tmpcutpropviewmodel;
                case "visc-temp":
                    VALVARIAViscosityTemperaturePlotViewModel tmpvisctempviewmodel = _container.Resolve<IValvariaViewModel>("VALVARIAViscosityTemperaturePlotViewModel")
                        as VALVARIAViscosityTemperaturePlotViewModel;
                    this.tmpscreenindex = GetNewScreenIndexOfType(tmpvisctempviewmodel.plottype);
                    tmpvisctempviewmodel.ScreenIndex = tmpscreenindex;
                    tmpvisctempviewmodel.InitGraphParameters.AssayUuidList = tempUuidList;
                    tmpvisctempviewmodel.InitGraphParameters.Proplist = tempPropTagList;
                    this.CreateNewScreenOfType(PlotType.ViscosityTemperaturePlot, VALVARIAPlotResource.ViscosityTemperatureFullName,
                        tmpvisctempviewmodel, VALVARIAScreenFactoryKeys.VALVARIAViscosityTemperaturePlotScreen);
                    return tmpvisctempviewmodel;
                case "cut-yield":
                    VALVARIACutYieldPlotViewModel tmpcutyieldviewmodel = _container.Resolve<IValvariaViewModel>("VALVARIACutYieldPlotViewModel") as VALVARIACutYieldPlotViewModel;
                    this.tmpscreenindex = GetNewScreenIndexOfType(tmpcutyieldviewmodel.plottype);
                    tmpcutyieldviewmodel.ScreenIndex = tmpscreenindex;
                    tmpcutyieldviewmodel.InitGraphParameters.AssayUuidList = tempUuidList;
                    tmpcutyieldviewmodel.InitGraphParameters.Proplist = tempPropTagList;
                    this.CreateNewScreenOfType(PlotType.CutYieldPlot, VALVARIAPlotResource.CutYieldFullName,
                        tmpcutyieldviewmodel, VALVARIAScreenFactoryKeys.VALVARIACutYieldPlotScreen);
                    return tmpcutyieldviewmodel;
                case "pna":
                    AFAMPNAPlotViewModel tmppnaviewmodel = _container.Resolve<IValvariaViewModel>("AFAMPNAPlotViewModel") as AFAMPNAPlotViewModel;
                    this.tmpscreenindex = GetNewScreenIndexOfType(tmppnaviewmodel.plottype);
                    tmppnaviewmodel.ScreenIndex = tmpscreenindex;
                    tmppnaviewmodel.InitGraphParameters.AssayUuidList = tempUuidList;
                    tmppnaviewmodel.InitGraphParameters.Proplist = tempPropTagList;
                    this.CreateNewScreenOfType(PlotType.PNAPlot, VALVARIAPlotResource.PNAFullName, tmppnaviewmodel, VALVARIAScreenFactoryKeys.AFAMPNAPlotScreen);
                    return tmppnaviewmodel;
                case "prop-prof":
                    VALVARIAPropertyProfileViewModel tpmproppfileviewmodel = _container.Resolve<IValvariaViewModel>("VALVARIAPropertyProfileViewModel")
                        as VALVARIAPropertyProfileViewModel;
                    this.tmpscreenindex = GetNewScreenIndexOfType(tpmproppfileviewmodel.plottype);
                    tpmproppfileviewmodel.ScreenIndex = tmpscreenindex;
                    tpmproppfileviewmodel.InitGraphParameters.AssayUuidList = tempUuidList;
                    tpmproppfileviewmodel.InitGraphParameters.Proplist = tempPropTagList;
                    this.CreateNewScreenOfType(PlotType.PropertyProfilePlot, VALVARIAPlotResource.PropertyProfileFullName,
                        tpmproppfileviewmodel, VALVARIAScreenFactoryKeys.VALVARIAPropertyProfilePlotScreen);
                    return tpmproppfileviewmodel;
                case "cut-visc":
                    VALVARIACutViscosityPlotViewModel tmpcutviscviewmodel = _container.Resolve<IValvariaViewModel>("VALVARIACutViscosityPlotViewModel")
                        as VALVARIACutViscosityPlotViewModel;
                    this.tmpscreenindex = GetNewScreenIndexOfType(tmpcutviscviewmodel.plottype);
                    tmpcutviscviewmodel.ScreenIndex = tmpscreenindex;
                    tmpcutviscviewmodel.InitGraphParameters.AssayUuidList = tempUuidList;
                    tmpcutviscviewmodel.InitGraphParameters.Proplist = tempPropTagList;
                    this.CreateNewScreenOfType(PlotType.CutViscosityPlot, VALVARIAPlotResource.CutViscosityFullName,
                        tmpcutviscviewmodel, VALVARIAScreenFactoryKeys.VALVARIACutViscosityPlotScreen);
                    return tmpcutviscviewmodel;
                case "recutprop-prof":
                   // This case first locates the cut crudes view model for the current branch,
                   // before the re-cut profile view model is resolved.
                   IValvariaOptions _options = _container.Resolve<IValvariaOptions>();
                   VALVARIAUtility.FindCutCrudesViewModel(this._container, _options.CurrentPimsBranch);                       
                    VALVARIAReCutPropertyProfileViewModel tmprecutProppfileviewmodel = _container.Resolve<IValvariaViewModel>("VALVARIAReCutPropertyProfileViewModel")
                                            as VALVARIAReCutPropertyProfileViewModel;
                    this.tmpscreenindex = GetNewScreenIndexOfType(tmprecutProppfileviewmodel.plottype);
                    tmprecutProppfileviewmodel.ScreenIndex = tmpscreenindex;
                    tmprecutProppfileviewmodel.InitGraphParameters.AssayUuidList = tempUuidList;
                    tmprecutProppfileviewmodel.InitGraphParameters.Proplist = tempPropTagList;
                    this.CreateNewScreenOfType(PlotType.ReCutPropertyProfile, VALVARIAPlotResource.ReCutPropertyProfileFullName,
                        tmprecutProppfileviewmodel, VALVARIAScreenFactoryKeys.VALVARIAReCutPropertyProfilePlotScreen);
                    // This case is the only one that calls InitGraph itself. It does so after the
                    // screen event is published, passing the same uuids and properties already
                    // stored in InitGraphParameters.
                    tmprecutProppfileviewmodel.InitGraph(tempUuidList, tempPropTagList);
                    return tmprecutProppfileviewmodel;
                case "cut-qual":
                    VALVARIACutQualityPlotViewModel tmpcutqualviewmodel = _container.Resolve<IValvariaViewModel>("VALVARIACutQualityPlotViewModel")
                        as VALVARIACutQualityPlotViewModel;
                    this.tmpscreenindex = GetNewScreenIndexOfType(tmpcutqualviewmodel.plottype);
                    tmpcutqualviewmodel.ScreenIndex = tmpscreenindex;
                    tmpcutqualviewmodel.InitGraphParameters.AssayUuidList = tempUuidList;
                    tmpcutqualviewmodel.InitGraphParameters.Proplist = tempPropTagList;
                    // Cutting results are refreshed on the view model before its screen is
                    // published, so the first display already has them.
                    tmpcutqualviewmodel.RunCommand("UpdateCuttingResult");
                    this.CreateNewScreenOfType(PlotType.CutQualityPlot, VALVARIAPlotResource.CutQualityFullName,
                        tmpcutqualviewmodel, VALVARIAScreenFactoryKeys.VALVARIACutQualityPlotScreen);
                    return tmpcutqualviewmodel;
                case "seg-prop":
                    // MC plots keep only assays that exist in the current case and have molecular
                    // characterization, and this removes the others from the caller's uuid list
                    // itself. This case sets no Proplist, and objs[1] holds segments, not data
                    // tags.
                    this.FilterAssayWithCCMethodForMCPlot(ref tempUuidList);
                    AFAMMCSegmentProbabilityPlotViewModel tmpmcsegprobviewmodel = _container.Resolve<IValvariaViewModel>("AFAMMCSegmentProbabilityPlotViewModel") as AFAMMCSegmentProbabilityPlotViewModel;
                    this.tmpscreenindex = GetNewScreenIndexOfType(tmpmcsegprobviewmodel.plottype);
                    tmpmcsegprobviewmodel.ScreenIndex = tmpscreenindex;
                    tmpmcsegprobviewmodel.InitGraphParameters.AssayUuidList = tempUuidList;
                    MCSegmentObject mcSegmentObject = null;
                    // Only the first segment of a segment list is used. For any other kind of
                    // objs[1], the selection holds a single null entry.
                    if (objs[1] != null && objs[1] is List<MCSegmentObject>)
                    {
                        mcSegmentObject = (objs[1] as List<MCSegmentObject>)[0] as MCSegmentObject;
                    }

                    tmpmcsegprobviewmodel.InitGraphParameters.selectedMcSegments = new List<MCSegmentObject>();
                    tmpmcsegprobviewmodel.InitGraphParameters.selectedMcSegments.Add(mcSegmentObject);

                    this.CreateNewScreenOfType(PlotType.MCSegmentProbabilityPlot, VALVARIAPlotResource.SegmentProbabilityFullName,
                        tmpmcsegprobviewmodel, VALVARIAScreenFactoryKeys.AFAMMCSegmentProbabilityPlotScreen);
                    return tmpmcsegprobviewmodel;
                case "mc-prop":
                    // Same MC filtering as the segment plot. This view model receives no property
                    // list.
                    this.FilterAssayWithCCMethodForMCPlot(ref tempUuidList);
                    AFAMMCPropertyProfilePlotViewModel tmpmcpropProfileviewmodel = _container.Resolve<IValvariaViewModel>("AFAMMCPropertyProfilePlotViewModel")
                        as AFAMMCPropertyProfilePlotViewModel;
                    this.tmpscreenindex = GetNewScreenIndexOfType(tmpmcpropProfileviewmodel.plottype);
                    tmpmcpropProfileviewmodel.ScreenIndex = tmpscreenindex;
                    tmpmcpropProfileviewmodel.InitGraphParameters.AssayUuidList = tempUuidList;
                    this.CreateNewScreenOfType(PlotType.MCPropertyProfilePlot, VALVARIAPlotResource.MCPropertyProfileFullName,
                        tmpmcpropProfileviewmodel, VALVARIAScreenFactoryKeys.AFAMMCPropertyProfilePlotScreen);
                    return tmpmcpropProfileviewmodel;
                case "residual":
                    // Same MC filtering. The residual plot also gets assays only, with no property
                    // list.
                    this.FilterAssayWithCCMethodForMCPlot(ref tempUuidList);
                    AFAMMCResidualPlotViewModel tmpmcResidualviewmodel = _container.Resolve<IValvariaViewModel>("AFAMMCResidualPlotViewModel")
                                            as AFAMMCResidualPlotViewModel;
                    this.tmpscreenindex = GetNewScreenIndexOfType(tmpmcResidualviewmodel.plottype);
                    tmpmcResidualviewmodel.ScreenIndex = tmpscreenindex;
                    tmpmcResidualviewmodel.InitGraphParameters.AssayUuidList = tempUuidList;
                    this.CreateNewScreenOfType(PlotType.MCResidualPlot, VALVARIAPlotResource.ResidualFullName,
                        tmpmcResidualviewmodel, VALVARIAScreenFactoryKeys.AFAMMCResidualPlotScreen);
                    return tmpmcResidualviewmodel;
                case "mol-dist":
                    this.FilterAssayWithCCMethodForMCPlot(ref tempUuidList);

                    // The kind of objs[1] chooses the plot. A segment list opens the molecular
                    // distribution plot with all of those segments. Anything else, including the
                    // padded null, opens the results plot in MC node mode.
                    if (objs[1] is List<MCSegmentObject>)
                    {
                        AFAMMCMolDistPlotViewModel tmpmcMolDistviewmodel = _container.Resolve<IValvariaViewModel>("AFAMMCMolDistPlotViewModel")
                                                                                    as AFAMMCMolDistPlotViewModel;
                        this.tmpscreenindex = GetNewScreenIndexOfType(tmpmcMolDistviewmodel.plottype);
                        tmpmcMolDistviewmodel.ScreenIndex = tmpscreenindex;
                        tmpmcMolDistviewmodel.InitGraphParameters.AssayUuidList = tempUuidList;
                        tmpmcMolDistviewmodel.InitGraphParameters.selectedMcSegments = objs[1] as List<MCSegmentObject>;
                        this.CreateNewScreenOfType(PlotType.MCMolDistPlot, VALVARIAPlotResource.MolecularDistributionFullName,
                            tmpmcMolDistviewmodel, VALVARIAScreenFactoryKeys.AFAMMCMolDistPlotScreen);
                        return tmpmcMolDistviewmodel;
                    }
                    else
                    {
                        AFAMMCMolDistResultPlotViewModel tmpmcMolDistResultvm = _container.Resolve<IValvariaViewModel>("AFAMMCMolDistResultPlotViewModel")
                                                                                    as AFAMMCMolDistResultPlotViewModel;
                        this.tmpscreenindex = GetNewScreenIndexOfType(tmpmcMolDistResultvm.plottype);
                        tmpmcMolDistResultvm.ScreenIndex = tmpscreenindex;
                        tmpmcMolDistResultvm.InitGraphParameters.AssayUuidList = tempUuidList;
                        tmpmcMolDistResultvm.InitGraphParameters.IsMCNodeMode = true;
                        this.CreateNewScreenOfType(PlotType.MCMolDistResultPlot, VALVARIAPlotResource.MolecularDistributionResultsFullName,
                            tmpmcMolDistResultvm, VALVARIAScreenFactoryKeys.AFAMMCMolDistResultPlotScreen);
                        return tmpmcMolDistResultvm;
                    }
                case "mcpna":
                    // This is the one MC case that also passes the parsed property list after
                    // filtering.
                    this.FilterAssayWithCCMethodForMCPlot(ref tempUuidList);
                    AFAMMCPNAPlotViewModel tmpmcpnaviewmodel = _container.Resolve<IValvariaViewModel>("AFAMMCPNAPlotViewModel")
                                            as AFAMMCPNAPlotViewModel;
                    this.tmpscreenindex = GetNewScreenIndexOfType(tmpmcpnaviewmodel.plottype);
                    tmpmcpnaviewmodel.ScreenIndex = tmpscreenindex;
                    tmpmcpnaviewmodel.InitGraphParameters.AssayUuidList = tempUuidList;
                    tmpmcpnaviewmodel.InitGraphParameters.Proplist = tempPropTagList;
                    this.CreateNewScreenOfType(PlotType.MCPNAPlot, VALVARIAPlotResource.MolecularPNAFullName, tmpmcpnaviewmodel, VALVARIAScreenFactoryKeys.AFAMMCPNAPlotScreen);
                    return tmpmcpnaviewmodel;
                case "bubble":
                    VALVARIABubblePlotViewModel tmpBubbleviewmodel = _container.Resolve<IValvariaViewModel>("VALVARIABubblePlotViewModel")
                                            as VALVARIABubblePlotViewModel;
                    this.tmpscreenindex = GetNewScreenIndexOfType(tmpBubbleviewmodel.plottype);
                    tmpBubbleviewmodel.ScreenIndex = tmpscreenindex;
                    tmpBubbleviewmodel.InitGraphParameters.AssayUuidList = tempUuidList;
                    tmpBubbleviewmodel.InitGraphParameters.Proplist = tempPropTagList;
                    this.CreateNewScreenOfType(PlotType.BubblePlot, VALVARIAPlotResource.BubblePlot,
                        tmpBubbleviewmodel, VALVARIAScreenFactoryKeys.VALVARIABubblePlotScreen);
                    return tmpBubbleviewmodel;

                // Unknown keywords return null. No screen number is taken and no event is
                // published.
                default:
                    return null;
            }
        }

        /// <summary>
        /// Removes from assayList, in place, each uuid that has no assay in the current case and
        /// each uuid whose assay lacks molecular characterization. Matches are gathered first and
        /// removed afterwards, because removing from a List&lt;T&gt; while it is being enumerated
        /// throws InvalidOperationException. Every assay in the case must be castable to
        /// IValvariaObject to compare uuids. Example: {A, B, C} where B is missing and C is not
        /// characterized leaves {A}.
        /// </summary>
        private void FilterAssayWithCCMethodForMCPlot(ref List<Guid> assayList)
        {
            List<Guid> listToRemove = new List<Guid>();

            IValvariaCase currentCase = _container.Resolve<IValvariaDocument>().GetCurrentCase();
            foreach (Guid assayID in assayList)
            {
                IValvariaAssay tmpalyAssay = currentCase.Assays.FirstOrDefault(a => ((IValvariaObject)a).uuid == assayID);
                if (tmpalyAssay == null)
                {
                    listToRemove.Add(assayID);
                }
                else if (!tmpalyAssay.MolecularCharacterization)
                {
                    listToRemove.Add(assayID);
                }
            }

            // A duplicated uuid is collected once per occurrence, so every copy of it is removed.
            if (listToRemove.Count > 0)
            {
                foreach (Guid assayID in listToRemove)
                    assayList.Remove(assayID);
            }
        }

        /// <summary>
        /// Wraps the view model in a screen subject and publishes a ShowScreenEvent that asks for a
        /// new tab. Both the caption and the pane name include the current tmpscreenindex, so the
        /// second Cut Yield screen is captioned with its full name, the pane-tab word and " - 2".
        /// </summary>
        private void CreateNewScreenOfType(PlotType plottype,string plottypefullname, IValvariaViewModel viewmodel, string factory)
        {
            var screenSubject = new CasePlotScreenSubject
            {
                AdditionalString = plottype.ToString(),
                FactoryKey=factory,
                ViewModel= viewmodel,
                DisplayText = plottypefullname + " " + VALVARIAPlotResource.PlotNameOnPaneTab + " - " + tmpscreenindex.ToString() ,
            };

            var args = new ShowScreenEventArgs
            {
                ScreenFactoryKey = screenSubject.FactoryKey,
                ScreenSubject = screenSubject
            };

            var screenOptions = new ShowScreenOptions()
            {
                CreateNewTab = true,
                PaneName = VALVARIABasicViewModel.MakeLegalPaneName(screenSubject.FactoryKey + tmpscreenindex.ToString()),
                ReuseExisting = ShowScreenReuseOptions.ReuseScreen
            };
            args.ApplyShowScreenOptions(screenOptions);
            // Set after the options are applied, so the screen is redisplayed even when an
            // existing one is reused.
            args.ForceRedisplay = true;
            _eventAggregator.GetEvent<ShowScreenEvent>().Publish(args);
        }

        /// <summary>
        /// Maps each data tag's property parameter onto a flat PlotProperty, one entry per tag and
        /// in the same order. Anything that is not a List&lt;VALVARIADataTag&gt;, including null or
        /// an empty list, yields an empty list and never null.
        /// </summary>
        public List<PlotProperty> ParsePlotPropertyFromPropTagList(object tempPropTagList)
        {
            List<VALVARIADataTag> tmpTgaList = tempPropTagList as List<VALVARIADataTag>;
            List<PlotProperty> tmpproplist = new List<PlotProperty>();
            if (tmpTgaList != null && tmpTgaList.Count > 0)
            {
                foreach (var tmp in tmpTgaList)
                {
                    var tmpplotprop = new PlotProperty();
                    tmpplotprop.Group = tmp.PropertyParameter.Group;
                    tmpplotprop.Property = tmp.PropertyParameter.PropertyName;
                    tmpplotprop.Unit = tmp.PropertyParameter.UnitValue;
                    tmpplotprop.ParaName = tmp.PropertyParameter.ParameterName;
                    // The parameter value is stored as text through ToString, while the other
                    // fields are copied as they stand.
                    tmpplotprop.ParaValue = tmp.PropertyParameter.ParameterValue.ToString();
                    tmpplotprop.ParaUnitValue = tmp.PropertyParameter.ParameterUnitValue;
                    tmpplotprop.DimensionName = tmp.PropertyParameter.DimensionName;
                    tmpplotprop.Method = tmp.PropertyParameter.Method;
                    tmpproplist.Add(tmpplotprop);

                }
            }

            return tmpproplist;
        }

        /// <summary>
        /// Fills the shared table the first time it is called, seeding every listed plot type with
        /// index 0 so that the first screen of each type gets number 1. The flag makes later calls
        /// return at once, since Dictionary.Add would throw on a key already present.
        /// </summary>
        private void InitScreenIndexDictionary()
        {
            if (HasInitlizedScreenIndexDictionary)
            {
                return;
            }
            ScreenIndexDictionary.Add(PlotType.CutDistillationPlot, new List<Int32>() { 0 });
            ScreenIndexDictionary.Add(PlotType.CutPropertyPlot, new List<Int32>() { 0 });
            ScreenIndexDictionary.Add(PlotType.CutQualityPlot, new List<Int32>() { 0 });
            ScreenIndexDictionary.Add(PlotType.CutViscosityPlot, new List<Int32>() { 0 });
            ScreenIndexDictionary.Add(PlotType.CutYieldPlot, new List<Int32>() { 0 });
            ScreenIndexDictionary.Add(PlotType.PNAPlot, new List<Int32>() { 0 });
            ScreenIndexDictionary.Add(PlotType.PropertyProfilePlot, new List<Int32>() { 0 });
            ScreenIndexDictionary.Add(PlotType.ReCutPropertyProfile, new List<Int32>() { 0 });
            ScreenIndexDictionary.Add(PlotType.ViscosityTemperaturePlot, new List<Int32>() { 0 });

            ScreenIndexDictionary.Add(PlotType.MCSegmentProbabilityPlot, new List<Int32>() { 0 });
            ScreenIndexDictionary.Add(PlotType.MCPropertyProfilePlot, new List<Int32>() { 0 });
            ScreenIndexDictionary.Add(PlotType.MCResidualPlot, new List<Int32>() { 0 });
            ScreenIndexDictionary.Add(PlotType.MCPNAPlot, new List<Int32>() { 0 });
            ScreenIndexDictionary.Add(PlotType.MCMolDistPlot, new List<Int32>() { 0 });
            ScreenIndexDictionary.Add(PlotType.MCMolDistResultPlot, new List<Int32>() { 0 });
            ScreenIndexDictionary.Add(PlotType.BubbleFlotPlot, new List<Int32>() { 0 });
            HasInitlizedScreenIndexDictionary = true;
        }

        /// <summary>
        /// Returns one more than the highest index recorded for the type, and records that new
        /// index as used. Example: {0, 1, 3} gives 4. After 3 is removed, {0, 1} gives 2. A gap
        /// below the maximum, such as 2 in {0, 1, 3}, is not filled. If even 0 has been removed,
        /// the empty list gives 0. A type missing from the table gets -1 and nothing is recorded.
        /// </summary>
        private static int GetNewScreenIndexOfType(PlotType plottype)
        {
            if (!ScreenIndexDictionary.ContainsKey(plottype))
            {
                return -1;
            }
            // Local variable that starts below any stored index. It is separate from the instance
            // field of the same name.
            int tmpscreenindex = -1;
            foreach (var tmpid in ScreenIndexDictionary[plottype])
            {
                if(tmpscreenindex<tmpid)
                {
                    //tmpscreenindex should be the max index of the current available one.
                    tmpscreenindex = tmpid;
                }
            }
            ScreenIndexDictionary[plottype].Add(tmpscreenindex + 1);
            return (tmpscreenindex + 1);
        }

        /// <summary>
        /// Frees a screen number so that later allocations can reuse it once it is again the
        /// highest. Unknown types and numbers that are not in use are ignored, and only one copy is
        /// removed.
        /// </summary>
        public static void RemoveScreenIndexOfType(PlotType plottype, int number)
        {
            if (!ScreenIndexDictionary.ContainsKey(plottype))
            {
                return;
            }
            if (ScreenIndexDictionary[plottype].Contains(number))
            {
                ScreenIndexDictionary[plottype].Remove(number);
            }
        }

        /// <summary>
        /// Marks a number as used again. It adds nothing for unknown types or for numbers already
        /// present, so the list never holds duplicates through this path.
        /// </summary>
        public static void AddBackScreenIndexOfType(PlotType plottype, int number)
        {
            if (ScreenIndexDictionary.ContainsKey(plottype) && !ScreenIndexDictionary[plottype].Contains(number))
            {
                ScreenIndexDictionary[plottype].Add(number);
            }
        }

        /// <summary>
        /// Static, so every manager instance and the static helpers share one set of used numbers
        /// per plot type.
        /// </summary>
        private static Dictionary<PlotType, List<Int32>> ScreenIndexDictionary = new Dictionary<PlotType, List<Int32>>();
        /// <summary>
        /// Set once seeding is done, so further constructions skip it.
        /// </summary>
        private static bool HasInitlizedScreenIndexDictionary = false;
    }
}
