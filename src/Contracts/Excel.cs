using System.Data;

namespace Talrafen.Contracts.Excel
{
	public enum 엑셀엔진 { NPOI }

	public interface IExcel생성기
	{
		IExcel문서 createExcel(엑셀엔진 engine);
	}

	public interface IExcel문서
	{
		/// <summary>
		/// Saves the table as a sheet; with 제목행포함 the column names are the first row.
		/// </summary>
		void saveDataTable(DataTable table, string fileName, bool 제목행포함);
	}
}
