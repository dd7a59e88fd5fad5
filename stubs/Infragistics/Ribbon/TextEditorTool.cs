// Stand-in for Infragistics' TextEditorTool (Infragistics.Windows.Ribbon): a TextBox with a bindable
// Value (ValueEditor.ValueProperty, shared through AddOwner). Value shows as the text; typed text
// goes to Value.
using System.Windows;
using System.Windows.Controls;
using Infragistics.Windows.Editors;

namespace Infragistics.Windows.Ribbon
{
    /// <summary>
    /// Typed text always becomes a string Value in this stub, since it is a plain TextBox;
    /// Infragistics' tool is a value editor that converts the text to its ValueType.
    /// </summary>
    public class TextEditorTool : TextBox
    {
        public static readonly DependencyProperty ValueProperty = ValueEditor.ValueProperty.AddOwner(
            typeof(TextEditorTool),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged));

        private bool _syncing;

        public string Caption { get; set; }

        public object Value
        {
            get { return GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            if (_syncing)
            {
                return;
            }
            _syncing = true;
            try
            {
                SetCurrentValue(ValueProperty, Text);
            }
            finally
            {
                _syncing = false;
            }
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TextEditorTool tool = (TextEditorTool)d;
            if (tool._syncing)
            {
                return;
            }
            tool._syncing = true;
            try
            {
                tool.SetCurrentValue(TextProperty, e.NewValue == null ? string.Empty : e.NewValue.ToString());
            }
            finally
            {
                tool._syncing = false;
            }
        }
    }
}
