// Stand-in for Infragistics' ComboEditorTool (Infragistics.Windows.Ribbon): a ComboBox whose Value
// is the selected item, or the item's value at ValuePath when that is set. Value is
// ValueEditor.ValueProperty (shared through AddOwner, as the ribbons' code-behind looks its binding up
// by that property). Picking an item sets Value; a Value that is one of the items selects it (also
// once the items arrive). ValueChanged and SelectedItemChanged are raised as routed events.
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using Infragistics.Windows.Editors;

namespace Infragistics.Windows.Ribbon
{
    public class ComboEditorTool : ComboBox
    {
        public static readonly DependencyProperty ValueProperty = ValueEditor.ValueProperty.AddOwner(
            typeof(ComboEditorTool),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged));

        public static readonly RoutedEvent ValueChangedEvent = EventManager.RegisterRoutedEvent(
            "ValueChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<object>), typeof(ComboEditorTool));

        public static readonly RoutedEvent SelectedItemChangedEvent = EventManager.RegisterRoutedEvent(
            "SelectedItemChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<object>), typeof(ComboEditorTool));

        public string Caption { get; set; }

        /// <summary>The path into an item of the value a pick gives Value (ComboBox.SelectedValuePath).</summary>
        public string ValuePath
        {
            get { return SelectedValuePath; }
            set { SelectedValuePath = value; }
        }

        public object Value
        {
            get { return GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public event RoutedPropertyChangedEventHandler<object> ValueChanged
        {
            add { AddHandler(ValueChangedEvent, value); }
            remove { RemoveHandler(ValueChangedEvent, value); }
        }

        public event RoutedPropertyChangedEventHandler<object> SelectedItemChanged
        {
            add { AddHandler(SelectedItemChangedEvent, value); }
            remove { RemoveHandler(SelectedItemChangedEvent, value); }
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            object oldItem = e.RemovedItems.Count > 0 ? e.RemovedItems[0] : null;
            if (SelectedItem != null)
            {
                SetCurrentValue(ValueProperty, SelectedValue);
            }
            RaiseEvent(new RoutedPropertyChangedEventArgs<object>(oldItem, SelectedItem, SelectedItemChangedEvent));
        }

        protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);
            SelectValue();
        }

        private void SelectValue()
        {
            if (Value != null && Items.Contains(Value))
            {
                SetCurrentValue(SelectedItemProperty, Value);
            }
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ComboEditorTool tool = (ComboEditorTool)d;
            tool.SelectValue();
            tool.RaiseEvent(new RoutedPropertyChangedEventArgs<object>(e.OldValue, e.NewValue, ValueChangedEvent));
        }
    }
}
