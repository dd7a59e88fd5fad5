// Stand-in for the host's assay model: IValvariaObject, IValvariaAssay and what an assay holds (cut tables, plots, molecular characterization).
using System;
using System.Collections.Generic;

namespace BelneLia.TorroRex.Infrastructure
{
    public enum ValvariaAssayStatus
    {
        Active,
    }

    public enum ValvariaAssayType
    {
        CrudeData,
        HYPO,
        SPOTPROPERTY,
        ExtendedAssayDataOnly,
    }

    public interface IValvariaObject
    {
        Guid uuid { get; }
    }

    public interface IValvariaAssayDescription
    {
        ValvariaAssayStatus Status { get; }
    }

    public interface IValvariaBackBlend
    {
        IValvariaPropertiesForCutsTable HeavyStreamRaw { get; }
    }

    public interface IValvariaAssay : IValvariaObject
    {
        string Name { get; }

        ValvariaAssayType AssayType { get; }

        IValvariaAssayDescription Description { get; }

        bool IsRefSYSSimEnv { get; }

        bool IsFromLibrary { get; }

        bool IsEditInput { get; }

        bool IsBackBlend { get; }

        IValvariaBackBlend BackBlend { get; }

        bool MolecularCharacterization { get; }

        IValvariaAssayMolecularCharacterization MolChar { get; }

        IValvariaPropertyValue InitialBoilingPoint { get; }

        IValvariaPropertyValue FinalBoilingPoint { get; }

        IValvariaPropertiesForCutsTable Characterization { get; }

        IValvariaPropertiesForCutsTable MergedRawData { get; }

        IValvariaPropertiesForCutsTable RegressionExp { get; }

        IValvariaPropertiesForCutsTable RegressionEst { get; }

        IValvariaPropertiesForCutsTable RegressionErr { get; }

        IValvariaPropertiesForCutsTable CreatePropertiesForCutsTable(string name);

        IValvariaPropertyInstance CreatePropertyInstance(string propertyName);

        void ReCut(IValvariaPropertiesForCutsTable table);

        IValvariaPropertyValue CutProperty(IValvariaPropertyInstance property, IValvariaCutDescription cut);

        IValvariaPlot PlotCutProperty(IValvariaPropertyInstance property, IValvariaCutDescription cut);
    }

    public interface IValvariaCutList
    {
        IEnumerable<IValvariaCutDescription> Cuts { get; }

        IValvariaCutDescription CreateCut();
    }

    public interface IValvariaPropertyInstanceList
    {
        IEnumerable<IValvariaPropertyInstance> PropertyInstances { get; }

        IValvariaPropertyInstance CreatePropertyInstance(string propertyName);
    }

    public interface IValvariaPropertiesForCutsTable
    {
        IValvariaCutList Cuts { get; }

        IValvariaPropertyInstanceList Properties { get; }

        IEnumerable<KeyValuePair<IValvariaPropertyInstance, IValvariaPropertyValue>> ValuesForCut(IValvariaCutDescription cut);
    }

    public interface IValvariaGuidePoint
    {
        IValvariaPropertyValue Temperature { get; }

        IValvariaPropertyValue Value { get; }
    }

    public interface IValvariaPlot
    {
        int NumberOfPoints { get; }

        IEnumerable<IValvariaGuidePoint> Values { get; }
    }

    public class ValvariaMCClassWeight
    {
        public string MCParamName { get; set; }
    }

    public class ValvariaMolDistribution
    {
        public string BelongToClass { get; set; }

        public string StructureName { get; set; }
    }

    public interface IValvariaAssayMolecularCharacterization
    {
        Dictionary<string, double> ListRegData { get; }

        int RegStatusFlag { get; }

        IEnumerable<ValvariaMCClassWeight> ListClassWeight { get; }

        IList<ValvariaMolDistribution> ListMolDistribution { get; }
    }
}
