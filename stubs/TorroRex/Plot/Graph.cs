// Stand-in for the host's plot control graph model: IGraph, Graph, GraphAxes, GraphLayout, PlotRenderer.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Media;

namespace BelneLia.Visualisation.Controls.Plot
{
    public interface IGraph
    {
        string Title { get; set; }
        PlotAxesStyle AxesStyle { get; set; }
        GraphAxes Axes { get; }
    }

    public class Graph : IGraph
    {
        public Graph()
        {
            GraphLayout = new GraphLayout();
            Axes = new GraphAxes(GraphLayout, this);
            Renderer = new PlotRenderer(null);
            DataSeriesCollection = new DataSeriesCollection();
            AnnotationCollection = new Collection<IGraphAnnotation>();
            ScooterCollection = new Collection<object>();
            SliceCollection = new Collection<object>();
            TitleColour = Colors.Black;
        }

        public string Title { get; set; }

        public Color TitleColour { get; set; }

        public PlotAxesStyle AxesStyle { get; set; }

        public GraphAxes Axes { get; }

        public GraphLayout GraphLayout { get; }

        public PlotRenderer Renderer { get; }

        public IDataSeriesCollection DataSeriesCollection { get; }

        public IList<IGraphAnnotation> AnnotationCollection { get; }

        public IList<object> ScooterCollection { get; }

        public IList<object> SliceCollection { get; }

        public bool RefreshRequired { get; set; }

        public GraphElementPosition LegendPosition
        {
            get { return GraphLayout.LegendPosition; }
            set { GraphLayout.LegendPosition = value; }
        }

        public Point FloatingLegendPosition
        {
            get { return GraphLayout.FloatingLegendPosition; }
            set { GraphLayout.FloatingLegendPosition = value; }
        }

        public IDataSeries NewDataSeries()
        {
            var series = new DataSeries();
            DataSeriesCollection.Add(series);
            return series;
        }
    }

    public class GraphAxes
    {
        private readonly Dictionary<PlotAxisID, IGraphAxis> _axes = new Dictionary<PlotAxisID, IGraphAxis>();
        private readonly GraphLayout _layout;
        private readonly Graph _graph;

        internal GraphAxes(GraphLayout layout, Graph graph)
        {
            _layout = layout;
            _graph = graph;
            Renderer = new PlotRenderer(null);
            GetAxis(PlotAxisID.Bottom);
            GetAxis(PlotAxisID.Left);
            GetAxis(PlotAxisID.Right);
        }

        public PlotRenderer Renderer { get; }

        public IGraphAxis GetAxis(PlotAxisID id)
        {
            IGraphAxis axis;
            if (!_axes.TryGetValue(id, out axis))
            {
                axis = new GraphAxis(_graph, id);
                _axes.Add(id, axis);
            }
            return axis;
        }

        public void SetVisualElementVisibility(PlotAxisVisualElements element, bool visible)
        {
            foreach (IGraphAxis axis in _axes.Values)
            {
                axis.SetVisualElementVisibility(element, visible);
            }
        }

        public void ZoomReset()
        {
            _layout.Zoom = GraphLayout.NoZoom;
        }
    }

    public class GraphLayout
    {
        internal static readonly Rect NoZoom = new Rect(0, 0, 1, 1);

        public GraphLayout()
        {
            LegendFontFamily = new FontFamily("Segoe UI");
            LegendPointSize = 12;
            LegendColour = Colors.Black;
            Zoom = NoZoom;
        }

        public GraphElementPosition LegendPosition { get; set; }

        public Point FloatingLegendPosition { get; set; }

        public GraphTitlePosition TitlePosition { get; set; }

        public Color LegendColour { get; set; }

        public FontFamily LegendFontFamily { get; set; }

        public double LegendPointSize { get; set; }

        // The part of the graph in view, as fractions of the whole: (0, 0, 1, 1) when not zoomed.
        internal Rect Zoom { get; set; }

        public Rect GetZoom()
        {
            return Zoom;
        }
    }

    // The stand-in draws nothing, so only a frame has a visual: the canvas the control shows.
    public class PlotRenderer
    {
        internal PlotRenderer(UIElement visual)
        {
            Visual = visual;
        }

        public UIElement Visual { get; }
    }
}
