// Stand-in for the host's screen subjects and screen keys: VALVARIAScreenSubject, CasePlotScreenSubject, VALVARIAScreenFactoryKeys.
using BelneLia.Visualisation.CommonShell;

namespace BelneLia.TorroRex.UI.Infrastructure
{
    public class VALVARIAScreenSubject : ScreenSubject
    {
        public IValvariaViewModel ViewModel { get; set; }

        public string ViewModelSID
        {
            get { return ViewModel == null ? null : ViewModel.SID; }
        }

        public string FactoryKey { get; set; }

        public string DisplayText { get; set; }

        public string AdditionalString { get; set; }
    }

    public class CasePlotScreenSubject : VALVARIAScreenSubject
    {
    }

    public static class VALVARIAScreenFactoryKeys
    {
        public const string VALVARIACutDistillationPlotScreen = "VALVARIACutDistillationPlotScreen";
        public const string VALVARIACutPropertyPlotScreen = "VALVARIACutPropertyPlotScreen";
        public const string VALVARIAViscosityTemperaturePlotScreen = "VALVARIAViscosityTemperaturePlotScreen";
        public const string VALVARIACutYieldPlotScreen = "VALVARIACutYieldPlotScreen";
        public const string AFAMPNAPlotScreen = "AFAMPNAPlotScreen";
        public const string VALVARIAPropertyProfilePlotScreen = "VALVARIAPropertyProfilePlotScreen";
        public const string VALVARIACutViscosityPlotScreen = "VALVARIACutViscosityPlotScreen";
        public const string VALVARIAReCutPropertyProfilePlotScreen = "VALVARIAReCutPropertyProfilePlotScreen";
        public const string VALVARIACutQualityPlotScreen = "VALVARIACutQualityPlotScreen";
        public const string AFAMMCSegmentProbabilityPlotScreen = "AFAMMCSegmentProbabilityPlotScreen";
        public const string AFAMMCPropertyProfilePlotScreen = "AFAMMCPropertyProfilePlotScreen";
        public const string AFAMMCResidualPlotScreen = "AFAMMCResidualPlotScreen";
        public const string AFAMMCMolDistPlotScreen = "AFAMMCMolDistPlotScreen";
        public const string AFAMMCMolDistResultPlotScreen = "AFAMMCMolDistResultPlotScreen";
        public const string AFAMMCPNAPlotScreen = "AFAMMCPNAPlotScreen";
        public const string VALVARIABubblePlotScreen = "VALVARIABubblePlotScreen";
    }
}
