// Stand-in for the chart elements of System.Web.UI.DataVisualization.Charting (ASP.NET Chart control): titles,
// chart areas with their axes and grids, and the named collections that hold them.
using System.Collections.ObjectModel;
using System.Drawing;
using System.Linq;

namespace System.Web.UI.DataVisualization.Charting
{
    public abstract class ChartNamedElement
    {
        public string Name { get; set; } = "";
    }

    /// <summary>
    /// Names are not checked when an element is added here; the Chart control gives an element with
    /// an empty name a unique one and throws on a duplicate name.
    /// </summary>
    public class ChartNamedElementCollection<T> : Collection<T> where T : ChartNamedElement
    {
        public T this[string name]
        {
            get
            {
                T item = this.FirstOrDefault(x => x.Name == name);
                if (item == null)
                    throw new ArgumentException(string.Format("A chart element with the name '{0}' could not be found in the '{1}'.", name, GetType().Name));
                return item;
            }
        }
    }

    public class Title : ChartNamedElement
    {
        public string Text { get; set; } = "";
        public Font Font { get; set; }
        public Color ForeColor { get; set; } = Color.Black;
    }

    public class TitleCollection : ChartNamedElementCollection<Title>
    {
    }

    public class Grid
    {
        public Color LineColor { get; set; } = Color.Black;
        public ChartDashStyle LineDashStyle { get; set; } = ChartDashStyle.Solid;
    }

    public class Axis
    {
        public string Title { get; set; } = "";
        public double Interval { get; set; }
        public Grid MajorGrid { get; } = new Grid();
    }

    public class ChartArea : ChartNamedElement
    {
        public Axis AxisX { get; } = new Axis();
        public Axis AxisY { get; } = new Axis();
        public ChartDashStyle BorderDashStyle { get; set; } = ChartDashStyle.NotSet;
    }

    public class ChartAreaCollection : ChartNamedElementCollection<ChartArea>
    {
    }
}
