/*
 * Ribbon for the property profile plot. The constructor styles the four axis-range editors and
 * makes the Format tab select itself whenever it becomes visible. Both combo handlers act only on
 * changes made while the drop-down is open. They read the view model from lt_ViewModelHolder's
 * DataContext, not from the ViewModel property, and queue OnAssayOrPropertyChange on the
 * dispatcher.
 */
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

using Infragistics.Windows.Ribbon;

namespace BelneLia.TorroRex.PlotScreen
{
	public partial class MCPropertyProfilePlotRibbon : XamRibbon
	{
		public AFAMMCPropertyProfilePlotViewModel ViewModel {
			get { return (AFAMMCPropertyProfilePlotViewModel)GetValue(ViewModelProperty); }
			set { SetValue(ViewModelProperty, value); }
		}
		/// <summary>
		/// The default is null and there is no change callback, so setting this property only
		/// stores the value.
		/// </summary>
		public static readonly DependencyProperty ViewModelProperty =
			DependencyProperty.Register("ViewModel", typeof(AFAMMCPropertyProfilePlotViewModel), typeof(MCPropertyProfilePlotRibbon), new UIPropertyMetadata(null));

		public MCPropertyProfilePlotRibbon()
		{
			InitializeComponent();
			// FindResource throws if ErrorTipsStyle cannot be found.
			XMin.SetValue(FrameworkElement.StyleProperty, this.FindResource("ErrorTipsStyle"));
			XMax.SetValue(FrameworkElement.StyleProperty, this.FindResource("ErrorTipsStyle"));
			YMin.SetValue(FrameworkElement.StyleProperty, this.FindResource("ErrorTipsStyle"));
			YMax.SetValue(FrameworkElement.StyleProperty, this.FindResource("ErrorTipsStyle"));

			Format.IsVisibleChanged += (sender, e) => {
				if (Format.IsVisible) { Format.IsSelected = true; }
			};
		}

		private void ComboProperty_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e) {
			ComboEditorTool cb = sender as ComboEditorTool;
			if (cb == null) { return; }
			// Changes made with the drop-down closed, such as programmatic or bound updates, are
			// ignored.
			if (!cb.IsDropDownOpen) { return; }
			AFAMMCPropertyProfilePlotViewModel vm = lt_ViewModelHolder.DataContext as AFAMMCPropertyProfilePlotViewModel;
			if (vm == null) { return; }
			ThreadStart doWork = () => {
				vm.OnAssayOrPropertyChange();
			};
			// Background priority runs after data binding, so the view model sees the new
			// selection once this handler returns.
			Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, doWork);
		}

		private void ComboAssay_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e) {
			ComboEditorTool cb = sender as ComboEditorTool;
			if (cb == null) { return; }
			if (!cb.IsDropDownOpen) { return; }
			AFAMMCPropertyProfilePlotViewModel vm = lt_ViewModelHolder.DataContext as AFAMMCPropertyProfilePlotViewModel;
			if (vm == null) { return; }
			ThreadStart doWork = () => {
				vm.OnAssayOrPropertyChange();
			};
			Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, doWork);
		}

		private void Enter_KeyDown(object sender, KeyEventArgs e) {
			TextEditorTool temp = sender as TextEditorTool;
			if(e.Key==Key.Enter) {
				temp.Focus();
				// Marking the key handled stops Enter from routing further up the element tree.
				e.Handled=true;
			}
		}
	}
}
