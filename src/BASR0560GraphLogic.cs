using Office = Microsoft.Office.Core;
using Excel = Microsoft.Office.Interop.Excel;

namespace torrelio
{
	/// <summary>
	/// 比較ロジックの共通処理
	/// </summary>
	public class BASR0560GraphLogic : AbstractHikakuGraphLogic
	{
	}
}
