/*
 * Code-behind for a ribbon that edits a cut quality plot. It gives four axis-limit editors a
 * shared error-tip style and selects the Format element whenever it becomes visible. It passes
 * user combo-box choices to the view model through the DataContext of lt_ViewModelHolder. Those
 * handlers act only while the drop-down is open, and they queue the view-model call on the
 * dispatcher at Background priority instead of running it inline.
 */
using Infragistics.Windows.Editors;
using Infragistics.Windows.Ribbon;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace BelneLia.TorroRex.PlotScreen
{
    /// <summary>
    /// Interaction logic for SetCutQualityPlotRibbon.xaml
    /// </summary>
    public partial class SetCutQualityPlotRibbon : XamRibbon
    {
        /// <summary>
        /// Default value is null, so the ribbon has no view model until one is assigned.
        /// </summary>
        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register("ViewModel", typeof(VALVARIACutQualityPlotViewModel), typeof(SetCutQualityPlotRibbon), new UIPropertyMetadata(null));
        public VALVARIACutQualityPlotViewModel ViewModel
        {
            get { return (VALVARIACutQualityPlotViewModel)GetValue(ViewModelProperty); }
            set { SetValue(ViewModelProperty, value); }
        }

        public SetCutQualityPlotRibbon()
        {
            InitializeComponent();

            // This must run after InitializeComponent, because the named editors exist only from
            // then on. FindResource throws if "ErrorTipsStyle" cannot be found.
            XMin.SetValue(StyleProperty, FindResource("ErrorTipsStyle"));
            XMax.SetValue(StyleProperty, FindResource("ErrorTipsStyle"));
            YMin.SetValue(StyleProperty, FindResource("ErrorTipsStyle"));
            YMax.SetValue(StyleProperty, FindResource("ErrorTipsStyle"));

            Format.IsVisibleChanged += Format_IsVisibleChanged;
        }

        private void Format_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Only a change to visible selects Format; hiding it changes nothing.
            if (Format.IsVisible)
            {
                Format.IsSelected = true;
            }
        }

        private void ComboBasis_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            var tool = sender as ComboEditorTool;
            if (tool == null)
            {
                return;
            }

            // A selection change made while the drop-down is closed, such as one set by a binding
            // or by code, is ignored, so only user picks reach the view model.
            if (!tool.IsDropDownOpen)
            {
                return;
            }

            // The view model is read from the holder's DataContext, not from the ViewModel
            // property; any other DataContext type makes the handler do nothing.
            var vm = lt_ViewModelHolder.DataContext as VALVARIACutQualityPlotViewModel;
            if (vm == null)
            {
                return;
            }

            //Dispatche problem
            System.Threading.ThreadStart start = () =>
            {
                vm.OnBasisItemChanged();
            };
            // The call is queued at Background priority, so it runs after the dispatcher's
            // higher-priority work such as input and rendering.
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, start);
        }

        private void ComboBasis_SelectedTowerChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            var tool = sender as ComboEditorTool;
            if (tool == null)
            {
                return;
            }

            if (!tool.IsDropDownOpen)
            {
                return;
            }

            // Here any IValvariaViewModel is accepted, and the command is sent by its name string.
            var vm = lt_ViewModelHolder.DataContext as UI.Infrastructure.IValvariaViewModel;

            if (vm == null)
            {
                return;
            }

            // A null selection, or one that is the same reference as the old value, sends no
            // command.
            if (e.NewValue == null || e.NewValue == e.OldValue)
            {
                return;
            }

            //Dispatche problem
            System.Threading.ThreadStart start = () =>
            {
                // The lambda captures e, so NewValue is read when the queued call finally runs.
                vm.RunCommand("OnTowerItemChanged", e.NewValue);
            };

            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, start);
        }

        private void Enter_KeyDown(object sender, KeyEventArgs e)
        {
            TextEditorTool tool = sender as TextEditorTool;
            // Return is marked handled after focusing the editor, so the key goes no further.
            if (e.Key == Key.Return)
            {
                tool.Focus();
                e.Handled = true;
            }
        }
    }
}
