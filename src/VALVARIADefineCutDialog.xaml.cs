/*
 * Edits a VALVARIADefineCutVM in a window: the constructor snapshots the view model with Backup
 * before binding it, and Window_Closed decides whether to roll back. OK keeps the edits, while
 * Cancel or any other way of closing calls Restore. Default resets the grid's data, and every
 * close clears the grid's binding.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using BelneLia.TorroRex.UI.Infrastructure;

namespace BelneLia.TorroRex.PlotScreen
{
    /// <summary>
    /// Interaction logic for VALVARIADefineCutDialog.xaml
    /// </summary>
    public partial class VALVARIADefineCutDialog : Window
    {
        /// <summary>
        /// Set only by OK and Cancel, so it stays false when the window is closed any other way,
        /// and Window_Closed treats that as a cancel.
        /// </summary>
        private bool CloseByOKOrCancel;
        private VALVARIADefineCutVM _ViewModel;
        public VALVARIADefineCutDialog()
        {
            InitializeComponent();
        }

        public VALVARIADefineCutDialog(VALVARIADefineCutVM vm) : this()
        {
            ViewModel = vm;
            // Runs before binding so that Restore returns to the pre-edit state.
            ViewModel.Backup();
            this.DataContext = ViewModel;
            MainGrid.ViewModel = (IValvariaViewModel)vm;
            this.Loaded += VALVARIADefineCutDialog_Loaded;
        }

        private void VALVARIADefineCutDialog_Loaded(object sender, RoutedEventArgs e)
        {
            MainGrid.MainGrid.Focus();
        }

        public VALVARIADefineCutVM ViewModel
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
            this.Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            CloseByOKOrCancel = true;
            ViewModel.NeedToRestore = true;
            this.Close();
        }

        private void btnDefault_Click(object sender, RoutedEventArgs e)
        {
            MainGrid.RestoreDefaultData();
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            if (ViewModel.NeedToRestore || !CloseByOKOrCancel)
            {
                ViewModel.Restore();
                ViewModel.NeedToRestore = false;
            }

            MainGrid.ClearBinding();
        }
        
        
    }
}
