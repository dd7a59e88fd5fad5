/*
 * Edits the list of distillation cuts in a grid bound to the view model's Table and turns grid
 * gestures into calls on VALVARIAAddCutsVM. The constructor wires the grid events, builds the
 * delete, insert and add-row commands and fixes the grid's layout. OnViewModelChanged must run
 * afterwards so the data source binding and the column header templates exist. When a cell leaves
 * edit mode, GridCellValidation asks the view model to validate that row's cut and writes any
 * warnings back onto the row's cells. Each action that changes data ends the same way: it saves
 * the grid's layout settings, refreshes the grid, then loads those settings back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using BelneLia.TorroRex.GridControls;
using BelneLia.TorroRex.GridControls.Bindings;
using BelneLia.TorroRex.GridControls.EventArgs;
using BelneLia.TorroRex.Infrastructure;
using BelneLia.TorroRex.Localization;
using BelneLia.TorroRex.UI.Infrastructure;
using BelneLia.TorroRex.Utility;
using Microsoft.Practices.Composite.Presentation.Commands;

namespace BelneLia.TorroRex.PlotScreen
{
    /// <summary>
    /// Grid editor for distillation cuts. The cells of each row map to a PlotCut through its
    /// VALVARIADataRecord Tag, and the last row is a blank entry row tracked by LastRowTag.
    /// </summary>
    public class VALVARIAAddCutsGeneralControl : VALVARIACompositeEditorControl
    {
        #region Properties

        IValvariaUnitTable _UnitTable;
        /// <summary>
        /// Assigned from the view model's UnitTable in OnViewModelChanged; the setter only stores a
        /// reference that differs from the current one.
        /// </summary>
        public IValvariaUnitTable UnitTable
        {
            get
            {
                return _UnitTable;
            }
            set
            {
                if (_UnitTable != value)
                {
                    _UnitTable = value;
                }
            }
        }

        public void ClearBinding()
        {
            // Removes every binding on MainGrid, including the DataSource binding that
            // OnViewModelChanged sets up.
            System.Windows.Data.BindingOperations.ClearAllBindings(MainGrid);
            this.CommandBindings.Remove(new CommandBinding(ApplicationCommands.Delete, ExecuteDeleteCommand, CanExecuteDeleteCommand));
        }
        
        public VALVARIAAddCutsGeneralControl()
        {
            // Leaving edit mode is where validation and the automatic blank row happen; the
            // context menu handler adds the row-header Delete and Insert items.
            MainGrid.CellControlEditModeChanged += new EventHandler<GridControlCellEventArgs>(MainGrid_CellControlEditModeChanged);
            MainGrid.DefaultContextMenuOpening += new EventHandler<DefaultContextMenuEventArgs>(MainGrid_DefaultContextMenuOpening);
            MainGrid.SelectionChanged += MainGrid_SelectionChanged;

            // All three commands report that they can always run; each Execute method checks for a
            // selected row itself.
            DeleteCommand = new Microsoft.Practices.Composite.Presentation.Commands.DelegateCommand<Object>(
                new Action<Object>(this.ExecuteDeleteCommand),
                    new Func<Object, Boolean>(this.CanExecuteDeleteCommand));
            AddNewRowCommand = new Microsoft.Practices.Composite.Presentation.Commands.DelegateCommand<Object>(
                new Action<Object>(this.ExecuteAddNewRowCommand),
                    new Func<Object, Boolean>(this.CanExecuteAddNewRowCommand));
            InsertCommand = new Microsoft.Practices.Composite.Presentation.Commands.DelegateCommand<Object>(
                new Action<Object>(this.ExecuteInsertCommand),
                    new Func<Object, Boolean>(this.CanExecuteInsertCommand));

            // Only horizontal scrolling is deferred, and sorting, filtering, reordering, freezing
            // and column choosing are all off, so rows stay in record order. ExecuteInsertCommand
            // relies on that order when it turns a grid index into a record index.
            MainGrid.IsVerticalScrollDeferred = false;
            MainGrid.IsHorizontalScrollDeferred = true;
            MainGrid.FilterHeaderVisibility = Visibility.Hidden;
            MainGrid.AllowColumnChooser = false;
            MainGrid.AllowColumnReorder = false;
            MainGrid.AllowColumnFreeze = false;
            MainGrid.AllowDrop = false;
            MainGrid.AllowRecordFiltering = false;
            MainGrid.SelectionMode = DataGridSelectionMode.Extended;

            MainGrid.AllowRecordFiltering = false;
            MainGrid.AllowSelectColumn = false;
            MainGrid.AllowSelectAll = false;
            MainGrid.SortingMode = GridControls.SortingMode.None;

            // Shows the last row as a new-entry row, which matches the blank row whose cut the
            // view model tracks as LastRowTag.
            MainGrid.ShowLastRowAsNewlyAdded = true;

            // Routes the keyboard Delete command to the overload that clears cell values, not to
            // the row-deleting DeleteCommand used by the context menu.
            this.CommandBindings.Add(new CommandBinding(ApplicationCommands.Delete, ExecuteDeleteCommand, CanExecuteDeleteCommand));
        }

        private void CanExecuteDeleteCommand(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        /// <summary>
        /// Delete the cell value when user choose delete action by hitting the delete key.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ExecuteDeleteCommand(object sender, ExecutedRoutedEventArgs e)
        {
            //First clear the data
            foreach (DataCellInfo selectedCell in MainGrid.SelectedCells)
            {
                // Cells without data are skipped. Each cleared cell is validated on its own, so
                // its row's warnings reflect the now empty value.
                if (selectedCell.Data != null)
                {
                    selectedCell.Data.Value = "";

                    //check the validation
                    GridCellValidation(selectedCell.Data);
                }
            }

            //Also clear the data from those selected columns
            foreach (BelneLia.TorroRex.GridControls.DataColumn selectedColumn in MainGrid.SelectedColumns)
            {
                // A selected column is cleared in every row of the data source, and each of those
                // cells is validated.
                foreach (DataRow row in MainGrid.DataSource.Rows)
                {
                    if (row[selectedColumn] != null)
                    {
                        row[selectedColumn].Value = "";

                        //check the validation
                        GridCellValidation(row[selectedColumn]);
                    }
                }
            }

            // The layout settings are saved before RefreshData and loaded back after it, so the
            // refresh keeps the grid's layout.
            var cacheLayout = MainGrid.SaveLayoutSettings(true);
            MainGrid.RefreshData();
            MainGrid.LoadLayoutSettings(cacheLayout);
            MainGrid.UpdateLayout();
        }

        /// <summary>
        /// Grid cell validation. Check if the changed value is valid.
        /// </summary>
        /// <param name="cell"></param>
        private void GridCellValidation(IDataCell cell)
        {
            // Reaches the cut through the row's VALVARIADataRecord Tag, which assumes the cell
            // sits in a BindingDataRow.
            PlotCut changedCut = ((cell.Row as BindingDataRow).DataItem as VALVARIADataRecord).Tag as PlotCut;
            List<string> validateInformation = new List<string>();

            // On failure, ValidateInputValue gives one message per column position, and message i
            // goes on cell i of the row. For example, messages "", "bad", "" clear the tooltips of
            // cells 0 and 2 and put "bad" on cell 1.
            if (!(ViewModel as VALVARIAAddCutsVM).ValidateInputValue(changedCut, out validateInformation))
            {
                (ViewModel as VALVARIAAddCutsVM).EnableOK = false;
                for (int i = 0; i < validateInformation.Count; i++)
                {
                    if (string.IsNullOrEmpty(validateInformation[i]) || string.IsNullOrWhiteSpace(validateInformation[i]))
                    {
                        cell.Row[i].BottomRightWarningTooltip = null;
                    }
                    else
                    {
                        cell.Row[i].BottomRightWarningTooltip = validateInformation[i];
                    }
                }
            }
            else
            {
                //validate the table again to clear some related info first.
                (ViewModel as VALVARIAAddCutsVM).ValidateTable();

                // On success, ValidateTable runs first, then the warnings on the first three cells
                // are cleared, the same three positions a new record gets in ExecuteInsertCommand.
                cell.Row[0].BottomRightWarningTooltip = null;
                cell.Row[1].BottomRightWarningTooltip = null;
                cell.Row[2].BottomRightWarningTooltip = null;
            }
        }

        private void MainGrid_CellControlEditModeChanged(object sender, GridControlCellEventArgs e)
        {
            // Entering edit mode disables OK and Default and returns before the layout refresh at
            // the end of this method.
            if (e.GridControlCell.IsInEditMode)
            {
                (ViewModel as VALVARIAAddCutsVM).EnableOK = false;
                (ViewModel as VALVARIAAddCutsVM).EnableDefault = false;
                return;
            }
            else
            {
                (ViewModel as VALVARIAAddCutsVM).EnableDefault = true;

                // The cell's row is validated when an edit ends; a null Cell skips this but still
                // reaches the refresh below.
                if (e.GridControlCell.Cell != null)
                {
                    PlotCut changedCut = ((e.GridControlCell.Cell.Row as BindingDataRow).DataItem as VALVARIADataRecord).Tag as PlotCut;
                    GridCellValidation(e.GridControlCell.Cell);

                    // Only an edit to the blank last row can grow the table. A non-empty value
                    // makes the view model add a new blank row. An empty value only revalidates
                    // and clears that row's three warnings. In both cases the grid scrolls to the
                    // table's last row.
                    if ((ViewModel as VALVARIAAddCutsVM).LastRowTag.Equals(changedCut))
                    {
                        if (!string.IsNullOrEmpty(e.GridControlCell.CellValue))
                        {
                            (ViewModel as VALVARIAAddCutsVM).AddBlankRow();
                        }
                        else
                        {
                            //validate the table again to clear some related info first.
                            (ViewModel as VALVARIAAddCutsVM).ValidateTable();

                            e.GridControlCell.Cell.Row[0].BottomRightWarningTooltip = null;
                            e.GridControlCell.Cell.Row[1].BottomRightWarningTooltip = null;
                            e.GridControlCell.Cell.Row[2].BottomRightWarningTooltip = null;
                        }
                        MainGrid.ScrollIntoView((ViewModel as VALVARIAAddCutsVM).Table.Rows.Last());
                    }
                }
            }
            // Runs for every edit that ends, whether or not the row was validated.
            var cacheLayout = MainGrid.SaveLayoutSettings(true);
            MainGrid.RefreshData();
            MainGrid.LoadLayoutSettings(cacheLayout);
            MainGrid.UpdateLayout();
        }

        public void InitCompositeControl(VALVARIAAddCutsVM vm)
        {
            // Pass the proprety groups into the composite controls
            var ctrl = GetCompositeControl("UnitControl") as VALVARIAUnitControl;
            // The composite control is looked up by the name "UnitControl"; if none is found, no
            // groups are passed.
            if (ctrl != null)
            {
                ctrl.GroupList = vm.PropertyGroups;
            }
        }

        /// <summary>
        /// Assumes newValue is a VALVARIAAddCutsVM. Any other type makes vm null and the next line
        /// throws.
        /// </summary>
        public override void OnViewModelChanged(IValvariaViewModel oldValue, IValvariaViewModel newValue)
        {
            var vm = newValue as VALVARIAAddCutsVM;

            // Set the binding of the data source
            this.UnitTable = vm.UnitTable;

            // Binds by the property path "Table" on the view model instead of assigning the table
            // once.
            var dataSourceBinding = new System.Windows.Data.Binding("Table")
            {
                Source = vm,
            };
            System.Windows.Data.BindingOperations.SetBinding(MainGrid, GridControl.DataSourceProperty, dataSourceBinding);
            // Header templates are applied to the columns the table has at this point.
            setColumnsTemplate();
        }

        private void MainGrid_SelectionChanged(object sender, RoutedEventArgs args)
        {
            MainGrid.UpdateLayout();
        }

        /// <summary>
        /// Overridden with an empty body, so a request for an adorning editor does nothing in this
        /// control.
        /// </summary>
        public override void MainGrid_RequestAdorningEditor(object sender, RequestAdorningEditorRoutedEventArgs e)
        {
        }

        public override void CompositeControl_HideControl(object sender, VALVARIAHideControlEventArgs e)
        {
            if (e.AdorningCell != null)
            {
                // We should set IsInEditMode to false after finishing the composite edit form
                e.AdorningCell.EndEditModeIfPossible(e.isCommitChange);
            }
        }

        void MainGrid_DefaultContextMenuOpening(object sender, DefaultContextMenuEventArgs e)
        {
            // The Delete and Insert items are only added for a menu opened from a row header, on a
            // data row whose record carries a PlotCut, and only while rows are selected.
            if (!e.IsOpenFromRowHeader)
            {
                return;
            }

            var bindingDataRow = e.GridControl.CurrentCell.Row as BindingDataRow;
            if (bindingDataRow == null)
            {
                return;
            }

            var bindingDataItem = bindingDataRow.DataItem as VALVARIADataRecord;
            if (bindingDataItem == null)
            {
                return;
            }

            var cut = bindingDataItem.Tag as PlotCut;
            if (cut == null)
            {
                return;
            }

            // Check if the row is the last row
            if (cut.Equals((ViewModel as VALVARIAAddCutsVM).LastRowTag))
            {
                return;
            }

            // check if no data row selected
            if (MainGrid.SelectedRows == null || MainGrid.SelectedRows.Count() == 0)
            {
                return;
            }

            // Delete goes in first place and Insert second, ahead of the grid's default items;
            // both commands target this control.
            MenuItem mnuItem = new MenuItem()
            {
                Command = DeleteCommand,
                CommandTarget = this
            };
            mnuItem.Header = VALVARIABasicScreensResource.MenuItem_Delete;
            mnuItem.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            e.DefaultContextMenu.Items.Insert(0, mnuItem);

            MenuItem mnuItemInsert = new MenuItem()
            {
                Command = InsertCommand,
                CommandTarget = this
            };
            mnuItemInsert.Header = VALVARIAPlotResource.MenuItem_Insert;
            mnuItemInsert.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            e.DefaultContextMenu.Items.Insert(1, mnuItemInsert);
        }

        private void setColumnsTemplate()
        {
            // Returns quietly when there is no view model, table or column collection yet.
            if (ViewModel == null || (ViewModel as VALVARIAAddCutsVM).Table == null || (ViewModel as VALVARIAAddCutsVM).Table.Columns == null)
            {
                return;
            }

            foreach (var col in (ViewModel as VALVARIAAddCutsVM).Table.Columns)
            {
                // Only columns tagged with VALVARIADataTag get the property-and-unit selector
                // header; other columns keep their default header.
                if (col.Tag is VALVARIADataTag)
                {
                    col.HeaderContentTemplate = this.FindResource("PropertyAndUnitSelectorColumnHeaderTemplate") as DataTemplate;
                }
            }
        }

        /// <summary>
        /// PropName is not used; only the cut unit changes. The grid is then refreshed with its
        /// layout kept, but unlike the other refreshes, UpdateLayout is not called afterwards.
        /// </summary>
        public override void UpdatePropertyData(string PropName, string UnitName)
        {
            // Update internal data and refresh UI
            (ViewModel as VALVARIAAddCutsVM).CutUnit.Unit = UnitName;

            var cacheLayout = MainGrid.SaveLayoutSettings(true);
            MainGrid.RefreshData();
            MainGrid.LoadLayoutSettings(cacheLayout);
        }

        public void RestoreDefaultData()
        {
            (ViewModel as VALVARIAAddCutsVM).RestoreDefaultData();
            // Applies the header templates again so that every column carrying a VALVARIADataTag
            // after the restore gets the selector header.
            setColumnsTemplate();
        }

        public List<PlotCut> SelectedCuts
        {
            get
            {
                List<PlotCut> cuts = new List<PlotCut>();
                // Rows whose binding row, record or tag is not of the expected type are skipped,
                // so the list can be shorter than the selection.
                foreach (DataRow selectedRow in MainGrid.SelectedRows)
                {
                    var bindingRow = selectedRow as BindingDataRow;
                    if (bindingRow != null)
                    {
                        var bindingData = bindingRow.DataItem as VALVARIADataRecord;
                        if (bindingData != null)
                        {
                            var plotCut = bindingData.Tag as PlotCut;
                            if (plotCut != null)
                            {
                                cuts.Add(plotCut);
                            }
                        }
                    }
                }

                return cuts;
            }
        }

        /// <summary>
        /// Delete the selected rows.
        /// </summary>
        /// <param name="args"></param>
        private void ExecuteDeleteCommand(object args)
        {
            // Does nothing when no row is selected.
            if (MainGrid.SelectedRows == null || MainGrid.SelectedRows.Count() == 0)
            {
                return;
            }

            List<PlotCut> selectCuts = new List<PlotCut>();
            foreach (DataRow selectedRow in MainGrid.SelectedRows)
            {
                // Uses direct casts, with no type checks as SelectedCuts has, to get each selected
                // row's cut.
                PlotCut selectedCut = ((selectedRow as BindingDataRow).DataItem as VALVARIADataRecord).Tag as PlotCut;

                selectCuts.Add(selectedCut);
            }

            if (selectCuts.Count > 0)
            {
                (ViewModel as VALVARIAAddCutsVM).RemoveSelectedRows(selectCuts);
            }
            (ViewModel as VALVARIAAddCutsVM).ValidateTable();

            var cacheLayout = MainGrid.SaveLayoutSettings(true);
            MainGrid.RefreshData();
            MainGrid.LoadLayoutSettings(cacheLayout);
            MainGrid.UpdateLayout();
        }

        /// <summary>
        /// Ability of command delete.
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        private bool CanExecuteDeleteCommand(object args)
        {
            return true;
        }

        /// <summary>
        /// Insert a new row before the selected row.
        /// </summary>
        /// <param name="args"></param>
        private void ExecuteInsertCommand(object args)
        {
            if (MainGrid.SelectedRows == null || MainGrid.SelectedRows.Count() == 0)
            {
                return;
            }
            // Only the first selected row decides where the new cut goes.
            DataRow selectedRow = MainGrid.SelectedRows.FirstOrDefault();
            if (selectedRow == null)
            {
                return;
            }

            // The grid index is used as the index into RawData.DataRecords, so the new record
            // lands before the selected one. For example, selecting the third row (index 2)
            // inserts at 2 and moves that row to index 3.
            var index = MainGrid.BoundRows.ToList().IndexOf(selectedRow);
            var data = new VALVARIADataRecord();
            data.Tag = new PlotCut();
            // A new record gets the default cut name and two empty values, which makes three data
            // columns.
            data.DataColumns.Add(VALVARIABasicScreensResource.TextNewCut);
            data.DataColumns.Add(string.Empty);
            data.DataColumns.Add(string.Empty);

            (ViewModel as VALVARIAAddCutsVM).RawData.DataRecords.Insert(index, data);
            (ViewModel as VALVARIAAddCutsVM).ValidateTable();

            var cacheLayout = MainGrid.SaveLayoutSettings(true);
            MainGrid.RefreshData();
            MainGrid.LoadLayoutSettings(cacheLayout);
            MainGrid.UpdateLayout();
        }

        /// <summary>
        /// Add ability of command insert.
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        private bool CanExecuteInsertCommand(object args)
        {
            return true;
        }

        public ICommand AddNewRowCommand { get; set; }
        private void ExecuteAddNewRowCommand(object args)
        {
            // Needs a selected row, although AddBlankRow is called without any reference to that
            // selection.
            if (MainGrid.SelectedRows == null || MainGrid.SelectedRows.Count() == 0)
            {
                return;
            }

            // A blank row is added through the view model, so the grid data source follows its
            // records.
            (ViewModel as VALVARIAAddCutsVM).AddBlankRow();
            (ViewModel as VALVARIAAddCutsVM).ValidateTable();

            var cacheLayout = MainGrid.SaveLayoutSettings(true);
            MainGrid.RefreshData();
            MainGrid.LoadLayoutSettings(cacheLayout);
            MainGrid.UpdateLayout();
        }

        private bool CanExecuteAddNewRowCommand(object args)
        {
            return true;
        }

        #endregion
    }
}
