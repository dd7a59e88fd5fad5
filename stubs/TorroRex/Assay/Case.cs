// Stand-in for the host's case and document: IValvariaCase, its PIMS tables, IValvariaDocument, IValvariaOptions, VALVARIARunMode.
using System.Collections.Generic;
using BelneLia.TorroRex.Infrastructure;

namespace BelneLia.TorroRex.Infrastructure
{
    public enum VALVARIARunMode
    {
        Bravilio,
        HYSYS,
    }

    public enum VALVARIACutCrudesTowerCutType
    {
        Feed,
        Distillate,
    }

    public interface IValvariaCutCrudesCut
    {
        string Name { get; }

        VALVARIACutCrudesTowerCutType Type { get; }
    }

    public interface IValvariaCutCrudesCutList
    {
        IEnumerable<IValvariaCutCrudesCut> Cuts { get; }
    }

    public interface IValvariaCutCrudesTower
    {
        string Name { get; }

        IValvariaCutCrudesCutList CutList { get; }
    }

    public interface IValvariaCutCrudesTowerList
    {
        IEnumerable<IValvariaCutCrudesTower> Towers { get; }
    }

    public interface IValvariaCutCrudes
    {
        IValvariaCutCrudesTowerList TowerList { get; }
    }

    public interface IValvariaPIMSTableAssay
    {
        string PIMSTableAssayName { get; }

        IValvariaCutCrudes CutCrudes { get; }
    }

    public interface IValvariaPIMSTables
    {
        IList<IValvariaPIMSTableAssay> PIMSTableAssays { get; }
    }

    public interface IValvariaCase
    {
        IEnumerable<IValvariaAssay> Assays { get; }

        IValvariaUnitSet CurrentUnits { get; }

        IValvariaPIMSTables PIMSTables { get; }

        IValvariaAssay FindAssay(string name);
    }

    public interface IValvariaOptions
    {
        string CurrentPimsBranch { get; }

        bool IsShowDialogOnTaskBar { get; }

        VALVARIARunMode RunMode { get; }
    }
}

namespace BelneLia.TorroRex.UI.Infrastructure
{
    public interface IValvariaDocument
    {
        IValvariaCase GetCurrentCase();
    }
}
