using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using BelneLia.TorroRex.GridControls;
using BelneLia.TorroRex.GridControls.Bindings;
using BelneLia.TorroRex.Infrastructure;
using BelneLia.TorroRex.UI.Infrastructure;
using BelneLia.TorroRex.Utility;
using Microsoft.Practices.Composite.Presentation.Commands;

namespace BelneLia.TorroRex.PlotScreen
{
    public class VALVARIAModifyTempGridControl : VALVARIACompositeEditorControl
    {
        private IValvariaUnitTable _UnitTable;

        public IValvariaUnitTable UnitTable
        {
            get { return _UnitTable; }
            set
            {
                // The setter changes the field only when the value differs. It raises no change
                // notification.
                if (_UnitTable != value)
                {
                    _UnitTable = value;
                }
            }
        }

        public void ClearBinding()
        {
            BindingOperations.ClearAllBindings(MainGrid);
            this.CommandBindings.Remove(new CommandBinding(ApplicationCommands.Delete, ExecuteDeleteCommand,
                CanExecuteDeleteCommand));
        }

        public VALVARIAModifyTempGridControl()
        {
            this.MainGrid.CellControlEditModeChanged += MainGrid_CellControlEditModeChanged;
            this.MainGrid.DefaultContextMenuOpening += MainGrid_DefaultContextMenuOpening;
            this.DeleteCommand = new DelegateCommand<object>(ExecuteDeleteCommand, CanExecuteDeleteCommand);
            this.AddNewRowCommand = new DelegateCommand<object>(ExecuteAddNewRowCommand, CanExecuteAddNewRowCommand);

            // Deferred scrolling updates the content only when the scroll ends, which keeps
            // dragging light on large tables.
            this.MainGrid.IsVerticalScrollDeferred = true;
            this.MainGrid.IsHorizontalScrollDeferred = true;

            //Hide filters
            this.MainGrid.FilterHeaderVisibility = Visibility.Hidden;

            this.MainGrid.AllowColumnChooser = false;
            this.MainGrid.AllowColumnReorder = false;
            this.MainGrid.AllowColumnFreeze = false;
            this.MainGrid.AllowDrop = false;
            this.MainGrid.AllowRecordFiltering = false;
            this.MainGrid.SelectionMode = DataGridSelectionMode.Single;
            this.MainGrid.AllowRecordFiltering = false;
            this.MainGrid.AllowSelectColumn = false;
            this.MainGrid.AllowSelectAll = false;
            // Sorting, filtering, reordering and multi-select are turned off. This keeps row order
            // fixed, so the last row is always the blank entry row.
            this.MainGrid.SortingMode = GridControls.SortingMode.None;
            // The last row is styled as newly added, which marks the blank entry row.
            this.MainGrid.ShowLastRowAsNewlyAdded = true;
            this.CommandBindings.Add(new CommandBinding(ApplicationCommands.Delete, ExecuteDeleteCommand,
                CanExecuteDeleteCommand));
        }

        /// <summary>
        ///     Edit mode changed event of main grid
        /// </summary>
        /// <param name="sender">sender object</param>
        /// <param name="e">event arguments</param>
        private void MainGrid_CellControlEditModeChanged(object sender, GridControls.EventArgs.GridControlCellEventArgs e)
        {
            VALVARIAModifyTempVM vm = this.ViewModel as VALVARIAModifyTempVM;

            // The table is validated on every edit mode change, both entering and leaving, before
            // the committed value is handled below.
            vm.ValidateTable();
            if (!e.GridControlCell.IsInEditMode)
            {
                if (e.GridControlCell.Cell != null)
                {
                    // This assumes each grid row is a BindingDataRow whose DataItem is a
                    // VALVARIADataRecord tagged with a PlotTemperaturePara. Any other row shape
                    // throws here.
                    PlotTemperaturePara vmPlotTemperaturePara =
                        ((e.GridControlCell.Cell.Row as BindingDataRow).DataItem as VALVARIADataRecord).Tag as PlotTemperaturePara;
                    GridCellValidation(e.GridControlCell.Cell);
                    // Only the last row gets this handling. A value committed there adds a new
                    // blank row, so there is always an empty row at the bottom for the next entry.
                    if (vm.LastRowTag.Equals(vmPlotTemperaturePara))
                    {
                        if (!string.IsNullOrEmpty(e.GridControlCell.CellValue))
                        {
                            vm.AddBlankRow();
                        }
                        else
                        {
                            // An empty commit on the last row adds no row. The warning on its
                            // first cell is cleared so a blank trailing row shows no error.
                            vm.ValidateTable();
                            e.GridControlCell.Cell.Row[0].BottomRightWarningTooltip = null;
                        }

                        // After a row is added, the view scrolls to the new last row so the user
                        // can keep typing without scrolling by hand.
                        this.MainGrid.ScrollIntoView(vm.Table.Rows.Last());
                    }
                }
                // Layout settings are saved before RefreshData and restored after it, so that
                // column widths and similar layout survive the data refresh. Without this the grid
                // would come back in its default layout after each edit.
                var layoutSettings = MainGrid.SaveLayoutSettings(true);
                MainGrid.RefreshData();
                MainGrid.LoadLayoutSettings(layoutSettings);

                MainGrid.UpdateLayout();
            }
        }

        /// <summary>
        ///     Do sth for unit control
        /// </summary>
        /// <param name="vm">view model</param>
        public void InitCompositeControl(VALVARIAModifyTempVM vm)
        {
            var unitControl = GetCompositeControl("UnitControl") as VALVARIAUnitControl;
            if (unitControl != null)
            {
                // The unit control lists the view model's property groups. If no control with that
                // name exists, nothing is set.
                unitControl.GroupList = vm.PropertyGroups;
            }
        }

        /// <summary>
        ///     Called when view model changed
        /// </summary>
        /// <param name="oldValue">old value</param>
        /// <param name="newValue">new value</param>
        public override void OnViewModelChanged(IValvariaViewModel oldValue, IValvariaViewModel newValue)
        {
            VALVARIAModifyTempVM vm = newValue as VALVARIAModifyTempVM;
            // This assumes the new view model is a VALVARIAModifyTempVM. Any other type gives null
            // here and throws.
            this.UnitTable = vm.UnitTable;

            //Bind main grid
            BindingOperations.SetBinding(this.MainGrid, GridControl.DataSourceProperty,
                new Binding
                {
                    Path = new PropertyPath("Table"),
                    Source = vm
                });

            //Bind column templates
            this.setColumnsTemplate();
        }

        /// <summary>
        ///     Called when MainGrid_RequestAdorningEditor event of the main grid 
        ///     is handled in derived class
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">event arguments</param>
        public override void MainGrid_RequestAdorningEditor(object sender, RequestAdorningEditorRoutedEventArgs e)
        {
        }

        /// <summary>
        /// Called when HideControl event of the composite control 
        /// is handled in derived class
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">event arguments</param>
        public override void CompositeControl_HideControl(object sender, VALVARIAHideControlEventArgs e)
        {
            if (e.AdorningCell != null)
            {
                // Commits or discards the adorning cell's edit, depending on isCommitChange, when
                // the composite control is hidden.
                e.AdorningCell.EndEditModeIfPossible(e.isCommitChange);
            }
        }

        #region Context Menu
        /// <summary>
        ///     Handles the DefaultContextMenuOpening event of the MainGrid control.
        /// </summary>
        /// <param name="sender">sender object</param>
        /// <param name="e">event parameter</param>
        private void MainGrid_DefaultContextMenuOpening(object sender, GridControls.EventArgs.DefaultContextMenuEventArgs e)
        {
            VALVARIAModifyTempVM vm = this.ViewModel as VALVARIAModifyTempVM;
            // Just handle the context which is opened from the Row Header
            if (e.IsOpenFromRowHeader == false)
            {
                return;
            }

            // Just add Delete menu item on the row contain data
            BindingDataRow currentRow = e.GridControl.CurrentCell.Row as BindingDataRow;

            if (currentRow == null)
            {
                return;
            }

            var currentItem = currentRow.DataItem as VALVARIADataRecord;
            if (currentItem == null)
            {
                return;
            }

            if (!(currentItem.Tag is PlotTemperaturePara vmPlotTemperaturePara))
            {
                return;
            }

            // The trailing blank row gets no Delete item, so the row that takes new input cannot
            // be removed from the menu.
            if (vmPlotTemperaturePara.Equals(vm.LastRowTag))
            {
                return;
            }

            // Without a selected row the Delete command would do nothing, so the menu item is not
            // offered.
            if (this.MainGrid.SelectedRows == null || this.MainGrid.SelectedRows.Count() == 0)
            {
                return;
            }

            // Add Delete menu item
            MenuItem itemDelete = new MenuItem
            {
                Command = this.DeleteCommand,
                CommandTarget = this
            };
            itemDelete.Header = Localization.VALVARIABasicScreensResource.MenuItem_Delete;
            itemDelete.HorizontalAlignment = HorizontalAlignment.Left;

            // Always Insert Delete menu item at the first position of context menu
            e.DefaultContextMenu.Items.Insert(0, itemDelete);
        }
        #endregion

        /// <summary>
        ///     Set column's template
        /// </summary>
        private void setColumnsTemplate()
        {
            VALVARIAModifyTempVM vm = this.ViewModel as VALVARIAModifyTempVM;
            // Returns quietly when there is no view model or table yet, since the templates need
            // the columns to exist.
            if (vm == null || null == vm.Table || vm.Table.Columns == null)
            {
                return;
            }
            foreach (DataColumn col in vm.Table.Columns)
            {
                // Only columns tagged with VALVARIADataTag get the header that lets the user pick
                // property and unit. Other columns keep their default header.
                if (col.Tag is VALVARIADataTag)
                {
                    col.HeaderContentTemplate =
                        this.FindResource("PropertyAndUnitSelectorColumnHeaderTemplate") as DataTemplate;
                }
            }
        }

        public override void UpdatePropertyData(string PropName, string UnitName)
        {
            (this.ViewModel as VALVARIAModifyTempVM).CutUnit.Unit = UnitName;
            var layoutSettings = MainGrid.SaveLayoutSettings(true);
            MainGrid.RefreshData();
            MainGrid.LoadLayoutSettings(layoutSettings);
        }

        #region Delete Commands

        /// <summary>
        /// Determines whether this instance can delete the specified sender.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The rutted event args.</param>
        private void CanExecuteDeleteCommand(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        /// <summary>
        /// Executes the delete command.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The rutted event args.</param>
        private void ExecuteDeleteCommand(object sender, ExecutedRoutedEventArgs e)
        {
            //1. selected cells clearing
            foreach (DataCellInfo cellInfo in MainGrid.SelectedCells)
            {
                if (cellInfo.Data != null)
                {
                    cellInfo.Data.Value = "";
                    GridCellValidation(cellInfo.Data);
                }
            }
            //2. selected columns clearing
            foreach (DataColumn column in MainGrid.SelectedColumns)
            {
                foreach (DataRow row in MainGrid.DataSource.Rows)
                {
                    // In some scenario, not all columns contain the same number of cells
                    if (row[column] != null)
                    {
                        row[column].Value = "";
                        GridCellValidation(row[column]);
                    }
                }
            }

            #region Refresh Main Grid
            var layoutSettings = MainGrid.SaveLayoutSettings(true);
            MainGrid.RefreshData();
            MainGrid.LoadLayoutSettings(layoutSettings);

            MainGrid.UpdateLayout();
            #endregion
        }

        private void GridCellValidation(IDataCell cell)
        {
            VALVARIAModifyTempVM vm = this.ViewModel as VALVARIAModifyTempVM;
            PlotTemperaturePara vmPlotTemperaturePara = ((cell.Row as BindingDataRow).DataItem as VALVARIADataRecord).Tag as PlotTemperaturePara;
            List<string> ErrorInputMsgList = new List<string>();

            // ValidateInputValue returns one message per cell position. Index i in the list
            // matches column i of the row, so a blank message clears that cell's tooltip and any
            // other text becomes the tooltip.
            if (!vm.ValidateInputValue(vmPlotTemperaturePara, out ErrorInputMsgList))
            {
                vm.ValidateTable();
                for (int i = 0; i < ErrorInputMsgList.Count; i++)
                {
                    if (string.IsNullOrEmpty(ErrorInputMsgList[i]) || string.IsNullOrWhiteSpace(ErrorInputMsgList[i]))
                    {
                        cell.Row[i].BottomRightWarningTooltip = null;
                    }
                    else
                    {
                        cell.Row[i].BottomRightWarningTooltip = ErrorInputMsgList[i];
                    }
                }
            }
            else
            {
                // When the input is valid, only the first cell's tooltip is cleared. Tooltips on
                // the other cells are cleared only by the per-cell loop in the invalid branch.
                vm.ValidateTable();
                cell.Row[0].BottomRightWarningTooltip = null;
            }
        }

        /// <summary>
        ///     Commands that remove selected row
        /// </summary>
        /// <param name="args">
        ///     DataRowSelectorContextMenu when ICommand is bound to it
        ///     null when keyboard shortcut is used
        /// </param>
        private void ExecuteDeleteCommand(object args)
        {
            VALVARIAModifyTempVM vm = this.ViewModel as VALVARIAModifyTempVM;

            if (this.MainGrid.SelectedRows == null || this.MainGrid.SelectedRows.Count() == 0)
            {
                return;
            }
            // Rows are passed to the view model by their PlotTemperaturePara tags, not as grid
            // rows, so removal works on the view model's own records.
            List<PlotTemperaturePara> SelectedRowsTag = new List<PlotTemperaturePara>();

            foreach (DataRow row in this.MainGrid.SelectedRows)
            {
                PlotTemperaturePara vmPlotTemperaturePara = ((row as BindingDataRow).DataItem as VALVARIADataRecord).Tag as PlotTemperaturePara;
                SelectedRowsTag.Add(vmPlotTemperaturePara);
            }

            if (SelectedRowsTag.Count > 0)
            {
                vm.RemoveSelectedRows(SelectedRowsTag);
            }

            vm.ValidateTable();

            var layoutSettings = MainGrid.SaveLayoutSettings(true);
            MainGrid.RefreshData();
            MainGrid.LoadLayoutSettings(layoutSettings);

            MainGrid.UpdateLayout();
        }

        /// <summary>
        ///     Called to check whether the command can be executed
        /// </summary>
        /// <param name="args">
        ///     DataRowSelectorContextMenu when ICommand is bound to it
        ///     null when keyboard shortcut is used
        /// </param>
        /// <returns>
        ///     true if the source activity is available
        /// </returns>
        private bool CanExecuteDeleteCommand(object args)
        {
            return true;
        }
        #endregion

        #region commands
        #region AddNewRow Command
        public ICommand AddNewRowCommand { get; set; }

        /// <summary>
        /// Execute AddNewRow command
        /// </summary>
        /// <param name="args">parameter</param>
        private void ExecuteAddNewRowCommand(object args)
        {
            VALVARIAModifyTempVM vm = this.ViewModel as VALVARIAModifyTempVM;

            if (this.MainGrid.SelectedRows == null || this.MainGrid.SelectedRows.Count() == 0)
            {
                return;
            }

            // A blank row is added through the view model, so the grid data source follows its
            // records. ValidateTable then runs on the updated table.
            vm.AddBlankRow();
            vm.ValidateTable();

            var layoutSettings = MainGrid.SaveLayoutSettings(true);
            MainGrid.RefreshData();
            MainGrid.LoadLayoutSettings(layoutSettings);
            MainGrid.UpdateLayout();
        }

        /// <summary>
        /// Can execute AddNewRowCommand
        /// </summary>
        /// <param name="args">parameter</param>
        /// <returns>true if the command can be executed</returns>
        private bool CanExecuteAddNewRowCommand(object args)
        {
            return true;
        }
        #endregion
        #endregion
    }
}
