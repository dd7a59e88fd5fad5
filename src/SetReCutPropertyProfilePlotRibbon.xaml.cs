/*
 * Code-behind for a ribbon whose constructor gives the XMin, XMax, YMin and YMax editors the
 * ErrorTipsStyle resource and selects the Format element when it becomes visible. A property
 * chosen through the open drop-down reaches the view model in lt_ViewModelHolder's DataContext by
 * a call queued on the application dispatcher. Return pressed in a text editor tool is consumed
 * there.
 */
using System.Threading;
using System.Windows;
using System.Windows.Input;
using BelneLia.TorroRex.UI.Infrastructure;
using BelneLia.Utilities;
using Infragistics.Windows.Ribbon;
using System.Windows.Threading;

namespace BelneLia.TorroRex.PlotScreen
{
    public partial class SetReCutPropertyProfilePlotRibbon
    {
        public SetReCutPropertyProfilePlotRibbon()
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
            // IsVisibleChanged also fires when Format is hidden, and only the change to visible
            // selects it.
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


            var vm = lt_ViewModelHolder.DataContext as VALVARIAReCutPropertyProfileViewModel;

            if (vm == null) return;

            // Background priority is below data binding and render in WPF, so
            // UpdateSelectedProperty runs after that pending work.
            ThreadStart d = delegate()
            {
                vm.UpdateSelectedProperty();
            };

            // post this delegate to the Dispatcher queue
            Application.Current.Dispatcher.BeginInvoke(
                             DispatcherPriority.Background,
                             d);
        }

        private void Enter_KeyDown(object sender, KeyEventArgs e)
        {
            var b = sender as TextEditorTool;

            if (e.Key == Key.Return)
            {
                // Focusing the sender and setting Handled keeps Return from routing to further
                // handlers.
                b.Focus();
                e.Handled = true;
            }
        }
    }
}
