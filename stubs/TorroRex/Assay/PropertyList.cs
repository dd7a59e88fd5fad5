// Stand-in for the host's property catalogue, for the example host: ValvariaPropertyList (the groups and properties the plots name), ValvariaPropertyGroup, ValvariaProperty.
using System.Collections.Generic;

namespace BelneLia.TorroRex.Infrastructure
{
    public class ValvariaProperty : IValvariaProperty
    {
        // A property with a parameter (the temperature of a viscosity, the percent distilled of a distillation temperature)
        // takes a real one in parameterUnitDimensionName, its default given in the case's unit of that dimension.
        public ValvariaProperty(IValvariaUnitTable unitTable, string name, string unitDimensionName,
            string parameterName = null, string parameterUnitDimensionName = null, object parameterDefaultValue = null)
        {
            Name = name;
            UnitDimensionName = unitDimensionName;
            Units = unitTable.FindDimension(unitDimensionName);
            ParameterName = parameterName;
            ParameterType = parameterName == null ? ValvariaValueType.None : ValvariaValueType.Real;
            ParameterDefaultValue = parameterDefaultValue;
            ParameterUnitDimensionName = parameterUnitDimensionName;
            ParameterUnits = unitTable.FindDimension(parameterUnitDimensionName);
        }

        public string Name { get; private set; }

        public string GroupName { get; internal set; }

        public ValvariaPropertyClass PropertyClass
        {
            get { return ValvariaPropertyClass.General; }
        }

        public bool IsFormula
        {
            get { return false; }
        }

        public IValvariaUnitDimension Units { get; private set; }

        public string UnitDimensionName { get; private set; }

        // None: values show in the case's unit of the dimension.
        public IValvariaUnitValue DefaultUnit
        {
            get { return null; }
        }

        // None: values show in the host's default format.
        public string ValueFormat
        {
            get { return null; }
        }

        public string Method
        {
            get { return string.Empty; }
        }

        public IEnumerable<string> EstimationMethods
        {
            get { return new List<string>(); }
        }

        public string EstimationMethod
        {
            get { return null; }
        }

        public string ParameterName { get; private set; }

        public ValvariaValueType ParameterType { get; private set; }

        public object ParameterDefaultValue { get; private set; }

        public IValvariaUnitDimension ParameterUnits { get; private set; }

        public string ParameterUnitDimensionName { get; private set; }
    }

    public class ValvariaPropertyGroup : IValvariaPropertyGroup
    {
        private readonly List<IValvariaProperty> properties;

        public ValvariaPropertyGroup(string name, params ValvariaProperty[] properties)
        {
            Name = name;
            foreach (ValvariaProperty property in properties)
            {
                property.GroupName = name;
            }

            this.properties = new List<IValvariaProperty>(properties);
        }

        public string Name { get; private set; }

        public IEnumerable<IValvariaProperty> Properties
        {
            get { return properties; }
        }
    }

    // The properties the plots name: the density and viscosity the property and viscosity plots start with (the
    // viscosity plots take the first group's viscosity), the distillation temperatures and the cut yields.
    public class ValvariaPropertyList : IValvariaPropertyList, IValvariaPropertyGroupList
    {
        private readonly List<IValvariaPropertyGroup> groups;

        public ValvariaPropertyList(IValvariaUnitTable unitTable)
        {
            groups = new List<IValvariaPropertyGroup>
            {
                new ValvariaPropertyGroup("Physical & Transport",
                    new ValvariaProperty(unitTable, "StdLiquidDensity", "Density"),
                    new ValvariaProperty(unitTable, "Kinematic Viscosity", "KinematicViscosity", "Temperature", "Temperature", 40.0)),
                new ValvariaPropertyGroup("Distillation",
                    new ValvariaProperty(unitTable, "Distillation Vol @ X Pct", "Temperature", "Pct", "Percent", 50.0),
                    new ValvariaProperty(unitTable, "Distillation Mass @ X Pct", "Temperature", "Pct", "Percent", 50.0)),
                new ValvariaPropertyGroup("Yields",
                    new ValvariaProperty(unitTable, "CutYieldByWt", "Percent"),
                    new ValvariaProperty(unitTable, "CutYieldByVol", "Percent"),
                    new ValvariaProperty(unitTable, "CutYieldByMol", "Percent")),
            };
        }

        public IValvariaPropertyGroupList GroupList
        {
            get { return this; }
        }

        public IEnumerable<IValvariaPropertyGroup> Groups
        {
            get { return groups; }
        }
    }
}
