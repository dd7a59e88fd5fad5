// Stand-in for the host's plot control visuals: PlotCanvasBase, PlotFrameVisual, AxesVisual, PlotPen.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace BelneLia.Visualisation.Controls.Plot
{
    public class PlotCanvasBase : Canvas
    {
        public Rect RenderArea { get; set; }
    }

    public class PlotFrameVisual : PlotCanvasBase
    {
        public Rectangle AddRectangle(PlotPen pen, Rect rect)
        {
            var rectangle = new Rectangle
            {
                Width = rect.Width,
                Height = rect.Height,
                Fill = pen.Fill,
                Stroke = new SolidColorBrush(pen.StrokeColour),
                StrokeThickness = pen.StrokeThickness
            };
            SetLeft(rectangle, rect.X);
            SetTop(rectangle, rect.Y);
            Children.Add(rectangle);
            return rectangle;
        }

        public void RemoveChild(UIElement child)
        {
            if (child != null)
                Children.Remove(child);
        }
    }

    public class AxesVisual : FrameworkElement
    {
        public Rect PlotArea { get; set; }
    }

    public class PlotPen
    {
        public PlotPen(Color colour)
        {
            StrokeColour = colour;
            StrokeThickness = 1;
        }

        public Color StrokeColour { get; set; }

        public double StrokeThickness { get; set; }

        public Brush Fill { get; set; }
    }
}
