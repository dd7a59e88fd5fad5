using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using BelneLia.Visualisation.Controls.Plot;

namespace BelneLia.TorroRex.PlotScreen
{
    /// <summary>
    /// The visual child of a plot text annotation. It keeps the annotation it belongs to and the
    /// rotation that the annotation's content is drawn with. It is a borderless, transparent,
    /// read-only text box, so it shows its own text (the annotation editor's text) and nothing
    /// else, and an empty one is invisible behind an annotation that draws its own text.
    /// </summary>
    public class PlotTextBox : TextBox
    {
        private readonly RotateTransform _RT = new RotateTransform(0.0);

        public PlotTextBox()
        {
            this.IsReadOnly = true;
            this.Focusable = false;
            this.IsTabStop = false;
            this.Cursor = Cursors.Arrow;
            this.Background = Brushes.Transparent;
            this.BorderBrush = Brushes.Transparent;
            this.BorderThickness = new Thickness(0);
            this.Padding = new Thickness(0);
        }

        public IGraphTextAnnotation annotation { get; set; }

        /// <summary>
        /// The annotation's content is given this same instance as its render transform, so
        /// changing Angle turns the content.
        /// </summary>
        public RotateTransform RT
        {
            get { return _RT; }
        }
    }
}
