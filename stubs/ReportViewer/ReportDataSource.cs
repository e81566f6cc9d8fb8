// Stand-in for Microsoft.Reporting.WebForms.ReportDataSource (Microsoft Report Viewer): a data set name and its rows.
using System.Data;

namespace Microsoft.Reporting.WebForms
{
    public class ReportDataSource
    {
        public ReportDataSource(string name, DataTable dataSourceValue)
        {
            Name = name;
            Value = dataSourceValue;
        }

        public string Name { get; set; }

        /// <summary>
        /// The library types Value as object.
        /// </summary>
        public DataTable Value { get; set; }
    }
}
