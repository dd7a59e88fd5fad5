// Stand-in for the host's assay model (BelneLia.TorroRex.Infrastructure): values, units and cuts.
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
        DoubleWithUnits,
        Real,
        Integer,
        Boolean,
        String,
    }

    public interface IValvariaUnitValue
    {
        string Name { get; }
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

    public interface IValvariaCutDescription
    {
        string Name { get; set; }

        IValvariaPropertyValue LowerTemperature { get; }

        IValvariaPropertyValue UpperTemperature { get; }
    }
}
