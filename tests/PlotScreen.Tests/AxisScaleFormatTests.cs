/*
 * Pins down, with literal inputs and expected outputs, how the axis scale view model's static
 * number helpers round. Axis limits get two decimals from 0.01 up and keep their leading digits
 * below that. Plot points get four decimals. NaN, infinities and near-zero input give 0. One
 * helper is for limits that must stay above zero and never returns zero or less. No fact shares
 * state with another, so they can run in any order.
 */
using BelneLia.TorroRex.PlotScreen;
using Xunit;

namespace PlotScreen.Tests
{
    public class AxisScaleFormatTests
    {
        [Fact]
        public void AxisLimitsRoundToTwoDecimalsFromOneHundredthUp()
        {
            // Rounding is to nearest in both directions and for negative values as well: 1.23456
            // goes down to 1.23, 1234.5678 goes up to 1234.57, and -2.5678 becomes -2.57.
            Assert.Equal(1.23, VALVARIAPlotAxisScaleViewModel.FormatDouble(1.23456));
            Assert.Equal(1234.57, VALVARIAPlotAxisScaleViewModel.FormatDouble(1234.5678));
            Assert.Equal(-2.57, VALVARIAPlotAxisScaleViewModel.FormatDouble(-2.5678));
            // 0.01 is the boundary value; it still takes the two-decimal path and comes back
            // unchanged.
            Assert.Equal(0.01, VALVARIAPlotAxisScaleViewModel.FormatDouble(0.01));
        }

        [Fact]
        public void AxisLimitsUnderOneHundredthKeepTheirLeadingDigits()
        {
            // Two-decimal rounding would turn these into 0, so they keep their leading digits
            // instead. 0.0012345 becomes 0.0012, while 0.005 and -0.004 already fit and come back
            // as they are.
            Assert.Equal(0.005, VALVARIAPlotAxisScaleViewModel.FormatDouble(0.005));
            Assert.Equal(-0.004, VALVARIAPlotAxisScaleViewModel.FormatDouble(-0.004));
            Assert.Equal(0.0012, VALVARIAPlotAxisScaleViewModel.FormatDouble(0.0012345));
        }

        [Fact]
        public void NonFiniteAndVanishingAxisLimitsGiveZero()
        {
            Assert.Equal(0, VALVARIAPlotAxisScaleViewModel.FormatDouble(double.NaN));
            Assert.Equal(0, VALVARIAPlotAxisScaleViewModel.FormatDouble(double.PositiveInfinity));
            Assert.Equal(0, VALVARIAPlotAxisScaleViewModel.FormatDouble(double.NegativeInfinity));
            Assert.Equal(0, VALVARIAPlotAxisScaleViewModel.FormatDouble(0));
            // 1e-12 collapses to 0 like an exact zero, so below some cutoff between 1e-12 and
            // 0.0012 a value counts as vanishing.
            Assert.Equal(0, VALVARIAPlotAxisScaleViewModel.FormatDouble(1e-12));
        }

        [Fact]
        public void PlotPointsRoundToFourDecimals()
        {
            Assert.Equal(1.2346, VALVARIAPlotAxisScaleViewModel.FormatDouble4Digs(1.23456));
            // This helper has no small-value branch: 0.00004 is under half of the fourth decimal
            // place, so it rounds to 0.
            Assert.Equal(0, VALVARIAPlotAxisScaleViewModel.FormatDouble4Digs(0.00004));
            Assert.Equal(0, VALVARIAPlotAxisScaleViewModel.FormatDouble4Digs(double.NaN));
        }

        [Fact]
        public void PositiveAxisLimitsAreRoundedAndNeverZeroOrBelow()
        {
            Assert.Equal(1.23, VALVARIAPlotAxisScaleViewModel.FormatDoublePositiveDigs(1.23456));
            Assert.Equal(0.004, VALVARIAPlotAxisScaleViewModel.FormatDoublePositiveDigs(0.004));
            // Zero and negative input both give the floor 1e-17 instead of 0. Positive values
            // follow the general rules, so 0.004 keeps its digits.
            Assert.Equal(1e-17, VALVARIAPlotAxisScaleViewModel.FormatDoublePositiveDigs(0));
            Assert.Equal(1e-17, VALVARIAPlotAxisScaleViewModel.FormatDoublePositiveDigs(-2.5));
        }

        [Fact]
        public void CutPropertyLabelsKeepSmallNonZeroValues()
        {
            // On these inputs the cut property helper agrees with the axis-limit helper: two
            // decimals from 0.01 up, and small non-zero values kept rather than rounded to 0.
            Assert.Equal(1.23, VALVARIAPlotAxisScaleViewModel.FormatDoubleForCutProperty(1.23456));
            Assert.Equal(0.004, VALVARIAPlotAxisScaleViewModel.FormatDoubleForCutProperty(0.004));
        }
    }
}
