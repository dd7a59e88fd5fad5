// Stand-in for the host's plot control axes: IGraphAxis, GraphAxis, AxisDataRange, AxisLimit, AxisAnnotator, LinearAxisAnnotator, LogarithmicAxisAnnotator.
using System.Collections.Generic;
using System.Windows.Media;

namespace BelneLia.Visualisation.Controls.Plot
{
    public interface IGraphAxis
    {
        string Title { get; set; }
        PlotAxisScaling Scaling { get; set; }
        PlotAxisDataType DataType { get; set; }
        AxisAnnotator AxisAnnotator { get; set; }
        AxisDataRange DataRange { get; }
        List<string> LabelValues { get; set; }
        LabelOrientation LabelOrientation { get; set; }
        void SetVisualElementVisibility(PlotAxisVisualElements element, bool visible);
        void SetVisualElementColour(PlotAxisVisualElements element, Color colour);
    }

    public class GraphAxis : IGraphAxis
    {
        private readonly Dictionary<PlotAxisVisualElements, bool> _visibility = new Dictionary<PlotAxisVisualElements, bool>();
        private readonly Dictionary<PlotAxisVisualElements, Color> _colours = new Dictionary<PlotAxisVisualElements, Color>();

        public GraphAxis()
        {
            AxisAnnotator = new LinearAxisAnnotator();
            DataRange = new AxisDataRange();
        }

        public string Title { get; set; }

        public PlotAxisScaling Scaling { get; set; }

        public PlotAxisDataType DataType { get; set; }

        public AxisAnnotator AxisAnnotator { get; set; }

        public AxisDataRange DataRange { get; }

        public List<string> LabelValues { get; set; }

        public LabelOrientation LabelOrientation { get; set; }

        public void SetVisualElementVisibility(PlotAxisVisualElements element, bool visible)
        {
            _visibility[element] = visible;
        }

        public void SetVisualElementColour(PlotAxisVisualElements element, Color colour)
        {
            _colours[element] = colour;
        }
    }

    // The stand-in does not range the axes from the data: the range is what was last set.
    public class AxisDataRange
    {
        public AxisDataRange()
        {
            Minimum = new AxisLimit(false, 0);
            Maximum = new AxisLimit(false, 0);
        }

        public AxisLimit Minimum { get; private set; }

        public AxisLimit Maximum { get; private set; }

        public void SetAbsolute(double minimum, double maximum)
        {
            Minimum = new AxisLimit(true, minimum);
            Maximum = new AxisLimit(true, maximum);
        }
    }

    public class AxisLimit
    {
        public AxisLimit(bool valid, double value)
        {
            Valid = valid;
            Value = value;
        }

        public bool Valid { get; }

        public double Value { get; }
    }

    public class AxisAnnotator
    {
    }

    public class LinearAxisAnnotator : AxisAnnotator
    {
    }

    public class LogarithmicAxisAnnotator : AxisAnnotator
    {
    }
}
