using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Infragistics.Windows.Ribbon;

namespace BelneLia.TorroRex.PlotScreen
{
    /// <summary>
    /// Interaction logic for SegmentProbabilityPlotRibbon.xaml. The tools are bound to the
    /// segment-probability view model; picking another class or segment redraws the plot.
    /// </summary>
    public partial class SegmentProbabilityPlotRibbon : XamRibbon
    {
        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register("ViewModel",
                                                                                                  typeof(AFAMMCSegmentProbabilityPlotViewModel),
                                                                                                  typeof(SegmentProbabilityPlotRibbon),
                                                                                                  new UIPropertyMetadata(null));

        public AFAMMCSegmentProbabilityPlotViewModel ViewModel
        {
            get { return (AFAMMCSegmentProbabilityPlotViewModel)GetValue(ViewModelProperty); }
            set { SetValue(ViewModelProperty, value); }
        }

        public SegmentProbabilityPlotRibbon()
        {
            InitializeComponent();

            // For when return key pressed, lose focus for XMin..?, and show error tool tips.
            this.XMin.SetValue(FrameworkElement.StyleProperty, this.FindResource("ErrorTipsStyle"));
            this.XMax.SetValue(FrameworkElement.StyleProperty, this.FindResource("ErrorTipsStyle"));
            this.YMin.SetValue(FrameworkElement.StyleProperty, this.FindResource("ErrorTipsStyle"));
            this.YMax.SetValue(FrameworkElement.StyleProperty, this.FindResource("ErrorTipsStyle"));

            // Needed to keep ribbon tab open.
            this.Format.IsVisibleChanged += new DependencyPropertyChangedEventHandler(Format_IsVisibleChanged);
        }

        private void Format_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.Format.IsVisible)
            {
                this.Format.IsSelected = true;
            }
        }

        /// <summary>
        /// Only a pick the user makes from an open drop-down redraws; the binding has already put
        /// the new class or segment into the view model, so the redraw is queued behind it.
        /// </summary>
        private void Combo_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            ComboEditorTool combo = sender as ComboEditorTool;
            if (combo == null || !combo.IsDropDownOpen)
            {
                return;
            }
            AFAMMCSegmentProbabilityPlotViewModel viewModel = this.ViewModel;
            if (viewModel == null)
            {
                return;
            }
            ThreadStart threadStart = () =>
            {
                viewModel.OnClassOrSegmentSelectionChange();
            };
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, threadStart);
        }

        private void Enter_KeyDown(object sender, KeyEventArgs e)
        {
            TextEditorTool tool = sender as TextEditorTool;
            if (e.Key == Key.Return)
            {
                tool.Focus();
                e.Handled = true;
            }
        }
    }
}
