/*
 * Code-behind for the molecular-distribution plot ribbon, set up the same way as the MCPNA ribbon.
 * After InitializeComponent, the constructor gives the converters on four combo editors' Value
 * bindings (source, X type, Y format and Y basis) their localizer objects. It also applies the
 * error-tip style to the four axis-limit editors and keeps the Format tab selected whenever it
 * becomes visible. Unlike the MCPNA ribbon, it has no value-changed handler that starts a replot.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace BelneLia.TorroRex.PlotScreen
{
    public partial class MolDistPlotRibbon
    {
        /// <summary>
        /// Registered with a null default so the view model can be bound from XAML.
        /// </summary>
        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register("ViewModel", 
                                                                                                      typeof(AFAMMCMolDistPlotViewModel), 
                                                                                                      typeof(MolDistPlotRibbon),
                                                                                                      new UIPropertyMetadata(null));
        public AFAMMCMolDistPlotViewModel ViewModel
        {
            get { return (AFAMMCMolDistPlotViewModel)GetValue(ViewModelProperty); }
            set { SetValue(ViewModelProperty, value); }
        }

        public MolDistPlotRibbon()
        {
            InitializeComponent();

            // Set Text Localiser.
            var soureBinding = this.SourceCombo.GetBindingExpression(Infragistics.Windows.Editors.ValueEditor.ValueProperty);
            // Each converter is type-checked before its localizer is set, so a binding that uses
            // another converter type is left unchanged.
            if (soureBinding.ParentBinding.Converter is VALVARIAMcMolDistSourceStringToWrapperConverter)
            {
                (soureBinding.ParentBinding.Converter as VALVARIAMcMolDistSourceStringToWrapperConverter).localizer = new SelectedMCSourceLocalizer();
            }
            var xTypeBinding = this.XTypeCombo.GetBindingExpression(Infragistics.Windows.Editors.ValueEditor.ValueProperty);
            if (xTypeBinding.ParentBinding.Converter is VALVARIAMcMolDistXTypeStringToWrapperConverter)
            {
                (xTypeBinding.ParentBinding.Converter as VALVARIAMcMolDistXTypeStringToWrapperConverter).localizer = new SelectedMCXTypeLocalizer();
            }
            var yFormatBinding = this.YFormatCombo.GetBindingExpression(Infragistics.Windows.Editors.ValueEditor.ValueProperty);
            if (yFormatBinding.ParentBinding.Converter is VALVARIAMcMolDistYFormatStringToWrapperConverter)
            {
                (yFormatBinding.ParentBinding.Converter as VALVARIAMcMolDistYFormatStringToWrapperConverter).localizer = new SelectedMCYFormatLocalizer();
            }
            var yBasisBinding = this.YBasisCombo.GetBindingExpression(Infragistics.Windows.Editors.ValueEditor.ValueProperty);
            if (yBasisBinding.ParentBinding.Converter is VALVARIAMcMolDistYBasisStringToWrapperConverter)
            {
                (yBasisBinding.ParentBinding.Converter as VALVARIAMcMolDistYBasisStringToWrapperConverter).localizer = new SelectedMCYBasisLocalizer();
            }

            // For when return key pressed, lose focus for XMin..?, and show error tool tips.
            this.XMin.SetValue(FrameworkElement.StyleProperty, this.FindResource("ErrorTipsStyle"));
            this.XMax.SetValue(FrameworkElement.StyleProperty, this.FindResource("ErrorTipsStyle"));
            this.YMin.SetValue(FrameworkElement.StyleProperty, this.FindResource("ErrorTipsStyle"));
            this.YMax.SetValue(FrameworkElement.StyleProperty, this.FindResource("ErrorTipsStyle"));

            // Needed to keep ribbon tab open.
            this.Format.IsVisibleChanged += new DependencyPropertyChangedEventHandler(Format_IsVisibleChanged);
        }
        /// <summary>
        /// Selects the Format tab each time it turns visible; when it turns hidden nothing is
        /// changed.
        /// </summary>
        void Format_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.Format.IsVisible)
                this.Format.IsSelected = true;
        }

        /// <summary>
        /// On Return, the sending text editor tool takes focus and the key is marked handled, so
        /// later handlers along the route ignore it.
        /// </summary>
        private void Enter_KeyDown(object sender, KeyEventArgs e)
        {
            var cnt = sender as Infragistics.Windows.Ribbon.TextEditorTool;
            if (e.Key == Key.Return)
            {
                cnt.Focus();
                e.Handled = true;
            }
        }
    }
}
