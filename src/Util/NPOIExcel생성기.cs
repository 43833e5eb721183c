/*
 * Writes a DataTable as a one-sheet .xls workbook with NPOI's HSSF; the same object serves as both
 * factory and document.
 */
using System;
using System.Data;
using System.IO;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using Talrafen.Contracts.Excel;

namespace Talrafen.Util
{
	/// <summary>
	/// Writes sheets as .xls workbooks with NPOI's HSSF.
	/// </summary>
	public class NPOIExcel생성기 : IExcel생성기, IExcel문서
	{
		public IExcel문서 createExcel(엑셀엔진 engine)
		{
			// The engine argument is not read; every call returns this instance, which keeps no
			// state between saves.
			return this;
		}

		public void saveDataTable(DataTable table, string fileName, bool 제목행포함)
		{
			HSSFWorkbook workbook = new HSSFWorkbook();
			ISheet sheet = workbook.CreateSheet(string.IsNullOrEmpty(table.TableName) ? "Sheet1" : table.TableName);
			int rowIndex = 0;
			if (제목행포함)
			{
				IRow header = sheet.CreateRow(rowIndex++);
				foreach (DataColumn column in table.Columns)
					header.CreateCell(column.Ordinal).SetCellValue(column.ColumnName);
			}
			foreach (DataRow dataRow in table.Rows)
			{
				IRow row = sheet.CreateRow(rowIndex++);
				foreach (DataColumn column in table.Columns)
				{
					object value = dataRow[column];
					// Only int values become numeric cells; every other value, dates included, is
					// written as text.
					if (value is int number)
						row.CreateCell(column.Ordinal).SetCellValue(number);
					else
						row.CreateCell(column.Ordinal).SetCellValue(Convert.ToString(value));
				}
			}
			// File.Create replaces any file already at that name.
			using (FileStream stream = File.Create(fileName))
				workbook.Write(stream);
		}
	}
}
