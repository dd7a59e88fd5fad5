// Stand-in for the host's plot control series: IDataSeries, DataSeries, IDataSeriesCollection, DataSeriesCollection, IPlotDataStore, PlotDataStore, IDataPoint, DataPoint.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Media;

namespace BelneLia.Visualisation.Controls.Plot
{
    public interface IDataSeries
    {
        string Label { get; set; }
        Color LineColour { get; set; }
        Color SymbolColour { get; set; }
        Brush FillBrush { get; set; }
        LineStyle LineStyle { get; set; }
        SymbolStyle SymbolStyle { get; set; }
        double LineWidth { get; set; }
        double SymbolScale { get; set; }
        bool Visible { get; set; }
        object Tag { get; set; }
        IPlotDataStore DataSource { get; }
        bool GetVisualElementVisibility(PlotSeriesVisualElements element);
        void SetVisualElementVisibility(PlotSeriesVisualElements element, bool visible);
        void SetAxisMapping(PlotAxisID xAxis, PlotAxisID yAxis, PlotAxisID view);
    }

    public class DataSeries : IDataSeries
    {
        private readonly Dictionary<PlotSeriesVisualElements, bool> _visibility = new Dictionary<PlotSeriesVisualElements, bool>();

        public DataSeries()
        {
            LineColour = Colors.Black;
            SymbolColour = Colors.Black;
            LineWidth = 1;
            SymbolScale = 1;
            Visible = true;
            DataSource = new PlotDataStore();
            XAxis = PlotAxisID.Bottom;
            YAxis = PlotAxisID.Left;
        }

        public string Label { get; set; }

        public Color LineColour { get; set; }

        public Color SymbolColour { get; set; }

        public Brush FillBrush { get; set; }

        public LineStyle LineStyle { get; set; }

        public SymbolStyle SymbolStyle { get; set; }

        public double LineWidth { get; set; }

        public double SymbolScale { get; set; }

        public bool Visible { get; set; }

        public object Tag { get; set; }

        public IPlotDataStore DataSource { get; }

        public PlotAxisID XAxis { get; private set; }

        public PlotAxisID YAxis { get; private set; }

        public bool GetVisualElementVisibility(PlotSeriesVisualElements element)
        {
            bool visible;
            return !_visibility.TryGetValue(element, out visible) || visible;
        }

        public void SetVisualElementVisibility(PlotSeriesVisualElements element, bool visible)
        {
            _visibility[element] = visible;
        }

        public void SetAxisMapping(PlotAxisID xAxis, PlotAxisID yAxis, PlotAxisID view)
        {
            XAxis = xAxis;
            YAxis = yAxis;
        }
    }

    public interface IDataSeriesCollection : IList<IDataSeries>
    {
    }

    public class DataSeriesCollection : Collection<IDataSeries>, IDataSeriesCollection
    {
    }

    public interface IDataPoint
    {
        object X { get; }
        object Y { get; }
        double? Z { get; }
        bool NewSegment { get; }
        bool HideSymbol { get; set; }
    }

    public class DataPoint : IDataPoint
    {
        public DataPoint(object x, object y, double? z, string label, bool newSegment, object tag, bool hideSymbol)
        {
            X = x;
            Y = y;
            Z = z;
            Label = label;
            NewSegment = newSegment;
            Tag = tag;
            HideSymbol = hideSymbol;
        }

        public object X { get; }

        public object Y { get; }

        public double? Z { get; }

        public string Label { get; }

        public bool NewSegment { get; }

        public object Tag { get; }

        public bool HideSymbol { get; set; }
    }

    // The points keep the values as given: a category name, an int or a double.
    public interface IPlotDataStore : IList<IDataPoint>
    {
        PlotDataSourceType DataSourceType { get; set; }
        void AddPoint(object x, object y, string label = null, bool newSegment = false, object tag = null, bool hideSymbol = false);
        void AddPoint(object x, object y, double? z, string label, bool newSegment, object tag, bool hideSymbol);
    }

    public class PlotDataStore : List<IDataPoint>, IPlotDataStore
    {
        public PlotDataSourceType DataSourceType { get; set; }

        public void AddPoint(object x, object y, string label = null, bool newSegment = false, object tag = null, bool hideSymbol = false)
        {
            Add(new DataPoint(x, y, null, label, newSegment, tag, hideSymbol));
        }

        public void AddPoint(object x, object y, double? z, string label, bool newSegment, object tag, bool hideSymbol)
        {
            Add(new DataPoint(x, y, z, label, newSegment, tag, hideSymbol));
        }
    }
}
