/*
 * Ribbon for a residual plot. The constructor styles the four axis-range editors and selects the
 * Format tab whenever it appears. The assay and property combos queue the view model's
 * OnAssayOrPropertyChange on the dispatcher, and only for picks made through an open drop-down.
 * The handlers read the view model from lt_ViewModelHolder's DataContext, not from the ViewModel
 * property.
 */
using Infragistics.Windows.Controls;
using Infragistics.Windows.Editors;
using Infragistics.Windows.Helpers;
using Infragistics.Windows.Ribbon;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Threading;
using System.Windows.Threading;

namespace BelneLia.TorroRex.PlotScreen
{
    /// <summary>
    /// MCResidualPlotRibbon.xaml 的交互逻辑
    /// </summary>
    public partial class MCResidualPlotRibbon : XamRibbon
    {
        public MCResidualPlotRibbon()
        {
            InitializeComponent();
            // FindResource throws when "ErrorTipsStyle" cannot be found, so construction fails
            // without that resource.
            XMin.SetValue(FrameworkElement.StyleProperty, FindResource("ErrorTipsStyle"));
            XMax.SetValue(FrameworkElement.StyleProperty, FindResource("ErrorTipsStyle"));
            YMin.SetValue(FrameworkElement.StyleProperty, FindResource("ErrorTipsStyle"));
            YMax.SetValue(FrameworkElement.StyleProperty, FindResource("ErrorTipsStyle"));
            Format.IsVisibleChanged += Format_IsVisibleChanged;
        }
        #region Event Handlers
        private void Format_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // IsVisibleChanged fires on both showing and hiding, so this check selects the tab
            // only when it becomes visible.
            if (Format.IsVisible)
            {
                ((TabItem)Format).IsSelected = true;

            }
        }
        private void ComboAssay_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            ComboEditorTool item = sender as ComboEditorTool;
            if (item is null) { return; }
            // A selection made by binding or code happens while the drop-down is closed, so it
            // returns here and does not start a reload.
            if (!item.IsDropDownOpen) { return; }
            AFAMMCResidualPlotViewModel vm = lt_ViewModelHolder.DataContext as AFAMMCResidualPlotViewModel;
            if (vm is null) { return;}
            var action = new ThreadStart(() =>
            {
                vm.OnAssayOrPropertyChange();
                
            });
            // BeginInvoke returns at once, and Background priority runs the update only after
            // higher-priority queued work, such as binding updates for the new selection.
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, action);
        }
        /// <summary>
        /// Same rules as the assay handler: sender must be an open ComboEditorTool and the holder
        /// must carry the view model.
        /// </summary>
        private void ComboProperty_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            ComboEditorTool item = sender as ComboEditorTool;
            if (item is null) { return; }
            if (!item.IsDropDownOpen) { return; }
            AFAMMCResidualPlotViewModel vm = lt_ViewModelHolder.DataContext as AFAMMCResidualPlotViewModel;
            if (vm is null) { return; }
            var action = new ThreadStart(() =>
            {
                vm.OnAssayOrPropertyChange();

            });
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, action);
        }
        #endregion

        #region Interface
        public AFAMMCResidualPlotViewModel ViewModel
        {
            get { return (AFAMMCResidualPlotViewModel)GetValue(ViewModelProperty); }
            set { SetValue(ViewModelProperty, value); }
        }
        /// <summary>
        /// With a null default and no change callback, setting this property triggers nothing by
        /// itself.
        /// </summary>
        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register("ViewModel", typeof(AFAMMCResidualPlotViewModel), typeof(MCResidualPlotRibbon), new UIPropertyMetadata(null, null));


        /// <summary>
        /// On Return, it focuses the editor that raised the event and marks the key handled so it
        /// goes no further.
        /// </summary>
        private void Enter_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            TextEditorTool tool = sender as TextEditorTool;
            if(e.Key == Key.Return)
            {
                tool.Focus();
                e.Handled = true;
            }
        }
        #endregion




    }
}
