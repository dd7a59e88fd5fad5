/*
 * Code-behind for the molecule distribution plot ribbon. After InitializeComponent builds the
 * controls, the constructor hands each of the four option combos' value converters its matching
 * localizer. It then styles the four axis limit editors and keeps the Format tab selected whenever
 * it becomes visible. The ribbon also carries a ViewModel dependency property and a Return key
 * handler for text editor tools.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace BelneLia.TorroRex.PlotScreen
{
    /// <summary>
    /// Interaction logic for MolDistResultPlotRibbon.xaml
    /// </summary>
    public partial class MolDistResultPlotRibbon : Infragistics.Windows.Ribbon.XamRibbon
    {
        /// <summary>
        /// Backing store for ViewModel, with a null default; nothing in this class reads it, so the
        /// ribbon only stores and exposes the value.
        /// </summary>
        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(
                                "ViewModel", typeof(AFAMMCMolDistResultPlotViewModel), typeof(MolDistResultPlotRibbon),
                                new UIPropertyMetadata(null));

        public MolDistResultPlotRibbon()
          : base()
        {
            this.InitializeComponent();
            // InitializeComponent has to run first because it creates the combos. Each of these
            // four converter types passes every value through its localizer property, so the
            // matching localizer is attached here. The type check skips a combo whose Value
            // binding uses some other converter.
            BindingExpression be = this.SourceCombo.GetBindingExpression(Infragistics.Windows.Editors.ValueEditor.ValueProperty);
            if(be.ParentBinding.Converter is VALVARIAMcMolDistSourceStringToWrapperConverter)
            {
                (be.ParentBinding.Converter as VALVARIAMcMolDistSourceStringToWrapperConverter).localizer = new SelectedMCSourceLocalizer();
            }
            be = this.XTypeCombo.GetBindingExpression(Infragistics.Windows.Editors.ValueEditor.ValueProperty);
            if (be.ParentBinding.Converter is VALVARIAMcMolDistXTypeStringToWrapperConverter)
            {
                (be.ParentBinding.Converter as VALVARIAMcMolDistXTypeStringToWrapperConverter).localizer = new SelectedMCXTypeLocalizer();
            }
            be = this.YFormatCombo.GetBindingExpression(Infragistics.Windows.Editors.ValueEditor.ValueProperty);
            if (be.ParentBinding.Converter is VALVARIAMcMolDistYFormatStringToWrapperConverter)
            {
                (be.ParentBinding.Converter as VALVARIAMcMolDistYFormatStringToWrapperConverter).localizer = new SelectedMCYFormatLocalizer();
            }
            be = this.YBasisCombo.GetBindingExpression(Infragistics.Windows.Editors.ValueEditor.ValueProperty);
            if (be.ParentBinding.Converter is VALVARIAMcMolDistYBasisStringToWrapperConverter)
            {
                (be.ParentBinding.Converter as VALVARIAMcMolDistYBasisStringToWrapperConverter).localizer = new SelectedMCYBasisLocalizer();
            }
            // FindResource throws when no ErrorTipsStyle resource can be found, so the constructor
            // fails rather than leaving the limit editors unstyled.
            this.XMin.SetValue(FrameworkElement.StyleProperty, this.FindResource("ErrorTipsStyle"));
            this.XMax.SetValue(FrameworkElement.StyleProperty, this.FindResource("ErrorTipsStyle"));
            this.YMin.SetValue(FrameworkElement.StyleProperty, this.FindResource("ErrorTipsStyle"));
            this.YMax.SetValue(FrameworkElement.StyleProperty, this.FindResource("ErrorTipsStyle"));
            // Only a change to visible selects the Format tab; when it becomes hidden, the handler
            // does nothing.
            this.Format.IsVisibleChanged += new DependencyPropertyChangedEventHandler(Format_IsVisibleChanged);
        }

        private void Format_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.Format.IsVisible)
            {
                this.Format.IsSelected = true;
            }
        }

        public AFAMMCMolDistResultPlotViewModel ViewModel
        {
            get { return (AFAMMCMolDistResultPlotViewModel)GetValue(ViewModelProperty); }
            set { SetValue(ViewModelProperty, value); }
        }

        /// <summary>
        /// On Return, focus goes to the editor tool itself and the key is marked handled, so later
        /// handlers on the event route do not see it; other keys pass through untouched.
        /// </summary>
        private void Enter_KeyDown(Object sender, KeyEventArgs e)
        {
            Infragistics.Windows.Ribbon.TextEditorTool textTool = sender as Infragistics.Windows.Ribbon.TextEditorTool;
            if (e.Key == Key.Return)
            {
                textTool.Focus();
                e.Handled = true;
            }
        }
    }


}
