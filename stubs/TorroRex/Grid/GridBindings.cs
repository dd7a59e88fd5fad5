// Stand-in for the host's bound grid data: BindingDataTable, BindingDataColumn, BindingDataRow, VALVARIADataColumnWithSetting.
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows.Data;

namespace BelneLia.TorroRex.GridControls.Bindings
{
    public class BindingDataColumn : DataColumn
    {
        private readonly string _bindingPath;

        public BindingDataColumn(string bindingPath)
        {
            _bindingPath = bindingPath;
        }

        public BindingMode BindingMode { get; set; }

        internal override bool IsCellReadOnly
        {
            get { return IsReadOnly || BindingMode == BindingMode.OneWay || BindingMode == BindingMode.OneTime; }
        }

        internal object GetItemValue(object item)
        {
            object[] index;
            PropertyInfo property = FindProperty(item, out index);
            return property == null ? null : property.GetValue(item, index);
        }

        internal void SetItemValue(object item, object value)
        {
            object[] index;
            PropertyInfo property = FindProperty(item, out index);
            if (property != null && property.CanWrite)
            {
                property.SetValue(item, value, index);
            }
        }

        private PropertyInfo FindProperty(object item, out object[] index)
        {
            index = null;
            if (item == null || string.IsNullOrEmpty(_bindingPath))
            {
                return null;
            }

            string path = _bindingPath.Trim();
            int position;
            if (path.StartsWith("[") && path.EndsWith("]")
                && int.TryParse(path.Substring(1, path.Length - 2), NumberStyles.Integer, CultureInfo.InvariantCulture, out position))
            {
                index = new object[] { position };
                return item.GetType().GetProperty("Item", new[] { typeof(int) });
            }

            return item.GetType().GetProperty(path);
        }
    }

    public class VALVARIADataColumnWithSetting : BindingDataColumn
    {
        public VALVARIADataColumnWithSetting(string bindingPath)
            : base(bindingPath)
        {
        }

        public bool IsChecked { get; set; }
    }

    public class BindingDataRow : DataRow
    {
        internal BindingDataRow(BindingDataTable table, object dataItem)
            : base(table)
        {
            DataItem = dataItem;
            var notifier = dataItem as INotifyPropertyChanged;
            if (notifier != null)
            {
                notifier.PropertyChanged += DataItem_PropertyChanged;
            }
        }

        public object DataItem { get; private set; }

        internal void Detach()
        {
            var notifier = DataItem as INotifyPropertyChanged;
            if (notifier != null)
            {
                notifier.PropertyChanged -= DataItem_PropertyChanged;
            }
        }

        internal override object GetCellValue(DataCell cell)
        {
            var column = cell.Column as BindingDataColumn;
            return column == null ? base.GetCellValue(cell) : column.GetItemValue(DataItem);
        }

        internal override void SetCellValue(DataCell cell, object value)
        {
            var column = cell.Column as BindingDataColumn;
            if (column == null)
            {
                base.SetCellValue(cell, value);
            }
            else
            {
                column.SetItemValue(DataItem, value);
            }
        }

        private void DataItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            foreach (DataCell cell in Cells)
            {
                cell.RaisePropertyChanged("Value");
            }
        }
    }

    public class BindingDataTable : DataTable
    {
        private IEnumerable _itemsSource;

        public BindingDataTable(IEnumerable<BindingDataColumn> columns)
            : base(columns)
        {
        }

        public IEnumerable ItemsSource
        {
            get
            {
                return _itemsSource;
            }
            set
            {
                var oldNotifier = _itemsSource as INotifyCollectionChanged;
                if (oldNotifier != null)
                {
                    oldNotifier.CollectionChanged -= ItemsSource_CollectionChanged;
                }

                _itemsSource = value;
                var newNotifier = _itemsSource as INotifyCollectionChanged;
                if (newNotifier != null)
                {
                    newNotifier.CollectionChanged += ItemsSource_CollectionChanged;
                }

                ResetRows();
            }
        }

        private void ItemsSource_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add && e.NewStartingIndex >= 0 && e.NewStartingIndex <= Rows.Count)
            {
                int index = e.NewStartingIndex;
                foreach (object item in e.NewItems)
                {
                    Rows.Insert(index++, new BindingDataRow(this, item));
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove && e.OldStartingIndex >= 0 && e.OldStartingIndex + e.OldItems.Count <= Rows.Count)
            {
                for (int i = 0; i < e.OldItems.Count; i++)
                {
                    RemoveRowAt(e.OldStartingIndex);
                }
            }
            else
            {
                ResetRows();
            }
        }

        private void ResetRows()
        {
            while (Rows.Count > 0)
            {
                RemoveRowAt(Rows.Count - 1);
            }

            if (_itemsSource != null)
            {
                foreach (object item in _itemsSource.Cast<object>().ToList())
                {
                    Rows.Add(new BindingDataRow(this, item));
                }
            }
        }

        private void RemoveRowAt(int index)
        {
            var row = Rows[index] as BindingDataRow;
            if (row != null)
            {
                row.Detach();
            }

            Rows.RemoveAt(index);
        }
    }
}
