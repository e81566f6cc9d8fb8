// Stand-in for Microsoft.Reporting.WebForms.ReportParameter (Microsoft Report Viewer): a drillthrough parameter's name and values.
using System.Collections.Generic;

namespace Microsoft.Reporting.WebForms
{
    public class ReportParameter
    {
        public ReportParameter(string name, string value)
        {
            Name = name;
            Values = new List<string> { value };
        }

        public string Name { get; set; }

        public List<string> Values { get; private set; }
    }
}
