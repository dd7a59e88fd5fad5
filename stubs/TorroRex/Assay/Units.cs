// Stand-in for the host's unit table and unit set, for the example host: ValvariaUnitTable (its dimensions, each unit converting to and from SI by a factor and an offset), ValvariaUnitDimension, ValvariaUnitValue, ValvariaUnitSet.
using System.Collections.Generic;
using System.Linq;

namespace BelneLia.TorroRex.Infrastructure
{
    public class ValvariaUnitValue : IValvariaUnitValue
    {
        private readonly double factor;
        private readonly double offset;

        // A value v in this unit is factor * v + offset in the SI unit of its dimension.
        public ValvariaUnitValue(string name, double factor, double offset)
        {
            Name = name;
            this.factor = factor;
            this.offset = offset;
        }

        public string Name { get; private set; }

        public double ConvertToSI(double value)
        {
            return factor * value + offset;
        }

        public double ConvertSIToThis(double value)
        {
            return (value - offset) / factor;
        }
    }

    public class ValvariaUnitDimension : IValvariaUnitDimension
    {
        private readonly List<IValvariaUnitValue> values;

        public ValvariaUnitDimension(params IValvariaUnitValue[] values)
        {
            this.values = values.ToList();
        }

        public IEnumerable<IValvariaUnitValue> Values
        {
            get { return values; }
        }

        // Null for a unit the dimension does not have.
        public IValvariaUnitValue FindValue(string unitName)
        {
            return values.FirstOrDefault(v => v.Name == unitName);
        }
    }

    // The dimensions of the properties in ValvariaPropertyList and of the temperatures and percentages the plots read;
    // SI is K, fraction, kg/m3 and m2/s.
    public class ValvariaUnitTable : IValvariaUnitTable
    {
        private readonly Dictionary<string, IValvariaUnitDimension> dimensions = new Dictionary<string, IValvariaUnitDimension>
        {
            { "Temperature", new ValvariaUnitDimension(new ValvariaUnitValue("C", 1, 273.15), new ValvariaUnitValue("F", 5.0 / 9, 273.15 - 32 * 5.0 / 9),
                new ValvariaUnitValue("K", 1, 0), new ValvariaUnitValue("R", 5.0 / 9, 0)) },
            { "Percent", new ValvariaUnitDimension(new ValvariaUnitValue("%", 0.01, 0), new ValvariaUnitValue("fraction", 1, 0)) },
            { "Density", new ValvariaUnitDimension(new ValvariaUnitValue("kg/m3", 1, 0), new ValvariaUnitValue("g/cm3", 1000, 0), new ValvariaUnitValue("lb/ft3", 16.018463, 0)) },
            { "KinematicViscosity", new ValvariaUnitDimension(new ValvariaUnitValue("cSt", 1e-6, 0), new ValvariaUnitValue("m2/s", 1, 0)) },
        };

        // Null for a dimension the table does not have.
        public IValvariaUnitDimension FindDimension(string dimensionName)
        {
            IValvariaUnitDimension dimension;
            return dimensions.TryGetValue(dimensionName ?? string.Empty, out dimension) ? dimension : null;
        }
    }

    // The units a case shows its values in: the first unit of each dimension of the table.
    public class ValvariaUnitSet : IValvariaUnitSet
    {
        private readonly IValvariaUnitTable unitTable;

        public ValvariaUnitSet(IValvariaUnitTable unitTable)
        {
            this.unitTable = unitTable;
        }

        public IValvariaUnitValue GetUnitValueForDimension(string dimensionName)
        {
            IValvariaUnitDimension dimension = unitTable.FindDimension(dimensionName);
            return dimension == null ? null : dimension.Values.First();
        }
    }
}
