// Stand-in for the host's grid event args and using-only namespaces: GridControlCellEventArgs, DefaultContextMenuEventArgs, DataSourceChangedEventArgs, GridControls.VirtualMode, AAM.GridControls.
using System.Windows.Controls;

namespace BelneLia.TorroRex.GridControls.EventArgs
{
    public class GridControlCellEventArgs : System.EventArgs
    {
        internal GridControlCellEventArgs(GridControlCell gridControlCell)
        {
            GridControlCell = gridControlCell;
        }

        public GridControlCell GridControlCell { get; private set; }
    }

    public class DefaultContextMenuEventArgs : System.EventArgs
    {
        internal DefaultContextMenuEventArgs(GridControl gridControl, bool isOpenFromRowHeader, ContextMenu defaultContextMenu)
        {
            GridControl = gridControl;
            IsOpenFromRowHeader = isOpenFromRowHeader;
            DefaultContextMenu = defaultContextMenu;
        }

        public GridControl GridControl { get; private set; }

        public bool IsOpenFromRowHeader { get; private set; }

        public ContextMenu DefaultContextMenu { get; private set; }
    }

    public class DataSourceChangedEventArgs : System.EventArgs
    {
    }
}

namespace BelneLia.TorroRex.GridControls.VirtualMode
{
    internal class NamespaceMarker
    {
    }
}

namespace AAM.GridControls
{
    internal class NamespaceMarker
    {
    }
}
