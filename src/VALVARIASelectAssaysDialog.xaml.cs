/*
 * Lets the user pick which assays of the current case a plot shows. When the DataContext changes,
 * the dialog rebuilds two index-aligned lists from the case's assays that pass the view model's
 * filter: check-box items for the list box, and the assays those items stand for. Checking an item
 * may uncheck the others, and every change recomputes whether OK is enabled. OK maps the checked
 * positions back to assays and hands them to the view model.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using BelneLia.TorroRex.Infrastructure;
using BelneLia.TorroRex.UI.Infrastructure;
using Unity;

namespace BelneLia.TorroRex.PlotScreen
{
    /// <summary>
    /// Interaction logic for VALVARIASelectAssaysDialog.xaml. The DataContext is the plot view
    /// model: it decides which assays of the current case may be plotted (SelectAssayStrategy) and
    /// whether more than one may be checked (IsAllowMultiAssays), and it takes the checked assays
    /// back on OK (UpdateSelectedAssays).
    /// </summary>
    public partial class VALVARIASelectAssaysDialog : Window
    {
        /// <summary>
        /// Null whenever the DataContext is not a plot view model; the handlers below then leave
        /// the view model alone.
        /// </summary>
        private VALVARIAPlotParentViewModel _ViewModel;
        /// <summary>
        /// Item i describes _Assays[i]. Both lists are filled and cleared together, so OK can map a
        /// checked item back to its assay by index.
        /// </summary>
        private ObservableCollection<PlotAssay> _AssayItems = new ObservableCollection<PlotAssay>();
        private List<IValvariaAssay> _Assays = new List<IValvariaAssay>();

        public VALVARIASelectAssaysDialog()
        {
            InitializeComponent();
            this.DataContextChanged += VALVARIASelectAssaysDialog_DataContextChanged;
        }

        private void VALVARIASelectAssaysDialog_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Handlers come off the old items before they are dropped, so a stale item can no
            // longer reach this dialog.
            foreach (PlotAssay item in _AssayItems)
            {
                item.PropertyChanged -= AssayItem_PropertyChanged;
            }
            _AssayItems.Clear();
            _Assays.Clear();

            _ViewModel = e.NewValue as VALVARIAPlotParentViewModel;
            if (_ViewModel == null)
            {
                // With no view model the list is emptied, and UpdateOKStatus then disables OK
                // because no item is checked.
                lb_Assays.ItemsSource = null;
                UpdateOKStatus();
                return;
            }

            // The case's assays in their own order, filtered by the plot; the ones the plot shows
            // now start checked.
            IValvariaCase currentCase = _ViewModel.Container.Resolve<IValvariaDocument>().GetCurrentCase();
            // A null selection counts as none checked. Assays are matched by uuid, not by
            // reference.
            List<IValvariaAssay> selected = _ViewModel.SelectedAssays ?? new List<IValvariaAssay>();
            foreach (IValvariaAssay assay in currentCase.Assays)
            {
                if (!_ViewModel.SelectAssayStrategy(assay))
                {
                    continue;
                }
                bool isChecked = selected.Any(a => a.uuid == assay.uuid);
                PlotAssay item = new PlotAssay(assay.Name, isChecked, assay.uuid);
                item.PropertyChanged += AssayItem_PropertyChanged;
                _AssayItems.Add(item);
                _Assays.Add(assay);
            }

            // A single-assay plot keeps only its first checked assay.
            if (!_ViewModel.IsAllowMultiAssays)
            {
                // Example: checked flags F, T, T become F, T, F, because found turns true at the
                // second item and the third is then unchecked.
                bool found = false;
                foreach (PlotAssay item in _AssayItems)
                {
                    if (item.IsChecked && found)
                    {
                        item.IsChecked = false;
                    }
                    found = found || item.IsChecked;
                }
            }
            lb_Assays.ItemsSource = _AssayItems;
            UpdateOKStatus();
        }

        /// <summary>
        /// For a single-assay plot, checking an assay unchecks the others.
        /// </summary>
        private void AssayItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            PlotAssay changed = sender as PlotAssay;
            if (changed == null || e.PropertyName != "IsChecked")
            {
                return;
            }
            // Unchecking never touches the other items, so a single-assay plot can end with no
            // item checked, which leaves OK disabled.
            if (changed.IsChecked && _ViewModel != null && !_ViewModel.IsAllowMultiAssays)
            {
                foreach (PlotAssay item in _AssayItems)
                {
                    if (item != changed && item.IsChecked)
                    {
                        item.IsChecked = false;
                    }
                }
            }
            UpdateOKStatus();
        }

        private void UpdateOKStatus()
        {
            // An empty list also leaves OK disabled.
            btnOK.IsEnabled = _AssayItems.Any(a => a.IsChecked);
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            if (_ViewModel != null)
            {
                List<IValvariaAssay> checkedAssays = new List<IValvariaAssay>();
                // The result keeps the case's assay order, not the order in which the boxes were
                // checked.
                for (int i = 0; i < _AssayItems.Count; i++)
                {
                    if (_AssayItems[i].IsChecked)
                    {
                        checkedAssays.Add(_Assays[i]);
                    }
                }
                _ViewModel.UpdateSelectedAssays(checkedAssays);
            }
            // The dialog reports OK even without a view model; in that case nothing is handed
            // back.
            this.DialogResult = true;
            this.Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }
    }
}
