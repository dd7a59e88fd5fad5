/*
 * Shows a dialog bound to a legend view model. Built with a view model, it sets that model as
 * DataContext, calls its Backup once and moves focus to the legend editor when loaded. OK and
 * Cancel report true or false through DialogResult and then close the window.
 */
using System.Windows;
using BelneLia.TorroRex.Localization;
using BelneLia.TorroRex.Utility;
using System.Windows.Controls;
using Infragistics.Controls.Editors;

namespace BelneLia.TorroRex.PlotScreen
{
    /// <summary>
    /// Interaction logic for VALVARIAEditLegendDialog.xaml
    /// </summary>
    public partial class VALVARIAEditLegendDialog : Window
    {
        private VALVARIAEditLegendVM _ViewModel;

        public VALVARIAEditLegendDialog()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Chaining to this() runs InitializeComponent first, so lb_EditLegend already exists when
        /// the Loaded handler focuses it.
        /// </summary>
        public VALVARIAEditLegendDialog(VALVARIAEditLegendVM vm)
            : this()
        {
            this._ViewModel = vm;
            this.DataContext = vm;
            _ViewModel.Backup();
            this.Loaded += VALVARIAEditLegendDialog_Loaded;
        }

        void VALVARIAEditLegendDialog_Loaded(object sender, RoutedEventArgs e)
        {
            lb_EditLegend.Focus();
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;

            this.Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            
            this.Close();
        }

        private void Window_Closed(object sender, System.EventArgs e)
        {

        }

    }
}
