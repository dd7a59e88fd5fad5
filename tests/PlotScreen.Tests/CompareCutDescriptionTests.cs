/*
 * Checks the order CompareCutDescription gives to cut descriptions. It uses minimal in-test
 * implementations of the value and cut interfaces, so each bound is just an SI number plus a value
 * type. Cuts sort by lower temperature first and upper temperature second. An open lower bound
 * sorts first and an open upper bound sorts last, where null and UNSET both count as open. Bounds
 * a hair apart compare as equal.
 */
using System.Collections.Generic;
using BelneLia.TorroRex.Infrastructure;
using BelneLia.TorroRex.PlotScreen;
using Xunit;

namespace PlotScreen.Tests
{
    public class CompareCutDescriptionTests
    {
        /// <summary>
        /// Every unit read or write here goes straight to the SI value, so the comparer sees the
        /// same number whatever unit it asks for.
        /// </summary>
        private class Value : IValvariaPropertyValue
        {
            public ValvariaValueType VType { get; set; }
            public double ValueSI { get; set; }
            public double ValueInCurrentUnits { get { return ValueSI; } }
            public string ValueInCurrentUnitsString { get { return ValueSI.ToString(); } }
            public double GetValueInUnits(IValvariaUnitValue unit) { return ValueSI; }
            public void SetValueInUnits(double value, IValvariaUnitValue unit) { ValueSI = value; }
        }

        private class Cut : IValvariaCutDescription
        {
            public string Name { get; set; }
            public IValvariaPropertyValue LowerTemperature { get; set; }
            public IValvariaPropertyValue UpperTemperature { get; set; }
        }

        /// <summary>
        /// Marks the bound Valid; the UNSET bounds are built inline in the test that needs them.
        /// </summary>
        private static IValvariaPropertyValue V(double si)
        {
            return new Value { VType = ValvariaValueType.Valid, ValueSI = si };
        }

        private static Cut C(string name, IValvariaPropertyValue lower, IValvariaPropertyValue upper)
        {
            return new Cut { Name = name, LowerTemperature = lower, UpperTemperature = upper };
        }

        [Fact]
        public void CutsSortByLowerThenUpperTemperature()
        {
            List<IValvariaCutDescription> cuts = new List<IValvariaCutDescription>
            {
                C("b", V(400), V(500)),
                C("c", V(400), V(450)),
                C("a", V(300), V(400)),
            };

            // "b" and "c" tie on a lower bound of 400, so the upper bound breaks the tie: 450
            // comes before 500, and the result is a, c, b.
            cuts.Sort(new CompareCutDescription());

            Assert.Equal(new[] { "a", "c", "b" }, cuts.ConvertAll(c => c.Name));
        }

        [Fact]
        public void UnsetBoundsSortAtTheOpenEnds()
        {
            CompareCutDescription compare = new CompareCutDescription();
            Value unset = new Value { VType = ValvariaValueType.UNSET };

            // A null lower bound on the left and an UNSET lower bound on the right both put that
            // cut first.
            Assert.Equal(-1, compare.Compare(C("x", null, V(400)), C("y", V(300), V(400))));
            Assert.Equal(1, compare.Compare(C("x", V(300), V(400)), C("y", unset, V(400))));
            // At the upper end the order flips: a null or UNSET upper bound sorts after any set
            // upper bound.
            Assert.Equal(1, compare.Compare(C("x", V(300), null), C("y", V(300), V(400))));
            Assert.Equal(-1, compare.Compare(C("x", V(300), V(400)), C("y", V(300), unset)));
            // 300 and 300 + 1e-9 compare as 0, so the comparer matches bounds within a tolerance
            // rather than by exact equality.
            Assert.Equal(0, compare.Compare(C("x", V(300), V(400)), C("y", V(300 + 1e-9), V(400))));
            // Two open lower bounds, one null and one UNSET, give 0 even though the upper bounds
            // differ (400 against 500). A tie on open lower bounds is therefore not broken by the
            // upper bound.
            Assert.Equal(0, compare.Compare(C("x", null, V(400)), C("y", unset, V(500))));
            Assert.Equal(0, compare.Compare(C("x", V(300), null), C("y", V(300), unset)));
        }
    }
}
