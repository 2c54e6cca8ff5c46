/*
 * Opens an existing workbook, reads layout parameters from fixed cells in row 2 of its first
 * sheet, and adds one clustered column chart. The chart is placed a set number of rows below the
 * row whose cell matches a PID, the top eight rows are collapsed, and the file is saved in place.
 * save is the public entry: it runs saveGraph and then forces a garbage collection. saveGraph
 * creates the Application, Workbooks and Workbook references and, in its finally block, closes and
 * releases them in that order, quitting Excel last. A private sample routine shows a different
 * Type1 layout on a new workbook, with two bordered tables feeding two charts.
 */
using System;
using System.Runtime.InteropServices;
using Office = Microsoft.Office.Core;
using Excel = Microsoft.Office.Interop.Excel;

namespace torrelio
{
    /// <summary>
    /// BASR0520, BASR0540, BASR0560 and BASR0580 derive from this class without adding members, so
    /// they all run exactly this chart layout.
    /// </summary>
    public abstract class AbstractHikakuGraphLogic
    {
        /// <summary>
        /// Exceptions from saveGraph are not caught here; they reach the caller after the finally
        /// block has run.
        /// </summary>
        public void save(String sFilename)
        {
            try
            {
                saveGraph(sFilename);
            }
            finally
            {
                // saveGraph のシート・セル範囲・グラフのCOMオブジェクトを解放し、Quit後のExcelプロセスを終了させる
                GC.Collect();
                // Collect only queues the unreachable wrappers, so the wait is what makes sure
                // their finalizers have actually run before save returns.
                GC.WaitForPendingFinalizers();
            }
        }

        /// <summary>
        /// 指定したセルの値を文字列として返します
        /// </summary>
        /// <param name="xlSheet">対象Sheet</param>
        /// <param name="rowNo">行</param>
        /// <param name="colNo">列</param>
        /// <returns></returns>
        protected String getExcelCellString(Excel.Worksheet xlSheet, int rowNo, int colNo)
        {
            // Value is null for an empty cell and a boxed double for a number, so a cell holding 5
            // comes back as "5".
            Object o = ((Excel.Range)xlSheet.Cells[rowNo, colNo]).Value;
            // An empty cell becomes "" rather than null, so callers can compare with Equals
            // directly, while int.Parse on that "" throws FormatException.
            return o == null ? "" : o.ToString();
        }

        /// <summary>
        /// 指定したセルに値を設定します
        /// </summary>
        /// <param name="xlSheet"></param>
        /// <param name="rowNo"></param>
        /// <param name="colNo"></param>
        /// <param name="sValue"></param>
        protected void setExcelCellString(Excel.Worksheet xlSheet, int rowNo, int colNo, String sValue)
        {
            ((Excel.Range)xlSheet.Cells[rowNo, colNo]).Value = sValue;
        }

        /// <summary>
        /// グラフを作成して保存
        /// </summary>
        /// <param name="sFilename"></param>
        private void saveGraph(String sFilename)
        {
            // These are declared outside the try so the finally block can release whichever ones
            // were created; null means that step was never reached.
            Excel.Application xlApp = null;
            Excel.Workbooks xlBooks = null;
            Excel.Workbook xlBook = null;

            try
            {
                xlApp = new Excel.Application();
                xlApp.DisplayAlerts = false; //保存時の各種確認ダイアログを表示しない。
                xlBooks = xlApp.Workbooks;

                // The same file is written back by Save later, so the chart ends up inside the
                // input workbook itself.
                xlBook = xlBooks.Open(sFilename);    //ブック
                // Worksheets is 1-based, so index 1 is the first sheet.
                Excel.Worksheet xlSheet = (Excel.Worksheet)xlBook.Worksheets[1]; //データは１枚目のシートのみの想定

                // //*システム項目がシート固定の場所にある想定*
                int startRow = int.Parse(getExcelCellString(xlSheet, 2, 5));
                // Row 2 is the control row: columns 1 to 4 hold the PID column, the first row to
                // search, the PID text and the offset from the match to the chart row, columns 5
                // to 8 hold the corners of the chart data, and column 9 holds the title. An empty
                // or non-integer cell among the numeric ones makes int.Parse throw, so nothing is
                // saved.
                int startCol = int.Parse(getExcelCellString(xlSheet, 2, 6));
                int lastRow = int.Parse(getExcelCellString(xlSheet, 2, 7));
                int lastCol = int.Parse(getExcelCellString(xlSheet, 2, 8));
                // Default chart row: if no cell matches the PID, the chart is anchored at row 1.
                int tblRow = 1;
                int pidCol = int.Parse(getExcelCellString(xlSheet, 2, 1));
                int pidRow = int.Parse(getExcelCellString(xlSheet, 2, 2));
                // Example: with the PID found at row 30 and an offset of 3 in D2, the chart is
                // anchored at row 33.
                int pidTblRow = int.Parse(getExcelCellString(xlSheet, 2, 4));
                String pid = getExcelCellString(xlSheet, 2, 3);
                String title = getExcelCellString(xlSheet, 2, 9);

                //PID一致行
                for (int i = pidRow; i < 1000000; i++)
                {
                    // The match is exact and case-sensitive, one COM read per row, from pidRow up
                    // to row 999999. If C2 is empty, pid is "" and the first empty cell in the
                    // column counts as a match.
                    if (pid.Equals(getExcelCellString(xlSheet, i, pidCol)))
                    {
                        tblRow = i + pidTblRow;
                        break;
                    }
                }
                //グラフを表作成の下に作成
                Excel.Range graphRange      //グラフ配置範囲
                    = ((Excel.Range)xlSheet.Cells[tblRow, 1]);
                // ChartObjects() with no argument returns the sheet's whole collection, and Add
                // takes left, top, width and height in points, here the top-left corner of the
                // anchor cell and 520 by 240.
                Excel.ChartObjects chartObjs = (Excel.ChartObjects)xlSheet.ChartObjects();
                Excel.ChartObject chartObj = chartObjs.Add(graphRange.Left
                    , graphRange.Top, 520, 240);
                Excel.Chart chart = chartObj.Chart;  //グラフ取得

                //棒グラフ
                chart.ChartType = Excel.XlChartType.xlColumnClustered;  //縦棒グラフ
                // The two corner cells span a rectangle: startRow 20, startCol 2, lastRow 24 and
                // lastCol 6 give B20:F24. No PlotBy is passed, so Excel chooses whether rows or
                // columns become series.
                chart.SetSourceData(xlSheet.get_Range(xlSheet.Cells[startRow, startCol], xlSheet.Cells[lastRow, lastCol]));

                chart.Legend.Position = Excel.XlLegendPosition.xlLegendPositionBottom; //凡例を下に表示
                chart.HasTitle = true;   //タイトル有
                // HasTitle has to be set true first, because a chart without a title has no
                // ChartTitle object to write to.
                chart.ChartTitle.Text = title;

                // Rows 1 to 8, which include the control row 2, are shrunk to 0.25 pt rather than
                // deleted, so their values stay in the file.
                for (int i = 1; i <= 8; i++)
                {
                    Excel.Range range = (Excel.Range)xlSheet.Rows[i];
                    range.RowHeight = 0.25;
                }

                // Save writes to the path opened above, and because DisplayAlerts is off it does
                // not stop to ask for confirmation.
                xlBook.Save();
            }
            catch (Exception e)
            {
                // The exception is passed on to save's caller only after the finally block below
                // has done its cleanup.
                throw e;
            }
            finally
            {
                // Each close step has its own try, so a failing Close or Quit still reaches its
                // ReleaseComObject and the later steps still run.
                if (xlBook != null)
                {
                    try
                    {
                        xlBook.Close();
                    }
                    catch
                    {
                        //Excelブック close 処理失敗
                    }
                    finally
                    {
                        // The IsComObject check keeps ReleaseComObject from throwing
                        // ArgumentException on a reference that is not a COM wrapper.
                        if (Marshal.IsComObject(xlBook)) Marshal.ReleaseComObject(xlBook);
                    }
                }
                if (xlBooks != null)
                {
                    try
                    {
                        // This closes any workbooks still open in this Excel instance before the
                        // application itself is quit.
                        xlBooks.Close();
                    }
                    catch
                    {
                        //Workbooksのclose処理失敗
                    }
                    finally
                    {
                        if (Marshal.IsComObject(xlBooks)) Marshal.ReleaseComObject(xlBooks);
                    }
                }
                if (xlApp != null)
                {
                    try
                    {
                        // Quit runs last, after the workbook and the collection have been closed
                        // and released.
                        xlApp.Quit();
                    }
                    catch
                    {
                        //Excelプロセスの終了処理失敗
                    }
                    finally
                    {
                        if (Marshal.IsComObject(xlApp)) Marshal.ReleaseComObject(xlApp);
                    }
                }
            }
        }

        /// <summary>
        /// Unlike saveGraph, this builds a new workbook. It writes fixed labels, row headings and
        /// zero seed values, draws the Type1 tables and charts through setGraphType1 with a column
        /// count of 0, then saves with SaveAs to the given path.
        /// </summary>
        private void doExport_SAMPLE(String sFilename)
        {
            Excel.Application xlApp = null;
            Excel.Workbooks xlBooks = null;
            Excel.Workbook xlBook = null;
            
            try
            {
                xlApp = new Excel.Application();
                xlApp.DisplayAlerts = false; //保存時の各種確認ダイアログを表示しない。
                xlBooks = xlApp.Workbooks;
                // Because the workbook is newly added and not opened from disk, it is stored with
                // SaveAs instead of Save.
                xlBook = xlBooks.Add();    //ブックを新規に作成
                Excel.Worksheet xlSheet = (Excel.Worksheet)xlBook.Worksheets[1]; //データは１枚目のシートのみの想定

                #region //*固定項目部分*
                setExcelCellString(xlSheet, 1, 1, "案件数");
                setExcelCellString(xlSheet, 1, 3, "件");

                // Row counter: the heading goes to row 3, and the counter then moves to 4, which
                // becomes the rowNo given to setGraphType1.
                int graphNoOffset = 3;

                setExcelCellString(xlSheet, graphNoOffset, 1, "全体差異");
                graphNoOffset++;
                #endregion
                #region //*グラフ部分*
                // With graphNoOffset at 4, the headings land in B23:B26 and A28:A30 and the zeros
                // in B27:B30, inside the tables that setGraphType1 borders at B22:B26 and A27:B30.
                int graphOutputCnt = 0;
                //テスト（18が表固定部分の行数、最初は１行目（固定項目）の下から）
                setExcelCellString(xlSheet, graphNoOffset + 18 + 1, 2, "事業計画工期");
                setExcelCellString(xlSheet, graphNoOffset + 18 + 2, 2, "案件計画工期");
                setExcelCellString(xlSheet, graphNoOffset + 18 + 3, 2, "平均実施工期");
                setExcelCellString(xlSheet, graphNoOffset + 18 + 4, 2, "平均実施工期比率");

                setExcelCellString(xlSheet, graphNoOffset + 18 + 6, 1, "事業計画日数");
                setExcelCellString(xlSheet, graphNoOffset + 18 + 7, 1, "累積案件計画日数");
                setExcelCellString(xlSheet, graphNoOffset + 18 + 8, 1, "累積実績日数");

                setExcelCellString(xlSheet, graphNoOffset + 18 +5, 2, "0");
                setExcelCellString(xlSheet, graphNoOffset + 18 + 6, 2, "0");
                setExcelCellString(xlSheet, graphNoOffset + 18 + 7, 2, "0");
                setExcelCellString(xlSheet, graphNoOffset + 18 + 8, 2, "0");

                // Passing 0 as the column count makes both tables end at column B. The charts are
                // anchored at row rowNo+1, which is 5, above the tables.
                setGraphType1(xlSheet, graphNoOffset, graphOutputCnt);


                #endregion

                xlBook.SaveAs(sFilename);
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                if (xlBook != null)
                {
                    try
                    {
                        xlBook.Close();
                    }
                    catch
                    {
                        //Excelブック close 処理失敗
                    }
                    finally
                    {
                        Marshal.ReleaseComObject(xlBook);
                    }
                }
                if (xlBooks != null)
                {
                    try
                    {
                        xlBooks.Close();
                    }
                    catch
                    {
                        //Workbooksのclose処理失敗
                    }
                    finally
                    {
                        Marshal.ReleaseComObject(xlBooks);
                    }
                }
                if (xlApp != null)
                {
                    try
                    {
                        xlApp.Quit();
                    }
                    catch
                    {
                        //Excelプロセスの終了処理失敗
                    }
                    finally
                    {
                        Marshal.ReleaseComObject(xlApp);
                    }
                }
            }
        }

        /// <summary>
        /// 表の格子線を実線に変更します。
        /// </summary>
        /// <param name="tableArea"></param>
        private void setTableLine(Excel.Range tableArea)
        {
            // Weight 2 is the thin line weight, applied to the inner grid and all four outer edges
            // of the range.
            Excel.Borders bdrs = tableArea.Borders;
            bdrs[Excel.XlBordersIndex.xlInsideHorizontal].Weight = 2;
            bdrs[Excel.XlBordersIndex.xlInsideVertical].Weight = 2;
            bdrs[Excel.XlBordersIndex.xlEdgeLeft].Weight = 2;
            bdrs[Excel.XlBordersIndex.xlEdgeTop].Weight = 2;
            bdrs[Excel.XlBordersIndex.xlEdgeRight].Weight = 2;
            bdrs[Excel.XlBordersIndex.xlEdgeBottom].Weight = 2;
        }

        /// <summary>
        /// Excelに集計集計シートを作成します。
        /// Type1形式
        /// </summary>
        /// <param name="xlSheet"></param>
        /// <param name="rowNo"></param>
        /// <param name="colCnt"></param>
        private void setGraphType1(Excel.Worksheet xlSheet, int rowNo, int colCnt)
        {
            // With rowNo 4 and colCnt 0, the bar table is B22:B26 (rows rowNo+18 to +22, from
            // column 2) and the line table is A27:B30 (rows rowNo+23 to +26, from column 1).
            int tableYokoOffset = 2;    //表の列開始オフセット値（縦はなし）
            //表（実線で作る）
            //棒グラフ部分
            setTableLine(xlSheet.get_Range(xlSheet.Cells[rowNo + 18, tableYokoOffset], xlSheet.Cells[rowNo + 18 + 4, tableYokoOffset + colCnt]));
            //折線部分
            setTableLine(xlSheet.get_Range(xlSheet.Cells[rowNo + 18 + 5, 1], xlSheet.Cells[rowNo + 18 + 8, tableYokoOffset + colCnt]));
            
            #region //左側のグラフ（縦棒グラフ）
            // Left chart: anchored at column A, one row below rowNo, 520 by 240 points.
            Excel.Range graphRange      //グラフ配置範囲
                = ((Excel.Range)xlSheet.Cells[rowNo+1, 1]);
            Excel.ChartObjects chartObjs = (Excel.ChartObjects)xlSheet.ChartObjects();
            Excel.ChartObject chartObj = chartObjs.Add(graphRange.Left
                , graphRange.Top, 520, 240);
            Excel.Chart chart = chartObj.Chart;  //グラフ取得
            chart.HasTitle = true;   //タイトル有
            chart.ChartTitle.Text = "各工程の所要日数の進捗状況";
            // The source range is exactly the bordered bar table, so the chart data and the table
            // cover the same cells.
            chart.SetSourceData(xlSheet.get_Range(xlSheet.Cells[rowNo + 18, 2], xlSheet.Cells[rowNo + 18 + 4, 2 + colCnt]));
            // Series 1 to 3 become clustered columns and series 4 a line on the secondary axis. If
            // a series index does not exist, SeriesCollection throws and the types already set
            // stay as they are.
            try
            {
                //明示的に系列数分だけ、チャートの種類を指定しておく
                Excel.Series ser1 = (Excel.Series)chart.SeriesCollection(1);
                ser1.ChartType = Excel.XlChartType.xlColumnClustered;
                Excel.Series ser2 = (Excel.Series)chart.SeriesCollection(2);
                ser2.ChartType = Excel.XlChartType.xlColumnClustered;
                Excel.Series ser3 = (Excel.Series)chart.SeriesCollection(3);
                ser3.ChartType = Excel.XlChartType.xlColumnClustered;
                Excel.Series ser4 = (Excel.Series)chart.SeriesCollection(4);
                ser4.ChartType = Excel.XlChartType.xlLine;
                // Putting the fourth series on the secondary axis gives it its own value axis,
                // separate from the columns.
                ser4.AxisGroup = Excel.XlAxisGroup.xlSecondary;
            }
            catch (Exception)
            {
                //系列数が足りない場合のエラーを無視する
            }
            chart.Legend.Position = Excel.XlLegendPosition.xlLegendPositionTop; //凡例を上に表示
            #endregion
            #region //右側のグラフ（累積日数を表現）

            // The same local variables are reused for the second chart, which is anchored at
            // column K on the same row as the first.
            graphRange      //グラフ配置範囲
                = ((Excel.Range)xlSheet.Cells[rowNo + 1, 11]);
            chartObj = chartObjs.Add(graphRange.Left
                , graphRange.Top, 360, 240);
            chart = chartObj.Chart;  //グラフ取得
            chart.HasTitle = true;   //タイトル有
            chart.ChartTitle.Text = "計画と実績の累積日数の進捗状況";
            // Here the chart type is set before the source data, while the left chart keeps its
            // default type and only changes its series one by one.
            chart.ChartType = Excel.XlChartType.xlXYScatterLines;  //散布図（直線とマーカー）
            // The source range matches the bordered line table, rows rowNo+23 to rowNo+26 from
            // column A.
            chart.SetSourceData(xlSheet.get_Range(xlSheet.Cells[rowNo +18+ 5, 1], xlSheet.Cells[rowNo +18+ 8, 2 + colCnt]));
            chart.Legend.Position = Excel.XlLegendPosition.xlLegendPositionTop; //凡例を上に表示
            // Adds major gridlines on the primary category axis of the scatter chart.
            chart.SetElement(Microsoft.Office.Core.MsoChartElementType.msoElementPrimaryCategoryGridLinesMajor);
            #endregion
        }
    }
}
