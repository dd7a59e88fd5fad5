// Stand-in for the host's grid control over a WPF DataGrid: GridControl, GridControlCell, DataRowHeaderControl, AdorningEditorManager.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.Windows.Threading;
using BelneLia.TorroRex.GridControls.EventArgs;

namespace BelneLia.TorroRex.GridControls
{
    public class GridControl : ContentControl
    {
        public static readonly DependencyProperty DataSourceProperty =
            DependencyProperty.Register("DataSource", typeof(DataTable), typeof(GridControl), new PropertyMetadata(null, OnDataSourceChanged));

        private static DataTemplate _defaultHeaderTemplate;

        private readonly DataGrid _dataGrid;
        private bool _showLastRowAsNewlyAdded;

        public GridControl()
        {
            _dataGrid = new DataGrid
            {
                AutoGenerateColumns = false,
                IsReadOnly = true,
                CanUserAddRows = false,
                CanUserDeleteRows = false,
                SelectionUnit = DataGridSelectionUnit.CellOrRowHeader,
                ContextMenu = new ContextMenu(),
            };
            _dataGrid.LoadingRow += DataGrid_LoadingRow;
            _dataGrid.SelectedCellsChanged += DataGrid_SelectedCellsChanged;
            _dataGrid.ContextMenuOpening += DataGrid_ContextMenuOpening;
            _dataGrid.ColumnDisplayIndexChanged += DataGrid_ColumnDisplayIndexChanged;
            _dataGrid.PreviewKeyDown += DataGrid_PreviewKeyDown;
            Content = _dataGrid;
        }

        public event EventHandler<GridControlCellEventArgs> CellControlEditModeChanged;

        public event EventHandler<DefaultContextMenuEventArgs> DefaultContextMenuOpening;

        public event RoutedEventHandler SelectionChanged;

        public event EventHandler<CellValueValidateEventArgs> GridCellValidation;

        public event EventHandler<DataSourceChangedEventArgs> DataSourceChanged;

        public event EventHandler<RequestAdorningEditorRoutedEventArgs> RequestAdorningEditor;

        public DataTable DataSource
        {
            get { return (DataTable)GetValue(DataSourceProperty); }
            set { SetValue(DataSourceProperty, value); }
        }

        public bool IsVerticalScrollDeferred
        {
            get { return ScrollViewer.GetIsDeferredScrollingEnabled(_dataGrid); }
            set { ScrollViewer.SetIsDeferredScrollingEnabled(_dataGrid, value); }
        }

        public bool IsHorizontalScrollDeferred { get; set; }

        public Visibility FilterHeaderVisibility { get; set; }

        public bool AllowColumnChooser { get; set; }

        public bool AllowColumnReorder
        {
            get { return _dataGrid.CanUserReorderColumns; }
            set { _dataGrid.CanUserReorderColumns = value; }
        }

        public bool AllowColumnFreeze { get; set; }

        public bool AllowRecordFiltering { get; set; }

        public DataGridSelectionMode SelectionMode
        {
            get { return _dataGrid.SelectionMode; }
            set { _dataGrid.SelectionMode = value; }
        }

        public bool AllowSelectColumn { get; set; }

        public bool AllowSelectAll { get; set; }

        public SortingMode SortingMode
        {
            get { return _dataGrid.CanUserSortColumns ? SortingMode.Generic : SortingMode.None; }
            set { _dataGrid.CanUserSortColumns = value != SortingMode.None; }
        }

        public bool ShowLastRowAsNewlyAdded
        {
            get
            {
                return _showLastRowAsNewlyAdded;
            }
            set
            {
                _showLastRowAsNewlyAdded = value;
                MarkNewlyAddedRow();
            }
        }

        public DataGridHeadersVisibility HeadersVisibility
        {
            get { return _dataGrid.HeadersVisibility; }
            set { _dataGrid.HeadersVisibility = value; }
        }

        public IEnumerable<DataRow> BoundRows
        {
            get { return DataSource == null ? Enumerable.Empty<DataRow>() : DataSource.Rows.ToList(); }
        }

        public IEnumerable<DataCellInfo> SelectedCells
        {
            get { return _dataGrid.SelectedCells.Select(ToCellInfo).Where(c => c.Row != null).ToList(); }
        }

        public IEnumerable<DataRow> SelectedRows
        {
            get
            {
                var full = new HashSet<DataRow>(_dataGrid.SelectedCells
                    .GroupBy(c => c.Item)
                    .Where(g => g.Count() >= _dataGrid.Columns.Count)
                    .Select(g => g.Key)
                    .OfType<DataRow>());
                return BoundRows.Where(full.Contains).ToList();
            }
        }

        public IEnumerable<DataColumn> SelectedColumns
        {
            get
            {
                var result = new List<DataColumn>();
                int rowCount = BoundRows.Count();
                if (!AllowSelectColumn || DataSource == null || rowCount == 0)
                {
                    return result;
                }

                for (int i = 0; i < _dataGrid.Columns.Count && i < DataSource.Columns.Count; i++)
                {
                    DataGridColumn gridColumn = _dataGrid.Columns[i];
                    if (_dataGrid.SelectedCells.Count(c => c.Column == gridColumn) >= rowCount)
                    {
                        result.Add(DataSource.Columns[i]);
                    }
                }

                return result;
            }
        }

        public DataCellInfo CurrentCell
        {
            get { return ToCellInfo(_dataGrid.CurrentCell); }
        }

        public void SyncColumnsFilterVisibility()
        {
        }

        public string SaveLayoutSettings(bool includeWidths)
        {
            return string.Join(";", _dataGrid.Columns.Select(c => includeWidths
                ? c.DisplayIndex.ToString(CultureInfo.InvariantCulture) + "," + c.ActualWidth.ToString(CultureInfo.InvariantCulture)
                : c.DisplayIndex.ToString(CultureInfo.InvariantCulture)));
        }

        public void LoadLayoutSettings(string settings)
        {
            if (string.IsNullOrEmpty(settings))
            {
                return;
            }

            string[] parts = settings.Split(';');
            if (parts.Length != _dataGrid.Columns.Count)
            {
                return;
            }

            for (int i = 0; i < parts.Length; i++)
            {
                string[] values = parts[i].Split(',');
                int displayIndex;
                if (int.TryParse(values[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out displayIndex)
                    && displayIndex >= 0 && displayIndex < parts.Length)
                {
                    _dataGrid.Columns[i].DisplayIndex = displayIndex;
                }

                double width;
                if (values.Length > 1 && double.TryParse(values[1], NumberStyles.Float, CultureInfo.InvariantCulture, out width) && width > 0)
                {
                    _dataGrid.Columns[i].Width = new DataGridLength(width);
                }
            }
        }

        public void RefreshData()
        {
            MarkNewlyAddedRow();
            foreach (DataRow row in BoundRows)
            {
                foreach (DataCell cell in row.Cells)
                {
                    cell.RaisePropertyChanged("Value");
                }
            }
        }

        public void ScrollIntoView(DataRow row)
        {
            _dataGrid.ScrollIntoView(row);
        }

        internal static T FindAncestor<T>(DependencyObject element) where T : DependencyObject
        {
            while (element != null && !(element is T))
            {
                element = element is Visual || element is Visual3D
                    ? VisualTreeHelper.GetParent(element)
                    : LogicalTreeHelper.GetParent(element);
            }

            return element as T;
        }

        internal void OnCellEditModeChanged(GridControlCell cell)
        {
            if (cell.IsInEditMode)
            {
                MakeCurrent(cell);
            }

            if (CellControlEditModeChanged != null)
            {
                CellControlEditModeChanged(this, new GridControlCellEventArgs(cell));
            }

            if (cell.IsInEditMode && cell.Cell != null && RequestAdorningEditor != null)
            {
                RequestAdorningEditor(this, new RequestAdorningEditorRoutedEventArgs(cell.Cell));
            }
        }

        internal bool ValidateCell(IDataCell cell, object value)
        {
            var args = new CellValueValidateEventArgs(cell, value);
            if (GridCellValidation != null)
            {
                GridCellValidation(this, args);
            }

            return args.Result;
        }

        protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnGotKeyboardFocus(e);
            if (e.NewFocus == this)
            {
                _dataGrid.Focus();
            }
        }

        private static void OnDataSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var grid = (GridControl)d;
            var oldTable = e.OldValue as DataTable;
            if (oldTable != null)
            {
                oldTable.Rows.CollectionChanged -= grid.Rows_CollectionChanged;
            }

            var newTable = e.NewValue as DataTable;
            if (newTable != null)
            {
                newTable.Rows.CollectionChanged += grid.Rows_CollectionChanged;
            }

            grid.BuildColumns();
            grid._dataGrid.ItemsSource = newTable == null ? null : newTable.Rows;
            grid.MarkNewlyAddedRow();
            if (grid.DataSourceChanged != null)
            {
                grid.DataSourceChanged(grid, new DataSourceChangedEventArgs());
            }
        }

        private static DataTemplate DefaultHeaderTemplate
        {
            get
            {
                if (_defaultHeaderTemplate == null)
                {
                    var text = new FrameworkElementFactory(typeof(TextBlock));
                    text.SetBinding(TextBlock.TextProperty, new Binding("Header"));
                    _defaultHeaderTemplate = new DataTemplate { VisualTree = text };
                    _defaultHeaderTemplate.Seal();
                }

                return _defaultHeaderTemplate;
            }
        }

        private void BuildColumns()
        {
            _dataGrid.Columns.Clear();
            if (DataSource == null)
            {
                return;
            }

            for (int i = 0; i < DataSource.Columns.Count; i++)
            {
                DataColumn column = DataSource.Columns[i];
                column.DisplayIndex = i;
                var cellFactory = new FrameworkElementFactory(typeof(GridControlCell));
                cellFactory.SetValue(GridControlCell.ColumnProperty, column);
                var gridColumn = new DataGridTemplateColumn
                {
                    Header = column,
                    CellTemplate = new DataTemplate { VisualTree = cellFactory },
                    Width = column.Width > 0 ? new DataGridLength(column.Width) : DataGridLength.Auto,
                    CanUserSort = column.CanSorting,
                };
                BindingOperations.SetBinding(gridColumn, DataGridColumn.HeaderTemplateProperty,
                    new Binding("HeaderContentTemplate") { Source = column, TargetNullValue = DefaultHeaderTemplate });
                _dataGrid.Columns.Add(gridColumn);
            }
        }

        private void MarkNewlyAddedRow()
        {
            if (DataSource == null)
            {
                return;
            }

            ObservableCollection<DataRow> rows = DataSource.Rows;
            for (int i = 0; i < rows.Count; i++)
            {
                rows[i].IsNewlyAdded = _showLastRowAsNewlyAdded && i == rows.Count - 1;
                var gridRow = _dataGrid.ItemContainerGenerator.ContainerFromItem(rows[i]) as DataGridRow;
                var header = gridRow == null ? null : gridRow.Header as DataRowHeaderControl;
                if (header != null)
                {
                    header.InvalidateVisual();
                }
            }
        }

        private void MakeCurrent(GridControlCell cell)
        {
            DataRow row = cell.Cell.Row;
            int index = DataSource == null ? -1 : DataSource.Columns.IndexOf(cell.Column);
            if (index >= 0 && index < _dataGrid.Columns.Count)
            {
                _dataGrid.CurrentCell = new DataGridCellInfo(row, _dataGrid.Columns[index]);
            }
        }

        private DataCellInfo ToCellInfo(DataGridCellInfo info)
        {
            var row = info.Item as DataRow;
            int index = info.Column == null ? -1 : _dataGrid.Columns.IndexOf(info.Column);
            IDataCell data = row != null && index >= 0 && index < row.ColumnCount ? row[index] : null;
            return new DataCellInfo(row, data);
        }

        private void SelectRow(DataRow row)
        {
            _dataGrid.SelectedCells.Clear();
            foreach (DataGridColumn column in _dataGrid.Columns)
            {
                _dataGrid.SelectedCells.Add(new DataGridCellInfo(row, column));
            }
        }

        private void Rows_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            MarkNewlyAddedRow();
        }

        private void DataGrid_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            e.Row.Header = new DataRowHeaderControl { DataContext = e.Row.Item };
        }

        private void DataGrid_SelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e)
        {
            if (SelectionChanged != null)
            {
                SelectionChanged(this, new RoutedEventArgs());
            }
        }

        private void DataGrid_ColumnDisplayIndexChanged(object sender, DataGridColumnEventArgs e)
        {
            var column = e.Column.Header as DataColumn;
            if (column != null)
            {
                column.DisplayIndex = e.Column.DisplayIndex;
            }
        }

        private void DataGrid_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            var source = e.OriginalSource as DependencyObject;
            var gridRow = FindAncestor<DataGridRow>(source);
            bool fromRowHeader = FindAncestor<DataGridRowHeader>(source) != null;
            var row = gridRow == null ? null : gridRow.Item as DataRow;
            if (row != null && _dataGrid.Columns.Count > 0)
            {
                _dataGrid.CurrentCell = new DataGridCellInfo(row, _dataGrid.Columns[0]);
                if (fromRowHeader && !SelectedRows.Contains(row))
                {
                    SelectRow(row);
                }
            }

            var menu = new ContextMenu();
            if (DefaultContextMenuOpening != null)
            {
                DefaultContextMenuOpening(this, new DefaultContextMenuEventArgs(this, fromRowHeader, menu));
            }

            if (menu.Items.Count == 0)
            {
                e.Handled = true;
            }
            else
            {
                _dataGrid.ContextMenu = menu;
            }
        }

        private void DataGrid_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.OriginalSource is TextBox)
            {
                return;
            }

            if (e.Key == Key.Delete)
            {
                ApplicationCommands.Delete.Execute(null, this);
                e.Handled = true;
            }
            else if (e.Key == Key.F2)
            {
                DataCellInfo current = CurrentCell;
                if (current.Data != null && current.Data.HostControl != null)
                {
                    e.Handled = current.Data.HostControl.BeginEditModeIfPossible(true);
                }
            }
        }
    }

    public class GridControlCell : ContentControl
    {
        internal static readonly DependencyProperty ColumnProperty =
            DependencyProperty.Register("Column", typeof(DataColumn), typeof(GridControlCell), new PropertyMetadata(null, OnColumnChanged));

        private static readonly Brush WarningBrush = Brushes.MistyRose;

        private DataCell _cell;
        private TextBox _editor;
        private CheckBox _checkBox;
        private TextBlock _textBlock;
        private Border _border;
        private bool _updating;

        public GridControlCell()
        {
            DataContextChanged += (s, e) => AttachCell();
            Loaded += (s, e) => AttachCell();
            Unloaded += (s, e) => ReleaseHost();
            MouseDoubleClick += (s, e) => BeginEditModeIfPossible(true);
        }

        public DataColumn Column
        {
            get { return (DataColumn)GetValue(ColumnProperty); }
        }

        public IDataCell Cell
        {
            get { return _cell; }
        }

        public bool IsInEditMode { get; private set; }

        public string CellValue
        {
            get { return _cell == null || _cell.Value == null ? null : _cell.Value.ToString(); }
        }

        public bool BeginEditModeIfPossible(bool selectAll)
        {
            if (IsInEditMode)
            {
                return true;
            }

            if (_cell == null || _cell.IsReadOnly || IsBooleanColumn)
            {
                return false;
            }

            _editor = new TextBox
            {
                Text = CellValue ?? string.Empty,
                HorizontalContentAlignment = Column.CellContentHorizontalAlignment,
            };
            _editor.KeyDown += Editor_KeyDown;
            _editor.LostKeyboardFocus += Editor_LostKeyboardFocus;
            IsInEditMode = true;
            ShowContent();

            TextBox editor = _editor;
            Dispatcher.BeginInvoke(new Action(() =>
            {
                editor.Focus();
                if (selectAll)
                {
                    editor.SelectAll();
                }
                else
                {
                    editor.CaretIndex = editor.Text.Length;
                }
            }), DispatcherPriority.Input);

            GridControl grid = GridControl.FindAncestor<GridControl>(this);
            if (grid != null)
            {
                grid.OnCellEditModeChanged(this);
            }

            return true;
        }

        public void EndEditModeIfPossible(bool commitChange)
        {
            if (!IsInEditMode)
            {
                return;
            }

            string text = _editor.Text;
            _editor.KeyDown -= Editor_KeyDown;
            _editor.LostKeyboardFocus -= Editor_LostKeyboardFocus;
            _editor = null;
            IsInEditMode = false;

            GridControl grid = GridControl.FindAncestor<GridControl>(this);
            if (commitChange && _cell != null && (grid == null || grid.ValidateCell(_cell, text)))
            {
                _cell.Value = text;
            }

            ShowContent();
            if (AdorningEditorManager.IsShownFor(this))
            {
                AdorningEditorManager.HideEditor();
            }

            if (grid != null)
            {
                grid.OnCellEditModeChanged(this);
            }
        }

        private bool IsBooleanColumn
        {
            get { return Column != null && Column.DefaultDataType == typeof(bool); }
        }

        private static void OnColumnChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((GridControlCell)d).AttachCell();
        }

        private void AttachCell()
        {
            var row = DataContext as DataRow;
            DataCell newCell = row != null && Column != null ? row[Column] as DataCell : null;
            if (newCell == _cell)
            {
                if (_cell != null)
                {
                    _cell.HostControl = this;
                }

                return;
            }

            if (IsInEditMode)
            {
                _editor = null;
                IsInEditMode = false;
            }

            ReleaseHost();
            if (_cell != null)
            {
                _cell.PropertyChanged -= Cell_PropertyChanged;
            }

            _cell = newCell;
            if (_cell != null)
            {
                _cell.PropertyChanged += Cell_PropertyChanged;
                _cell.HostControl = this;
            }

            ShowContent();
        }

        private void ReleaseHost()
        {
            if (_cell != null && _cell.HostControl == this)
            {
                _cell.HostControl = null;
            }
        }

        private void Cell_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (IsInEditMode)
            {
                if (e.PropertyName == "Value")
                {
                    _editor.Text = CellValue ?? string.Empty;
                }

                return;
            }

            ShowContent();
        }

        private void ShowContent()
        {
            if (_cell == null)
            {
                Content = null;
                return;
            }

            UIElement child;
            if (IsInEditMode)
            {
                child = _editor;
            }
            else if (IsBooleanColumn)
            {
                if (_checkBox == null)
                {
                    _checkBox = new CheckBox { HorizontalAlignment = HorizontalAlignment.Center };
                    _checkBox.Checked += CheckBox_Changed;
                    _checkBox.Unchecked += CheckBox_Changed;
                }

                _updating = true;
                _checkBox.IsChecked = _cell.Value is bool && (bool)_cell.Value;
                _checkBox.IsEnabled = !_cell.IsReadOnly;
                _updating = false;
                child = _checkBox;
            }
            else
            {
                if (_textBlock == null)
                {
                    _textBlock = new TextBlock { TextTrimming = TextTrimming.CharacterEllipsis };
                }

                _textBlock.Text = CellValue ?? string.Empty;
                _textBlock.HorizontalAlignment = Column.CellContentHorizontalAlignment;
                child = _textBlock;
            }

            if (_border == null)
            {
                _border = new Border();
            }

            if (_border.Child != child)
            {
                _border.Child = child;
            }

            _border.Background = _cell.BottomRightWarningTooltip != null ? WarningBrush : Brushes.Transparent;
            Content = _border;
            ToolTip = _cell.BottomRightWarningTooltip;
        }

        private void CheckBox_Changed(object sender, RoutedEventArgs e)
        {
            if (!_updating && _cell != null)
            {
                _cell.Value = _checkBox.IsChecked == true;
            }
        }

        private void Editor_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                EndEditModeIfPossible(true);
                e.Handled = true;
            }
            else if (e.Key == Key.Escape)
            {
                EndEditModeIfPossible(false);
                e.Handled = true;
            }
        }

        private void Editor_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (!AdorningEditorManager.IsShownFor(this))
            {
                EndEditModeIfPossible(true);
            }
        }
    }

    public class DataRowHeaderControl : FrameworkElement
    {
        public DataRowHeaderControl()
        {
            DataContextChanged += (s, e) => InvalidateVisual();
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            return new Size(16, 16);
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            drawingContext.DrawRectangle(Brushes.Transparent, null, new Rect(RenderSize));
            var row = DataContext as DataRow;
            if (row != null && row.IsNewlyAdded)
            {
                var marker = new FormattedText("*", CultureInfo.CurrentUICulture, FlowDirection.LeftToRight,
                    new Typeface("Segoe UI"), 12, Brushes.Black, VisualTreeHelper.GetDpi(this).PixelsPerDip);
                drawingContext.DrawText(marker, new Point(4, 0));
            }
        }
    }

    public static class AdorningEditorManager
    {
        private static Popup _popup;

        public static void HideEditor()
        {
            if (_popup != null)
            {
                _popup.IsOpen = false;
            }
        }

        internal static bool IsShownFor(UIElement target)
        {
            return _popup != null && _popup.PlacementTarget == target;
        }

        internal static void ShowEditor(Control editor, UIElement target, Action hidden)
        {
            HideEditor();
            var popup = new Popup
            {
                Child = editor,
                PlacementTarget = target,
                Placement = PlacementMode.Bottom,
                StaysOpen = false,
            };
            popup.Closed += (s, e) =>
            {
                popup.Child = null;
                if (_popup == popup)
                {
                    _popup = null;
                }

                hidden();
            };
            _popup = popup;
            popup.IsOpen = true;
        }
    }
}
