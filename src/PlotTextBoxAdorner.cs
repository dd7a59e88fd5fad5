/*
 * Adorner that marks each corner of the adorned element with a dot of radius 2, centered on the
 * corner so part of it falls outside the element.
 */
namespace BelneLia.TorroRex.PlotScreen
{
    using System.Windows;
    using System.Windows.Documents;
    using System.Windows.Media;


    public class PlotTextBoxAdorner : Adorner
    {
        public PlotTextBoxAdorner (UIElement adornedElement)
            : base(adornedElement)
        {
        }

        protected override void OnRender(DrawingContext drawingObj)
        {
            // DesiredSize gives a rect at (0,0); for a 100 by 20 element the dots sit at (0,0),
            // (100,0), (0,20) and (100,20).
            var rect1 = new Rect (this.AdornedElement.DesiredSize);
            var penColor = new SolidColorBrush (Colors.Black) { Opacity = 0.6 };
            var pen = new Pen (new SolidColorBrush (Colors.Black), 0.5);

            double dotRadious = 2;
            drawingObj.DrawEllipse (penColor, pen, rect1.TopLeft, dotRadious, dotRadious);
            drawingObj.DrawEllipse (penColor, pen, rect1.TopRight, dotRadious, dotRadious);

            drawingObj.DrawEllipse (penColor, pen, rect1.BottomLeft, dotRadious, dotRadious);
            drawingObj.DrawEllipse (penColor, pen, rect1.BottomRight, dotRadious, dotRadious);
        }
    }
}
