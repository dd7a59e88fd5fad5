// Stand-in for the host's options and the case's PIMS tables, for the example host: ValvariaOptions with their defaults, ValvariaPIMSTables.
using System.Collections.Generic;

namespace BelneLia.TorroRex.Infrastructure
{
    // The defaults: no PIMS branch chosen, dialogs kept off the task bar, the host's own engine.
    public class ValvariaOptions : IValvariaOptions
    {
        public string CurrentPimsBranch
        {
            get { return string.Empty; }
        }

        public bool IsShowDialogOnTaskBar
        {
            get { return false; }
        }

        public VALVARIARunMode RunMode
        {
            get { return VALVARIARunMode.Bravilio; }
        }
    }

    public class ValvariaPIMSTables : IValvariaPIMSTables
    {
        public IList<IValvariaPIMSTableAssay> PIMSTableAssays { get; } = new List<IValvariaPIMSTableAssay>();
    }
}
