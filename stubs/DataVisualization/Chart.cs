// Stand-in for System.Web.UI.DataVisualization.Charting.Chart (the ASP.NET Chart control): holds titles, chart areas
// and series, binds them to a data reader, and draws the bound points plainly with System.Drawing. Binary streaming
// sends the PNG alone; otherwise it writes an <img> (at ImageLocation when set, else the PNG inline) and a <map> with
// an <area> for each point that has a Url or a tooltip.
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Web.UI.WebControls;

namespace System.Web.UI.DataVisualization.Charting
{
    [ParseChildren(true)]
    [PersistChildren(false)]
    public class Chart : WebControl
    {
        private static readonly Color[] Palette =
        {
            Color.FromArgb(65, 140, 240), Color.FromArgb(252, 180, 65), Color.FromArgb(224, 64, 10),
            Color.FromArgb(5, 100, 146), Color.FromArgb(191, 191, 191), Color.FromArgb(26, 59, 105),
            Color.FromArgb(255, 227, 130), Color.FromArgb(18, 156, 221), Color.FromArgb(202, 107, 75),
            Color.FromArgb(0, 92, 219), Color.FromArgb(243, 210, 136), Color.FromArgb(80, 99, 129)
        };

        private class MapArea
        {
            public string Shape;
            public string Coords;
            public string Url;
            public string ToolTip;
        }

        [PersistenceMode(PersistenceMode.InnerProperty)]
        public TitleCollection Titles { get; } = new TitleCollection();

        [PersistenceMode(PersistenceMode.InnerProperty)]
        public ChartAreaCollection ChartAreas { get; } = new ChartAreaCollection();

        [PersistenceMode(PersistenceMode.InnerProperty)]
        public SeriesCollection Series { get; } = new SeriesCollection();

        public object DataSource { get; set; }

        public RenderType RenderType { get; set; } = RenderType.ImageTag;

        public string ImageLocation { get; set; } = "";

        /// <summary>Adds a point to each series for each row of DataSource, from the series' XValueMember and YValueMembers.</summary>
        public override void DataBind()
        {
            base.DataBind();
            // Only an IDataReader is bound in this stub and any other source adds no points,
            // whereas the ASP.NET Chart also binds tables, views and other enumerables.
            IDataReader reader = DataSource as IDataReader;
            if (reader == null)
                return;
            while (reader.Read())
            {
                foreach (Series series in Series)
                {
                    if (series.YValueMembers == "")
                        continue;
                    object x = series.XValueMember == "" ? (object)(series.Points.Count + 1) : reader[series.XValueMember];
                    series.Points.Add(NewPoint(x, series.YValueMembers.Split(',').Select(m => reader[m.Trim()])));
                }
            }
        }

        /// <summary>Makes one series for each value of the group column, with a point for each of its rows.</summary>
        public void DataBindCrossTable(IEnumerable dataSource, string seriesGroupByField, string xField, string yFields, string otherFields)
        {
            // This stub needs an IDataReader and ignores otherFields, whereas the ASP.NET Chart
            // takes any enumerable and maps otherFields onto point properties such as labels and
            // tooltips.
            IDataReader reader = (IDataReader)dataSource;
            while (reader.Read())
            {
                string name = Convert.ToString(reader[seriesGroupByField], CultureInfo.InvariantCulture);
                Series series = Series.FirstOrDefault(s => s.Name == name);
                if (series == null)
                {
                    series = new Series(name);
                    Series.Add(series);
                }
                series.Points.Add(NewPoint(reader[xField], yFields.Split(',').Select(m => reader[m.Trim()])));
            }
        }

        private static DataPoint NewPoint(object x, IEnumerable<object> ys)
        {
            DataPoint point = new DataPoint();
            TypeCode code = x == null ? TypeCode.Empty : Type.GetTypeCode(x.GetType());
            if (code >= TypeCode.SByte && code <= TypeCode.Decimal)
                point.XValue = Convert.ToDouble(x, CultureInfo.InvariantCulture);
            else if (x != null && x != DBNull.Value)
                point.AxisLabel = Convert.ToString(x, CultureInfo.InvariantCulture);
            point.YValues = ys.Select(y => y == null || y == DBNull.Value ? 0 : Convert.ToDouble(y, CultureInfo.InvariantCulture)).ToArray();
            return point;
        }

        protected override void Render(HtmlTextWriter writer)
        {
            int width = Width.IsEmpty ? 300 : (int)Width.Value;
            int height = Height.IsEmpty ? 300 : (int)Height.Value;
            List<MapArea> areas = new List<MapArea>();
            byte[] png;
            using (Bitmap bitmap = new Bitmap(width, height))
            {
                using (Graphics g = Graphics.FromImage(bitmap))
                    Draw(g, width, height, areas);
                using (MemoryStream stream = new MemoryStream())
                {
                    bitmap.Save(stream, ImageFormat.Png);
                    png = stream.ToArray();
                }
            }

            if (RenderType == RenderType.BinaryStreaming)
            {
                HttpResponse response = Context.Response;
                response.Clear();
                response.ContentType = "image/png";
                response.BinaryWrite(png);
                response.End();
                return;
            }

            string mapName = ClientID + "ImageMap";
            writer.AddAttribute(HtmlTextWriterAttribute.Id, ClientID);
            // With no ImageLocation this stub inlines the PNG as a data URI; the ASP.NET Chart
            // instead points the img at a separately served image.
            writer.AddAttribute(HtmlTextWriterAttribute.Src, string.IsNullOrEmpty(ImageLocation) ? "data:image/png;base64," + Convert.ToBase64String(png) : ImageLocation);
            writer.AddAttribute(HtmlTextWriterAttribute.Width, width.ToString(CultureInfo.InvariantCulture));
            writer.AddAttribute(HtmlTextWriterAttribute.Height, height.ToString(CultureInfo.InvariantCulture));
            writer.AddAttribute(HtmlTextWriterAttribute.Alt, "");
            if (areas.Count > 0)
                writer.AddAttribute("usemap", "#" + mapName);
            writer.AddStyleAttribute(HtmlTextWriterStyle.BorderWidth, "0px");
            writer.RenderBeginTag(HtmlTextWriterTag.Img);
            writer.RenderEndTag();

            if (areas.Count == 0)
                return;
            writer.AddAttribute(HtmlTextWriterAttribute.Name, mapName);
            writer.AddAttribute(HtmlTextWriterAttribute.Id, mapName);
            writer.RenderBeginTag(HtmlTextWriterTag.Map);
            foreach (MapArea area in areas)
            {
                writer.WriteLine();
                writer.WriteBeginTag("area");
                writer.WriteAttribute("shape", area.Shape);
                writer.WriteAttribute("coords", area.Coords);
                if (area.Url != "")
                    writer.WriteAttribute("href", area.Url, true);
                if (area.ToolTip != "")
                    writer.WriteAttribute("title", area.ToolTip, true);
                writer.WriteAttribute("alt", area.ToolTip, true);
                writer.Write(HtmlTextWriter.SelfClosingTagEnd);
            }
            writer.WriteLine();
            writer.RenderEndTag();
        }

        private static string Format(double value)
        {
            return value.ToString("0.##", CultureInfo.InvariantCulture);
        }

        private static string Label(DataPoint point)
        {
            return point.AxisLabel != "" ? point.AxisLabel : Format(point.XValue);
        }

        private static Color SeriesColor(Series series, int index)
        {
            return series.Color.IsEmpty ? Palette[index % Palette.Length] : series.Color;
        }

        private static Pen LinePen(Color color, ChartDashStyle style, float width)
        {
            Pen pen = new Pen(color, width);
            if (style == ChartDashStyle.Dash)
                pen.DashStyle = DashStyle.Dash;
            else if (style == ChartDashStyle.Dot)
                pen.DashStyle = DashStyle.Dot;
            else if (style == ChartDashStyle.DashDot)
                pen.DashStyle = DashStyle.DashDot;
            else if (style == ChartDashStyle.DashDotDot)
                pen.DashStyle = DashStyle.DashDotDot;
            return pen;
        }

        private static void AddArea(List<MapArea> areas, Series series, DataPoint point, string shape, params float[] coords)
        {
            // Only #VALY, #VALX, #AXISLABEL and #SER are replaced, with no format suffix; other
            // keywords the ASP.NET Chart supports, such as #PERCENT or #INDEX, stay as literal
            // text.
            string toolTip = (point.ToolTip != "" ? point.ToolTip : series.ToolTip)
                .Replace("#VALY", Format(point.YValues.Length > 0 ? point.YValues[0] : 0))
                .Replace("#VALX", Label(point))
                .Replace("#AXISLABEL", point.AxisLabel)
                .Replace("#SER", series.Name);
            if (point.Url == "" && toolTip == "")
                return;
            areas.Add(new MapArea
            {
                Shape = shape,
                Coords = string.Join(",", coords.Select(c => ((int)Math.Round(c)).ToString(CultureInfo.InvariantCulture))),
                Url = point.Url,
                ToolTip = toolTip
            });
        }

        private static double NiceStep(double range)
        {
            double rough = range / 5;
            double power = Math.Pow(10, Math.Floor(Math.Log10(rough)));
            double step = power;
            foreach (double factor in new double[] { 1, 2, 5, 10 })
            {
                step = factor * power;
                if (step >= rough)
                    break;
            }
            return step;
        }

        private void Draw(Graphics g, int width, int height, List<MapArea> areas)
        {
            g.SmoothingMode = SmoothingMode.AntiAlias;
            g.Clear(Color.White);
            Font font = new Font(FontFamily.GenericSansSerif, 8f);
            float top = 4;
            foreach (Title title in Titles)
            {
                if (string.IsNullOrEmpty(title.Text))
                    continue;
                Font titleFont = title.Font ?? new Font(FontFamily.GenericSansSerif, 10f, FontStyle.Bold);
                SizeF size = g.MeasureString(title.Text, titleFont);
                using (Brush brush = new SolidBrush(title.ForeColor))
                    g.DrawString(title.Text, titleFont, brush, (width - size.Width) / 2, top);
                top += size.Height + 2;
            }

            // The legend: a pie's points, or the series when there are several.
            Series first = Series.FirstOrDefault(s => s.Points.Count > 0);
            bool pie = first != null && (first.ChartType == SeriesChartType.Pie || first.ChartType == SeriesChartType.Doughnut);
            // This stub has no Legends collection and draws this legend by itself, while the
            // ASP.NET Chart draws a legend only for one added to its Legends collection.
            List<KeyValuePair<string, Color>> legend = pie
                ? (first.IsVisibleInLegend ? first.Points.Select((p, i) => new KeyValuePair<string, Color>(Label(p), Palette[i % Palette.Length])).ToList() : new List<KeyValuePair<string, Color>>())
                : Series.Count > 1 ? Series.Where(s => s.IsVisibleInLegend).Select(s => new KeyValuePair<string, Color>(s.Name, SeriesColor(s, Series.IndexOf(s)))).ToList() : new List<KeyValuePair<string, Color>>();
            float bottom = height - 4;
            if (legend.Count > 0)
            {
                float lineHeight = font.GetHeight(g) + 4;
                bottom -= lineHeight;
                float x = 8;
                foreach (KeyValuePair<string, Color> item in legend)
                {
                    using (Brush brush = new SolidBrush(item.Value))
                        g.FillRectangle(brush, x, bottom + 3, 10, 10);
                    g.DrawString(item.Key, font, Brushes.Black, x + 13, bottom + 1);
                    x += 13 + g.MeasureString(item.Key, font).Width + 10;
                }
            }

            ChartArea chartArea = ChartAreas.Count > 0 ? ChartAreas[0] : new ChartArea();
            RectangleF plot = new RectangleF(6, top + 6, width - 16, bottom - top - 6);
            if (pie)
                DrawPie(g, first, plot, font, areas);
            else
                DrawAxes(g, chartArea, plot, font, areas);
        }

        private void DrawPie(Graphics g, Series series, RectangleF plot, Font font, List<MapArea> areas)
        {
            float diameter = Math.Max(Math.Min(plot.Width, plot.Height) - 8, 4);
            float cx = plot.X + plot.Width / 2, cy = plot.Y + plot.Height / 2, r = diameter / 2;
            RectangleF box = new RectangleF(cx - r, cy - r, diameter, diameter);
            double total = series.Points.Sum(p => Math.Abs(p.YValues[0]));
            bool doughnut = series.ChartType == SeriesChartType.Doughnut;
            float start = -90;
            for (int i = 0; i < series.Points.Count; i++)
            {
                DataPoint point = series.Points[i];
                float sweep = total == 0 ? 360f / series.Points.Count : (float)(Math.Abs(point.YValues[0]) / total * 360);
                using (Brush brush = new SolidBrush(Palette[i % Palette.Length]))
                    g.FillPie(brush, box.X, box.Y, box.Width, box.Height, start, Math.Max(sweep, 0.01f));

                List<float> coords = new List<float>();
                float inner = doughnut ? r * 0.6f : 0;
                int steps = Math.Max(2, (int)(sweep / 10) + 1);
                for (int s = 0; s <= steps; s++)
                {
                    double angle = (start + sweep * s / steps) * Math.PI / 180;
                    coords.Add(cx + (float)(r * Math.Cos(angle)));
                    coords.Add(cy + (float)(r * Math.Sin(angle)));
                }
                for (int s = doughnut ? steps : 0; s >= 0; s--)
                {
                    double angle = (start + sweep * s / steps) * Math.PI / 180;
                    coords.Add(cx + (float)(inner * Math.Cos(angle)));
                    coords.Add(cy + (float)(inner * Math.Sin(angle)));
                }
                AddArea(areas, series, point, "poly", coords.ToArray());
                start += sweep;
            }
            if (doughnut)
                g.FillEllipse(Brushes.White, cx - r * 0.6f, cy - r * 0.6f, r * 1.2f, r * 1.2f);

            start = -90;
            Font labelFont = series.Font ?? font;
            using (Brush brush = new SolidBrush(Color.Black))
            {
                foreach (DataPoint point in series.Points)
                {
                    float sweep = total == 0 ? 360f / series.Points.Count : (float)(Math.Abs(point.YValues[0]) / total * 360);
                    double middle = (start + sweep / 2) * Math.PI / 180;
                    string text = Label(point) + (series.IsValueShownAsLabel ? ": " + Format(point.YValues[0]) : "");
                    SizeF size = g.MeasureString(text, labelFont);
                    float lx = cx + (float)(r * 0.8 * Math.Cos(middle)), ly = cy + (float)(r * 0.8 * Math.Sin(middle));
                    g.DrawString(text, labelFont, brush, lx - size.Width / 2, ly - size.Height / 2);
                    start += sweep;
                }
            }
        }

        private void DrawAxes(Graphics g, ChartArea chartArea, RectangleF plot, Font font, List<MapArea> areas)
        {
            List<Series> shown = Series.Where(s => s.ChartType != SeriesChartType.Pie && s.ChartType != SeriesChartType.Doughnut).ToList();
            List<string> categories = new List<string>();
            foreach (Series series in shown)
                foreach (DataPoint point in series.Points)
                    if (!categories.Contains(Label(point)))
                        categories.Add(Label(point));

            bool horizontal = shown.Any(s => s.ChartType == SeriesChartType.Bar);
            List<Series> stacked = shown.Where(s => s.ChartType == SeriesChartType.StackedColumn).ToList();
            List<Series> columns = shown.Where(s => s.ChartType == SeriesChartType.Column || s.ChartType == SeriesChartType.Bar).ToList();

            double max = 0, min = 0;
            foreach (Series series in shown)
                foreach (DataPoint point in series.Points)
                {
                    max = Math.Max(max, point.YValues[0]);
                    min = Math.Min(min, point.YValues[0]);
                }
            foreach (string category in categories)
                max = Math.Max(max, stacked.Sum(s => s.Points.Where(p => Label(p) == category).Sum(p => Math.Max(p.YValues[0], 0))));
            if (max <= min)
                max = min + 1;
            double step = NiceStep(max - min);
            max = Math.Ceiling(max * 1.05 / step) * step;
            min = Math.Floor(min / step) * step;

            List<string> valueLabels = new List<string>();
            for (double v = min; v <= max + step / 2; v += step)
                valueLabels.Add(Format(v));
            float lineHeight = font.GetHeight(g);
            float valueLabelWidth = valueLabels.Max(l => g.MeasureString(l, font).Width);
            float categoryLabelWidth = categories.Count == 0 ? 0 : categories.Max(l => g.MeasureString(l, font).Width);

            // Axis titles: AxisX names the categories, AxisY the values, whichever way the bars run.
            float left = plot.Left + (chartArea.AxisY.Title != "" ? lineHeight + 2 : 0) + (horizontal ? categoryLabelWidth : valueLabelWidth) + 4;
            float bottom = plot.Bottom - (chartArea.AxisX.Title != "" ? lineHeight + 2 : 0) - lineHeight - 4;
            RectangleF area = new RectangleF(left, plot.Top + lineHeight / 2, Math.Max(plot.Right - left - 4, 1), Math.Max(bottom - plot.Top - lineHeight / 2, 1));
            if (chartArea.AxisX.Title != "")
            {
                SizeF size = g.MeasureString(chartArea.AxisX.Title, font);
                g.DrawString(chartArea.AxisX.Title, font, Brushes.Black, area.Left + (area.Width - size.Width) / 2, plot.Bottom - lineHeight);
            }
            if (chartArea.AxisY.Title != "")
            {
                SizeF size = g.MeasureString(chartArea.AxisY.Title, font);
                GraphicsState state = g.Save();
                g.TranslateTransform(plot.Left, area.Top + (area.Height + size.Width) / 2);
                g.RotateTransform(-90);
                g.DrawString(chartArea.AxisY.Title, font, Brushes.Black, 0, 0);
                g.Restore(state);
            }

            // Value positions along the value axis, category slots along the other one.
            Func<double, float> valuePos = v => horizontal
                ? area.Left + (float)((v - min) / (max - min) * area.Width)
                : area.Bottom - (float)((v - min) / (max - min) * area.Height);
            float slot = categories.Count == 0 ? 0 : (horizontal ? area.Height : area.Width) / categories.Count;
            Func<int, float> slotStart = i => horizontal ? area.Bottom - (i + 1) * slot : area.Left + i * slot;

            using (Pen valueGrid = LinePen(chartArea.AxisY.MajorGrid.LineColor, chartArea.AxisY.MajorGrid.LineDashStyle, 1))
            {
                for (int i = 0; i < valueLabels.Count; i++)
                {
                    float pos = valuePos(min + i * step);
                    SizeF size = g.MeasureString(valueLabels[i], font);
                    if (horizontal)
                    {
                        if (chartArea.AxisY.MajorGrid.LineDashStyle != ChartDashStyle.NotSet)
                            g.DrawLine(valueGrid, pos, area.Top, pos, area.Bottom);
                        g.DrawString(valueLabels[i], font, Brushes.Black, pos - size.Width / 2, area.Bottom + 2);
                    }
                    else
                    {
                        if (chartArea.AxisY.MajorGrid.LineDashStyle != ChartDashStyle.NotSet)
                            g.DrawLine(valueGrid, area.Left, pos, area.Right, pos);
                        g.DrawString(valueLabels[i], font, Brushes.Black, area.Left - size.Width - 2, pos - size.Height / 2);
                    }
                }
            }
            using (Pen categoryGrid = LinePen(chartArea.AxisX.MajorGrid.LineColor, chartArea.AxisX.MajorGrid.LineDashStyle, 1))
            {
                for (int i = 0; i < categories.Count; i++)
                {
                    float middle = slotStart(i) + slot / 2;
                    SizeF size = g.MeasureString(categories[i], font);
                    if (horizontal)
                    {
                        if (chartArea.AxisX.MajorGrid.LineDashStyle != ChartDashStyle.NotSet)
                            g.DrawLine(categoryGrid, area.Left, middle, area.Right, middle);
                        g.DrawString(categories[i], font, Brushes.Black, area.Left - size.Width - 2, middle - size.Height / 2);
                    }
                    else
                    {
                        if (chartArea.AxisX.MajorGrid.LineDashStyle != ChartDashStyle.NotSet)
                            g.DrawLine(categoryGrid, middle, area.Top, middle, area.Bottom);
                        g.DrawString(categories[i], font, Brushes.Black, middle - size.Width / 2, area.Bottom + 2);
                    }
                }
            }
            g.DrawLine(Pens.Black, area.Left, area.Top, area.Left, area.Bottom);
            g.DrawLine(Pens.Black, area.Left, area.Bottom, area.Right, area.Bottom);
            if (chartArea.BorderDashStyle != ChartDashStyle.NotSet)
                using (Pen border = LinePen(Color.Black, chartArea.BorderDashStyle, 1))
                    g.DrawRectangle(border, area.Left, area.Top, area.Width, area.Height);

            // Columns and bars side by side in each slot, stacked columns on top of each other, lines through the slot middles.
            int groups = columns.Count + (stacked.Count > 0 ? 1 : 0);
            float barWidth = groups == 0 ? 0 : slot * 0.8f / groups;
            Dictionary<string, double> stackTops = new Dictionary<string, double>();
            foreach (Series series in shown)
            {
                Color color = SeriesColor(series, Series.IndexOf(series));
                Font labelFont = series.Font ?? font;
                int group = series.ChartType == SeriesChartType.StackedColumn ? columns.Count : columns.IndexOf(series);
                List<PointF> line = new List<PointF>();
                foreach (DataPoint point in series.Points)
                {
                    int i = categories.IndexOf(Label(point));
                    double value = point.YValues[0];
                    string text = Format(value);
                    SizeF textSize = g.MeasureString(text, labelFont);
                    if (series.ChartType == SeriesChartType.Line)
                    {
                        PointF p = new PointF(slotStart(i) + slot / 2, valuePos(value));
                        line.Add(p);
                        float size = Math.Max(series.MarkerSize, 8);
                        AddArea(areas, series, point, "rect", p.X - size / 2, p.Y - size / 2, p.X + size / 2, p.Y + size / 2);
                        if (series.IsValueShownAsLabel)
                            using (Brush brush = new SolidBrush(series.LabelForeColor))
                                g.DrawString(text, labelFont, brush, p.X - textSize.Width / 2, p.Y - textSize.Height - 3);
                        continue;
                    }

                    // Every type other than Line, Pie and Doughnut reaches this point and is drawn
                    // as a bar in this stub, where the ASP.NET Chart draws areas, points, splines
                    // and the rest each in its own style.
                    double baseValue = 0;
                    if (series.ChartType == SeriesChartType.StackedColumn)
                    {
                        stackTops.TryGetValue(Label(point), out baseValue);
                        stackTops[Label(point)] = baseValue + value;
                    }
                    float from = valuePos(baseValue), to = valuePos(baseValue + value);
                    float across = slotStart(i) + slot * 0.1f + group * barWidth;
                    RectangleF bar = horizontal
                        ? new RectangleF(Math.Min(from, to), across, Math.Abs(to - from), barWidth)
                        : new RectangleF(across, Math.Min(from, to), barWidth, Math.Abs(to - from));
                    using (Brush brush = new SolidBrush(color))
                        g.FillRectangle(brush, bar);
                    if (!series.BorderColor.IsEmpty && series.BorderDashStyle != ChartDashStyle.NotSet && series.BorderWidth > 0)
                        using (Pen pen = LinePen(series.BorderColor, series.BorderDashStyle, series.BorderWidth))
                            g.DrawRectangle(pen, bar.X, bar.Y, bar.Width, bar.Height);
                    AddArea(areas, series, point, "rect", bar.Left, bar.Top, bar.Right, bar.Bottom);
                    if (series.IsValueShownAsLabel)
                        using (Brush brush = new SolidBrush(series.LabelForeColor))
                        {
                            if (horizontal)
                                g.DrawString(text, labelFont, brush, bar.Right + 2, bar.Top + (bar.Height - textSize.Height) / 2);
                            else if (series.ChartType == SeriesChartType.StackedColumn)
                                g.DrawString(text, labelFont, brush, bar.Left + (bar.Width - textSize.Width) / 2, bar.Top + (bar.Height - textSize.Height) / 2);
                            else
                                g.DrawString(text, labelFont, brush, bar.Left + (bar.Width - textSize.Width) / 2, bar.Top - textSize.Height - 1);
                        }
                }

                if (line.Count > 1)
                    using (Pen pen = new Pen(color, Math.Max(series.BorderWidth, 2)))
                        g.DrawLines(pen, line.ToArray());
                if (series.MarkerStyle != MarkerStyle.None)
                {
                    float size = series.MarkerSize;
                    using (Brush fill = new SolidBrush(series.MarkerColor.IsEmpty ? color : series.MarkerColor))
                    using (Pen edge = new Pen(series.MarkerBorderColor.IsEmpty ? color : series.MarkerBorderColor))
                        foreach (PointF p in line)
                        {
                            // Only circles and squares are drawn, so any other MarkerStyle shows
                            // as a square, unlike the ASP.NET Chart's diamonds, triangles, crosses
                            // and stars.
                            if (series.MarkerStyle == MarkerStyle.Circle)
                            {
                                g.FillEllipse(fill, p.X - size / 2, p.Y - size / 2, size, size);
                                g.DrawEllipse(edge, p.X - size / 2, p.Y - size / 2, size, size);
                            }
                            else
                            {
                                g.FillRectangle(fill, p.X - size / 2, p.Y - size / 2, size, size);
                                g.DrawRectangle(edge, p.X - size / 2, p.Y - size / 2, size, size);
                            }
                        }
                }
            }
        }
    }
}
