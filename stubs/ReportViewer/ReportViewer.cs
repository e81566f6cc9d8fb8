// Stand-in for Microsoft.Reporting.WebForms.ReportViewer (Microsoft Report Viewer's WebForms control): writes its local
// report as an HTML table; a value carrying the report's drillthrough action posts back, raises Drillthrough with the
// target report and its parameters, and the control then shows that report.
using System;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Microsoft.Reporting.WebForms
{
    public class ReportViewer : WebControl, IPostBackEventHandler
    {
        private LocalReport localReport = new LocalReport();

        /// <summary>
        /// Only stored in this stub: the control always renders LocalReport, whereas the real
        /// ReportViewer renders its ServerReport from a report server when this is set to Remote.
        /// </summary>
        public ProcessingMode ProcessingMode { get; set; }

        public LocalReport LocalReport
        {
            get { return localReport; }
        }

        public event DrillthroughEventHandler Drillthrough;

        protected override HtmlTextWriterTag TagKey
        {
            get { return HtmlTextWriterTag.Div; }
        }

        // The shown report's path is kept across postbacks; its rows come from the page again.
        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            ViewState["ReportPath"] = localReport.ReportPath;
        }

        // eventArgument: the drillthrough action's index in the shown report, then its parameter values (url-encoded), split by '|'.
        public void RaisePostBackEvent(string eventArgument)
        {
            string parentPath = (string)ViewState["ReportPath"];
            string[] args = eventArgument.Split('|');
            DrillthroughDefinition action = ReportDefinition.Load(LocalReport.PhysicalPath(parentPath)).Drillthroughs[Convert.ToInt32(args[0])];

            LocalReport target = new LocalReport();
            target.ReportPath = Path.Combine(Path.GetDirectoryName(parentPath), action.ReportName + ".rdlc");
            for (int i = 0; i < action.ParameterNames.Count && i + 1 < args.Length; i++)
            {
                target.OriginalParametersToDrillthrough.Add(new ReportParameter(action.ParameterNames[i], HttpUtility.UrlDecode(args[i + 1])));
            }
            localReport = target;

            if (Drillthrough != null)
            {
                Drillthrough(this, new DrillthroughEventArgs(target));
            }
        }

        /// <summary>
        /// Only a bordered HTML table of the laid-out rows is written, without the toolbar, page
        /// navigation and export menu that the real control draws around its report.
        /// </summary>
        protected override void RenderContents(HtmlTextWriter writer)
        {
            if (string.IsNullOrEmpty(localReport.ReportPath))
            {
                return;
            }

            ReportDefinition def = localReport.LoadDefinition();
            System.Collections.Generic.List<LaidOutRow> rows;
            try
            {
                rows = def.Lay(localReport.DataSources);
            }
            catch (InvalidOperationException ex)
            {
                writer.WriteEncodedText(ex.Message);
                return;
            }

            writer.Write("<table border=\"1\" cellspacing=\"0\" cellpadding=\"2\">");
            foreach (LaidOutRow row in rows)
            {
                writer.Write("<tr>");
                foreach (LaidOutCell cell in row.Cells)
                {
                    writer.Write("<td>");
                    if (cell.Action >= 0)
                    {
                        string argument = cell.Action + "|" + string.Join("|", cell.ActionValues.Select(v => HttpUtility.UrlEncode(v)));
                        writer.Write("<a href=\"");
                        writer.WriteEncodedText(Page.ClientScript.GetPostBackClientHyperlink(this, argument, true));
                        writer.Write("\">");
                        writer.WriteEncodedText(cell.Text);
                        writer.Write("</a>");
                    }
                    else
                    {
                        writer.WriteEncodedText(cell.Text);
                    }
                    writer.Write("</td>");
                }
                writer.Write("</tr>");
            }
            writer.Write("</table>");
        }
    }
}
