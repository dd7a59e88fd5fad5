/*
 * Copies four optional string fields of a temperature cut point from a JSON object into a cut
 * object the caller already holds; a key absent from the JSON leaves that field untouched.
 */
namespace BelneLia.TorroRex.PlotScreen
{
    using System.Json;


    /// <summary>
    ///     this class is to parse the temperature cutpoint from plot screen
    /// </summary>
    public class PlotCutJsonTool
    {
        public static void ParseJsonObject (JsonObject plotcutdata, PlotCut cut)
        {
            if (plotcutdata.ContainsKey ("LowerTemperature"))
            {
                // Values are stored as text, not parsed into numbers, so temperature bounds stay
                // strings on the cut.
                cut.LowerTemperature = plotcutdata["LowerTemperature"].ReadAs (typeof (string)).ToString();
            }

            if (plotcutdata.ContainsKey ("UpperTemperature"))
            {
                cut.UpperTemperature = plotcutdata["UpperTemperature"].ReadAs (typeof (string)).ToString();
            }

            if (plotcutdata.ContainsKey ("Name"))
            {
                cut.Name = plotcutdata["Name"].ReadAs (typeof (string)).ToString();
            }

            if (plotcutdata.ContainsKey ("Unit"))
            {
                cut.Unit = plotcutdata["Unit"].ReadAs (typeof (string)).ToString();
            }
        }
    }
}
