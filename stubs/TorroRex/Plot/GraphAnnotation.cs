// Stand-in for the host's plot control annotations: IGraphAnnotation, IGraphTextAnnotation, GraphTextAnnotation, AnnotationContent, AnnotationPositionInfo.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace BelneLia.Visualisation.Controls.Plot
{
    public interface IGraphAnnotation
    {
        AnnotationContent Content { get; }
        GraphElementPosition ContentAnchor { get; set; }
        AnnotationZOrder ZOrder { get; set; }
        bool Visible { get; set; }
        AnnotationPositionInfo PositionInfo { get; }
        void SetPosition(object x, object y, PlotAxisID xAxis, PlotAxisID yAxis);
        void SetPosition(double x, double y, IDataSeries series);
        void SetPosition(Point position, AnnotationRelativeTo relativeTo);
    }

    public interface IGraphTextAnnotation : IGraphAnnotation
    {
        string Text { get; set; }
        double PointSize { get; set; }
        FontFamily FontFamily { get; set; }
        Color Colour { get; set; }
    }

    public class GraphTextAnnotation : IGraphTextAnnotation
    {
        public GraphTextAnnotation(Graph graph)
        {
            Content = new AnnotationContent();
            PositionInfo = new AnnotationPositionInfo();
            Visible = true;
            Colour = Colors.Black;
            PointSize = 12;
        }

        public AnnotationContent Content { get; }

        public GraphElementPosition ContentAnchor { get; set; }

        public AnnotationZOrder ZOrder { get; set; }

        public bool Visible { get; set; }

        public AnnotationPositionInfo PositionInfo { get; }

        public string Text { get; set; }

        public double PointSize { get; set; }

        public FontFamily FontFamily { get; set; }

        public Color Colour { get; set; }

        public void SetPosition(object x, object y, PlotAxisID xAxis, PlotAxisID yAxis)
        {
            PositionInfo.XValue = x;
            PositionInfo.YValue = y;
        }

        public void SetPosition(double x, double y, IDataSeries series)
        {
            PositionInfo.XValue = x;
            PositionInfo.YValue = y;
        }

        public void SetPosition(Point position, AnnotationRelativeTo relativeTo)
        {
            PositionInfo.XValue = position.X;
            PositionInfo.YValue = position.Y;
        }
    }

    public class AnnotationPositionInfo
    {
        public AnnotationPositionInfo()
        {
            XValue = 0.0;
            YValue = 0.0;
        }

        public object XValue { get; internal set; }

        public object YValue { get; internal set; }
    }

    public class AnnotationContent : Canvas
    {
        public void AddChild(UIElement child, Point position)
        {
            SetLeft(child, position.X);
            SetTop(child, position.Y);
            Children.Add(child);
        }
    }
}
