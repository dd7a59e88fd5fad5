// Stand-in for the host's grid records and tags: VALVARIADataRecord, VALVARIADataCollection, VALVARIADataTag, VALVARIADataColumnType, VALVARIAGridDataSource, VALVARIAPropertyParameter.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using BelneLia.TorroRex.Infrastructure;

namespace BelneLia.TorroRex.UI.Infrastructure
{
    public enum VALVARIADataColumnType
    {
        Number,
        TemperartureColumn,
        NonymRealValue,
        EditColumn,
        DataValue,
        PropertyValue,
        Continuous,
        PropertyParameter,
    }

    public enum VALVARIAGridDataSource
    {
        None,
        Curve,
        NonEditableCurve,
    }

    public class VALVARIAPropertyParameter
    {
        public string Group { get; set; }

        public string PropertyName { get; set; }

        public string UnitValue { get; set; }

        public string ParameterName { get; set; }

        public object ParameterValue { get; set; }

        public string ParameterUnitValue { get; set; }

        public string DimensionName { get; set; }

        public string Method { get; set; }
    }

    public class VALVARIADataTag
    {
        public IValvariaUnitTable UnitTable { get; set; }

        public VALVARIADataColumnType DataType { get; set; }

        public ComponentPropertyValueAndUnit TemperatureUnitForPIMS { get; set; }

        public VALVARIAPropertyParameter PropertyParameter { get; set; }

        public VALVARIAPropertyParameter OriginalPropertyParameter { get; set; }

        public VALVARIAGridDataSource Source { get; set; }

        public IValvariaPropertyInstance PropertyInstance { get; set; }
    }

    public class VALVARIADataRecord : INotifyPropertyChanged
    {
        private readonly ObservableCollection<object> _dataColumns = new ObservableCollection<object>();

        public VALVARIADataRecord()
        {
            _dataColumns.CollectionChanged += DataColumns_CollectionChanged;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public object Tag { get; set; }

        public IList<object> DataColumns
        {
            get { return _dataColumns; }
        }

        public object this[int index]
        {
            get { return _dataColumns[index]; }
            set { _dataColumns[index] = value; }
        }

        private void DataColumns_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Replace && PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs("[" + e.NewStartingIndex + "]"));
            }
        }
    }

    public class VALVARIADataCollection : INotifyPropertyChanged
    {
        private readonly ObservableCollection<VALVARIADataRecord> _dataRecords = new ObservableCollection<VALVARIADataRecord>();

        public VALVARIADataCollection()
        {
            _dataRecords.CollectionChanged += DataRecords_CollectionChanged;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public ObservableCollection<VALVARIADataRecord> DataRecords
        {
            get { return _dataRecords; }
        }

        public void Clear()
        {
            foreach (VALVARIADataRecord record in _dataRecords)
            {
                record.PropertyChanged -= Record_PropertyChanged;
            }

            _dataRecords.Clear();
        }

        private void DataRecords_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (VALVARIADataRecord record in e.OldItems)
                {
                    record.PropertyChanged -= Record_PropertyChanged;
                }
            }

            if (e.NewItems != null)
            {
                foreach (VALVARIADataRecord record in e.NewItems)
                {
                    record.PropertyChanged += Record_PropertyChanged;
                }
            }
        }

        private void Record_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(sender, e);
            }
        }
    }
}
