/*
 * Code-behind for a ribbon that exposes a VALVARIACutPropertyPlotViewModel through a ViewModel
 * dependency property. It selects its Format element each time that element becomes visible.
 */
using Infragistics.Windows.Ribbon;
using System.Windows;
using System.Windows.Controls;

namespace BelneLia.TorroRex.PlotScreen
{
    /// <summary>
    /// SetCutPropertyPlotRibbon.xaml 的交互逻辑
    /// </summary>
    
    public partial class SetCutPropertyPlotRibbon : XamRibbon
    {
        /// <summary>
        /// Registered with a null default and no change callback, so ViewModel stays null until a
        /// binding or caller sets it.
        /// </summary>
        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register("ViewModel", typeof(VALVARIACutPropertyPlotViewModel), typeof(SetCutPropertyPlotRibbon), new UIPropertyMetadata(null));
        public VALVARIACutPropertyPlotViewModel ViewModel
        {
            get { return (VALVARIACutPropertyPlotViewModel)GetValue(ViewModelProperty); }
            set { SetValue(ViewModelProperty, value); }
        }

        public SetCutPropertyPlotRibbon()
        {
            InitializeComponent();
            Format.IsVisibleChanged += Format_IsVisibleChanged;
        }

        /// <summary>
        /// The event fires on both visibility transitions, but only becoming visible sets
        /// IsSelected; hiding leaves the selection as it is.
        /// </summary>
        private void Format_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (Format.IsVisible)
            {
                Format.IsSelected = true;
            }
        }
    }
}
