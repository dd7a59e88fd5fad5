// Stand-in for Infragistics' ValueEditor (Infragistics.Windows.Editors): the base of the value
// editors, here only the owner of the shared Value property. The module reads the bindings of its
// ribbons' ComboEditorTool.Value through ValueEditor.ValueProperty, so the tools AddOwner it.
using System.Windows;
using System.Windows.Controls;

namespace Infragistics.Windows.Editors
{
    public abstract class ValueEditor : Control
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            "Value", typeof(object), typeof(ValueEditor),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
    }
}
