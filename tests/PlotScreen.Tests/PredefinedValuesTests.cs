using BelneLia.TorroRex.PlotScreen;
using Xunit;

namespace PlotScreen.Tests
{
    public class PredefinedValuesTests
    {
        [Fact]
        public void DefaultTemperatureRangeIsThirtyToSixtyCelsiusOnEveryRead()
        {
            PlotTemperatureRange edited = PlotPredefinedValues.PredefinedTemperatureRange;
            edited.Min = "0";
            edited.Max = "100";
            edited.Unit = "F";

            PlotTemperatureRange range = PlotPredefinedValues.PredefinedTemperatureRange;

            Assert.Equal("30", range.Min);
            Assert.Equal("60", range.Max);
            Assert.Equal("C", range.Unit);
        }
    }
}
