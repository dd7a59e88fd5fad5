/*
 * Exercises the JSON readers for plot cuts and temperature ranges. Each ParseJsonObject call
 * copies the keys present in a System.Json object into an existing model as strings. Fields whose
 * keys are absent keep their earlier values, so a partial object updates a model in place.
 */
using System.Json;
using BelneLia.TorroRex.PlotScreen;
using Xunit;

namespace PlotScreen.Tests
{
    public class JsonToolTests
    {
        [Fact]
        public void PlotCutIsReadFromTheCutObject()
        {
            JsonObject root = JsonValue.Parse("{\"Cut\":{\"Name\":\"Naphtha\",\"LowerTemperature\":\"70\",\"UpperTemperature\":\"FBP\",\"Unit\":\"C\"}}") as JsonObject;
            PlotCut cut = new PlotCut();

            // The reader is given the nested "Cut" object, not the root, and reads the cut's keys
            // at its top level.
            PlotCutJsonTool.ParseJsonObject(root["Cut"] as JsonObject, cut);

            Assert.Equal("Naphtha", cut.Name);
            Assert.Equal("70", cut.LowerTemperature);
            Assert.Equal("FBP", cut.UpperTemperature);
            Assert.Equal("C", cut.Unit);
        }

        [Fact]
        public void AbsentKeysKeepTheEarlierCutValues()
        {
            PlotCut cut = new PlotCut("Residue", "537.8", "FBP", "C");

            // LowerTemperature arrives as the JSON number 540 yet is stored as the string "540",
            // so number values are turned into text on read.
            PlotCutJsonTool.ParseJsonObject(JsonValue.Parse("{\"LowerTemperature\":540}") as JsonObject, cut);

            Assert.Equal("540", cut.LowerTemperature);
            Assert.Equal("Residue", cut.Name);
            Assert.Equal("FBP", cut.UpperTemperature);
            Assert.Equal("C", cut.Unit);
        }

        [Fact]
        public void TemperatureRangeIsReadAndAbsentKeysStay()
        {
            PlotTemperatureRange range = new PlotTemperatureRange { Name = "Range", Unit = "F" };

            // Only Min and Max are present, so Name and Unit set beforehand must survive the call.
            PlotTemperatureRangeJsonTool.ParseJsonObject(JsonValue.Parse("{\"Min\":\"100\",\"Max\":\"350.5\"}") as JsonObject, range);

            Assert.Equal("100", range.Min);
            Assert.Equal("350.5", range.Max);
            Assert.Equal("Range", range.Name);
            Assert.Equal("F", range.Unit);
        }
    }
}
