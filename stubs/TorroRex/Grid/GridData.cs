// Stand-in for the host's grid data model: DataTable, DataColumn, DataRow, IDataCell, DataCellInfo, SortingMode and the cell event args.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace BelneLia.TorroRex.GridControls
{
    public enum SortingMode
    {
        None,
        Generic,
    }

    public interface IDataCell
    {
        object Value { get; set; }

        DataRow Row { get; }

        object BottomRightWarningTooltip { get; set; }

        bool IsReadOnly { get; }

        GridControlCell HostControl { get; }

        object Tag { get; }
    }

    public class DataColumn : INotifyPropertyChanged
    {
        private DataTemplate _headerContentTemplate;

        public event PropertyChangedEventHandler PropertyChanged;

        public object Header { get; set; }

        public object Tag { get; set; }

        public Type DefaultDataType { get; set; }

        public double Width { get; set; }

        public bool CanSorting { get; set; }

        public bool IsReadOnly { get; set; }

        public HorizontalAlignment CellContentHorizontalAlignment { get; set; }

        public int DisplayIndex { get; internal set; }

        public DataTemplate HeaderContentTemplate
        {
            get
            {
                return _headerContentTemplate;
            }
            set
            {
                _headerContentTemplate = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("HeaderContentTemplate"));
                }
            }
        }

        internal virtual bool IsCellReadOnly
        {
            get { return IsReadOnly; }
        }
    }

    public class DataRow
    {
        private readonly List<DataCell> _cells = new List<DataCell>();

        internal DataRow(DataTable table)
        {
            DataTable = table;
            foreach (DataColumn column in table.Columns)
            {
                _cells.Add(new DataCell(this, column));
            }
        }

        public static Type StringType
        {
            get { return typeof(string); }
        }

        public static Type BooleanType
        {
            get { return typeof(bool); }
        }

        public DataTable DataTable { get; private set; }

        public int ColumnCount
        {
            get { return _cells.Count; }
        }

        public bool IsNewlyAdded { get; internal set; }

        public IDataCell this[int index]
        {
            get { return _cells[index]; }
        }

        public IDataCell this[DataColumn column]
        {
            get { return _cells.FirstOrDefault(c => c.Column == column); }
        }

        internal IEnumerable<DataCell> Cells
        {
            get { return _cells; }
        }

        internal virtual object GetCellValue(DataCell cell)
        {
            return cell.StoredValue;
        }

        internal virtual void SetCellValue(DataCell cell, object value)
        {
            cell.StoredValue = value;
        }
    }

    public class DataTable
    {
        protected DataTable(IEnumerable<DataColumn> columns)
        {
            Columns = new List<DataColumn>(columns);
            Rows = new ObservableCollection<DataRow>();
        }

        public IList<DataColumn> Columns { get; private set; }

        public ObservableCollection<DataRow> Rows { get; private set; }
    }

    internal class DataCell : IDataCell, INotifyPropertyChanged
    {
        private object _tooltip;

        internal DataCell(DataRow row, DataColumn column)
        {
            Row = row;
            Column = column;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public DataRow Row { get; private set; }

        public DataColumn Column { get; private set; }

        public object Value
        {
            get
            {
                return Row.GetCellValue(this);
            }
            set
            {
                Row.SetCellValue(this, value);
                RaisePropertyChanged("Value");
            }
        }

        public object BottomRightWarningTooltip
        {
            get
            {
                return _tooltip;
            }
            set
            {
                _tooltip = value;
                RaisePropertyChanged("BottomRightWarningTooltip");
            }
        }

        public bool IsReadOnly
        {
            get { return Column.IsCellReadOnly; }
        }

        public GridControlCell HostControl { get; internal set; }

        public object Tag
        {
            get { return Column.Tag; }
        }

        internal object StoredValue { get; set; }

        internal void RaisePropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
    }

    public class DataCellInfo
    {
        internal DataCellInfo(DataRow row, IDataCell data)
        {
            Row = row;
            Data = data;
        }

        public DataRow Row { get; private set; }

        public IDataCell Data { get; private set; }
    }

    public class CellValueValidateEventArgs : System.EventArgs
    {
        internal CellValueValidateEventArgs(IDataCell cell, object value)
        {
            Cell = cell;
            Value = value;
            Result = true;
        }

        public IDataCell Cell { get; private set; }

        public object Value { get; private set; }

        public bool Result { get; set; }
    }

    public class RequestAdorningEditorRoutedEventArgs : RoutedEventArgs
    {
        internal RequestAdorningEditorRoutedEventArgs(IDataCell adornedCell)
        {
            AdornedCell = adornedCell;
        }

        public IDataCell AdornedCell { get; private set; }

        public Control AdorningEditor { get; set; }
    }
}
