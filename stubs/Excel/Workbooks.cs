// Stand-in for Excel's interop assembly (Microsoft.Office.Interop.Excel): works on .xlsx files
// through EPPlus 4.5. Application, workbooks, sheets and ranges.
using System;
using System.Collections.Generic;
using System.IO;
using OfficeOpenXml;

namespace Microsoft.Office.Interop.Excel
{
    public class Application
    {
        private readonly Workbooks workbooks = new Workbooks();

        public bool DisplayAlerts { get; set; }

        public Workbooks Workbooks
        {
            get { return workbooks; }
        }

        public void Quit()
        {
            workbooks.Close();
        }
    }

    public class Workbooks
    {
        private readonly List<Workbook> opened = new List<Workbook>();

        public Workbook Open(String filename)
        {
            return add(new ExcelPackage(new FileInfo(filename)));
        }

        /// <summary>A new workbook with one sheet, as Excel makes it.</summary>
        public Workbook Add()
        {
            Workbook book = add(new ExcelPackage());
            book.package.Workbook.Worksheets.Add("Sheet1");
            return book;
        }

        public void Close()
        {
            foreach (Workbook book in opened)
            {
                book.Close();
            }
            opened.Clear();
        }

        private Workbook add(ExcelPackage package)
        {
            Workbook book = new Workbook(package);
            opened.Add(book);
            return book;
        }
    }

    public class Workbook
    {
        internal readonly ExcelPackage package;

        internal Workbook(ExcelPackage package)
        {
            this.package = package;
        }

        public Sheets Worksheets
        {
            get { return new Sheets(package.Workbook); }
        }

        /// <summary>Writes the workbook back to the file that it was opened from.</summary>
        public void Save()
        {
            package.Save();
        }

        public void SaveAs(String filename)
        {
            package.SaveAs(new FileInfo(filename));
        }

        /// <summary>Closes without saving.</summary>
        public void Close()
        {
            package.Dispose();
        }
    }

    public class Sheets
    {
        private readonly ExcelWorkbook workbook;

        internal Sheets(ExcelWorkbook workbook)
        {
            this.workbook = workbook;
        }

        /// <summary>The sheet at that 1-based position.</summary>
        public object this[int index]
        {
            get { return new Worksheet(workbook.Worksheets[index]); }
        }
    }

    public class Worksheet
    {
        internal readonly ExcelWorksheet sheet;

        internal Worksheet(ExcelWorksheet sheet)
        {
            this.sheet = sheet;
        }

        /// <summary>All the sheet's cells; Cells[row, col] is one of them.</summary>
        public Range Cells
        {
            get { return new Range(this, 1, 1, ExcelPackage.MaxRows, ExcelPackage.MaxColumns); }
        }

        /// <summary>All the sheet's rows; Rows[i] is row i.</summary>
        public Range Rows
        {
            get { return Cells; }
        }

        /// <summary>The rectangle between the two cells, both corners included.</summary>
        public Range get_Range(object cell1, object cell2)
        {
            Range a = (Range)cell1;
            Range b = (Range)cell2;
            return new Range(this, Math.Min(a.row, b.row), Math.Min(a.column, b.column),
                Math.Max(a.lastRow, b.lastRow), Math.Max(a.lastColumn, b.lastColumn));
        }

        public object ChartObjects()
        {
            return new ChartObjects(this);
        }

        /// <summary>Column width in points, from the width in characters as Excel turns it into pixels.</summary>
        internal double columnWidth(int column)
        {
            decimal maxDigitWidth = sheet.Workbook.MaxFontWidth;
            decimal pixels = decimal.Truncate((256 * (decimal)sheet.Column(column).Width
                + decimal.Truncate(128 / maxDigitWidth)) / 256 * maxDigitWidth);
            return (double)pixels * 0.75;
        }

        internal double rowHeight(int row)
        {
            return sheet.Row(row).Height;
        }
    }

    public class Range
    {
        internal readonly Worksheet worksheet;
        internal readonly int row;
        internal readonly int column;
        internal readonly int lastRow;
        internal readonly int lastColumn;

        internal Range(Worksheet worksheet, int row, int column, int lastRow, int lastColumn)
        {
            this.worksheet = worksheet;
            this.row = row;
            this.column = column;
            this.lastRow = lastRow;
            this.lastColumn = lastColumn;
        }

        /// <summary>The cell at that 1-based row and column of this range.</summary>
        public object this[int rowIndex, int columnIndex]
        {
            get
            {
                int r = row + rowIndex - 1;
                int c = column + columnIndex - 1;
                return new Range(worksheet, r, c, r, c);
            }
        }

        /// <summary>The range's row at that 1-based index.</summary>
        public object this[int rowIndex]
        {
            get
            {
                int r = row + rowIndex - 1;
                return new Range(worksheet, r, column, r, lastColumn);
            }
        }

        /// <summary>The first cell's value: a number as a double, an empty cell as null.</summary>
        public object Value
        {
            get { return worksheet.sheet.Cells[row, column].Value; }
            set { worksheet.sheet.Cells[row, column, lastRow, lastColumn].Value = value; }
        }

        /// <summary>Points from the sheet's left edge to the range.</summary>
        public double Left
        {
            get
            {
                double left = 0;
                for (int c = 1; c < column; c++)
                {
                    left += worksheet.columnWidth(c);
                }
                return left;
            }
        }

        /// <summary>Points from the sheet's top edge to the range.</summary>
        public double Top
        {
            get
            {
                double top = 0;
                for (int r = 1; r < row; r++)
                {
                    top += worksheet.rowHeight(r);
                }
                return top;
            }
        }

        /// <summary>Sets the height in points of each row of the range.</summary>
        public double RowHeight
        {
            set
            {
                for (int r = row; r <= lastRow; r++)
                {
                    worksheet.sheet.Row(r).Height = value;
                }
            }
        }

        public Borders Borders
        {
            get { return new Borders(); }
        }
    }

    /// <summary>Only compiles: the ranges' borders are not drawn here.</summary>
    public class Borders
    {
        public Border this[XlBordersIndex index]
        {
            get { return new Border(); }
        }
    }

    public class Border
    {
        public object Weight
        {
            set { throw new NotSupportedException("Borders are not drawn by this stand-in."); }
        }
    }

    public enum XlBordersIndex
    {
        xlInsideHorizontal,
        xlInsideVertical,
        xlEdgeLeft,
        xlEdgeTop,
        xlEdgeRight,
        xlEdgeBottom
    }
}
