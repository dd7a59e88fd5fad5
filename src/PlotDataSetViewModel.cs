/*
 * Holds fixed colours for kinds of plot data series, plus a property bag of inputs for setting up
 * a graph. Each colour getter returns a named WPF colour. MicrocutDataSeriesColor and
 * DataSeriesColorN both return Green.
 */
namespace BelneLia.TorroRex.PlotScreen
{
    using BelneLia.TorroRex.UI.Infrastructure;
    using System;
    using System.Collections.Generic;
    using System.Windows.Media;


    public class PredefinedDataSeriesColor
    {
       public static Color RawcutDataSeriesColor
        {
            get {  return Colors.Gray; }
        }

       public static Color MicrocutDataSeriesColor
       {
           get { return Colors.Green; }
       }


       public static Color CaculatedcutDataSeriesColor
       {
           get { return Colors.Blue; }
       }


        public static Color DataSeriesColorP
        {
            get { return Colors.Red; }
        }
        public static Color DataSeriesColorN
        {
            get { return Colors.Green; }
        }

        public static Color DataSeriesColorA
        {
            get { return Colors.Blue; }
        }
    }

    /// <summary>
    /// All members are plain settable properties with no defaults, so the lists stay null until a
    /// caller assigns them.
    /// </summary>
    public class InitGraphParameters
    {
        public List<Guid> AssayUuidList { get; set; }
        public List<PlotProperty> Proplist { get; set; }
        public List<MCSegmentObject> selectedMcSegments { get; set; }
        public Boolean IsMCNodeMode { get; set; }
        public List<String> NameListOfSelectedClass { get; set; }
        public Boolean IsDirty { get; set; }
    }
}
