// Stand-in for Infragistics' simple ribbon tools (Infragistics.Windows.Ribbon): ButtonTool,
// CheckBoxTool, LabelTool, MenuTool and ToolMenuItem, each the matching plain WPF control. A tool's
// Caption is its shown text: the content of a button or check box, the header of a menu.
using System.Windows.Controls;

namespace Infragistics.Windows.Ribbon
{
    public class ButtonTool : Button
    {
        public string Caption
        {
            get { return Content as string; }
            set { Content = value; }
        }
    }

    public class CheckBoxTool : CheckBox
    {
        public string Caption
        {
            get { return Content as string; }
            set { Content = value; }
        }
    }

    /// <summary>The ribbons use it hidden, as a holder of a DataContext.</summary>
    public class LabelTool : Label
    {
    }

    /// <summary>A drop-down menu of ToolMenuItem (its items, the XAML content).</summary>
    public class MenuTool : MenuItem
    {
        public string Caption
        {
            get { return Header as string; }
            set { Header = value; }
        }
    }

    public class ToolMenuItem : MenuItem
    {
    }
}
