// Stand-in for Microsoft.Reporting.WebForms.DrillthroughEventArgs and DrillthroughEventHandler (Microsoft Report Viewer):
// the target report of a followed drillthrough action.
using System;

namespace Microsoft.Reporting.WebForms
{
    public delegate void DrillthroughEventHandler(object sender, DrillthroughEventArgs e);

    /// <summary>
    /// The library's class also has ReportPath and Cancel.
    /// </summary>
    public class DrillthroughEventArgs : EventArgs
    {
        public DrillthroughEventArgs(LocalReport report)
        {
            Report = report;
        }

        public object Report { get; private set; }
    }
}
