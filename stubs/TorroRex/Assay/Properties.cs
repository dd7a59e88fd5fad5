// Stand-in for the host's property catalogue: IValvariaPropertyList, groups, properties, property instances, ValvariaPropertyClass.
using System.Collections.Generic;

namespace BelneLia.TorroRex.Infrastructure
{
    public enum ValvariaPropertyClass
    {
        General,
    }

    public interface IValvariaPropertyList
    {
        IValvariaPropertyGroupList GroupList { get; }
    }

    public interface IValvariaPropertyGroupList
    {
        IEnumerable<IValvariaPropertyGroup> Groups { get; }
    }

    public interface IValvariaPropertyGroup
    {
        string Name { get; }

        IEnumerable<IValvariaProperty> Properties { get; }
    }

    public interface IValvariaProperty
    {
        string Name { get; }

        string GroupName { get; }

        ValvariaPropertyClass PropertyClass { get; }

        bool IsFormula { get; }

        IValvariaUnitDimension Units { get; }

        string UnitDimensionName { get; }

        IValvariaUnitValue DefaultUnit { get; }

        string Method { get; }

        IEnumerable<string> EstimationMethods { get; }

        string EstimationMethod { get; }

        string ParameterName { get; }

        ValvariaValueType ParameterType { get; }

        object ParameterDefaultValue { get; }

        IValvariaUnitDimension ParameterUnits { get; }

        string ParameterUnitDimensionName { get; }

        // A printf-style format for the property's values, e.g. "%.2f".
        string ValueFormat { get; }
    }

    public interface IValvariaPropertyInstance
    {
        IValvariaProperty Property { get; }

        string Description { get; }

        string Method { get; set; }

        string UnitDimensionName { get; }

        IValvariaUnitDimension UnitDimension { get; }

        IValvariaUnitValue UnitValue { get; set; }

        IValvariaParameterValue Parameter { get; }

        IValvariaUnitValue ParameterUnitValue { get; }
    }
}
