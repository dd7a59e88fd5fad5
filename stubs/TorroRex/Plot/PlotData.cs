// Stand-in for the host's plot export model: PlotData, PlotLine, PlotPoint.
using System.Collections.Generic;

namespace BelneLia.TorroRex.UI.Infrastructure
{
    public class PlotData
    {
        public PlotData()
        {
            PlotLineSeries = new List<PlotLine>();
        }

        public string PlotType { get; set; }

        public List<PlotLine> PlotLineSeries { get; }
    }

    public class PlotLine
    {
        public PlotLine()
        {
            Points = new List<PlotPoint>();
        }

        public string Label { get; set; }

        public bool Visible { get; set; }

        public object Tag { get; set; }

        public string XaxisName { get; set; }

        public string YaxisName { get; set; }

        public List<PlotPoint> Points { get; }
    }

    public class PlotPoint
    {
        public double? X { get; set; }

        public double? Y { get; set; }

        public bool NewSegment { get; set; }
    }
}
