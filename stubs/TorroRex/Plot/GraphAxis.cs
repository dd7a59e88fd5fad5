// Stand-in for the host's plot control axes: IGraphAxis, GraphAxis, AxisDataRange, AxisLimit, AxisAnnotator, LinearAxisAnnotator, LogarithmicAxisAnnotator.
using System;
using System.Collections.Generic;
using System.Linq;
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
        private readonly Graph _graph;
        private readonly PlotAxisID _id;
        private AxisDataRange _dataRange;

        internal GraphAxis(Graph graph, PlotAxisID id)
        {
            _graph = graph;
            _id = id;
            AxisAnnotator = new LinearAxisAnnotator();
            _dataRange = new AxisDataRange();
        }

        public string Title { get; set; }

        public PlotAxisScaling Scaling { get; set; }

        public PlotAxisDataType DataType { get; set; }

        public AxisAnnotator AxisAnnotator { get; set; }

        // On a manual range, the range last set; otherwise the least and greatest of the visible series' values mapped
        // to this axis (no range when there are none), which a later switch to manual keeps.
        public AxisDataRange DataRange
        {
            get
            {
                if (Scaling != PlotAxisScaling.Manual_Range)
                {
                    var values = _graph.DataSeriesCollection.OfType<DataSeries>().Where(s => s.Visible)
                        .SelectMany(s => s.DataSource.Select(p => s.XAxis == _id ? p.X : null)
                            .Concat(s.DataSource.Select(p => s.YAxis == _id ? p.Y : null)))
                        .Where(v => v is double || v is int).Select(Convert.ToDouble).Where(double.IsFinite).ToList();
                    _dataRange = new AxisDataRange();
                    if (values.Count > 0)
                        _dataRange.SetAbsolute(values.Min(), values.Max());
                }
                return _dataRange;
            }
        }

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
