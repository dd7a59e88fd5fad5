/*
 * Code-behind for the cut viscosity plot ribbon. The constructor gives the four axis-limit editors
 * the ErrorTipsStyle resource and selects the Format element whenever it becomes visible.
 * Selection changes in the viscosity property and unit combos go to the
 * VALVARIACutViscosityPlotViewModel found on lt_ViewModelHolder's DataContext. That call is
 * deferred through the dispatcher at Background priority. Pressing Enter in a text editor tool
 * focuses that editor and marks the key handled.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Infragistics.Windows.Ribbon;
using System.Threading;

namespace BelneLia.TorroRex.PlotScreen
{
    /// <summary>
    /// SetCutViscosityPlotRibbon.xaml 的交互逻辑
    /// </summary>

    public partial class CutViscosityPlotRibbon : XamRibbon
    {
        public CutViscosityPlotRibbon()
        {
            InitializeComponent();
            // FindResource throws if ErrorTipsStyle cannot be found along the resource lookup
            // chain, so the resource must be reachable at construction. This local value replaces
            // any Style set on these editors in markup.
            XMin.SetValue(StyleProperty, FindResource("ErrorTipsStyle"));
            XMax.SetValue(StyleProperty, FindResource("ErrorTipsStyle"));
            YMin.SetValue(StyleProperty, FindResource("ErrorTipsStyle"));
            YMax.SetValue(StyleProperty, FindResource("ErrorTipsStyle"));
            Format.IsVisibleChanged += Format_IsVisibleChanged;
        }

        private void Format_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (Format.IsVisible)
            {
                Format.IsSelected = true;
            }
        }

        /// <summary>
        /// Each of the three guards below ends the handler without doing anything, so nothing is
        /// forwarded.
        /// </summary>
        private void ComboProperty_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            ComboEditorTool item = sender as ComboEditorTool;
            if (item == null)
            {
                return;
            }
            // Only changes made while the list is open are forwarded; selection changes made while
            // the drop-down is closed are ignored.
            if (!item.IsDropDownOpen)
            {
                return;
            }
            // The view model is read from lt_ViewModelHolder's DataContext, not from this
            // control's ViewModel property.
            var viewModel = lt_ViewModelHolder.DataContext as VALVARIACutViscosityPlotViewModel;
            if (viewModel == null)
            {
                return;
            }
            // The ThreadStart only serves as a delegate here. No thread is created: BeginInvoke
            // queues it on the UI dispatcher at Background priority, so it runs after pending
            // higher-priority work such as bindings and rendering.
            ThreadStart ts = new ThreadStart(() =>
            {
                viewModel.ViscosityOrUnitOnChange();
            });
            Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, ts);
        }

        /// <summary>
        /// Same guards and deferred call as the property combo, so changing the unit triggers the
        /// same ViscosityOrUnitOnChange refresh.
        /// </summary>
        private void ComboPropertyUnit_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            ComboEditorTool item = sender as ComboEditorTool;
            if (item == null)
            {
                return;
            }
            if (!item.IsDropDownOpen)
            {
                return;
            }
            var viewModel = lt_ViewModelHolder.DataContext as VALVARIACutViscosityPlotViewModel;
            if (viewModel == null)
            {
                return;
            }
            ThreadStart ts = new ThreadStart(() =>
            {
                viewModel.ViscosityOrUnitOnChange();
            });
            Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, ts);
        }
        #region ViewModel 依赖属性

        /// <summary>
        /// Null by default with no change callback; the combo handlers above do not read this
        /// property.
        /// </summary>
        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register("ViewModel", typeof(VALVARIACutViscosityPlotViewModel), typeof(CutViscosityPlotRibbon), new UIPropertyMetadata(null));
        public VALVARIACutViscosityPlotViewModel ViewModel
        {
            get { return (VALVARIACutViscosityPlotViewModel)GetValue(ViewModelProperty); }
            set { SetValue(ViewModelProperty, value); }
        }

        #endregion

        private void Enter_KeyDown(object sender, KeyEventArgs e)
        {
            var VISCOSITYTEMP_textBox = sender as TextEditorTool;
            // On Return, the editor that raised the event takes focus and the key is marked
            // handled, so later handlers on the route see it as handled. Other keys pass through
            // untouched.
            if (e.Key == Key.Return)
            {
                VISCOSITYTEMP_textBox.Focus();
                e.Handled = true;
            }
        }
    }
}
