/*
 * Edits the Y1 and Y2 properties of a plot. The constructor seeds a VALVARIASelectPropertyVM from
 * the plot's property filter and its current properties, then binds it as the DataContext. Each
 * axis has its own cascade: picking a group refills that axis's property list and takes the first
 * property, and picking a property resets its unit, parameter, value type and method choices to
 * their defaults. The shared _IsUpdating flag keeps these programmatic changes from re-entering
 * the handlers. OK passes the edited result to the plot view model; Cancel passes nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using BelneLia.TorroRex.Infrastructure;
using BelneLia.TorroRex.UI.Infrastructure;
using BelneLia.Visualisation.CommonShell;
using Unity;

namespace BelneLia.TorroRex.PlotScreen
{
    /// <summary>
    /// Interaction logic for VALVARIASelectPropertyDialog.xaml, the view of VALVARIASelectPropertyVM.
    /// It offers the plot's properties for the Y1 axis and, unless hidden, the Y2 axis. Picking a
    /// group or property refills the choices that follow from it; OK hands the result to the plot
    /// through UpdateSelectedPropertyList.
    /// </summary>
    public partial class VALVARIASelectPropertyDialog : Window
    {
        /// <summary>
        /// The plot that receives the result. It is kept apart from _ViewModel, which only holds
        /// the dialog's choices.
        /// </summary>
        private VALVARIAPlotParentViewModel _PlotViewModel;
        private VALVARIASelectPropertyVM _ViewModel;
        /// <summary>
        /// Set while the dialog itself refills the choices, so the selection changes that causes
        /// are not taken for the user's.
        /// </summary>
        private bool _IsUpdating = false;

        public VALVARIASelectPropertyDialog(VALVARIAPlotParentViewModel viewModel, List<PlotProperty> selectedProperties)
        {
            InitializeComponent();
            _PlotViewModel = viewModel;

            var optionService = viewModel.Container.Resolve<IValvariaOptions>();
            this.ShowInTaskbar = optionService.IsShowDialogOnTaskBar;
            // The dialog is owned by the shell's active window when there is one; otherwise it
            // opens centred on the screen.
            this.Owner = viewModel.Container.Resolve<IShellApplication>().ActiveWindow as Window;
            if (this.Owner == null)
            {
                this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }

            _ViewModel = new VALVARIASelectPropertyVM(viewModel.Container, viewModel.PropertyFilterDictionary);
            // The plot's current properties are shown first; without a second one Y2 is off.
            if (selectedProperties != null && selectedProperties.Count > 0)
            {
                _ViewModel.setY1(selectedProperties[0]);
            }
            // setY2 is always called, with null when the list has fewer than two entries; entries
            // after the second are ignored. Example: a list of three properties sets Y1 from the
            // first, Y2 from the second and drops the third.
            _ViewModel.setY2(selectedProperties != null && selectedProperties.Count > 1 ? selectedProperties[1] : null);
            // Binding the DataContext can make the combo boxes raise SelectionChanged. With the
            // flag set, those events leave the seeded choices in place instead of resetting them
            // to defaults.
            _IsUpdating = true;
            this.DataContext = _ViewModel;
            _IsUpdating = false;
        }

        /// <summary>
        /// For plots that show one property only: the Y2 choice is hidden and left out of the
        /// result.
        /// </summary>
        public void HideY2()
        {
            // Both changes go through view model properties only, so the bound controls are what
            // hide and disable themselves.
            _ViewModel.IsEnabled_Y2 = false;
            _ViewModel.Y2Visibility = Visibility.Collapsed;
        }

        #region Y1

        private void cb_Group_Y1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // An empty group offers no properties, so the current Y1 choices are kept.
            if (_IsUpdating || _ViewModel == null || String.IsNullOrEmpty(_ViewModel.GroupItem_Y1))
            {
                return;
            }
            // Setting PropItem_Y1 below may otherwise re-enter cb_Property_Y1_SelectionChanged and
            // run the detail reset a second time.
            _IsUpdating = true;
            try
            {
                _ViewModel.PropList_Y1 = _ViewModel.getPropertyListByGroup(_ViewModel.GroupItem_Y1);
                // An empty property list leaves PropItem_Y1 null, and UpdatePropertyDetails_Y1
                // then returns without touching the details.
                _ViewModel.PropItem_Y1 = _ViewModel.PropList_Y1.FirstOrDefault();
                UpdatePropertyDetails_Y1();
            }
            finally
            {
                // The finally clears the flag even when a lookup throws; otherwise every later
                // pick by the user would be ignored.
                _IsUpdating = false;
            }
        }

        private void cb_Property_Y1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_IsUpdating || _ViewModel == null)
            {
                return;
            }
            _IsUpdating = true;
            try
            {
                // A new property discards the previous unit, parameter and method and takes that
                // property's defaults instead.
                UpdatePropertyDetails_Y1();
            }
            finally
            {
                _IsUpdating = false;
            }
        }

        /// <summary>
        /// Unit, parameter and method of the Y1 property go back to their defaults; methods are
        /// offered for Distillation and Index properties only.
        /// </summary>
        private void UpdatePropertyDetails_Y1()
        {
            string prop = _ViewModel.PropItem_Y1;
            if (String.IsNullOrEmpty(prop))
            {
                return;
            }
            // Each list is assigned before its selected item, so the chosen item is one the bound
            // combo box already offers.
            _ViewModel.PropUnitList_Y1 = _ViewModel.getUnitListByProperty(prop);
            _ViewModel.PropUnitItem_Y1 = _ViewModel.getCurrentUnitByProperty(prop);
            _ViewModel.ParaName_Y1 = _ViewModel.getParaNameByProperty(prop);
            _ViewModel.ParaUnitList_Y1 = _ViewModel.getParaUnitsByProperty(prop);
            _ViewModel.ParaUnitItem_Y1 = _ViewModel.getDefaultParaUnitByProperty(prop);
            _ViewModel.ParaValue_Y1 = _ViewModel.getDefaultParaValueByProperty(prop);
            _ViewModel.ParaType_Y1 = _ViewModel.getValvariaValueTypeByProperty(prop);
            string groupName = _ViewModel.GetGroupNameByProperty(prop);
            // Group names are compared exactly, with case counting.
            if ("Distillation".Equals(groupName) || "Index".Equals(groupName))
            {
                _ViewModel.MethodList_Y1 = _ViewModel.getMethodsByProperty(prop);
                _ViewModel.MethodItem_Y1 = _ViewModel.getDefaultMethodByProperty(prop);
            }
            else
            {
                // Clearing both means no method from an earlier Distillation or Index property
                // stays selected.
                _ViewModel.MethodList_Y1 = null;
                _ViewModel.MethodItem_Y1 = null;
            }
        }

        #endregion

        #region Y2

        /// <summary>
        /// Same cascade as for Y1, but on the Y2 fields; the two axes share only the _IsUpdating
        /// flag.
        /// </summary>
        private void cb_Group_Y2_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_IsUpdating || _ViewModel == null || String.IsNullOrEmpty(_ViewModel.GroupItem_Y2))
            {
                return;
            }
            _IsUpdating = true;
            try
            {
                _ViewModel.PropList_Y2 = _ViewModel.getPropertyListByGroup(_ViewModel.GroupItem_Y2);
                _ViewModel.PropItem_Y2 = _ViewModel.PropList_Y2.FirstOrDefault();
                UpdatePropertyDetails_Y2();
            }
            finally
            {
                _IsUpdating = false;
            }
        }

        private void cb_Property_Y2_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_IsUpdating || _ViewModel == null)
            {
                return;
            }
            _IsUpdating = true;
            try
            {
                UpdatePropertyDetails_Y2();
            }
            finally
            {
                _IsUpdating = false;
            }
        }

        /// <summary>
        /// Mirror of UpdatePropertyDetails_Y1 for the Y2 fields, so a change to one rule has to be
        /// made in both methods.
        /// </summary>
        private void UpdatePropertyDetails_Y2()
        {
            string prop = _ViewModel.PropItem_Y2;
            if (String.IsNullOrEmpty(prop))
            {
                return;
            }
            _ViewModel.PropUnitList_Y2 = _ViewModel.getUnitListByProperty(prop);
            _ViewModel.PropUnitItem_Y2 = _ViewModel.getCurrentUnitByProperty(prop);
            _ViewModel.ParaName_Y2 = _ViewModel.getParaNameByProperty(prop);
            _ViewModel.ParaUnitList_Y2 = _ViewModel.getParaUnitsByProperty(prop);
            _ViewModel.ParaUnitItem_Y2 = _ViewModel.getDefaultParaUnitByProperty(prop);
            _ViewModel.ParaValue_Y2 = _ViewModel.getDefaultParaValueByProperty(prop);
            _ViewModel.ParaType_Y2 = _ViewModel.getValvariaValueTypeByProperty(prop);
            string groupName = _ViewModel.GetGroupNameByProperty(prop);
            if ("Distillation".Equals(groupName) || "Index".Equals(groupName))
            {
                _ViewModel.MethodList_Y2 = _ViewModel.getMethodsByProperty(prop);
                _ViewModel.MethodItem_Y2 = _ViewModel.getDefaultMethodByProperty(prop);
            }
            else
            {
                _ViewModel.MethodList_Y2 = null;
                _ViewModel.MethodItem_Y2 = null;
            }
        }

        #endregion

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // The plot is updated only here; until OK is pressed, every edit stays in _ViewModel.
            _PlotViewModel.UpdateSelectedPropertyList(_ViewModel.ResultPropertyList);
            this.DialogResult = true;
            this.Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Cancel leaves the plot untouched, and the edited _ViewModel is discarded along with
            // the dialog.
            this.DialogResult = false;
            this.Close();
        }
    }
}
