/*
 * A WPF grid editor for a list of property parameters that adds Add and Remove items to the grid's
 * context menu and opens a property-parameter editor beside the cell being edited. The constructor
 * binds the grid to the view model's table, registers the editor under "NewParameterControl" and
 * hooks grid events. Cell validation rejects a row that has no property, whose unit differs from
 * the first row's, or that the parent view model reports as a duplicate. Selection and edit-mode
 * changes re-query whether Remove is enabled. Removal passes the indices of the selected committed
 * rows to the view model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Shapes;
using BelneLia.TorroRex.Localization;
using BelneLia.TorroRex.UI.Infrastructure;
using BelneLia.TorroRex.Utility;
using Microsoft.Practices.Composite.Presentation.Commands;
using BelneLia.TorroRex.GridControls;
using BelneLia.TorroRex.GridControls.Bindings;
using BelneLia.TorroRex.GridControls.EventArgs;
using System.Windows.Threading;

namespace BelneLia.TorroRex.PlotScreen
{
    public class VALVARIAAutoAddSelectedPropertyGridControl : VALVARIACompositeEditorControl
    {
        /// <summary>
        /// Filter lists keyed by name, handed to a new editor view model on each adorning-editor
        /// request, so replacing or changing it affects only editors opened after the change.
        /// </summary>
        public Dictionary<string, List<string>> PropertyFilterDictionary { get; set; }
        
        public VALVARIAAutoAddSelectedPropertyGridControl()
        {
            // Builds both commands first, because the context menu handler and the re-query helper
            // read DeleteCommand and AddNewColumnCommand.
            InitializeCommand();

            // The binding's source is this control with the path ViewModel.Table, so the grid's
            // data source follows a later ViewModel swap without code in OnViewModelChanged.
            BindingOperations.SetBinding(MainGrid, GridControl.DataSourceProperty, new Binding { Source = this, Path = new System.Windows.PropertyPath("ViewModel.Table") });
            // The key must match the one MainGrid_RequestAdorningEditor passes to
            // GetCompositeControl, or no editor is shown.
            InsertCompositeControl("NewParameterControl", new VALVARIANewPropertyParameterControl { IsAllowChangeProperty = true });
            this.Loaded += GridControl_Loaded;
            this.MainGrid.AllowRecordFiltering = false;
            this.MainGrid.FilterHeaderVisibility = Visibility.Visible;

            this.MainGrid.HeadersVisibility = System.Windows.Controls.DataGridHeadersVisibility.Column;
            this.MainGrid.HeadersVisibility = DataGridHeadersVisibility.Row;
            this.MainGrid.ShowLastRowAsNewlyAdded = true;

            this.MainGrid.GridCellValidation += new EventHandler<CellValueValidateEventArgs>(MainGrid_GridCellValidation);

            this.MainGrid.DefaultContextMenuOpening += MainGrid_DefaultContextMenuOpening;
            PropertyFilterDictionary = new Dictionary<string, List<string>>();

            this.MainGrid.SelectionChanged += new RoutedEventHandler(MainGrid_SelectionChanged);
            this.MainGrid.CellControlEditModeChanged += new EventHandler<GridControlCellEventArgs>(MainGrid_CellControlEditModeChanged);

            this.MainGrid.PreviewMouseLeftButtonUp += MainGrid_PreviewMouseLeftButtonUp;
        }

        /// <summary>
        /// A left click on the row header of the newly added placeholder row puts its first cell
        /// into edit mode, so the user can start a new entry from the header.
        /// </summary>
        private void MainGrid_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if ((e.OriginalSource is DataRowHeaderControl))
            {
                var dataRowHeaderControl = e.OriginalSource as DataRowHeaderControl;
                var bindingDataRow = (dataRowHeaderControl as FrameworkElement).DataContext as BindingDataRow;
                // The column-count check guards the indexer below against a row with no cells.
                if (bindingDataRow != null && bindingDataRow.IsNewlyAdded && bindingDataRow.DataTable.Columns.Count > 0)
                {
                    var cell = bindingDataRow[0];
                    if (cell != null && cell.HostControl != null && !cell.HostControl.IsInEditMode)
                    {
                        cell.HostControl.Focus();

                        bool result = cell.HostControl.BeginEditModeIfPossible(true);
                    }
                }

            }
        }

        void MainGrid_CellControlEditModeChanged(object sender, GridControlCellEventArgs e)
        {
            RaiseDeleteCommandCanExecuteChanged();
        }

        void MainGrid_SelectionChanged(object sender, RoutedEventArgs e)
        {
            RaiseDeleteCommandCanExecuteChanged();
        }

        /// <summary>
        /// CanExecute is evaluated on demand, so it has to be re-raised when selection or edit mode
        /// changes; otherwise the Remove item would keep a stale enabled state.
        /// </summary>
        private void RaiseDeleteCommandCanExecuteChanged()
        {
            var delegateCommand = DeleteCommand as DelegateCommand<Object>;
            if (delegateCommand != null)
            {
                delegateCommand.RaiseCanExecuteChanged();
            }
        }

        public void InitializeCommand()
        {
            this.DeleteCommand = new DelegateCommand<object>(ExecuteDeleteCommand, CanExecuteDeleteCommand);
            this.AddNewColumnCommand = new DelegateCommand<object>(ExecuteAddCommand, CanExecuteAddCommand);
        }

        private void GridControl_Loaded(object sender, RoutedEventArgs e)
        {
            MainGrid.SyncColumnsFilterVisibility();
        }

        /// <summary>
        /// Sets e.Result to false to reject the value; leaving it untouched accepts it. The cast
        /// chain assumes each row wraps a VALVARIADataRecord whose Tag is a VALVARIADataTag.
        /// </summary>
        void MainGrid_GridCellValidation(object sender, CellValueValidateEventArgs e)
        {
            VALVARIADataTag dataTag = ((e.Cell.Row as BindingDataRow).DataItem as VALVARIADataRecord).Tag as VALVARIADataTag;

            if (dataTag.PropertyParameter == null || string.IsNullOrEmpty(dataTag.PropertyParameter.PropertyName))
            {
                e.Result = false;
                return;
            }
            
            string unit = dataTag.PropertyParameter.UnitValue;
            // The unit check runs whenever there are more than two bound rows, but with exactly
            // two only when this row's data type is PropertyParameter. For example, three rows
            // always compare units, while two rows holding another data type skip the check.
            if (MainGrid.BoundRows.Count() > 2 || (MainGrid.BoundRows.Count() == 2 && dataTag.DataType == VALVARIADataColumnType.PropertyParameter))
            {

                // Compares against the first bound row's original parameter, so that row's unit is
                // the reference all others must match.
                if (!string.Equals((((MainGrid.BoundRows.First() as BindingDataRow).DataItem as VALVARIADataRecord).Tag as VALVARIADataTag).OriginalPropertyParameter.UnitValue, unit))
                {
                    e.Result = false;
                    MessageBox.Show(VALVARIABasicScreensResource.Message_UnitShouldBeSame,VALVARIAShellResource.Shell_ProductName, MessageBoxButton.OK);
                    // Queued at Normal priority so the Remove state is refreshed after this
                    // handler returns and the grid has processed the rejection.
                    this.Dispatcher.BeginInvoke(new Action(() => {
                        RaiseDeleteCommandCanExecuteChanged();
                    }), DispatcherPriority.Normal);
                    return;
                }
               
            }

            // The list carries the input and output together: index 0 holds the new value, and
            // index 1 starts as false and is read back after the command runs. If the command
            // leaves it unchanged, no duplicate is reported.
            List<object> args = new List<object> { e.Value, false };
            this.ViewModel.Parent.RunCommand("HasDuplicateProperty", args);
            bool? isDup = args[1] as bool?;
            if (isDup != null && (bool)isDup)
            {
                e.Result = false;
                MessageBox.Show(VALVARIABasicScreensResource.Message_PropertyAlreadyExist, VALVARIAShellResource.Shell_ProductName, MessageBoxButton.OK);
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    RaiseDeleteCommandCanExecuteChanged();
                }), DispatcherPriority.Normal);
                return;
            }
        }

        void MainGrid_DefaultContextMenuOpening(object sender, DefaultContextMenuEventArgs e)
        {
            var addCommand = new MenuItem { Command = this.AddNewColumnCommand, CommandTarget = this };
            addCommand.Header = VALVARIABasicScreensResource.MenuItem_Add;
            addCommand.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            // Inserting at positions 0 and 1 puts Add and Remove at the top, ahead of the grid's
            // default items.
            e.DefaultContextMenu.Items.Insert(0, addCommand);

            var deleteCommand = new MenuItem { Command = this.DeleteCommand, CommandTarget = this };
            deleteCommand.Header = VALVARIABasicScreensResource.MenuItem_Remove;
            deleteCommand.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            e.DefaultContextMenu.Items.Insert(1, deleteCommand);

        }

        private void ExecuteDeleteCommand(object args)
        {
            RemoveRecord();
            RaiseDeleteCommandCanExecuteChanged();
        }

        /// <summary>
        /// Enabled only if at least one selected cell holds a non-null value. For example,
        /// selecting just empty cells gives a count of 0 and disables Remove.
        /// </summary>
        private bool CanExecuteDeleteCommand(object args)
        {
            if (MainGrid == null)
            {
                return false;
            }
            if (MainGrid.SelectedCells == null)
            {
                return false;
            }
            int selectedCellCount = 0;
            foreach (var cell in MainGrid.SelectedCells)
            {
                if (cell.Data != null && cell.Data.Value != null)
                {
                    selectedCellCount++;
                }
            }
            return (selectedCellCount > 0);
        }

        private void ExecuteAddCommand(object args)
        {
            AddNewRecord();
        }

        private bool CanExecuteAddCommand(object args)
        {
            // Tied to the control's IsEnabled only; this runs when WPF re-queries the command, not
            // when IsEnabled itself changes.
            if (!IsEnabled)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Ends edit mode on the cell the editor was attached to in MainGrid_RequestAdorningEditor,
        /// committing or discarding depending on isCommitChange.
        /// </summary>
        public override void CompositeControl_HideControl(object sender, VALVARIAHideControlEventArgs e)
        {
            if (e.AdorningCell != null)
            {
                e.AdorningCell.EndEditModeIfPossible(e.isCommitChange);
            }
        }

        /// <summary>
        /// Does not create a row itself. It scrolls to the last bound row, which is the newly added
        /// placeholder row, and opens its first cell for editing.
        /// </summary>
        public void AddNewRecord()
        {
            DataRow lastRow = MainGrid.BoundRows.LastOrDefault();
            if (lastRow != null && lastRow.ColumnCount > 0)
            {
                MainGrid.ScrollIntoView(lastRow);
                MainGrid.Focus();
                if (lastRow[0].HostControl != null)
                {
                    lastRow[0].HostControl.Focus();
                    var result = lastRow[0].HostControl.BeginEditModeIfPossible(true);
                }                
            }
        }

        /// <summary>
        /// Collects the grid positions of committed rows that are selected either whole or through
        /// a single cell, skipping the newly added placeholder row. Each index appears once. For
        /// example, if row 0 is selected, a cell in row 2 is selected and a cell in the placeholder
        /// row 3 is selected, the result is [0, 2].
        /// </summary>
        public void RemoveRecord()
        {
            IEnumerable<DataRow> selectedRows = MainGrid.SelectedRows;
            List<DataRow> allRows = MainGrid.BoundRows.ToList();
            IEnumerable<DataCellInfo> cells = MainGrid.SelectedCells;
            List<int> existIndex = new List<int>();
            foreach (DataRow row in selectedRows)
            {               
                int i = allRows.IndexOf(row);
                if (!row.IsNewlyAdded)
                {
                    existIndex.Add(i);
                }
            }
            foreach (DataCellInfo cell in cells)
            {
                int i = allRows.IndexOf(cell.Row);
                if (!existIndex.Contains(i) && !cell.Row.IsNewlyAdded)
                {
                    existIndex.Add(i);
                }
            }
            // Indices follow selection order, not sorted order, and refer to positions in
            // BoundRows at the time of this call.
            ViewModel.RunCommand("RemoveRecord", existIndex);
        }

        /// <summary>
        /// An editor is supplied only when the grid's current cell is already in edit mode. A new
        /// view model is built for each request, so no editor state carries over between cells.
        /// </summary>
        public override void MainGrid_RequestAdorningEditor(object sender, RequestAdorningEditorRoutedEventArgs e)
        {
            var gridControl = sender as GridControl;
            if (gridControl == null)
            {
                return;
            }
            var cell = gridControl.CurrentCell;
            if (cell.Row == null || cell.Data == null)
            {
                return;
            }

            var propertyGridControl = cell.Data.HostControl;
            if (propertyGridControl == null || !propertyGridControl.IsInEditMode)
            {
                return;
            }
      
            IValvariaCompositeControl propertyParameterControl = GetCompositeControl("NewParameterControl");
            var pvm = new VALVARIANewPropertyParameterControlViewModel(this.PropertyFilterDictionary);
            var dt = VALVARIAGridCellHelp.GetTagFromRow(e.AdornedCell);
            // When the row has an original parameter, it is converted and given to the editor as
            // its single original property, so it can present the existing choice.
            if (dt.OriginalPropertyParameter != null)
            {
                List<VALVARIAPropertyParameter> apps = new List<VALVARIAPropertyParameter>();
                apps.Add(dt.OriginalPropertyParameter);
                pvm.listOriginalProperty =  VALVARIAUtility.ParameterConvertToPlotProperty(apps);
            }
            
            if (propertyParameterControl != null)
            {
                propertyParameterControl.InitializeControl(pvm);
                e.AdorningEditor = propertyParameterControl as Control;
                // Stores the cell so CompositeControl_HideControl can later end edit mode on that
                // same cell.
                propertyParameterControl.AdorningCell = propertyGridControl;
            }
            else
            {
                // If no editor is registered under the key, any open adorning editor is hidden and
                // the cell gets none.
                AdorningEditorManager.HideEditor();
                e.AdorningEditor = null;
            }
            

        }

        public override void OnViewModelChanged(IValvariaViewModel oldValue, IValvariaViewModel newValue)
        {
           
        }

        public override void MainGrid_DataSourceChanged(object sender, BelneLia.TorroRex.GridControls.EventArgs.DataSourceChangedEventArgs e)
        {
            
        }
    }
}
