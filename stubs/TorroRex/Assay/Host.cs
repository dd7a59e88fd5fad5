// Stand-in for the host's document and case objects, for the example host: ValvariaCase, ValvariaDocument.
using System.Collections.Generic;
using System.Linq;
using BelneLia.TorroRex.Infrastructure;

namespace BelneLia.TorroRex.Infrastructure
{
    public class ValvariaCase : IValvariaCase
    {
        public List<IValvariaAssay> AssayList { get; } = new List<IValvariaAssay>();

        public IEnumerable<IValvariaAssay> Assays
        {
            get { return AssayList; }
        }

        public IValvariaUnitSet CurrentUnits { get; set; }

        public IValvariaPIMSTables PIMSTables { get; set; }

        public IValvariaAssay FindAssay(string name)
        {
            return AssayList.FirstOrDefault(a => a.Name == name);
        }
    }
}

namespace BelneLia.TorroRex.UI.Infrastructure
{
    public class ValvariaDocument : IValvariaDocument
    {
        public IValvariaCase CurrentCase { get; set; }

        public IValvariaCase GetCurrentCase()
        {
            return CurrentCase;
        }
    }
}
