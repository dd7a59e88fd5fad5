/*
 * Presents temperature-range rows in a grid and checks them through the view model. The
 * constructor configures the grid and hooks the handlers. When the view model changes, the control
 * binds the grid to its Table and gives tagged columns a header template. When an edit ends or the
 * Delete command clears cells, the record is validated. The result sets the view model's EnableOK
 * flag and each cell's warning tooltip. Before each refresh the grid layout is saved, and it is
 * reapplied afterwards.
 */
using BelneLia.TorroRex.GridControls;
using BelneLia.TorroRex.GridControls.Bindings;
using BelneLia.TorroRex.GridControls.EventArgs;
using BelneLia.TorroRex.GridControls.VirtualMode;
using BelneLia.TorroRex.Infrastructure;
using BelneLia.TorroRex.UI.Infrastructure;
using BelneLia.TorroRex.Utility;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;

namespace BelneLia.TorroRex.PlotScreen
{
    public class VALVARIATempRangeGridControl : VALVARIACompositeEditorControl
    {
        private IValvariaUnitTable _UnitTable;
        /// <summary>
        /// Filled from the view model's UnitTable in OnViewModelChanged, and the setter stores a
        /// value only when it differs from the current one.
        /// </summary>
        public IValvariaUnitTable UnitTable
        {
            get { return _UnitTable; }
            set
            {
                if (_UnitTable != value)
                {
                    _UnitTable = value;
                }
            }
        }

        public VALVARIATempRangeGridControl()
        {
            // Ending an edit triggers validation and a data refresh, while a selection change only
            // forces a layout pass.
            MainGrid.CellControlEditModeChanged += new EventHandler<GridControlCellEventArgs>(MainGrid_CellControlEditModeChanged);
            MainGrid.SelectionChanged += new RoutedEventHandler(MainGrid_SelectionChanged);

            this.MainGrid.IsVerticalScrollDeferred = false;
            this.MainGrid.IsHorizontalScrollDeferred = true;
            this.MainGrid.FilterHeaderVisibility = System.Windows.Visibility.Collapsed;

            this.MainGrid.AllowColumnChooser = false;
            this.MainGrid.AllowColumnReorder = false;
            this.MainGrid.AllowColumnFreeze = false;
            this.MainGrid.AllowDrop = false;
            this.MainGrid.AllowRecordFiltering = false;
            this.MainGrid.SelectionMode = System.Windows.Controls.DataGridSelectionMode.Single;
            this.MainGrid.AllowRecordFiltering = false;
            this.MainGrid.AllowSelectColumn = false;
            this.MainGrid.AllowSelectAll = false;
            this.MainGrid.SortingMode = SortingMode.Generic;

            // The Delete command can always run, because CanExecuteDeleteCommand never reports
            // false.
            this.CommandBindings.Add(new CommandBinding(ApplicationCommands.Delete, ExecuteDeleteCommand, CanExecuteDeleteCommand));
        }

        /// <summary>
        /// The whole record's PlotCut tag is validated, not just the given cell. Message i is
        /// mapped to cell i of the same row. The cell's row must be a BindingDataRow wrapping a
        /// VALVARIADataRecord, or the casts leave null and the next dereference throws.
        /// </summary>
        private void GridCellValidation(IDataCell cell)
        {
            VALVARIADataRecord dataRecords = (cell.Row as BindingDataRow).DataItem as VALVARIADataRecord;
            PlotCut tag = dataRecords.Tag as PlotCut;
            List<string> messages = new List<string>();

            var viewModel = this.ViewModel as VALVARIATempRangeVM;
            // For example, messages of "" and "must be above lower" clear the tooltip on cell 0
            // and show that text on cell 1, and OK stays disabled.
            if (!viewModel.ValidateInputValue(tag, out messages))
            {
                viewModel.EnableOK = false;
                for(int i = 0; i<messages.Count; i++)
                {
                    if (string.IsNullOrEmpty(messages[i]) || string.IsNullOrWhiteSpace(messages[i]))
                    {
                        cell.Row[i].BottomRightWarningTooltip = null;
                    }
                    else
                    {
                        cell.Row[i].BottomRightWarningTooltip = messages[i];
                    }
                }
            }
            else
            {
                viewModel.EnableOK = true;
                // On success, only the first two cells of the row are cleared, so the row is
                // expected to hold at least two cells.
                cell.Row[0].BottomRightWarningTooltip = null;
                cell.Row[1].BottomRightWarningTooltip = null;
            }
        }
        /// <summary>
        /// Each selected cell that holds data is set to an empty string and revalidated at once, so
        /// clearing a required value can disable OK.
        /// </summary>
        private void ExecuteDeleteCommand(object sender, ExecutedRoutedEventArgs e)
        {
            foreach (DataCellInfo info in MainGrid.SelectedCells)
            {
                if (info.Data != null)
                {
                    info.Data.Value = "";
                    GridCellValidation(info.Data);
                }
            }

            // The layout is captured before RefreshData and reapplied after it, so the column
            // settings in force before the refresh are restored.
            string savedLayout = MainGrid.SaveLayoutSettings(true);
            MainGrid.RefreshData();
            MainGrid.LoadLayoutSettings(savedLayout);
            MainGrid.UpdateLayout();
        }
        private void CanExecuteDeleteCommand(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        /// <summary>
        /// If no composite control named "UnitControl" of type VALVARIAUnitControl is found, the
        /// property groups are not passed on and nothing else happens.
        /// </summary>
        public void InitCompositeControl(VALVARIATempRangeVM vm)
        {
            var control = this.GetCompositeControl("UnitControl") as VALVARIAUnitControl;
            if (control != null)
            {
                control.GroupList = vm.PropertyGroups;
            }
        }

        public override void OnViewModelChanged(IValvariaViewModel oldValue, IValvariaViewModel newValue)
        {
            // The new view model must be a VALVARIATempRangeVM; any other type, or null, gives a
            // NullReferenceException when UnitTable is read.
            VALVARIATempRangeVM vm = newValue as VALVARIATempRangeVM;
            this.UnitTable = vm.UnitTable;
            // The grid's DataSource comes from a binding to the view model's Table rather than a
            // one-time assignment. setColumnsTemplate runs after the binding and reads the same
            // Table.
            BindingOperations.SetBinding(this.MainGrid, GridControl.DataSourceProperty, new Binding { Path = new PropertyPath("Table"), Source = vm });
            setColumnsTemplate();
        }

        private void MainGrid_SelectionChanged(object sender, RoutedEventArgs args)
        {
            MainGrid.UpdateLayout();
        }
        private void MainGrid_CellControlEditModeChanged(object sender, GridControlCellEventArgs e)
        {
            VALVARIATempRangeVM vm = (this.ViewModel as VALVARIATempRangeVM);
            // Entering edit mode disables OK until the edit ends and the cell passes validation.
            // The early return skips the refresh while the user is still typing.
            if (e.GridControlCell.IsInEditMode)
            {
                vm.EnableOK = false;
                return;
            }
            else
            {
                if(e.GridControlCell.Cell != null)
                {
                    GridCellValidation(e.GridControlCell.Cell);
                }
          
            }

            string savedLayout = MainGrid.SaveLayoutSettings(true);
            MainGrid.RefreshData();
            MainGrid.LoadLayoutSettings(savedLayout);
            MainGrid.UpdateLayout();
        }

        /// <summary>
        /// Left empty, so this control supplies no adorning editor.
        /// </summary>
        public override void MainGrid_RequestAdorningEditor(object sender, RequestAdorningEditorRoutedEventArgs e)
        {
        }
        /// <summary>
        /// Ends the adorned cell's edit and commits or discards the change according to
        /// isCommitChange.
        /// </summary>
        public override void CompositeControl_HideControl(object sender, VALVARIAHideControlEventArgs e)
        {
            if (e.AdorningCell != null)
            {
                e.AdorningCell.EndEditModeIfPossible(e.isCommitChange);
            }
        }

        private void setColumnsTemplate()
        {
            // Returns without changing any headers when there is no view model, no table or no
            // column collection yet.
            if (this.ViewModel == null || (this.ViewModel as VALVARIATempRangeVM).Table == null || (this.ViewModel as VALVARIATempRangeVM).Table.Columns == null)
            {
                return;
            }
            // Only columns tagged with VALVARIADataTag get the header that lets the user pick a
            // property and a unit; other columns keep the default header.
            foreach (DataColumn column in (this.ViewModel as VALVARIATempRangeVM).Table.Columns)
            {
                if (column.Tag is VALVARIADataTag)
                {
                    column.HeaderContentTemplate = this.FindResource("PropertyAndUnitSelectorColumnHeaderTemplate") as DataTemplate;
                }
            }
        }

        /// <summary>
        /// The chosen unit is stored on the view model's CutUnit, and the grid data is then re-read
        /// with its layout preserved.
        /// </summary>
        public override void UpdatePropertyData(string PropName, string UnitName)
        {
            (this.ViewModel as VALVARIATempRangeVM).CutUnit.Unit = UnitName;

            string savedLayout = MainGrid.SaveLayoutSettings(true);
            MainGrid.RefreshData();
            MainGrid.LoadLayoutSettings(savedLayout);
        }

        /// <summary>
        /// Clears every binding on the grid, including its DataSource binding to the view model's
        /// Table.
        /// </summary>
        public void ClearBinding()
        {
            BindingOperations.ClearAllBindings(this.MainGrid);
            this.CommandBindings.Remove(new CommandBinding(ApplicationCommands.Delete, ExecuteDeleteCommand, CanExecuteDeleteCommand));
        }

    }
}
