/*
 * Grid editor for user-defined cuts, whose rows come from the Table of an VALVARIADefineCutVM.
 * When the view model changes, it binds the grid to that table and gives tagged columns a
 * property-and-unit header. When a cell leaves edit mode or is cleared with Delete, the row's cut
 * is validated through the view model and per-cell warning tooltips are set. Each edit or delete
 * ends by saving the grid layout, refreshing the data and reloading the layout. Most methods cast
 * ViewModel to VALVARIADefineCutVM, so they assume it is of that type.
 */
namespace BelneLia.TorroRex.PlotScreen
{
    using BelneLia.TorroRex.GridControls;
    using BelneLia.TorroRex.GridControls.Bindings;
    using BelneLia.TorroRex.GridControls.EventArgs;
    using BelneLia.TorroRex.Infrastructure;
    using BelneLia.TorroRex.UI.Infrastructure;
    using BelneLia.TorroRex.Utility;
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Input;

    public class VALVARIADefineCutGridControl : VALVARIACompositeEditorControl
    {
        #region Data Member

        /// <summary>
        /// UnitTable
        /// </summary>
        private IValvariaUnitTable _UnitTable;
        #endregion
        #region Property

        /// <summary>
        /// UnitTable
        /// </summary>
        /// <value>
        /// The unit table.
        /// </value>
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
            BindingOperations.ClearAllBindings(this.MainGrid);
        }
        #endregion

        #region Constructor
        /// <summary>
        /// The grid allows single selection only, with no sorting, filtering, column reordering,
        /// column freezing, column chooser or select-all. Rows and columns therefore stay in the
        /// order the view model supplies.
        /// </summary>
        public VALVARIADefineCutGridControl()
            : base()
        {
            // 添加编辑状态改变事件Handler
            this.MainGrid.CellControlEditModeChanged += MainGrid_CellControlEditModeChanged;

            this.MainGrid.SelectionChanged += new RoutedEventHandler(mainGrid_SelectionChanged);
            this.MainGrid.IsVerticalScrollDeferred = false;
            this.MainGrid.IsHorizontalScrollDeferred = true;
            this.MainGrid.FilterHeaderVisibility = System.Windows.Visibility.Hidden;
            this.MainGrid.AllowColumnChooser = false;
            this.MainGrid.AllowColumnReorder = false;
            this.MainGrid.AllowColumnFreeze = false;
            this.MainGrid.AllowDrop = false;
            this.MainGrid.AllowRecordFiltering = false;
            this.MainGrid.SelectionMode = System.Windows.Controls.DataGridSelectionMode.Single;
            this.MainGrid.AllowRecordFiltering = false;
            this.MainGrid.AllowSelectColumn = false;
            this.MainGrid.AllowSelectAll = false;
            this.MainGrid.SortingMode = GridControls.SortingMode.None;

            // Delete is bound on this control, so the command runs whenever focus is inside it,
            // and CanExecuteDeleteCommand always allows it.
            this.CommandBindings.Add(new CommandBinding(ApplicationCommands.Delete, new ExecutedRoutedEventHandler(ExecuteDeleteCommand), new CanExecuteRoutedEventHandler (CanExecuteDeleteCommand)));
            this.MainGrid.GridCellValidation += new EventHandler<CellValueValidateEventArgs>(MainGrid_GridCellValidation);
        }

        void MainGrid_GridCellValidation(object sender, CellValueValidateEventArgs e)
        {
        }
        #endregion

        #region Command

        public override void Closing()
        {
            this.CommandBindings.Remove(new CommandBinding(ApplicationCommands.Delete, new ExecutedRoutedEventHandler(ExecuteDeleteCommand), new CanExecuteRoutedEventHandler(CanExecuteDeleteCommand)));
        }
        /// <summary>
        /// Validates the whole cut of the cell's row and maps the view model's messages onto the
        /// row by index. Message i goes to cell i; a blank or whitespace message clears that cell's
        /// tooltip.
        /// </summary>
        private void GridCellValidation(GridControls.IDataCell cell)
        {
            // Assumes the cell sits in a BindingDataRow whose item is an VALVARIADataRecord tagged
            // with a PlotCut; any other shape throws here.
            PlotCut Cut = ((cell.Row as BindingDataRow).DataItem as VALVARIADataRecord).Tag as PlotCut;
            List<string> validateResult=new List<string>();
           if(!(ViewModel as VALVARIADefineCutVM).ValidateInputValue(Cut, out validateResult))
                {
                for (int i = 0; i < validateResult.Count; i++)
                {
                    if (string.IsNullOrEmpty(validateResult[i])||string.IsNullOrWhiteSpace(validateResult[i]))
                    {
                        cell.Row[i].BottomRightWarningTooltip = null;
                    }
                    else
                    {
                        cell.Row[i].BottomRightWarningTooltip = validateResult[i];
                    }
              }
            }
            else
            {
                (ViewModel as VALVARIADefineCutVM).ValidateTable();
                // On success the table-wide check runs and the warnings of the first four cells
                // are cleared, so the row must have at least four cells.
                for (int i = 0; i < 4; i++)
                {
                    cell.Row[i].BottomRightWarningTooltip = null;
                }
            }
        }
        private void ExecuteDeleteCommand(object sender, ExecutedRoutedEventArgs e)
        {
            // Each selected cell that has data is emptied and then validated, so its warnings
            // reflect the cleared value at once.
            foreach (DataCellInfo item in MainGrid.SelectedCells)
            {
                if (item.Data != null)
                {
                    item.Data.Value = "";

                    GridCellValidation(item.Data);

                }
            }

            //refresh               

            String strSetting = MainGrid.SaveLayoutSettings(true);

            // The layout saved just before the refresh is loaded again after it, so the grid keeps
            // the layout it had before the refresh.
            MainGrid.RefreshData();
            MainGrid.LoadLayoutSettings(strSetting);
            this.MainGrid.UpdateLayout();
        }

        private void CanExecuteDeleteCommand(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }
        #endregion

        #region Method (override)

        /// <summary>
        /// Gives the composite unit control the view model's property groups. If nothing named
        /// "UnitControl" is found, or it is of another type, nothing changes.
        /// </summary>
        public void InitCompositeControl(VALVARIADefineCutVM vm)
        {
            BelneLia.TorroRex.Utility.VALVARIAUnitControl UnitControl = GetCompositeControl("UnitControl") as BelneLia.TorroRex.Utility.VALVARIAUnitControl;
            if (UnitControl != null)
            {
                UnitControl.GroupList = vm.PropertyGroups;
            }
        }
        public override void OnViewModelChanged(BelneLia.TorroRex.UI.Infrastructure.IValvariaViewModel oldValue, BelneLia.TorroRex.UI.Infrastructure.IValvariaViewModel newValue)
        {
            VALVARIADefineCutVM viewmodel = newValue as VALVARIADefineCutVM;
            // Assumes the new view model is an VALVARIADefineCutVM; any other type or null fails on
            // this line.
            this.UnitTable = viewmodel.UnitTable;
            // The grid's DataSource is bound by path to the view model's Table. Column headers are
            // set only after this, so they apply to the table the grid now shows.
            MainGrid.SetBinding(BelneLia.TorroRex.GridControls.GridControl.DataSourceProperty, new Binding { Path = new PropertyPath("Table"), Source = viewmodel });
            
            setColumnsTemplate();
        }

        private void mainGrid_SelectionChanged(object sender, RoutedEventArgs args)
        {
            this.MainGrid.UpdateLayout();
        }

        public override void MainGrid_RequestAdorningEditor(object sender, RequestAdorningEditorRoutedEventArgs e)
        {
        }
        #endregion

        #region Method (public)

        /// <summary>
        /// Occurs when a command is raised indicating the adorning editor control should be hidden.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event args.</param>
        public override void CompositeControl_HideControl(object sender, VALVARIAHideControlEventArgs e)
        {
            // Ends editing of the adorned cell, committing or discarding the change according to
            // isCommitChange. Without an adorning cell nothing happens.
            if (e.AdorningCell != null)
            {
                e.AdorningCell.EndEditModeIfPossible(e.isCommitChange);
            }
        }

        private void MainGrid_CellControlEditModeChanged(object sender, GridControlCellEventArgs e)
        {
            // Entering edit mode turns off both OK and Default. Leaving it turns Default back on
            // only, so this handler never re-enables OK.
            if (e.GridControlCell.IsInEditMode)
            {
                (ViewModel as VALVARIADefineCutVM).EnableOK = false;
                (ViewModel as VALVARIADefineCutVM).EnableDefault = false;
                return;
            }
            else
            {
                (ViewModel as VALVARIADefineCutVM).EnableDefault = true;
            }


            // Validation runs only after an edit ends, and only when the control has a cell.
            if (e.GridControlCell.Cell != null)
                GridCellValidation(e.GridControlCell.Cell);

            String strSetting = MainGrid.SaveLayoutSettings(true);

            MainGrid.RefreshData();
            MainGrid.LoadLayoutSettings(strSetting);
            this.MainGrid.UpdateLayout();
        }

        /// <summary>
        /// Returns without change when there is no view model, table or column list. FindResource
        /// throws if the header template cannot be found from this control.
        /// </summary>
        private void setColumnsTemplate()
        {
            if (ViewModel == null
                || (ViewModel as VALVARIADefineCutVM).Table == null
                || (ViewModel as VALVARIADefineCutVM).Table.Columns == null)
            {
                return;
            }
            foreach (DataColumn col in (ViewModel as VALVARIADefineCutVM).Table.Columns)
            {
                // Only columns tagged with VALVARIADataTag get the header with the property and unit
                // selector.
                if (col.Tag is VALVARIADataTag)
                {
                    col.HeaderContentTemplate = this.FindResource("PropertyAndUnitSelectorColumnHeaderTemplate") as DataTemplate;
                }
            }
        }

        /// <summary>
        /// Sets the view model's cut unit to UnitName, then refreshes the grid while keeping its
        /// layout.
        /// </summary>
        public override void UpdatePropertyData(string PropName, string UnitName)
        {
            (ViewModel as VALVARIADefineCutVM).CutUnit.Unit=UnitName;
            String strSetting = MainGrid.SaveLayoutSettings(true);
           
            MainGrid.RefreshData();
            MainGrid.LoadLayoutSettings(strSetting);
        }
        //brief restore function
        public void RestoreDefaultData()
        {
            (ViewModel as VALVARIADefineCutVM).RestoreDefaultData();
            // Runs again after the restore so that the columns of the restored table get the
            // header template.
            setColumnsTemplate();
        }
        #endregion
    }
}
