// Stand-in for Microsoft.Reporting.WebForms.LocalReport (Microsoft Report Viewer): the .rdlc that ReportPath names,
// its data sources and drillthrough parameters; Render("Image", ...) draws the report's table of rows as a PNG.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Web.Hosting;
using System.Xml.Linq;

namespace Microsoft.Reporting.WebForms
{
    public class LocalReport
    {
        public LocalReport()
        {
            DataSources = new Collection<ReportDataSource>();
            OriginalParametersToDrillthrough = new List<ReportParameter>();
        }

        public string ReportPath { get; set; }

        public Collection<ReportDataSource> DataSources { get; private set; }

        public IList<ReportParameter> OriginalParametersToDrillthrough { get; private set; }

        public byte[] Render(string format, string deviceInfo, out string mimeType, out string encoding, out string fileNameExtension, out string[] streams, out Warning[] warnings)
        {
            // Only "Image" is accepted here; Report Viewer also renders formats such as PDF, Excel
            // and Word.
            if (!string.Equals(format, "Image", StringComparison.OrdinalIgnoreCase))
            {
                throw new NotSupportedException("Rendering format not supported: " + format);
            }

            ReportDefinition def = LoadDefinition();
            List<LaidOutRow> rows = def.Lay(DataSources);

            double pageWidth = def.PageWidth > 0 ? def.PageWidth : 8.5;
            double pageHeight = def.PageHeight > 0 ? def.PageHeight : 11;
            double marginLeft = 0, marginTop = 0;
            // Of the device info, only PageWidth, PageHeight, MarginLeft and MarginTop are read.
            if (!string.IsNullOrEmpty(deviceInfo))
            {
                XElement info = XElement.Parse(deviceInfo);
                pageWidth = Size(info, "PageWidth", pageWidth);
                pageHeight = Size(info, "PageHeight", pageHeight);
                marginLeft = Size(info, "MarginLeft", marginLeft);
                marginTop = Size(info, "MarginTop", marginTop);
            }

            byte[] png;
            // The image is always a PNG at 96 dpi, whatever OutputFormat the device info asks for;
            // Report Viewer's Image format gives TIFF unless OutputFormat names another.
            using (Bitmap bitmap = new Bitmap(Pixels(pageWidth), Pixels(pageHeight)))
            using (Graphics g = Graphics.FromImage(bitmap))
            using (Font font = new Font(FontFamily.GenericSansSerif, 8))
            using (MemoryStream stream = new MemoryStream())
            {
                bitmap.SetResolution(96, 96);
                g.Clear(Color.White);
                int y = Pixels(marginTop);
                foreach (LaidOutRow row in rows)
                {
                    int x = Pixels(marginLeft);
                    int height = Pixels(row.Height);
                    for (int i = 0; i < row.Cells.Count && i < def.ColumnWidths.Count; i++)
                    {
                        int width = Pixels(def.ColumnWidths[i]);
                        g.DrawRectangle(Pens.Gray, x, y, width, height);
                        g.DrawString(row.Cells[i].Text, font, row.Cells[i].Action >= 0 ? Brushes.Blue : Brushes.Black, new RectangleF(x + 2, y + 2, width - 4, height - 4));
                        x += width;
                    }
                    y += height;
                }
                bitmap.Save(stream, ImageFormat.Png);
                png = stream.ToArray();
            }

            mimeType = "image/png";
            encoding = null;
            fileNameExtension = "png";
            streams = new string[0];
            warnings = new Warning[0];
            return png;
        }

        internal ReportDefinition LoadDefinition()
        {
            return ReportDefinition.Load(PhysicalPath(ReportPath));
        }

        // A relative ReportPath is taken from the web application's root.
        internal static string PhysicalPath(string reportPath)
        {
            if (Path.IsPathRooted(reportPath))
            {
                return reportPath;
            }
            return Path.Combine(HostingEnvironment.ApplicationPhysicalPath ?? Environment.CurrentDirectory, reportPath);
        }

        private static double Size(XElement info, string name, double otherwise)
        {
            XElement element = info.Element(name);
            return element != null ? ReportDefinition.ToInches(element.Value) : otherwise;
        }

        private static int Pixels(double inches)
        {
            return (int)Math.Round(inches * 96);
        }
    }
}
