// Stand-in for Infragistics' simple ribbon tools (Infragistics.Windows.Ribbon): ButtonTool,
// CheckBoxTool, LabelTool, MenuTool and ToolMenuItem, each the matching plain WPF control.
using System.Windows.Controls;

namespace Infragistics.Windows.Ribbon
{
    public class ButtonTool : Button
    {
        public string Caption { get; set; }
    }

    public class CheckBoxTool : CheckBox
    {
        public string Caption { get; set; }
    }

    /// <summary>The ribbons use it hidden, as a holder of a DataContext.</summary>
    public class LabelTool : Label
    {
    }

    /// <summary>A drop-down menu of ToolMenuItem (its items, the XAML content).</summary>
    public class MenuTool : MenuItem
    {
        public string Caption { get; set; }
    }

    public class ToolMenuItem : MenuItem
    {
    }
}
