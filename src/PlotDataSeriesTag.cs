namespace BelneLia.TorroRex.PlotScreen
{
    using BelneLia.TorroRex.Infrastructure;
    using BelneLia.TorroRex.UI.Infrastructure;
    using BelneLia.Visualisation.Controls.Plot;
    using System;
    using System.Collections.Generic;
    using System.Windows.Media;

    #region DataSeriesTag
    public class PlotDataSeriesTag
    {
        /// <summary>
        /// Gets or sets the assay.
        /// </summary>
        /// <value>
        /// The assay.
        /// </value>
        public IValvariaAssay Assay { get; set; }

        /// <summary>
        /// Gets or sets the data series flag: 0--Assay,1--normal, 2--PlotCut, other--MICROCUT
        /// </summary>
        /// <value>
        /// The type of the series.
        /// </value>
        public int SeriesType { get; set; }

        /// <summary>
        /// 固定的，标志数据系列的显示类型，不允许被user设定为dataseriesAlwaysShow
        /// </summary>
        public bool IsDataSeriesAlwaysHidden { get; set; }
        /// <summary>
        /// 固定的，标志图例的显示类型，不允许被user设定为dataseriesAlwaysShow
        /// </summary>
        public bool IsLegendAlwaysHidden { get; set; }

        /// <summary>
        /// Gets or sets the property instance.
        /// </summary>
        /// <value>
        /// The property instance.
        /// </value>
        public IValvariaPropertyInstance PropertyInstance { get; set; }

        public PlotProperty plotProperty { get; set; }

        /// <summary>
        /// Gets or sets the default lable string.
        /// Convention: 
        /// Property Name-ASSAY(UOM-Basis-MASTERorWORKING-(if BASIS_1 && there are BASIS_1/2 blend property))
        /// </summary>
        /// <value>
        /// The default lable string.
        /// </value>
        public string DefaultLableString { get; set; }

        
        /// <summary>
        /// Default ColorDict
        /// color=defaultDict[propertyname_unit_basis] or customData
        /// </summary>
        public Dictionary<string, Color> UserSelectedBrushDict = new Dictionary<string, Color>();
        public Dictionary<string, Color> UserSelectedBrush2Dict = new Dictionary<string, Color>();

        /// <summary>
        /// Gets or sets the userdefined brush.
        /// </summary>
        /// <value>
        /// The userdefined brush.
        /// </value>
        public SolidColorBrush UserdefinedBrush;

    }

    public class ParamForColorsAutoAssigned
    {
        public Guid uuid { get; set; }
        public DataSeriesType dst { get; set; }

        public string para { get; set; }
    }

    public class SeriesTagObject
    {
        public SeriesPlotType seriesType = SeriesPlotType.None;
        public IValvariaAssay assay;
        public PlotProperty plotProperty;
        public PlotCut plotCut;
        public string originalLable = string.Empty;
        /// <summary>
        /// Only the values 1 and 2 are meaningful.
        /// </summary>
        public int AxisYNumber = 1; // 1: Y1 axis; 2: Y2 axis
        public ParamForColorsAutoAssigned colorparam;
        public string originalColorParameterString = string.Empty;
        public List<IGraphAnnotation> annotationList = new List<IGraphAnnotation>();
    }

    #endregion
}
