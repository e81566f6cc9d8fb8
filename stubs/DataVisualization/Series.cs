// Stand-in for Series, DataPoint and their collections of System.Web.UI.DataVisualization.Charting (ASP.NET Chart
// control): a named series of points, its drawing style and its custom attributes (series["LabelStyle"]).
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;

namespace System.Web.UI.DataVisualization.Charting
{
    public class DataPoint
    {
        public double XValue { get; set; }
        public double[] YValues { get; set; } = new double[] { 0 };
        public string AxisLabel { get; set; } = "";
        public string Url { get; set; } = "";
        public string ToolTip { get; set; } = "";
    }

    /// <summary>
    /// Only Collection's own members here; the library's DataPointCollection also has AddXY, AddY
    /// and DataBind.
    /// </summary>
    public class DataPointCollection : Collection<DataPoint>
    {
    }

    public class Series : ChartNamedElement
    {
        private readonly Dictionary<string, string> customProperties = new Dictionary<string, string>();

        public Series()
        {
        }

        public Series(string name)
        {
            Name = name;
        }

        public string this[string name]
        {
            get { return customProperties.TryGetValue(name, out string value) ? value : null; }
            set { customProperties[name] = value; }
        }

        public SeriesChartType ChartType { get; set; } = SeriesChartType.Column;
        public DataPointCollection Points { get; } = new DataPointCollection();
        public string XValueMember { get; set; } = "";
        public string YValueMembers { get; set; } = "";
        public bool IsValueShownAsLabel { get; set; }
        public bool IsVisibleInLegend { get; set; } = true;
        public Color LabelForeColor { get; set; } = Color.Black;
        /// <summary>
        /// Starts null in this stub, whereas the library's Series starts with a default 8 pt label
        /// font.
        /// </summary>
        public Font Font { get; set; }
        public string ToolTip { get; set; } = "";
        public Color Color { get; set; } = Color.Empty;
        public Color BackSecondaryColor { get; set; } = Color.Empty;
        public GradientStyle BackGradientStyle { get; set; }
        public Color BorderColor { get; set; } = Color.Empty;
        public int BorderWidth { get; set; } = 1;
        public ChartDashStyle BorderDashStyle { get; set; } = ChartDashStyle.Solid;
        public MarkerStyle MarkerStyle { get; set; }
        public int MarkerSize { get; set; } = 5;
        public Color MarkerColor { get; set; } = Color.Empty;
        public Color MarkerBorderColor { get; set; } = Color.Empty;
    }

    public class SeriesCollection : ChartNamedElementCollection<Series>
    {
    }
}
