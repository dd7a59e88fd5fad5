using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using BelneLia.TorroRex.GridControls;
using BelneLia.TorroRex.UI.Infrastructure;
using BelneLia.TorroRex.Utility;

namespace BelneLia.TorroRex.PlotScreen
{
    /// <summary>
    /// Interaction logic for VALVARIANewPropertyParameterControl.xaml, the view of
    /// VALVARIANewPropertyParameterControlViewModel. It is the editor a property grid shows over a
    /// property cell: the user picks group, property, unit, parameter and method; OK writes the
    /// choice into the cell's tag and value and ends the cell's edit, Cancel ends it unchanged.
    /// </summary>
    public partial class VALVARIANewPropertyParameterControl : UserControl, IValvariaCompositeControl
    {
        private VALVARIANewPropertyParameterControlViewModel _ViewModel;
        /// <summary>
        /// Set while the control itself refills the choices, so the selection changes that causes
        /// are not taken for the user's.
        /// </summary>
        private bool _IsUpdating = false;

        public VALVARIANewPropertyParameterControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// When false, only the unit, parameter and method of the cell's property can be changed.
        /// </summary>
        public bool IsAllowChangeProperty
        {
            get { return cb_Group.IsEnabled; }
            set
            {
                cb_Group.IsEnabled = value;
                cb_Property.IsEnabled = value;
            }
        }

        public GridControlCell AdorningCell { get; set; }

        /// <summary>
        /// Takes a VALVARIANewPropertyParameterControlViewModel; a cell that already holds a
        /// property starts from it.
        /// </summary>
        public void InitializeControl(object vm)
        {
            _IsUpdating = true;
            try
            {
                _ViewModel = vm as VALVARIANewPropertyParameterControlViewModel;
                if (_ViewModel != null && _ViewModel.listOriginalProperty != null && _ViewModel.listOriginalProperty.Count > 0)
                {
                    _ViewModel.setProp(_ViewModel.listOriginalProperty.First());
                }
                this.DataContext = _ViewModel;
            }
            finally
            {
                _IsUpdating = false;
            }
        }

        private void cb_Group_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_IsUpdating || _ViewModel == null || String.IsNullOrEmpty(_ViewModel.GroupItem))
            {
                return;
            }
            _IsUpdating = true;
            try
            {
                _ViewModel.PropList = _ViewModel.getPropertyListByGroup(_ViewModel.GroupItem);
                _ViewModel.PropItem = _ViewModel.PropList.FirstOrDefault();
                UpdatePropertyDetails();
            }
            finally
            {
                _IsUpdating = false;
            }
        }

        private void cb_Property_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_IsUpdating || _ViewModel == null)
            {
                return;
            }
            _IsUpdating = true;
            try
            {
                UpdatePropertyDetails();
            }
            finally
            {
                _IsUpdating = false;
            }
        }

        /// <summary>
        /// Unit, parameter and method go back to the property's defaults; methods are offered for
        /// Distillation and Index properties only.
        /// </summary>
        private void UpdatePropertyDetails()
        {
            string prop = _ViewModel.PropItem;
            if (String.IsNullOrEmpty(prop))
            {
                return;
            }
            _ViewModel.PropUnitList = _ViewModel.getUnitListByProperty(prop);
            _ViewModel.PropUnitItem = _ViewModel.getCurrentUnitByProperty(prop);
            _ViewModel.ParaName = _ViewModel.getParaNameByProperty(prop);
            _ViewModel.ParaUnitList = _ViewModel.getParaUnitsByProperty(prop);
            _ViewModel.ParaUnitItem = _ViewModel.getDefaultParaUnitByProperty(prop);
            _ViewModel.ParaValue = _ViewModel.getDefaultParaValueByProperty(prop);
            _ViewModel.ParaType = _ViewModel.getValvariaValueTypeByProperty(prop);
            string groupName = _ViewModel.GetGroupNameByProperty(prop);
            if ("Distillation".Equals(groupName) || "Index".Equals(groupName))
            {
                _ViewModel.MethodList = _ViewModel.getMethodsByProperty(prop);
                _ViewModel.MethodItem = _ViewModel.getDefaultMethodByProperty(prop);
            }
            else
            {
                _ViewModel.MethodList = null;
                _ViewModel.MethodItem = null;
            }
        }

        /// <summary>
        /// The cell's tag takes the chosen property and unit, which the grid validates, and the
        /// cell shows the property's name.
        /// </summary>
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            if (AdorningCell == null || _ViewModel == null)
            {
                return;
            }
            PlotProperty result = _ViewModel.getProperty();
            if (AdorningCell.Cell != null)
            {
                VALVARIADataTag tag = VALVARIAGridCellHelp.GetTagFromRow(AdorningCell.Cell);
                if (tag != null)
                {
                    tag.PropertyParameter = new VALVARIAPropertyParameter()
                    {
                        Group = result.Group,
                        PropertyName = result.Property,
                        UnitValue = result.Unit,
                    };
                }
                AdorningCell.Cell.Value = result.Property;
            }
            AdorningCell.EndEditModeIfPossible(true);
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            if (AdorningCell != null)
            {
                AdorningCell.EndEditModeIfPossible(false);
            }
        }
    }
}
