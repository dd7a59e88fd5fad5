// Stand-in for the host's plot control enums: GraphElementPosition, GraphTitlePosition, AnnotationZOrder, AnnotationRelativeTo, LabelOrientation, LineStyle, SymbolStyle, PlotAxesStyle, PlotAxisDataType, PlotAxisID, PlotAxisScaling, PlotAxisVisualElements, PlotDataSourceType, PlotSeriesVisualElements.
using System;

namespace BelneLia.Visualisation.Controls.Plot
{
    // A position is a set of parts (side, inside/outside, floating, hidden); the module adds and
    // removes Hidden with | and &~ and tests FloatingNorthWest with HasFlag.
    [Flags]
    public enum GraphElementPosition
    {
        Top = 1,
        Bottom = 2,
        Left = 4,
        Right = 8,
        Middle = 16,
        Inside = 32,
        Outside = 64,
        Floating = 128,
        Hidden = 256,

        TopLeft = Top | Left,
        TopCentre = Top | Middle,
        TopCenter = TopCentre,
        TopRight = Top | Right,
        BottomRight = Bottom | Right,
        LeftOrBelow = Bottom | Left,
        InsideTopLeft = Inside | Top | Left,
        InsideLeftTop = InsideTopLeft,
        InsideTopRight = Inside | Top | Right,
        InsideBottomRight = Inside | Bottom | Right,
        GraphElementPositionWithinBottomRight = InsideBottomRight,
        GraphElementPositionWithinRightCenter = Inside | Right | Middle,
        OutsideTopCenter = Outside | Top | Middle,
        OutsideTopRight = Outside | Top | Right,
        BottomLeftOutside = Outside | Bottom | Left,
        BottomLeftOutsideBottom = BottomLeftOutside,
        FloatingNorthWest = Floating | Top | Left,
        FloatingInsidePlotArea = FloatingNorthWest
    }

    public enum GraphTitlePosition
    {
        SouthEast
    }

    public enum AnnotationZOrder
    {
        Background,
        Back = Background,
        AboveSeries,
        BelowAnnotationsAboveSeries = AboveSeries,
        AboveAll,
        ZOrderLegend = AboveAll
    }

    public enum AnnotationRelativeTo
    {
        PlotArea,
        AnnotationRelativeToPlotArea = PlotArea,
        GraphArea = PlotArea,
        Graph,
        Chart = Graph,
        RelativeToPlotCanvas = Graph
    }

    public enum LabelOrientation
    {
        Horizontal,
        Vertical
    }

    public enum LineStyle
    {
        Solid,
        SolidLine = Solid,
        LineStyleSingle = Solid,
        None,
        NoLine = None,
        LineStyleNone = None,
        HiddenLine = None
    }

    public enum SymbolStyle
    {
        None,
        NoSymbol = None,
        SymbolNone = None,
        Circle,
        Round = Circle,
        RoundWithLine = Circle,
        Square,
        Diamond,
        SymbolDiamond = Diamond,
        Star5
    }

    public enum PlotAxesStyle
    {
        Default,
        Normal = Default,
        Linear = Default,
        X1Y1 = Default,
        AxesStyleBoxed,
        Limits = AxesStyleBoxed,
        PlotDisplayBorder = AxesStyleBoxed,
        Embedded = AxesStyleBoxed,
        CrossAxes,
        TopRightOnly_NoAxesLine
    }

    public enum PlotAxisDataType
    {
        Numeric,
        ContinuousData = Numeric,
        Category,
        Enumeration = Category
    }

    // Every plot has one horizontal axis (read by the base view model as Bottom), one primary
    // vertical axis (Left) and one secondary vertical axis (Right); each plot names them its way.
    public enum PlotAxisID
    {
        Default,
        Bottom,
        X1 = Bottom,
        PrimaryX = Bottom,
        AxisX = Bottom,
        AxisA1 = Bottom,
        Primary = Bottom,
        Top = Bottom,
        Left,
        Y1 = Left,
        PrimaryY = Left,
        AxisY = Left,
        AxisA2 = Left,
        LeftWithIsoZones = Left,
        LeftSecondary = Left,
        Secondary1 = Left,
        Right,
        Y2 = Right,
        RightZone1 = Right,
        AxisTopAndRight2 = Right,
        XAndYAxesInEveryX1Y1GraphView
    }

    public enum PlotAxisScaling
    {
        Linear,
        Auto = Linear,
        Automatic = Linear,
        Normal = Linear,
        AxisScalingLinear = Linear,
        Manual_Range,
        ManualScaling = Manual_Range,
        UserDefined = Manual_Range,
        CustomScaling = Manual_Range,
        Logarithmic
    }

    public enum PlotAxisVisualElements
    {
        Edge,
        AxisLine = Edge,
        ElementFrame = Edge,
        Border = Edge,
        GraphEdge = Edge,
        Labels,
        AxisLabels = Labels,
        ElementLabelGlyphs = Labels,
        LabelStroke = Labels,
        Title,
        AxisTitle = Title,
        ElementTitleGlyphs = Title,
        Label = Title,
        MajorGridLines,
        GridMajor = MajorGridLines,
        ElementMajorGridLines = MajorGridLines,
        MinorGridLines,
        GridMinor = MinorGridLines,
        ElementMinorGridLines = MinorGridLines,
        MajorTicks,
        ElementMajorTicks = MajorTicks,
        MinorTicks,
        ElementMinorTicks = MinorTicks
    }

    public enum PlotDataSourceType
    {
        DataStore,
        Array = DataStore,
        ArrayPoint = DataStore,
        DataPoints = DataStore,
        Point = DataStore,
        NumericData = DataStore,
        Result = DataStore,
        DataSourceMassFlow = DataStore,
        Matrix,
        Functional
    }

    public enum PlotSeriesVisualElements
    {
        Legend,
        LegendItem = Legend,
        ElementLegendEntryMarker = Legend,
        Line,
        ConnectingLine = Line,
        Symbol,
        Symbols = Symbol,
        Label,
        HorizontalErrorBars
    }
}
