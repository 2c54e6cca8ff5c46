// Stand-in for Excel's interop assembly (Microsoft.Office.Interop.Excel): works on .xlsx files
// through EPPlus 4.5. Embedded charts and their series.
using System;
using System.Xml;
using OfficeOpenXml;
using OfficeOpenXml.Drawing.Chart;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.Excel
{
    public class ChartObjects
    {
        private readonly Worksheet worksheet;

        internal ChartObjects(Worksheet worksheet)
        {
            this.worksheet = worksheet;
        }

        /// <summary>A new chart at that place and size in points, anchored to the cells beneath it.</summary>
        public ChartObject Add(double Left, double Top, double Width, double Height)
        {
            return new ChartObject(new Chart(worksheet, Left, Top, Width, Height));
        }
    }

    public class ChartObject
    {
        private readonly Chart chart;

        internal ChartObject(Chart chart)
        {
            this.chart = chart;
        }

        public Chart Chart
        {
            get { return chart; }
        }
    }

    /// <summary>
    /// EPPlus fixes a chart's type when it makes it, so the chart is made when ChartType is set,
    /// or as a clustered column chart, Excel's default, when something else is asked of it first.
    /// </summary>
    public class Chart
    {
        private const double pixelsPerPoint = 96.0 / 72.0;
        private readonly Worksheet worksheet;
        private readonly double left, top, width, height;
        private ExcelChart chart;

        internal Chart(Worksheet worksheet, double left, double top, double width, double height)
        {
            this.worksheet = worksheet;
            this.left = left;
            this.top = top;
            this.width = width;
            this.height = height;
        }

        internal ExcelChart xlChart
        {
            get
            {
                if (chart == null)
                {
                    ChartType = XlChartType.xlColumnClustered;
                }
                return chart;
            }
        }

        /// <summary>XlChartType's names are EPPlus's eChartType names behind "xl".</summary>
        public XlChartType ChartType
        {
            set
            {
                if (chart != null)
                {
                    throw new NotSupportedException("EPPlus cannot change a chart's type.");
                }
                ExcelWorksheet sheet = worksheet.sheet;
                chart = sheet.Drawings.AddChart("Chart " + (sheet.Drawings.Count + 1),
                    (eChartType)Enum.Parse(typeof(eChartType), value.ToString().Substring(2)));
                int row = 1, column = 1;
                double rowTop = 0, columnLeft = 0;
                while (rowTop + worksheet.rowHeight(row) <= top)
                {
                    rowTop += worksheet.rowHeight(row++);
                }
                while (columnLeft + worksheet.columnWidth(column) <= left)
                {
                    columnLeft += worksheet.columnWidth(column++);
                }
                chart.SetPosition(row - 1, (int)((top - rowTop) * pixelsPerPoint),
                    column - 1, (int)((left - columnLeft) * pixelsPerPoint));
                chart.SetSize((int)(width * pixelsPerPoint), (int)(height * pixelsPerPoint));
            }
        }

        /// <summary>
        /// Lays the series out as Excel does: a first row with no number is the header row, a first
        /// column with no number below it the label column; with more rows than columns left each
        /// column is a series, otherwise each row.
        /// </summary>
        public void SetSourceData(Range source)
        {
            ExcelWorksheet sheet = worksheet.sheet;
            int firstRow = source.row, firstColumn = source.column;
            int lastRow = source.lastRow, lastColumn = source.lastColumn;
            int dataRow = firstRow + (holdsNumber(sheet.Cells[firstRow, firstColumn, firstRow, lastColumn]) ? 0 : 1);
            int dataColumn = firstColumn + (holdsNumber(sheet.Cells[dataRow, firstColumn, lastRow, firstColumn]) ? 0 : 1);
            bool hasHeader = dataRow > firstRow;
            bool hasLabels = dataColumn > firstColumn;
            if (lastRow - dataRow > lastColumn - dataColumn)
            {
                for (int c = dataColumn; c <= lastColumn; c++)
                {
                    ExcelChartSerie serie = xlChart.Series.Add(sheet.Cells[dataRow, c, lastRow, c].FullAddressAbsolute,
                        hasLabels ? sheet.Cells[dataRow, firstColumn, lastRow, firstColumn].FullAddressAbsolute : null);
                    if (hasHeader)
                    {
                        serie.HeaderAddress = new ExcelAddress(sheet.Cells[firstRow, c].FullAddressAbsolute);
                    }
                }
            }
            else
            {
                for (int r = dataRow; r <= lastRow; r++)
                {
                    ExcelChartSerie serie = xlChart.Series.Add(sheet.Cells[r, dataColumn, r, lastColumn].FullAddressAbsolute,
                        hasHeader ? sheet.Cells[firstRow, dataColumn, firstRow, lastColumn].FullAddressAbsolute : null);
                    if (hasLabels)
                    {
                        serie.HeaderAddress = new ExcelAddress(sheet.Cells[r, firstColumn].FullAddressAbsolute);
                    }
                }
            }
        }

        private static bool holdsNumber(ExcelRange cells)
        {
            foreach (ExcelRangeBase cell in cells)
            {
                if (cell.Value is double)
                {
                    return true;
                }
            }
            return false;
        }

        public Legend Legend
        {
            get { return new Legend(xlChart.Legend); }
        }

        /// <summary>EPPlus makes the chart's title element when its text is first set.</summary>
        public bool HasTitle
        {
            set
            {
                if (value)
                {
                    xlChart.Title.Text = xlChart.Title.Text;
                }
            }
        }

        public ChartTitle ChartTitle
        {
            get { return new ChartTitle(xlChart.Title); }
        }

        /// <summary>The chart's series at that 1-based index; throws when it has fewer.</summary>
        public object SeriesCollection(int index)
        {
            if (index < 1 || index > xlChart.Series.Count)
            {
                throw new ArgumentOutOfRangeException("index", "The chart has " + xlChart.Series.Count + " series.");
            }
            return new Series(this, index);
        }

        /// <summary>Draws the major gridlines of the category axis.</summary>
        public void SetElement(MsoChartElementType element)
        {
            xlChart.XAxis.MajorGridlines.LineStyle = OfficeOpenXml.Drawing.eLineStyle.Solid;
        }
    }

    public class Legend
    {
        private readonly ExcelChartLegend legend;

        internal Legend(ExcelChartLegend legend)
        {
            this.legend = legend;
        }

        /// <summary>XlLegendPosition's names are EPPlus's eLegendPosition names behind "xlLegendPosition".</summary>
        public XlLegendPosition Position
        {
            set
            {
                legend.Position = (eLegendPosition)Enum.Parse(typeof(eLegendPosition),
                    value.ToString().Substring("xlLegendPosition".Length));
            }
        }
    }

    public class ChartTitle
    {
        private readonly ExcelChartTitle title;

        internal ChartTitle(ExcelChartTitle title)
        {
            this.title = title;
        }

        public String Text
        {
            set { title.Text = value; }
        }
    }

    public class Series
    {
        private readonly Chart chart;
        private readonly int index;

        internal Series(Chart chart, int index)
        {
            this.chart = chart;
            this.index = index;
        }

        private ExcelChartSerie serie
        {
            get { return chart.xlChart.Series[index - 1]; }
        }

        public XlChartType ChartType
        {
            set { throw new NotSupportedException("EPPlus cannot change one series' type."); }
        }

        public XlAxisGroup AxisGroup
        {
            set { throw new NotSupportedException("EPPlus cannot move one series to another axis."); }
        }

        /// <summary>The series' c:ser element in the chart's XML.</summary>
        private XmlNode serNode(out XmlNamespaceManager ns)
        {
            XmlDocument xml = chart.xlChart.ChartXml;
            ns = new XmlNamespaceManager(xml.NameTable);
            ns.AddNamespace("c", "http://schemas.openxmlformats.org/drawingml/2006/chart");
            ns.AddNamespace("a", "http://schemas.openxmlformats.org/drawingml/2006/main");
            return xml.SelectNodes("//c:ser", ns)[index - 1];
        }

        /// <summary>The series' outline, c:spPr/a:ln, made where the schema places it: after c:tx, else c:order.</summary>
        public ChartFormat Format
        {
            get
            {
                XmlNamespaceManager ns;
                XmlNode ser = serNode(out ns);
                XmlDocument xml = ser.OwnerDocument;
                XmlNode shape = ser.SelectSingleNode("c:spPr", ns)
                    ?? ser.InsertAfter(xml.CreateElement("c", "spPr", ns.LookupNamespace("c")),
                        ser.SelectSingleNode("c:tx", ns) ?? ser.SelectSingleNode("c:order", ns));
                XmlNode line = shape.SelectSingleNode("a:ln", ns)
                    ?? shape.AppendChild(xml.CreateElement("a", "ln", ns.LookupNamespace("a")));
                return new ChartFormat(new LineFormat((XmlElement)line));
            }
        }

        /// <summary>Shows each point's value as its data label (pie charts).</summary>
        public void ApplyDataLabels(XlDataLabelsType type)
        {
            ((ExcelPieChartSerie)serie).DataLabel.ShowValue = true;
            // EPPlus puts c:dLbls straight after c:tx, before any c:spPr; the schema puts it before c:cat and c:val.
            XmlNamespaceManager ns;
            XmlNode ser = serNode(out ns);
            ser.InsertBefore(ser.SelectSingleNode("c:dLbls", ns), ser.SelectSingleNode("c:cat|c:val", ns));
        }
    }

    public class ChartFormat
    {
        private readonly LineFormat line;

        internal ChartFormat(LineFormat line)
        {
            this.line = line;
        }

        public LineFormat Line
        {
            get { return line; }
        }
    }

    public enum XlChartType
    {
        xlColumnClustered,
        xlLine,
        xlPie,
        xlXYScatterLines
    }

    public enum XlLegendPosition
    {
        xlLegendPositionBottom,
        xlLegendPositionRight,
        xlLegendPositionTop
    }

    public enum XlAxisGroup
    {
        xlSecondary
    }

    public enum XlDataLabelsType
    {
        xlDataLabelsShowValue
    }
}
