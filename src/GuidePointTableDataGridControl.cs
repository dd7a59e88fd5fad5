/*
 * Edits the guide point table in a grid and attaches a unit-selection editor to the temperature
 * and value cells. When a view model arrives, its table is built and bound as the grid's data
 * source, and the unit control receives the property groups. When the grid asks for an adorning
 * editor, the current cell's column display index picks the temperature or value case. A data tag
 * with unit, group and property is then built, and the unit control is shown only if it reports it
 * can show. When that control hides, the adorned cell leaves edit mode, committing or discarding
 * according to the event's flag.
 */
using System;
using System.Windows.Controls;
using System.Windows.Input;
using BelneLia.TorroRex.UI.Infrastructure;

using BelneLia.TorroRex.GridControls;
using BelneLia.TorroRex.Utility;
using System.Windows;

namespace BelneLia.TorroRex.PlotScreen
{
    /// <summary>
    /// Grid editor for the guide point table.
    /// </summary>
    public class GuidePointTableDataGridControl : VALVARIACompositeEditorControl
    {
        /// <summary>
        /// Initializes a new instance of the GuidePointTableDataGridControl class.
        /// </summary>
        public GuidePointTableDataGridControl()
        {
            InitializeCommand();
            // Registered under the key "UnitControl"; the view-model and adorning-editor handlers
            // fetch it by this same key, so the strings must stay identical.
            this.InsertCompositeControl("UnitControl", new VALVARIAUnitControl());

            //register events
            this.MainGrid.CellControlEditModeChanged += new EventHandler<GridControls.EventArgs.GridControlCellEventArgs>(MainGrid_CellControlEditModeChanged);
            this.MainGrid.GridCellValidation += MainGrid_GridCellValidation;
            // Record filtering is turned off and the filter header collapsed, so no filter row
            // appears above the table.
            this.MainGrid.AllowRecordFiltering = false;
            this.MainGrid.FilterHeaderVisibility = System.Windows.Visibility.Collapsed;
            this.MainGrid.DefaultContextMenuOpening += MainGrid_DefaultContextMenuOpening;

            this.CommandBindings.Add(new CommandBinding(ApplicationCommands.Delete, ExecuteDeleteCommand, CanExecuteDeleteCommand));
        }

        private void MainGrid_GridCellValidation(object sender, GridControls.CellValueValidateEventArgs e)
        {
            // Only editable cells must hold a value: a read-only cell with null passes, while an
            // editable cell cleared to null sets Result to false and fails validation.
            if (!e.Cell.IsReadOnly && e.Cell.Value == null)
            {
                e.Result = false;
            }
        }

        /// <summary>
        /// Add base command operation.
        /// </summary>
        public void InitializeCommand()
        {
            this.CommandBindings.Add(new CommandBinding(ApplicationCommands.Delete, ExecuteDeleteCommand, CanExecuteDeleteCommand));
        }

        #region Command function

        /// <summary>
        /// Execute delete command.
        /// </summary>
        private void ExecuteDeleteCommand(object sender, ExecutedRoutedEventArgs e)
        {
        }

        /// <summary>
        /// Indicate whether the delete command can be execute.
        /// </summary>
        private void CanExecuteDeleteCommand(object sender, CanExecuteRoutedEventArgs e)
        {
            // Delete is reported as available whatever the selection or cell state.
            e.CanExecute = true;
        }

        #endregion

        void MainGrid_CellControlEditModeChanged(object sender, GridControls.EventArgs.GridControlCellEventArgs e)
        {
        }

        private void MainGrid_DefaultContextMenuOpening(object sender, GridControls.EventArgs.DefaultContextMenuEventArgs e)
        {
        }

        public override void OnViewModelChanged(IValvariaViewModel oldValue, IValvariaViewModel newValue)
        {
            // A null view model returns at once, leaving the existing binding and group list in
            // place.
            if (newValue is null)
            {
                return;
            }

            GuidePointTableViewModel gpTableViewModel = newValue as GuidePointTableViewModel;
            // BuildData runs before the binding is set, so the Table property is filled when the
            // grid first reads it.
            gpTableViewModel.BuildData();
            MainGrid.SetBinding(GridControl.DataSourceProperty, new System.Windows.Data.Binding { Path = new PropertyPath("Table"), Source = gpTableViewModel });

            VALVARIAUnitControl unitControl = this.GetCompositeControl("UnitControl") as VALVARIAUnitControl;
            if (unitControl != null)
            {
                // The unit control gets the view model's property groups; a missing or differently
                // typed composite control is skipped.
                unitControl.GroupList = gpTableViewModel.GetPropertyGroup();
            }
        }

        //---------------------------------------------------------------------
        //show/hide cell control by event
        //---------------------------------------------------------------------
        public override void MainGrid_RequestAdorningEditor(object sender, RequestAdorningEditorRoutedEventArgs e)
        {
            GridControl grid = sender as GridControl;

            if (grid == null)
            {
                return;
            }

            var gridCurrentCell = grid.CurrentCell; ;

            // Without a current row or its data there is no cell to adorn, so no editor is
            // offered.
            if (gridCurrentCell.Row is null || gridCurrentCell.Data is null)
            {
                return;
            }

            var cell = gridCurrentCell.Data.HostControl;
            // The unit editor is only offered for a cell already in edit mode.
            if (cell is null ||
                !cell.IsInEditMode)
            {
                return;
            }

            // Temperature column: the tag carries the plot's global temperature unit with the
            // fixed group "Required" and property "Temperature".
            if (IsTemperatureCell(cell))
            {
                var control = this.GetCompositeControl("UnitControl");
                control.InitializeControl(null); //the control has better not use these code
                GuidePointTableViewModel gpTableViewModel = this.ViewModel as GuidePointTableViewModel;
                var tag = new VALVARIADataTag()
                {
                    DataType = VALVARIADataColumnType.DataValue,

                    PropertyParameter = new VALVARIAPropertyParameter()
                    {
                        UnitValue = gpTableViewModel.PlotViewModel.GlobeTemperatureUnit.Name,
                        Group = "Required",
                        PropertyName = "Temperature",
                    },
                    UnitTable = gpTableViewModel.UnitTable,
                };

                
                var unitControl = control as VALVARIAUnitControl;
                unitControl.DataHandler = new VALVARIAGuidePointUnitHandler();

                // The control is first reset with a null tag, then given the target cell, then
                // initialized with the new tag, in that order.
                control.AdorningCell = cell;
                control.InitializeControl(tag);
                if (unitControl != null && unitControl.CanShow())
                {
                    e.AdorningEditor = unitControl;
                }
                else
                {
                    // When the control cannot show, no editor is returned and its cell reference
                    // is cleared, so a later hide does not end editing on this cell.
                    e.AdorningEditor = null;
                    unitControl.AdorningCell = null;
                }
            }
            else if (IsValueCell(cell))
            {
                var control = this.GetCompositeControl("UnitControl");
                control.InitializeControl(null); //the control has better not use these code
                GuidePointTableViewModel gpTableViewModel = this.ViewModel as GuidePointTableViewModel;
                var tag = new VALVARIADataTag()
                {
                    DataType = VALVARIADataColumnType.PropertyValue,

                    PropertyParameter = new VALVARIAPropertyParameter()
                    {
                        UnitValue = gpTableViewModel.PlotViewModel.PropertyUnit == null ? null : gpTableViewModel.PlotViewModel.PropertyUnit.Name,
                        Group = gpTableViewModel.PlotViewModel.GetSelectedProperty(0, 0).Group,
                        PropertyName = gpTableViewModel.PlotViewModel.GetSelectedProperty(0, 0).Property,
                    },
                    UnitTable = gpTableViewModel.UnitTable,
                };

                var unitControl = control as VALVARIAUnitControl;
                unitControl.DataHandler = new VALVARIAGuidePointUnitHandler();
                control.AdorningCell = cell;
                control.InitializeControl(tag);
                if (unitControl != null && unitControl.CanShow())
                {
                    e.AdorningEditor = unitControl;
                }
                else
                {
                    e.AdorningEditor = null;
                    unitControl.AdorningCell = null;
                }
            }
        }

        public bool IsTemperatureCell(GridControlCell cell)
        {
            // Decided by the displayed column position, so reordering the columns changes which
            // cell gets the temperature editor.
            if (cell.Column.DisplayIndex == 3)
            {
                return true;
            }

            return false;
        }

        public bool IsValueCell(GridControlCell cell)
        {

            // Display index 4 marks the value column; like the temperature check, it depends on
            // the visible column order.
            if (cell.Column.DisplayIndex == 4)
            {
                return true;
            }

            return false;
        }

        public override void CompositeControl_HideControl(object sender, VALVARIAHideControlEventArgs e)
        {
            if (e.AdorningCell != null)
            {
                // The event's isCommitChange flag decides whether the cell's edit is committed or
                // discarded when the unit editor hides.
                e.AdorningCell.EndEditModeIfPossible(e.isCommitChange);
            }
        }

    }
}
