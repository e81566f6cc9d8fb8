// Stand-in for the enumerations of System.Web.UI.DataVisualization.Charting (ASP.NET Chart control) that the pages set.
namespace System.Web.UI.DataVisualization.Charting
{
    public enum RenderType
    {
        ImageTag,
        ImageMap,
        BinaryStreaming
    }

    public enum SeriesChartType
    {
        Bar = 7,
        StackedColumn = 11,
        Column = 10,
        Line = 3,
        Pie = 17,
        Doughnut = 18
    }

    public enum ChartDashStyle
    {
        NotSet,
        Dash,
        DashDot,
        DashDotDot,
        Dot,
        Solid
    }

    public enum GradientStyle
    {
        None,
        LeftRight,
        TopBottom,
        Center,
        DiagonalLeft,
        DiagonalRight,
        HorizontalCenter,
        VerticalCenter
    }

    /// <summary>
    /// Only three markers here; the library's MarkerStyle also has Diamond, Triangle, Cross and
    /// star shapes.
    /// </summary>
    public enum MarkerStyle
    {
        None,
        Square,
        Circle
    }
}
