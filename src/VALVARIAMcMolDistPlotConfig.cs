/*
 * Plain data holders for the molecular-distribution plot: the config groups source, X type and a Y
 * type made of format and basis, and the result holds three point lists named P, N and A.
 */
using System.Windows;
using System.Collections.Generic;

namespace BelneLia.TorroRex.PlotScreen
{
    public class ValvariaMcMolDistPlotConfig
    {
        public ValvariaMcMolDistSourceType SourceType { get; set; }
        public AfamcMolDistYType YType { get; set; }
        public ValvariaMcMolDistXType XType { get; set; }
    }

    public class AfamcMolDistYType
    {
        public ValvariaMcMolDistYFormatType FormatType { get; set; }
        public ValvariaMcMolDistYBasisType BasisType { get; set; }
    }

    public class ValvariaMcMolDistPlotResult
    {
        public List<Point> P { get; set; }
        public List<Point> N { get; set; }
        public List<Point> A { get; set; }
    }
}
