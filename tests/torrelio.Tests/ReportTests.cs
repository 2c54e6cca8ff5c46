/*
 * Each test copies an example workbook to a fresh temp file, runs a report on the copy, then
 * reopens the saved copy with EPPlus to check the result. The checks cover the charts added, their
 * anchors, series addresses, titles and legends, the pie outline XML, and the row heights above
 * the charts. Because every test works on its own copy, the example files stay unchanged and the
 * tests share no state.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using OfficeOpenXml;
using OfficeOpenXml.Drawing.Chart;
using Xunit;

namespace torrelio.Tests
{
    public class ReportTests
    {
        /// <summary>A copy of an example workbook, to run a report on.</summary>
        private static String copy(String example)
        {
            // A GUID name gives each call a new path, so File.Copy, which is called without
            // overwrite, never finds an existing target.
            String report = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xlsx");
            File.Copy(example, report);
            return report;
        }

        private static ExcelWorksheet firstSheet(String report)
        {
            // EPPlus 4.5 numbers worksheets from 1. Reading a new package from disk means the
            // asserts see what the report saved.
            return new ExcelPackage(new FileInfo(report)).Workbook.Worksheets[1];
        }

        /// <summary>
        /// Checks that rows 1 to lastRow were set to 0.25 points, and that the row just after keeps
        /// 15, so the shrink stops exactly at lastRow.
        /// </summary>
        private static void assertShrunk(ExcelWorksheet sheet, int lastRow)
        {
            for (int r = 1; r <= lastRow; r++)
            {
                Assert.Equal(0.25, sheet.Row(r).Height);
            }
            Assert.Equal(15, sheet.Row(lastRow + 1).Height);
        }

        [Fact]
        public void startPicksTheLogicByReportIdInAnyCase()
        {
            String report = copy("hikaku.xlsx");
            // ExecuteAssembly returns the entry point's exit code. A lower-case id still adds one
            // drawing, while an unknown id exits 0 and leaves the file byte for byte equal to the
            // example.
            Assert.Equal(0, AppDomain.CurrentDomain.ExecuteAssembly("fenmevik.exe", new[] { "basr0520", report }));
            Assert.Single(firstSheet(report).Drawings);

            String unknown = copy("hikaku.xlsx");
            Assert.Equal(0, AppDomain.CurrentDomain.ExecuteAssembly("fenmevik.exe", new[] { "BASR9999", unknown }));
            Assert.Equal(File.ReadAllBytes("hikaku.xlsx"), File.ReadAllBytes(unknown));
        }

        [Fact]
        public void comparisonReportAddsClusteredColumnChartUnderThePidRow()
        {
            String report = copy("hikaku.xlsx");
            new BASB0010Logic().saveExtension("BASR0540", report);

            ExcelWorksheet sheet = firstSheet(report);
            ExcelChart chart = (ExcelChart)sheet.Drawings.Single();
            Assert.Equal(eChartType.ColumnClustered, chart.ChartType);
            Assert.Equal("四半期別 計画と実績", chart.Title.Text);
            Assert.Equal(eLegendPosition.Bottom, chart.Legend.Position);
            // PID on row 16, D2 = 2: the chart's top-left is row 18, column A.
            Assert.Equal(new[] { 17, 0, 0, 0 }, new[] { chart.From.Row, chart.From.RowOff, chart.From.Column, chart.From.ColumnOff });
            // For a source of A10:C14, SetSourceData finds header row 10 and label column A. It
            // then compares 14-11=3 against 3-2=1, and because 3 is larger, each of columns B and
            // C becomes a series.
            Assert.Equal(new[] { "'Sheet1'!$B$11:$B$14", "'Sheet1'!$C$11:$C$14" }, chart.Series.Cast<ExcelChartSerie>().Select(s => s.Series));
            Assert.All(chart.Series.Cast<ExcelChartSerie>(), s => Assert.Equal("'Sheet1'!$A$11:$A$14", s.XSeries));
            Assert.Equal(new[] { "'Sheet1'!$B$10", "'Sheet1'!$C$10" }, chart.Series.Cast<ExcelChartSerie>().Select(s => s.HeaderAddress.Address));
            assertShrunk(sheet, 8);
        }

        [Fact]
        public void pieReportAddsOnePiePerItem()
        {
            String report = copy("pie.xlsx");
            new BASB0010Logic().saveExtension("BASR0510", report);

            ExcelWorksheet sheet = firstSheet(report);
            ExcelPieChart[] charts = sheet.Drawings.Cast<ExcelPieChart>().ToArray();
            Assert.Equal(new[] { "団体別 採択予定件数", "団体別 助成金額" }, charts.Select(c => c.Title.Text));
            // PID on row 17: the first pie at row 19, the second 19 rows lower, both in column A.
            Assert.Equal(new[] { 18, 37 }, charts.Select(c => c.From.Row));
            Assert.All(charts, c => Assert.Equal(0, c.From.Column));
            // Each pie comes from its own two-column block: values in B or D, labels in A or C,
            // and headers on row 11.
            Assert.Equal(new[] { "'Sheet1'!$B$12:$B$15", "'Sheet1'!$D$12:$D$15" }, charts.Select(c => c.Series[0].Series));
            Assert.Equal(new[] { "'Sheet1'!$A$12:$A$15", "'Sheet1'!$C$12:$C$15" }, charts.Select(c => c.Series[0].XSeries));
            Assert.Equal(new[] { "'Sheet1'!$B$11", "'Sheet1'!$D$11" }, charts.Select(c => c.Series[0].HeaderAddress.Address));
            foreach (ExcelPieChart chart in charts)
            {
                Assert.Equal(1, chart.Series.Count);
                Assert.Equal(eLegendPosition.Right, chart.Legend.Position);
                Assert.True(((ExcelPieChartSerie)chart.Series[0]).DataLabel.ShowValue);
                XmlNamespaceManager ns = new XmlNamespaceManager(chart.ChartXml.NameTable);
                ns.AddNamespace("c", "http://schemas.openxmlformats.org/drawingml/2006/chart");
                ns.AddNamespace("a", "http://schemas.openxmlformats.org/drawingml/2006/main");
                XmlElement line = (XmlElement)chart.ChartXml.SelectSingleNode("//c:ser/c:spPr/a:ln", ns);
                // Weight 1.5 points times 12700 gives 19050 EMU; bg1 is msoThemeColorBackground1's
                // entry in schemeColors.
                Assert.Equal("19050", line.GetAttribute("w"));
                Assert.Equal("bg1", ((XmlElement)line.SelectSingleNode("a:solidFill/a:schemeClr", ns)).GetAttribute("val"));
            }
            assertShrunk(sheet, 10);
        }

        [Fact]
        public void pieReportWithoutSecondItemAddsOnePie()
        {
            String report = copy("pie.xlsx");
            // Cell K3 is cleared and saved before the report runs; with it empty, only the first
            // pie is expected.
            using (ExcelPackage package = new ExcelPackage(new FileInfo(report)))
            {
                package.Workbook.Worksheets[1].Cells[3, 11].Value = null;
                package.Save();
            }
            new BASB0010Logic().saveExtension("BASR0530", report);

            Assert.Equal("団体別 採択予定件数", ((ExcelChart)firstSheet(report).Drawings.Single()).Title.Text);
        }
    }
}
