/*
 * Edits a view model in place and rolls it back unless OK is pressed. When built with a view
 * model, it snapshots it with Backup. On close it calls Restore if Cancel set NeedToRestore or the
 * window closed without either button, then clears the grid's bindings.
 */
using BelneLia.TorroRex.UI.Infrastructure;
using System;
using System.Windows;
using System.Windows.Controls;

namespace BelneLia.TorroRex.PlotScreen
{
    /// <summary>
    /// Interaction logic for VALVARIAModifyTempDialog.xaml
    /// </summary>
    public partial class VALVARIAModifyTempDialog : Window
    {
        /// <summary>
        /// Stays false when the window is closed without OK or Cancel, so Window_Closed treats that
        /// close like Cancel.
        /// </summary>
        private bool CloseByOKOrCancel = false;
        private VALVARIAModifyTempVM _ViewModel;
        public VALVARIAModifyTempDialog()
        {
            InitializeComponent();
            Loaded += VALVARIAModifyTempDialog_Loaded;
        }

        private void VALVARIAModifyTempDialog_Loaded(object sender, RoutedEventArgs e)
        {
            this.Height = this.MainGrid.ActualHeight + 60;
            MainGrid.MainGrid.Focus();
        }

        public VALVARIAModifyTempDialog(VALVARIAModifyTempVM vm) : this()
        {
            ViewModel = vm;
            // The snapshot is taken before any bindings exist, so it holds the values from before
            // editing.
            ViewModel.Backup();
            this.DataContext = ViewModel;
            MainGrid.ViewModel = vm;
        }

        public VALVARIAModifyTempVM ViewModel
        {
            get { return _ViewModel; }
            set { _ViewModel = value; }
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            CloseByOKOrCancel = true;
            this.Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            CloseByOKOrCancel = true;
            ViewModel.NeedToRestore = true;
            this.Close();
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            if (ViewModel.NeedToRestore || !CloseByOKOrCancel)
            {
                ViewModel.Restore();
                // Resetting the flag keeps a reused view model from being restored again on a
                // later close.
                ViewModel.NeedToRestore = false;
            }
            MainGrid.ClearBinding();
        }
    }
}
