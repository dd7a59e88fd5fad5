/*
 * Builds the data source of a guide point grid from the plot view model it is given. BuildData
 * makes the columns from the plot's current temperature and property units, clears the kept record
 * collection, seeds it with one record and binds a new table to it. The Table setter raises
 * PropertyChanged, so a bound grid picks up each rebuilt table. Headers are fixed when the table
 * is built, so BuildData must run again after the plot's units change.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using BelneLia.TorroRex.GridControls;
using BelneLia.TorroRex.GridControls.Bindings;
using BelneLia.TorroRex.Infrastructure;
using BelneLia.TorroRex.Localization;
using BelneLia.TorroRex.UI.Infrastructure;
using Unity;

namespace BelneLia.TorroRex.PlotScreen
{
    /// <summary>
    /// View model of the guide point table of a property-profile plot: the points (temperature,
    /// property value) one assay's curve is to be matched to. Columns are assay, group, property,
    /// temperature (in the case's temperature unit) and value (in the property's unit); the table
    /// starts with a blank row for a new point.
    /// </summary>
    public class GuidePointTableViewModel : VALVARIABasicViewModel, INotifyPropertyChanged
    {
        private readonly IUnityContainer _Container;
        private readonly VALVARIAPropertyProfileViewModel _PlotViewModel;
        private DataTable _Table;
        /// <summary>
        /// Reused across rebuilds. BuildBindingData clears it before seeding, so records of an
        /// earlier build are dropped rather than piled up.
        /// </summary>
        private VALVARIADataCollection _RawData = new VALVARIADataCollection();

        public event PropertyChangedEventHandler PropertyChanged;

        public GuidePointTableViewModel(IUnityContainer container, VALVARIAPropertyProfileViewModel plotViewModel)
        {
            _Container = container;
            _PlotViewModel = plotViewModel;
        }

        #region Properties

        public VALVARIAPropertyProfileViewModel PlotViewModel
        {
            get { return _PlotViewModel; }
        }

        public IValvariaUnitTable UnitTable
        {
            // Resolved from the container on each get and never cached here, so every column tag
            // and record tag asks the container again.
            get { return _Container.Resolve<IValvariaUnitTable>(); }
        }

        /// <summary>
        /// The grid's data source, rebuilt by BuildData.
        /// </summary>
        public DataTable Table
        {
            get { return _Table; }
            private set
            {
                _Table = value;
                OnPropertyChanged("Table");
            }
        }

        #endregion

        #region Methods

        public override void BuildData()
        {
            Table = BuildBindingData();
        }

        /// <summary>
        /// The groups the unit editor looks the temperature ("Required") and the plotted property
        /// up in.
        /// </summary>
        public IEnumerable<IValvariaPropertyGroup> GetPropertyGroup()
        {
            return _Container.Resolve<IValvariaPropertyList>().GroupList.Groups.ToList();
        }

        private DataTable BuildBindingData()
        {
            BindingDataTable dataTable = new BindingDataTable(CreateBindingFields());
            // Clearing first keeps exactly one record per build. Without it, each BuildData call
            // would append another row.
            _RawData.Clear();
            _RawData.DataRecords.Add(CreateRecord());
            dataTable.ItemsSource = _RawData.DataRecords;
            return dataTable;
        }

        private VALVARIADataRecord CreateRecord()
        {
            // Only the plot's selected property at index (0, 0) is used. When that is null, the
            // group and property cells stay empty.
            PlotProperty property = _PlotViewModel.GetSelectedProperty(0, 0);
            VALVARIADataRecord record = new VALVARIADataRecord();
            record.Tag = new VALVARIADataTag()
            {
                DataType = VALVARIADataColumnType.DataValue,
                UnitTable = UnitTable,
            };
            // No assay is passed in, so the assay cell stays empty.
            record.DataColumns.Add(string.Empty);
            // Cell positions must match the "[n]" keys in CreateBindingFields. Group goes to [1]
            // and property to [2], and the two nulls at [3] and [4] leave temperature and value
            // empty for entry.
            record.DataColumns.Add(property != null ? property.Group : string.Empty);
            record.DataColumns.Add(property != null ? property.Property : string.Empty);
            record.DataColumns.Add(null);
            record.DataColumns.Add(null);
            return record;
        }

        private IEnumerable<BindingDataColumn> CreateBindingFields()
        {
            List<BindingDataColumn> columns = new List<BindingDataColumn>();
            // A missing unit gives an empty name. The temperature header then ends in empty
            // parentheses, while the value header falls back to plain "Value".
            string temperatureUnit = _PlotViewModel.GlobeTemperatureUnit != null ? _PlotViewModel.GlobeTemperatureUnit.Name : string.Empty;
            string propertyUnit = _PlotViewModel.PropertyUnit != null ? _PlotViewModel.PropertyUnit.Name : string.Empty;

            // Assay, group and property bind one way, so the grid shows them but edits do not flow
            // back. Only temperature and value are two-way.
            columns.Add(CreateColumn("[0]", "Assay", 120.0, VALVARIADataColumnType.EditColumn, System.Windows.Data.BindingMode.OneWay));
            columns.Add(CreateColumn("[1]", "Group", 100.0, VALVARIADataColumnType.EditColumn, System.Windows.Data.BindingMode.OneWay));
            columns.Add(CreateColumn("[2]", "Property", 140.0, VALVARIADataColumnType.EditColumn, System.Windows.Data.BindingMode.OneWay));
            columns.Add(CreateColumn("[3]", VALVARIABasicScreensResource.TextTemperature + " (" + temperatureUnit + ")", 120.0, VALVARIADataColumnType.TemperartureColumn, System.Windows.Data.BindingMode.TwoWay));
            columns.Add(CreateColumn("[4]", String.IsNullOrEmpty(propertyUnit) ? "Value" : "Value (" + propertyUnit + ")", 120.0, VALVARIADataColumnType.PropertyValue, System.Windows.Data.BindingMode.TwoWay));
            return columns;
        }

        private BindingDataColumn CreateColumn(string key, string header, double width, VALVARIADataColumnType dataType, System.Windows.Data.BindingMode mode)
        {
            // Every column has a string default type, cannot be sorted and carries a tag with its
            // column type and the unit table.
            return new BindingDataColumn(key)
            {
                Header = header,
                DefaultDataType = DataRow.StringType,
                Width = width,
                Tag = new VALVARIADataTag() { DataType = dataType, UnitTable = UnitTable },
                CanSorting = false,
                BindingMode = mode
            };
        }

        #endregion

        #region Implement INotifyPropertyChanged

        private void OnPropertyChanged(string property)
        {
            // With no subscriber, the change is simply not raised.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }

        #endregion
    }
}
