namespace BelneLia.TorroRex.PlotScreen
{
    /// <summary>
    /// The text of a plot annotation with the font it is drawn in, as the annotation editor and the
    /// Windows Forms font dialog exchange it. FontSize is in points. The colour starts as a named,
    /// opaque black, because the editor looks a decoration pen up by the colour's name.
    /// </summary>
    public class PlotTextAndFont
    {
        private string _Text = string.Empty;
        private string _FontFamilty = "Segoe UI";
        private double _FontSize = 9.0;
        private System.Drawing.FontStyle _FontStyle = System.Drawing.FontStyle.Regular;
        private System.Drawing.Color _FontColor = System.Drawing.Color.Black;
        private bool _Bold = false;
        private bool _Strikeout = false;
        private bool _Underline = false;
        private bool _Italic = false;

        public string Text
        {
            get { return _Text; }
            set { _Text = value; }
        }

        /// <summary>
        /// The family name, spelled so by the editor. Never null, as the editor builds a
        /// FontFamily from it.
        /// </summary>
        public string FontFamilty
        {
            get { return _FontFamilty; }
            set { _FontFamilty = value; }
        }

        public double FontSize
        {
            get { return _FontSize; }
            set { _FontSize = value; }
        }

        public System.Drawing.FontStyle FontStyle
        {
            get { return _FontStyle; }
            set { _FontStyle = value; }
        }

        public System.Drawing.Color FontColor
        {
            get { return _FontColor; }
            set { _FontColor = value; }
        }

        public bool Bold
        {
            get { return _Bold; }
            set { _Bold = value; }
        }

        public bool Strikeout
        {
            get { return _Strikeout; }
            set { _Strikeout = value; }
        }

        public bool Underline
        {
            get { return _Underline; }
            set { _Underline = value; }
        }

        public bool Italic
        {
            get { return _Italic; }
            set { _Italic = value; }
        }

        /// <summary>
        /// Every member is a string or a value, so a member-wise copy is already a deep copy.
        /// </summary>
        public PlotTextAndFont Clone()
        {
            return (PlotTextAndFont)this.MemberwiseClone();
        }
    }
}
