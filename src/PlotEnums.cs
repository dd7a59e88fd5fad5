/*
 * Enumerations of plot options: the source, x-axis quantity, y basis and y format for the
 * ValvariaMcMolDist plot, along with cut kinds, data series kinds and series plot kinds. Every
 * member has an explicit integer value numbered from zero, so casting to int yields these fixed
 * values.
 */
namespace BelneLia.TorroRex.PlotScreen
{
    public enum ValvariaMcMolDistSourceType
    {
        Class = 0,
        WholeCrude = 1,
    }

    public enum ValvariaMcMolDistXType
    {
        CN = 0,
        NBP = 1,
        SLD = 2,
    }

    public enum ValvariaMcMolDistYBasisType
    {
        Mole = 0,
        Mass = 1,
        Volume = 2,
    }

    public enum ValvariaMcMolDistYFormatType
    {
        Differential = 0,
        Integral = 1,
    }

    public enum CutType
    {
        Raw = 0,
        Caculated = 1,
        Micro = 2,
        Others = 3,
    }

    public enum DataSeriesType
    {
        input = 0,
        clac = 1,
        curve = 2,
        guide = 3,
    }

    public enum SeriesPlotType
    {
        Raw = 0,
        Calc = 1,
        Curve = 2,
        GuidePoint = 3,
        None = 4,
    }
}
