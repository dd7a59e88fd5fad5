using System.Windows;
using Infragistics.Windows.Ribbon;

namespace BelneLia.TorroRex.PlotScreen
{
    /// <summary>
    /// Interaction logic for SetCutYieldPlotRibbon.xaml.
    /// </summary>
    public partial class SetCutYieldPlotRibbon : XamRibbon
    {
        /// <summary>
        /// ViewModel Property.
        /// </summary>
        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register("ViewModel", typeof(VALVARIACutYieldPlotViewModel), typeof(SetCutYieldPlotRibbon), new UIPropertyMetadata(null));
        /// <summary>
        /// Constructor for SetCutYieldPlotRibbon.
        /// </summary>
        public SetCutYieldPlotRibbon()
        {
            this.InitializeComponent();
            // Subscribed after InitializeComponent because Format is created from the XAML and is
            // null before that call.
            this.Format.IsVisibleChanged += new DependencyPropertyChangedEventHandler(this.Format_IsVisibleChanged);
        }

        /// <summary>
        /// Selects the format tab when it becomes visible.
        /// </summary>
        private void Format_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // IsVisibleChanged fires on both showing and hiding, so only the change to visible is
            // acted on.
            if (this.Format.IsVisible)
            {
                // Makes Format the active tab each time the ribbon becomes visible.
                this.Format.IsSelected = true;
            }
        }

        /// <summary>
        /// Gets or sets the View Model.
        /// </summary>
        public VALVARIACutYieldPlotViewModel ViewModel
        {
            get { return (VALVARIACutYieldPlotViewModel)this.GetValue(ViewModelProperty); }
            set { this.SetValue(ViewModelProperty, value); }
        }
    }
}
