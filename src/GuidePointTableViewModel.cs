using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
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
    /// temperature (in the case's temperature unit) and value (in the property's unit); the last
    /// row is a blank row for a new point.
    /// </summary>
    public class GuidePointTableViewModel : VALVARIABasicViewModel
    {
        private const int TemperatureColumn = 3;
        private const int ValueColumn = 4;

        private readonly IUnityContainer _Container;
        private readonly VALVARIAPropertyProfileViewModel _PlotViewModel;
        private readonly IValvariaAssay _Assay;
        private List<Point> _GuidePoints;
        /// <summary>
        /// The table BuildData built last, over the records of _RawData.
        /// </summary>
        private DataTable _Table;
        private VALVARIADataCollection _RawData = new VALVARIADataCollection();

        /// <summary>
        /// guidePoints hold temperature as X and value as Y, in the units the plot shows.
        /// </summary>
        public GuidePointTableViewModel(IUnityContainer container, VALVARIAPropertyProfileViewModel plotViewModel, IValvariaAssay assay, List<Point> guidePoints)
        {
            _Container = container;
            _PlotViewModel = plotViewModel;
            _Assay = assay;
            _GuidePoints = guidePoints != null ? guidePoints.ToList() : new List<Point>();
        }

        #region Properties

        public VALVARIAPropertyProfileViewModel PlotViewModel
        {
            get { return _PlotViewModel; }
        }

        public IValvariaUnitTable UnitTable
        {
            get { return _Container.Resolve<IValvariaUnitTable>(); }
        }

        /// <summary>
        /// The points as the table holds them now; rows whose temperature or value is not a number
        /// (the blank row among them) are left out.
        /// </summary>
        public List<Point> GuidePoints
        {
            get
            {
                List<Point> points = new List<Point>();
                foreach (VALVARIADataRecord record in _RawData.DataRecords)
                {
                    double temperature;
                    double value;
                    if (record.DataColumns.Count > ValueColumn
                        && record.DataColumns[TemperatureColumn] != null
                        && record.DataColumns[ValueColumn] != null
                        && Double.TryParse(record.DataColumns[TemperatureColumn].ToString(), out temperature)
                        && Double.TryParse(record.DataColumns[ValueColumn].ToString(), out value))
                    {
                        points.Add(new Point(temperature, value));
                    }
                }
                return points;
            }
        }

        #endregion

        #region Methods

        public override void BuildData()
        {
            if (_Table != null)
            {
                // A rebuild starts from what the table holds now.
                _GuidePoints = GuidePoints;
            }
            _Table = BuildBindingData();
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
            _RawData.Clear();
            foreach (Point point in _GuidePoints)
            {
                _RawData.DataRecords.Add(CreateRecord(point.X, point.Y));
            }
            _RawData.DataRecords.Add(CreateRecord(null, null));
            dataTable.ItemsSource = _RawData.DataRecords;
            return dataTable;
        }

        private VALVARIADataRecord CreateRecord(object temperature, object value)
        {
            PlotProperty property = _PlotViewModel.GetSelectedProperty(0, 0);
            VALVARIADataRecord record = new VALVARIADataRecord();
            record.Tag = new VALVARIADataTag()
            {
                DataType = VALVARIADataColumnType.DataValue,
                UnitTable = UnitTable,
            };
            record.DataColumns.Add(_Assay != null ? _Assay.Name : string.Empty);
            record.DataColumns.Add(property != null ? property.Group : string.Empty);
            record.DataColumns.Add(property != null ? property.Property : string.Empty);
            record.DataColumns.Add(temperature);
            record.DataColumns.Add(value);
            return record;
        }

        private IEnumerable<BindingDataColumn> CreateBindingFields()
        {
            List<BindingDataColumn> columns = new List<BindingDataColumn>();
            string temperatureUnit = _PlotViewModel.GlobeTemperatureUnit != null ? _PlotViewModel.GlobeTemperatureUnit.Name : string.Empty;
            string propertyUnit = _PlotViewModel.PropertyUnit != null ? _PlotViewModel.PropertyUnit.Name : string.Empty;

            columns.Add(CreateColumn("[0]", "Assay", 120.0, VALVARIADataColumnType.EditColumn, System.Windows.Data.BindingMode.OneWay));
            columns.Add(CreateColumn("[1]", "Group", 100.0, VALVARIADataColumnType.EditColumn, System.Windows.Data.BindingMode.OneWay));
            columns.Add(CreateColumn("[2]", "Property", 140.0, VALVARIADataColumnType.EditColumn, System.Windows.Data.BindingMode.OneWay));
            columns.Add(CreateColumn("[3]", VALVARIABasicScreensResource.TextTemperature + " (" + temperatureUnit + ")", 120.0, VALVARIADataColumnType.TemperartureColumn, System.Windows.Data.BindingMode.TwoWay));
            columns.Add(CreateColumn("[4]", String.IsNullOrEmpty(propertyUnit) ? "Value" : "Value (" + propertyUnit + ")", 120.0, VALVARIADataColumnType.PropertyValue, System.Windows.Data.BindingMode.TwoWay));
            return columns;
        }

        private BindingDataColumn CreateColumn(string key, string header, double width, VALVARIADataColumnType dataType, System.Windows.Data.BindingMode mode)
        {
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
    }
}
