/*
 * Code-behind for the viscosity-temperature plot ribbon that exposes a ViewModel dependency
 * property, which the screen sets. The constructor styles the XMin, XMax, YMin and YMax editors
 * with ErrorTipsStyle and selects the Format element whenever it becomes visible. A pick made
 * through the open drop-down of either the property combo or the unit combo leads to
 * ViscosityOrUnitOnChanged. That call goes to the view model found in lt_ViewModelHolder's
 * DataContext and is queued at background priority on the application dispatcher. Return in a text
 * editor tool is consumed after that tool is focused.
 */
using System.Threading;
using System.Windows;
using System.Windows.Input;
using BelneLia.Utilities;
using Infragistics.Windows.Ribbon;
using System.Windows.Threading;

namespace BelneLia.TorroRex.PlotScreen
{
    public partial class ViscosityTemperaturePlotRibbon
    {
        /// <summary>
        /// Registered as a dependency property with a null default, which lets XAML bind to it. The
        /// combo handlers below do not read it.
        /// </summary>
        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register("ViewModel",
            typeof(VALVARIAViscosityTemperaturePlotViewModel), typeof(ViscosityTemperaturePlotRibbon),
            new UIPropertyMetadata(null));
        public ViscosityTemperaturePlotRibbon()
        {
            InitializeComponent();
            XMin.SetValue(StyleProperty, FindResource("ErrorTipsStyle"));
            XMax.SetValue(StyleProperty, FindResource("ErrorTipsStyle"));
            YMin.SetValue(StyleProperty, FindResource("ErrorTipsStyle"));
            YMax.SetValue(StyleProperty, FindResource("ErrorTipsStyle"));

            Format.IsVisibleChanged += Format_IsVisibleChanged;
        }

        private void Format_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Hiding Format also raises this event, and only the change to visible selects it.
            if (Format.IsVisible)
            {
                this.Format.IsSelected = true;
            }
        }

        private void ComboProperty_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            var t = sender as ComboEditorTool;

            if (t == null) return;
            // If it is drop from result generation, don't do anything
            if (!t.IsDropDownOpen) return;

            var vm = lt_ViewModelHolder.DataContext as VALVARIAViscosityTemperaturePlotViewModel;

            if (vm == null) return;

            // Background priority lets pending binding and render work finish first, so the view
            // model sees the newly selected item.
            ThreadStart d = delegate()
            {
                vm.ViscosityOrUnitOnChanged();
            };

            // post this delegate to the Dispatcher queue
            Application.Current.Dispatcher.BeginInvoke(
                             DispatcherPriority.Background,
                             d);
        }

        private void ComboPropertyUnit_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            var t = sender as ComboEditorTool;

            if (t == null) return;
            // If it is drop from result generation, don't do anything
            if (!t.IsDropDownOpen) return;


            var vm = lt_ViewModelHolder.DataContext as VALVARIAViscosityTemperaturePlotViewModel;

            if (vm == null) return;

            // This is the same call as for the property combo, so the view model handles a unit
            // change and a property change alike.
            ThreadStart d = delegate()
            {
                vm.ViscosityOrUnitOnChanged();
            };

            // post this delegate to the Dispatcher queue
            Application.Current.Dispatcher.BeginInvoke(
                             DispatcherPriority.Background,
                             d);
        }
        public VALVARIAViscosityTemperaturePlotViewModel ViewModel
        {
            get { return (VALVARIAViscosityTemperaturePlotViewModel)GetValue(ViewModelProperty); }
            set { SetValue(ViewModelProperty, value); }
        }

        private void Enter_KeyDown(object sender, KeyEventArgs e)
        {
            var b = sender as TextEditorTool;

            if (e.Key == Key.Return)
            {
                // Setting Handled stops Return from routing to further handlers.
                b.Focus();
                e.Handled = true;
            }
        }
    }
}
