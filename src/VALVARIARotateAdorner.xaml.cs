/*
 * Window that rotates a plot text annotation with a slider. It starts the slider at the current
 * angle. On each change it writes the angle back, reapplies the rotation to the annotation content
 * and asks the view model to redraw.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace BelneLia.TorroRex.PlotScreen
{
    /// <summary>
    /// Interaction logic for VALVARIARotateAdorner.xaml
    /// </summary>
    public partial class VALVARIARotateAdorner : Window
    {
        VALVARIAAnnotationEditorVM VM;
        PlotTextBox PTB = new PlotTextBox();

        public VALVARIARotateAdorner(PlotTextBox ptb, VALVARIAAnnotationEditorVM vm)
        {
            InitializeComponent();
            PTB = ptb;
            VM = vm;

            // Runs after PTB and VM are set, because changing Value can raise the handler below,
            // which reads both.
            Slider1.Value = ptb.RT.Angle;
        }

        private void Slder1_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            var slider = sender as Slider;

            // With no annotation the change is ignored.
            if (PTB.annotation != null)
            {
                PTB.RT.Angle = slider.Value;
                ((UIElement)PTB.annotation.Content).RenderTransform = PTB.RT as RotateTransform;
                VM.PlotRefresh();
            }
        }
    }
}
