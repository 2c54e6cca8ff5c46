/*
 * Chooses the graph class for a PID and runs its save on the given workbook path. The PID is
 * upper-cased first, so "basr0510" and "BASR0510" are treated the same. BASR0510, 0530, 0550 and
 * 0570 produce pie charts, and BASR0520, 0540, 0560 and 0580 produce the comparison column chart.
 */
using System;
using Office = Microsoft.Office.Core;
using Excel = Microsoft.Office.Interop.Excel;

namespace torrelio
{
    public class BASB0010Logic {
        /// <summary>
        /// 追加拡張機能保存
        /// </summary>
        ///<param name="pid">対象PID</param>
        ///<param name="sFilename">保存ファイル名</param>
        public void saveExtension(String pid, String sFilename) {
            // A null pid throws NullReferenceException here. A PID not listed below matches no
            // case, so nothing is done and no error is raised.
            switch (pid.ToUpper())
            {
                case "BASR0510":
                    BASR0510GraphLogic bas0510 = new BASR0510GraphLogic();
                    bas0510.save(sFilename);
                    break;
                case "BASR0520":
                    BASR0520GraphLogic bas0520 = new BASR0520GraphLogic();
                    bas0520.save(sFilename);
                    break;
                case "BASR0530":
                    BASR0530GraphLogic bas0530 = new BASR0530GraphLogic();
                    bas0530.save(sFilename);
                    break;
                case "BASR0540":
                    BASR0540GraphLogic bas0540 = new BASR0540GraphLogic();
                    bas0540.save(sFilename);
                    break;
                case "BASR0550":
                    BASR0550GraphLogic bas0550 = new BASR0550GraphLogic();
                    bas0550.save(sFilename);
                    break;
                case "BASR0560":
                    BASR0560GraphLogic bas0560 = new BASR0560GraphLogic();
                    bas0560.save(sFilename);
                    break;
                case "BASR0570":
                    BASR0570GraphLogic bas0570 = new BASR0570GraphLogic();
                    bas0570.save(sFilename);
                    break;
                case "BASR0580":
                    BASR0580GraphLogic bas0580 = new BASR0580GraphLogic();
                    bas0580.save(sFilename);
                    break;
            }
        }
    }
}
