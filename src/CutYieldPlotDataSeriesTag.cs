using System.Collections.Generic;
using System.Windows.Media;
using BelneLia.Visualisation.Controls.Plot.Wpf;

namespace BelneLia.TorroRex.PlotScreen
{
    /// <summary>
    /// Represents the tag data of a cut yield plot data series.
    /// </summary>
    public class CutYieldPlotDataSeriesTag
    {
        /// <summary>
        /// Gets or sets the default cut.
        /// </summary>
        public int DefaultCutIndex { get; set; }
        /// <summary>
        /// Gets or sets the User selected brush dictionary.
        /// </summary>
        public Dictionary<int, Color> UserSelectedBrushDict = new Dictionary<int, Color>();
        /// <summary>
        /// Gets or sets the User selected brush2 dictionary.
        /// </summary>
        public Dictionary<double, Color> UserSelectedBrush2Dict = new Dictionary<double, Color>();
        /// <summary>
        /// Gets or sets the upper temperature.
        /// </summary>
        public double UpperTemperature { get; set; }
        /// <summary>
        /// The cut this series currently shows; unlike the two colour dictionaries it has no
        /// initializer, so it stays null until something assigns it.
        /// </summary>
        public PlotCut CurrentCut { get; set; }
    }
}
