/*
 * Code-behind for a ribbon that edits plot axis limits and the basis and unit choices of a plot
 * view model. The constructor gives the four axis-limit editors one shared style and makes the
 * Format tab selected whenever it becomes visible. Both combo handlers pass user picks to the view
 * model found in lt_ViewModelHolder's DataContext, not to the ViewModel property. They queue the
 * call on the dispatcher rather than running it inline.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Infragistics.Windows.Editors;
using Infragistics.Windows.Ribbon;

namespace BelneLia.TorroRex.PlotScreen
{
    public partial class SetPNAPlotRibbon : XamRibbon
    {

        public SetPNAPlotRibbon()
        {
            InitializeComponent();

            // All four axis editors share the "ErrorTipsStyle" resource; FindResource throws if
            // that key cannot be resolved.
            XMin.SetValue(StyleProperty, FindResource("ErrorTipsStyle"));
            XMax.SetValue(StyleProperty, FindResource("ErrorTipsStyle"));
            YMin.SetValue(StyleProperty, FindResource("ErrorTipsStyle"));
            YMax.SetValue(StyleProperty, FindResource("ErrorTipsStyle"));

            Format.IsVisibleChanged += Format_IsVisibleChanged;
        }

        void Format_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Only the hidden-to-visible transition selects the tab, so showing Format always
            // brings it to the front.
            if (Format.IsVisible)
            {
                Format.IsSelected = true;
            }
        }

        #region DependencyProperty

        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register("ViewModel", typeof(AFAMPNAPlotViewModel), typeof(SetPNAPlotRibbon), new UIPropertyMetadata(null));

        private void ComboBasis_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            var comboEditor = sender as ComboEditorTool;            
            if (comboEditor == null)
            {
                return;
            }
            // A closed drop-down means the selection came from binding or code, not the user, so
            // no recomputation is started.
            if (!comboEditor.IsDropDownOpen)
            {
                return;
            }
            var vm = lt_ViewModelHolder.DataContext as AFAMPNAPlotViewModel;
            if (vm == null)
            {
                return;
            }
            System.Threading.ThreadStart ts = () =>
            {
                vm.BasisOrUnitOnChange();
            };
            // Background priority runs BasisOrUnitOnChange after the current selection-change
            // handling and any higher-priority queued work have finished.
            System.Windows.Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, ts);            
        }

        private void ComboPropertyUnit_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            var comboEditor = sender as ComboEditorTool;
            if (comboEditor == null)
            {
                return;
            }
            if (!comboEditor.IsDropDownOpen)
            {
                return;
            }
            var vm = lt_ViewModelHolder.DataContext as AFAMPNAPlotViewModel;
            if (vm == null)
            {
                return;
            }
            System.Threading.ThreadStart ts = () =>
            {
                vm.BasisOrUnitOnChange();
            };
            // Basis and unit changes both end in the same view-model call.
            System.Windows.Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, ts);
        }
        
        public AFAMPNAPlotViewModel ViewModel
        {
            get { return (AFAMPNAPlotViewModel)GetValue(ViewModelProperty); }
            set { SetValue(ViewModelProperty, value); }
        }

        #endregion

        private void Enter_KeyDown(object sender, KeyEventArgs e)
        {
            var textEditorTool = sender as TextEditorTool;

            // Marking the Return key handled stops it from routing further.
            if (e.Key == Key.Return)
            {
                textEditorTool.Focus();
                e.Handled = true;
            }
        }
    }
}
