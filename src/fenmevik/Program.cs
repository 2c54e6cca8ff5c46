/*
 * Takes a PID and a workbook path from the command line and passes them to saveExtension.
 */
using System;

namespace fenmevik
{
    static class Program
    {
        /// <summary>
        /// アプリケーションのメイン エントリ ポイントです。
        /// </summary>
        [STAThread]
        static int Main(string[] args)
        {
            //0 : 実行対象PID
            //1 : 対象ファイルパス

            //動的に呼び出しクラスを組むことにしたまで出来たが、
            //コンパイル時に書き込みのコードの存在しないDLLはパッケージング対象から除外される模様
            //なので、ここではDLL存在チェックを行わず、直接クラスを呼び出す形とする

            torrelio.BASB0010Logic torrelio = new torrelio.BASB0010Logic();
            // Fewer than two arguments throws IndexOutOfRangeException; otherwise Main returns 0
            // when saveExtension finishes.
            torrelio.saveExtension(args[0], args[1]);

            return 0;
        }
    }  
}
