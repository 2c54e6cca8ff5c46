/*
 * Adds one or two pie charts to an existing workbook, using parameters stored in its first sheet,
 * then saves it in place. saveGraph reads control cells in rows 2 and 3 and finds the last data
 * row by scanning a marker column for its first empty cell. It then locates the PID row, calls
 * setGraphPie for the first item, and calls it again 19 rows lower when a second item title is
 * present. Rows 1 to 10 are then shrunk and the workbook saved, with COM release in workbook,
 * collection, application order, followed by the forced collection in save.
 */
using System;
using System.Runtime.InteropServices;
using Office = Microsoft.Office.Core;
using Excel = Microsoft.Office.Interop.Excel;

namespace torrelio
{
    /// <summary>
    /// 集計グラフのロジック共通処理
    /// </summary>
    public abstract class AbstractPieGraphLogic
    {
        /// <summary>
        /// Exceptions from saveGraph reach the caller; the collection below runs either way, so
        /// released wrappers are finalized.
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
            Object o = ((Excel.Range)xlSheet.Cells[rowNo, colNo]).Value;
            // An empty cell returns "", which the IsNullOrEmpty checks below rely on to detect a
            // missing second title or the end of the data.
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
        /// Excelに集計グラフを作成します。
        /// </summary>
        /// <param name="sFilename"></param>
        private void saveGraph(String sFilename)
        {
            // These are declared before the try so the finally block can release whichever objects
            // were actually created.
            Excel.Application xlApp = null;
            Excel.Workbooks xlBooks = null;
            Excel.Workbook xlBook = null;

            try
            {
                xlApp = new Excel.Application();
                xlApp.DisplayAlerts = false; //保存時の各種確認ダイアログを表示しない。
                xlBooks = xlApp.Workbooks;

                xlBook = xlBooks.Open(sFilename);    //ブック
                Excel.Worksheet xlSheet = (Excel.Worksheet)xlBook.Worksheets[1]; //データは１枚目のシートのみの想定

                //グラフ化する材料：
                //<団体区分マスタ>と各集計項目(cnt64までその団体区分に該当する該当数を格納している想定)

                //集計項目数
                string itemTitle = getExcelCellString(xlSheet, 2, 11);    //集計項目助成連携区分１
                // K2 holds the first item's title and K3 the second's; whether a second pie is
                // drawn depends only on whether K3 is empty.
                string item2Title = getExcelCellString(xlSheet, 3, 11);   //同
                // dataStartRow is the first data row; the chart source begins one row above it at
                // dataStartRow-1 so that row serves as the header.
                int dataStartRow = int.Parse(getExcelCellString(xlSheet, 2, 4));     //開始行位置 //なぜかグローバルに置けない
                // Example: if data starts at row 12, rows 12 to 15 are filled in the marker column
                // and row 16 is empty, dataEndRow becomes 15.
                int dataEndRow = dataStartRow;
                int endCheckCol = int.Parse(getExcelCellString(xlSheet, 2, 5));     //終端判定列位置

                //項目のデータの開始列終了列
                //１項目目
                int itemDataStartCol = int.Parse(getExcelCellString(xlSheet, 2, 6));
                int itemDataEndCol = int.Parse(getExcelCellString(xlSheet, 2, 7));
                //２項目目(もしあれば)
                int item2DataStartCol = 0;
                int item2DataEndCol = 0;
                // The second item's columns are read from F3 and G3 only when K3 has a title;
                // otherwise they stay 0 and are never used.
                if (!String.IsNullOrEmpty(item2Title))
                {
                    item2DataStartCol = int.Parse(getExcelCellString(xlSheet, 3, 6));
                    item2DataEndCol = int.Parse(getExcelCellString(xlSheet, 3, 7));
                }

                //最終行（グラフにする場合は空白行定義はしていない）
                for (int i = dataStartRow + 1; i < 1000000; i++)
                {
                    // The scan starts one row below dataStartRow, so the start row always counts
                    // as data, and a single data row gives dataEndRow equal to dataStartRow.
                    if (String.IsNullOrEmpty(getExcelCellString(xlSheet, i, endCheckCol)))
                    {
                        dataEndRow = i - 1;
                        break;
                    }
                }

                //グラフを表作成の下に作成
                //PID一致行
                int pidCol = int.Parse(getExcelCellString(xlSheet, 2, 8));
                // H2, I2 and J2 hold the PID column, the first row to search and the PID text,
                // which is matched exactly and case-sensitively below.
                int pidRow = int.Parse(getExcelCellString(xlSheet, 2, 9));
                string pid = getExcelCellString(xlSheet, 2, 10);
                //PID
                int graphRow = 1;
                for (int i = pidRow; i < 1000000; i++)
                {
                    if (pid.Equals(getExcelCellString(xlSheet, i, pidCol)))
                    {
                        // Example: a match at row 40 puts the first pie at row 42 and the second
                        // at row 61. With no match, graphRow stays 1.
                        graphRow = i + 2;
                        break;
                    }
                }
                setGraphPie(xlSheet, graphRow, dataStartRow, dataEndRow, itemDataStartCol, itemDataEndCol, itemTitle);
                //もし２項目目が定義されていれば
                if (!String.IsNullOrEmpty(item2Title)) //指定列が空白かnullなら空判定
                {
                    setGraphPie(xlSheet, graphRow + 19, dataStartRow, dataEndRow, item2DataStartCol, item2DataEndCol, item2Title);
                }
                // Rows 1 to 10, including the control rows 2 and 3, are shrunk to 0.25 pt; their
                // values stay in the sheet.
                for (int i = 1; i <= 10; i++)
                {
                    Excel.Range range = (Excel.Range)xlSheet.Rows[i];
                    range.RowHeight = 0.25;
                }

                xlBook.Save();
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
                        // The IsComObject check keeps ReleaseComObject from throwing on a
                        // reference that is not a COM wrapper.
                        if (Marshal.IsComObject(xlBook)) Marshal.ReleaseComObject(xlBook);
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
                        if (Marshal.IsComObject(xlBooks)) Marshal.ReleaseComObject(xlBooks);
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
                        if (Marshal.IsComObject(xlApp)) Marshal.ReleaseComObject(xlApp);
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
            Excel.Borders bdrs = tableArea.Borders;
            bdrs[Excel.XlBordersIndex.xlInsideHorizontal].Weight = 2;
            bdrs[Excel.XlBordersIndex.xlInsideVertical].Weight = 2;
            bdrs[Excel.XlBordersIndex.xlEdgeLeft].Weight = 2;
            bdrs[Excel.XlBordersIndex.xlEdgeTop].Weight = 2;
            bdrs[Excel.XlBordersIndex.xlEdgeRight].Weight = 2;
            bdrs[Excel.XlBordersIndex.xlEdgeBottom].Weight = 2;
        }

        /// <summary>
        /// Excelに円グラフを作成します。
        /// </summary>
        /// <param name="xlSheet"></param>
        /// <param name="graphRowNo"></param>
        /// <param name="dataSttRowNo"></param>
        /// <param name="dataEndRowNo"></param>
        /// <param name="dataSttColNo"></param>
        /// <param name="dataEndColNo"></param>
        /// <param name="graphTitle"></param>
        private void setGraphPie(Excel.Worksheet xlSheet, int graphRowNo, int dataSttRowNo, int dataEndRowNo, int dataSttColNo, int dataEndColNo, string graphTitle)
        {
            Excel.Range graphRange      //グラフ配置範囲
                = ((Excel.Range)xlSheet.Cells[graphRowNo, 1]);
            // Each call adds a new 520 by 240 point chart to the sheet's collection, anchored at
            // column A of graphRowNo.
            Excel.ChartObjects chartObjs = (Excel.ChartObjects)xlSheet.ChartObjects();
            Excel.ChartObject chartObj = chartObjs.Add(graphRange.Left
                , graphRange.Top, 520, 240);
            Excel.Chart chart = chartObj.Chart;  //グラフ取得

            chart.ChartType = Excel.XlChartType.xlPie;  //円グラフ
            //グラフ化するデータ範囲
            chart.SetSourceData(xlSheet.get_Range(xlSheet.Cells[dataSttRowNo - 1, dataSttColNo], xlSheet.Cells[dataEndRowNo, dataEndColNo]));

            chart.Legend.Position = Excel.XlLegendPosition.xlLegendPositionRight; //凡例を右に表示
            chart.HasTitle = true;   //タイトル有
            chart.ChartTitle.Text = graphTitle;
            #region //グラフの線の色と太さを変更

            Excel.Series ser = (Excel.Series)chart.SeriesCollection(1);
            // Only the first series is styled, because a pie chart draws one series; each slice
            // gets a 1.5 pt outline in the theme's Background1 color.
            ser.Format.Line.ForeColor.ObjectThemeColor = Office.MsoThemeColorIndex.msoThemeColorBackground1;
            ser.Format.Line.Weight = 1.5f;

            #endregion
            #region //データラベル（値）表示設定
            // Each slice is labeled with its value rather than a percentage.
            ser.ApplyDataLabels(Excel.XlDataLabelsType.xlDataLabelsShowValue);
            #endregion
        }
    }

    /// <summary>
    /// 団体別集計グラフ（作成対象データの無いPID向けのLogic）
    /// </summary>
    public class BASR0570GraphLogic : AbstractPieGraphLogic
    {
    }

    /// <summary>
    /// 案件支援種類別集計グラフ
    /// </summary>
    public class BASR0550GraphLogic : AbstractPieGraphLogic
    {
    }

    /// <summary>
    /// 助成率別集計グラフ
    /// </summary>
    public class BASR0530GraphLogic : AbstractPieGraphLogic
    {
    }

    /// <summary>
    /// 団体別当初採択予定件数・助成金額
    /// </summary>
    public class BASR0510GraphLogic : AbstractPieGraphLogic
    {
    }
}
