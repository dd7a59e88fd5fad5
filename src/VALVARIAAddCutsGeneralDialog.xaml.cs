/*
 * Lets the user edit a view model in a window that snapshots it on open and rolls it back unless
 * the user presses OK. The constructor takes the snapshot and shares the view model with the
 * embedded grid. The Closed handler decides whether to restore, then unbinds the grid in every
 * case.
 */
using BelneLia.TorroRex.UI.Infrastructure;
using BelneLia.TorroRex.Utility;
using Infragistics.Windows.Controls;
using PELRENOR.BelneLia.TorroRex.Localization;
using System;
using System.Windows;
using System.Windows.Controls;

namespace BelneLia.TorroRex.PlotScreen
{
    /// <summary>
    /// Interaction logic for VALVARIAAddCutsGeneralDialog.xaml
    /// </summary>
    public partial class VALVARIAAddCutsGeneralDialog : Window
    {
        /// <summary>
        /// Set by OK and Cancel so the Closed handler can treat any other way of closing the window
        /// like Cancel.
        /// </summary>
        private bool CloseByOKOrCancel = false;
        VALVARIAAddCutsVM _ViewModel;
        public VALVARIAAddCutsGeneralDialog()
        {
            this.InitializeComponent();
        }
        public VALVARIAAddCutsGeneralDialog(VALVARIAAddCutsVM vm):this()
        {
            ViewModel = vm;
            // Backup runs before any editing, since Restore on close goes back to this snapshot.
            ViewModel.Backup();
            this.DataContext = this.ViewModel;
            MainGrid.ViewModel = vm;
            Loaded += VALVARIAAddCutsGeneralDialog_Loaded;
        }

        private void VALVARIAAddCutsGeneralDialog_Loaded(object sender, RoutedEventArgs e)
        {
            MainGrid.MainGrid.Focus();
        }

        public VALVARIAAddCutsVM ViewModel
        {
            get
            {
                return _ViewModel;
            }

            set
            {
                _ViewModel = value;
            }
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            CloseByOKOrCancel = true;
            Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            CloseByOKOrCancel = true;
            ViewModel.NeedToRestore = true;
            Close();
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // Cancel sets NeedToRestore, and a close without either button leaves
            // CloseByOKOrCancel false; both lead to Restore.
            if (ViewModel.NeedToRestore || !CloseByOKOrCancel)
            {
                ViewModel.Restore();
                // Cleared so a later use of the same view model does not restore again.
                ViewModel.NeedToRestore = false;
            }
            MainGrid.ClearBinding();
        }

        private void btnDefault_Click(object sender, RoutedEventArgs e)
        {
            MainGrid.RestoreDefaultData();
        }
    }
    
}
