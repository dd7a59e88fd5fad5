// Stand-in for Infragistics' XamColorPicker (Infragistics.Controls.Editors).
// src/VALVARIAEditLegendDialog.xaml only places and sizes it, so it is a plain Control.
using System.Windows.Controls;

namespace Infragistics.Controls.Editors
{
    public class XamColorPicker : Control
    {
    }
}
