/*
 * Runs a window for editing an annotation's text and font, working on a clone of the view model's
 * text-and-font object. The clone reaches the view model only when OK copies it back and then
 * calls ApplyEditResult or AddAnnotationToPlot, depending on edit mode; Cancel closes without
 * copying. Font choices come from a Windows Forms font dialog, either when it closes with OK or
 * through its Apply button. ApplyFont shows the stored font on the text box, converting between
 * points and WPF device-independent pixels, and the text box content decides whether the view
 * model enables OK.
 */
using BelneLia.TorroRex.Localization;
using System;
using System.Windows;
using System.Windows.Media;

namespace BelneLia.TorroRex.PlotScreen
{
    /// <summary>
    /// Interaction logic for VALVARIAAnnotationEditor.xaml
    /// </summary>
    public partial class AnnotationEditor : System.Windows.Window
    {
        /// <summary>
        /// One dialog is reused across clicks, so its Apply handler is attached only once.
        /// </summary>
        System.Windows.Forms.FontDialog fontDialog = new System.Windows.Forms.FontDialog();
        private VALVARIAAnnotationEditorVM VM;
        private PlotTextAndFont PTAF = new PlotTextAndFont();
        public AnnotationEditor(VALVARIAAnnotationEditorVM tmpVM)
        {
            InitializeComponent();
            VM = tmpVM;
            this.DataContext = tmpVM;

            // Replaces the field's initial object with a clone, so edits leave the view model's
            // object untouched until OK.
            PTAF = tmpVM.PTAF.Clone();
            // Edit mode shows the existing text with the cloned font; a new annotation gets
            // placeholder text from resources and takes its font from the text box's defaults.
            if (tmpVM.IsEditMode == true)
            {
                AnnotationTextEditorText.Text = tmpVM.PTAF.Text;
            }
            else
            {
                AnnotationTextEditorText.Text = VALVARIAPlotResource.AnnotationEditorString4;
                SetDefaultFont();
            }
            ApplyFont();

            fontDialog.ShowColor = true;
            fontDialog.FontMustExist = true;
            fontDialog.ShowApply = true;
            fontDialog.Apply += new EventHandler(fontDialog_Apply);

            // Selecting all the text lets typing replace it; the Loaded handler sets focus again
            // once the window is shown.
            AnnotationTextEditorText.Focus();
            AnnotationTextEditorText.Select(0, AnnotationTextEditorText.Text.Length);

            this.Loaded += new RoutedEventHandler(AnnotationEditor_Loaded);

        }

        private void AnnotationEditor_Loaded(object sender, RoutedEventArgs e)
        {
            AnnotationTextEditorText.Focus();
        }


        private void SetDefaultFont()
        {
            PTAF.FontFamilty = AnnotationTextEditorText.FontFamily.Source;
            // Converts WPF pixels to points: a size of 12 px becomes 12 * 72 / 96 = 9 pt.
            PTAF.FontSize = AnnotationTextEditorText.FontSize * 72 / 96;
        }

        /// <summary>
        /// The dialog's Apply button pushes the current choice without closing the dialog, copying
        /// the same fields as the OK path.
        /// </summary>
        private void fontDialog_Apply(object sender, EventArgs e)
        {
            PTAF.FontFamilty = fontDialog.Font.Name;
            PTAF.FontSize = fontDialog.Font.Size;
            PTAF.FontStyle = fontDialog.Font.Style;
            PTAF.FontColor = fontDialog.Color;
            PTAF.Bold = fontDialog.Font.Bold;
            PTAF.Strikeout = fontDialog.Font.Strikeout;
            PTAF.Underline = fontDialog.Font.Underline;
            PTAF.Italic = fontDialog.Font.Italic;

            ApplyFont();

        }

        private void AnnotationTextEditorText_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            PTAF.Text = AnnotationTextEditorText.Text;

            //[Case 40132] Under US-EN locale any input in the Annotation Editor dialog is always possible even after the text box was cleared.
            if (string.IsNullOrEmpty(AnnotationTextEditorText.Text) || string.IsNullOrWhiteSpace(AnnotationTextEditorText.Text))
            {
                VM.IsOKEnable = false;
                return;
            }

            VM.IsOKEnable = true;
        }

        private void UltraButtonFont_Click(object sender, RoutedEventArgs e)
        {
            // Seeds the dialog with the current font and color; only an OK result copies the
            // choice back, so Cancel keeps whatever PTAF already holds.
            fontDialog.Font = new System.Drawing.Font(PTAF.FontFamilty, (float)PTAF.FontSize, PTAF.FontStyle);
            fontDialog.Color = PTAF.FontColor;
            if (fontDialog.ShowDialog().CompareTo(System.Windows.Forms.DialogResult.OK) == 0)
            {
                PTAF.FontFamilty = fontDialog.Font.Name;
                PTAF.FontSize = fontDialog.Font.Size;
                PTAF.FontStyle = fontDialog.Font.Style;
                PTAF.FontColor = fontDialog.Color;
                PTAF.Bold = fontDialog.Font.Bold;
                PTAF.Strikeout = fontDialog.Font.Strikeout;
                PTAF.Underline = fontDialog.Font.Underline;
                PTAF.Italic = fontDialog.Font.Italic;

                ApplyFont();
            }
        }

        private void ApplyFont()
        {
            // Converts the other way, so 9 pt becomes 12 px.
            AnnotationTextEditorText.FontFamily = new FontFamily(PTAF.FontFamilty);
            //control button font  index to font size correctly.
            AnnotationTextEditorText.FontSize = PTAF.FontSize / 72 * 96;
            if (PTAF.Bold)
            {
                AnnotationTextEditorText.FontWeight = FontWeights.Bold;
            }
            else
            {
                AnnotationTextEditorText.FontWeight = FontWeights.Normal;
            }
            if (PTAF.Italic)
            {
                AnnotationTextEditorText.FontStyle = FontStyles.Italic;
            }
            else
            {
                AnnotationTextEditorText.FontStyle = FontStyles.Normal;
            }

            // Decorations are cleared first so that turning both flags off removes any earlier
            // underline or strikethrough.
            AnnotationTextEditorText.TextDecorations = null;
            // Both flags build a collection with an underline and a strikethrough, each drawn with
            // a pen whose brush is parsed from the color's name; a single flag uses the built-in
            // decoration set.
            if (PTAF.Strikeout && PTAF.Underline)
            {
                TextDecorationCollection tdc = new TextDecorationCollection();
                TextDecoration txtD = new TextDecoration();
                txtD.Location = TextDecorationLocation.Underline;
                txtD.Pen = new System.Windows.Media.Pen(new BrushConverter().ConvertFromString(PTAF.FontColor.Name) as Brush, 1);
                txtD.PenThicknessUnit = TextDecorationUnit.FontRecommended;
                tdc.Add(txtD);

                TextDecoration txtD2 = new TextDecoration();
                txtD2.Location = TextDecorationLocation.Strikethrough;
                txtD2.Pen = new System.Windows.Media.Pen(new BrushConverter().ConvertFromString(PTAF.FontColor.Name) as Brush, 1);
                txtD2.PenThicknessUnit = TextDecorationUnit.FontRecommended;
                tdc.Add(txtD2);
                AnnotationTextEditorText.TextDecorations = tdc;
            }
            else
            {
                if (PTAF.Strikeout)
                {
                    AnnotationTextEditorText.TextDecorations = TextDecorations.Strikethrough;
                }
                if (PTAF.Underline)
                {
                    AnnotationTextEditorText.TextDecorations = TextDecorations.Underline;
                }
            }
            // The foreground is built from the ARGB components rather than from the color name.
            AnnotationTextEditorText.Foreground = new SolidColorBrush(Color.FromArgb(PTAF.FontColor.A, PTAF.FontColor.R, PTAF.FontColor.G, PTAF.FontColor.B));

        }

        private void btn_OK_Click(object sender, RoutedEventArgs e)
        {
            // The view model receives its own clone and is marked ready before either the edit is
            // applied or the new annotation is added.
            VM.PTAF=PTAF.Clone();
            VM.IsReady = true;
            if (VM.IsEditMode == true)
            {
                VM.ApplyEditResult();
            }
            else
            {
                VM.AddAnnotationToPlot();
            }
            this.Close();
                        
        }

        private void btn_Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

    }
}
