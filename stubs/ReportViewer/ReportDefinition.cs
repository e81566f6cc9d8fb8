// Part of the stand-in for Microsoft Report Viewer's local report processing: reads a .rdlc report definition
// (its data set's name and fields, its table's columns and rows, textbox drillthrough actions, its page size)
// and lays its data set's rows out as plain rows of text.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace Microsoft.Reporting.WebForms
{
    internal class ReportDefinition
    {
        private static readonly Regex FieldExpression = new Regex(@"Fields!(\w+)\.Value");

        public string DataSetName = "";
        public Dictionary<string, string> Fields = new Dictionary<string, string>();
        public List<double> ColumnWidths = new List<double>();
        public List<RowDefinition> Rows = new List<RowDefinition>();
        public List<DrillthroughDefinition> Drillthroughs = new List<DrillthroughDefinition>();
        public double PageWidth;
        public double PageHeight;

        public static ReportDefinition Load(string path)
        {
            XElement report = XDocument.Load(path).Root;
            ReportDefinition def = new ReportDefinition();

            // Only the first data set is read and fed; Report Viewer binds each data set of the
            // report by its name.
            XElement dataSet = Descendants(report, "DataSet").FirstOrDefault();
            if (dataSet != null)
            {
                def.DataSetName = (string)dataSet.Attribute("Name");
                foreach (XElement field in Descendants(dataSet, "Field"))
                {
                    XElement dataField = Child(field, "DataField");
                    def.Fields[(string)field.Attribute("Name")] = dataField != null ? dataField.Value : (string)field.Attribute("Name");
                }
            }

            // Columns and rows of every tablix in the report are gathered into one table here,
            // whereas Report Viewer lays out each tablix on its own.
            foreach (XElement column in Descendants(report, "TablixColumn"))
            {
                def.ColumnWidths.Add(ToInches(Child(column, "Width").Value));
            }

            foreach (XElement row in Descendants(report, "TablixRow"))
            {
                RowDefinition rowDef = new RowDefinition { Height = ToInches(Child(row, "Height").Value) };
                foreach (XElement textbox in Descendants(row, "Textbox"))
                {
                    CellDefinition cell = new CellDefinition();
                    cell.Value = string.Concat(Descendants(textbox, "TextRun").Select(r => Child(r, "Value").Value));
                    XElement drillthrough = Descendants(textbox, "Drillthrough").FirstOrDefault();
                    if (drillthrough != null)
                    {
                        DrillthroughDefinition action = new DrillthroughDefinition { ReportName = Child(drillthrough, "ReportName").Value };
                        foreach (XElement parameter in Descendants(drillthrough, "Parameter"))
                        {
                            action.ParameterNames.Add((string)parameter.Attribute("Name"));
                            action.ParameterValues.Add(Child(parameter, "Value").Value);
                        }
                        cell.Action = def.Drillthroughs.Count;
                        def.Drillthroughs.Add(action);
                    }
                    // A row counts as a detail row if any cell mentions a field, so a header row
                    // that shows a field repeats once per data row here, where Report Viewer shows
                    // it once with the first row's value.
                    rowDef.IsDetail |= FieldExpression.IsMatch(cell.Value);
                    rowDef.Cells.Add(cell);
                }
                def.Rows.Add(rowDef);
            }

            XElement page = Descendants(report, "Page").FirstOrDefault();
            if (page != null)
            {
                if (Child(page, "PageWidth") != null) def.PageWidth = ToInches(Child(page, "PageWidth").Value);
                if (Child(page, "PageHeight") != null) def.PageHeight = ToInches(Child(page, "PageHeight").Value);
            }

            return def;
        }

        // The table's rows with the data set's rows in place of its detail row; each cell's text and, for a
        // drillthrough action, the action's index and parameter values.
        public List<LaidOutRow> Lay(IEnumerable<ReportDataSource> dataSources)
        {
            ReportDataSource source = dataSources.FirstOrDefault(s => s.Name == DataSetName);
            if (source == null)
            {
                throw new InvalidOperationException(string.Format("A data source instance has not been supplied for the data source '{0}'.", DataSetName));
            }

            List<LaidOutRow> rows = new List<LaidOutRow>();
            foreach (RowDefinition rowDef in Rows)
            {
                IEnumerable<DataRow> dataRows = rowDef.IsDetail ? source.Value.Rows.Cast<DataRow>() : new DataRow[] { null };
                foreach (DataRow dataRow in dataRows)
                {
                    LaidOutRow row = new LaidOutRow { Height = rowDef.Height };
                    foreach (CellDefinition cellDef in rowDef.Cells)
                    {
                        LaidOutCell cell = new LaidOutCell { Text = Evaluate(cellDef.Value, dataRow), Action = cellDef.Action };
                        if (cellDef.Action >= 0)
                        {
                            cell.ActionValues = Drillthroughs[cellDef.Action].ParameterValues.Select(v => Evaluate(v, dataRow)).ToArray();
                        }
                        row.Cells.Add(cell);
                    }
                    rows.Add(row);
                }
            }
            return rows;
        }

        private string Evaluate(string expression, DataRow dataRow)
        {
            if (!expression.StartsWith("="))
            {
                return expression;
            }
            // Only Fields!Name.Value references are replaced and the rest of the text stays as
            // written, so "=Sum(Fields!Amount.Value)" with Amount 12 gives "Sum(12)" here, where
            // Report Viewer evaluates the whole expression.
            return FieldExpression.Replace(expression.Substring(1), m =>
            {
                string column;
                if (dataRow == null || !Fields.TryGetValue(m.Groups[1].Value, out column) || !dataRow.Table.Columns.Contains(column))
                {
                    return "";
                }
                return Convert.ToString(dataRow[column], CultureInfo.InvariantCulture);
            });
        }

        // A size such as "2.5cm", "1in", "10mm" or "12pt", in inches.
        public static double ToInches(string size)
        {
            Match m = Regex.Match(size.Trim(), @"^([0-9.]+)\s*(cm|mm|in|pt|pc)?$");
            if (!m.Success)
            {
                throw new FormatException("Invalid size: " + size);
            }
            double value = double.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture);
            switch (m.Groups[2].Value)
            {
                case "cm": return value / 2.54;
                case "mm": return value / 25.4;
                case "pt": return value / 72;
                case "pc": return value / 6;
                default: return value;
            }
        }

        private static IEnumerable<XElement> Descendants(XElement element, string name)
        {
            return element.Descendants().Where(e => e.Name.LocalName == name);
        }

        private static XElement Child(XElement element, string name)
        {
            return element.Elements().FirstOrDefault(e => e.Name.LocalName == name);
        }
    }

    internal class RowDefinition
    {
        public double Height;
        public bool IsDetail;
        public List<CellDefinition> Cells = new List<CellDefinition>();
    }

    internal class CellDefinition
    {
        public string Value = "";
        public int Action = -1;
    }

    internal class DrillthroughDefinition
    {
        public string ReportName;
        public List<string> ParameterNames = new List<string>();
        public List<string> ParameterValues = new List<string>();
    }

    internal class LaidOutRow
    {
        public double Height;
        public List<LaidOutCell> Cells = new List<LaidOutCell>();
    }

    internal class LaidOutCell
    {
        public string Text;
        public int Action = -1;
        public string[] ActionValues;
    }
}
