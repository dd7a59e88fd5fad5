using System.Windows;
using System.Windows.Input;
using Infragistics.Windows.Ribbon;

namespace BelneLia.TorroRex.PlotScreen
{
    /// <summary>
    /// Interaction logic for SetCutDistillationPlotRibbon.xaml.
    /// </summary>
    public partial class SetCutDistillationPlotRibbon : XamRibbon
    {
        /// <summary>
        /// ViewModel Property.
        /// </summary>
        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register("ViewModel", typeof(VALVARIACutDistillationPlotViewModel), typeof(SetCutDistillationPlotRibbon), new UIPropertyMetadata(null));
        /// <summary>
        /// Initializes a new instance of the <see cref="SetCutDistillationPlotRibbon" /> class.
        /// </summary>
        public SetCutDistillationPlotRibbon()
        {
            this.InitializeComponent();
            // Styles are applied in code after InitializeComponent; FindResource throws if the
            // ErrorTipsStyle key cannot be found up the resource tree.
            this.XMin.SetValue(StyleProperty, this.FindResource("ErrorTipsStyle"));
            this.XMax.SetValue(StyleProperty, this.FindResource("ErrorTipsStyle"));
            this.YMin.SetValue(StyleProperty, this.FindResource("ErrorTipsStyle"));
            this.YMax.SetValue(StyleProperty, this.FindResource("ErrorTipsStyle"));
            // Format exists only after InitializeComponent, so the handler is attached here.
            this.Format.IsVisibleChanged += new DependencyPropertyChangedEventHandler(this.Format_IsVisibleChanged);
        }

        /// <summary>
        /// Selects the format tab when it becomes visible.
        /// </summary>
        private void Format_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Reacts only when the tab becomes visible, not when it is hidden.
            if (this.Format.IsVisible)
            {
                this.Format.IsSelected = true;
            }
        }

        /// <summary>
        /// Gets or sets the ViewModel.
        /// </summary>
        public VALVARIACutDistillationPlotViewModel ViewModel
        {
            get { return (VALVARIACutDistillationPlotViewModel)this.GetValue(ViewModelProperty); }
            set { this.SetValue(ViewModelProperty, value); }
        }

        /// <summary>
        /// To set focus to the editor after pressing enter key.
        /// </summary>
        /// <param name="sender">The Event Sender</param>
        /// <param name="e">The Key Event Args</param>
        private void Enter_KeyDown(object sender, KeyEventArgs e)
        {
            // The handler is wired only to TextEditorTool elements in the XAML; any other sender
            // would make this null.
            TextEditorTool textEditor = sender as TextEditorTool;

            if (e.Key == Key.Return)
            {
                textEditor.Focus();
                // Marking the preview event handled stops Return from reaching the editor itself.
                e.Handled = true;
            }
        }
    }
}
