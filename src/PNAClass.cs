namespace BelneLia.TorroRex.PlotScreen
{
    /// <summary>
    /// A PNA class of the mol-dist plots: its key name and whether its series are shown.
    /// </summary>
    public class PNAClass
    {
        public string Name { get; set; }

        public bool IsChecked { get; set; }
    }
}
