// Stand-in for the host's plot contracts and plot data: IValvariaPlotManager, IValvariaPlotGenerator, PlotType, PlotProperty, MCSegmentObject.
using System;
using System.Windows.Media;

namespace BelneLia.TorroRex.UI.Infrastructure
{
    public interface IValvariaPlotManager
    {
        IValvariaViewModel CreateOrActivePlotScreen(string plottype, object obj);
    }

    public interface IValvariaPlotGenerator
    {
        void GeneratePlotControl(string plottype, object obj, Guid streamAssayGuid);

        void InitPlotGraph(IValvariaViewModel plotvm);
    }

    // The plot manager numbers tabs by the first name of each kind; a view model's own spelling of
    // its kind is an alias of that name, so one kind has one value.
    public enum PlotType
    {
        CutDistillationPlot,

        CutPropertyPlot,
        Cutproperty = CutPropertyPlot,

        CutQualityPlot,
        LineGraph = CutQualityPlot,

        CutViscosityPlot,
        ViscosityTemperature = CutViscosityPlot,

        CutYieldPlot,
        CutYield = CutYieldPlot,

        PNAPlot,
        PropertyProfilePlot,
        ReCutPropertyProfile,
        ViscosityTemperaturePlot,
        MCSegmentProbabilityPlot,

        MCPropertyProfilePlot,
        REG_PROPERTY = MCPropertyProfilePlot,

        MCResidualPlot,
        ResidualPlot = MCResidualPlot,

        MCPNAPlot,

        MCMolDistPlot,
        PnA = MCMolDistPlot,

        MCMolDistResultPlot,
        AFAMMCMolDistResultPlotViewModel = MCMolDistResultPlot,

        BubblePlot,
        BubbleFlotPlot = BubblePlot,

        CutDistillation,
        PropertyProfile,
        CutViscosity,
        PNA,
        SegmentProbability,
        MolecularDistribution,
        MolecularDistributionResults,
        MolecularPNA,
        MCPropertyProfile,
        Residual,

        BulkPropertyCurveByCutType,
        IndividualFractionPropertyCurve,
        IndividualFractionTotalProductDistribution,
        BulkPropertyCurveByCutWithLibrary,
        IndividualFractionPropertyCurveWithLibrary,
        WetAssayPODCurve,
        WetAssayHCCurve,
        WetAssayHCCurveWithKNet,
        WetAssayHCCurveWithKPounds,
    }

    public class PlotProperty
    {
        public string DimensionName;

        public string Group;

        public string Method;

        public string ParaName;

        public string ParaUnitValue;

        public string ParaValue;

        public string Property;

        public string Unit;
    }

    public class MCSegmentObject
    {
        public string ClassName { get; set; }

        public string SegmentName { get; set; }

        public string SegmentTag { get; set; }

        public ImageSource Image { get; set; }
    }
}
