// Stand-in for the host's assay model: value types, units, property values, cuts, predefined values.
using System.Collections.Generic;

namespace BelneLia.TorroRex.Infrastructure
{
    public enum ValvariaValueType
    {
        UNSET,
        Valid,
        Invalid,
        NotAvailable,
        Undefined,
        NIL,
        None,
        Real,
        // The select-property dialog's name of a real parameter: one type, one value.
        DoubleWithUnits = Real,
        Integer,
        Boolean,
        String,
    }

    public interface IValvariaUnitValue
    {
        string Name { get; }

        double ConvertToSI(double value);

        double ConvertSIToThis(double value);
    }

    public interface IValvariaUnitDimension
    {
        IEnumerable<IValvariaUnitValue> Values { get; }

        IValvariaUnitValue FindValue(string unitName);
    }

    public interface IValvariaUnitTable
    {
        IValvariaUnitDimension FindDimension(string dimensionName);
    }

    public interface IValvariaUnitSet
    {
        IValvariaUnitValue GetUnitValueForDimension(string dimensionName);
    }

    public interface IValvariaPropertyValue
    {
        ValvariaValueType VType { get; }

        double ValueSI { get; }

        double ValueInCurrentUnits { get; }

        string ValueInCurrentUnitsString { get; }

        double GetValueInUnits(IValvariaUnitValue unit);

        void SetValueInUnits(double value, IValvariaUnitValue unit);
    }

    public interface IValvariaParameterValue : IValvariaPropertyValue
    {
        new double ValueSI { get; set; }

        string StringValue { get; set; }
    }

    public interface IValvariaCutDescription
    {
        string Name { get; set; }

        IValvariaPropertyValue LowerTemperature { get; }

        IValvariaPropertyValue UpperTemperature { get; }
    }

    public class ComponentPropertyValueAndUnit
    {
        public string Unit { get; set; }
    }

    public class VALVARIAPreDefineValue
    {
        public const double TOL = 1e-6;

        public const double TenTimesTOL = 1e-5;

        public const double IBP = -12345;

        public const double FBP = 12345;

        public const double FEMPTY = -99999;
    }
}
