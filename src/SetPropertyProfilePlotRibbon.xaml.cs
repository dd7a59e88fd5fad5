/*
 * Code-behind for the property profile plot ribbon. It applies ErrorTipsStyle to the XMin, XMax,
 * YMin and YMax editors and selects the Format element whenever it becomes visible. It also
 * exposes a VALVARIAPropertyProfileViewModel through a ViewModel dependency property and turns
 * Return in a text editor into a focus on that editor.
 */
using Infragistics.Windows.Ribbon;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace BelneLia.TorroRex.PlotScreen
{
    /// <summary>
    /// SetPropertyProfilePlotRibbon.xaml 的交互逻辑
    /// </summary>
    
    public partial class SetPropertyProfilePlotRibbon : XamRibbon
    {
        public SetPropertyProfilePlotRibbon()
        {
            InitializeComponent();
            // These calls need the named editors that InitializeComponent creates. The local value
            // replaces any Style given in markup.
            XMin.SetValue(StyleProperty, FindResource("ErrorTipsStyle"));
            XMax.SetValue(StyleProperty, FindResource("ErrorTipsStyle"));
            YMin.SetValue(StyleProperty, FindResource("ErrorTipsStyle"));
            YMax.SetValue(StyleProperty, FindResource("ErrorTipsStyle"));
            Format.IsVisibleChanged += Format_IsVisibleChanged;
        }

        /// <summary>
        /// Reacts only to becoming visible; hiding changes nothing.
        /// </summary>
        private void Format_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (Format.IsVisible)
            {
                Format.IsSelected = true;
            }
        }
        #region ViewModel dependency properties

        /// <summary>
        /// 注册一个 ViewModel 依赖属性
        /// </summary>
        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register("ViewModel", typeof(VALVARIAPropertyProfileViewModel), typeof(SetPropertyProfilePlotRibbon), new UIPropertyMetadata(null));
        /// <summary>
        /// 本控件的 ViewModel
        /// </summary>
        public VALVARIAPropertyProfileViewModel ViewModel
        {
            get { return (VALVARIAPropertyProfileViewModel)GetValue(ViewModelProperty); }
            set { SetValue(ViewModelProperty, value); }
        }

        #endregion

        private void Enter_KeyDown(object sender, KeyEventArgs e)
        {
            // Return focuses the sending editor and is consumed; other keys reach later handlers
            // unchanged.
            var  XMAx_textbox = sender as TextEditorTool;
            if (e.Key == Key.Return)
            {
                XMAx_textbox.Focus();
                e.Handled = true;
            }
        }
    }
}
