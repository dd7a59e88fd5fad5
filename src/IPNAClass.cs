/*
 * Contract for a collection of PNAClass items with lookups between class names and display strings
 * in both directions.
 */
using System.Collections.ObjectModel;

namespace BelneLia.TorroRex.PlotScreen
{
    public interface IPNAClass
    {
        ObservableCollection<PNAClass> PNAClasses { get; set; }

        string GetDisplayStringByClass(string ClassName);

        string GetClassNameByDisplayString(string DisplayString);
    }
}
