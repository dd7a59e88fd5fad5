using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using BelneLia.Visualisation.Controls.Plot;

namespace BelneLia.TorroRex.PlotScreen
{
    /// <summary>
    /// View model of the annotation editor. It adds the user's text to the plot as a text
    /// annotation whose child is a PlotTextBox drawn in the chosen font, and, once hooked to the
    /// plot control, lets the user select such a text (click), edit it (double-click) or rotate
    /// it (right-click).
    /// </summary>
    public class VALVARIAAnnotationEditorVM : INotifyPropertyChanged
    {
        /// <summary>
        /// Each Add Text builds a new view model for the same plot control. Only one of them
        /// handles the plot's mouse events: the one last made ready. A pending one (its
        /// dialog still open, or cancelled) replaces a pending one before it.
        /// </summary>
        private class EditorRegistry
        {
            public VALVARIAAnnotationEditorVM Active;
            public VALVARIAAnnotationEditorVM Pending;
        }

        /// <summary>
        /// Tag of the text boxes of user annotations.
        /// </summary>
        private const string UserTextTag = "UserText";

        private static readonly ConditionalWeakTable<PlotCtrl, EditorRegistry> Registries = new ConditionalWeakTable<PlotCtrl, EditorRegistry>();

        private readonly PlotCtrl _plotctrl;
        private readonly Graph _plotgraph;
        private bool _IsOKEnable = true;
        private bool _IsReady = false;
        private bool _IsHooked = false;
        private PlotTextAndFont _PTAF = new PlotTextAndFont();
        private PlotTextBox _EditingTextBox;
        private PlotTextBox _SelectedTextBox;
        private PlotTextBoxAdorner _SelectionAdorner;

        public VALVARIAAnnotationEditorVM(PlotCtrl plotctrl, Graph plotgraph)
        {
            _plotctrl = plotctrl;
            _plotgraph = plotgraph;
        }

        #region Properties

        public VALVARIAPlotParentViewModel PlotViewModel { get; set; }

        /// <summary>
        /// The text and font the editor shows and hands back on OK.
        /// </summary>
        public PlotTextAndFont PTAF
        {
            get { return _PTAF; }
            set { _PTAF = value; }
        }

        /// <summary>
        /// True while an existing annotation is being edited, false when a new one is added.
        /// </summary>
        public bool IsEditMode { get; private set; }

        public bool IsOKEnable
        {
            get { return _IsOKEnable; }
            set
            {
                _IsOKEnable = value;
                OnPropertyChanged("IsOKEnable");
            }
        }

        /// <summary>
        /// False while the Add Text dialog is open: the plot events are ignored until then. Setting
        /// it true makes this view model the one that handles the plot's events.
        /// </summary>
        public bool IsReady
        {
            get { return _IsReady; }
            set
            {
                _IsReady = value;
                if (_IsReady && _plotctrl != null)
                {
                    EditorRegistry registry = Registries.GetValue(_plotctrl, p => new EditorRegistry());
                    if (registry.Active != null && registry.Active != this)
                    {
                        registry.Active.ReleaseEventHandler();
                    }
                    registry.Active = this;
                    if (registry.Pending == this)
                    {
                        registry.Pending = null;
                    }
                }
            }
        }

        #endregion

        #region Event handling

        public void InitEventHandler()
        {
            if (_plotctrl == null || _IsHooked)
            {
                return;
            }

            EditorRegistry registry = Registries.GetValue(_plotctrl, p => new EditorRegistry());
            if (registry.Pending != null && registry.Pending != this)
            {
                registry.Pending.ReleaseEventHandler();
            }
            if (_IsReady)
            {
                registry.Active = this;
            }
            else
            {
                registry.Pending = this;
            }

            _plotctrl.PreviewMouseLeftButtonDown += plotctrl_PreviewMouseLeftButtonDown;
            _plotctrl.PreviewMouseRightButtonDown += plotctrl_PreviewMouseRightButtonDown;
            _IsHooked = true;
        }

        private void ReleaseEventHandler()
        {
            if (_plotctrl == null || !_IsHooked)
            {
                return;
            }
            _plotctrl.PreviewMouseLeftButtonDown -= plotctrl_PreviewMouseLeftButtonDown;
            _plotctrl.PreviewMouseRightButtonDown -= plotctrl_PreviewMouseRightButtonDown;
            ClearSelection();
            _IsHooked = false;
        }

        /// <summary>
        /// A click on a user text selects it, a double-click opens it in the editor; a click
        /// elsewhere clears the selection and is left to the plot.
        /// </summary>
        private void plotctrl_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (!IsReady)
            {
                return;
            }

            PlotTextBox ptb = FindUserTextBox(e.OriginalSource as DependencyObject);
            if (ptb == null)
            {
                ClearSelection();
                return;
            }

            Select(ptb);
            if (e.ClickCount >= 2)
            {
                EditAnnotation(ptb);
            }
            e.Handled = true;
        }

        private void plotctrl_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (!IsReady)
            {
                return;
            }

            PlotTextBox ptb = FindUserTextBox(e.OriginalSource as DependencyObject);
            if (ptb == null)
            {
                return;
            }

            Select(ptb);
            var dlg = new VALVARIARotateAdorner(ptb, this);
            dlg.Width = 300;
            dlg.SizeToContent = SizeToContent.Height;
            dlg.ResizeMode = ResizeMode.NoResize;
            dlg.Owner = Window.GetWindow(_plotctrl);
            dlg.WindowStartupLocation = dlg.Owner != null ? WindowStartupLocation.CenterOwner : WindowStartupLocation.CenterScreen;
            dlg.ShowDialog();
            e.Handled = true;
        }

        /// <summary>
        /// Walks up from the clicked element to a PlotTextBox the user added (tagged UserTextTag).
        /// Texts the plots place themselves (cut names, "no data" notices) are not offered.
        /// </summary>
        private PlotTextBox FindUserTextBox(DependencyObject source)
        {
            DependencyObject current = source;
            while (current != null && !(current is PlotTextBox))
            {
                current = (current is Visual || current is System.Windows.Media.Media3D.Visual3D) ? VisualTreeHelper.GetParent(current) : LogicalTreeHelper.GetParent(current);
            }

            PlotTextBox ptb = current as PlotTextBox;
            if (ptb == null || ptb.annotation == null || !String.Equals(ptb.Tag as string, UserTextTag))
            {
                return null;
            }
            return ptb;
        }

        private void Select(PlotTextBox ptb)
        {
            if (_SelectedTextBox == ptb)
            {
                return;
            }
            ClearSelection();
            _SelectedTextBox = ptb;
            AdornerLayer layer = AdornerLayer.GetAdornerLayer(ptb);
            if (layer != null)
            {
                _SelectionAdorner = new PlotTextBoxAdorner(ptb);
                layer.Add(_SelectionAdorner);
            }
        }

        private void ClearSelection()
        {
            if (_SelectedTextBox != null && _SelectionAdorner != null)
            {
                AdornerLayer layer = AdornerLayer.GetAdornerLayer(_SelectedTextBox);
                if (layer != null)
                {
                    layer.Remove(_SelectionAdorner);
                }
            }
            _SelectionAdorner = null;
            _SelectedTextBox = null;
        }

        /// <summary>
        /// Opens the editor on the text and font of an existing annotation; OK comes back through
        /// ApplyEditResult.
        /// </summary>
        private void EditAnnotation(PlotTextBox ptb)
        {
            _EditingTextBox = ptb;
            PTAF = ReadTextAndFont(ptb);
            IsOKEnable = !String.IsNullOrWhiteSpace(PTAF.Text);
            IsEditMode = true;
            try
            {
                var dlg = new AnnotationEditor(this);
                dlg.Owner = Window.GetWindow(_plotctrl);
                dlg.WindowStartupLocation = dlg.Owner != null ? WindowStartupLocation.CenterOwner : WindowStartupLocation.CenterScreen;
                dlg.ShowDialog();
            }
            finally
            {
                IsEditMode = false;
                _EditingTextBox = null;
            }
        }

        #endregion

        #region Editor results

        /// <summary>
        /// Adds the editor's text at the middle point of the first visible series, preferring one
        /// whose tag can list annotations, so the text moves with the series and is exported with
        /// its points.
        /// </summary>
        public void AddAnnotationToPlot()
        {
            if (_plotgraph == null || _plotgraph.DataSeriesCollection == null || String.IsNullOrWhiteSpace(PTAF.Text))
            {
                return;
            }

            IDataSeries target = _plotgraph.DataSeriesCollection.FirstOrDefault(ds => ds.Visible && ds.Tag is SeriesTagObject && ds.DataSource != null && ds.DataSource.Count > 0)
                ?? _plotgraph.DataSeriesCollection.FirstOrDefault(ds => ds.Visible && ds.DataSource != null && ds.DataSource.Count > 0);
            if (target == null)
            {
                return;
            }
            IDataPoint anchor = target.DataSource.ElementAt(target.DataSource.Count / 2);

            GraphTextAnnotation annotation = new GraphTextAnnotation(_plotgraph);
            PlotTextBox ptb = new PlotTextBox();
            ptb.annotation = annotation;
            // The tag marks the text as the user's; plots that walk their annotations read it.
            ptb.Tag = UserTextTag;
            ApplyTextAndFont(ptb, PTAF);

            annotation.Content.AddChild(ptb, new Point(0, 0));
            annotation.Content.Tag = ptb;
            annotation.Content.RenderTransform = ptb.RT;
            annotation.Content.RenderTransformOrigin = new Point(0, 0);
            annotation.ZOrder = AnnotationZOrder.AboveSeries;
            annotation.Visible = true;
            // Category plots (assay names on X) are placed by category on the primary axes.
            double anchorX;
            double anchorY = Convert.ToDouble(anchor.Y, System.Globalization.CultureInfo.InvariantCulture);
            if (anchor.X is string || !Double.TryParse(Convert.ToString(anchor.X, System.Globalization.CultureInfo.InvariantCulture), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out anchorX))
            {
                annotation.SetPosition(anchor.X, anchorY, PlotAxisID.PrimaryX, PlotAxisID.PrimaryY);
            }
            else
            {
                annotation.SetPosition(anchorX, anchorY, target);
            }
            _plotgraph.AnnotationCollection.Add(annotation);

            SeriesTagObject tag = target.Tag as SeriesTagObject;
            if (tag != null)
            {
                tag.annotationList.Add(annotation);
            }
            PlotRefresh();
        }

        /// <summary>
        /// Writes the editor's text and font back to the annotation being edited.
        /// </summary>
        public void ApplyEditResult()
        {
            if (_EditingTextBox == null)
            {
                return;
            }
            ApplyTextAndFont(_EditingTextBox, PTAF);
            PlotRefresh();
        }

        /// <summary>
        /// Redraws the plot at its current zoom, as the plot view model does after its own changes.
        /// </summary>
        public void PlotRefresh()
        {
            if (_plotctrl == null)
            {
                return;
            }
            var zoomfactor = _plotctrl.ZoomFactor;
            if (_plotgraph != null && _plotgraph.Axes != null)
            {
                _plotgraph.Axes.ZoomReset();
            }
            _plotctrl.ZoomFactor = zoomfactor;
            _plotctrl.Refresh();
            if (PlotViewModel != null)
            {
                PlotViewModel.RefreshFrame();
            }
        }

        #endregion

        #region Text and font

        /// <summary>
        /// The font size is in points and the text box takes device-independent units (1/96 in).
        /// </summary>
        private static void ApplyTextAndFont(PlotTextBox ptb, PlotTextAndFont ptaf)
        {
            ptb.Text = ptaf.Text;
            ptb.FontFamily = new FontFamily(ptaf.FontFamilty);
            ptb.FontSize = ptaf.FontSize / 72 * 96;
            ptb.FontWeight = ptaf.Bold ? FontWeights.Bold : FontWeights.Normal;
            ptb.FontStyle = ptaf.Italic ? FontStyles.Italic : FontStyles.Normal;

            TextDecorationCollection decorations = new TextDecorationCollection();
            if (ptaf.Underline)
            {
                decorations.Add(TextDecorations.Underline);
            }
            if (ptaf.Strikeout)
            {
                decorations.Add(TextDecorations.Strikethrough);
            }
            ptb.TextDecorations = decorations;
            ptb.Foreground = new SolidColorBrush(Color.FromArgb(ptaf.FontColor.A, ptaf.FontColor.R, ptaf.FontColor.G, ptaf.FontColor.B));
        }

        private static PlotTextAndFont ReadTextAndFont(PlotTextBox ptb)
        {
            PlotTextAndFont ptaf = new PlotTextAndFont();
            ptaf.Text = ptb.Text;
            ptaf.FontFamilty = ptb.FontFamily != null ? ptb.FontFamily.Source : ptaf.FontFamilty;
            ptaf.FontSize = ptb.FontSize * 72 / 96;
            ptaf.Bold = ptb.FontWeight == FontWeights.Bold;
            ptaf.Italic = ptb.FontStyle == FontStyles.Italic;
            ptaf.Underline = ptb.TextDecorations != null && ptb.TextDecorations.Any(d => d.Location == TextDecorationLocation.Underline);
            ptaf.Strikeout = ptb.TextDecorations != null && ptb.TextDecorations.Any(d => d.Location == TextDecorationLocation.Strikethrough);

            System.Drawing.FontStyle style = System.Drawing.FontStyle.Regular;
            if (ptaf.Bold)
            {
                style |= System.Drawing.FontStyle.Bold;
            }
            if (ptaf.Italic)
            {
                style |= System.Drawing.FontStyle.Italic;
            }
            if (ptaf.Underline)
            {
                style |= System.Drawing.FontStyle.Underline;
            }
            if (ptaf.Strikeout)
            {
                style |= System.Drawing.FontStyle.Strikeout;
            }
            ptaf.FontStyle = style;

            SolidColorBrush brush = ptb.Foreground as SolidColorBrush;
            if (brush != null)
            {
                ptaf.FontColor = ToDrawingColor(brush.Color);
            }
            return ptaf;
        }

        /// <summary>
        /// Prefers the named colour of the same value, since the editor finds a decoration pen by
        /// the colour's name.
        /// </summary>
        private static System.Drawing.Color ToDrawingColor(Color color)
        {
            System.Drawing.Color drawingColor = System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B);
            foreach (System.Drawing.KnownColor known in Enum.GetValues(typeof(System.Drawing.KnownColor)))
            {
                System.Drawing.Color candidate = System.Drawing.Color.FromKnownColor(known);
                if (!candidate.IsSystemColor && candidate.ToArgb() == drawingColor.ToArgb())
                {
                    return candidate;
                }
            }
            return drawingColor;
        }

        #endregion

        #region Notifications

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string property)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }

        #endregion
    }
}
