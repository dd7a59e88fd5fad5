/*
 * Defines a named temperature range with string bounds and unit, and fills one from a JSON object.
 * The parser writes into a range the caller created and sets only the fields whose keys appear.
 * Every field starts as an empty string, so a missing key leaves it empty unless it was set
 * earlier.
 */
namespace BelneLia.TorroRex.PlotScreen
{
    using System.Json;


    public class PlotTemperatureRange
    {
        private string _Name = string.Empty;
        private string _Min = string.Empty;
        private string _Max = string.Empty;
        private string _Unit = string.Empty;

        public string Name
        {
            get { return _Name; }
            set { _Name = value; }
        }

        public string Min
        {
            get { return _Min; }
            set { _Min = value; }
        }

        public string Max
        {
            get { return _Max; }
            set { _Max = value; }
        }

        public string Unit
        {
            get { return _Unit; }
            set { _Unit = value; }
        }
    }

    public class PlotTemperatureRangeJsonTool
    {
        /// <summary>
        /// Keys are matched exactly as Max, Min, Name and Unit. The order of the checks does not
        /// matter, since each one writes a separate field.
        /// </summary>
        public static void ParseJsonObject (JsonObject plotcutdata, PlotTemperatureRange tr)
        {
            if (plotcutdata.ContainsKey ("Max"))
            {
                tr.Max = plotcutdata["Max"].ReadAs (typeof (string)).ToString();
            }

            if (plotcutdata.ContainsKey ("Min"))
            {
                tr.Min = plotcutdata["Min"].ReadAs (typeof (string)).ToString();
            }

            if (plotcutdata.ContainsKey ("Name"))
            {
                tr.Name = plotcutdata["Name"].ReadAs (typeof (string)).ToString();
            }

            if (plotcutdata.ContainsKey ("Unit"))
            {
                tr.Unit = plotcutdata["Unit"].ReadAs (typeof (string)).ToString();
            }
        }
    }
}
