// Stand-in for the host's Prism events and their arguments (BelneLia.TorroRex.UI.Infrastructure).
using System;
using System.Collections.Generic;
using BelneLia.Visualisation.CommonShell;
using BelneLia.Visualisation.Controls.Plot;
using Infragistics.Windows.Ribbon;
using Microsoft.Practices.Composite.Presentation.Events;

namespace BelneLia.TorroRex.UI.Infrastructure
{
    public enum VALVARIAAssayChangedType
    {
        UNKNOWN,
        Unkown,
        Nothing,
        Create,
        Created,
        CreateGenerated,
        Duplicated,
        Delete,
        Deleted,
        DELETED,
        DeleteAssay,
        AssayDeleted,
        DeleteAndRenamed,
        CopiedAndDeleted,
        Remove,
        Removed,
        AllDisappear,
        Rename,
        Renamed,
        AssayRename,
        NameChange,
        Modify,
        Modified,
        SourceChange,
        Property,
        ASSAYPROPERTYCHANGED,
        AssayPropertyUpdate,
        AssayBlendComponentUpdate,
        AssayCutDefinationChanged,
        Characterize,
        Characterized,
        Characterization,
        CharacterizationStateChanged,
        Sensitivity,
        SimResult,
        Hidden,
        Visible,
        SelectionChanged,
        GravityChanged,
        VLEDataChanged,
        UserUnitSetChanged,
        GLOBALUNITSETCHANGED,
        REGDATACHANGED,
        RECUTFORWHOLECRUDE,
        MCChanged,
        MCAffectChanged,
        MCUnaffectChanged,
        GenericMCAfffectedChanged,
        OnName,
        OnImportData,
        OnBlendAssaysData,
        OnCreateAssay,
        OnEditAssay,
        OnSaveDuplicateAs,
        OnOpenAssay,
    }

    public class VALVARIAAssayChangeEventArgs : EventArgs
    {
        public VALVARIAAssayChangeEventArgs()
        {
            AssaysID = new List<Guid>();
        }

        public List<Guid> AssaysID { get; set; }

        public VALVARIAAssayChangedType ChangedType { get; set; }
    }

    public class VALVARIAAssayChangeEvent : CompositePresentationEvent<VALVARIAAssayChangeEventArgs>
    {
    }

    public class VALVARIACloseScreensEventArgs : EventArgs
    {
        public VALVARIACloseScreensEventArgs()
        {
            PaneNames = new List<string>();
        }

        public List<string> PaneNames { get; private set; }
    }

    public class VALVARIACloseScreensEvent : CompositePresentationEvent<VALVARIACloseScreensEventArgs>
    {
    }

    public class VALVARIAGlobalUnitSetChangedEventArgs : EventArgs
    {
    }

    public class VALVARIAGlobalUnitSetChangedEvent : CompositePresentationEvent<VALVARIAGlobalUnitSetChangedEventArgs>
    {
    }

    public class VALVARIAPropertyChangeEventArgs : EventArgs
    {
    }

    public class VALVARIAPropertyChangeEvent : CompositePresentationEvent<VALVARIAPropertyChangeEventArgs>
    {
    }

    public class VALVARIAPropertyCustomizationEventArgs : EventArgs
    {
        public string PropertyName { get; set; }
    }

    public class VALVARIAPropertyCustomizationEvent : CompositePresentationEvent<VALVARIAPropertyCustomizationEventArgs>
    {
    }

    public class ShowPlotTabItemEventArgs : EventArgs
    {
        public ScreenSubject ScreenSubject { get; set; }

        public XamRibbon PlotTabItemRibbon { get; set; }

        public PlotCtrl PlotControl { get; set; }

        public bool CreateNewTab { get; set; }

        public Guid AssayId { get; set; }
    }

    public class VALVARIAShowPlotTabItemEvent : CompositePresentationEvent<ShowPlotTabItemEventArgs>
    {
    }

    public class VALVARIAUpdatePlotGalleryEventArgs : EventArgs
    {
        public Guid MCAssayID { get; set; }
    }

    public class VALVARIAUpdatePlotGalleryEvent : CompositePresentationEvent<VALVARIAUpdatePlotGalleryEventArgs>
    {
    }

    public class AFAMMCRegressionResultsUpdatedEventArgs : EventArgs
    {
        public AFAMMCRegressionResultsUpdatedEventArgs()
        {
            AssayIDLst = new List<Guid>();
        }

        public List<Guid> AssayIDLst { get; set; }
    }

    public class AFAMMCRegressionResultsUpdatedEvent : CompositePresentationEvent<AFAMMCRegressionResultsUpdatedEventArgs>
    {
    }

    public class AFAMMCRunModeChangedEventArgs : EventArgs
    {
        public AFAMMCRunModeChangedEventArgs()
        {
            AssayIDLst = new List<Guid>();
        }

        public List<Guid> AssayIDLst { get; set; }
    }

    public class AFAMMCRunModeChangedEvent : CompositePresentationEvent<AFAMMCRunModeChangedEventArgs>
    {
    }
}
