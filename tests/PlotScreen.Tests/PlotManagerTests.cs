/*
 * Tests the plot manager and the plot generator where they share behavior, and the manager's tab
 * numbering per plot kind. Parsers yields each one's ParsePlotPropertyFromPropTagList, each built
 * on a fresh Unity container and event aggregator, so every assertion runs against both. The
 * numbering test calls a private static method by reflection. Its counters persist at type level
 * across calls, so the expected numbers hold only if nothing else in the process numbers these
 * plot kinds first.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using BelneLia.TorroRex.PlotScreen;
using BelneLia.TorroRex.UI.Infrastructure;
using Microsoft.Practices.Composite.Events;
using Unity;
using Xunit;

namespace PlotScreen.Tests
{
    public class PlotManagerTests
    {
        private static IEnumerable<Func<object, List<PlotProperty>>> Parsers()
        {
            yield return new VALVARIAPlotManager(new UnityContainer(), new EventAggregator()).ParsePlotPropertyFromPropTagList;
            yield return new ValvariaPlotGenerator(new UnityContainer(), new EventAggregator()).ParsePlotPropertyFromPropTagList;
        }

        /// <summary>
        /// Fills every property parameter field that the parsers map. The value is typed object so
        /// a test can pass either a number or a string.
        /// </summary>
        private static VALVARIADataTag Tag(string property, object value)
        {
            return new VALVARIADataTag
            {
                PropertyParameter = new VALVARIAPropertyParameter
                {
                    Group = "Physical",
                    PropertyName = property,
                    UnitValue = "cSt",
                    ParameterName = "Temperature",
                    ParameterValue = value,
                    ParameterUnitValue = "C",
                    DimensionName = "Viscosity",
                    Method = "D445",
                }
            };
        }

        [Fact]
        public void PropertyTagsMapOntoPlotPropertiesInOrder()
        {
            List<VALVARIADataTag> tags = new List<VALVARIADataTag> { Tag("Viscosity", 50), Tag("Sulfur", "none") };

            foreach (Func<object, List<PlotProperty>> parse in Parsers())
            {
                List<PlotProperty> props = parse(tags);

                Assert.Equal(new[] { "Viscosity", "Sulfur" }, props.ConvertAll(p => p.Property));
                // ParameterValue 50, an int, comes back as the string "50", so the parsers turn
                // the parameter value into text; output order follows tag order.
                Assert.Equal(new[] { "50", "none" }, props.ConvertAll(p => p.ParaValue));
                PlotProperty first = props[0];
                Assert.Equal("Physical", first.Group);
                Assert.Equal("cSt", first.Unit);
                Assert.Equal("Temperature", first.ParaName);
                Assert.Equal("C", first.ParaUnitValue);
                Assert.Equal("Viscosity", first.DimensionName);
                Assert.Equal("D445", first.Method);
            }
        }

        [Fact]
        public void InputOtherThanTagsGivesAnEmptyList()
        {
            foreach (Func<object, List<PlotProperty>> parse in Parsers())
            {
                // Only a List<VALVARIADataTag> is read. Null, a plain string and a List<object>
                // that holds a tag all yield an empty list rather than null or an exception, and
                // so does an empty tag list.
                Assert.Empty(parse(null));
                Assert.Empty(parse("Viscosity"));
                Assert.Empty(parse(new List<object> { Tag("Viscosity", 50) }));
                Assert.Empty(parse(new List<VALVARIADataTag>()));
            }
        }

        [Fact]
        public void TabsAreNumberedPerPlotKindAndTheLastFreedNumberIsReused()
        {
            new VALVARIAPlotManager(new UnityContainer(), new EventAggregator());
            // The method is private and static, so it is looked up with NonPublic | Static and
            // invoked with a null target.
            MethodInfo getNew = typeof(VALVARIAPlotManager).GetMethod("GetNewScreenIndexOfType", BindingFlags.NonPublic | BindingFlags.Static);
            Func<PlotType, int> next = kind => (int)getNew.Invoke(null, new object[] { kind });

            // The cut property view model's spelling numbers the same tabs as the manager's.
            Assert.Equal(1, next(PlotType.Cutproperty));
            Assert.Equal(2, next(PlotType.CutPropertyPlot));
            Assert.Equal(3, next(PlotType.Cutproperty));
            // Each kind keeps its own sequence: LineGraph starts at 1 even though the cut property
            // kind has reached 3.
            Assert.Equal(1, next(PlotType.LineGraph));

            // Freeing 3 while 1, 2 and 3 are in use makes 3 the next number again. Freeing 2 while
            // 1 and 3 are in use gives 4 next. The next number is one past the highest still in
            // use, and a gap below it is not refilled.
            VALVARIAPlotManager.RemoveScreenIndexOfType(PlotType.Cutproperty, 3);
            Assert.Equal(3, next(PlotType.Cutproperty));
            VALVARIAPlotManager.RemoveScreenIndexOfType(PlotType.Cutproperty, 2);
            Assert.Equal(4, next(PlotType.Cutproperty));

            // The bubble plot is numbered as the others are.
            Assert.Equal(1, next(PlotType.BubbleFlotPlot));
        }
    }
}
