// Stand-in for Infragistics' XamColorPicker (Infragistics.Controls.Editors).
// src/VALVARIAEditLegendDialog.xaml places it and binds its SelectedColor.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Infragistics.Controls.Editors
{
    /// <summary>
    /// This stub has no template, so it draws nothing, unlike Infragistics' picker, which shows a
    /// color drop-down.
    /// </summary>
    public class XamColorPicker : Control
    {
        public static readonly DependencyProperty SelectedColorProperty = DependencyProperty.Register("SelectedColor", typeof(Color?),
            typeof(XamColorPicker), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public Color? SelectedColor
        {
            get { return (Color?)GetValue(SelectedColorProperty); }
            set { SetValue(SelectedColorProperty, value); }
        }
    }
}
