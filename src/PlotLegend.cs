using System.Windows.Media;
using BelneLia.Visualisation.Controls.Plot;

namespace BelneLia.TorroRex.PlotScreen
{
    /// <summary>
    /// One legend entry as the edit-legend dialog shows it: the series it stands for, with the
    /// text and colour the user may change. The series itself is only written when the plot view
    /// model takes the list back.
    /// </summary>
    public class PlotLegend
    {
        private DataSeries _LegendDataSeries;
        private string _LegendText = string.Empty;
        private Color _PlotColor = Colors.Black;
        private double _LineWidth = 1.0;

        public DataSeries LegendDataSeries
        {
            get { return _LegendDataSeries; }
            set { _LegendDataSeries = value; }
        }

        public string LegendText
        {
            get { return _LegendText; }
            set { _LegendText = value; }
        }

        public Color PlotColor
        {
            get { return _PlotColor; }
            set { _PlotColor = value; }
        }

        public double LineWidth
        {
            get { return _LineWidth; }
            set { _LineWidth = value; }
        }
    }
}
