using System;
using System.Windows;
using System.Windows.Controls;

namespace BelneLia.TorroRex.PlotScreen
{
    /// <summary>
    /// Interaction logic for VALVARIATempRangeDialog.xaml
    /// </summary>
    public partial class VALVARIATempRangeDialog : Window
    {
        /// <summary>
        /// Separates closing via OK or Cancel from closing the window any other way. The latter is
        /// treated like Cancel.
        /// </summary>
        private bool CloseByOKOrCancel = false;
        private VALVARIATempRangeVM _ViewModel;
        public VALVARIATempRangeDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Constructor created.
        /// </summary>
        /// <param name="vm">ViewModel</param>
        public VALVARIATempRangeDialog(VALVARIATempRangeVM vm)
            : this()
        {
            this.ViewModel = vm;
            // The snapshot is taken on open, so Cancel or a plain close can restore the list as it
            // was.
            this.ViewModel.Backup();
            this.DataContext = this.ViewModel;
            this.MainGrid.ViewModel = vm;

            // Set the focus on the grid
            this.Loaded += VALVARIATempRangeDialog_Loaded;
        }

        /// <summary>
        /// Window loaded event handler.
        /// </summary>
        /// <param name="sender">Event source.</param>
        /// <param name="e">Not used here.</param>
        private void VALVARIATempRangeDialog_Loaded(object sender, RoutedEventArgs e)
        {
            this.MainGrid.MainGrid.Focus();
        }

        /// <summary>
        /// Defer the updating of the enable button property.
        /// </summary>
        private void MainGrid_LayoutUpdated(object sender, EventArgs e)
        {
            // Runs on every layout pass, so the OK state follows edits after the grid has
            // committed them.
            this.ViewModel.RefreshEnableOK();
        }

        public VALVARIATempRangeVM ViewModel
        {
            get { return _ViewModel; }
            set { this._ViewModel = value; }
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            CloseByOKOrCancel = true;
            this.Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            CloseByOKOrCancel = true;
            this.ViewModel.NeedToRestore = true;
            this.Close();
        }
        /// <summary>
        /// Window_Closed evnet handler
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Closed(object sender, EventArgs e)
        {
            // Restores on Cancel, or on any close not made through OK or Cancel. Resetting the
            // flag stops a later close from restoring again.
            if (this.ViewModel.NeedToRestore || !CloseByOKOrCancel)
            {
                this.ViewModel.Restore();
                this.ViewModel.NeedToRestore = false;
            }
            // Runs after the restore, so the grid is unbound only once the data is final.
            this.MainGrid.ClearBinding();
        }
    }
}
