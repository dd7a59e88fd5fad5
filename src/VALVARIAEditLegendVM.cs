using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows.Media;
using BelneLia.Visualisation.Controls.Plot;

namespace BelneLia.TorroRex.PlotScreen
{
    /// <summary>
    /// View model of the edit-legend dialog: the legend entries with their text and colour, and the
    /// legend font. Backup records the state the dialog opened with; the Is*Changed flags compare
    /// against it, so the plot applies only what the user really changed.
    /// </summary>
    public class VALVARIAEditLegendVM : INotifyPropertyChanged
    {
        private static readonly List<string> PredefinedFontSizes = new List<string>() { "8", "9", "10", "11", "12", "14", "16", "18", "20", "22", "24", "26", "28", "36", "48", "72" };

        private readonly GraphElementPosition _LegendPosition = GraphElementPosition.FloatingNorthWest;
        private List<PlotLegend> _LegendList = new List<PlotLegend>();
        private List<FontFamily> _LegendFontFamilies;
        private FontFamily _LegendFontFamiliesSelectedItem;
        private List<string> _LegendFontSizes;
        private string _LegendFontSizesSelectedItem;
        private Color _LegendFontColor = Colors.Black;

        private GraphElementPosition _bkpLegendPosition;
        private string _bkpFontFamily = string.Empty;
        private string _bkpFontSize = string.Empty;
        private Color _bkpFontColor;
        private List<KeyValuePair<string, Color>> _bkpLegends = new List<KeyValuePair<string, Color>>();

        /// <summary>
        /// legendPosition is a GraphElementPosition written with ToString (a combination reads
        /// "Right, Bottom"); text that does not parse keeps the floating default. The given font
        /// family and size are added to the lists when they are not there already.
        /// </summary>
        public VALVARIAEditLegendVM(string legendPosition, FontFamily fontFamily, int fontSize, Color fontColor)
        {
            GraphElementPosition position;
            if (!String.IsNullOrEmpty(legendPosition) && Enum.TryParse<GraphElementPosition>(legendPosition, out position))
            {
                _LegendPosition = position;
            }

            _LegendFontFamilies = Fonts.SystemFontFamilies.OrderBy(f => f.Source).ToList();
            if (fontFamily != null)
            {
                // The plot's family is matched by name, since FontFamily instances of the same
                // font are not always equal.
                FontFamily match = _LegendFontFamilies.FirstOrDefault(f => String.Equals(f.Source, fontFamily.Source, StringComparison.OrdinalIgnoreCase));
                if (match == null)
                {
                    _LegendFontFamilies.Insert(0, fontFamily);
                    match = fontFamily;
                }
                _LegendFontFamiliesSelectedItem = match;
            }
            else
            {
                _LegendFontFamiliesSelectedItem = _LegendFontFamilies.FirstOrDefault();
            }

            _LegendFontSizes = new List<string>(PredefinedFontSizes);
            string sizeText = fontSize.ToString(CultureInfo.InvariantCulture);
            if (!_LegendFontSizes.Contains(sizeText))
            {
                _LegendFontSizes.Add(sizeText);
                _LegendFontSizes = _LegendFontSizes.OrderBy(s => Int32.Parse(s, CultureInfo.InvariantCulture)).ToList();
            }
            _LegendFontSizesSelectedItem = sizeText;

            _LegendFontColor = fontColor;
        }

        #region Properties

        public GraphElementPosition LegendPosition
        {
            get { return _LegendPosition; }
        }

        /// <summary>
        /// The entries the dialog edits in place; the plot reads them back after OK.
        /// </summary>
        public List<PlotLegend> LegendList
        {
            get { return _LegendList; }
            set
            {
                _LegendList = value ?? new List<PlotLegend>();
                OnPropertyChanged("LegendList");
            }
        }

        public List<FontFamily> LegendFontFamilies
        {
            get { return _LegendFontFamilies; }
        }

        public FontFamily LegendFontFamiliesSelectedItem
        {
            get { return _LegendFontFamiliesSelectedItem; }
            set
            {
                _LegendFontFamiliesSelectedItem = value;
                OnPropertyChanged("LegendFontFamiliesSelectedItem");
            }
        }

        public List<string> LegendFontSizes
        {
            get { return _LegendFontSizes; }
        }

        /// <summary>
        /// Kept as text because the plot parses it with Int32.Parse; a null selection keeps the
        /// last size.
        /// </summary>
        public string LegendFontSizesSelectedItem
        {
            get { return _LegendFontSizesSelectedItem; }
            set
            {
                if (!String.IsNullOrEmpty(value))
                {
                    _LegendFontSizesSelectedItem = value;
                }
                OnPropertyChanged("LegendFontSizesSelectedItem");
            }
        }

        public Color LegendFontColor
        {
            get { return _LegendFontColor; }
            set
            {
                _LegendFontColor = value;
                OnPropertyChanged("LegendFontColor");
            }
        }

        public bool IsLegendPositionChanged
        {
            get { return _LegendPosition != _bkpLegendPosition; }
        }

        /// <summary>
        /// True when any entry's text or colour differs from the backup, or the number of entries
        /// changed.
        /// </summary>
        public bool IsLegendTextOrColorChanged
        {
            get
            {
                if (_LegendList.Count != _bkpLegends.Count)
                {
                    return true;
                }
                for (int i = 0; i < _LegendList.Count; i++)
                {
                    if (!String.Equals(_LegendList[i].LegendText, _bkpLegends[i].Key) || _LegendList[i].PlotColor != _bkpLegends[i].Value)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        public bool IsLegendFontsChanged
        {
            get
            {
                string family = _LegendFontFamiliesSelectedItem == null ? string.Empty : _LegendFontFamiliesSelectedItem.Source;
                return !String.Equals(family, _bkpFontFamily)
                    || !String.Equals(_LegendFontSizesSelectedItem, _bkpFontSize)
                    || _LegendFontColor != _bkpFontColor;
            }
        }

        #endregion

        /// <summary>
        /// Records the current position, font and legend entries as the reference for the changed
        /// flags.
        /// </summary>
        public void Backup()
        {
            _bkpLegendPosition = _LegendPosition;
            _bkpFontFamily = _LegendFontFamiliesSelectedItem == null ? string.Empty : _LegendFontFamiliesSelectedItem.Source;
            _bkpFontSize = _LegendFontSizesSelectedItem;
            _bkpFontColor = _LegendFontColor;
            _bkpLegends = _LegendList.Select(l => new KeyValuePair<string, Color>(l.LegendText, l.PlotColor)).ToList();
        }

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
