// Stand-in for the host's assay calculations: IValvariaCalculateAssay, IValvariaPlotsForRecut, Overlaps and the recut mapping and result lists.
// Overlaps is a plain stand-in for the host's distillation engine: no assay is distilled; a cut's temperature at each
// yield lies straight between its mapped lower and upper temperatures, and each cut tag takes an equal share of the flow.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Unity;

namespace BelneLia.TorroRex.Infrastructure
{
    public interface IValvariaCalculateAssay
    {
        void RetrieveMCCalcBoundariesForBubblePlot(IValvariaAssay assay, List<string> classes, string basis, double startT, double endT, int maxPointPeak, ref double xMin, ref double xMax, ref double yMin, ref double yMax);

        void RetrieveMCExpDataBoundariesForBubblePlot(IValvariaAssay assay, List<string> classes, string basis, double startT, double endT, int maxPointPeak, ref double xMin, ref double xMax, ref double yMin, ref double yMax);

        int[][] RetrieveMCExpDataForBubblePlot(IValvariaAssay assay, List<string> classes, string basis, double startT, double endT, int maxPointPeak, ref double maxC, bool normalization = false);

        int[][] RetrieveMCCalcMassFracForBubblePlot(IValvariaAssay assay, List<string> classes, string basis, double startT, double endT, int maxPointPeak, double maxC, bool normalization = false);

        List<Point> MCPlotMoleculeClass(IValvariaAssay assay, string className, IValvariaPropertyInstance xType, string yBasis, string yUnit, bool differential, bool wholeCrude, bool flag);

        Dictionary<int, double> PlotSegmentProbability(IValvariaAssay assay, int molDistributionIndex);
    }

    public interface IValvariaPlotsForRecut
    {
        string GetOverlapUnit();

        List<string> FindCutTemperatureRangeByTag(string cutTag);

        bool IsSharpSeparation();

        string GetCutTemperatureUnit();

        List<string> GetAvailableCutTagList();

        void UpdateCuttingResult(List<IValvariaAssay> assays);

        void GetDistTemp(string assayName, string cutTagName, string feedName, out double[] disTemp, out double wtFlow);

        void SetDistYield(string assayName, string prodName, double[] distYield, int numDist);
    }

    public class VALVARIACutMapItem
    {
        public string Tag { get; set; }

        public string Unit { get; set; }

        public string Description { get; set; }

        public string IBP { get; set; }

        public string FBP { get; set; }
    }

    public class VALVARIACutMap
    {
        public List<VALVARIACutMapItem> Items { get; } = new List<VALVARIACutMapItem>();
    }

    public class VALVARIATowerMapItem
    {
        public string TowerName { get; set; }
    }

    public class VALVARIATowerMap
    {
        public List<VALVARIATowerMapItem> Items { get; } = new List<VALVARIATowerMapItem>();
    }

    public class VALVARIAServiceMapping
    {
        public string BranchName { get; set; }

        public bool IsSharpSeparation { get; set; }

        public VALVARIACutMap CutMap { get; } = new VALVARIACutMap();

        public VALVARIATowerMap TowerMap { get; } = new VALVARIATowerMap();
    }

    public class VALVARIARecuttingResult
    {
        public string PropTag { get; set; }

        public string PropName { get; set; }
    }

    public class VALVARIARecuttingResultList
    {
        public List<VALVARIARecuttingResult> Results { get; } = new List<VALVARIARecuttingResult>();
    }

    public class Overlaps
    {
        public Overlaps(IUnityContainer container, string branchName)
        {
        }

        public VALVARIAServiceMapping Mapping { get; set; }

        public List<string> AllCutTagList { get; set; }

        public List<string> MappedPropertyTags { get; set; }

        public Dictionary<string, string> PropInfo { get; set; }

        private readonly Dictionary<Tuple<string, string>, double[]> distYields = new Dictionary<Tuple<string, string>, double[]>();

        // Nothing to work out ahead: GetDistTemp reads the cut map itself.
        public void ShortCutDistillationForAMInWorkThreadFromOOMF_MultiTower(List<IValvariaAssay> assays)
        {
        }

        // For each yield (in %) stored for the assay and cut, the temperature that far between the cut's lower and
        // upper temperatures (NaN when a bound is not a number, e.g. "IBP"); the flow is 100 % over the cut tags.
        public void GetDistTemp(string assayName, string cutTagName, out double[] disTemp, out double wtFlow)
        {
            double[] yields;
            distYields.TryGetValue(Tuple.Create(assayName, cutTagName), out yields);
            var cut = Mapping.CutMap.Items.FirstOrDefault(x => x.Tag == cutTagName);
            double lower, upper;
            if (yields == null || cut == null || !double.TryParse(cut.IBP, out lower) || !double.TryParse(cut.FBP, out upper))
            {
                lower = upper = double.NaN;
            }
            disTemp = (yields ?? new double[0]).Select(y => lower + (upper - lower) * y / 100).ToArray();
            wtFlow = AllCutTagList.Contains(cutTagName) ? 100.0 / AllCutTagList.Count : 0;
        }

        public void SetDistYield(string assayName, string prodName, double[] distYield, int numDist)
        {
            distYields[Tuple.Create(assayName, prodName)] = distYield.Take(numDist).ToArray();
        }
    }
}
