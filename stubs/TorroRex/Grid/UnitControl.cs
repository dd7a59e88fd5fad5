// Stand-in for the host's unit and property editors of the grids: VALVARIAUnitControl, VALVARIAUnitDataHandler, VALVARIAGridCellHelp, VALVARIAPropertyFilter, VALVARIAPropertyDisplaySource, the PropertyAndUnitSelectorColumnHeaderTemplate.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Threading;
using BelneLia.TorroRex.GridControls;
using BelneLia.TorroRex.GridControls.Bindings;
using BelneLia.TorroRex.Infrastructure;
using BelneLia.TorroRex.UI.Infrastructure;
using Unity;

namespace BelneLia.TorroRex.Utility
{
    public enum VALVARIAPropertyDisplaySource
    {
        Unknown,
        PropertiesForCutsTableDefaultProperties,
        IndividualFractionPropertiesTableDefaultProperties,
        IndividualFractionTPDPropertiesTableDefaultProperties,
        PCUTPropertiesForCutsTablePropertyList,
        IndividualFractionPropertiesTablePropertyList,
        WetAssayPODEPropertiesClassTable,
        WetAssayHCPropertiesClassTable,
        BulkProperty,
        Plot,
    }

    public static class VALVARIAPropertyFilter
    {
        // The host's property list, as the host registers it in the global container: group name to property names. The
        // stand-in shows every property for every source.
        public static Dictionary<string, List<string>> GetCorrectProperties(VALVARIAPropertyDisplaySource source)
        {
            var result = new Dictionary<string, List<string>>();
            IUnityContainer container = VALVARIAGlobalObjectAccessor.Instance.UnityContainer;
            if (container == null || !container.IsRegistered<IValvariaPropertyList>())
            {
                return result;
            }
            foreach (IValvariaPropertyGroup group in container.Resolve<IValvariaPropertyList>().GroupList.Groups)
            {
                result[group.Name] = group.Properties.Select(p => p.Name).ToList();
            }

            return result;
        }
    }

    public static class VALVARIAGridCellHelp
    {
        public static VALVARIADataTag GetTagFromRow(IDataCell adornedCell)
        {
            var row = adornedCell == null ? null : adornedCell.Row as BindingDataRow;
            var record = row == null ? null : row.DataItem as VALVARIADataRecord;
            return record == null ? null : record.Tag as VALVARIADataTag;
        }
    }

    public class VALVARIAUnitDataHandler
    {
        public virtual bool DoConvert(IValvariaUnitValue currentselunit, IEnumerable<IValvariaUnitValue> PropertyUnits, Control adorningControl, VALVARIADataTag datatag)
        {
            return false;
        }
    }

    public class VALVARIAUnitControl : UserControl, IValvariaCompositeControl
    {
        private readonly ListBox _unitList = new ListBox { DisplayMemberPath = "Name" };
        private VALVARIADataTag _tag;
        private List<IValvariaUnitValue> _units = new List<IValvariaUnitValue>();
        private bool _initializing;

        public VALVARIAUnitControl()
        {
            _unitList.SelectionChanged += UnitList_SelectionChanged;
            Content = _unitList;
        }

        public IEnumerable<IValvariaPropertyGroup> GroupList { get; set; }

        public VALVARIAUnitDataHandler DataHandler { get; set; }

        public GridControlCell AdorningCell { get; set; }

        public bool CanShow()
        {
            return _tag != null && _units.Count > 0;
        }

        public void InitializeControl(object data)
        {
            _initializing = true;
            _tag = data as VALVARIADataTag;
            _units = UnitsOf(_tag);
            if (_units.Count == 0 && _tag != null && _tag.PropertyParameter != null && GroupList != null)
            {
                // A property's units are looked up by its group and name in GroupList.
                IValvariaProperty property = GroupList.Where(g => g.Name == _tag.PropertyParameter.Group && g.Properties != null)
                    .SelectMany(g => g.Properties).FirstOrDefault(p => p.Name == _tag.PropertyParameter.PropertyName);
                _units = property == null || property.Units == null ? _units : property.Units.Values.ToList();
            }
            _unitList.ItemsSource = _units;
            string current = CurrentUnitName(_tag);
            _unitList.SelectedItem = _units.FirstOrDefault(u => u.Name == current);
            _initializing = false;
        }

        internal static List<IValvariaUnitValue> UnitsOf(VALVARIADataTag tag)
        {
            if (tag == null || tag.UnitTable == null)
            {
                return new List<IValvariaUnitValue>();
            }

            VALVARIAPropertyParameter parameter = tag.PropertyParameter;
            string dimensionName = parameter == null || parameter.PropertyName == "Temperature" ? "Temperature" : parameter.DimensionName;
            IValvariaUnitDimension dimension = string.IsNullOrEmpty(dimensionName) ? null : tag.UnitTable.FindDimension(dimensionName);
            return dimension == null || dimension.Values == null ? new List<IValvariaUnitValue>() : dimension.Values.ToList();
        }

        internal static string CurrentUnitName(VALVARIADataTag tag)
        {
            if (tag == null)
            {
                return null;
            }

            if (tag.PropertyParameter != null)
            {
                return tag.PropertyParameter.UnitValue;
            }

            return tag.TemperatureUnitForPIMS == null ? null : tag.TemperatureUnitForPIMS.Unit;
        }

        private void UnitList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            e.Handled = true;
            var unit = _unitList.SelectedItem as IValvariaUnitValue;
            if (_initializing || unit == null)
            {
                return;
            }

            if (DataHandler != null)
            {
                DataHandler.DoConvert(unit, _units, AdorningCell, _tag);
            }

            AdorningEditorManager.HideEditor();
        }
    }

    internal static class PropertyAndUnitSelector
    {
        internal static DataTemplate CreateTemplate()
        {
            var header = new FrameworkElementFactory(typeof(TextBlock));
            header.SetBinding(TextBlock.TextProperty, new Binding("Header"));

            var units = new FrameworkElementFactory(typeof(ComboBox));
            units.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("Tag") { Converter = new UnitNamesConverter() });
            units.SetBinding(Selector.SelectedItemProperty, new Binding("Tag.TemperatureUnitForPIMS.Unit") { Mode = BindingMode.OneWay });
            units.AddHandler(Selector.SelectionChangedEvent, new SelectionChangedEventHandler(Units_SelectionChanged));

            var panel = new FrameworkElementFactory(typeof(StackPanel));
            panel.AppendChild(header);
            panel.AppendChild(units);
            var template = new DataTemplate { VisualTree = panel };
            template.Seal();
            return template;
        }

        private static void Units_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            e.Handled = true;
            var combo = (ComboBox)sender;
            var column = combo.DataContext as DataColumn;
            var tag = column == null ? null : column.Tag as VALVARIADataTag;
            var unit = combo.SelectedItem as string;
            if (tag == null || unit == null || unit == VALVARIAUnitControl.CurrentUnitName(tag))
            {
                return;
            }

            var editor = GridControl.FindAncestor<VALVARIACompositeEditorControl>(combo);
            if (editor != null)
            {
                string propertyName = tag.PropertyParameter == null ? null : tag.PropertyParameter.PropertyName;
                editor.Dispatcher.BeginInvoke(new Action(() => editor.UpdatePropertyData(propertyName, unit)), DispatcherPriority.Normal);
            }
        }

        private sealed class UnitNamesConverter : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                return VALVARIAUnitControl.UnitsOf(value as VALVARIADataTag).Select(u => u.Name).ToList();
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                throw new NotSupportedException();
            }
        }
    }
}
